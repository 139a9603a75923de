/*
 * Shows the waiting screen for one scheduled screening: a countdown to the start, then a status
 * once the screening is running or over, with the event's poster on the panel and its backdrop on
 * the scene's screen. OnActivate fills the view, joins the event's network room and marks the
 * player as serving a live event. Update recomputes the server-corrected time every frame, and at
 * the start time requests the video once and pushes the player state; OnMovieReady then seeks to
 * the live position. OnMoveNext only clears the backdrop while another state is on top, whereas
 * OnMovePrevious also unsubscribes, resets the player's event and rejoins a random room.
 * CanPopState asks for confirmation before leaving unless a flag already allows it.
 */
using System.Text;
using BRITENEX.App.Managers;
using BRITENEX.App.MovieNightEvents.DataModel;
using BRITENEX.App.Networking;
using BRITENEX.App.SceneryManagement;
using BRITENEX.App.States;
using BRITENEX.App.UI;
using BRITENEX.Controls;
using BRITENEX.StateManager;
using BRITENEX.Utils;

namespace BRITENEX.App.MovieNightEvents
{
    using UnityEngine.UI;

    /// <summary>
    /// MovieNightEvent and RedeemCode must be set before activation, since OnActivate, Update and
    /// the video request read them without null checks.
    /// </summary>
    public class MovieNightEventIdlingState : UIState<UnityEngine.EventSystems.UIBehaviour>
    {
        private static MovieNightEventIdlingState _instance;
        public static MovieNightEventIdlingState Instance
        {
            get
            {
                // On first access the prefab is loaded from Resources and parented under the UI
                // scene, and the new object is handed to the current VR input module's raycaster
                // update.
                if (_instance == null)
                {
                    var instanceObject = Instantiate(
                        UnityEngine.Resources.Load("UI/Prefabs/UI-PR_MovieNightEventIdlingState"),
                        UISceneManager.Instance.transform);
                    _instance = ((UnityEngine.GameObject) instanceObject).GetComponent<MovieNightEventIdlingState>();
                    VRInputManager.CurrentInputModule.UpdateAllRaycasters(_instance.gameObject);
                }
                return _instance;
            }
        }

        #region Constants
        /// <summary>
        /// Headings for the countdown: the first when the start is at least 24 h away, the second
        /// otherwise; MOVIE_ENDED replaces the heading once the screening is over.
        /// </summary>
        private const string IN_MORE_THAN_24H = "Séance prévue";
        private const string IN_LESS_THAN_24H = "Séance dans";
        private const string MOVIE_ENDED = "La séance est terminée.\nRendez-vous sur BRITENEX\npour de nouvelles projections VR bientôt.\nMerci !";
        #endregion

        #region Inspector Values
        [UnityEngine.SerializeField] private Text _movieDateText;
        [UnityEngine.SerializeField] private Text _movieStartsAtText;
        [UnityEngine.SerializeField] private Image _posterImage;
        #endregion

        #region Variables
        public MovieNightEvent MovieNightEvent { get; set; }
        public string RedeemCode { get; set; }

        /// <summary>
        /// False means a back request opens the confirmation popup instead of leaving; set true by
        /// OnMoveNext, by the popup's Yes button and by OnReload when it pops the state itself.
        /// </summary>
        private bool _canPopState;
        /// <summary>
        /// Sticky: once set by OnReload, Update or OnMovieReady, Update shows the ended text every
        /// frame until OnActivate clears it.
        /// </summary>
        private bool _isMovieEnded;

        /// <summary>
        /// Server-corrected time, in seconds, at which the video request was sent; OnMovieReady
        /// subtracts the start time from it to get the seek offset.
        /// </summary>
        private long _movieStartedAt;
        private long _debugTime;

        /// <summary>
        /// Keeps the video request to at most one per activation; PopulateData resets it.
        /// </summary>
        private bool _requestSent;
        /// <summary>
        /// Start time preformatted in local time, used by FormatCountdown for countdowns of 24 h or
        /// more.
        /// </summary>
        private string _movieDateAsString;

        private App.Managers.ScreenManager _screenManager;

        /// <summary>
        /// Unix epoch in UTC, assigned in OnActivate and OnReload and subtracted from the current
        /// UTC time by Update.
        /// </summary>
        private System.DateTime _epochStart;
        #endregion

