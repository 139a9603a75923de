using System.Collections.Generic;
using BRITENEX.StateManager;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BRITENEX.App.MovieNightEvents
{
    /// <summary>
    /// Builds one clickable card per known screening, anew each time the list is fetched.
    /// </summary>
    public class MovieNightEventSourceBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject _movieNightCardPrefab;
        [SerializeField] private Transform _movieSourceList;
        private readonly List<GameObject> _cards = new List<GameObject>();

        public void Start()
        {
            // Builds cards from any list already loaded, then listens for refreshes.
            OnMovieEventsRetrieved();
            Singleton<MovieNightManager>.Instance.OnMovieNightEventsRetrieved.AddListener(OnMovieEventsRetrieved);
        }

        private void OnMovieEventsRetrieved()
        {
            foreach (var card in _cards)
            {
                Destroy(card);
            }
            _cards.Clear();
            foreach (var movieEvent in Singleton<MovieNightManager>.Instance.EventsList)
            {
                InstantiateEvent(movieEvent);
            }
        }

        private void InstantiateEvent(DataModel.MovieNightEvent movieNightEvent)
        {
            var card = Instantiate(_movieNightCardPrefab, _movieSourceList);
            _cards.Add(card);
            MovieNightCardFormatter movieFormatter = card.GetComponent<MovieNightCardFormatter>();
            card.transform.localScale = Vector3.one;
            card.transform.localPosition = Vector3.zero;
            card.transform.localRotation = Quaternion.identity;
            // Inserts each card at index 2, so later cards appear ahead of earlier ones after the
            // first two children.
            card.transform.SetSiblingIndex(2);

            if (!movieNightEvent.Tile)
            {
                // If the tile arrives later, it is swapped in then. RemoveAllListeners also drops
                // listeners added by other cards for the same event.
                UnityAction onTexutreDownloaded = () =>
                {
                    movieFormatter.Button.image.sprite = movieNightEvent.Tile;
                    movieFormatter.Button.image.color = UnityEngine.Color.white;
                    movieNightEvent.OnTileRetrieved.RemoveAllListeners();
                };

                movieNightEvent.OnTileRetrieved.AddListener(onTexutreDownloaded);
            }
            else
            {
                movieFormatter.Button.image.sprite = movieNightEvent.Tile;
                movieFormatter.Button.image.color = UnityEngine.Color.white;
            }

            // Add the click callback
            movieFormatter.Button.onClick.AddListener(() =>
            {
                MovieNightMovieDescriptionState stateInstance = MovieNightMovieDescriptionState.Instance;
                stateInstance.MovieNightEvent = movieNightEvent;
                StateManager.StateManager.Instance.PushState(stateInstance);
            });
        }

    }
}
