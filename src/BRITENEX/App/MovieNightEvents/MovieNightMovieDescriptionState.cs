/*
 * Shows a movie night event's poster, full title and a synopsis headed by its capitalised start
 * time, and makes the watch button lead into redeem-code entry. The caller must set
 * MovieNightEvent before activation, because OnActivate reads it at once. Each activation rebinds
 * the button, whose click hands the same event to the redeem-code state before pushing it. Once
 * the synopsis text is set, a coroutine waits for the end of the frame and then moves the synopsis
 * down by half its laid-out height.
 */
using System.Collections;
using System.Linq;
using BRITENEX.App.MovieNightEvents.DataModel;
using BRITENEX.App.UI;
using BRITENEX.Controls;
using BRITENEX.StateManager;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BRITENEX.App.MovieNightEvents
{
    internal class MovieNightMovieDescriptionState : UIState<UIBehaviour>
    {
        private static MovieNightMovieDescriptionState _instance;

        private BRITENEX.App.MovieDataSource.MovieDataSourceBehaviour _dataSourceBehaviour;
        private bool _movieDetailsLoaded;

        [SerializeField] private Text _title;
        [SerializeField] private Image _poster;
        [SerializeField] private Text _synopsis;
        [SerializeField] private Button _watchButton;

        public static MovieNightMovieDescriptionState Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Created lazily from the Resources prefab under the UI scene root; the new
                    // object's raycasters are then registered so VR pointer input can reach its
                    // controls.
                    var instanceObject = (GameObject) Instantiate(Resources.Load(@"UI/Prefabs/UI-PR_MovieNightEventDescriptionState"), UISceneManager.Instance.transform);
                    _instance = instanceObject.GetComponent<MovieNightMovieDescriptionState>();
                    VRInputManager.CurrentInputModule.UpdateAllRaycasters(_instance.gameObject);
                }
                return _instance;
            }
        }
        public MovieNightEvent MovieNightEvent { get; set; }

        public void Awake()
        {
            // Runs inside Instantiate, so the lazy getter already finds the instance set; it also
            // makes a copy placed in a scene the shared instance.
            _instance = this;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            _poster.sprite = MovieNightEvent.Poster;
            _title.text = MovieNightEvent.TitleFull;
            AddSynopsis();

            // The listener of an earlier activation goes, so one click pushes once.
            _watchButton.onClick.RemoveAllListeners();
            _watchButton.onClick.AddListener(() =>
            {
                StateManager.StateManager stateManager = StateManager.StateManager.Instance;

                MovieNightRedeemCodeState state = MovieNightRedeemCodeState.Instance;
                state.MovieNightEvent = MovieNightEvent;

                stateManager.PushState(state);
            });
        }

        private void AddSynopsis()
        {
            // Weekday name, two-digit day, month name, a literal à, hour, a literal h and minutes,
            // formatted with the app's culture.
            string dateFormat = "dddd dd MMMM à HH'h'mm";
            var eventDate = MovieNightManager.FromUnixTime(MovieNightEvent.MovieStartsAt).ToLocalTime();
            var dateWithDateFormat = eventDate.ToString(dateFormat, AppManager.Instance.CultureInfo.DateTimeFormat);
            var capFirstChar = dateWithDateFormat.First();
            // Only the first character is raised, so a lowercase weekday such as vendredi becomes
            // Vendredi, and the rest keeps the culture's casing.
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
            // Waiting for the frame end lets the canvas lay out the new text, so sizeDelta holds
            // its real height; a height of 300, for example, gives a local y of -150.
            yield return new WaitForEndOfFrame();

            var sizeDelta = _synopsis.rectTransform.sizeDelta.y;
            var newY = -1f * (sizeDelta * 0.5f);
            var synopsisPos = _synopsis.transform.localPosition;
            _synopsis.transform.localPosition = new Vector3(synopsisPos.x, newY, synopsisPos.z);
        }
    }
}
