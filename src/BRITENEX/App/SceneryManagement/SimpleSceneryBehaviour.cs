using BRITENEX.App.Managers;

using BRITENEX.Controls;
using BRITENEX.DataModel;
using BRITENEX.App.Networking;
using BRITENEX.App.SeatManagement;
using BRITENEX.Utils;

using UnityEngine;

using System.Collections;
using BRITENEX.StateManager;
using BRITENEX.Controls.Modules;
using UnityEngine.Events;
using BRITENEX.App.UI;
using BRITENEX.App.States;

namespace BRITENEX.App.SceneryManagement
{
    /// <summary>
    /// Base of the simple scenery behaviours
    /// </summary>

    public class SimpleSceneryBehaviour : SceneryBehaviour
    {
        #region Fields

        [SerializeField]
        private Seat _fallbackSeat;
        protected SceneryLightManager SceneryLightManager;
        #endregion

        #region MonoBehaviour

        protected void Awake()
        {
            base.Awake();

            // Retrives scene scene light manager
            SceneryLightManager = FindObjectOfType<SceneryLightManager>();
        }
        /// <summary>
        /// Mostly used to manage fading and interaction between the 2 modules.
        /// </summary>
        protected void Start()
        {
            base.Start();

            // Create or joind room
            if (!string.IsNullOrEmpty(MoviePlayerManager.Instance.CurrentEventID))
            {
                NetworkManager.Instance.JoinPublicEventRoom(MoviePlayerManager.Instance.CurrentEventID);
            }
            else
            {
                NetworkManager.Instance.JoinRandomPublicRoom();
            }

            // On UI interact
            ScreenManager.OnScreenEnterEvent.AddListener(OnScreenEnter);
            ScreenManager.OnScreenExitEvent.AddListener(OnScreenExit);

            // On Movie ready or subtitle changed
            MoviePlayerManager.Instance.OnMovieLoadedEvent.AddListener(OnMovieLoaded);
            MoviePlayerManager.Instance.OnMovieStopEvent.AddListener(OnMovieStop);

            // On Subtitle or Languages changed
            MoviePlayerManager.Instance.OnSubtitlesChangedEvent.AddListener(OnSubtitleLoaded);
            MoviePlayerManager.Instance.OnLanguageChangedEvent.AddListener(OnLanguageChanged);

            // On Network state changed
            NetworkManager.Instance.OnNetworkJoinedRoom.AddListener(OnNetworkJoinRoom);

            // In case of sending directly a movie while loading the scene
            if (MoviePlayerManager.Instance.IsLoaded)
            {
                OnMovieLoaded();
            }
        }

        private void OnScreenEnter()
        {
            var currentInputModule = VRInputManager.CurrentInputModule;

            // Is in LESA or MOBILE mode ?
            if (currentInputModule is BaseLaserPointerInputModule || currentInputModule is DeviceTouchInputModule)
                return;

            CameraManager.Instance.Reticle.FadeOut();

            // Hide the UI
            UISceneManager.Instance.IsVisible = false;
        }

        private void OnScreenExit()
        {
            var currentInputModule = VRInputManager.CurrentInputModule;

            // Is in LESA or MOBILE mode ?
            if (currentInputModule is BaseLaserPointerInputModule || currentInputModule is DeviceTouchInputModule)
                return;

            CameraManager.Instance.Reticle.FadeIn();

            UISceneManager.Instance.IsVisible = true;
        }

        /// <summary>
        /// Mostly used to switch Reticle fade state when the user is selection the screen, which is the default(or ok) selection.
        /// </summary>
        protected override void OnScreenClicked()
        {
            base.OnScreenClicked();

            var currentInputModule = VRInputManager.CurrentInputModule;

            // Is in LESA or MOBILE mode ?
            if (currentInputModule is BaseLaserPointerInputModule || currentInputModule is DeviceTouchInputModule)
                return;

            CameraManager.Instance.Reticle.SwitchFadeInOut();
        }

        #endregion

        #region Tools


