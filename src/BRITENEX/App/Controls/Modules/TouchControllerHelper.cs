/*
 * Keeps the Touch input module in use and bound to whichever hand the user is using. Each frame it
 * first switches the input manager to that module once a Touch controller is connected. Next it
 * caches the module, and after that it picks a hand, enables only that hand's laser and passes the
 * hand's object and controller value to the module. Start looks up the avatar's hand controllers
 * and their laser raycasters once.
 */
using BRITENEX.Controls;
using BRITENEX.Controls.Raycasters;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BRITENEX.App.Controls.Modules
{
    [RequireComponent(typeof(OvrAvatar))]
    public class TouchControllerHelper : MonoBehaviour
    {
        private OVRInput.Controller _controller;

        private OvrAvatarTouchController _leftHandController;
        private OvrAvatarTouchController _rightHandController;

        private LaserPointerPhysicsRaycaster _leftLaser;
        private LaserPointerPhysicsRaycaster _rightLaser;

        private OculusTouchInputModule _inputModule;

        public void Start()
        {
            OvrAvatar avatar = GetComponent<OvrAvatar>();
            _leftHandController = avatar.ControllerLeft;
            _rightHandController = avatar.ControllerRight;
            _leftLaser = _leftHandController.GetComponent<LaserPointerPhysicsRaycaster>();
            _rightLaser = _rightHandController.GetComponent<LaserPointerPhysicsRaycaster>();
        }

        private void Update()
        {
            // While another module is active nothing else runs here; the switch happens only once
            // a Touch controller reports connected.
            if (!(VRInputManager.CurrentInputModule is OculusTouchInputModule))
            {
                if (OVRInput.IsControllerConnected(OVRInput.Controller.Touch) || OVRInput.IsControllerConnected(OVRInput.Controller.LTouch) || OVRInput.IsControllerConnected(OVRInput.Controller.RTouch))
                    FindObjectOfType<VRInputManager>().SetInputModule(typeof(OculusTouchInputModule));

                return;
            }

            if (_inputModule == null)
            {
                // The module is cached on the first frame it is current, and hand selection starts
                // on the next frame.
                _inputModule = VRInputManager.CurrentInputModule as OculusTouchInputModule;
                return;
            }

            // Releasing any button on a hand moves control to that hand. Left is checked first
            // when both hands release in one frame.
            if (OVRInput.GetUp(OVRInput.Button.Any, OVRInput.Controller.LTouch))
            {
                EnableLeftHand();
                _inputModule.ActiveController = _controller;
                return;
            }

            if (OVRInput.GetUp(OVRInput.Button.Any, OVRInput.Controller.RTouch))
            {
                EnableRightHand();
                _inputModule.ActiveController = _controller;
                return;
            }

            // Otherwise follow the currently active controller
            var activeController = OVRInput.GetActiveController();
            // Combined Touch keeps the left hand when it was the last one chosen; any other value
            // falls through to the right hand.
            if (activeController == OVRInput.Controller.LTouch || (activeController == OVRInput.Controller.Touch && _controller == OVRInput.Controller.LTouch))
            {
                EnableLeftHand();
            }
            else
            {
                EnableRightHand();
            }
            _inputModule.ActiveController = _controller;
        }

        /// <summary>
        /// Exactly one laser stays enabled, and the module's controller object and value follow it.
        /// </summary>
        private void EnableLeftHand()
        {
            _leftLaser.enabled = true;
            _rightLaser.enabled = false;
            _inputModule.Controller = _leftHandController.gameObject;
            _controller = OVRInput.Controller.LTouch;
        }

        private void EnableRightHand()
        {
            _leftLaser.enabled = false;
            _rightLaser.enabled = true;
            _inputModule.Controller = _rightHandController.gameObject;
            _controller = OVRInput.Controller.RTouch;
        }
    }
}
