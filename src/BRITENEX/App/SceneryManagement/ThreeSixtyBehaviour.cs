/*
 * Sets up 360 scenery. It turns off positional tracking, disables all four UI controls, and fades
 * the reticle out, also registering that fade-out for when a movie becomes ready. On destroy it
 * restores tracking, fades the reticle back in for gaze input, unregisters the listener and resets
 * the UI rotation. Each screen click ties stereo rendering to UI visibility, locks the scenery
 * button and turns the UI to face the head's yaw.
 */
using BRITENEX.Utils;
using BRITENEX.App.Networking;
using BRITENEX.App.Managers;
using UnityEngine;
using BRITENEX.Controls;
using UnityEngine.XR;
using BRITENEX.Controls.Modules;

namespace BRITENEX.App.SceneryManagement
{
    /// <summary>
    /// Manages 360 scenes.
    /// </summary>
    public class ThreeSixtyBehaviour : SceneryBehaviour
    {
        #region MonoBehaviour

        /// <summary>
        /// Only forwards to the base Awake.
        /// </summary>
        private new void Awake()
        {
            base.Awake();
        }

        private new void Start()
        {
            base.Start();

            // Disable positional tracking because of 360 movies
            InputTracking.disablePositionalTracking = true;

            // Dis/Enable some UI components
            BRITENEX.App.UI.UISceneManager.Instance.UIControl.UserPanel.interactable = false;
            BRITENEX.App.UI.UISceneManager.Instance.UIControl.SeatButton.interactable = false;
            BRITENEX.App.UI.UISceneManager.Instance.UIControl.InviteButton.interactable = false;
            BRITENEX.App.UI.UISceneManager.Instance.UIControl.SceneryButton.interactable = false;

            // Without a reticle, both the listener and the fade are skipped. In laser or touch
            // mode the listener is still added, because the input-module check comes after it, so
            // a ready movie fades the reticle out there too.
            if (CameraManager.Instance.Reticle != null)
            {
                MoviePlayerManager.Instance.OnMovieReadyEvent.AddListener(CameraManager.Instance.Reticle.FadeOut);

                var currentInputModule = VRInputManager.CurrentInputModule;

                // Is in LESA or MOBILE mode ?
                if (currentInputModule is BaseLaserPointerInputModule || currentInputModule is DeviceTouchInputModule)
                    return;

                CameraManager.Instance.Reticle.FadeOut();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Enable positional tracking
            InputTracking.disablePositionalTracking = false;

            // The listener is removed only while the reticle exists, since it was registered from
            // that same reticle's FadeOut.
            if (CameraManager.Instance && CameraManager.Instance.Reticle)
            {
                var currentInputModule = VRInputManager.CurrentInputModule;

                // Is in LESA or MOBILE mode ?
                if (!(currentInputModule is BaseLaserPointerInputModule) && !(currentInputModule is DeviceTouchInputModule))
                    CameraManager.Instance.Reticle.FadeIn();

                if (MoviePlayerManager.Instance)
                    MoviePlayerManager.Instance.OnMovieReadyEvent.RemoveListener(CameraManager.Instance.Reticle.FadeOut);
            }

            // This undoes the yaw rotation that OnScreenClicked applies to the UI.
            if (BRITENEX.App.UI.UISceneManager.Instance)
                BRITENEX.App.UI.UISceneManager.Instance.transform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// Visibility is read after the base call, so stereo rendering follows the UI state that
        /// results from this click.
        /// </summary>
        protected override void OnScreenClicked()
        {
            base.OnScreenClicked();

            // Using unity 2017.1 stereo rendering
            ScreenManager.EnableStereoRendering = BRITENEX.App.UI.UISceneManager.Instance.IsVisible;

            // Make Scenery button uninteractable
            BRITENEX.App.UI.UISceneManager.Instance.UIControl.SceneryButton.interactable = false;

            // For gaze input, the reticle is shown together with the UI and hidden when the UI is
            // hidden.
            var currentInputModule = VRInputManager.CurrentInputModule;
                
            // Is in LESA or MOBILE mode ?
            if (!(currentInputModule is BaseLaserPointerInputModule) && !(currentInputModule is DeviceTouchInputModule))
            {
                // Hide reticle if needed
                if (BRITENEX.App.UI.UISceneManager.Instance.IsVisible)
                    CameraManager.Instance.Reticle.FadeIn();
                else
                    CameraManager.Instance.Reticle.FadeOut();
            }

            // Only the yaw is kept. For example, head angles (20, 135, 5) become (0, 135, 0), so
            // the UI turns toward where the user faces but stays upright.
            Vector3 rotation = CameraManager.Instance.HeadTransform.rotation.eulerAngles;

            // Prevent UI manager from roll and pitch rotation
            rotation.x = 0f;
            rotation.z = 0f;
            BRITENEX.App.UI.UISceneManager.Instance.transform.rotation = Quaternion.Euler(rotation);
        }

        #endregion
    }
}
