/*
 * Runs a phone build that switches between Cardboard VR and plain touch control. At startup it
 * registers gaze, tap and touch modules and applies the VR mode saved in PlayerPrefs, and it
 * reapplies that mode when the Android app resumes. SetVrEnabled runs a coroutine that loads the
 * Cardboard device if needed, picks the gaze or touch module and toggles the secondary camera.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using BRITENEX.Controls;
using BRITENEX.Controls.Modules;
using BRITENEX.Utils;

namespace BRITENEX.App.VR
{
    public class MobilePlatformBehaviour : VRPlatformBehaviour
    {
        #region Private

        /// <summary>
        /// Read as an int: any nonzero value means start in VR, and a missing key reads as 0, which
        /// means touch mode.
        /// </summary>
        const string PLAYER_PREF_VRSTARTMODE = "BRITENEX.VRStartMode";
        const string XR_DEVICE_CARDBOARD = "cardboard";

        private GameObject _seats;
        private Selectable _seatSelectable;

        #endregion

        #region VRPlatformBehaviour

        /// <summary>
        /// Hides the base Awake. The listener is added before RegisterInputModules and
        /// DetectInputModule is not called, because RegisterInputModules here picks a module itself
        /// through SetVrEnabled.
        /// </summary>
        protected void Awake()
        {
            VrInputManager = FindObjectOfType<VRInputManager>();
            if (!VrInputManager)
            {
                Debug.LogError("[VRPlatformBehaviour] No VR Input manager found !");
                enabled = false;
                return;
            }

            VRInputManager.OnInputModuleActivated.AddListener(OnInputModuleActivated);

            RegisterInputModules();
        }

        public void Update()
        {
            // Searches every frame until the seats object appears, then adds a Selectable once.
            // After that _seats is set and the search stops.
            if (_seats == null)
            {
                _seats = GameObject.Find("Theater-PR_Seats");
                if (_seats)
                {
                    _seats.AddComponent<Selectable>();
                    _seatSelectable = _seats.GetComponent<Selectable>();
                    _seatSelectable.enabled = XRSettings.enabled;
                }
            }
        }

        protected void OnApplicationPause(bool paused)
        {
            // Acts only when an Android app resumes. With a saved mode of 0, enable is false and
            // forceLoadDevice is true, so Cardboard is reloaded before XR is switched off.
            if (paused || Application.platform != RuntimePlatform.Android)
                return;

            bool enable = PlayerPrefs.GetInt(PLAYER_PREF_VRSTARTMODE, 0) != 0;
            StartCoroutine(SetVrEnabledAsync(enable, !enable));
        }

        protected override void RegisterInputModules()
        {
            VRInputManager.RegisterVRInputModuleType(typeof(CardboardGazeInputModule));
            VRInputManager.RegisterVRInputModuleType(typeof(CardboardTapInputModule));
            VRInputManager.RegisterVRInputModuleType(typeof(DeviceTouchInputModule));

            bool enableVr = PlayerPrefs.GetInt(PLAYER_PREF_VRSTARTMODE, 0) != 0;
            SetVrEnabled(enableVr);
        }

        #endregion

        #region SetVrEnabled
        private IEnumerator SetVrEnabledAsync(bool active, bool forceLoadDevice)
        {
            // Names are compared ignoring case. A loaded device takes effect at the end of the
            // frame, so the coroutine waits one frame before setting XRSettings.enabled.
            if (forceLoadDevice || string.Compare(XRSettings.loadedDeviceName, XR_DEVICE_CARDBOARD, true) != 0)
            {
                XRSettings.LoadDeviceByName(XR_DEVICE_CARDBOARD);
                yield return null;
            }

            XRSettings.enabled = active;

            if (active)
            {
                VrInputManager.SetInputModule(typeof(CardboardGazeInputModule));
                Singleton<CameraManager>.Instance.SecondaryCameraEnabled = true;
            }
            else
            {
                VrInputManager.SetInputModule(typeof(DeviceTouchInputModule));
                Singleton<CameraManager>.Instance.SecondaryCameraEnabled = false;
            }

            yield return null;
        }

        public void SetVrEnabled(bool active)
        {
            // Keeps the seats selectable only in VR mode. The field stays null until Update has
            // found the seats.
            if (_seatSelectable)
                _seatSelectable.enabled = active;

            StartCoroutine(SetVrEnabledAsync(active, false));
        }
        #endregion
    }
}
