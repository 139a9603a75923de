// Stand-in for Photon PUN: the other clients, which PUN's server would relay (no PUN type). Tests drive them here, and what the
// local client sends them is reported through Sent. What they send arrives on a later frame, as it would from the server.
using System;
using UnityEngine;

public static class PhotonRemote
{
    // (view, RPC method name / "OnPhotonSerializeView" / "Instantiate", data as the others receive it).
    public static event Action<PhotonView, string, object[]> Sent;

    internal static void Report(PhotonView view, string name, object[] data) => Sent?.Invoke(view, name, data);

    // A room opened by another client, its master, which JoinRoom and JoinRandomRoom find.
    public static void OpenRoom(string name, RoomOptions options = null, string masterNickName = "Remote")
    {
        var room = new Room(name, options);
        var master = new PhotonPlayer(masterNickName) { ID = room.NewPlayerId() };
        room._players.Add(master);
        room.MasterClientId = master.ID;
        PhotonNetwork._rooms.Add(room);
    }

    // Another client enters the local client's room; its player is returned at once.
    public static PhotonPlayer Join(string nickName)
    {
        var room = PhotonNetwork.room ?? throw new InvalidOperationException("PhotonRemote.Join: the local client is in no room");
        var guest = new PhotonPlayer(nickName) { ID = room.NewPlayerId() };
        PhotonNetwork.Later(() =>
        {
            room._players.Add(guest);
            if (room == PhotonNetwork.room) PhotonNetwork.Tell("OnPhotonPlayerConnected", guest);
        });
        return guest;
    }

    // Another client's PhotonNetwork.Instantiate, as it arrives here (at once).
    public static GameObject Instantiate(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, object[] data = null)
    {
        object[] received = null;
        if (data != null && !PhotonNetwork.TrySend(data, out received)) return null;
        return PhotonNetwork.Spawn(owner, prefabName, position, rotation, received);
    }

    public static void Rpc(PhotonPlayer sender, PhotonView view, string methodName, params object[] args)
    {
        if (PhotonNetwork.TrySend(args ?? new object[0], out var received)) PhotonNetwork.Later(() => PhotonNetwork.Run(view, methodName, received, sender));
    }

    // A sample of the view's state written by its owner elsewhere, read by the view's components here.
    public static void Serialize(PhotonView view, params object[] values)
    {
        if (PhotonNetwork.TrySend(values, out var received)) PhotonNetwork.Later(() => { if (view != null) PhotonNetwork.Stream(view, new PhotonStream(false, received)); });
    }

    // Back to a disconnected client with no rooms, for tests that share the process.
    public static void Reset() { PhotonNetwork.Reset(); PhotonVoiceNetwork.Reset(); }
}
