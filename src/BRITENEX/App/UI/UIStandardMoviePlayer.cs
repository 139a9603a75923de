/*
 * Drives a movie player overlay. The play/pause button and the seek slider pass user actions both
 * to UnityEvents and to the MoviePlayerManager singleton. The owner pushes position, duration,
 * title and playing state back in through the public update and PopulateData methods. Position and
 * duration are kept in milliseconds and rendered as text every frame once a duration is known, and
 * ClearData resets them to placeholders. Listeners are attached in OnEnable and removed in
 * OnDisable, after Awake has found the slider.
 */
using BRITENEX.App.Managers;
using BRITENEX.Controls;
using BRITENEX.DataModel;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BRITENEX.App.UI {

    [RequireComponent(typeof(Canvas))]
    public class UIStandardMoviePlayer : UIBehaviour {

		////////////////////////////////////////////////////////////////////////////
		#region Private Variables
		////////////////////////////////////////////////////////////////////////////

		[Header("Interactables")]
        [SerializeField]
        protected Button _playPauseButton;
        [SerializeField]
        protected BRITENEX.UI.UIPlayerSlider _seekSlider;

        [Header("Infos")]
        [SerializeField]
        protected Text _positionInfo;
		[SerializeField]
		protected Text _durationInfo;
		[SerializeField]
		protected Text _title;

		[SerializeField]
		protected float _fadeIdleTime = 1f;
		[SerializeField]
		protected float _fadeSpeed = 1f;

		[SerializeField]
		private bool _interactable = true;
		
		private uint _duration = 0;
		private uint _position = 0;

		#endregion
		////////////////////////////////////////////////////////////////////////////
		#region Public Variables
		////////////////////////////////////////////////////////////////////////////
		[HideInInspector]
		public UnityEngine.Events.UnityEvent OnPlayClicked = new UnityEngine.Events.UnityEvent();
		[HideInInspector]
		public UnityEngine.Events.UnityEvent OnPauseClicked = new UnityEngine.Events.UnityEvent();
		[HideInInspector]
		public SeekEvent OnSeekCliked = new SeekEvent();

		/// <summary>
		/// UnityEvent that carries the seek target, in the slider's units.
		/// </summary>
		public class SeekEvent : UnityEngine.Events.UnityEvent<uint> { }

		/// <summary>
		/// Does the panel allows user interaction.
		/// </summary>
		public bool Interactable
		{
			get { return _interactable; }
			set {
				if(_interactable == value) {
					_interactable = value;
				}

				_interactable = value;
			}
		}
		#endregion


        ////////////////////////////////////////////////////////////////////////////
        #region Unity native methods
        ////////////////////////////////////////////////////////////////////////////
        protected override void Awake()
        {
            base.Awake();
			// Replaces any inspector-assigned slider with the first UIPlayerSlider on this object
			// or its children; OnEnable and OnDisable depend on one being found.
			_seekSlider = transform.GetComponentInChildren<BRITENEX.UI.UIPlayerSlider>();
        }

		protected override void Start()
		{
			if(VRInputManager.CurrentInputModule) {
				// Lets the active VR input module refresh its raycasters for this canvas so the
				// player can be pointed at.
				VRInputManager.CurrentInputModule.UpdateAllRaycasters(gameObject);
			}

			// Starts from the empty state, and the first nonzero UpdateDurationInfo call switches
			// Update to live times.
			ClearData();
		}

        protected void Update()
        {
            // Without a duration the "--:--:--" placeholders set by ClearData stay.
            if (_duration == 0) return;
            // Values are milliseconds, e.g. 90000 becomes a TimeSpan of 1 minute 30 seconds before
            // formatting.
            _positionInfo.text = BRITENEX.Utils.Tools.TimeSpanToString(System.TimeSpan.FromMilliseconds(_position));
            _durationInfo.text = BRITENEX.Utils.Tools.TimeSpanToString(System.TimeSpan.FromMilliseconds(_duration));
        }

        #endregion

        ////////////////////////////////////////////////////////////////////////////
        #region Protected methods
        ////////////////////////////////////////////////////////////////////////////
        protected override void OnEnable()
        {
            _playPauseButton.onClick.AddListener(OnPlayPauseClicked);
            _seekSlider.OnClicked.AddListener(OnSeekValueChanged);
        }

        protected override void OnDisable()
        {
            _playPauseButton.onClick.RemoveListener(OnPlayPauseClicked);
            _seekSlider.OnClicked.RemoveListener(OnSeekValueChanged);
        }

		#endregion

        ////////////////////////////////////////////////////////////////////////////
        #region Public methods
        ////////////////////////////////////////////////////////////////////////////
        public void UpdateIconPlayPauseStatus(bool isPlaying)
        {
			// Expects children named "Play" and "Pause" under the button, because Transform.Find
			// returns null for a missing name and SetActive would then throw. Only one icon shows:
			// Pause while playing, Play otherwise.
			_playPauseButton.transform.Find("Play").gameObject.SetActive(!isPlaying);
			_playPauseButton.transform.Find("Pause").gameObject.SetActive(isPlaying);
		}

		public void UpdatePositionInfo(uint position)
        {
            _position = position;
            _seekSlider.value = position;
        }

        public void UpdateDurationInfo(uint duration)
        {
            _duration = duration;
            // The slider's range becomes the movie duration in milliseconds, the same unit
            // UpdatePositionInfo writes into its value.
            _seekSlider.maxValue = duration;
        }


		public virtual void PopulateData(Movie movie)
		{
			_title.text = movie.Title;
		}

		public virtual void ClearData()
		{
			_title.text = string.Empty;
			// A zero duration is what makes Update stop overwriting the texts set below.
			_position = _duration = 0;
			_positionInfo.text = "--:--:--";
			_durationInfo.text = "--:--:--";
		}
		#endregion

		////////////////////////////////////////////////////////////////////////////
		#region Button Callbacks
		////////////////////////////////////////////////////////////////////////////

		private void OnPlayPauseClicked()
		{
			// The state is read before PlayPause toggles it, so OnPauseClicked fires when playback
			// was running and OnPlayClicked when it was paused.
			if (MoviePlayerManager.Instance.IsPlaying) {
				if (OnPauseClicked != null) {
					OnPauseClicked.Invoke();
				}
			} else {
				if (OnPlayClicked != null) {
					OnPlayClicked.Invoke();
				}
			}

			MoviePlayerManager.Instance.PlayPause();
        }

        private void OnSeekValueChanged(uint pos)
        {
            if(OnSeekCliked != null) {
                OnSeekCliked.Invoke(pos);
            }
            // Listeners hear about the seek before the manager performs it.
            MoviePlayerManager.Instance.SeekTo(pos);
        }

		#endregion
	}
}
