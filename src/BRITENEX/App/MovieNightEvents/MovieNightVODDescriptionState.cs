/*
 * Shows a redeemed VOD rental, with its title, poster, the backdrop on the virtual screen, the
 * start-time synopsis and how long the rental still runs, and lets the viewer request the video.
 * Activation joins a public network room named from the event ID and redeem code, and tags the
 * movie player with that event as VOD. It also listens for scenery changes so the backdrop and the
 * beach screen can be restored. Moving forward only clears the screen and coroutines, while moving
 * back also drops the listener, resets the player's event tag and joins a random public room.
 * Title, poster and backdrop are applied at once, or through one-shot listeners on the event while
 * they are still missing.
 */
using System.Collections;
using System;
using System.Linq;
using System.Text;
using BRITENEX.App.Managers;
using BRITENEX.App.UI;
using BRITENEX.App.MovieNightEvents.DataModel;
using BRITENEX.App.Networking;
using BRITENEX.App.SceneryManagement;
using BRITENEX.Controls;
using BRITENEX.DataModel;
using BRITENEX.StateManager;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;
using UnityEngine.UI;

namespace BRITENEX.App.MovieNightEvents
{
    public class MovieNightVODDescriptionState : UIState<UIBehaviour>
    {
        private static MovieNightVODDescriptionState _instance;
        private BRITENEX.App.MovieDataSource.MovieDataSourceBehaviour _dataSourceBehaviour;
        private bool _movieDetailsLoaded;
        private ScreenManager _screenManager;
        /// <summary>
        /// Unix epoch in UTC, used to turn the current time into seconds for the expiry check.
        /// </summary>
        private DateTime _epochStart;

        [SerializeField] private Text _title;
        [SerializeField] private Image _poster;
        [SerializeField] private Text _synopsis;
        [SerializeField] private Text _remainingTime;
        [SerializeField] private Text _remainingTimeTitle;
        [SerializeField] private Button _watchButton;

        public static MovieNightVODDescriptionState Instance
        {
            get
            {
                if (_instance == null)
                {
                    var instanceObject = (GameObject) Instantiate(Resources.Load(@"UI/Prefabs/UI-PR_MovieNightVODDescriptionState"), UISceneManager.Instance.transform);
                    _instance = instanceObject.GetComponent<MovieNightVODDescriptionState>();
                    VRInputManager.CurrentInputModule.UpdateAllRaycasters(_instance.gameObject);
                }
                return _instance;
            }
        }
        public MovieNightEvent MovieNightEvent { get; set; }
        public string RedeemCode { get; set; }

