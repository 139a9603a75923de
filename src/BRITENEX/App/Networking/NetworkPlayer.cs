/*
 * Drives one player's networked avatar in a shared Photon room. Start fills in the name label, ID,
 * avatar look and voice state from the owner's data, then raises OnPlayerInstantiated. The owner
 * streams its camera head rotation through OnPhotonSerializeView, and remote copies blend toward
 * it in LerpHeadRotation. Movie RPCs post a notification when the sender is a friend, then forward
 * to UnityEvents. Seat RPCs forward to static events for other listeners. The Seat setter parents
 * the avatar to a seat and, for the local owner, also moves the UI and camera there.
 */
using ExitGames.Client.Photon;
using BRITENEX.App;
using BRITENEX.App.Avatars;
using BRITENEX.App.SeatManagement;
using BRITENEX.App.UI;
using BRITENEX.DataModel;
using BRITENEX.Managers;
using BRITENEX.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using BRITENEX.App.SceneryManagement;

namespace BRITENEX.App.Networking
{
    /// <summary>
    /// The RequireComponent attributes guarantee that the GetComponent calls in Awake find an
    /// AudioSource and a PhotonVoiceRecorder.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(AudioSource))]
    [RequireComponent(typeof(PhotonVoiceRecorder))]
    public class NetworkPlayer : Photon.PunBehaviour
    {
        public delegate void OnNetworkPlayerEvent(NetworkPlayer player);
        public delegate void OnNetworkPlayerSeatEvent(NetworkPlayer player, int seatId);

        public class FriendNotificationEvent : UnityEvent<UINotification.NotificationType, Friend> { }

        public class MovieStartEvent : UnityEvent<Movie, uint> { }

        public class SeekEvent : UnityEvent<uint> { }

        public class SubEvent : UnityEvent<int> { }

        public class TrackEvent : UnityEvent<int> { }

        /// <summary>
        /// These static events are shared by every NetworkPlayer, and subscribers receive the
        /// instance that raised them. OnPlayerInstantiated fires at the end of Start, and
        /// OnPlayerDisconnected fires in OnDestroy.
        /// </summary>
        public static event OnNetworkPlayerEvent OnPlayerInstantiated;
        public static event OnNetworkPlayerEvent OnPlayerDisconnected;
        public static event OnNetworkPlayerSeatEvent OnPlayerChangedHisSeat;
        public static event OnNetworkPlayerSeatEvent OnSeatRequested;
        public static event OnNetworkPlayerEvent OnSpawnSeatRequested;
        public static FriendNotificationEvent OnNotify = new FriendNotificationEvent();

        [HideInInspector]
        public UnityEvent OnStopMovie = new UnityEvent();
        [HideInInspector]
        public UnityEvent OnClickPlayButton = new UnityEvent();
        [HideInInspector]
        public UnityEvent OnClickPauseButton = new UnityEvent();
        [HideInInspector]
        public UnityEvent OnSeatChangedEvent = new UnityEvent();

        /// <summary>
        /// The RPC handlers raise these events, casting their int arguments to uint for seek and
        /// start so that listeners get unsigned positions.
        /// </summary>
        public SeekEvent OnSeekMovie = new SeekEvent();
        public SubEvent OnSubtitleChanged = new SubEvent();
        public TrackEvent OnLanguageChanged = new TrackEvent();
        public MovieStartEvent OnStartMovie = new MovieStartEvent();

        [SerializeField]
        protected Transform _head;
        [Header("Above UI")]
        [SerializeField]
        protected Text _playerText;
        [SerializeField]
        protected Image _masterImage;
        [SerializeField]
        protected Vector3 _startEmojiOffset;
        [SerializeField]
        protected float _emojiLifeSpeed = 1f;
        [SerializeField]
        protected float _emojiDisplayTime = 4f;

        protected AudioSource _audioSource;
        protected PhotonVoiceRecorder _voiceRecorder;
        /// <summary>
        /// Holds the latest head rotation received from the owner and stays identity until the
        /// first packet arrives.
        /// </summary>
        protected Quaternion _serializedHeadRot = Quaternion.identity;

