/*
 * Sets up the stadium scenery after the base behaviour has started. It enables the user, invite
 * and scenery buttons, disables seat selection and applies this scene's skybox. When no movie is
 * loaded yet, it builds a movie with a single video and pushes the player state to play it.
 * OnDestroy clears the skybox again.
 */
using BRITENEX.Utils;
using BRITENEX.DataModel;

using BRITENEX.App.Managers;
using BRITENEX.App.UI;
using UnityEngine;

namespace BRITENEX.App.SceneryManagement
{
    /// <summary>
    /// Manages the Stadium Scene.
    /// </summary>
    internal class StadiumSceneryBehaviour : SimpleSceneryBehaviour
    {
        #region Fields

        [SerializeField]
        private Material _skybox;

        #endregion

        protected new void Start()
        {
            // Calling base.Start first keeps the base room join and event listeners in place
            // before this scenery's own setup.
            base.Start();

            // Dis/Enable some UI components
            UISceneManager.Instance.UIControl.UserPanel.interactable = true;
            UISceneManager.Instance.UIControl.InviteButton.interactable = true;
            UISceneManager.Instance.UIControl.SceneryButton.interactable = true;
            UISceneManager.Instance.UIControl.SeatButton.interactable = false;

            // Set sky box
            RenderSettings.skybox = _skybox;

            // Has already watch a movie
            if (MoviePlayerManager.Instance.IsLoaded)
                return;

            // This is reached only when MoviePlayerManager reports no loaded movie, so an already
            // playing movie is never replaced.
            LoadFoot();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clearing the skybox stops the next scenery from inheriting the stadium sky.
            RenderSettings.skybox = null;
        }

        private void LoadFoot()
        {
            // Create a new movie
            Movie movie = new Movie();

            // Fake data
            Video video = new Video()
            {
                ID = 125487,
                Text = "VF",
                LanguageCode = "VF",
                URL = "https://media.example/stadium/match.mp4"
            };
            movie.Videos.Add(video);
            // The track ID is set to the ID of the only video added, so that video is the one
            // selected.
            movie.CurrentTrackID = (int)video.ID;

            // Play the video
            UISceneManager.Instance.PlayerState.Movie = movie;
            // The movie is assigned before the push, so the player state already holds it when it
            // is pushed.
            BRITENEX.StateManager.StateManager.Instance.PushState(UISceneManager.Instance.PlayerState);
        }
    }
}