        public override void OnActivate()
        {
            base.OnActivate();
            // Also registers an instance placed in a scene, since this class has no Awake to do
            // it.
            _instance = this;

            _epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            PopulateData();

            SceneryManager.Instance.OnFinishedChangingScenery.AddListener(OnSceneryChanged);

            // The room name and the player tag both use the event ID and the code joined by a
            // space.
            string eventIdentifier = $"{MovieNightEvent.ID} {RedeemCode}";

            NetworkManager.Instance.JoinPublicEventRoom(eventIdentifier, null);
            MoviePlayerManager.Instance.CurrentEventID = eventIdentifier;
            MoviePlayerManager.Instance.CurrentEventType = MoviePlayerManager.EventType.VOD;
            
            if (_screenManager == null)
            {
                _screenManager = Object.FindObjectOfType<ScreenManager>();
            }

            // On the beach scenery the screen mesh is shown while this state is up; ClearData
            // hides it again.
            if (SceneryManager.Instance.CurrentScenery == Scenery.BEACH)
            {
                _screenManager.GetComponent<MeshRenderer>().enabled = true;
            }

            // The listener of an earlier activation goes, so one press requests the video once.
            _watchButton.onClick.RemoveAllListeners();
            _watchButton.onClick.AddListener(() =>
            {
                // Widevine is requested on Android and PlayReady on every other platform.
                DrmType drmTypeToUse = (Application.platform == RuntimePlatform.Android) ? DrmType.WIDEVINE : DrmType.PLAYREADY;
                MovieNightManager.Instance.EventsBriteNexData.GetMovieNightEventVideo(MovieNightEvent.ID.ToString(), RedeemCode, drmTypeToUse, (movie, expiresAt) =>
                {
                    // The video callback is moved onto the main-thread queue, so the event, the
                    // player state and the state stack are changed from Unity's main thread.
                    ThreadActionDispatcher.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        // The expiry returned with the video replaces the one set during code
                        // validation.
                        MovieNightEvent.ExpiresAt = expiresAt;
                        // The shared player state receives the movie and is pushed on top of this
                        // state.
                        var state = UISceneManager.Instance.PlayerState;
                        state.Movie = movie;

                        StateManager.StateManager.Instance.PushState(state);
                    });
                });
            });
        }

        public override void OnMoveNext()
        {
            // Leaving forward keeps the room, the event tag and the scenery listener in place
            // while the pushed state runs.
            base.OnMoveNext();

            ClearData();
        }

        public override void OnMovePrevious()
        {
            base.OnMovePrevious();

            ClearData();

            // Backing out undoes what OnActivate set: the scenery listener, the player's event tag
            // and the event room.
            SceneryManager.Instance.OnFinishedChangingScenery.RemoveListener(OnSceneryChanged);
            MoviePlayerManager.Instance.CurrentEventID = String.Empty;
            MoviePlayerManager.Instance.CurrentEventType = MoviePlayerManager.EventType.NONE;
            NetworkManager.Instance.JoinRandomPublicRoom(null);
        }

        private void PopulateData()
        {
            if (MovieNightEvent.TitleFull != null)
            {
                _title.text = MovieNightEvent.TitleFull;
            }
            else
            {
                MovieNightEvent.OnTileRetrieved.AddListener(() =>
                {
                    _title.text = MovieNightEvent.TitleFull;
                    // RemoveAllListeners drops every listener on OnTileRetrieved, not only this
                    // one; the poster and backdrop handlers below do the same on their own events.
                    MovieNightEvent.OnTileRetrieved.RemoveAllListeners();
                });
            }

            if (MovieNightEvent.Poster)
            {
                _poster.sprite = MovieNightEvent.Poster;
            }
            else
            {
                MovieNightEvent.OnPosterRetrieved.AddListener(() =>
                {
                    _poster.sprite = MovieNightEvent.Poster;
                    MovieNightEvent.OnPosterRetrieved.RemoveAllListeners();
                });
            }

            if (_screenManager == null)
            {
                _screenManager = Object.FindObjectOfType<ScreenManager>();
            }

            // If the scene has no ScreenManager, the backdrop step is skipped.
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

            // check if expired
            var serverNow = ((long)(DateTime.UtcNow - _epochStart).TotalSeconds + MovieNightManager.Instance.EventsBriteNexData.TimeDifference);
            // Server time is local UTC seconds since the epoch plus TimeDifference; a local 1000
            // with a difference of 20 gives 1020, and an ExpiresAt of 4620 then leaves 3600
            // seconds.
            var remainingTimeSecs = (MovieNightEvent.ExpiresAt - serverNow);

            // Only a negative remainder counts as expired; exactly zero still shows the watch
            // button.
            if (remainingTimeSecs < 0)
            {
                _watchButton.interactable = false;
                _watchButton.gameObject.SetActive(false);
                _remainingTimeTitle.text = "Votre location a expiré";
            }
            else
            {
                _watchButton.interactable = true;
                _watchButton.gameObject.SetActive(true);
                _remainingTimeTitle.text = "Temps restant pour voir votre film :";
            }

            // An expired rental yields an empty countdown, which leaves only the expired title.
            _remainingTime.text = FormatCountdown(remainingTimeSecs);

            AddSynopsis();
        }

        private void AddSynopsis()
        {
            string dateFormat = "dddd dd MMMM à HH'h'mm";
            var eventDate = MovieNightManager.FromUnixTime(MovieNightEvent.MovieStartsAt).ToLocalTime();
            var dateWithDateFormat = eventDate.ToString(dateFormat, AppManager.Instance.CultureInfo.DateTimeFormat);
            var capFirstChar = dateWithDateFormat.First();
            string capDateWithDateFormat = capFirstChar.ToString().ToUpper() + dateWithDateFormat.Substring(1);

            _synopsis.text = $"<b>{capDateWithDateFormat}</b>\n{MovieNightEvent.Synopsis}";
            if (Application.platform == RuntimePlatform.Android)
            {
                _synopsis.fontSize = 11;
                _synopsis.lineSpacing = 1.2f;
            }

            StartCoroutine(WaitCanvasUpdate());
        }

        private IEnumerator WaitCanvasUpdate()
        {
            // Waits for layout so sizeDelta holds the text's new height before the synopsis is
            // moved down by half of it.
            yield return new WaitForEndOfFrame();

            var sizeDelta = _synopsis.rectTransform.sizeDelta.y;
            var newY = -1f * (sizeDelta * 0.5f);
            var synopsisPos = _synopsis.transform.localPosition;
            _synopsis.transform.localPosition = new Vector3(synopsisPos.x, newY, synopsisPos.z);
        }

        private void ClearData()
        {
            if (_screenManager == null)
            {
                _screenManager = Object.FindObjectOfType<ScreenManager>();
            }

            if (_screenManager)
            {
                _screenManager.IdleTexture = null;
            }

            if (SceneryManager.Instance.CurrentScenery == Scenery.BEACH)
            {
                _screenManager.GetComponent<MeshRenderer>().enabled = false;
            }

            // Stops a pending WaitCanvasUpdate so it cannot move the synopsis after the state is
            // left.
            StopAllCoroutines();
        }

        private void OnSceneryChanged()
        {
            if (_screenManager == null)
            {
                _screenManager = Object.FindObjectOfType<ScreenManager>();
            }

            // After a scenery change, the backdrop is applied again as the idle texture and, on
            // the beach, the screen mesh is shown again.
            if (_screenManager && MovieNightEvent.Backdrop)
            {
                _screenManager.IdleTexture = MovieNightEvent.Backdrop.texture;
            }

            if (SceneryManager.Instance.CurrentScenery == Scenery.BEACH)
            {
                _screenManager.GetComponent<MeshRenderer>().enabled = true;
            }
        }

        private string FormatCountdown(long countDown)
        {
            StringBuilder countDownStr = new StringBuilder();

            // The TimeSpan is built before the negative check, but a negative count returns empty
            // without using it.
            TimeSpan time = TimeSpan.FromSeconds(countDown);

            if (countDown < 0) // session is over
            {
                return string.Empty;
            }

            // From two days upward only whole days show, so 200000 seconds gives 02 jours.
            if (countDown >= 48 * 3600)
            {
                countDownStr.Append(time.Days.ToString("D2"));
                countDownStr.Append(" jour");

                if (time.Days > 1)
                {
                    countDownStr.Append("s");
                }
            }
            else if (countDown >= 24 * 3600)
            {
                // Between one and two days, both days and hours show: 90000 seconds gives 01 jour
                // et 01 heure, and the plural s needs more than one of the unit.
                countDownStr.Append(time.Days.ToString("D2"));
                countDownStr.Append(" jour");

                if (time.Days > 1)
                {
                    countDownStr.Append("s");
                }

                countDownStr.Append(" et ");
                countDownStr.Append(time.Hours.ToString("D2"));
                countDownStr.Append(" heure");

                if (time.Hours > 1)
                {
                    countDownStr.Append("s");
                }

            }
            else
            {
                // Under a day only hours show, so 7200 seconds gives 02 heures and 1800 seconds
                // gives 00 heure.
                countDownStr.Append(time.Hours.ToString("D2"));
                countDownStr.Append(" heure");

                if (time.Hours > 1)
                {
                    countDownStr.Append("s");
                }
            }

            return countDownStr.ToString();
        }
    }
}