        private Seat _seat;

        /// <summary>
        /// Start sets this to photonView.ownerId, and ResponseMasterClient matches incoming
        /// photonId values against it.
        /// </summary>
        public int ID { get; set; }
        public string PlayerName
        {
            get
            {
                return _playerText.text;
            }
            set
            {
                _playerText.text = value;
            }
        }

        /// <summary>
        /// The getter reports the recorder's IsTransmitting state, which can differ from the
        /// Transmit flag that the setter writes.
        /// </summary>
        public bool IsTransmittingVoice
        {
            get
            {
                return _voiceRecorder.IsTransmitting;
            }
            set
            {
                if (!Singleton<UISceneManager>.Instance.UIControl.IsMicro)
                {
                    _voiceRecorder.Transmit = false;
                }
                else
                {
                    // Transmit becomes true only when the UI micro toggle is on, value is true and
                    // a wired headset is detected. For example, value true with the toggle on but
                    // no headset gives false.
                    _voiceRecorder.Transmit = value & DeviceUtils.Instance.IsWiredHeadsetOn();
                }
            }
        }

        public float SpeakerVolume
        {
            get
            {
                return _audioSource.volume;
            }
            set
            {
                _audioSource.volume = value;
            }
        }

        public Seat Seat
        {
            get
            {
                return _seat;
            }
            set
            {
                // Reassigning the current seat returns early, so the transform is not reset again.
                if (_seat == value)
                {
                    return;
                }

                // Leaving a seat sets its AuthorizedSeat back to true before a new seat is taken
                // or the reference is cleared.
                if (_seat != null)
                {
                    _seat.AuthorizedSeat = true;
                }

                // Clearing the seat only drops the reference and leaves the transform parented and
                // placed where it was.
                if (value == null)
                {
                    _seat = null;
                    return;
                }

                _seat = value;
                _seat.AuthorizedSeat = false;

                transform.SetParent(_seat.transform);
                transform.localRotation = Quaternion.identity;
                // The stadium scenery uses a fixed local offset and a 1.2 scale, while other
                // sceneries use the seat's FootOffSet and a 0.78 scale.
                transform.localPosition = Singleton<SceneryManager>.Instance.CurrentScenery == Scenery.STADIUM
                    ? new Vector3(0, -0.6301413f, 0.699f)
                    : _seat.FootOffSet;
                transform.localScale = Singleton<SceneryManager>.Instance.CurrentScenery == Scenery.STADIUM ? new Vector3(1.20f, 1.20f, 1.20f) : new Vector3(0.78f, 0.78f, 0.78f);


                // Remote avatars stop here, and only the local player's own avatar moves the
                // viewer's camera and UI.
                if (!photonView.isMine)
                {
                    return;
                }

                // For example, a seat at (0, 0, 5) with a CameraOffSet of (0, 1.2, 0) puts the UI
                // reference and the camera pivot at (0, 1.2, 5).
                var positionOffSet = _seat.transform.position + _seat.CameraOffSet;

                Singleton<UISceneManager>.Instance.SetReferencePosition(positionOffSet);
                // Only the seat's yaw is copied, which keeps the UI upright even on a tilted seat.
                Singleton<UISceneManager>.Instance.transform.rotation = Quaternion.Euler(0f, _seat.transform.rotation.eulerAngles.y, 0f);
                Singleton<CameraManager>.Instance.PivotTransform.position = positionOffSet;
                Singleton<CameraManager>.Instance.CameraFader.IsVisible = false;
            }
        }

        protected void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            _voiceRecorder = GetComponent<PhotonVoiceRecorder>();

            // If no mixer group matches "Voice", result is empty and result[0] throws.
            AudioMixerGroup[] result = Singleton<SoundManager>.Instance.AudioMixer.FindMatchingGroups("Voice");
            _audioSource.outputAudioMixerGroup = result[0];
        }