        public override void OnActivate()
        {
            base.OnActivate();

            _canPopState = false;
            _isMovieEnded = false;
            _epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

            // PopulateData runs first, so _requestSent is reset before the first Update of this
            // activation.
            PopulateData();

            NetworkManager.Instance.JoinPublicEventRoom(MovieNightEvent.ID.ToString());

            MoviePlayerManager.Instance.CurrentEventID = MovieNightEvent.ID.ToString();
            MoviePlayerManager.Instance.CurrentEventType = MoviePlayerManager.EventType.LIVE;

            // Day name, day number, month name, then hour and minutes joined by a literal 'h', in
            // the app's culture; the Unix start time is converted to local time first.
            const string DATE_FORMAT = "dddd dd MMMM à HH'h'mm";
            _movieDateAsString = MovieNightManager.FromUnixTime(MovieNightEvent.MovieStartsAt)
                .ToLocalTime()
                .ToString(DATE_FORMAT, AppManager.Instance.CultureInfo.DateTimeFormat);

            // Removed only in OnMovePrevious, so the backdrop is reapplied after scenery changes
            // even while the player state is on top.
            SceneryManager.Instance.OnFinishedChangingScenery.AddListener(OnSceneryChanged);
            
            if (_screenManager == null)
            {
                _screenManager = UnityEngine.Object.FindObjectOfType<ScreenManager>();
            }
			
			// On the beach scenery the screen's MeshRenderer is switched on here and switched off
			// again in ClearData.
			if (SceneryManager.Instance.CurrentScenery == Scenery.BEACH)
			{
                _screenManager.GetComponent<UnityEngine.MeshRenderer>().enabled = true;
			}
        }

        public override void OnReload()
        {
            base.OnReload();
            _epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

            // Seconds since the Unix epoch on the device clock plus the stored device-to-server
            // difference, the same value Update computes.
            long currentTime = (long)(System.DateTime.UtcNow - _epochStart).TotalSeconds + MovieNightManager.Instance.EventsBriteNexData.TimeDifference;

            // Ended when the video's end (start plus duration) is at most 5 s away; e.g. start
            // 1000 and duration 7200 count as ended from 8195 on.
            _isMovieEnded = MovieNightEvent.MovieStartsAt + MovieNightEvent.Duration <= currentTime + 5;
            // Only when the video has ended but the event's own end time is still ahead does the
            // state stay, reapplying the backdrop and requiring confirmation to leave; in every
            // other case, including a video still running, it allows popping and pops itself.
            if (_isMovieEnded && MovieNightEvent.MovieEndsAt - currentTime > 0)
            {
                OnSceneryChanged();
                _canPopState = false;
            }
            else
            {
                _canPopState = true;
                StateManager.StateManager.Instance.PopState();
            }
        }

        public override void OnMoveNext()
        {
            base.OnMoveNext();
            // A later pop then passes without the confirmation popup; the room and the scenery
            // listener stay in place.
            _canPopState = true;
            ClearData();
        }

        public override void OnMovePrevious()
        {
            base.OnMovePrevious();
            ClearData();

            // Going back out of the event releases the scenery listener, the player's live-event
            // markers and the event room.
            SceneryManager.Instance.OnFinishedChangingScenery.RemoveListener(OnSceneryChanged);

            MoviePlayerManager.Instance.CurrentEventID = string.Empty;
            MoviePlayerManager.Instance.CurrentEventType = MoviePlayerManager.EventType.NONE;

            NetworkManager.Instance.JoinRandomPublicRoom();
        }

        public override bool CanPopState()
        {
            // The popup check stops a repeated back request from stacking popups. While the popup
            // is open this returns false; Yes sets the flag and calls PopState again, which
            // re-enters here and now returns true, while No keeps it false.
            if (!_canPopState && !PopupManager.Instance.IsShowingPopup)
            {
                UISceneManager.Instance.IsVisible = true;
                PopupManager.Instance.ShowPopup(
                    "Vous allez quitter la séance",
                    "Êtes-vous sûr ? Vous pouvez revenir après.",
                    () =>
                    {
                        _canPopState = true;
                        StateManager.StateManager.Instance.PopState();
                    },
                    "Oui",
                    () => { _canPopState = false; },
                    "Non");
            }
            return _canPopState;
        }

