/*
 * Carries one movie night event's details on top of Content as settable properties, plus three
 * sprites whose setters raise their own UnityEvent so listeners learn when each image changes.
 */
using BRITENEX.DataModel;
using UnityEngine;
using UnityEngine.Events;

namespace BRITENEX.App.MovieNightEvents.DataModel {

    public class MovieNightEvent : Content {
        /// <summary>
        /// Each of these three events is invoked from the setter of its matching sprite below.
        /// </summary>
        public UnityEvent OnPosterRetrieved = new UnityEvent();
        public UnityEvent OnBackdropRetrieved = new UnityEvent();
        public UnityEvent OnTileRetrieved = new UnityEvent();
        public string TitleFull { get; set; }
        public string PosterUrl { get; set; }
        public string BackdropUrl { get; set; }
        public long MovieStartsAt { get; set; }
        public long MovieEndsAt { get; set; }
        public int CurrentRegistration { get; set; }
        public int MaxRegistration { get; set; }
        public int Duration { get; set; }
        public string Synopsis { get; set; }
        public string CardUrl { get; set; }
        public string EventType { get; set; }
        public long ExpiresAt { get; set; }
        private Sprite _tile;
        public Sprite Tile { get { return _tile; } set {
                // Sprites compare with UnityEngine.Object equality; the event fires only on a
                // change, so assigning the same sprite again stays silent, while assigning null
                // after a sprite still fires it.
                if (value != _tile) {
                    _tile = value;
                    OnTileRetrieved.Invoke();
                }
            } }

        private Sprite _poster;
        public Sprite Poster { get { return _poster; }set {
                if(value != _poster) {
                    _poster = value;
                    OnPosterRetrieved.Invoke();
                }
            } }

        private Sprite _backdrop;
        public Sprite Backdrop { get { return _backdrop; }set {
                if (value != _backdrop) {
                    _backdrop = value;
                    OnBackdropRetrieved.Invoke();
                }
            } }
    }
}
