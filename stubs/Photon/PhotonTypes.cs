// Stand-in for Photon PUN (classic): enums, options, players, rooms, RPC message info, streams and the PUN extensions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }
public enum ClientState { Uninitialized, PeerCreated, Queued, Authenticated, JoinedLobby, DisconnectingFromMasterserver, ConnectingToGameserver, ConnectedToGameserver, Joining, Joined, Leaving, DisconnectingFromGameserver, ConnectingToMasterserver, QueuedComingFromGameserver, Disconnecting, Disconnected, ConnectedToMaster, ConnectingToNameServer, ConnectedToNameServer, DisconnectingFromNameServer, Authenticating }
public enum CloudRegionCode { eu, us, asia, jp, au, usw, sa, cae, kr, @in, ru, rue, none }
public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }
public enum CustomAuthenticationType : byte { Custom = 0, Steam = 1, Facebook = 2, Oculus = 3, PlayStation = 4, Xbox = 5, None = byte.MaxValue }
public enum PhotonNetworkingMessage
{
    OnConnectedToPhoton, OnLeftRoom, OnMasterClientSwitched, OnPhotonCreateRoomFailed, OnPhotonJoinRoomFailed, OnCreatedRoom, OnJoinedLobby,
    OnDisconnectedFromPhoton, OnReceivedRoomListUpdate, OnJoinedRoom, OnPhotonPlayerConnected, OnPhotonPlayerDisconnected, OnPhotonRandomJoinFailed,
    OnConnectedToMaster, OnPhotonSerializeView, OnPhotonInstantiate, OnPhotonCustomRoomPropertiesChanged, OnPhotonPlayerPropertiesChanged
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class AuthenticationValues
{
    public CustomAuthenticationType AuthType { get; set; } = CustomAuthenticationType.None;
    public string AuthGetParameters { get; set; }
    public object AuthPostData { get; private set; }
    public string Token { get; set; }
    public string UserId { get; set; }
    public AuthenticationValues() { }
    public AuthenticationValues(string userId) { UserId = userId; }
    public virtual void SetAuthPostData(string stringData) { AuthPostData = string.IsNullOrEmpty(stringData) ? null : stringData; }
    public virtual void AddAuthParameter(string key, string value)
    {
        AuthGetParameters = (string.IsNullOrEmpty(AuthGetParameters) ? "" : AuthGetParameters + "&") + Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value);
    }
}

public class TypedLobby
{
    public string Name;
    public LobbyType Type;
    public static readonly TypedLobby Default = new TypedLobby();
    public bool IsDefault => string.IsNullOrEmpty(Name) && Type == LobbyType.Default;
    public TypedLobby() { Name = string.Empty; }
    public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }
}

public class RoomOptions
{
    public bool IsVisible { get; set; } = true;
    public bool IsOpen { get; set; } = true;
    public byte MaxPlayers { get; set; }
    public int PlayerTtl { get; set; }
    public int EmptyRoomTtl { get; set; }
    public bool CleanupCacheOnLeave { get; set; } = true;
    public Hashtable CustomRoomProperties { get; set; }
    public string[] CustomRoomPropertiesForLobby { get; set; } = new string[0];
    public string[] Plugins { get; set; }
    public bool SuppressRoomEvents { get; set; }
    public bool PublishUserId { get; set; }
}

public class PhotonPlayer
{
    string nickName;
    public int ID { get; internal set; }
    public readonly bool IsLocal;
    public string UserId { get; internal set; }
    public bool IsInactive { get; internal set; }
    public Hashtable CustomProperties { get; } = new Hashtable();

    public PhotonPlayer(bool isLocal, int actorID, string name) { IsLocal = isLocal; ID = actorID; nickName = name ?? string.Empty; }

    public string NickName
    {
        get { return nickName; }
        set
        {
            if (!IsLocal) { Debug.LogError("Error: Cannot set the name of a remote player!"); return; }
            nickName = value ?? string.Empty;
        }
    }

    public bool IsMasterClient => PhotonNetwork.room != null && PhotonNetwork.room.MasterClientId == ID;

    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null) return;
        var props = propertiesToSet.StripToStringKeys();
        if (!PhotonNetwork.Matches(CustomProperties, expectedValues)) { Debug.LogWarning("SetCustomProperties: the expected values do not match, nothing changed."); return; }
        CustomProperties.MergeStringKeys(props);
        CustomProperties.StripKeysWithNullValues();
        PhotonNetwork.Send(PhotonNetworkingMessage.OnPhotonPlayerPropertiesChanged, this, props);
    }

    public static PhotonPlayer Find(int ID)
    {
        if (PhotonNetwork.player.ID == ID) return PhotonNetwork.player;
        return PhotonNetwork.room != null ? PhotonNetwork.room.FindPlayer(ID) : null;
    }

    public override bool Equals(object p) { var o = p as PhotonPlayer; return o != null && o.ID == ID; }
    public override int GetHashCode() => ID;
    public override string ToString() => string.Format("#{0:00} '{1}'{2}", ID, NickName, IsInactive ? " (inactive)" : "");
}

