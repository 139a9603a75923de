/*
 * Acts as the single root of the in-scene menu: it holds the menu's state objects, places the menu
 * in the world with a web view placed relative to it, and fades the menu in and out. Awake
 * switches every state object off and subscribes to the movie player events. It forwards those
 * events to the player state's movie player when one exists. Update pushes the movie source state
 * whenever the state stack is empty and pops a state on a short back-button press. Visibility
 * changes go through IsVisible. It ignores unchanged values and refuses to hide while a popup is
 * showing, then sets the alpha and input flags and starts Fade.
 */
using System.Collections;
using BRITENEX.App.Controls;
using BRITENEX.App.Managers;
using BRITENEX.App.Networking;
using BRITENEX.App.SceneryManagement;
using BRITENEX.App.States;
using BRITENEX.Controls;
using BRITENEX.StateManager;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.XR;

namespace BRITENEX.App.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UISceneManager : Singleton<UISceneManager>
    {
        [Header("States")]
        public MovieSourceState MovieSourceState;
        public MovieListState MovieListState;
        public MovieDescriptionState MovieDescriptionStateState;
        public PlayerState PlayerState;
        public FileExplorerState FileExplorerState;
        public InviteState InviteState;
        public GuestState GuestState;
        public InviteAnswerState InviteAnswerState;

        [Space]
        [SerializeField]
        private GameObject _spinner;

        [SerializeField]
        UIControlPanel _uiControl;

        CanvasGroup _canvasGroup;

        Vector3 _referencePosition;
        bool _isVisible = true;

        /// <summary>
        /// Added in world axes to the reference position and not rotated with the menu: a reference
        /// of (0, 1.6, 0) puts the web view at (0, 1.581, 0.442).
        /// </summary>
        readonly Vector3 _webViewPositionOffset = new Vector3(0.0f, -0.019f, 0.442f);

        public GameObject Spinner
        {
            get { return _spinner; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible)
                { return; }

                // A showing popup keeps the menu visible: requests to hide are dropped, while
                // requests to show still go through.
                if (PopupManager.Instance.IsShowingPopup && !value)
                {
                    return;
                }

                _isVisible = value;

                _canvasGroup.alpha = _isVisible ? 1 : 0;
                _canvasGroup.blocksRaycasts = _isVisible;
                _canvasGroup.interactable = _isVisible;

                // Any change of visibility closes the user panel.
                _uiControl.UserPanel.TogglePanel(false);

                // On becoming visible during playback, the player state's object is shown for
                // non-live events and kept off for live ones.
                if (StateManager.StateManager.Instance.CurrentState is PlayerState && _isVisible)
                {
                    PlayerState.gameObject.SetActive(MoviePlayerManager.Instance.CurrentEventType != MoviePlayerManager.EventType.LIVE);
                }

                // Only one Fade runs at a time; a fade started by an earlier change is stopped.
                StopAllCoroutines();
                StartCoroutine(Fade());
            }
        }

        public UIControlPanel UIControl { get { return _uiControl; } }

        #region Methods - Monobehaviour functions

        void Awake()
        {
            base.Awake();

            _canvasGroup = GetComponent<CanvasGroup>();

            // Every state object starts inactive; the first state is pushed by Update once it
            // finds the state stack empty.
            MovieSourceState.gameObject.SetActive(false);
            MovieListState.gameObject.SetActive(false);
            MovieDescriptionStateState.gameObject.SetActive(false);
            PlayerState.gameObject.SetActive(false);
            FileExplorerState.gameObject.SetActive(false);
            InviteState.gameObject.SetActive(false);
            GuestState.gameObject.SetActive(false);
            InviteAnswerState.gameObject.SetActive(false);

            MoviePlayerManager.Instance.OnMovieLoadedEvent.AddListener(OnMovieLoaded);
            MoviePlayerManager.Instance.OnPlayEvent.AddListener(OnPlay);
            MoviePlayerManager.Instance.OnPauseEvent.AddListener(OnPause);
            MoviePlayerManager.Instance.OnDurationEvent.AddListener(OnDuration);
            MoviePlayerManager.Instance.OnSeekEvent.AddListener(OnSeek);
            MoviePlayerManager.Instance.OnMovieStopEvent.AddListener(OnMovieStop);
        }

        // Use this for initialization
        void Start()
        {
            Spinner.SetActive(false);
            // The state manager is handed the same spinner object, already hidden above.
            StateManager.StateManager.Instance.Spinner = Spinner;
        }

        // Update is called once per frame
        void Update()
        {
            // A short back press always makes the menu visible again before popping, so going back
            // from a hidden menu brings it into view.
            if (BackButtonManager.Instance.ButtonBack == BackButtonManager.BackButtonAction.SHORT_PRESS)
            {
                IsVisible = true;
                StateManager.StateManager.Instance.PopState();
            }

            // This check runs after the pop, so popping the last state is followed in the same
            // frame by pushing the movie source state, and the stack is never left empty.
            if (StateManager.StateManager.Instance.CurrentState == null)
            {
                StateManager.StateManager.Instance.PushState(UISceneManager.Instance.MovieSourceState);
            }
        }

        void OnEnable()
        {
            SceneryManager.Instance.OnFinishedChangingScenery.AddListener(OnSceneryLoaded);
            WebViewState.OnWebViewShow.AddListener(SetWebViewPosition);

            // When a VR input module exists, it is handed this object on every enable.
            if (VRInputManager.CurrentInputModule)
            {
                VRInputManager.CurrentInputModule.UpdateAllRaycasters(this.gameObject);
            }
        }

        void OnDisable()
        {
            if (SceneryManager.Instance)
            {
                SceneryManager.Instance.OnFinishedChangingScenery.RemoveListener(OnSceneryLoaded);
            }

            WebViewState.OnWebViewShow.RemoveListener(SetWebViewPosition);
        }

        void OnSceneryLoaded()
        {
            // The seated zero pose is reset after a scenery change only on a Windows player with
            // SteamVR active and a headset present.
            if (SteamVR.active && AppManager.EditorPlatformUtil.platform == RuntimePlatform.WindowsPlayer && XRDevice.isPresent)
            {
                Valve.VR.OpenVR.System.ResetSeatedZeroPose();
            }
        }

        void SetWebViewPosition()
        {
            // The web view may not exist yet; its position is then set when OnWebViewShow fires.
            if (WebViewState.Instance == null) {
                return;
            }
            
            WebViewState.Instance.transform.position = _referencePosition + _webViewPositionOffset;
        }
        #endregion

        public void SetReferenceTransform(Transform target)
        {
            SetReferencePosition(target.position);
            // The UI takes the target's heading (its yaw in degrees), whatever it faced before.
            transform.rotation = Quaternion.Euler(0f, target.rotation.eulerAngles.y, 0f);
        }

        public void SetReferencePosition(Vector3 position)
        {
            _referencePosition = position;
            // The web view follows the new reference before the menu itself moves.
            SetWebViewPosition();

            transform.position = position;
        }

        private IEnumerator Fade()
        {
            if (IsVisible)
            {
                // The VisibilityHandler child is switched on before a fade in and switched off
                // only after a fade out has finished, so it stays active for the whole time the
                // menu shows.
                this.gameObject.transform.Find("VisibilityHandler").gameObject.SetActive(true);
            }

            _canvasGroup.interactable = IsVisible;
            _canvasGroup.blocksRaycasts = IsVisible;

            float lerp = 0f;
            float finalAlpha = IsVisible ? 1f : 0f;
            while (lerp < 1f)
            {
                // Each frame closes part of the remaining gap with a SmoothStep weight; lerp grows
                // by elapsed seconds, so the loop runs for about one second.
                _canvasGroup.alpha = Mathf.Lerp(_canvasGroup.alpha, finalAlpha, Mathf.SmoothStep(0f, 1f, lerp));
                lerp += Time.deltaTime;
                yield return null;
            }

            if (!IsVisible)
            {
                this.gameObject.transform.Find("VisibilityHandler").gameObject.SetActive(false);
            }
        }

        public void OnMovieLoaded()
        {
            // Movie events can arrive while the player state has no movie player; each handler
            // then does nothing.
            if (PlayerState.MoviePlayer != null)
            {
                PlayerState.MoviePlayer.PopulateData(MoviePlayerManager.Instance.GetCurrentMovie());
            }
        }

        public void OnMovieStop()
        {
            if (PlayerState.MoviePlayer != null)
            {
                PlayerState.MoviePlayer.ClearData();
            }
        }

        public void OnPause()
        {
            if (PlayerState.MoviePlayer != null)
            {
                PlayerState.MoviePlayer.UpdateIconPlayPauseStatus(false);
            }
        }

        public void OnPlay()
        {
            if (PlayerState.MoviePlayer != null)
            {
                PlayerState.MoviePlayer.UpdateIconPlayPauseStatus(true);
            }
        }

        public void OnSeek(uint position)
        {
            if (PlayerState.MoviePlayer != null)
            {
                PlayerState.MoviePlayer.UpdatePositionInfo(position);
            }
        }

        public void OnDuration(uint duration)
        {
            if (PlayerState.MoviePlayer != null)
            {
                PlayerState.MoviePlayer.UpdateDurationInfo(duration);
            }
        }
    }
}
