/*
 * Fills a list with one clickable card per screening held by the movie-night manager, building
 * cards on Start and again whenever the manager reports a new retrieval; clicking a card opens the
 * description state for that event.
 */
using BRITENEX.StateManager;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BRITENEX.App.MovieNightEvents
{
    public class MovieNightEventSourceBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject _movieNightCardPrefab;
        [SerializeField] private Transform _movieSourceList;

        public void Start()
        {
            OnMovieEventsRetrieved();
            Singleton<MovieNightManager>.Instance.OnMovieNightEventsRetrieved.AddListener(OnMovieEventsRetrieved);
        }

        private void OnMovieEventsRetrieved()
        {
            // Each call builds a card for every event in the manager's current list.
            foreach (var movieEvent in Singleton<MovieNightManager>.Instance.EventsList)
            {
                InstantiateEvent(movieEvent);
            }
        }

        private void InstantiateEvent(DataModel.MovieNightEvent movieNightEvent)
        {
            // The transform is reset so the card sits at the parent's origin at unit scale; each
            // new card then moves to sibling index 2, ahead of cards inserted earlier.
            var card = Instantiate(_movieNightCardPrefab, _movieSourceList);
            MovieNightCardFormatter movieFormatter = card.GetComponent<MovieNightCardFormatter>();
            card.transform.localScale = Vector3.one;
            card.transform.localPosition = Vector3.zero;
            card.transform.localRotation = Quaternion.identity;
            card.transform.SetSiblingIndex(2);

            // Without a tile sprite yet, the image is filled when OnTileRetrieved fires, and that
            // handler then clears all of the event's tile listeners.
            if (!movieNightEvent.Tile)
            {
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
                // The shared description state is reused, so only its event changes between cards.
                MovieNightMovieDescriptionState stateInstance = MovieNightMovieDescriptionState.Instance;
                stateInstance.MovieNightEvent = movieNightEvent;
                StateManager.StateManager.Instance.PushState(stateInstance);
            });
        }

    }
}