        /// <summary>
        /// Perform some stuff if the user is the master client.
        /// </summary>
        private void OnNetworkJoinRoom()
        {
            // The user may choose a movie when offline, in a public room, or when master; anyone
            // else becomes a guest.
            bool canMakeChoice = NetworkManager.Instance.NetworkController == false || NetworkManager.Instance.InPublicRoom || NetworkManager.Instance.IsMaster;

            if (canMakeChoice)
            {
                MovieSourceState state = StateManager.StateManager.Instance.CurrentState as MovieSourceState;

                if (state != null)
                    state.RefreshSources();

                GuestState guestState = StateManager.StateManager.Instance.CurrentState as GuestState;

                // A guest who gains the right to choose is moved back to the movie source state,
                // replacing the whole state stack.
                if (guestState != null)
                {
                    StateManager.StateManager.Instance.ClearStates();
                    StateManager.StateManager.Instance.PushState(UISceneManager.Instance.MovieSourceState);
                }
            }
            else
            {
                // Clearing first ensures the guest state is the only state, so no earlier menu can
                // be returned to.
                StateManager.StateManager.Instance.ClearStates();
                StateManager.StateManager.Instance.PushState(UISceneManager.Instance.GuestState);
            }
        }

        /// <summary>
        /// We only send subtitle id
        /// </summary>
        private void OnSubtitleLoaded(int subId)
        {
           if (NetworkManager.Instance.NetworkController)
                NetworkManager.Instance.NetworkController.SendSubtitle(subId);
        }

        /// <summary>
        /// We only send language id
        /// </summary>
        private void OnLanguageChanged(int trackId)
        {
            if (NetworkManager.Instance.NetworkController)
                NetworkManager.Instance.NetworkController.SendLanguage(trackId);
        }

        /// <summary>
        /// Send the play movie callback to network
        /// </summary>
        private void OnMovieLoaded()
        {
            // The current position is sent along so others can start at the same point rather than
            // at zero.
            if (NetworkManager.Instance.NetworkController)
                NetworkManager.Instance.NetworkController.SendStartMovie(MoviePlayerManager.Instance.GetCurrentMovie(), MoviePlayerManager.Instance.CurrentPosition);

            var currentInputModule = VRInputManager.CurrentInputModule;

            // Is in LESA or MOBILE mode ?
            if (currentInputModule is BaseLaserPointerInputModule || currentInputModule is DeviceTouchInputModule)
                return;

            // Hide reticle if needed
            CameraManager.Instance.Reticle.FadeOut();
        }

        /// <summary>
        /// Send the stop to network
        /// </summary>
        private void OnMovieStop()
        {
            // Null checks let this run during teardown, when the singletons may already be gone.
            if (UISceneManager.Instance != null)
                UISceneManager.Instance.IsVisible = true;

            if (NetworkManager.Instance != null && NetworkManager.Instance.NetworkController != null)
                NetworkManager.Instance.NetworkController.SendStopMovie();

            var currentInputModule = VRInputManager.CurrentInputModule;

            // Is in LESA or MOBILE mode ?
            if (currentInputModule is BaseLaserPointerInputModule || currentInputModule is DeviceTouchInputModule)
                return;

            if (CameraManager.Instance != null)
                CameraManager.Instance.Reticle.FadeIn();
        }

        public virtual void SetFallbackSeat()
        {
            // The camera offset puts the view at head height above the seat rather than at the
            // seat's origin.
            Vector3 position = _fallbackSeat.transform.position + _fallbackSeat.CameraOffSet;

            UISceneManager.Instance.SetReferencePosition(position);
            // Rotate adds to the current rotation, so calling this twice turns the UI by the
            // seat's yaw twice.
            UISceneManager.Instance.transform.Rotate(Vector3.up, _fallbackSeat.transform.rotation.eulerAngles.y);
            CameraManager.Instance.PivotTransform.position = position;

            // Hides the fader so the view shows once the camera is placed.
            CameraManager.Instance.CameraFader.IsVisible = false;
        }

        /// <summary>
        /// The delay is counted in scaled time, so it stretches if Time.timeScale drops.
        /// </summary>
        protected virtual IEnumerator WaitBeforeFadeOut(float seconds)
        {
            WaitForSeconds wait = new WaitForSeconds(seconds);

            yield return wait;

            var currentInputModule = VRInputManager.CurrentInputModule;

            // Is in LESA or MOBILE mode ?
            if (currentInputModule is BaseLaserPointerInputModule || currentInputModule is DeviceTouchInputModule)
                yield break;

            CameraManager.Instance.Reticle.FadeOut();
        }

        #endregion
    }
}
