/*
 * Start connects to Photon and signs the user in, silently with a stored Facebook token or else
 * anonymously. Each successful sign-in publishes the user's ID as a player property and, for
 * Facebook users, starts polling for invitations. Every room request goes through RequestRoom,
 * whose coroutine waits in the lobby for a signed-in user before issuing the join. OnJoinedRoom
 * then sets the room type and runs that request's one-shot callback. Photon calls the callback
 * methods by name, and they turn room and player changes into the public UnityEvents, with friend
 * notices for players whose ID matches a friend. Only one sign-in attempt and one waiting room
 * request exist at a time, and a newer one replaces the older.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BRITENEX.App.SceneryManagement;
using BRITENEX.App.UI;
using BRITENEX.App.UserDataSource;
using BRITENEX.App.UserDataSource.Anonymous;
using BRITENEX.App.UserDataSource.Facebook;
using BRITENEX.DataModel;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.Events;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace BRITENEX.App.Networking
{
    /// <summary>
    /// Owns the Photon connection, the signed-in user and the rooms. Public rooms are visible and
    /// matched by scenery and event key (empty outside screenings); a private room is invisible,
    /// named by its host and reached through invitations, and closes for the guests when the host
    /// leaves.
    /// </summary>
    public sealed class NetworkManager : Singleton<NetworkManager>
    {
        #region Constants

        /// <summary>
        /// Passed to ConnectUsingSettings; Photon only matches clients that connect with the same
        /// version string.
        /// </summary>
        private const string GAME_VERSION = "1.0";
        /// <summary>
        /// Player property key holding the signed-in user's ID; it is set on every successful
        /// sign-in and read back by IsPhotonPlayerAFriend.
        /// </summary>
        private const string PLAYER_PROPERTY_ID = "FB_ID";
        /// <summary>
        /// Room property keys for the scenery (as an int) and the screening key; both are listed
        /// for the lobby when a public room is created, so JoinRandomRoom can filter on them.
        /// </summary>
        private const string ROOM_PROPERTY_SCENERY = "s";
        private const string ROOM_PROPERTY_EVENT = "e";
        /// <summary>
        /// Seconds between invitation polls; the first check runs as soon as polling starts.
        /// </summary>
        private const float INVITATION_POLL_DELAY = 5f;

        /// <summary>
        /// The kind of the current room, set in OnJoinedRoom and reset to None in OnLeftRoom.
        /// </summary>
        private enum RoomType
        {
            None,
            Public,
            PublicEvent,
            Private
        }

        #endregion

        #region Events

        public class PhotonPlayerEvent : UnityEvent<PhotonPlayer> { }

        public class AuthenticationErrorEvent : UnityEvent<UserDataError> { }

        public class InvitationNotificationEvent : UnityEvent<UINotification.NotificationType, Invitation> { }

        [HideInInspector]
        public UnityEvent OnNetworkCreatedRoom = new UnityEvent();
        [HideInInspector]
        public UnityEvent OnNetworkJoinedRoom = new UnityEvent();
        [HideInInspector]
        public UnityEvent OnNetworkLeftRoom = new UnityEvent();
        [HideInInspector]
        public PhotonPlayerEvent OnNetworkPlayerConnected = new PhotonPlayerEvent();
        [HideInInspector]
        public PhotonPlayerEvent OnNetworkPlayerDisconnected = new PhotonPlayerEvent();
        [HideInInspector]
        public UnityEvent OnAuthenticated = new UnityEvent();
        [HideInInspector]
        public AuthenticationErrorEvent OnAuthenticationError = new AuthenticationErrorEvent();
        /// <summary>
        /// Listeners must accept a null friend, because the local new-master notice carries none.
        /// </summary>
        [HideInInspector]
        public NetworkPlayer.FriendNotificationEvent OnNotifyFriend = new NetworkPlayer.FriendNotificationEvent();
        [HideInInspector]
        public InvitationNotificationEvent OnNotifyInvitation = new InvitationNotificationEvent();

        #endregion

        #region Private Members

        private IUserDataSource _anonymousSource;
        private FacebookDataSource _facebookSource;
        private IInvitationDataSource _invitationSource;

        /// <summary>
        /// Source of the running attempt, kept so that a replacing attempt can cancel it.
        /// </summary>
        private IUserDataSource _authSource;
        private Coroutine _authCoroutine;
        /// <summary>
        /// Identifies the current sign-in attempt. It advances when an attempt starts and again
        /// when one ends, so an error from a finished or replaced attempt no longer matches.
        /// </summary>
        private int _authAttempt;

        private Coroutine _pollCoroutine;
        /// <summary>
        /// IDs of invitations already handled; the set only grows.
        /// </summary>
        private readonly HashSet<string> _handledInvitations = new HashSet<string>();

        /// <summary>
        /// The room request still waiting in JoinWhenReady; it is null once its join has been
        /// issued.
        /// </summary>
        private Coroutine _joinCoroutine;
        /// <summary>
        /// Callback of the last issued join; OnJoinedRoom runs it once and then clears it.
        /// </summary>
        private Action _onJoined;
        /// <summary>
        /// Screening key of the last issued public join. PublicRoomProperties reads it both for the
        /// random join and for the room created when that join fails.
        /// </summary>
        private string _eventKey = string.Empty;
        private RoomType _roomType;
        /// <summary>
        /// Photon ID of the master when the room was joined. In a private room it stays the host's
        /// ID after Photon picks a new master, which is how OnPhotonPlayerDisconnected recognises
        /// the host leaving.
        /// </summary>
        private int _masterId;

        #endregion

        #region Public Properties

        /// <summary>
        /// Read when room options are built, for the seat count.
        /// </summary>
        public NetworkController NetworkController { get; set; }

        public User User { get; private set; }

        public User.AuthenticationType LastAuthType { get; private set; }

        public bool IsAuthenticated
        {
            // A user object that has gone offline counts as not signed in.
            get { return User != null && User.IsOnline; }
        }

        public bool IsFBAuthenticated
        {
            get { return IsAuthenticated && User.Type != User.AuthenticationType.Anonymous; }
        }

        // The room type is kept until the left-room listeners have run, so they know what was left.
        public bool InPrivateRoom
        {
            get { return _roomType == RoomType.Private; }
        }

        public bool InPublicRoom
        {
            get { return _roomType == RoomType.Public || _roomType == RoomType.PublicEvent; }
        }

        public bool InPublicEventRoom
        {
            get { return _roomType == RoomType.PublicEvent; }
        }

        public bool IsMaster
        {
            get { return PhotonNetwork.inRoom && PhotonNetwork.isMasterClient; }
        }

        #endregion

        #region MonoBehaviour Callbacks

        protected override void Awake()
        {
            base.Awake();

            _anonymousSource = new AnonymousDataSource();
            _facebookSource = new FacebookDataSource();
        }

        private void Start()
        {
            // Auto-joining the lobby after connecting is what lets JoinWhenReady's wait for the
            // JoinedLobby state end.
            PhotonNetwork.autoJoinLobby = true;
            Connect();

            // A Facebook token kept from an earlier session signs the user in again silently.
            if (PlayerPrefs.HasKey(FacebookDataSource.PLAYER_PREF_FB_ACCESS_TOKEN))
            {
                // StartAuthentication is called directly here, bypassing Authenticate, so
                // LastAuthType is set by hand.
                LastAuthType = User.AuthenticationType.Facebook;
                StartAuthentication(_facebookSource, true);
            }
            else
            {
                Authenticate(User.AuthenticationType.Anonymous);
            }
        }

        #endregion

        #region Authentication

        /// <summary>
        /// Every type other than Anonymous signs in through the Facebook source. The previous user
        /// stays in User until the new one arrives.
        /// </summary>
        public void Authenticate(User.AuthenticationType type)
        {
            LastAuthType = type;
            StartAuthentication(type == User.AuthenticationType.Anonymous ? _anonymousSource : _facebookSource, false);
        }

        /// <summary>
        /// Invitations stop before the Facebook session ends, so no poll runs for the old account.
        /// The old user remains in User until the anonymous sign-in succeeds.
        /// </summary>
        public void LogOut()
        {
            StopInvitations();
            _facebookSource.LogOut();
            Authenticate(User.AuthenticationType.Anonymous);
        }

        /// <summary>
        /// Runs the source's Refresh or Authenticate as a coroutine. Success goes straight to
        /// OnUserAuthenticated, while errors go through the attempt check below.
        /// </summary>
        private void StartAuthentication(IUserDataSource source, bool refresh)
        {
            // A new attempt replaces the running one; late errors of the old one are ignored.
            if (_authCoroutine != null)
            {
                StopCoroutine(_authCoroutine);
                _authSource.Cancel();
            }

            // Example: attempt 2 is running and a new one starts, so the counter becomes 3; an
            // error later reported by attempt 2 compares 2 with 3 and is dropped.
            int attempt = ++_authAttempt;
            _authSource = source;

            // Errors may come from an HTTP thread, so they are handled on the main thread.
            ThreadActionDispatcher dispatcher = ThreadActionDispatcher.Instance;
            Action<UserDataError> error = err => dispatcher.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
            {
                if (attempt == _authAttempt)
                {
                    OnUserAuthenticationError(err);
                }
            });

            _authCoroutine = StartCoroutine(refresh ? source.Refresh(OnUserAuthenticated, error) : source.Authenticate(OnUserAuthenticated, error));
        }

        /// <summary>
        /// Ends the attempt and advances the counter, so a stray error from it is ignored.
        /// </summary>
        private void OnUserAuthenticated(User user)
        {
            _authCoroutine = null;
            _authAttempt++;

            User = user;
            // Other players recognise their friends by this property.
            PhotonNetwork.SetPlayerCustomProperties(new Hashtable { { PLAYER_PROPERTY_ID, user.ID } });

            // Stopping first means only one poll runs after repeated sign-ins. An anonymous user
            // is left with no invitation source, which makes inviting and answering invitations do
            // nothing.
            StopInvitations();
            if (IsFBAuthenticated)
            {
                foreach (Friend friend in user.Friends)
                {
                    _facebookSource.LoadFriendPicture(friend);
                }

                // The invitation source is bound to this user's ID.
                _invitationSource = new CustomInvitationSource(user.ID);
                _pollCoroutine = StartCoroutine(PollInvitations());
            }

            OnAuthenticated.Invoke();
        }

        private void OnUserAuthenticationError(UserDataError error)
        {
            _authCoroutine = null;
            _authAttempt++;

            // Listeners hear the error before any anonymous fallback starts.
            OnAuthenticationError.Invoke(error);

            // With nobody signed in (a stale Facebook token), the user goes on as a guest.
            if (!IsAuthenticated)
            {
                // Example: a stored token refused at start leaves User null, so the user goes on
                // anonymously. A failed Facebook login while already signed in anonymously keeps
                // the current user.
                Authenticate(User.AuthenticationType.Anonymous);
            }
        }

        #endregion

        #region Invitations

        /// <summary>
        /// Does nothing without an invitation source (anonymous or not yet signed in) or with an
        /// empty list. The friends are copied, so later changes to the caller's list do not alter
        /// the notices.
        /// </summary>
        public void Invitefriends(List<Friend> friends)
        {
            if (_invitationSource == null || friends.Count == 0)
            {
                return;
            }

            // Friends are invited to the current private room, or to a new one opened for them; the sent
            // notices are shown in that room, since leaving the previous one clears the notices.
            List<Friend> invited = new List<Friend>(friends);
            Action notifySent = () => invited.ForEach(friend => OnNotifyFriend.Invoke(UINotification.NotificationType.INVITE_SENT, friend));
            // Outside a private room, CreatePrivateRoom returns the new room's name at once while
            // the join waits in JoinWhenReady, so the invitation can name a room that does not
            // exist yet.
            string roomName = InPrivateRoom ? PhotonNetwork.room.Name : CreatePrivateRoom(notifySent);
            if (InPrivateRoom)
            {
                notifySent();
            }

            // One invitation carries every invited friend's ID in To.
            Invitation invitation = new Invitation { From = User.ID, Room = roomName };
            foreach (Friend friend in invited)
            {
                invitation.To.Add(friend.ID);
            }

            _invitationSource.Invitefriends(invitation);
        }

        /// <summary>
        /// The acceptance is sent only when a source exists, but the room is requested in any case.
        /// JoinRoom does not create a room, so a closed or full room ends in OnPhotonJoinRoomFailed
        /// and a public room.
        /// </summary>
        public void SendAcceptInvitation(Invitation invitation)
        {
            if (_invitationSource != null)
            {
                _invitationSource.AcceptInvitation(invitation);
            }

            RequestRoom(() => PhotonNetwork.JoinRoom(invitation.Room), null);
        }

        /// <summary>
        /// Declining only reports the answer; the current room is kept.
        /// </summary>
        public void SendDeclineInvitation(Invitation invitation)
        {
            if (_invitationSource != null)
            {
                _invitationSource.DeclineInvitation(invitation);
            }
        }

        /// <summary>
        /// Matches the player's ID property against the user's friends and, on a match, records
        /// whether that friend is master. Returns null with no user, no player or no match.
        /// </summary>
        public Friend IsPhotonPlayerAFriend(PhotonPlayer player)
        {
            if (User == null || player == null)
            {
                return null;
            }

            string id = player.CustomProperties[PLAYER_PROPERTY_ID] as string;
            Friend friend = User.Friends.Find(x => x.ID == id);
            if (friend != null)
            {
                friend.IsMaster = player.IsMasterClient;
            }

            return friend;
        }

        /// <summary>
        /// Runs until StopInvitations stops it; results arrive through OnInvitationReceived.
        /// </summary>
        private IEnumerator PollInvitations()
        {
            WaitForSeconds wait = new WaitForSeconds(INVITATION_POLL_DELAY);
            while (true)
            {
                _invitationSource.CheckForInvite(OnInvitationReceived);
                yield return wait;
            }
        }

        /// <summary>
        /// The source is cleared too, so inviting and answering do nothing until a Facebook sign-in
        /// sets a new one.
        /// </summary>
        private void StopInvitations()
        {
            if (_pollCoroutine != null)
            {
                StopCoroutine(_pollCoroutine);
                _pollCoroutine = null;
            }

            _invitationSource = null;
        }

        private void OnInvitationReceived(Invitation invitation)
        {
            // A notification listed again by a later poll is shown only once.
            if (User == null || !_handledInvitations.Add(invitation.ID))
            {
                return;
            }

            // The ID is already recorded, so an invitation from someone outside the friends list
            // is dropped and never looked at again.
            invitation.Sender = User.Friends.Find(x => x.ID == invitation.From);
            if (invitation.Sender == null)
            {
                return;
            }

            // Other statuses give no notice.
            if (invitation.Status == Invitation.Action_type.RECEIVED)
            {
                OnNotifyInvitation.Invoke(UINotification.NotificationType.INVITE, invitation);
            }
            else if (invitation.Status == Invitation.Action_type.DECLINED)
            {
                OnNotifyInvitation.Invoke(UINotification.NotificationType.DECLINED, invitation);
            }
        }

        #endregion

        #region Rooms

        /// <summary>
        /// The empty key selects ordinary public rooms.
        /// </summary>
        public void JoinRandomPublicRoom(Action onJoined = null)
        {
            JoinPublicEventRoom(string.Empty, onJoined);
        }

        /// <summary>
        /// Joins a public room of the current scenery kept for the given screening key (empty for
        /// ordinary public rooms), opening one when none has a free place.
        /// </summary>
        public void JoinPublicEventRoom(string eventKey, Action onJoined = null)
        {
            RequestRoom(() =>
            {
                // The key is set only when the join is issued, so a request replaced while waiting
                // never changes it.
                _eventKey = eventKey;
                // An expected size of 0 matches rooms of any size, and the properties limit the
                // match to this scenery and key.
                PhotonNetwork.JoinRandomRoom(PublicRoomProperties(), 0);
            }, onJoined);
        }

        /// <summary>
        /// Does nothing outside a room; the left-room listeners run later from OnLeftRoom.
        /// </summary>
        public void LeaveRoom()
        {
            if (PhotonNetwork.inRoom)
            {
                PhotonNetwork.LeaveRoom();
            }
        }

        /// <summary>
        /// The name is 32 hex digits without hyphens. The room is invisible, so random joins never
        /// find it, and JoinOrCreateRoom joins it if it already exists.
        /// </summary>
        private string CreatePrivateRoom(Action onJoined)
        {
            string roomName = Guid.NewGuid().ToString("N");
            RequestRoom(() => PhotonNetwork.JoinOrCreateRoom(roomName, CreateRoomOptions(false), null), onJoined);
            return roomName;
        }

        /// <summary>
        /// The onJoined of a replaced request never runs.
        /// </summary>
        private void RequestRoom(Action join, Action onJoined)
        {
            // The latest request replaces one still waiting.
            if (_joinCoroutine != null)
            {
                StopCoroutine(_joinCoroutine);
            }

            _joinCoroutine = StartCoroutine(JoinWhenReady(join, onJoined));
        }

        /// <summary>
        /// Example: called while in a public room. The first pass leaves the room and yields; later
        /// passes keep waiting until Photon is back in the lobby and a user is signed in; then the
        /// join is issued.
        /// </summary>
        private IEnumerator JoinWhenReady(Action join, Action onJoined)
        {
            // Rooms are joined from the idle lobby by a signed-in user, a frame later at least so
            // that the scenery's controller has registered. A room entered meanwhile is left.
            do
            {
                LeaveRoom();
                Connect();
                yield return null;
            }
            while (PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby || !IsAuthenticated);

            _joinCoroutine = null;
            // Set just before the join, so OnJoinedRoom runs this request's callback and not an
            // earlier one.
            _onJoined = onJoined;
            join();
        }

        /// <summary>
        /// The controller check uses Unity's object test, so a missing or destroyed controller
        /// gives 0.
        /// </summary>
        private RoomOptions CreateRoomOptions(bool visible)
        {
            // One arriving player per spawn seat of the scenery; 0 leaves the room unbounded.
            return new RoomOptions
            {
                IsVisible = visible,
                MaxPlayers = NetworkController ? NetworkController.NbSpawnSeat : (byte)0
            };
        }

        /// <summary>
        /// Both values are read at call time, so the random join and the fallback creation use the
        /// same scenery and key.
        /// </summary>
        private Hashtable PublicRoomProperties()
        {
            return new Hashtable
            {
                { ROOM_PROPERTY_SCENERY, (int)SceneryManager.Instance.CurrentScenery },
                { ROOM_PROPERTY_EVENT, _eventKey }
            };
        }

        #endregion

        #region Connection

        public void PauseNetworking()
        {
            // Incoming messages wait in the queue and are played in order on resume.
            PhotonNetwork.isMessageQueueRunning = false;
        }

        public void ResumeNetworking()
        {
            PhotonNetwork.isMessageQueueRunning = true;
        }

        /// <summary>
        /// Photon then calls OnDisconnectedFromPhoton, which runs the left-room path; the next room
        /// request reconnects through Connect.
        /// </summary>
        public void DisconnectNeworking()
        {
            PhotonNetwork.Disconnect();
        }

        /// <summary>
        /// Skipped while connected or connecting, so JoinWhenReady can call it every frame.
        /// </summary>
        private static void Connect()
        {
            if (!PhotonNetwork.connected && !PhotonNetwork.connecting)
            {
                PhotonNetwork.ConnectUsingSettings(GAME_VERSION);
            }
        }

        #endregion

        #region Photon Callbacks

        private void OnCreatedRoom()
        {
            OnNetworkCreatedRoom.Invoke();
        }

        private void OnJoinedRoom()
        {
            // Private rooms are created invisible, so visibility alone marks them; public rooms
            // differ only in whether the event property holds a non-empty key.
            if (!PhotonNetwork.room.IsVisible)
            {
                _roomType = RoomType.Private;
            }
            else
            {
                _roomType = string.IsNullOrEmpty(PhotonNetwork.room.CustomProperties[ROOM_PROPERTY_EVENT] as string) ? RoomType.Public : RoomType.PublicEvent;
            }

            // Recorded at join; master switches update it only outside private rooms.
            _masterId = PhotonNetwork.room.MasterClientId;
            User.IsMaster = PhotonNetwork.isMasterClient;

            OnNetworkJoinedRoom.Invoke();

            if (_onJoined != null)
            {
                // Cleared before the call, so it runs only once even if the callback leads to
                // another join.
                Action onJoined = _onJoined;
                _onJoined = null;
                onJoined();
            }
        }

        private void OnLeftRoom()
        {
            // Keeps listeners from hearing a leave twice, such as a disconnect after the room was
            // already left, or a leave with no room joined.
            if (_roomType == RoomType.None)
            {
                return;
            }

            OnNetworkLeftRoom.Invoke();
            _roomType = RoomType.None;
        }

        /// <summary>
        /// A dropped connection counts as leaving the room.
        /// </summary>
        private void OnDisconnectedFromPhoton()
        {
            OnLeftRoom();
        }

        /// <summary>
        /// Called when JoinRandomRoom finds no room. CreateRoom with a null name lets the server
        /// name the room, and listing both keys for the lobby lets later random joins match it.
        /// </summary>
        private void OnPhotonRandomJoinFailed(object[] codeAndMsg)
        {
            // No matching public room has a free place: open one for the next players.
            RoomOptions options = CreateRoomOptions(true);
            options.CustomRoomProperties = PublicRoomProperties();
            options.CustomRoomPropertiesForLobby = new[] { ROOM_PROPERTY_SCENERY, ROOM_PROPERTY_EVENT };
            PhotonNetwork.CreateRoom(null, options, null);
        }

        private void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
            // The private room of the invitation is closed or full.
            Debug.LogWarning("[NetworkManager] Unable to join the private room, joining a public one");
            // With no onJoined, the fallback room runs no request callback.
            JoinRandomPublicRoom();
        }

        private void OnPhotonCreateRoomFailed(object[] codeAndMsg)
        {
            // Nothing is retried after this.
            Debug.LogError("[NetworkManager] Room creation failed");
        }

        private void OnPhotonPlayerConnected(PhotonPlayer player)
        {
            OnNetworkPlayerConnected.Invoke(player);
            // Players who are not friends get no notice.
            NotifyFriend(UINotification.NotificationType.JOIN_ROOM, player);
        }

        private void OnPhotonPlayerDisconnected(PhotonPlayer player)
        {
            OnNetworkPlayerDisconnected.Invoke(player);

            // Example: the host with ID 1 leaves a private room. _masterId is still 1 because the
            // master switch was ignored, so the guests get CLOSE_ROOM and move to a public room.
            if (InPrivateRoom && player.ID == _masterId)
            {
                NotifyFriend(UINotification.NotificationType.CLOSE_ROOM, player);
                JoinRandomPublicRoom();
            }
            else
            {
                NotifyFriend(UINotification.NotificationType.LEFT_ROOM, player);
            }
        }

        private void OnMasterClientSwitched(PhotonPlayer newMaster)
        {
            // A private room keeps its host until it closes.
            if (InPrivateRoom)
            {
                return;
            }

            // Outside private rooms, both the master ID and the local flag follow Photon's choice.
            _masterId = newMaster.ID;
            User.IsMaster = PhotonNetwork.isMasterClient;

            if (User.IsMaster)
            {
                // The local player's own promotion has no friend to show.
                OnNotifyFriend.Invoke(UINotification.NotificationType.LOCAL_NEW_MASTER, null);
            }
            else
            {
                NotifyFriend(UINotification.NotificationType.NEW_MASTER, newMaster);
            }
        }

        private void NotifyFriend(UINotification.NotificationType type, PhotonPlayer player)
        {
            Friend friend = IsPhotonPlayerAFriend(player);
            if (friend != null)
            {
                OnNotifyFriend.Invoke(type, friend);
            }
        }

        #endregion
    }
}
