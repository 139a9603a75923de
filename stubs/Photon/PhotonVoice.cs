// Stand-in for Photon Voice (classic PUN add-on): the voice client's state and the recorder's flags; nothing is recorded or sent.
using UnityEngine;
using VoiceState = ExitGames.Client.Photon.LoadBalancing.ClientState;

namespace ExitGames.Client.Photon.LoadBalancing
{
    // The voice client's states that this stand-in goes through.
    public enum ClientState { Disconnected, ConnectingToMasterserver, Joined, Disconnecting }
}

public static class PhotonVoiceNetwork
{
    static VoiceState _state = VoiceState.Disconnected;

    public static VoiceState ClientState => _state;

    // Joins the voice room of the current room on a later frame, then calls OnJoinedVoiceRoom on the recorders' objects.
    public static bool Connect()
    {
        if (_state != VoiceState.Disconnected) return false;
        _state = VoiceState.ConnectingToMasterserver;
        PhotonNetwork.Later(() =>
        {
            if (_state != VoiceState.ConnectingToMasterserver) return;
            _state = PhotonNetwork.inRoom ? VoiceState.Joined : VoiceState.Disconnected;
            if (_state != VoiceState.Joined) return;
            foreach (var recorder in Object.FindObjectsOfType<PhotonVoiceRecorder>())
                foreach (var behaviour in recorder.GetComponents<MonoBehaviour>()) Engine.Call(behaviour, "OnJoinedVoiceRoom");
        });
        return true;
    }

    public static void Disconnect()
    {
        if (_state == VoiceState.Disconnected) return;
        _state = VoiceState.Disconnecting;
        PhotonNetwork.Later(() => _state = VoiceState.Disconnected);
    }

    internal static void Reset() { _state = VoiceState.Disconnected; }
}

public class PhotonVoiceRecorder : Photon.MonoBehaviour
{
    public bool Transmit { get; set; }

    public bool IsTransmitting => Transmit && isActiveAndEnabled && photonView != null && photonView.isMine
        && PhotonVoiceNetwork.ClientState == VoiceState.Joined;
}
