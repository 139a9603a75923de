/*
 * Runs the in-session control bar: home/back, microphone, emojis, volume, VR toggle, invite, seat
 * and scenery buttons. Start wires each button, and OnEnable subscribes to state, scenery and
 * network events that change what the bar shows and which buttons respond. The volume, emoji and
 * scenery-switch panels are exclusive: opening one first closes any open panel and registers this
 * component with BackButtonManager. HideOpenedPanel closes them all and unregisters it. Emoji
 * clicks spawn a sprite that rises and fades locally, and also send the emoji id through a
 * NetworkController when one is found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BRITENEX.Controls;
using BRITENEX.Utils;
using BRITENEX.Managers;
using BRITENEX.App.Controls;
using BRITENEX.StateManager;
using BRITENEX.App.Networking;
using BRITENEX.App.SceneryManagement;
using BRITENEX.App.SeatManagement;
using BRITENEX.App.States;
using BRITENEX.App.VR;
using BRITENEX.DataModel;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BRITENEX.App.UI
{
	public sealed class UIControlPanel : UIBehaviour, IBackButtonHandler
	{

		/// <summary>
		/// PlayerPrefs key holding 1 when VR mode was last chosen and 0 otherwise.
		/// </summary>
		private const string PLAYER_PREF_VRSTARTMODE = "BRITENEX.VRStartMode";
		private const string TOOL_TEXT_INVITE = "Invite Facebook friends";
		private const string TOOL_TEXT_INVITE_FB = "Log in to Facebook and invite friends";
		/// <summary>
		/// Name of the audio mixer parameter that OnSpeakerSliderChanged writes.
		/// </summary>
		private const string VOICE_VOLUME = "VoiceVolume";

		[SerializeField]
		private Text _toolText;

		[SerializeField]
		private UIUserPanel _userPanel;
		/// <summary>
		/// Only the three exclusive panels count here; the seat tooltip is not checked.
		/// </summary>
		public bool HasPanelOpen
		{
			get
			{
				return _volumeControlPanel.activeSelf || 
						_emojiPanel.activeSelf ||
						_scenerySwitch.gameObject.activeSelf;
			}
		}
		public UIUserPanel UserPanel
		{
			get{ return _userPanel; }
		}


		private SeatPositionMode _seatPositionMode;

		/// <summary>
		/// Kept alongside _gameObjectsEmojiLife so OnDisable can stop every emoji tween and destroy
		/// every spawned emoji.
		/// </summary>
		private List<Coroutine> _coroutinesEmojiLife;
		private List<GameObject> _gameObjectsEmojiLife;

		[Header("Button Volume")]

		[SerializeField]
		private Button _buttonVolume;
		[SerializeField]
		private Image _buttonVolumeOn;
		[SerializeField]
		private Image _buttonVolumeOff;

		[Header("Volume Control Panel")]

		[SerializeField]
		private GameObject _volumeControlPanel;
		[SerializeField]
		private Slider _sliderSpeaker;
		[SerializeField]
		private Slider _sliderMoviePlayer;
		[SerializeField]
		private Button _muteAllButton;
		/// <summary>
		/// Mute state plus the slider values saved when muting, which are written back when
		/// unmuting.
		/// </summary>
		private bool _isMuteAllOn;
		private float _previousSpeakerVolume;
		private float _previousPlayerVolume;

		[Header("VR Toggle")]

		[SerializeField]
		private Toggle _cardboardToggle;
		[SerializeField]
		private Sprite _iconCardboardEnabled;
		[SerializeField]
		private Sprite _iconCarboardDisabled;
		/// <summary>
		/// Image on the toggle's "On" child, found on first use in InitCardboard.
		/// </summary>
		private Image _iconSwitchToggle;

		[Header("Emoji Control")]

		[SerializeField]
		private GameObject _emojiPanel;
		[SerializeField]
		private Button _emojiButton;
		private List<Transform> _emojis;

		private HomeButtonStyle _homeButtonStyle;

		[Header("Home Button")]

		[SerializeField]
		private Button _homeButton;

		[SerializeField]
		private Sprite _homeSprite;
		[SerializeField]
		private Sprite _backSprite;

		[Header("Toggle Micro")]

		[SerializeField]
		private Button _buttonMicro;
		[SerializeField]
		private Image _microImageOn;
		[SerializeField]
		private Image _microImageOff;
		private bool _isMicro;

		/// <summary>
		/// Cached once and reused by each five-second wait in CheckMicConnection.
		/// </summary>
		private WaitForSeconds wait5s = new WaitForSeconds(5.0f);

		[Header("Toggle Seat Pos")]

		[SerializeField]
		private Button _seatButton;
		[SerializeField]
		private GameObject _toolTip;

		[Header("Scenery Switch")]

		[SerializeField]
		private Button _scenerySwitchButton;
		[SerializeField]
		private UIScenerySwitch _scenerySwitch;

		[Header("Invite Button")]
		[SerializeField]
		private Button _inviteButton;


		#region Unity Methods

		/// <summary>
		/// The emoji lists are created here, ahead of Start, so they exist before any emoji can be
		/// clicked.
		/// </summary>
		private void Awake()
		{
			base.Awake();

			_coroutinesEmojiLife = new List<Coroutine>();
			_gameObjectsEmojiLife = new List<GameObject>();
		}

		/// <summary>
		/// HideOpenedPanel runs after the Init calls so every panel starts closed and no back
		/// handler is left registered.
		/// </summary>
		protected override void Start()
		{
			InitHome();
			InitMicro();
			InitEmojis();
			InitVolume();
			InitCardboard();
			InitInvite();
			InitSeats();
			InitScenery();

			HideOpenedPanel();
		}

		private void OnEnable()
		{
			StateManager.StateManager.Instance.OnStateEventChanged += OnStateChanged;
			SceneryManager.Instance.OnStartChangingScenery.AddListener(OnStartChangingScene);
			SceneryManager.Instance.OnFinishedChangingScenery.AddListener(OnFinishedChangingScene);

			NetworkManager.Instance.OnNetworkJoinedRoom.AddListener(OnNetworkJoinedRoom);
		}

		/// <summary>
		/// Managers are null-checked because they may already be torn down. Spawned emojis are
		/// stopped and destroyed so none stay behind while the panel is off.
		/// </summary>
		private void OnDisable()
		{
			StateManager.StateManager.Instance.OnStateEventChanged -= OnStateChanged;

			if (SceneryManager.Instance != null)
			{
				SceneryManager.Instance.OnStartChangingScenery.RemoveListener(OnStartChangingScene);
				SceneryManager.Instance.OnFinishedChangingScenery.RemoveListener(OnFinishedChangingScene);
			}

			if (_coroutinesEmojiLife != null)
				foreach (var c in _coroutinesEmojiLife)
					StopCoroutine(c);

			if (_gameObjectsEmojiLife != null)
				foreach (var g in _gameObjectsEmojiLife)
					Destroy(g);

			if (NetworkManager.Instance != null)
				NetworkManager.Instance.OnNetworkJoinedRoom.RemoveListener(OnNetworkJoinedRoom);
		}

		/// <summary>
		/// Also stops CheckMicConnection, which otherwise loops forever. Removing the handler again
		/// is harmless in C# if OnDisable already removed it.
		/// </summary>
		public void OnDestroy()
		{
			base.OnDestroy();

			StopAllCoroutines();

			if (StateManager.StateManager.Instance != null)
			{
				StateManager.StateManager.Instance.OnStateEventChanged -= OnStateChanged;
			}
		}

		/// <summary>
		/// In a private room, only non-masters lose the home and invite buttons, while the scenery
		/// button is disabled for everyone. In a public event room, invites and the user panel are
		/// disabled and the scenery button is left as it was. In an ordinary public room, all four
		/// are enabled.
		/// </summary>
		private void OnNetworkJoinedRoom()
		{
			HideOpenedPanel();

			if (!NetworkManager.Instance.InPublicRoom)
			{
				if(!NetworkManager.Instance.IsMaster)
				{
					HomeButtonStyle = HomeButtonStyle.Home;
					HomeButton.interactable = false;
					InviteButton.interactable = false;
				}
				
				SceneryButton.interactable = false;
			}
			else
			{
				if (NetworkManager.Instance.InPublicEventRoom)//we are in event mode
				{
					HomeButton.interactable = true;
					InviteButton.interactable = false;

					UserPanel.interactable = false;
				}
				else
				{
					HomeButton.interactable = true;
					SceneryButton.interactable = true;
					InviteButton.interactable = true;

					UserPanel.interactable = true;
				}
			}

		}

		/// <summary>
		/// MovieSourceState and GuestState show the home icon, which also disables the button;
		/// every other state shows the enabled back icon.
		/// </summary>
		private void OnStateChanged(Type stateType)
		{
			if(stateType == typeof(MovieSourceState) || stateType == typeof(GuestState)) HomeButtonStyle = HomeButtonStyle.Home;
			else HomeButtonStyle = HomeButtonStyle.Back;
		}

		#endregion

		#region Emoji Control

        public List<Transform> Emojis
        {
            get
            {
                return _emojis; 
            }
        }

        /// <summary>
        /// GetComponentsInChildren includes the grid itself, which is why it is removed next. For
        /// example, a grid with three children gives ids 0, 1 and 2. Every remaining transform,
        /// including deeper descendants, must carry a Button.
        /// </summary>
        private void InitEmojis()
		{
			_emojis = new List<Transform>(transform.Find("EmojiGrid").GetComponentsInChildren<Transform>());
			_emojis.Remove(transform.Find("EmojiGrid"));

			foreach (Transform emoji in _emojis)
			{
				// The id is a fresh local per pass, so each listener closes over its own index
				// rather than a shared loop value.
				int id = _emojis.IndexOf(emoji);
				emoji.GetComponent<Button>().onClick.AddListener(() => OnEmojiClicked(id));
			}

			_emojiButton.onClick.AddListener(OnEmojiToggleChanged);
		}

		/// <summary>
		/// Local feedback always plays; the network send happens only if a NetworkController
		/// exists.
		/// </summary>
		private void OnEmojiClicked(int id)
		{
			OnEmojiClickedFeedback(id);
			NetworkController net = FindObjectOfType<NetworkController>();
			if (net)
				net.SendEmoji(id);
		}

		private void OnEmojiToggleChanged()
		{
			if (!_emojiPanel.activeSelf)
			{
				ResetOpenedPanelsBeforeOpenningOther();
				BackButtonManager.Instance.AddShortPressHandler(this);				
				_emojiPanel.SetActive(true);
				VRInputManager.CurrentInputModule.UpdateAllRaycasters(_emojiPanel);
			}
			else
			{
				_emojiPanel.SetActive(false);
				BackButtonManager.Instance.RemoveShortPressHandler(this);
			}
		}

		/// <summary>
		/// The sprite uses the panel's layer so the same cameras render it. It sits at order 100 in
		/// the "UI" sorting layer at half scale, starting at the clicked button's position.
		/// </summary>
		private void OnEmojiClickedFeedback(int id)
		{
			GameObject emojiObj = new GameObject()
			{
				layer = gameObject.layer
			};

            SpriteRenderer emojiRenderer = emojiObj.AddComponent<SpriteRenderer>();
            emojiRenderer.sprite = Emojis[id].GetComponent<Image>().sprite;
            emojiRenderer.sortingOrder = 100;
            emojiRenderer.sortingLayerName = "UI";
            
            emojiObj.transform.position = _emojis[id].position;
			emojiObj.transform.rotation = Quaternion.identity;
			emojiObj.name = "Emoji_" + id;
			emojiObj.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

			_coroutinesEmojiLife.Add(StartCoroutine(EmojiLife(emojiObj)));
			_gameObjectsEmojiLife.Add(emojiObj);
		}

		/// <summary>
		/// lerp advances once per rendered frame by fixedDeltaTime times 0.2. With a fixedDeltaTime
		/// of 0.02 that is 0.004 per frame, so about 250 frames to reach 1. Alpha is 1 - lerp, so
		/// the sprite fades out as it rises.
		/// </summary>
		private IEnumerator EmojiLife(GameObject emojiObj)
		{
			float lerp = 0;
			// 0.5 world units straight above the start.
			Vector3 targetPosition = emojiObj.transform.position + Vector3.up * 0.5f;
			SpriteRenderer renderer = emojiObj.GetComponent<SpriteRenderer>();
			Vector3 startPosition = emojiObj.transform.position;

			while (lerp < 1)
			{
				emojiObj.transform.position = Vector3.Lerp(startPosition, targetPosition, lerp);
				renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, 1 - lerp);
				lerp += Time.fixedDeltaTime * 0.2f;
				yield return null;
			}

			Destroy(emojiObj);
		}

		#endregion

        #region Volume

        /// <summary>
        /// The speaker value is set after its listener is added so the mixer receives it: 0.7
        /// becomes 100 × 0.7 − 80 = −10. The movie slider is not initialised here.
        /// </summary>
        private void InitVolume()
        {
            _isMuteAllOn = false;

            _buttonVolume.onClick.AddListener(OnVolumeButtonClicked);
            _muteAllButton.onClick.AddListener(OnMuteButtonClicked);
            _sliderSpeaker.onValueChanged.AddListener(OnSpeakerSliderChanged);
            _sliderMoviePlayer.onValueChanged.AddListener(OnMovieVolumeSliderChanged);
            _sliderSpeaker.value = 0.7f;
        }

        private void OnVolumeButtonClicked()
        {
            if (!_volumeControlPanel.activeSelf)
            {
                ResetOpenedPanelsBeforeOpenningOther();
                BackButtonManager.Instance.AddShortPressHandler(this);
                _volumeControlPanel.SetActive(true);
                VRInputManager.CurrentInputModule.UpdateAllRaycasters(_volumeControlPanel);
            }
            else
            {
                _volumeControlPanel.SetActive(false);
                BackButtonManager.Instance.RemoveShortPressHandler(this);
            }
        }

        /// <summary>
        /// Setting a slider's value fires its listener. Muting therefore also pushes 0 to the mixer
        /// and to SoundManager. On unmute, restoring the movie slider runs after
        /// AudioListener.volume = 1, so the restored value replaces that 1 whenever the slider
        /// actually changes.
        /// </summary>
        private void OnMuteButtonClicked()
        {
            _isMuteAllOn = !_isMuteAllOn;
            if (_isMuteAllOn)
            {
                _previousPlayerVolume = _sliderMoviePlayer.value;
                _previousSpeakerVolume = _sliderSpeaker.value;
                _sliderMoviePlayer.value = 0;
                _sliderSpeaker.value = 0;
                AudioListener.volume = 0;
                _buttonVolumeOn.enabled = false;
                _buttonVolumeOff.enabled = true;
            }
            else
            {
                AudioListener.volume = 1;
                _buttonVolumeOn.enabled = true;
                _buttonVolumeOff.enabled = false;
                _sliderMoviePlayer.value = _previousPlayerVolume;
                _sliderSpeaker.value = _previousSpeakerVolume;
            }
        }

		/// <summary>
		/// Maps the slider's 0..1 linearly to −80..20, so 0 gives −80 and 1 gives 20. Nothing is
		/// written when SoundManager has no mixer.
		/// </summary>
		private void OnSpeakerSliderChanged(float value)
		{
			var mixer = SoundManager.Instance.AudioMixer;
			if (mixer == null) return;
			mixer.SetFloat(VOICE_VOLUME, 100 * value - 80);
		}

		/// <summary>
		/// The movie slider drives both the global listener volume and SoundManager's own volume.
		/// </summary>
		private void OnMovieVolumeSliderChanged(float value)
		{
			AudioListener.volume = value;
			SoundManager.Instance.SetVolume(value);
		}

        #endregion

        #region Cardboard
		public Toggle CardboardToggle
		{
			get
			{
				return _cardboardToggle;
			}
		}

        /// <summary>
        /// Falls back to finding the toggle by object name. The toggle is hidden on every platform
        /// except GEAR_VR, ANDROID_CARDBOARD and NONE. Any nonzero saved value means VR on.
        /// </summary>
        private void InitCardboard()
        {
			if (_cardboardToggle == null)
			{
				_cardboardToggle = GameObject.Find("Cardboard Toggle").GetComponent<Toggle>();
			}

			VRPlatform platform = AppManager.VrPlatform;
			if(platform != VRPlatform.GEAR_VR && platform != VRPlatform.ANDROID_CARDBOARD && platform != VRPlatform.NONE)
            {
				_cardboardToggle.gameObject.SetActive(false);
				return;
            }

			_cardboardToggle.gameObject.SetActive(true);

			if (_iconSwitchToggle == null)
            {
				_iconSwitchToggle = _cardboardToggle.transform.Find("On").GetComponent<Image>();
			}

			bool mode = PlayerPrefs.GetInt(PLAYER_PREF_VRSTARTMODE, 0) != 0;

			UpdateToggleVr(mode);

			// The listener is added after this line, so restoring the saved mode does not call
			// SetVrEnabled. The listener saves the user's choice.
			_cardboardToggle.isOn = mode;

			// The choice is always saved. VR is switched and the icon refreshed only when a
			// MobilePlatformBehaviour is found.
			_cardboardToggle.onValueChanged.AddListener(delegate {
				PlayerPrefs.SetInt(PLAYER_PREF_VRSTARTMODE, _cardboardToggle.isOn ? 1 : 0);
				PlayerPrefs.Save();
				MobilePlatformBehaviour controller = FindObjectOfType<MobilePlatformBehaviour>();
				if (controller)
				{
					controller.SetVrEnabled(_cardboardToggle.isOn);
					UpdateToggleVr(_cardboardToggle.isOn);
				}
			});
		}

		private void UpdateToggleVr(bool vrEnabled)
        {
			_iconSwitchToggle.sprite = vrEnabled ? _iconCardboardEnabled : _iconCarboardDisabled;
        }

        #endregion

        #region Home Button

		/// <summary>
		/// Back shows the back sprite and enables the button; any other style shows the home sprite
		/// and disables it. The child "Image" is looked up on each set.
		/// </summary>
		public HomeButtonStyle HomeButtonStyle
		{
			get
			{
				return _homeButtonStyle;
			}
			set
			{
				_homeButtonStyle = value;
				if (_homeButton == null) return;
				switch (_homeButtonStyle)
				{
					case HomeButtonStyle.Back:
						_homeButton.transform.Find("Image").GetComponent<Image>().sprite = _backSprite;
						_homeButton.interactable = true;
						break;

					default:
						_homeButton.transform.Find("Image").GetComponent<Image>().sprite = _homeSprite;
						_homeButton.interactable = false;
						break;
				}
			}
		}

		public Button HomeButton
        {
			get
            {
				return _homeButton;
            }
        }

		private void InitHome()
		{
			_homeButton.onClick.AddListener(OnHomeButtonClicked);
		}

		/// <summary>
		/// Clicks only do anything in Back style, where they are forwarded to BackButtonManager.
		/// </summary>
		private void OnHomeButtonClicked()
		{
			if(HomeButtonStyle == HomeButtonStyle.Back)
			{
				BackButtonManager.Instance.OnUIBackButtonClicked();
			}
		}
		#endregion

		#region Micro Button

		/// <summary>
		/// Setting the current value is a no-op. Without a NetworkController (Unity's bool test
		/// also treats a destroyed one as missing), the mic is forced off in state and icons
		/// whatever was requested. Otherwise the icons follow the value and ToggleMicro receives
		/// it.
		/// </summary>
		public bool IsMicro
        {
            get
            {
                return _isMicro;
            }
            set
            {
                if (_isMicro == value) return; //already have this value, do nothing.

                NetworkController net = FindObjectOfType<NetworkController>();

                if (net == false)
                {
                    _isMicro = false;
                    //the networkController is not available, so toggle off the micro in the UI for coherency
                    _microImageOn.enabled = false;
                    _microImageOff.enabled = true;
                }
                else
                {
                    _isMicro = value;
                    _microImageOn.enabled = _isMicro;
                    _microImageOff.enabled = !_isMicro;

                    net.ToggleMicro(_isMicro);
                }
            }
        }

        private void InitMicro()
        {
            // Without a wired headset, the mic is forced off with a popup. Without record
            // permission, the popup's confirm requests it and sets the mic to the result. Only
            // when both checks pass does the click flip the state.
            _buttonMicro.onClick.AddListener(
                delegate
                {
                    if (!DeviceUtils.Instance.IsWiredHeadsetOn())
                    {
                        PopupManager.Instance.ShowPopup("Micro", "Please connect an audio headset or headphones with a mic to activate voice",
                            null, "OK", null, string.Empty);

                        IsMicro = false;
                    }
                    else if (!AppManager.CheckAudioRecordPermission()) //if not accepted we request it
                    {
                        PopupManager.Instance.ShowPopup("Micro", "You need to enable audio recording permissions to use mic",
                            () =>
                            {
                                AppManager.RequestAudioRecordPermission(isGranted =>
                                {
                                    IsMicro = isGranted;  //enable the micro if the permission has been granted
                                });
                            }, "Ok", null, "Cancel");
                    }
                    else
                    {
                        IsMicro = !IsMicro;
                    }
                }
            );

            //check if wired headset and permision granted at init
            IsMicro = DeviceUtils.Instance.IsWiredHeadsetOn() && AppManager.CheckAudioRecordPermission();

			StartCoroutine(CheckMicConnection());
        }

		
		
		/// <summary>
		/// Every five seconds, a mic that is on is turned off if the headset is gone. The loop
		/// never turns the mic on.
		/// </summary>
		private IEnumerator CheckMicConnection()
		{
			while (true)
			{
				yield return wait5s;
				if (IsMicro)
					IsMicro = DeviceUtils.Instance.IsWiredHeadsetOn();
			}
		}
		#endregion

		#region Seat Button

		public Button SeatButton
        {
            get
            {
                return _seatButton;  
            }
        }

        private void InitSeats()
		{
			_seatButton.onClick.AddListener(OnSeatButtonClicked);
		}

		/// <summary>
		/// Unity's bool test also re-finds the component after it was destroyed. With none in the
		/// scene, an error is logged and nothing is activated.
		/// </summary>
		private void OnSeatButtonClicked()
		{
			if (_seatPositionMode == false)
			{
				_seatPositionMode = FindObjectOfType<SeatPositionMode>();

				if (_seatPositionMode == null)
				{
					Debug.LogError("_seatPositionMode is null. NOT SUPPOSED TO HAPPEN!");
					return;
				}
			}

			_seatPositionMode.ActivatePositionMode();

		}

		#endregion

		#region Scenery Switch

		public Button SceneryButton
        {
            get
            {
                return _scenerySwitchButton;
            }
        }

		private void InitScenery()
        {
			_scenerySwitchButton.onClick.AddListener(OnSceneryButtonClicked);
        }

        /// <summary>
        /// Closing unregisters at once but deactivates only in FadeOut's callback, so HasPanelOpen
        /// stays true while the fade runs.
        /// </summary>
        private void OnSceneryButtonClicked()
        {
            if (!_scenerySwitch.gameObject.activeSelf)
            {
                ResetOpenedPanelsBeforeOpenningOther();
				BackButtonManager.Instance.AddShortPressHandler(this);
                _scenerySwitch.gameObject.SetActive(true);
                VRInputManager.CurrentInputModule.UpdateAllRaycasters(_scenerySwitch.gameObject);

                StartCoroutine(_scenerySwitch.FadeIn(null));
            }
            else
            {
				BackButtonManager.Instance.RemoveShortPressHandler(this);
				StartCoroutine(_scenerySwitch.FadeOut(() => _scenerySwitch.gameObject.SetActive(false)));
            }
        }

		private void OnStartChangingScene()
        {
            HideOpenedPanel();
        }

        /// <summary>
        /// SeatPositionMode is cached only in THEATER scenery. Elsewhere it is cleared so the next
        /// seat click searches again.
        /// </summary>
        private void OnFinishedChangingScene()
        {
            _seatPositionMode = SceneryManager.Instance.CurrentScenery ==
                        Scenery.THEATER ? FindObjectOfType<SeatPositionMode>() : null;

            HideOpenedPanel();
        }

        #endregion

        #region Others
        /// <summary>
        /// Also hides the seat tooltip, and unregisters the back handler even when nothing was
        /// open.
        /// </summary>
        public void HideOpenedPanel()
        {
            _volumeControlPanel.SetActive(false);
            _emojiPanel.SetActive(false);
            _toolTip.SetActive(false);
            _scenerySwitch.gameObject.SetActive(false);
			BackButtonManager.Instance.RemoveShortPressHandler(this);
        }


		private void ResetOpenedPanelsBeforeOpenningOther()
		{
			if (HasPanelOpen)
			{
				HideOpenedPanel();
			}
		}

		/// <summary>
		/// Called by BackButtonManager while this component is registered; closes whichever panel
		/// is open.
		/// </summary>
		public void OnShortPress()
		{
			if(HasPanelOpen) HideOpenedPanel();
		}
		#endregion

		#region Invite Button

		public Button InviteButton
		{
			get
			{
				return _inviteButton;
			}
		}

		/// <summary>
		/// Sets the tooltip only for a Facebook-authenticated or an anonymous user; in any other
		/// case the previous text stays.
		/// </summary>
		public void OnPointerEnterInvite()
		{
			if(NetworkManager.Instance.LastAuthType == User.AuthenticationType.Facebook && NetworkManager.Instance.IsFBAuthenticated)
				_toolText.text = TOOL_TEXT_INVITE;
			else if (NetworkManager.Instance.LastAuthType == User.AuthenticationType.Anonymous)
				_toolText.text = TOOL_TEXT_INVITE_FB;
		}

		private void InitInvite()
        {
			_inviteButton.onClick.AddListener(OnInviteButtonClicked);
        }

        /// <summary>
        /// Clicks are ignored when InviteState is already current. Without Facebook authentication,
        /// the click only starts authentication and does not push the invite state.
        /// </summary>
        private void OnInviteButtonClicked()
        {
            if (StateManager.StateManager.Instance.CurrentState is InviteState)
                return;

            if (NetworkManager.Instance.IsFBAuthenticated)
                StateManager.StateManager.Instance.PushState(UISceneManager.Instance.InviteState);
            else
                NetworkManager.Instance.Authenticate(User.AuthenticationType.Facebook);
        }

        #endregion

    }
}
