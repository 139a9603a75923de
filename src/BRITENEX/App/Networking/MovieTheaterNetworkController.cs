using UnityEngine;
using UnityEngine.SceneManagement;
using BRITENEX.App.SceneryManagement;

namespace BRITENEX.App.Networking
{   
    /// <summary>
    /// Theater room settings. Voice connects only when at least one other player is present.
    /// </summary>
    public class MovieTheaterNetworkController: NetworkController
    {
        /// <summary>
        /// Awake this instance.
        /// </summary>
        private void Awake()
        {
            _roomName = "Movie Theater";
            // Caps the number of bots in the room at 30.
            _nbBotsMax = 30;
            _Scenery = Scenery.THEATER;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        /// Photon voice functions
        //////////////////////////////////////////////////////////////////////////////////////
        #region Photon voice functions

        /// <summary>
        /// Checks if the client should or not connect to voice.
        /// To connect to voice the client needs to be in a room, and the room have to
        /// have at least another player
        /// </summary>
        protected override void CheckForVoiceConnection()
        {
            //Voice not supported on iOS or without microphone authorization
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                !Application.HasUserAuthorization(UserAuthorization.Microphone))
                return;

            //If we are in a room and there are some other players, connect to voice server
            if (PhotonNetwork.inRoom && PhotonNetwork.otherPlayers.Length > 0 &&
               PhotonVoiceNetwork.ClientState == ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnected)
            {
                // The Disconnected check stops a second Connect from starting while a connection
                // is already open or in progress.
                PhotonVoiceNetwork.Connect();
            }
            //otherwise disconnect from it
            else if (PhotonNetwork.insideLobby || PhotonNetwork.otherPlayers.Length == 0)
            {
                DisconnectVoice();
            }
        }

        #endregion
    }
}
