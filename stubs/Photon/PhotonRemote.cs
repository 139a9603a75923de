// Stand-in for Photon PUN: the other clients that PUN's server would relay (no PUN type). The host or tests drive them here;
// what the local client sends to them is reported through Sent. Messages from them arrive on the next frame, like PUN's.
using System;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonRemote
{
    // (view or null, RPC method name / "OnPhotonSerializeView" / "Instantiate" / "Destroy" / "RaiseEvent", data as received).
    public static event Action<PhotonView, string, object[]> Sent;

    internal static void Report(PhotonView view, string name, object[] data) { if (!PhotonNetwork.offlineMode) Sent?.Invoke(view, name, data); }

    // A room made by another client (its master), listed in the lobby so JoinRoom/JoinRandomRoom find it.
    public static Room OpenRoom(string name, RoomOptions options = null, string masterNickName = "Remote")
    {
        var r = new Room(name, options);
        var p = NewPlayer(r, masterNickName, null);
        r.players.Add(p);
        r.MasterClientId = p.ID;
        PhotonNetwork.rooms.Add(r);
        if (PhotonNetwork.insideLobby) PhotonNetwork.Enqueue(() => PhotonNetwork.Send(PhotonNetworkingMessage.OnReceivedRoomListUpdate));
        return r;
    }

    // Another client joins the given room, or the local client's room.
    public static PhotonPlayer Join(string nickName, string userId = null, Hashtable properties = null, Room room = null)
    {
        room = room ?? PhotonNetwork.room;
        if (room == null) throw new InvalidOperationException("PhotonRemote.Join: no room to join.");
        var p = NewPlayer(room, nickName, userId);
        if (properties != null) p.CustomProperties.MergeStringKeys(properties);
        PhotonNetwork.Enqueue(() =>
        {
            room.players.Add(p);
            if (room == PhotonNetwork.room) PhotonNetwork.Send(PhotonNetworkingMessage.OnPhotonPlayerConnected, p);
        });
        return p;
    }

    static PhotonPlayer NewPlayer(Room room, string nickName, string userId)
        => new PhotonPlayer(false, ++room.lastActor, nickName) { UserId = userId ?? Guid.NewGuid().ToString() };

    public static void Leave(PhotonPlayer player) { PhotonNetwork.Enqueue(() => PhotonNetwork.RemoteLeft(player)); }

    // Another client's PhotonNetwork.Instantiate as it arrives here (at once): the prefab registered in Resources, owned by that player.
    public static GameObject Instantiate(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, object[] data = null)
    {
        object[] received = null;
        if (data != null && !PhotonNetwork.Wire(data, out received)) return null;
        return PhotonNetwork.Spawn(owner, prefabName, position, rotation, 0, received);
    }

    public static void Rpc(PhotonPlayer sender, PhotonView view, string methodName, params object[] args)
    {
        object[] received;
        if (PhotonNetwork.Wire(args ?? new object[0], out received)) PhotonNetwork.Enqueue(() => PhotonNetwork.Execute(view, methodName, received, sender));
    }

    // A stream sample written by the view's owner elsewhere, read by the view's observed components here.
    public static void Serialize(PhotonView view, params object[] values)
    {
        object[] received;
        if (PhotonNetwork.Wire(values, out received)) PhotonNetwork.Enqueue(() => { if (view != null) PhotonNetwork.Observe(view, new PhotonStream(false, received)); });
    }

    public static void RaiseEvent(PhotonPlayer sender, byte eventCode, object content)
    {
        object[] received;
        if (PhotonNetwork.Wire(new[] { content }, out received)) PhotonNetwork.Enqueue(() => PhotonNetwork.OnEventCall?.Invoke(eventCode, received[0], sender.ID));
    }

    public static void SetRoomProperties(Hashtable properties)
    {
        var room = PhotonNetwork.room;
        object[] received;
        if (!PhotonNetwork.Wire(new object[] { properties.StripToStringKeys() }, out received)) return;
        PhotonNetwork.Enqueue(() =>
        {
            if (room == null || room != PhotonNetwork.room) return;
            room.CustomProperties.MergeStringKeys((Hashtable)received[0]);
            room.CustomProperties.StripKeysWithNullValues();
            PhotonNetwork.Send(PhotonNetworkingMessage.OnPhotonCustomRoomPropertiesChanged, received[0]);
        });
    }

    // Back to a fresh, disconnected client with no rooms (for tests that share the process).
    public static void Reset() { PhotonNetwork.Reset(); PhotonVoiceNetwork.Reset(); }
}
