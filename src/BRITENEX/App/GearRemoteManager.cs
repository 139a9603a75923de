/*
 * Drives the left and right tracked remotes on an Oculus Android device and asks VRInputManager to
 * switch between the remote-pointer input module and the touchpad input module. On any other
 * platform or headset, Awake destroys the whole object. Otherwise it hides both remote transforms
 * and gives each one a laser raycaster. Each Update polls OVRInput for connected remotes and
 * chooses the module from whichever controller is active. Each FixedUpdate then copies the remote
 * poses into the transforms, using the connection flags left by the most recent Update.
 */
using BRITENEX.App.Controls.Modules;
using BRITENEX.Controls.Raycasters;
using BRITENEX.Controls;
using BRITENEX.Controls.Modules;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;

namespace BRITENEX.App
{
    [DisallowMultipleComponent]
    public class GearRemoteManager : MonoBehaviour
    {
        #region Attributes
        /// <summary>
        /// Either remote field may stay unassigned; every use checks it first, so that side is
        /// simply skipped.
        /// </summary>
        [SerializeField]
        private Transform _leftRemoteTracked = null;
        [SerializeField]
        private Transform _rightRemoteTracked = null;
        
        /// <summary>
        /// Latches true on the first frame a remote is seen and is never reset, so the
        /// first-connection branch runs once per lifetime.
        /// </summary>
        private bool _hasRemoteConnected;
        /// <summary>
        /// These flags are refreshed in Update only while an input module exists. UpdateAnchors in
        /// FixedUpdate reads them, so poses follow the last polled state.
        /// </summary>
        private bool _LcontrollerConnected;
        private bool _RcontrollerConnected;
        private VRInputManager _vrInputManager;

        private float _deltaStoppedMoving;
        #endregion

        #region Properties

        public Transform RTrackedRemote
        {
            get
            {
                return _rightRemoteTracked;
            }
            set
            {
                _rightRemoteTracked = value;
            }
        }
        
        public Transform LTrackedRemote
        {
            get
            {
                return _leftRemoteTracked;
            }
            set
            {
                _leftRemoteTracked = value;
            }
        }
        #endregion

        #region Components and Behaviour
        protected void Awake()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                DestroyImmediate(this.gameObject);
                return;
            }

            // The device name is lowercased before matching, so any casing that contains "oculus"
            // passes. With no XR device present the object is destroyed as well.
            bool isOculus = XRDevice.isPresent && XRSettings.loadedDeviceName.ToLower().Contains("oculus");

            if (!isOculus)
            {
                DestroyImmediate(this.gameObject);
                return;
            }

            #region Adding Raycasters and disable remotes
            // Remotes start hidden until OVRInput reports them connected. The raycaster is added
            // while the object is inactive, so it already exists when the remote is first shown.
            if (_leftRemoteTracked)
            {
                _leftRemoteTracked.gameObject.SetActive(false);
                _leftRemoteTracked.gameObject.AddComponent<LaserPointerPhysicsRaycaster>();
            }

            if (_rightRemoteTracked)
            {
                _rightRemoteTracked.gameObject.SetActive(false);
                _rightRemoteTracked.gameObject.AddComponent<LaserPointerPhysicsRaycaster>();
            }
            #endregion

