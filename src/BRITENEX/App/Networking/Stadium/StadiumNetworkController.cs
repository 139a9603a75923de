/*
 * Network controller for the stadium scenery. Awake sets the room name, the scenery and a bot
 * limit of zero. CheckForVoiceConnection ties the voice connection to whether other players share
 * the room.
 */
namespace BRITENEX.App.Networking.Stadium
{
    using BRITENEX.App.SceneryManagement;
    using UnityEngine;

    public class StadiumNetworkController : NetworkController
    {
        void Awake()
        {
            _nbBotsMax = 0;
            _roomName = "Stadium";
            _Scenery = Scenery.STADIUM;
        }

        protected override void CheckForVoiceConnection()
        {
            // On iPhone players, or without microphone permission, the method returns and leaves
            // the voice state unchanged.
            if (Application.platform == RuntimePlatform.IPhonePlayer || !Application.HasUserAuthorization(UserAuthorization.Microphone))
            {
                return;
            }

            // Connects voice only in a room with someone else present and while the voice client
            // reports Disconnected.
            if (PhotonNetwork.inRoom && PhotonNetwork.otherPlayers.Length > 0 &&
                PhotonVoiceNetwork.ClientState == ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnected)
            {
                PhotonVoiceNetwork.Connect();
            }
            else if (PhotonNetwork.insideLobby || PhotonNetwork.otherPlayers.Length == 0)
            {
                DisconnectVoice();
            }
        }
    }
}
