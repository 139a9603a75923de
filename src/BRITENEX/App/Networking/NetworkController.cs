/*
 * Keeps seats, avatars, voice and movie playback in step across a Photon room. Start registers the
 * controller with NetworkManager, registers custom serializers and builds the seat lists from the
 * scene. OnEnable and OnDisable attach and detach handlers on NetworkManager, Photon, the state
 * manager and the static NetworkPlayer events. Room custom properties hold two shared maps: player
 * ID to seat ID, updated as seats are granted or players leave, and bot seat ID to skin, written
 * on room creation and read on join to place bot avatars locally. On join the local avatar is
 * created; the master client seats itself, while other clients request a spawn seat until answered
 * or timed out. The master client of a hidden room relays movie commands to the others, and
 * incoming NetworkPlayer movie events are forwarded to MoviePlayerManager.
 */
using UnityEngine;
using BRITENEX.Utils;
using System;
using UnityEngine.Events;
using BRITENEX.DataModel;
using System.Collections.Generic;
using BRITENEX.App.States;
using BRITENEX.App.SeatManagement;
using BRITENEX.App.SceneryManagement;
using BRITENEX.App.Managers;
using System.Text;
using System.Linq;
using BRITENEX.App.UI;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Runtime.Serialization.Formatters;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace BRITENEX.App.Networking
{
    /// <summary>
    /// Network controller that will setup the synchronisation of the players.
    /// It will also instantiate the main network prefab of the player with an existing avatar prefab.
    /// </summary>
    public abstract class NetworkController : MonoBehaviour
    {
        #region Constants

        /// <summary>
        /// Seconds WaitForSpawnSeat keeps resending spawn-seat requests before it gives up and
        /// leaves the room; with one second between tries, about five requests go out.
        /// </summary>
        private const float SEAT_REQUEST_TIMEOUT = 5f;
        /// <summary>
        /// Avatar resource paths are built by appending folder, common subfolder, this prefix and a
        /// name, e.g. a bot with skin 1 loads "App/Prefabs/Avatars/V2/App-PR_BotWoman" through
        /// Resources.Load.
        /// </summary>
        private const string RESOURCE_PREFAB_NAMING = "App-PR_";
        private const string RESOURCE_AVATARS_FOLDER = "App/Prefabs/Avatars/";
        private const string RESOURCE_AVATARS_COMMON_FOLDER = "V2/";
        private const string PLAYER_MAN_NAME = "Man";
        private const string PLAYER_WOMAN_NAME = "Woman";
        private const string BOT_MAN_NAME = "BotMan";
        private const string BOT_WOMAN_NAME = "BotWoman";
        /// <summary>
        /// Both room properties hold a Dictionary&lt;int, int&gt; shared by every client in the
        /// room: PlayersMap maps a Photon player ID to a seat ID, BotsMap maps a seat ID to a skin
        /// value (0 for the man prefab, anything else for the woman prefab).
        /// </summary>
        private const string CUSTOM_PROPERTY_PLAYERS_MAP = "PlayersMap";
        private const string CUSTOM_PROPERTY_BOTS_MAP = "BotsMap";

        #endregion

        #region Properties

        /// <summary>
        /// Position given to avatars created in OnEvent for events raised by other clients.
        /// </summary>
        [SerializeField]
        private Transform _firstSpawnTransform;

        /// <summary>
        /// Seats with AuthorizedSeat set at Start; afterwards AuthorizedSeat serves as the free
        /// flag and is set back to true for all of them on leaving a room. Every lookup of a seat
        /// by ID goes through this list, so a seat not authorized at Start cannot be found by ID.
        /// </summary>
        private List<Seat> _availableSeats;              //Player seat Collection
        /// <summary>
        /// Bots are placed only on these seats, so they can't take a seat that GetASpawnSeat hands
        /// to arriving players.
        /// </summary>
        private List<Seat> _availableBotSeats;           //Bot seat
        /// <summary>
        /// Bot avatar objects survive leaving a room and are reused by index on the next join
        /// instead of being instantiated again.
        /// </summary>
        private List<GameObject> _botList = new List<GameObject>();
        /// <summary>
        /// GetASpawnSeat hands these out in array order, taking the first one whose AuthorizedSeat
        /// is true.
        /// </summary>
        [SerializeField]
        private Seat[] _networkSpawnSeats = new Seat[0];
        /// <summary>
        /// Remote avatars created in OnEvent; destroyed and cleared on leaving a room, and given
        /// the speaker volume in SetSpeakerVolume.
        /// </summary>
        private List<NetworkPlayer> _otherPlayers;
        protected string _roomName;

        protected Scenery _Scenery;
        /// <summary>
        /// Number of bots OnNetworkCreatedRoom places, each on a different randomly chosen bot
        /// seat.
        /// </summary>
        protected int _nbBotsMax = 50;

        [HideInInspector]
        public UnityEvent OnLocalPlayerInstantiated = new UnityEvent();
        [HideInInspector]
        public UnityEvent OnLocalPlayerChangeName = new UnityEvent();
        [HideInInspector]
        public UnityEvent OnSeatChanged = new UnityEvent();

        #endregion


        #region MonoBehaviour Callbacks

        protected void Start()
        {
            NetworkManager.Instance.NetworkController = this;       //Register the instance to the network manager

            _otherPlayers = new List<NetworkPlayer>();              //Init the list of other player

            // The Movie type has to be registered with Photon before any event or RPC carrying a
            // Movie is sent or received.
            InitSerialization();

            //Availables seat creation
            _availableSeats = new List<Seat>(from x in FindObjectsOfType<Seat>() where x.AuthorizedSeat select x);
            // Spawn seats are taken out of the bot list, so placing bots leaves every spawn seat
            // available to players.
            _availableBotSeats = new List<Seat>(from x in _availableSeats where !_networkSpawnSeats.Contains(x) select x);
        }

        /// <summary>
        /// Handlers are attached here and detached in OnDisable, so an enable/disable cycle does
        /// not stack duplicates; the NetworkPlayer events are static and would otherwise keep
        /// calling a disabled or destroyed controller.
        /// </summary>
        protected void OnEnable()
        {
            //Register to network events
            NetworkManager.Instance.OnAuthenticated.AddListener(SendChangeName);
            // The created-room handler only writes the bot map; the bots themselves are placed in
            // OnNetworkJoinedRoom, which reads the map back.
            NetworkManager.Instance.OnNetworkCreatedRoom.AddListener(OnNetworkCreatedRoom);
            NetworkManager.Instance.OnNetworkLeftRoom.AddListener(OnNetworkLeftRoom);
            NetworkManager.Instance.OnNetworkJoinedRoom.AddListener(OnNetworkJoinedRoom);
            NetworkManager.Instance.OnNetworkPlayerConnected.AddListener(OnPhotonPlayerConnected);
            NetworkManager.Instance.OnNetworkPlayerDisconnected.AddListener(OnPhotonPlayerDisconnected);

            //Photon call back
            PhotonNetwork.OnEventCall += OnEvent;
            StateManager.StateManager.Instance.OnStateEventChanged += OnStateChanged;

            //Photon network player events
            NetworkPlayer.OnPlayerInstantiated += OnNetworkPlayerInstantiated;
            NetworkPlayer.OnPlayerDisconnected += OnNetworkPlayerDisconnected;
            NetworkPlayer.OnPlayerChangedHisSeat += OnPlayerChangedHisSeat;
            NetworkPlayer.OnSeatRequested += OnSeatRequested;
            NetworkPlayer.OnSpawnSeatRequested += OnSpawnSeatRequested;
        }


        protected void OnDisable()
        {
            // Unity's bool check on the singleton is false once it has been destroyed, e.g. during
            // shutdown, which skips the listener removal and the room leave.
            if (NetworkManager.Instance)
            {
                //Removelisteners
                NetworkManager.Instance.OnNetworkCreatedRoom.RemoveListener(OnNetworkCreatedRoom);
                NetworkManager.Instance.OnAuthenticated.RemoveListener(SendChangeName);
                NetworkManager.Instance.OnNetworkLeftRoom.RemoveListener(OnNetworkLeftRoom);
                NetworkManager.Instance.OnNetworkJoinedRoom.RemoveListener(OnNetworkJoinedRoom);
                NetworkManager.Instance.OnNetworkPlayerConnected.RemoveListener(OnPhotonPlayerConnected);
                NetworkManager.Instance.OnNetworkPlayerDisconnected.RemoveListener(OnPhotonPlayerDisconnected);

                NetworkManager.Instance.LeaveRoom();        //Leaving room to be sure to destroy instantiated objects
            }

            PhotonNetwork.OnEventCall -= OnEvent;
            // The state manager may already be gone when this component is disabled, hence the
            // null check before unsubscribing.
            if (StateManager.StateManager.Instance != null)
            {
                StateManager.StateManager.Instance.OnStateEventChanged -= OnStateChanged;
            }
            NetworkPlayer.OnPlayerInstantiated -= OnNetworkPlayerInstantiated;
            NetworkPlayer.OnPlayerChangedHisSeat -= OnPlayerChangedHisSeat;
            NetworkPlayer.OnPlayerDisconnected -= OnNetworkPlayerDisconnected;
            NetworkPlayer.OnSeatRequested -= OnSeatRequested;
            NetworkPlayer.OnSpawnSeatRequested -= OnSpawnSeatRequested;
        }

        #endregion

        #region Public Properties

        public string PublicRoomName
        {
            get { return _roomName; }
        }

        public Scenery Scenery
        {
            get { return _Scenery; }
        }

        /// <summary>
        /// Number of spawn seats, cast to byte.
        /// </summary>
        public byte NbSpawnSeat
        {
            get { return (byte)_networkSpawnSeats.Length; }
        }

        /// <summary>
        /// Set when the local avatar is created, in InstantiateLocalPlayer or OnEvent;
        /// SendChangeName, SendEmoji and RequestThisSeat return early while it is null.
        /// </summary>
        public NetworkPlayer LocalPlayer { get; private set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on the client that created the room. Each turn rebuilds the list of still-free bot
        /// seats, picks one at random and marks it taken, so every bot gets a different seat ID and
        /// Add doesn't meet a duplicate key. The integer Random.Range excludes its upper bound, so
        /// the skin is 0 or 1.
        /// </summary>
        private void OnNetworkCreatedRoom()
        {
            Dictionary<int, int> botMap = new Dictionary<int, int>();
            for (int i = 0; i < _nbBotsMax; i++)
            {
                //Putting bot on random seats
                List<Seat> freeSeats = new List<Seat>(from freeSeat in _availableBotSeats where freeSeat.AuthorizedSeat select freeSeat);

                int randomIdSeat = UnityEngine.Random.Range(0, freeSeats.Count);
                Seat seat = freeSeats[randomIdSeat];
                seat.AuthorizedSeat = false;

                int skin = UnityEngine.Random.Range(0, 2);
                botMap.Add(seat.ID, skin);
            }

            // The whole room property table, other keys included, is sent back with the bot map
            // set.
            Hashtable properties = PhotonNetwork.room.CustomProperties;
            properties[CUSTOM_PROPERTY_BOTS_MAP] = botMap;
            PhotonNetwork.room.SetCustomProperties(properties);
        }

        /// <summary>
        /// Places the bots listed in the room's bot map on the local scene, then creates the local
        /// avatar.
        /// </summary>
        private void OnNetworkJoinedRoom()
        {
            Debug.Log("[NetwokController] OnNetworkJoinedRoom (). ");

            // Null when the room has no bot map or holds another type under that key; then no bot
            // is placed.
            Dictionary<int, int> botMap = PhotonNetwork.room.CustomProperties[CUSTOM_PROPERTY_BOTS_MAP] as Dictionary<int, int>;

            if (_availableSeats.Count > 0 && botMap != null && botMap.Count > 0)
            {
                int i = 0;
                // i counts only bots actually placed; a map entry whose seat ID isn't in
                // _availableSeats is skipped without advancing i.
                foreach (KeyValuePair<int, int> bot in botMap)
                {
                    Seat seat = _availableSeats.Find(x => x.ID == bot.Key);
                    if (seat == null)
                    {
                        continue;
                    }

                    seat.AuthorizedSeat = false;

                    // When i reaches the number of cached bot objects a new one is loaded,
                    // otherwise the cached one at i is moved; e.g. with 3 cached bots and 5 usable
                    // map entries, the 3 are re-seated and 2 new ones are created. Cached bots
                    // beyond the map's count keep their previous seat.
                    if (i == _botList.Count)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(RESOURCE_AVATARS_FOLDER);
                        sb.Append(RESOURCE_AVATARS_COMMON_FOLDER);
                        sb.Append(RESOURCE_PREFAB_NAMING);
                        sb.Append(bot.Value == 0 ? BOT_MAN_NAME : BOT_WOMAN_NAME);
                        GameObject go = Instantiate(Resources.Load<GameObject>(sb.ToString()));
                        // The object is parented first, so the position, rotation and scale that
                        // follow are relative to the seat.
                        go.transform.SetParent(seat.transform);
                        _botList.Add(go);
                        go.transform.localPosition = seat.FootOffSet;
                        go.transform.localRotation = Quaternion.identity;
                        go.transform.localScale = _scaleDown;
                    }
                    else
                    {
                        _botList[i].transform.SetParent(seat.transform);
                        _botList[i].transform.localPosition = seat.FootOffSet;
                        _botList[i].transform.localRotation = Quaternion.identity;
                        _botList[i].transform.localScale = _scaleDown;
                    }
                    i++;
                }
            }

            InstantiateLocalPlayer();
        }

        /// <summary>
        /// Frees every seat and destroys the local and remote avatars; bot objects in _botList stay
        /// alive for reuse on the next join.
        /// </summary>
        private void OnNetworkLeftRoom()
        {
            // Re-evaluates the voice connection for the state after leaving.
            CheckForVoiceConnection();
            foreach (Seat seat in _availableSeats)
            {
                seat.AuthorizedSeat = true;
            }
            if (LocalPlayer)
            {
                Destroy(LocalPlayer.gameObject);
            }
            foreach (NetworkPlayer player in _otherPlayers)
            {
                // Unity's null check skips avatars already destroyed elsewhere.
                if (player)
                {
                    Destroy(player.gameObject);
                }
            }
            _otherPlayers.Clear();

            // The movie player is released only when NetworkManager reports a private room and a
            // MoviePlayerManager exists.
            if (NetworkManager.Instance.InPrivateRoom && MoviePlayerManager.Instance)
            {
                MoviePlayerManager.Instance.ReleasePlayer();
            }
        }

        /// <summary>
        /// Whether voice should be connected depends on the number of other players, so the check
        /// is rerun whenever a player connects or disconnects.
        /// </summary>
        private void OnPhotonPlayerConnected(PhotonPlayer player)
        {
            CheckForVoiceConnection();
        }

        private void OnPhotonPlayerDisconnected(PhotonPlayer player)
        {
            CheckForVoiceConnection();
        }

        #endregion

        #region Private Functions

        private static void InitSerialization()
        {
            // Lets a Movie travel as an event or RPC parameter, as SendStartMovie uses it; every
            // client must register the same type code for both ends to match.
            PhotonPeer.RegisterType(typeof(Movie), 77, SerializeMovie, DeserializeMovie);
            PhotonBodyPlayerSerializer.Register();
        }

        //Serialize function implementation for Movie.
        //The customObj passed back to the function is from the event data object and could have been modified so that back casting will result in an exception.
        static byte[] SerializeMovie(object customObject)
        {
            Movie movie = ((Movie)customObject);
            // BinaryFormatter needs Movie and every type it references to be serializable, and the
            // receiving side accepts only the types MovieSerializationBinder lets through.
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream memoryStream = new MemoryStream();
            bf.Serialize(memoryStream, movie);
            // ToArray copies the stream's content, so the returned buffer stays valid after the
            // stream is disposed.
            byte[] buffer = memoryStream.ToArray();
            memoryStream.Dispose();
            return buffer;
        }

        //Deserialize function implementation for Movie
        static object DeserializeMovie(byte[] bytes)
        {
            BinaryFormatter bf = new BinaryFormatter();
            // The binder is set before Deserialize so every type named in the payload is checked;
            // a rejected type throws SerializationException out of this method.
            bf.Binder = new MovieSerializationBinder();
            MemoryStream ms = new MemoryStream();
            ms.Write(bytes, 0, bytes.Length);
            // Writing leaves the stream position at the end; without rewinding to 0, Deserialize
            // would have nothing left to read.
            ms.Seek(0, SeekOrigin.Begin);

            // The cast throws if the top-level object is not a Movie.
            Movie result = (Movie)bf.Deserialize(ms);
            ms.Dispose();
            return result;
        }

        //Only lets the movie data model and plain value and collection types through the deserialization
        private sealed class MovieSerializationBinder : SerializationBinder
        {
            /// <summary>
            /// The assembly-qualified name is resolved first; a name that doesn't resolve, or a
            /// type IsAllowed rejects, throws and aborts the whole deserialization.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Unexpected type in movie data: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Recursive check: an array passes when its element type does, and a generic type
            /// passes when its definition is allowed and every type argument passes too. For
            /// example List&lt;string&gt; passes, while a List of a type from some other assembly
            /// fails on its argument.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    // Nullable<> passes on its definition alone; any other generic definition must
                    // come from the core library assembly and lie in System.Collections.Generic,
                    // as List<> or Dictionary<,> do.
                    if (definition != typeof(Nullable<>)
                        && (definition.Assembly != typeof(object).Assembly || definition.Namespace != "System.Collections.Generic"))
                    {
                        return false;
                    }
                    return type.GetGenericArguments().All(IsAllowed);
                }
                // Any type from Movie's own assembly passes, as do primitives and enums from any
                // assembly, and the few listed value types.
                return type.Assembly == typeof(Movie).Assembly || type.IsPrimitive || type.IsEnum
                    || type == typeof(string) || type == typeof(DateTime) || type == typeof(TimeSpan)
                    || type == typeof(decimal) || type == typeof(Guid);
            }
        }

        /// <summary>
        /// Connects voice only inside a hidden room with at least one other player while the voice
        /// client is Disconnected, and disconnects when in the lobby or alone. Other cases, such as
        /// a visible room with others present, leave the voice state unchanged.
        /// </summary>
        protected virtual void CheckForVoiceConnection()
        {
            //No voice connection on iOS or without microphone authorization
            if (Application.platform == RuntimePlatform.IPhonePlayer || !Application.HasUserAuthorization(UserAuthorization.Microphone))
            {
                return;
            }

            if (PhotonNetwork.inRoom && !PhotonNetwork.room.IsVisible && PhotonNetwork.otherPlayers.Length > 0
                && PhotonVoiceNetwork.ClientState == ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnected)
            {
                PhotonVoiceNetwork.Connect();
            }
            else if (PhotonNetwork.insideLobby || PhotonNetwork.otherPlayers.Length == 0)
            {
                DisconnectVoice();
            }
        }

        protected virtual void DisconnectVoice()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer || !Application.HasUserAuthorization(UserAuthorization.Microphone))
            {
                return;
            }

            // Disconnect is called only when the voice client isn't already Disconnected.
            if (PhotonVoiceNetwork.ClientState != ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnected)
            {
                PhotonVoiceNetwork.Disconnect();
            }
        }

        /// <summary>
        /// PhotonNetwork.Instantiate creates the avatar across the room and passes a random ID from
        /// 1 to 9998 (the integer Random.Range excludes 9999) as instantiation data.
        /// </summary>
        private void InstantiateLocalPlayer()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(RESOURCE_AVATARS_FOLDER);
            sb.Append(RESOURCE_AVATARS_COMMON_FOLDER);
            sb.Append(RESOURCE_PREFAB_NAMING);
            sb.Append(UnityEngine.Random.Range(0, 2) == 0 ? PLAYER_MAN_NAME : PLAYER_WOMAN_NAME);  //50%/50% random on the avatar selection
            int idPlayer = UnityEngine.Random.Range(1, 9999);
            GameObject go = (GameObject)PhotonNetwork.Instantiate(sb.ToString(), Vector3.zero, Quaternion.identity, 0, new object[] { idPlayer });
            // Same 0.78 scale as _scaleDown uses for bots.
            go.transform.localScale = new Vector3(0.78f, 0.78f, 0.78f);

            LocalPlayer = go.GetComponent<NetworkPlayer>();

            // The master client picks a spawn seat directly and records it in PlayersMap; any
            // other client asks the master through WaitForSpawnSeat.
            if (PhotonNetwork.player.IsMasterClient)
            {
                LocalPlayer.Seat = GetASpawnSeat(PhotonNetwork.player.ID);
            }
            else
            {
                StartCoroutine(WaitForSpawnSeat());
            }

            CheckForVoiceConnection();
        }

        /// <summary>
        /// Handles only the raised event with InstantiateVrAvatarEventCode; other codes are
        /// ignored. The avatar is loaded locally with Resources, and its PhotonView gets the view
        /// ID carried as content so it matches the sender's view. If the sender is this client, the
        /// object becomes LocalPlayer and is seated as in InstantiateLocalPlayer; otherwise it goes
        /// to _otherPlayers at the first spawn position.
        /// </summary>
        private void OnEvent(byte eventcode, object content, int senderid)
        {
            if (eventcode == InstantiateVrAvatarEventCode)
            {
                GameObject go;
                StringBuilder sb = new StringBuilder();
                sb.Append(RESOURCE_AVATARS_FOLDER);
                sb.Append(RESOURCE_AVATARS_COMMON_FOLDER);
                sb.Append(RESOURCE_PREFAB_NAMING);
                // The man or woman prefab is drawn separately on each client, so one sender can
                // appear with different avatars on different clients.
                sb.Append(UnityEngine.Random.Range(0, 2) == 0 ? PLAYER_MAN_NAME : PLAYER_WOMAN_NAME);  //50%/50% random on the avatar selection
                if (PhotonNetwork.player.ID == senderid)
                {
                    go = Instantiate(Resources.Load(sb.ToString())) as GameObject;
                    go.transform.localScale = new Vector3(0.78f, 0.78f, 0.78f);
                    if (!go)
                    {
                        Debug.LogError("[NetworkController] OnNetworkPlayerInstantiated(). Network prefab instantiation failed");
                        return;
                    }

                    LocalPlayer = go.GetComponent<NetworkPlayer>();

                    if (PhotonNetwork.player.IsMasterClient)
                    {
                        LocalPlayer.Seat = GetASpawnSeat(PhotonNetwork.player.ID);
                    }
                    else
                    {
                        StartCoroutine(WaitForSpawnSeat());
                    }

                    CheckForVoiceConnection();
                }
                else
                {
                    go = Instantiate(Resources.Load(sb.ToString())) as GameObject;
                    if (!go)
                    {
                        Debug.LogError("[NetworkController] OnNetworkPlayerInstantiated(). Network prefab instantiation failed");
                        return;
                    }
                    go.transform.position = _firstSpawnTransform.position;
                    _otherPlayers.Add(go.GetComponent<NetworkPlayer>());
                }
                PhotonView view = go.GetComponent<PhotonView>();
                if (view != null)
                {
                    // Unboxing with (int) throws if the event content is not a boxed int.
                    view.viewID = (int)content;
                }
            }
        }

        /// <summary>
        /// Private method.
        /// A spawn point should be in a free list.
        /// First player to take a seat will be first in the spawn list
        /// </summary>
        /// <returns>The aspawnseat.</returns>
        private Seat GetASpawnSeat(int photonId)
        {
            //Get a spawn seat in the list available on NetWorkController
            Seat seat = _networkSpawnSeats.FirstOrDefault(x => x.AuthorizedSeat);
            if (seat == null)
            {
                return null;
            }

            //Give Player the spawn seat
            Dictionary<int, int> playerList = PhotonNetwork.room.CustomProperties[CUSTOM_PROPERTY_PLAYERS_MAP] as Dictionary<int, int> ?? new Dictionary<int, int>();

            playerList[photonId] = seat.ID;

            Hashtable properties = PhotonNetwork.room.CustomProperties;
            properties[CUSTOM_PROPERTY_PLAYERS_MAP] = playerList;
            PhotonNetwork.room.SetCustomProperties(properties);

            return seat;
        }

        /// <summary>
        /// Requests a spawn seat from the master client for a non-master local player and leaves
        /// the room if none arrives in time.
        /// </summary>
        private IEnumerator WaitForSpawnSeat()
        {
            if (LocalPlayer == null)
            {
                yield break;
            }

            // Waits frame by frame until the view has an assigned ID above 0, since RPCs need a
            // valid view.
            while (LocalPlayer.photonView.viewID < 1)
            {
                yield return null;
            }

            float start = Time.time;
            // Resends RequestSpawnSeat to the master client once per second until the local player
            // has a seat or SEAT_REQUEST_TIMEOUT has passed; OnPlayerChangedHisSeat also ends the
            // loop early by stopping all coroutines.
            while (!LocalPlayer.Seat && Time.time - start < SEAT_REQUEST_TIMEOUT)
            {
                PhotonNetwork.RPC(LocalPlayer.photonView, "RequestSpawnSeat", PhotonTargets.MasterClient, false);
                yield return wait1s;
            }

            // Still no seat after the timeout, so the client leaves the room through
            // NetworkManager.
            if (!LocalPlayer.Seat)
            {
                NetworkManager.Instance.LeaveRoom();
            }
        }

        #endregion

        #region Movie Player Network Action Functions

        private void OnStateChanged(Type stateType)
        {
            // Only entering PlayerState wires the movie UI to the send methods, and nothing is
            // wired when no UIStandardMoviePlayer exists in the scene.
            if (stateType == typeof(PlayerState))
            {
                UIStandardMoviePlayer player = FindObjectOfType<UIStandardMoviePlayer>();
                if (player == null)
                {
                    return;
                }
                // The player screen is shown again on each visit: the listeners are added once.
                player.OnPlayClicked.RemoveListener(SendPlay);
                player.OnPauseClicked.RemoveListener(SendPause);
                player.OnSeekCliked.RemoveListener(SendSeekPosition);
                player.OnPlayClicked.AddListener(SendPlay);
                player.OnPauseClicked.AddListener(SendPause);
                player.OnSeekCliked.AddListener(SendSeekPosition);
            }
        }

        #endregion

        #region Network Callback functions
        /// <summary>
        /// Runs for every NetworkPlayer that reports its instantiation, local or remote. Its movie
        /// events are wired to MoviePlayerManager, so commands relayed by the master client drive
        /// the local movie player, and SendChangeName rebroadcasts the local name to the others.
        /// </summary>
        private void OnNetworkPlayerInstantiated(NetworkPlayer player)
        {
            // Give the player a name, and assign to the gameObject too
            player.gameObject.name = player.PlayerName;

            player.gameObject.SetActive(true);

            player.OnStartMovie.AddListener(OnNetworkStartMovie);
            player.OnStopMovie.AddListener(OnNetworkStopMovie);
            player.OnSeekMovie.AddListener(MoviePlayerManager.Instance.SeekTo);
            player.OnClickPauseButton.AddListener(MoviePlayerManager.Instance.Pause);
            player.OnClickPlayButton.AddListener(MoviePlayerManager.Instance.Play);
            player.OnSubtitleChanged.AddListener(MoviePlayerManager.Instance.SetSubtitles);
            player.OnLanguageChanged.AddListener(MoviePlayerManager.Instance.SetTrack);

            SendChangeName();

            // A player already in PlayersMap is put on that recorded seat. Otherwise only the
            // master client assigns a spawn seat; any other client returns here and skips the
            // speaker volume step below.
            Dictionary<int, int> playerList = PhotonNetwork.room.CustomProperties[CUSTOM_PROPERTY_PLAYERS_MAP] as Dictionary<int, int>;
            if (playerList != null && playerList.ContainsKey(player.ID))
            {
                player.Seat = _availableSeats.Find(x => x.ID == playerList[player.ID]);
            }
            else
            {
                if (!PhotonNetwork.player.IsMasterClient)
                {
                    return;
                }
                OnSpawnSeatRequested(player);
            }

            //Setting speaker volume
            if (LocalPlayer != null)
            {
                player.SpeakerVolume = LocalPlayer.SpeakerVolume;
            }
        }

        /// <summary>
        /// Unwires the movie handlers; only the master client then removes the player's entry from
        /// PlayersMap and republishes it.
        /// </summary>
        private void OnNetworkPlayerDisconnected(NetworkPlayer player)
        {
            if (player != null && MoviePlayerManager.Instance != null)
            {
                player.OnStartMovie.RemoveListener(OnNetworkStartMovie);
                player.OnStopMovie.RemoveListener(OnNetworkStopMovie);
                player.OnSeekMovie.RemoveListener(MoviePlayerManager.Instance.SeekTo);
                player.OnClickPauseButton.RemoveListener(MoviePlayerManager.Instance.Pause);
                player.OnClickPlayButton.RemoveListener(MoviePlayerManager.Instance.Play);
                player.OnSubtitleChanged.RemoveListener(MoviePlayerManager.Instance.SetSubtitles);
                player.OnLanguageChanged.RemoveListener(MoviePlayerManager.Instance.SetTrack);
            }

            if (PhotonNetwork.player == null || !PhotonNetwork.player.IsMasterClient)
            {
                return;
            }

            Dictionary<int, int> playerList = PhotonNetwork.room.CustomProperties[CUSTOM_PROPERTY_PLAYERS_MAP] as Dictionary<int, int>;
            if (playerList == null)
            {
                return;
            }

            playerList.Remove(player.ID);

            Hashtable properties = PhotonNetwork.room.CustomProperties;
            properties[CUSTOM_PROPERTY_PLAYERS_MAP] = playerList;
            PhotonNetwork.room.SetCustomProperties(properties);
        }

        private void OnPlayerChangedHisSeat(NetworkPlayer player, int seatId)
        {
            // A seat response for the local player ends its pending WaitForSpawnSeat retries. It
            // also stops any other coroutine running on this component.
            if (player == LocalPlayer)
            {
                StopAllCoroutines();
            }
            // A seat ID of -1 comes from OnSeatRequested when the requested seat was taken; the
            // player then keeps the current seat.
            if (seatId >= 0)
            {
                player.Seat = _availableSeats.Find(x => x.ID == seatId);
            }
            else
            {
                Debug.LogWarning("[NetworkController] OnPlayerChangedHisSeat() - Master failed to retreive seat. the player will stay on his current seat");
            }

            // OnSeatChanged fires only for the local player's seat changes.
            if (OnSeatChanged != null && player == LocalPlayer)
            {
                OnSeatChanged.Invoke();
            }
        }

        /// <summary>
        /// Seat arbitration runs on the master client alone. A free seat (AuthorizedSeat true) is
        /// recorded for the player in PlayersMap and answered with its ID; a taken seat is answered
        /// with -1. Either way the answer is broadcast through SeatMasterResponse.
        /// </summary>
        private void OnSeatRequested(NetworkPlayer player, int seatId)
        {
            //BUGFIX: Seat are not fellowing the sync. make sure we only process this is master.
            if (!PhotonNetwork.player.IsMasterClient)
            {
                return;
            }

            bool isSeatFree = _availableSeats.Find(x => x.ID == seatId).AuthorizedSeat;
            Debug.Log(string.Format("[NetworkController] OnSeatRequested(). - The seat {0} was found for player {1}", seatId, player.ID));

            if (isSeatFree)
            {
                Dictionary<int, int> playerList = PhotonNetwork.room.CustomProperties[CUSTOM_PROPERTY_PLAYERS_MAP] as Dictionary<int, int> ?? new Dictionary<int, int>();

                playerList[player.ID] = seatId;

                Hashtable properties = PhotonNetwork.room.CustomProperties;
                properties[CUSTOM_PROPERTY_PLAYERS_MAP] = playerList;
                PhotonNetwork.room.SetCustomProperties(properties);
            }
            else
            {
                seatId = -1;
            }

            SeatMasterResponse(player.photonView, seatId);
        }

        /// <summary>
        /// Answers only when a spawn seat is found; with every spawn seat taken the error is logged
        /// and no response is sent.
        /// </summary>
        private void OnSpawnSeatRequested(NetworkPlayer player)
        {
            Seat seat = GetASpawnSeat(player.ID);
            if (seat != null)
            {
                SeatMasterResponse(player.photonView, seat.ID);
            }
            else
            {
                Debug.LogError("[NetworkController] No spawn seat found. Please check number of spawn seat");
            }

        }

        /// <summary>
        /// Releases the movie player and, only in a visible room, also pops the current state.
        /// </summary>
        private void OnNetworkStopMovie()
        {
            Debug.Log("[NetworkController] OnNetworkStopMovie() ");

            MoviePlayerManager.Instance.ReleasePlayer();
            if (PhotonNetwork.room.IsVisible)
            {
                StateManager.StateManager.Instance.PopState();
            }
        }

        private void OnNetworkStartMovie(Movie movie, uint startTimeStamp)
        {
            Debug.Log("[NetworkController] OnNetworkStartMovie(): " + movie);
            MoviePlayerManager.Instance.LoadMovie(movie, startTimeStamp);
        }

        /// <summary>
        /// Only the owner of the local avatar's view renames it. The name is pushed to the Photon
        /// player, the avatar and, by RPC, the other clients, after which OnLocalPlayerChangeName
        /// fires.
        /// </summary>
        public void SendChangeName()
        {
            if (LocalPlayer == null || LocalPlayer.photonView == null || !LocalPlayer.photonView.isMine)
            {
                return;
            }

            User user = NetworkManager.Instance.User;
            string name;

            // When IsFBAuthenticated is set and the room is visible, the name is shortened to the
            // first name plus the last name's initial and a dot, e.g. a last name starting with K
            // gives "FirstName K."; otherwise the full name is used.
            if (NetworkManager.Instance.IsFBAuthenticated && PhotonNetwork.room.IsVisible)
            {
                StringBuilder sb = new StringBuilder(user.FirstName);
                sb.Append(" ");
                // Remove(1) keeps only the first character of the last name.
                sb.Append(user.LastName.Remove(1));
                sb.Append(".");
                name = sb.ToString();
            }
            else
            {
                name = user.FullName;
            }

            PhotonNetwork.player.NickName = LocalPlayer.PlayerName = name;

            PhotonNetwork.RPC(LocalPlayer.photonView, "ChangeName", PhotonTargets.Others, false, new object[] { name });


            OnLocalPlayerChangeName.Invoke();
        }

        public void RequestThisSeat(Seat seat)
        {
            if (LocalPlayer != null)
            {
                // The seat is found in _availableSeats by reference and its ID is sent to the
                // master client.
                PhotonNetwork.RPC(LocalPlayer.photonView, "RequestSeat", PhotonTargets.MasterClient, false, new object[] { _availableSeats.Find(x => x == seat).ID });
            }
        }

        private void SeatMasterResponse(PhotonView view, int seatId)
        {
            // Sent to every client, master and requester included, with the view's owner ID so
            // receivers know which player the seat ID is for.
            PhotonNetwork.RPC(view, "ResponseMasterClient", PhotonTargets.All, false, new object[] { view.ownerId, seatId });
        }

        public void SendEmoji(int id)
        {
            if (LocalPlayer == null || LocalPlayer.photonView == null || !LocalPlayer.photonView.isMine)
            {
                return;
            }
            // The emoji ID goes to the other clients through an RPC named "SendMessage".
            PhotonNetwork.RPC(LocalPlayer.photonView, "SendMessage", PhotonTargets.Others, false, new object[] { id });
        }

        public void ToggleMicro(bool value)
        {
            // Voice transmission can be toggled only for the locally owned avatar.
            if (LocalPlayer && LocalPlayer.photonView.isMine)
            {
                LocalPlayer.IsTransmittingVoice = value;
            }
        }

        public void SetSpeakerVolume(float value)
        {
            // A volume at or below Mathf.Epsilon counts as muted and disconnects voice without
            // changing any SpeakerVolume; a higher value reruns the voice check and is applied to
            // the local avatar and every remote avatar.
            if (value <= Mathf.Epsilon)
            {
                if (LocalPlayer.photonView.isMine)
                {
                    DisconnectVoice();
                }
            }
            else
            {
                CheckForVoiceConnection();

                LocalPlayer.SpeakerVolume = value;

                foreach (NetworkPlayer player in _otherPlayers)
                {
                    player.SpeakerVolume = value;
                }
            }
        }
        #endregion

        #region Movie Player Send functions
        public void SendStartMovie(Movie movie, uint dateTimeStamp)
        {
            // Every movie send method acts only inside a hidden room (IsVisible false) on the
            // master client; in any other case it returns without sending.
            if (!PhotonNetwork.inRoom || PhotonNetwork.room.IsVisible || !PhotonNetwork.isMasterClient)
            {
                return;
            }

            Debug.Log("[NetworkController] Send Start Movie");

            // The Movie goes through the serializer registered in InitSerialization, and the uint
            // timestamp is cast to int for the RPC.
            PhotonNetwork.RPC(LocalPlayer.photonView, "StartMovie", PhotonTargets.Others, false, new object[] { movie, (int)dateTimeStamp });
        }

        public void SendPlay()
        {
            // avoid crash if something tries to send before we connect or if we are not the master player
            if (!PhotonNetwork.inRoom || PhotonNetwork.room.IsVisible || !PhotonNetwork.isMasterClient)
            {
                return;
            }

            Debug.Log("[NetworkController] Send Play");
            PhotonNetwork.RPC(LocalPlayer.photonView, "PlayMovie", PhotonTargets.Others, false);
        }

        public void SendPause()
        {
            // avoid crash if something tries to send before we connect or if we are not the master player
            if (!PhotonNetwork.inRoom || PhotonNetwork.room.IsVisible || !PhotonNetwork.isMasterClient)
            {
                return;
            }

            Debug.Log("[NetworkController] Send Pause");
            PhotonNetwork.RPC(LocalPlayer.photonView, "PauseMovie", PhotonTargets.Others, false);
        }

        public void SendStopMovie()
        {
            // avoid crash if something tries to send before we connect or if we are not the master player
            if (!PhotonNetwork.inRoom || PhotonNetwork.room.IsVisible || !PhotonNetwork.isMasterClient)
            {
                return;
            }

            Debug.Log("[NetworkController] Send Stop Movie");
            PhotonNetwork.RPC(LocalPlayer.photonView, "StopMovie", PhotonTargets.Others, false);
        }

        public void SendSeekPosition(uint position)
        {
            // avoid crash if something tries to send before we connect or if we are not the master player
            if (!PhotonNetwork.inRoom || PhotonNetwork.room.IsVisible || !PhotonNetwork.isMasterClient)
            {
                return;
            }

            // The uint position is cast to int for the RPC, as the timestamp is in SendStartMovie.
            PhotonNetwork.RPC(LocalPlayer.photonView, "SeekMovie", PhotonTargets.Others, false, new object[] { (int)position });
        }

        public void SendLanguage(int trackId)
        {
            // avoid crash if something tries to send before we connect or if we are not the master player
            if (!PhotonNetwork.inRoom || PhotonNetwork.room.IsVisible || !PhotonNetwork.isMasterClient)
            {
                return;
            }

            Debug.Log("[NetworkController] Send Language");

            PhotonNetwork.RPC(LocalPlayer.photonView, "SetLanguage", PhotonTargets.Others, false, new object[] { trackId });
        }

        public void SendSubtitle(int subId)
        {
            // avoid crash if something tries to send before we connect or if we are not the master player
            if (!PhotonNetwork.inRoom || PhotonNetwork.room.IsVisible || !PhotonNetwork.isMasterClient)
            {
                return;
            }

            Debug.Log("[NetworkController] Send Subtitle");

            PhotonNetwork.RPC(LocalPlayer.photonView, "SetSubtitlesLanguage", PhotonTargets.Others, false, new object[] { subId });
        }
        #endregion

        #region Bot
        /// <summary>
        /// Event code OnEvent reacts to; the raising side has to use the same value.
        /// </summary>
        private readonly byte InstantiateVrAvatarEventCode = 123;
        /// <summary>
        /// Local scale given to bot avatars, equal to the 0.78 used for the local avatar.
        /// </summary>
        private Vector3 _scaleDown = new Vector3(0.78f, 0.78f, 0.78f);
        /// <summary>
        /// One cached WaitForSeconds is reused for every retry in WaitForSpawnSeat instead of
        /// allocating a new one per loop.
        /// </summary>
        WaitForSeconds wait1s = new WaitForSeconds(1f);
        #endregion
    }
}
