// Stand-in for Photon Voice (classic PUN add-on): the voice client's state and the recorder's flags; nothing is recorded or sent.
using UnityEngine;
using VoiceState = ExitGames.Client.Photon.LoadBalancing.ClientState;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum ClientState { Uninitialized, PeerCreated, Queued, Authenticated, JoinedLobby, DisconnectingFromMasterserver, ConnectingToGameserver, ConnectedToGameserver, Joining, Joined, Leaving, DisconnectingFromGameserver, ConnectingToMasterserver, QueuedComingFromGameserver, Disconnecting, Disconnected, ConnectedToMaster, ConnectingToNameServer, ConnectedToNameServer, DisconnectingFromNameServer, Authenticating }
}

public class PhotonVoiceNetwork : MonoBehaviour
{
    static VoiceState state = VoiceState.Disconnected;

    public static VoiceState ClientState => state;

    // Joins the voice room of the current PUN room on a later frame, then tells the recorders' objects (OnJoinedVoiceRoom).
    public static bool Connect()
    {
        if (state != VoiceState.Disconnected) return false;
        state = VoiceState.ConnectingToMasterserver;
        PhotonNetwork.Enqueue(() =>
        {
            if (state != VoiceState.ConnectingToMasterserver) return;
            if (!PhotonNetwork.inRoom) { state = VoiceState.Disconnected; return; }
            state = VoiceState.Joined;
            foreach (var recorder in FindObjectsOfType<PhotonVoiceRecorder>()) PhotonNetwork.SendTo(recorder.gameObject, "OnJoinedVoiceRoom");
        });
        return true;
    }

    public static void Disconnect()
    {
        if (state == VoiceState.Disconnected) return;
        state = VoiceState.Disconnecting;
        PhotonNetwork.Enqueue(() => state = VoiceState.Disconnected);
    }

    internal static void Reset() { state = VoiceState.Disconnected; }
}

[DisallowMultipleComponent]
public class PhotonVoiceRecorder : Photon.MonoBehaviour
{
    public bool Transmit { get; set; }

    public bool IsTransmitting => Transmit && isActiveAndEnabled && photonView != null && photonView.isMine
        && PhotonVoiceNetwork.ClientState == VoiceState.Joined;
}
