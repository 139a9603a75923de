/*
 * Scenery behaviour that, while it exists, disables all four UI buttons and positional tracking.
 * It also ties the reticle to media playback and UI visibility: the reticle fades out when the
 * movie is ready and, after screen clicks, is shown only while the UI is visible. This reticle
 * handling is skipped for laser pointer and touch input modules. OnDestroy undoes these changes
 * and checks each manager is still present first.
 */
namespace BRITENEX.App.SceneryManagement
{
    using BRITENEX.App.Managers;
    using BRITENEX.App.UI;
    using BRITENEX.Controls;
    using BRITENEX.Controls.Modules;
    using UnityEngine;
    using UnityEngine.XR;

    public class OneEightyBehaviour : SceneryBehaviour
    {
        void Start()
        {
            // SceneryBehaviour.Start plays the movie if one is already loaded.
            base.Start();

            InputTracking.disablePositionalTracking = true;

            UISceneManager.Instance.UIControl.UserPanel.interactable = false;
            UISceneManager.Instance.UIControl.SeatButton.interactable = false;
            UISceneManager.Instance.UIControl.InviteButton.interactable = false;
            UISceneManager.Instance.UIControl.SceneryButton.interactable = false;

            if (CameraManager.Instance.Reticle != null)
            {
                // The reticle fades out whenever the movie reports that it is ready.
                MoviePlayerManager.Instance.OnMovieReadyEvent.AddListener(CameraManager.Instance.Reticle.FadeOut);

                // For input modules other than laser pointer and touch, the reticle is also faded
                // out right away.
                if (!(VRInputManager.CurrentInputModule is BaseLaserPointerInputModule) && !(VRInputManager.CurrentInputModule is DeviceTouchInputModule))
                {
                    CameraManager.Instance.Reticle.FadeOut();
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            InputTracking.disablePositionalTracking = false;

            // Managers are null-checked because they may already be destroyed by the time this
            // object is.
            if (CameraManager.Instance != null && CameraManager.Instance.Reticle != null)
            {
                if (!(VRInputManager.CurrentInputModule is BaseLaserPointerInputModule) && !(VRInputManager.CurrentInputModule is DeviceTouchInputModule))
                {
                    CameraManager.Instance.Reticle.FadeIn();
                }

                if (MoviePlayerManager.Instance != null)
                {
                    MoviePlayerManager.Instance.OnMovieReadyEvent.RemoveListener(CameraManager.Instance.Reticle.FadeOut);
                }
            }

            if (UISceneManager.Instance != null)
            {
                // The UI root's rotation is reset to identity when this scenery goes away.
                UISceneManager.Instance.transform.rotation = Quaternion.identity;
            }
        }

        protected override void OnScreenClicked()
        {
            base.OnScreenClicked();

            // The base call toggles UI visibility, but only in PlayerState. After it, stereo
            // rendering follows the UI's current visibility, and the scenery button stays
            // disabled.
            ScreenManager.EnableStereoRendering = UISceneManager.Instance.IsVisible;
            UISceneManager.Instance.UIControl.SceneryButton.interactable = false;

            if (!(VRInputManager.CurrentInputModule is BaseLaserPointerInputModule) && !(VRInputManager.CurrentInputModule is DeviceTouchInputModule))
            {
                if (UISceneManager.Instance.IsVisible)
                {
                    CameraManager.Instance.Reticle.FadeIn();
                }
                else
                {
                    CameraManager.Instance.Reticle.FadeOut();
                }
            }
        }
    }
}