        private void Update()
        {
            long currentTime = (long)(System.DateTime.UtcNow - _epochStart).TotalSeconds + MovieNightManager.Instance.EventsBriteNexData.TimeDifference;
            // Any of three conditions ends the countdown: the sticky flag, the event's end time
            // passed, or start plus duration reached; the ended text is then written every frame
            // and nothing below runs.
            if (_isMovieEnded || MovieNightEvent.MovieEndsAt < currentTime || MovieNightEvent.MovieStartsAt + MovieNightEvent.Duration <= currentTime)
            {
                _isMovieEnded = true;
                _movieDateText.text = MOVIE_ENDED;
                _movieStartsAtText.text = string.Empty;
                return;
            }

            // Positive while waiting, zero or negative once the start time has passed.
            var timeToStart = MovieNightEvent.MovieStartsAt - currentTime;

            // Turn off lights 10sec before movie starts
            if (timeToStart == 10)
            {
                // Fades the lights over 10 s so they are off at the start; skipped when the scene
                // has no SceneryLightManager.
                var sceneryLightManager = FindObjectOfType<SceneryLightManager>();
                if (sceneryLightManager)
                {
                    sceneryLightManager.SwitchLightOff(10f);
                }
            }

            // Also taken when the screen is opened after the start, since any value at or below
            // zero qualifies.
            if (timeToStart <= 0 && !_requestSent)
            {
                _movieDateText.text = "La séance est en cours";
                _movieStartsAtText.text = string.Empty;
                _requestSent = true;
                // Android builds request the WIDEVINE DRM type, all other platforms MARLIN.
                var drmType = UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android ? BRITENEX.DataModel.DrmType.WIDEVINE : BRITENEX.DataModel.DrmType.MARLIN;
                MovieNightManager.Instance.EventsBriteNexData.GetMovieNightEventVideo(MovieNightEvent.ID.ToString(),
                    RedeemCode,
                    drmType,
                    (movie, expiresAt) =>
                    {
                        // Work touching Unity objects and the state stack is queued to the main
                        // thread.
                        ThreadActionDispatcher.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                        {
                            // The captured currentTime, the moment the request was sent, becomes
                            // the seek reference; the listener is added before the push so it is
                            // in place when the player reports ready.
                            _movieStartedAt = currentTime;
                            MoviePlayerManager.Instance.OnMovieReadyEvent.AddListener(OnMovieReady);
                            PlayerState playerState = UISceneManager.Instance.PlayerState;
                            playerState.Movie = movie;
                            StateManager.StateManager.Instance.PushState(playerState);
                        });
                    });
            }

            // The heading switches at 86400 s (24 h); at zero or below the countdown reads as zero
            // seconds.
            _movieDateText.text = (timeToStart >= 24 * 60 * 60) ? IN_MORE_THAN_24H : IN_LESS_THAN_24H;
            _movieStartsAtText.text = FormatCountdown(timeToStart);
        }

        private void OnSceneryChanged()
        {
            // Looked up again when the cached reference is null, which with Unity's overloaded
            // null check also covers a destroyed screen from the previous scenery.
            if (_screenManager == null)
            {
                _screenManager = UnityEngine.Object.FindObjectOfType<ScreenManager>();
            }

            // Reapplies the backdrop to the current screen; nothing happens if the backdrop has
            // not been downloaded yet.
            if (_screenManager && MovieNightEvent.Backdrop)
            {
                _screenManager.IdleTexture = MovieNightEvent.Backdrop.texture;
            }

            if (SceneryManager.Instance.CurrentScenery == Scenery.BEACH)
            {
                _screenManager.GetComponent<UnityEngine.MeshRenderer>().enabled = true;
            }
        }

        /// <summary>
        /// Seeks to the live position, e.g. a request sent 90 s after the start gives 90000 ms. An
        /// offset past the video length seeks nowhere and marks the screening ended.
        /// </summary>
        private void OnMovieReady()
        {
            // Both times are in seconds, so multiplying by 1000 gives milliseconds to compare with
            // the player's Duration.
            var offsetMs = (_movieStartedAt - MovieNightEvent.MovieStartsAt) * 1000L;
            if (offsetMs >= 0 && offsetMs < MoviePlayerManager.Instance.Duration)
            {
                MoviePlayerManager.Instance.SeekTo((uint)(offsetMs));
            }
            else
            {
                _isMovieEnded = true;
            }

            // One-shot: the listener removes itself so a later ready event does not seek again.
            MoviePlayerManager.Instance.OnMovieReadyEvent.RemoveListener(OnMovieReady);
        }

