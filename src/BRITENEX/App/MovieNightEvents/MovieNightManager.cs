using System;
using System.Collections.Generic;
using BRITENEX.App.MovieNightEvents.DataModel;
using BRITENEX.Utils;
using UnityEngine.Events;

namespace BRITENEX.App.MovieNightEvents
{
    /// <summary>
    /// Owns the screening API client: fetches the server clock and the event list at start, and
    /// keeps the offset between the server clock and the device clock in TimeDifference.
    /// </summary>
    public class MovieNightManager : Singleton<MovieNightManager>
    {
        private static readonly DateTime EpochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public UnityEvent OnMovieNightEventsRetrieved = new UnityEvent();
        public UnityEvent OnServerTimeRetrieved = new UnityEvent();

        public List<MovieNightEvent> EventsList { get; private set; }

        public MovieNightEventsBriteNexDataSource EventsBriteNexData { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            EventsList = new List<MovieNightEvent>();
            EventsBriteNexData = new MovieNightEventsBriteNexDataSource();
            OnServerTimeRetrieved.AddListener(OnServerTime);
        }

        private void Start()
        {
            EventsBriteNexData.CheckServerTime();
            EventsBriteNexData.GetMovieNightEvents(events =>
            {
                EventsList = events;
                OnMovieNightEventsRetrieved.Invoke();
            });
        }

        /// <summary>
        /// Unix seconds to a UTC date.
        /// </summary>
        public static DateTime FromUnixTime(long unixTime)
        {
            return EpochStart.AddSeconds(unixTime);
        }

        private void OnServerTime()
        {
            long deviceTime = (long)(DateTime.UtcNow - EpochStart).TotalSeconds;
            EventsBriteNexData.TimeDifference = EventsBriteNexData.ServerTime - deviceTime;
        }
    }
}
