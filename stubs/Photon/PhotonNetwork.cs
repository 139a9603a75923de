// Stand-in for Photon PUN (classic): PhotonNetwork as one in-process client. Rooms are kept locally (a room's creator is its
// master), callbacks reach every live MonoBehaviour declaring them, RPCs and serialize calls reach the PhotonViews of this process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonNetwork
{
    public const string versionPUN = "1.88";
    public const int MAX_VIEW_IDS = 1000;
    public delegate void EventCallback(byte eventCode, object content, int senderId);
    public static EventCallback OnEventCall;

    public static string gameVersion;
    public static AuthenticationValues AuthValues;
    public static CloudRegionCode CloudRegion = CloudRegionCode.none;
    public static bool autoJoinLobby = true;
    public static bool autoCleanUpPlayerObjects = true;
    public static bool isMessageQueueRunning = true;
    public static int sendRate = 20;
    public static int sendRateOnSerialize = 10;
    public static PhotonPlayer player { get; } = new PhotonPlayer(true, -1, "");

    const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    static ClientState state = ClientState.PeerCreated;
    static bool linked, offline, inLobby;
    static Room current;
    static int lastSub;
    static float nextSerialize;
    static PhotonHandler handler;
    internal static readonly List<Room> rooms = new List<Room>();
    static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    static readonly Queue<Action> queue = new Queue<Action>();
    static readonly Dictionary<Type, MethodInfo[]> rpcMethods = new Dictionary<Type, MethodInfo[]>();

    public static bool connected => offline || linked;
    public static bool connecting => !connected && state != ClientState.PeerCreated && state != ClientState.Disconnected;
    public static ClientState connectionStateDetailed => state;
    public static bool insideLobby => inLobby;
    public static Room room => current;
    public static bool inRoom => state == ClientState.Joined;
    public static bool isMasterClient => offline || (current != null && current.MasterClientId == player.ID);
    public static PhotonPlayer[] playerList => current == null ? new PhotonPlayer[0] : current.players.OrderBy(p => p.ID).ToArray();
    public static PhotonPlayer[] otherPlayers => playerList.Where(p => !p.IsLocal).ToArray();
    public static string playerName { get { return player.NickName; } set { player.NickName = value; } }
    public static int ServerTimestamp => Environment.TickCount;
    public static double time => (uint)ServerTimestamp / 1000.0;

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline) return;
            if (value && linked) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
            offline = value;
            current = null;
            player.ID = -1;
            state = value ? ClientState.ConnectedToMaster : ClientState.PeerCreated;
            if (value) Send(PhotonNetworkingMessage.OnConnectedToMaster);
        }
    }

    // ---- connection: each step is a message handled on a later frame by the hidden PhotonHandler ----

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (offline) { Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline."); offlineMode = false; }
        if (state != ClientState.PeerCreated && state != ClientState.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
            return false;
        }
        PhotonNetwork.gameVersion = gameVersion;
        state = ClientState.ConnectingToMasterserver;
        Enqueue(() =>
        {
            if (state != ClientState.ConnectingToMasterserver) return;
            linked = true;
            state = ClientState.Authenticating;
            player.UserId = AuthValues != null && !string.IsNullOrEmpty(AuthValues.UserId) ? AuthValues.UserId : Guid.NewGuid().ToString();
            Send(PhotonNetworkingMessage.OnConnectedToPhoton);
            Enqueue(OnMaster);
        });
        return true;
    }

    public static bool ConnectToMaster(string masterServerAddress, int port, string appID, string gameVersion) => ConnectUsingSettings(gameVersion);
    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion) { CloudRegion = region; return ConnectUsingSettings(gameVersion); }

    static void OnMaster()
    {
        if (!linked) return;
        if (autoJoinLobby) { state = ClientState.Authenticated; JoinLobby(); }
        else { state = ClientState.ConnectedToMaster; Send(PhotonNetworkingMessage.OnConnectedToMaster); }
    }

    public static void Disconnect()
    {
        if (offline)
        {
            offline = false;
            if (current != null) { LeftRoom(); Send(PhotonNetworkingMessage.OnLeftRoom); }
            state = ClientState.Disconnected;
            Send(PhotonNetworkingMessage.OnDisconnectedFromPhoton);
            return;
        }
        if (state == ClientState.PeerCreated || state == ClientState.Disconnected) return;
        state = ClientState.Disconnecting;
        Enqueue(() =>
        {
            bool wasInRoom = current != null;
            if (wasInRoom) LeftRoom();
            linked = inLobby = false;
            state = ClientState.Disconnected;
            if (wasInRoom) Send(PhotonNetworkingMessage.OnLeftRoom);
            Send(PhotonNetworkingMessage.OnDisconnectedFromPhoton);
        });
    }

    static void JoinLobby()
    {
        Enqueue(() =>
        {
            if (!linked || current != null) return;
            inLobby = true;
            state = ClientState.JoinedLobby;
            Send(PhotonNetworkingMessage.OnJoinedLobby);
            Send(PhotonNetworkingMessage.OnReceivedRoomListUpdate);
        });
    }

    public static RoomInfo[] GetRoomList() => inLobby ? rooms.Where(r => r.IsVisible).Cast<RoomInfo>().ToArray() : new RoomInfo[0];

    // ---- rooms ----

    public static bool CreateRoom(string roomName) => CreateRoom(roomName, null, null, null);
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null) => Enter("CreateRoom", roomName, roomOptions, false, true);
    public static bool JoinRoom(string roomName, string[] expectedUsers = null) => Enter("JoinRoom", roomName, null, true, false);
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null) => Enter("JoinOrCreateRoom", roomName, roomOptions, true, true);
    public static bool JoinRandomRoom() => JoinRandomRoom(null, 0);

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        if (!OnMasterServer("JoinRandomRoom")) return false;
        if (offline) { EnterRoom(new Room("offline room", null), true); return true; }
        state = ClientState.Joining;
        Enqueue(() =>
        {
            if (state != ClientState.Joining) return;
            var r = rooms.FirstOrDefault(x => x.IsOpen && x.IsVisible && (x.MaxPlayers == 0 || x.PlayerCount < x.MaxPlayers)
                && (expectedMaxPlayers == 0 || x.MaxPlayers == expectedMaxPlayers) && Matches(x.CustomProperties, expectedCustomRoomProperties));
            if (r == null) JoinFailed(PhotonNetworkingMessage.OnPhotonRandomJoinFailed, 32760, "No match found");
            else EnterRoom(r, false);
        });
        return true;
    }

    static bool OnMasterServer(string op)
    {
        if (current != null) { Debug.LogError(op + " failed. Leave the current room before entering another."); return false; }
        if (offline || (linked && (state == ClientState.ConnectedToMaster || state == ClientState.JoinedLobby))) return true;
        Debug.LogError(op + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    static bool Enter(string op, string name, RoomOptions options, bool join, bool create)
    {
        if (!OnMasterServer(op)) return false;
        if (string.IsNullOrEmpty(name))
        {
            if (join) { Debug.LogError(op + " failed. A roomname is required."); return false; }
            name = Guid.NewGuid().ToString();
        }
        if (offline) { EnterRoom(new Room(name, options), true); return true; }
        state = ClientState.Joining;
        Enqueue(() =>
        {
            if (state != ClientState.Joining) return;
            var r = rooms.FirstOrDefault(x => x.Name == name);
            if (r == null && create) { r = new Room(name, options); rooms.Add(r); EnterRoom(r, true); }
            else if (r == null) JoinFailed(PhotonNetworkingMessage.OnPhotonJoinRoomFailed, 32758, "Game does not exist");
            else if (!join) JoinFailed(PhotonNetworkingMessage.OnPhotonCreateRoomFailed, 32766, "A game with the specified id already exist.");
            else if (!r.IsOpen) JoinFailed(PhotonNetworkingMessage.OnPhotonJoinRoomFailed, 32764, "Game closed");
            else if (r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers) JoinFailed(PhotonNetworkingMessage.OnPhotonJoinRoomFailed, 32765, "Game full");
            else EnterRoom(r, false);
        });
        return true;
    }

    static void JoinFailed(PhotonNetworkingMessage message, short code, string text)
    {
        state = inLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMaster;
        Send(message, code, text);
    }

    static void EnterRoom(Room r, bool created)
    {
        EnsureHandler();
        current = r;
        inLobby = false;
        player.ID = ++r.lastActor;
        r.players.Add(player);
        if (created || r.FindPlayer(r.MasterClientId) == null) r.MasterClientId = player.ID;
        state = ClientState.Joined;
        nextSerialize = 0;
        if (created) Send(PhotonNetworkingMessage.OnCreatedRoom);
        Send(PhotonNetworkingMessage.OnJoinedRoom);
    }

    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (offline)
        {
            if (current == null) return false;
            LeftRoom();
            state = ClientState.ConnectedToMaster;
            Send(PhotonNetworkingMessage.OnLeftRoom);
            return true;
        }
        if (state != ClientState.Joined) { Debug.LogWarning("PhotonNetwork.LeaveRoom() called while not in a room (or leaving one). Current state: " + state); return false; }
        state = ClientState.Leaving;
        Enqueue(() =>
        {
            if (state != ClientState.Leaving) return;
            LeftRoom();
            state = ClientState.ConnectingToMasterserver;
            Send(PhotonNetworkingMessage.OnLeftRoom);
            Enqueue(OnMaster);
        });
        return true;
    }

    static void LeftRoom()
    {
        var r = current;
        current = null;
        r.players.RemoveAll(p => p.IsLocal);
        if (r.players.Count == 0) rooms.Remove(r);
        else if (r.FindPlayer(r.MasterClientId) == null) r.MasterClientId = r.players.Min(p => p.ID);
        player.ID = -1;
        if (autoCleanUpPlayerObjects) DestroyViews(v => true);
    }

    public static void SetPlayerCustomProperties(Hashtable customProperties)
    {
        if (customProperties == null)
        {
            customProperties = new Hashtable();
            foreach (var key in player.CustomProperties.Keys) customProperties[key] = null;
        }
        player.SetCustomProperties(customProperties);
    }

    static void SwitchMaster(int id)
    {
        if (current.MasterClientId == id) return;
        current.MasterClientId = id;
        Send(PhotonNetworkingMessage.OnMasterClientSwitched, current.FindPlayer(id));
    }

    internal static void RemoteLeft(PhotonPlayer p)
    {
        var r = rooms.FirstOrDefault(x => x.players.Any(q => ReferenceEquals(q, p)));
        if (r == null) return;
        if (r != current)
        {
            r.players.Remove(p);
            if (r.players.Count == 0) rooms.Remove(r);
            else if (r.MasterClientId == p.ID) r.MasterClientId = r.players.Min(q => q.ID);
            return;
        }
        if (r.MasterClientId == p.ID) SwitchMaster(r.players.Where(q => q.ID != p.ID).Min(q => q.ID));
        if (r.AutoCleanUp) DestroyViews(v => v.ownerId == p.ID);
        r.players.Remove(p);
        Send(PhotonNetworkingMessage.OnPhotonPlayerDisconnected, p);
    }

    internal static bool Matches(Hashtable have, Hashtable expected) => expected == null || expected.Keys.All(k => Equals(have[k], expected[k]));

    // ---- views, instantiation ----

    internal static void Register(PhotonView v) { if (v.viewID != 0) views[v.viewID] = v; }

    internal static void Unregister(PhotonView v)
    {
        PhotonView o;
        if (v.viewID != 0 && views.TryGetValue(v.viewID, out o) && ReferenceEquals(o, v)) views.Remove(v.viewID);
    }

    internal static PhotonView GetView(int viewID)
    {
        PhotonView v;
        return views.TryGetValue(viewID, out v) && v != null ? v : null;
    }

    static int Allocate(int ownerId)
    {
        for (int n = 1; n < MAX_VIEW_IDS; n++)
        {
            lastSub = lastSub % (MAX_VIEW_IDS - 1) + 1;
            int id = ownerId * MAX_VIEW_IDS + lastSub;
            if (views.ContainsKey(id)) continue;
            return id;
        }
        throw new Exception("AllocateViewID() failed. User " + ownerId + " is out of subIds, as all viewIDs are used.");
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group) => Instantiate(prefabName, position, rotation, group, null);

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!inRoom) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + state); return null; }
        return Spawn(player, prefabName, position, rotation, group, data);
    }

    internal static GameObject Spawn(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        var prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)"); return null; }
        if (prefab.GetComponent<PhotonView>() == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Prefab must have a PhotonView component."); return null; }
        bool mine = owner == null || owner.IsLocal;
        object[] sent;
        if (mine && !Wire(data ?? new object[0], out sent)) return null;
        var go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
        int ownerId = owner == null ? 0 : owner.ID;
        var vs = go.GetPhotonViewsInChildren();
        foreach (var v in vs)
        {
            v.isRuntimeInstantiated = true;
            v.instantiatedRoot = go;
            v.instantiationData = data;
            v.group = group;
            v.viewID = Allocate(ownerId);
        }
        if (mine) PhotonRemote.Report(vs[0], "Instantiate", new object[] { prefabName, position, rotation, data });
        foreach (var mb in go.GetComponents<MonoBehaviour>()) Call(mb, PhotonNetworkingMessage.OnPhotonInstantiate.ToString(), new PhotonMessageInfo(owner ?? player, ServerTimestamp, null));
        return go;
    }

    public static void Destroy(PhotonView targetView)
    {
        if (targetView == null) { Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null."); return; }
        Destroy(targetView.gameObject);
    }

    public static void Destroy(GameObject targetGo)
    {
        var v = targetGo != null ? targetGo.GetComponent<PhotonView>() : null;
        if (v == null) { Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo); return; }
        if (!v.isMine && !isMasterClient) { Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + v); return; }
        if (!v.isRuntimeInstantiated) { Debug.LogError("Failed to 'network-remove' GameObject because it's missing a valid InstantiationId on view: " + v); return; }
        foreach (var cv in targetGo.GetPhotonViewsInChildren()) Unregister(cv);
        PhotonRemote.Report(v, "Destroy", new object[0]);
        UnityEngine.Object.Destroy(targetGo);
    }

    static void DestroyViews(Func<PhotonView, bool> which)
    {
        foreach (var v in views.Values.Where(v => v != null && v.isRuntimeInstantiated && which(v)).ToList())
        {
            views.Remove(v.viewID);
            var go = v.instantiatedRoot != null ? v.instantiatedRoot : v.gameObject;
            if (go != null) UnityEngine.Object.Destroy(go);
        }
    }

    // ---- RPCs, events, serialization ----

    static bool CanSend(PhotonView view, string methodName)
    {
        if (view == null || view.viewID < 1) { Debug.LogError("Illegal view ID: " + (view == null ? 0 : view.viewID) + " method: " + methodName); return false; }
        if (!connected) { Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!"); return false; }
        if (current == null) { Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all."); return false; }
        return true;
    }

    public static void RPC(PhotonView view, string methodName, PhotonTargets target, bool encrypt, params object[] parameters)
    {
        if (!CanSend(view, methodName)) return;
        var args = parameters ?? new object[0];
        object[] sent;
        bool masterIsMe = target == PhotonTargets.MasterClient && isMasterClient;
        if (!masterIsMe && Wire(args, out sent))
        {
            PhotonRemote.Report(view, methodName, sent);
            if (target == PhotonTargets.AllViaServer || target == PhotonTargets.AllBufferedViaServer) Enqueue(() => Execute(view, methodName, sent, player));
        }
        if (masterIsMe || target == PhotonTargets.All || target == PhotonTargets.AllBuffered) Execute(view, methodName, args, player);
    }

    // Runs the [PunRPC] methods of that name on the components of the view's GameObject, with an optional trailing PhotonMessageInfo.
    internal static void Execute(PhotonView view, string methodName, object[] args, PhotonPlayer sender)
    {
        if (view == null) { Debug.LogWarning("Received RPC \"" + methodName + "\" for a PhotonView that does not exist."); return; }
        var info = new PhotonMessageInfo(sender, ServerTimestamp, view);
        int found = 0;
        foreach (var mb in view.GetComponents<MonoBehaviour>())
        {
            if (mb == null) continue;
            MethodInfo[] methods;
            if (!rpcMethods.TryGetValue(mb.GetType(), out methods))
                rpcMethods[mb.GetType()] = methods = mb.GetType().GetMethods(Flags).Where(m => m.IsDefined(typeof(PunRPC), true)).ToArray();
            foreach (var m in methods.Where(m => m.Name == methodName))
            {
                var ps = m.GetParameters();
                object[] call = null;
                if (ps.Length == args.Length && Match(ps, args)) call = args;
                else if (ps.Length == args.Length + 1 && ps[args.Length].ParameterType == typeof(PhotonMessageInfo) && Match(ps, args)) call = args.Concat(new object[] { info }).ToArray();
                else if (ps.Length == 1 && ps[0].ParameterType == typeof(object[])) call = new object[] { args };
                if (call == null) continue;
                found++;
                try { m.Invoke(mb, call); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
        if (found == 0)
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: "
                + string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name)));
        else if (found > 1)
            Debug.LogWarning("PhotonView with ID " + view.viewID + " has " + found + " methods \"" + methodName + "\" that takes " + args.Length + " argument(s). Should be just one?");
    }

    static bool Match(ParameterInfo[] ps, object[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            var t = ps[i].ParameterType;
            if (args[i] == null ? t.IsValueType : !t.IsInstanceOfType(args[i])) return false;
        }
        return true;
    }

    // What goes over the wire is serialized and read back, so types Photon could not send fail here as they would there.
    internal static bool Wire(object[] data, out object[] copy)
    {
        try { copy = (object[])Protocol.Deserialize(Protocol.Serialize(data)); return true; }
        catch (Exception e) { Debug.LogError("Photon could not serialize the outgoing message: " + e.Message); copy = null; return false; }
    }

    // Each send interval, the views owned here write their stream (only while others are in the room, as PUN does).
    static void RunViewUpdate()
    {
        if (current == null || offline || current.PlayerCount < 2) return;
        foreach (var v in views.Values.ToList())
        {
            if (v == null || !v.isMine || !v.gameObject.activeInHierarchy) continue;
            var stream = new PhotonStream(true, null);
            Observe(v, stream);
            object[] sent;
            if (stream.Count > 0 && Wire(stream.ToArray(), out sent)) PhotonRemote.Report(v, PhotonNetworkingMessage.OnPhotonSerializeView.ToString(), sent);
        }
    }

    internal static void Observe(PhotonView v, PhotonStream stream)
    {
        var info = new PhotonMessageInfo(v.owner ?? player, ServerTimestamp, v);
        foreach (var mb in v.GetComponents<MonoBehaviour>())
            if (!(mb is PhotonView)) Call(mb, PhotonNetworkingMessage.OnPhotonSerializeView.ToString(), stream, info);
    }

    // ---- callbacks and the message queue ----

    // PUN's SendMonoMessage: one argument is passed as is, several as one object[].
    internal static void Send(PhotonNetworkingMessage message, params object[] args)
    {
        object[] arg = args.Length == 0 ? args : new[] { args.Length == 1 ? args[0] : args };
        foreach (var mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()) Call(mb, message.ToString(), arg);
    }

    internal static void SendTo(GameObject go, string methodName)
    {
        foreach (var mb in go.GetComponents<MonoBehaviour>()) Call(mb, methodName);
    }

    // Calls the most derived method of that name (private included) taking no arguments or these ones.
    static void Call(MonoBehaviour mb, string methodName, params object[] args)
    {
        if (mb == null) return;
        for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var m in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
            {
                if (m.Name != methodName) continue;
                var ps = m.GetParameters();
                if (ps.Length != 0 && (ps.Length != args.Length || !Match(ps, args))) continue;
                try { m.Invoke(mb, ps.Length == 0 ? null : args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
    }

    internal static void Enqueue(Action message)
    {
        EnsureHandler();
        queue.Enqueue(message);
    }

    static void EnsureHandler()
    {
        if (handler != null) return;
        var go = new GameObject("PhotonMono");
        UnityEngine.Object.DontDestroyOnLoad(go);
        handler = go.AddComponent<PhotonHandler>();
    }

    internal static void Pump()
    {
        for (int n = queue.Count; n > 0 && isMessageQueueRunning; n--) queue.Dequeue()();
        if (!isMessageQueueRunning || sendRateOnSerialize <= 0 || Time.time < nextSerialize) return;
        nextSerialize = Time.time + 1f / sendRateOnSerialize;
        RunViewUpdate();
    }

    internal static void Reset()
    {
        queue.Clear();
        rooms.Clear();
        views.Clear();
        current = null;
        linked = offline = inLobby = false;
        state = ClientState.PeerCreated;
        player.ID = -1;
        player.NickName = "";
        player.UserId = null;
        player.CustomProperties.Clear();
        AuthValues = null;
        OnEventCall = null;
        isMessageQueueRunning = true;
    }
}

// The hidden object that handles Photon's messages each frame, as PUN's PhotonHandler does.
internal sealed class PhotonHandler : MonoBehaviour
{
    void Update() { PhotonNetwork.Pump(); }
}