        protected void Start()
        {
            _playerText.text = photonView.owner.NickName;
            this.name = photonView.owner.NickName;
            ID = photonView.ownerId;

            // instantiationData[0] must be the int supplied at instantiation. Every client's copy
            // receives the same data, so it passes the same value to Randomize.
            GetComponent<AvatarRandomizer>().Randomize((int)photonView.instantiationData[0]);

            // The setter still applies the micro toggle, so a headset alone does not start
            // transmission.
            IsTransmittingVoice = DeviceUtils.Instance.IsWiredHeadsetOn();
            _voiceRecorder.enabled = true;
            // This global Photon setting is written by every instance's Start. It limits
            // serialization to three sends per second, which is why remote head rotations are
            // blended rather than snapped.
            PhotonNetwork.sendRateOnSerialize = 3;

            // For the owner's avatar, or when disconnected, the coroutine exits at once.
            StartCoroutine(LerpHeadRotation());

            if (OnPlayerInstantiated != null)
            {
                OnPlayerInstantiated(this);
            }
        }

        protected void Update()
        {
            if (!PhotonNetwork.connected)
            {
                return;
            }

            // On iPhone the voice check runs only after microphone permission is granted, and
            // other platforms skip the permission test.
            if (Application.platform != RuntimePlatform.IPhonePlayer || Application.HasUserAuthorization(UserAuthorization.Microphone))
            {
                // Once the owner has joined the voice room, this re-enables the recorder whenever
                // Transmit is off but IsTransmittingVoice still reads true.
                if (photonView.isMine && PhotonVoiceNetwork.ClientState == ExitGames.Client.Photon.LoadBalancing.ClientState.Joined && !_voiceRecorder.Transmit && IsTransmittingVoice)
                {
                    GetComponent<PhotonVoiceRecorder>().enabled = true;
                    GetComponent<PhotonVoiceRecorder>().Transmit = IsTransmittingVoice;
                }
            }

            //Master Display
            if (PhotonNetwork.inRoom && PhotonNetwork.room != null)
            {
                // The master badge is re-evaluated every frame, so a change of master client shows
                // up without any event.
                _masterImage.gameObject.SetActive(PhotonNetwork.room.MasterClientId == photonView.ownerId);
            }
        }

        protected void OnDestroy()
        {
            // Listeners are notified before Seat is cleared, so they can still read this player's
            // seat, and clearing it then releases that seat.
            if (OnPlayerDisconnected != null)
            {
                OnPlayerDisconnected(this);
            }

            Seat = null;
        }