public class RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    public string Name { get; internal set; }
    public Hashtable CustomProperties { get; } = new Hashtable();
    public byte MaxPlayers { get; set; }
    public bool IsOpen { get; set; } = true;
    public bool IsVisible { get; set; } = true;
    public int PlayerCount => players.Count;
    public override string ToString() => string.Format("Room: '{0}' {1},{2} {4}/{3} players.", Name, IsVisible ? "visible" : "hidden", IsOpen ? "open" : "closed", MaxPlayers, PlayerCount);
}

public class Room : RoomInfo
{
    internal int lastActor;
    public int MasterClientId { get; internal set; }
    public bool AutoCleanUp { get; internal set; }
    public string[] PropertiesListedInLobby { get; private set; }

    internal Room(string name, RoomOptions options)
    {
        options = options ?? new RoomOptions();
        Name = name;
        IsVisible = options.IsVisible;
        IsOpen = options.IsOpen;
        MaxPlayers = options.MaxPlayers;
        AutoCleanUp = options.CleanupCacheOnLeave;
        PropertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
        if (options.CustomRoomProperties != null) CustomProperties.MergeStringKeys(options.CustomRoomProperties);
    }

    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null) return;
        var props = propertiesToSet.StripToStringKeys();
        if (!PhotonNetwork.Matches(CustomProperties, expectedValues)) { Debug.LogWarning("SetCustomProperties: the expected values do not match, nothing changed."); return; }
        CustomProperties.MergeStringKeys(props);
        CustomProperties.StripKeysWithNullValues();
        PhotonNetwork.Send(PhotonNetworkingMessage.OnPhotonCustomRoomPropertiesChanged, props);
    }

    internal PhotonPlayer FindPlayer(int id) => players.FirstOrDefault(p => p.ID == id);
}

public struct PhotonMessageInfo
{
    readonly int timeInt;
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;
    public PhotonMessageInfo(PhotonPlayer player, int timestamp, PhotonView view) { sender = player; timeInt = timestamp; photonView = view; }
    public double timestamp => (uint)timeInt / 1000.0;
    public override string ToString() => string.Format("[PhotonMessageInfo: Sender='{1}' Senttime={0}]", timestamp, sender);
}

public class PhotonStream
{
    readonly bool write;
    readonly List<object> written = new List<object>();
    readonly object[] incoming;
    int current;

    public PhotonStream(bool write, object[] incomingData) { this.write = write; incoming = incomingData ?? new object[0]; }
    public bool isWriting => write;
    public bool isReading => !write;
    public int Count => write ? written.Count : incoming.Length;

    public void SendNext(object obj)
    {
        if (!write) { Debug.LogError("Error: you cannot write/send to this stream as you're not the owner"); return; }
        written.Add(obj);
    }

    public object ReceiveNext()
    {
        if (write) { Debug.LogError("Error: you cannot read this stream that you are writing!"); return null; }
        return incoming[current++];
    }

    public object[] ToArray() => write ? written.ToArray() : incoming;
}

public static class Extensions
{
    public static bool AlmostEquals(this float target, float second, float floatDiff) => Mathf.Abs(target - second) < floatDiff;

    public static void MergeStringKeys(this IDictionary target, IDictionary addHash)
    {
        if (addHash == null || target.Equals(addHash)) return;
        foreach (object key in addHash.Keys) if (key is string) target[key] = addHash[key];
    }

    public static Hashtable StripToStringKeys(this IDictionary original)
    {
        var h = new Hashtable();
        if (original != null) foreach (object key in original.Keys) if (key is string) h[key] = original[key];
        return h;
    }

    public static void StripKeysWithNullValues(this IDictionary original)
    {
        foreach (object key in original.Keys.Cast<object>().ToList()) if (original[key] == null) original.Remove(key);
    }

    public static string ToStringFull(this IDictionary origin)
    {
        var sb = new StringBuilder("{");
        foreach (object key in origin.Keys) sb.Append(sb.Length > 1 ? ", " : "").Append('(').Append(key?.GetType().Name).Append(')').Append(key).Append('=').Append('(').Append(origin[key]?.GetType().Name).Append(')').Append(origin[key]);
        return sb.Append('}').ToString();
    }

    public static PhotonView[] GetPhotonViewsInChildren(this GameObject go) => go.GetComponentsInChildren<PhotonView>(true);
}