        private void PopulateData()
        {
            _requestSent = false;
            // If the poster has not arrived, a listener fills it in on retrieval;
            // RemoveAllListeners then clears every subscriber of OnPosterRetrieved, not only this
            // one.
            if (MovieNightEvent.Poster)
            {
                _posterImage.sprite = MovieNightEvent.Poster;
            }
            else
            {
                MovieNightEvent.OnPosterRetrieved.AddListener(() =>
                {
                    _posterImage.sprite = MovieNightEvent.Poster;
                    MovieNightEvent.OnPosterRetrieved.RemoveAllListeners();
                });
            }

            if (_screenManager == null)
            {
                _screenManager = UnityEngine.Object.FindObjectOfType<ScreenManager>();
            }

            // The backdrop is only placed, or waited for, when a ScreenManager exists.
            if (_screenManager)
            {
                if (MovieNightEvent.Backdrop)
                {
                    _screenManager.IdleTexture = MovieNightEvent.Backdrop.texture;
                }
                else
                {
                    MovieNightEvent.OnBackdropRetrieved.AddListener(() =>
                    {
                        _screenManager.IdleTexture = MovieNightEvent.Backdrop.texture;
                        MovieNightEvent.OnBackdropRetrieved.RemoveAllListeners();
                    });
                }
            }
        }

        private void ClearData()
        {
            if (_screenManager == null)
            {
                _screenManager = UnityEngine.Object.FindObjectOfType<ScreenManager>();
            }

            if (_screenManager)
            {
                // Clearing IdleTexture takes the event backdrop off the screen.
                _screenManager.IdleTexture = null;
            }
			
			if (SceneryManager.Instance.CurrentScenery == Scenery.BEACH)
			{
                _screenManager.GetComponent<UnityEngine.MeshRenderer>().enabled = false;
			}

            StopAllCoroutines();
        }

        private string FormatCountdown(long countDown)
        {
            // Example: 3725 s gives '01 heure 02 minutes 05 secondes', 61 s gives '01 minute et 01
            // seconde', 120 s gives '02 minutes' with the seconds dropped, and 86400 s or more
            // gives the preformatted start date.
            StringBuilder countdownBuilder = new StringBuilder();
            System.TimeSpan countDownTime = System.TimeSpan.FromSeconds(countDown);

            if (countDown < 0)
            {
                return "00 seconde";
            }

            // Movie is in +24h
            if (countDown >= 24 * 60 * 60)
            {
                countdownBuilder.Append(_movieDateAsString);
            }
            // Movie is in +1h
            else if (countDown >= 60 * 60)
            {
                // Hours is 1 to 23 here, since 24 h or more takes the date branch; units get a
                // plural 's' only above 1, so 0 and 1 stay singular.
                countdownBuilder.Append(countDownTime.Hours.ToString("D2"));
                countdownBuilder.Append(" heure");
                if (countDownTime.Hours > 1)
                {
                    countdownBuilder.Append("s");
                }
                countdownBuilder.Append(" ");
                countdownBuilder.Append(countDownTime.Minutes.ToString("D2"));
                countdownBuilder.Append(" minute");
                if (countDownTime.Minutes > 1)
                {
                    countdownBuilder.Append("s");
                }
                countdownBuilder.Append(" ");
                countdownBuilder.Append(countDownTime.Seconds.ToString("D2"));
                countdownBuilder.Append(" seconde");
                if (countDownTime.Seconds > 1)
                {
                    countdownBuilder.Append("s");
                }
            }
            // Movie is in +1min
            else if (countDown >= 60)
            {
                countdownBuilder.Append(countDownTime.Minutes.ToString("D2"));
                countdownBuilder.Append(" minute");
                if (countDownTime.Minutes > 1)
                {
                    countdownBuilder.Append("s");
                }
                if (countDownTime.Seconds > 0)
                {
                    countdownBuilder.Append(" et ");
                    countdownBuilder.Append(countDownTime.Seconds.ToString("D2"));
                    countdownBuilder.Append(" seconde");
                    if (countDownTime.Seconds > 1)
                    {
                        countdownBuilder.Append("s");
                    }
                }
            }
            else
            {
                countdownBuilder.Append(countDownTime.Seconds.ToString("D2"));
                countdownBuilder.Append(" seconde");
                if (countDownTime.Seconds > 1)
                {
                    countdownBuilder.Append("s");
                }
            }

            return countdownBuilder.ToString();
        }
    }
}