        /// <summary>
        /// The writer sends exactly one Quaternion, and the reader casts exactly one back, so both
        /// sides must keep the same order and count.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                stream.SendNext(Singleton<CameraManager>.Instance.HeadTransform.transform.localRotation);
            }
            else
            {
                _serializedHeadRot = (Quaternion)stream.ReceiveNext();
            }
        }

        protected void OnJoinedVoiceRoom()
        {
            if (photonView.isMine == true)
            {
                _voiceRecorder.enabled = true;
                // This goes through the setter, so the micro toggle and headset check still decide
                // the actual Transmit value.
                IsTransmittingVoice = true;
            }
        }

        [PunRPC]
        public void StartMovie(Movie movie, int startTimeStamp, PhotonMessageInfo info)
        {
            CustomDebug.Trace("[NetworkPlayer] RPC - Start movie intent received " +
                                                        "\nMovie : " + movie.Title +
                                                        " \nMovie Id : " + movie.ID +
                                                        " \nStart Time Stamp : " + startTimeStamp + " \n");
            // A negative timestamp wraps when cast, so -1 becomes 4294967295.
            OnStartMovie.Invoke(movie, (uint)startTimeStamp);
        }

        [PunRPC]
        public void StopMovie(PhotonMessageInfo info)
        {
            CustomDebug.Trace("[NetworkPlayer] RPC - StopMovie()");
            // The friend lookup result only decides whether a notification is shown, and
            // OnStopMovie fires regardless.
            var friend = Singleton<NetworkManager>.Instance.IsPhotonPlayerAFriend(info.sender);
            if (friend != null)
            {
                NetworkPlayer.OnNotify.Invoke(UINotification.NotificationType.MOVIE_STOPPED, friend);
            }

            OnStopMovie.Invoke();
        }

        [PunRPC]
        public void SeekMovie(int position, PhotonMessageInfo info)
        {
            CustomDebug.Trace("[NetworkPlayer] RPC - SeekMovie()");
            var friend = Singleton<NetworkManager>.Instance.IsPhotonPlayerAFriend(info.sender);
            if (friend != null)
            {
                NetworkPlayer.OnNotify.Invoke(UINotification.NotificationType.MOVIE_SEEKED, friend);
            }


            // The same cast applies here, so a negative position wraps to a large uint.
            OnSeekMovie.Invoke((uint)position);
        }

        [PunRPC]
        public void SetSubtitlesLanguage(int trackID, PhotonMessageInfo info)
        {
            var friend = Singleton<NetworkManager>.Instance.IsPhotonPlayerAFriend(info.sender);
            if (friend != null)
            {
                NetworkPlayer.OnNotify.Invoke(UINotification.NotificationType.SUBTITLE_CHANGED, friend);
            }
            OnSubtitleChanged.Invoke(trackID);
        }

        [PunRPC]
        public void SetLanguage(int trackId, PhotonMessageInfo info)
        {
            var friend = Singleton<NetworkManager>.Instance.IsPhotonPlayerAFriend(info.sender);
            if (friend != null)
            {
                NetworkPlayer.OnNotify.Invoke(UINotification.NotificationType.LANGUAGE_CHANGED, friend);
            }
            OnLanguageChanged.Invoke(trackId);
        }

        [PunRPC]
        public void PlayMovie(PhotonMessageInfo info)
        {
            CustomDebug.Trace("[NetworkPlayer] RPC - PlayMovie()");
            var friend = Singleton<NetworkManager>.Instance.IsPhotonPlayerAFriend(info.sender);
            if (friend != null)
            {
                NetworkPlayer.OnNotify.Invoke(UINotification.NotificationType.MOVIE_PLAY, friend);
            }
            OnClickPlayButton.Invoke();
        }

        [PunRPC]
        public void PauseMovie(PhotonMessageInfo info)
        {
            CustomDebug.Trace("[NetworkPlayer] RPC - Pause Movie()");
            var friend = Singleton<NetworkManager>.Instance.IsPhotonPlayerAFriend(info.sender);
            if (friend != null)
            {
                NetworkPlayer.OnNotify.Invoke(UINotification.NotificationType.MOVIE_PAUSE, friend);
            }
            OnClickPauseButton.Invoke();
        }

        [PunRPC]
        protected void RequestSeat(int seatId, PhotonMessageInfo info)
        {
            // On the master client every request is forwarded. Other clients drop requests sent by
            // this avatar's own owner but forward requests from anyone else.
            if (!PhotonNetwork.player.IsMasterClient)
            {
                if (photonView.ownerId == info.sender.ID)
                {
                    return;
                }
            }

            Debug.Log(string.Format("[NetworkPlayer] RPC - RequestSeat() | player {0} is requesting the seat {1}", info.sender.ID, seatId));

            if (OnSeatRequested != null)
            {
                OnSeatRequested(this, seatId);
            }
        }

        [PunRPC]
        protected void RequestSpawnSeat(PhotonMessageInfo info)
        {
            if (!PhotonNetwork.player.IsMasterClient)
            {
                if (photonView.ownerId == info.sender.ID)
                {
                    return;
                }
            }

            if (OnSpawnSeatRequested != null)
            {
                OnSpawnSeatRequested(this);
            }
        }

        [PunRPC]
        protected void ResponseMasterClient(int photonId, int seatId)
        {
            // The RPC carries the target's Photon ID, and the seat change is raised only on the
            // NetworkPlayer whose ID matches it.
            if (photonId != ID)
            {
                return;
            }

            if (OnPlayerChangedHisSeat != null)
            {
                OnPlayerChangedHisSeat(this, seatId);
            }
        }

        [PunRPC]
        protected void ChangeName(string newPlayerName, PhotonMessageInfo info)
        {
            // Rename requests are accepted only from the avatar's owner.
            if (info.sender.ID != photonView.ownerId)
            {
                return;
            }

            _playerText.text = newPlayerName;
        }

        [PunRPC]
        protected void SendMessage(int id, PhotonMessageInfo info)
        {
            // The sound plays for any sender, but the emoji appears only when the owner sent it.
            _audioSource.Play();

            if (info.sender.ID == photonView.ownerId)
            {
                GameObject emojiObj = new GameObject();
                var sR = emojiObj.AddComponent<SpriteRenderer>();
                // id indexes the UI's Emojis list, so an id outside its range throws before any
                // emoji is shown.
                sR.sprite = Singleton<UISceneManager>.Instance.UIControl.Emojis[id].GetComponent<Image>().sprite;
                // Parenting the emoji to the avatar makes it follow the avatar and be destroyed
                // with it.
                emojiObj.transform.SetParent(this.transform);
                emojiObj.name = "Emoji_" + id;
                emojiObj.transform.position = _head.position + _startEmojiOffset;

                _playerText.text = info.sender.NickName;

                // StartCoroutine cannot run on an inactive object, so the fade is skipped in that
                // case.
                if (isActiveAndEnabled)
                {
                    StartCoroutine(EmojiLife(emojiObj));
                }
            }
        }

        protected IEnumerator LerpHeadRotation()
        {
            if (photonView == null)
            {
                yield break;
            }

            if (photonView.isMine || !PhotonNetwork.connected)
            {
                yield break;
            }

            // The platform is read once, so every frame that follows uses the same check.
            RuntimePlatform platform = AppManager.EditorPlatformUtil.platform;

            while (true)
            {
                yield return null;
                // LookAt points the label's forward axis at the viewer, and the 180-degree turn
                // flips it so the text faces the camera.
                _playerText.transform.LookAt(Singleton<CameraManager>.Instance.HeadTransform);
                _playerText.transform.Rotate(Vector3.up, 180f);

                if (platform != RuntimePlatform.WindowsPlayer)
                {
                    // The blend factor is deltaTime times 3, which is about 0.05 per frame at 60
                    // fps, so the head closes about 5% of the remaining gap each frame.
                    _head.rotation = Quaternion.Lerp(_head.rotation, _serializedHeadRot, Time.deltaTime * 3f);
                }
            }
        }

        protected IEnumerator EmojiLife(GameObject emojiObj)
        {
            float lerp = 0f;
            // The path starts at the head position when the coroutine begins and rises 0.5 units,
            // and it does not follow later head movement.
            var startPosition = _head.position + _startEmojiOffset;
            var endPosition = startPosition + Vector3.up * 0.5f;
            var sR = emojiObj.GetComponent<SpriteRenderer>();

            // The emoji is turned toward the camera once, at the start.
            emojiObj.transform.LookAt(Singleton<CameraManager>.Instance.HeadTransform, Vector3.up);

            // lerp grows by deltaTime times _emojiLifeSpeed, so a speed of 1 rises and fades in
            // about one second and a speed of 2 in about half a second. Alpha goes from 1 toward
            // 0, and the object is destroyed after the last step.
            while (lerp < 1f - Mathf.Epsilon)
            {
                yield return null;
                emojiObj.transform.position = Vector3.Lerp(startPosition, endPosition, lerp);
                sR.color = new Color(sR.color.r, sR.color.g, sR.color.b, (1 - lerp));
                lerp += Time.deltaTime * _emojiLifeSpeed;
            }

            Destroy(emojiObj);
        }
    }
}