            // Controller detection
            _vrInputManager = _vrInputManager ?? FindObjectOfType<VRInputManager>();
        }

        private void Update()
        {

            UpdateConnectedController();
        }

        private void FixedUpdate()
        {
            UpdateAnchors();
        }
        #endregion

        #region behaviour methods
        /// <summary>
        /// Works in two phases. Until the first remote appears, it shows the connected remote
        /// objects and moves to the remote module once. After that, the active controller decides.
        /// Touching the touchpad while the remote module is current hides both remotes and moves to
        /// GearInputModule. Using a connected remote while any other module is current shows it
        /// again and returns to GearRemoteInputModule.
        /// </summary>
        private void UpdateConnectedController()
        {
            if (VRInputManager.CurrentInputModule == null)
            {
                return;
            }

            _LcontrollerConnected = OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote);
            _RcontrollerConnected = OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote);
            bool isControllerConnected = _LcontrollerConnected || _RcontrollerConnected;
         

            // Example: the left remote connects on a frame with no earlier connection. The left
            // object is shown, the right one stays hidden, the latch is set, and the remote module
            // is requested unless it is already current.
            if (isControllerConnected && !_hasRemoteConnected)
            {
                if (_leftRemoteTracked)
                {
                    _leftRemoteTracked.gameObject.SetActive(_LcontrollerConnected);
                }

                if (_rightRemoteTracked)
                {
                    _rightRemoteTracked.gameObject.SetActive(_RcontrollerConnected);
                }

                _hasRemoteConnected = isControllerConnected;

                // When controller just connected.
                if (VRInputManager.CurrentInputModule.GetType() != typeof(GearRemoteInputModule))
                {
                    _vrInputManager.SetInputModule(typeof(GearRemoteInputModule));
                }
            }
            else
            {
                // The manager is looked up again here, so the later branches can still call
                // SetInputModule when no VRInputManager existed at Awake.
                if (_vrInputManager == null)
                {
                    _vrInputManager = _vrInputManager ?? FindObjectOfType<VRInputManager>();
                }
                OVRInput.Controller controllerActive = OVRInput.GetActiveController();
                // Remote has been detected at first at the time, next activity will be TouchPad.
                
                // Now detect remote
                if (VRInputManager.CurrentInputModule.GetType() == typeof(GearRemoteInputModule))
                {
                    if (controllerActive == OVRInput.Controller.Touchpad)
                    {
                        if (_leftRemoteTracked)
                        {
                            _leftRemoteTracked.gameObject.SetActive(false);
                        }

                        if (_rightRemoteTracked)
                        {
                            _rightRemoteTracked.gameObject.SetActive(false);
                        }
                        _vrInputManager.SetInputModule(typeof(GearInputModule));
                    }
                }
                else if (isControllerConnected)
                {
                    // Only a remote that is both connected and active triggers the switch back, so
                    // a remote that is connected but idle leaves the touchpad module in place.
                    if (controllerActive == OVRInput.Controller.LTrackedRemote || controllerActive == OVRInput.Controller.RTrackedRemote)
                    {
                        if (_leftRemoteTracked)
                        {
                            _leftRemoteTracked.gameObject.SetActive(_LcontrollerConnected);
                        }

                        if (_rightRemoteTracked)
                        {
                            _rightRemoteTracked.gameObject.SetActive(_RcontrollerConnected);
                        }
                        _vrInputManager.SetInputModule(typeof(GearRemoteInputModule));
                    }
                }
            }
        }

        /// <summary>
        /// Nothing moves until a remote has connected once, and then only while at least one is
        /// connected. OVRInput gives local poses, so they are written to localRotation and
        /// localPosition and not to world space.
        /// </summary>
        private void UpdateAnchors()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            if (!_hasRemoteConnected)
            {
                return;
            }

            bool isControllerConnected = _LcontrollerConnected || _RcontrollerConnected;

            if (!isControllerConnected)
            {
                return;
            }

            if (_leftRemoteTracked != null)
            {
                _leftRemoteTracked.localRotation = OVRInput.GetLocalControllerRotation(OVRInput.Controller.LTrackedRemote);
                _leftRemoteTracked.localPosition = OVRInput.GetLocalControllerPosition(OVRInput.Controller.LTrackedRemote);
            }

            if (_rightRemoteTracked != null)
            {
                _rightRemoteTracked.localRotation = OVRInput.GetLocalControllerRotation(OVRInput.Controller.RTrackedRemote);
                _rightRemoteTracked.localPosition = OVRInput.GetLocalControllerPosition(OVRInput.Controller.RTrackedRemote);
            }
        }
        #endregion

    }
}
