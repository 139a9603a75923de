// Stand-in for Photon PUN (classic): PhotonNetwork, one client in this process. Rooms are kept here, and what a server would
// answer comes on a later frame through the callbacks that the program's MonoBehaviours declare by name. RPCs and streams reach
// this process's PhotonViews; what would go to the other clients is handed to PhotonRemote.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);
    // The program listens; no other client raises events here.
    public static EventCallback OnEventCall;

    // The program sets these: the client always joins the lobby on connecting, and sendRate is not used.
    public static bool autoJoinLobby = true;
    public static int sendRate = 20;
    // How many times a second the views owned here send their streams.
    public static int sendRateOnSerialize = 10;
    // While false, what arrives waits, to be handled in order once it is true again.
    public static bool isMessageQueueRunning = true;

    public static PhotonPlayer player { get; } = new PhotonPlayer("");

    static ClientState _state = ClientState.Disconnected;
    static Room _room;
    static Ticker _ticker;
    internal static readonly List<Room> _rooms = new List<Room>();
    static readonly Dictionary<int, PhotonView> _views = new Dictionary<int, PhotonView>();
    static readonly Queue<Action> _arriving = new Queue<Action>();
    static float _nextStreams;

    public static ClientState connectionStateDetailed => _state;
    public static bool connecting => _state == ClientState.ConnectingToMasterserver;
    public static bool connected => _state != ClientState.Disconnected && !connecting;
    public static bool insideLobby => _state == ClientState.JoinedLobby;
    public static bool inRoom => _state == ClientState.Joined;
    public static Room room => _room;
    public static bool isMasterClient => _room != null && _room.MasterClientId == player.ID;
    public static PhotonPlayer[] otherPlayers => _room == null ? new PhotonPlayer[0] : _room._players.Where(p => p != player).ToArray();

    // ---- connection ----

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (_state != ClientState.Disconnected) return false;
        _state = ClientState.ConnectingToMasterserver;
        Later(() => { if (_state == ClientState.ConnectingToMasterserver) _state = ClientState.JoinedLobby; });
        return true;
    }

    public static void Disconnect()
    {
        if (_state == ClientState.Disconnected || _state == ClientState.Disconnecting) return;
        _state = ClientState.Disconnecting;
        Later(() =>
        {
            bool wasInRoom = _room != null;
            if (wasInRoom) LeaveHere();
            _state = ClientState.Disconnected;
            if (wasInRoom) Tell("OnLeftRoom");
            Tell("OnDisconnectedFromPhoton");
        });
    }

    // ---- rooms: entered from the lobby; the one who opens a room is its master ----

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) => Enter(roomName ?? Guid.NewGuid().ToString(), roomOptions, false, true);
    public static bool JoinRoom(string roomName) => Enter(roomName, null, true, false);
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) => Enter(roomName, roomOptions, true, true);

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        return Request(() =>
        {
            var found = _rooms.FirstOrDefault(r => r.IsVisible && !r.IsFull && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
                && (expectedCustomRoomProperties == null || expectedCustomRoomProperties.All(p => Equals(r.CustomProperties[p.Key], p.Value))));
            if (found == null) Refused("OnPhotonRandomJoinFailed", "no visible room with a free place has these properties");
            else Arrive(found, false);
        });
    }

    static bool Enter(string name, RoomOptions options, bool join, bool create)
    {
        return Request(() =>
        {
            var found = _rooms.FirstOrDefault(r => r.Name == name);
            if (found == null && create) { found = new Room(name, options); _rooms.Add(found); Arrive(found, true); }
            else if (found == null) Refused("OnPhotonJoinRoomFailed", "there is no room " + name);
            else if (!join) Refused("OnPhotonCreateRoomFailed", "there is a room " + name + " already");
            else if (found.IsFull) Refused("OnPhotonJoinRoomFailed", "the room " + name + " is full");
            else Arrive(found, false);
        });
    }

    // The answer comes on a later frame, unless the client has left the lobby meanwhile.
    static bool Request(Action answer)
    {
        if (_state != ClientState.JoinedLobby)
        {
            Debug.LogError("[PhotonNetwork stand-in] rooms are entered from the lobby, and the client is " + _state);
            return false;
        }
        _state = ClientState.Joining;
        Later(() => { if (_state == ClientState.Joining) answer(); });
        return true;
    }

    // The program's handlers take the reason as an object[]; with no server there is no error code.
    static void Refused(string callback, string reason)
    {
        _state = ClientState.JoinedLobby;
        Tell(callback, new object[] { 0, reason });
    }

    static void Arrive(Room entered, bool created)
    {
        _room = entered;
        player.ID = entered.NewPlayerId();
        entered._players.Add(player);
        if (created) entered.MasterClientId = player.ID;
        _state = ClientState.Joined;
        if (created) Tell("OnCreatedRoom");
        Tell("OnJoinedRoom");
    }

    public static bool LeaveRoom()
    {
        if (_state != ClientState.Joined) return false;
        _state = ClientState.Leaving;
        Later(() =>
        {
            if (_state != ClientState.Leaving) return;
            LeaveHere();
            _state = ClientState.JoinedLobby;
            Tell("OnLeftRoom");
        });
        return true;
    }

    // The room stays while others are in it (the lowest ID takes over as master); the networked objects here go.
    static void LeaveHere()
    {
        var left = _room;
        _room = null;
        left._players.Remove(player);
        if (left._players.Count == 0) _rooms.Remove(left);
        else if (left.MasterClientId == player.ID) left.MasterClientId = left._players.Min(p => p.ID);
        player.ID = -1;
        foreach (var view in _views.Values) if (view != null) Object.Destroy(view.gameObject);
        _views.Clear();
    }

    public static void SetPlayerCustomProperties(Hashtable customProperties) => player.CustomProperties.Apply(customProperties);

    internal static PhotonPlayer FindPlayer(int id) => id == player.ID ? player : _room?._players.FirstOrDefault(p => p.ID == id);

    // ---- networked objects ----

    internal static void Register(PhotonView view) { if (view.viewID != 0) _views[view.viewID] = view; }

    internal static void Unregister(PhotonView view)
    {
        if (_views.TryGetValue(view.viewID, out var known) && ReferenceEquals(known, view)) _views.Remove(view.viewID);
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!inRoom) { Debug.LogError("[PhotonNetwork stand-in] " + prefabName + " is not instantiated: the client is in no room"); return null; }
        if (!TrySend(data ?? new object[0], out _)) return null;
        var made = Spawn(player, prefabName, position, rotation, data);
        if (made != null) PhotonRemote.Report(made.GetComponent<PhotonView>(), "Instantiate", new object[] { prefabName, position, rotation, data });
        return made;
    }

    // The prefab registered in Resources under that name, with its PhotonView given the owner's next free view ID.
    internal static GameObject Spawn(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, object[] data)
    {
        var prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null || prefab.GetComponent<PhotonView>() == null)
        {
            Debug.LogError("[PhotonNetwork stand-in] no prefab with a PhotonView is registered in Resources as " + prefabName);
            return null;
        }
        var made = (GameObject)Object.Instantiate(prefab, position, rotation);
        var view = made.GetComponent<PhotonView>();
        view.instantiationData = data;
        int first = owner.ID * PhotonView.IdsPerOwner;
        view.viewID = Enumerable.Range(first + 1, PhotonView.IdsPerOwner - 1).First(id => !_views.ContainsKey(id));
        return made;
    }

    // ---- RPCs and streams ----

    public static void RPC(PhotonView view, string methodName, PhotonTargets target, bool encrypt, params object[] parameters)
    {
        if (view == null || _room == null) { Debug.LogWarning("[PhotonNetwork stand-in] RPC " + methodName + " goes nowhere out of a room or without a view"); return; }
        var args = parameters ?? new object[0];
        bool toMe = target == PhotonTargets.MasterClient && isMasterClient;
        if (!toMe && TrySend(args, out var sent)) PhotonRemote.Report(view, methodName, sent);
        if (toMe || target == PhotonTargets.All) Run(view, methodName, args, player);
    }

    // Calls the [PunRPC] methods of that name on the view's GameObject that take these arguments, or these and a PhotonMessageInfo.
    internal static void Run(PhotonView view, string methodName, object[] args, PhotonPlayer sender)
    {
        if (view == null) return;
        var withInfo = args.Concat(new object[] { new PhotonMessageInfo(sender) }).ToArray();
        bool ran = false;
        foreach (var behaviour in view.GetComponents<MonoBehaviour>())
            foreach (var method in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true)) continue;
                var call = Takes(method, args) ? args : Takes(method, withInfo) ? withInfo : null;
                if (call == null) continue;
                ran = true;
                Engine.Call(behaviour, method, call);
            }
        if (!ran) Debug.LogError("[PhotonNetwork stand-in] " + view.name + " has no [PunRPC] " + methodName + " for " + args.Length + " argument(s)");
    }

    static bool Takes(MethodInfo method, object[] args)
    {
        var parameters = method.GetParameters();
        if (parameters.Length != args.Length) return false;
        for (int i = 0; i < args.Length; i++)
            if (args[i] == null ? parameters[i].ParameterType.IsValueType : !parameters[i].ParameterType.IsInstanceOfType(args[i])) return false;
        return true;
    }

    // What goes to another client is written as Photon sends it and read back: a value it could not carry fails here.
    internal static bool TrySend(object[] data, out object[] received)
    {
        try { received = (object[])Protocol.Deserialize(Protocol.Serialize(data)); return true; }
        catch (Exception e) { Debug.LogError("[PhotonNetwork stand-in] not sent: " + e.Message); received = null; return false; }
    }

    // The views owned here write a sample of their state for the others, when there are others.
    static void SendStreams()
    {
        if (_room == null || _room.PlayerCount < 2 || sendRateOnSerialize <= 0 || Time.time < _nextStreams) return;
        _nextStreams = Time.time + 1f / sendRateOnSerialize;
        foreach (var view in _views.Values.ToList())
        {
            if (view == null || !view.isMine || !view.gameObject.activeInHierarchy) continue;
            var stream = new PhotonStream(true, null);
            Stream(view, stream);
            var values = stream.ToArray();
            if (values.Length > 0 && TrySend(values, out var sent)) PhotonRemote.Report(view, "OnPhotonSerializeView", sent);
        }
    }

    internal static void Stream(PhotonView view, PhotonStream stream)
    {
        var info = new PhotonMessageInfo(view.owner);
        foreach (var behaviour in view.GetComponents<MonoBehaviour>()) Engine.Call(behaviour, "OnPhotonSerializeView", stream, info);
    }

    // ---- callbacks and what arrives ----

    internal static void Tell(string callback, object arg = null) => Engine.Broadcast(callback, arg);

    // Runs at the hidden ticker's next Update, as a server's answer would arrive between frames.
    internal static void Later(Action arrival)
    {
        if (_ticker == null)
        {
            var holder = new GameObject("PhotonNetwork stand-in");
            Object.DontDestroyOnLoad(holder);
            _ticker = holder.AddComponent<Ticker>();
        }
        _arriving.Enqueue(arrival);
    }

    sealed class Ticker : MonoBehaviour
    {
        void Update()
        {
            if (!isMessageQueueRunning) return;
            for (int n = _arriving.Count; n > 0 && isMessageQueueRunning; n--) _arriving.Dequeue()();
            SendStreams();
        }
    }

    internal static void Reset()
    {
        _arriving.Clear();
        _rooms.Clear();
        _views.Clear();
        _room = null;
        _state = ClientState.Disconnected;
        player.ID = -1;
        player.NickName = "";
        player.CustomProperties.Clear();
        OnEventCall = null;
        isMessageQueueRunning = true;
    }
}
