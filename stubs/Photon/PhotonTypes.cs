// Stand-in for Photon PUN (classic): its enums, room options, players, rooms, RPC message info, streams and the float comparison.
using System;
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public enum PhotonTargets { All, Others, MasterClient }

// The client's states that this stand-in goes through.
public enum ClientState { Disconnected, ConnectingToMasterserver, JoinedLobby, Joining, Joined, Leaving, Disconnecting }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

// The program passes none (null): there is one lobby.
public class TypedLobby { }

public class RoomOptions
{
    public bool IsVisible { get; set; } = true;
    public byte MaxPlayers { get; set; }
    public Hashtable CustomRoomProperties { get; set; }
    // The properties a lobby would show of the room; this stand-in's lobby shows no room list.
    public string[] CustomRoomPropertiesForLobby { get; set; }
}

public class PhotonPlayer
{
    internal PhotonPlayer(string nickName) { NickName = nickName; }

    // Given by the room on entering it; -1 out of a room.
    public int ID { get; internal set; } = -1;
    public string NickName { get; set; }
    public Hashtable CustomProperties { get; } = new Hashtable();
    public bool IsMasterClient => PhotonNetwork.room != null && PhotonNetwork.room.MasterClientId == ID;
}

public class Room
{
    internal readonly List<PhotonPlayer> _players = new List<PhotonPlayer>();
    int _lastPlayerId;

    internal Room(string name, RoomOptions options)
    {
        Name = name;
        IsVisible = options?.IsVisible ?? true;
        MaxPlayers = options?.MaxPlayers ?? 0;
        if (options?.CustomRoomProperties != null) CustomProperties.Apply(options.CustomRoomProperties);
    }

    public string Name { get; }
    public bool IsVisible { get; }
    // 0: no limit.
    public byte MaxPlayers { get; }
    public int PlayerCount => _players.Count;
    public int MasterClientId { get; internal set; }
    public Hashtable CustomProperties { get; } = new Hashtable();

    public void SetCustomProperties(Hashtable propertiesToSet) => CustomProperties.Apply(propertiesToSet);

    internal bool IsFull => MaxPlayers > 0 && PlayerCount >= MaxPlayers;
    internal int NewPlayerId() => ++_lastPlayerId;
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    internal PhotonMessageInfo(PhotonPlayer sender) { this.sender = sender; }
}

// One sample of a view's state: written by the owner's components, read in the same order by the others'.
public class PhotonStream
{
    readonly List<object> _values;
    int _nextRead;

    internal PhotonStream(bool writing, object[] received)
    {
        isWriting = writing;
        _values = new List<object>(received ?? new object[0]);
    }

    public bool isWriting { get; }
    public void SendNext(object obj) => _values.Add(obj);
    public object ReceiveNext() => _values[_nextRead++];
    internal object[] ToArray() => _values.ToArray();
}

public static class PhotonFloatExtensions
{
    public static bool AlmostEquals(this float target, float second, float floatDiff) => Mathf.Abs(target - second) < floatDiff;
}
