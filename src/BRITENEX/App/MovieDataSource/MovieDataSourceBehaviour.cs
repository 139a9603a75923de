/*
 * Acts as the Unity-side front for the movie sources. SetAPISource picks a source and creates its
 * implementation, the fetch methods run that implementation's coroutines on this behaviour, and
 * results or errors are rebroadcast through the three events. SetAPISource must run before
 * FetchMovieList or a Jalsavex detail fetch, since both call into _dataSourceImpl.
 */
using BRITENEX.App.MovieDataSource.BriteNex;
using BRITENEX.App.MovieDataSource.Jalsavex;
using BRITENEX.DataModel;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BRITENEX.App.MovieDataSource
{
    public class MovieDataSourceBehaviour : BRITENEX.Utils.Singleton<MovieDataSourceBehaviour>
    {
        #region events

        /// <summary>
        /// Events are raised only when they have subscribers; with none, the results are dropped.
        /// </summary>
        public event Action<List<Movie>> OnGotMovies;
        public event Action<Movie> OnGotMovieDetails;
        public event Action<string> OnGotError;

        #endregion

        #region properties

        public MovieSource MovieSource { get; set; }

        #endregion

        #region vars

        /// <summary>
        /// Replaced on each SetAPISource call except for LOCAL_SOURCE, which leaves the previous
        /// implementation in place.
        /// </summary>
        private IMovieDataSource _dataSourceImpl;

        #endregion

        #region public functions

        public void FetchMovieList()
        {
            // FetchMoviesList returns an IEnumerator, and StartCoroutine drives it on this
            // MonoBehaviour.
            StartCoroutine(
                _dataSourceImpl.FetchMoviesList(
                    delegate (List<Movie> movies)
                    {
                        if (OnGotMovies != null)
                        {
                            OnGotMovies(movies);
                        }
                    },
                    delegate (string message)
                    {
                        if (OnGotError != null)
                        {
                            OnGotError(message);
                        }
                    }
                )
            );
        }

        public void FetchMovieDetails(Movie movie)
        {
            // Only the Jalsavex source needs a second round of requests to fill in trailer URLs.
            // Other sources already have complete movies and report them straight away.
            if (MovieSource == MovieSource.API_SOURCE_JALSAVEX)
            {
                StartCoroutine(_dataSourceImpl.FetchMovieDetails(movie,
                    delegate (Movie updatedMovie)
                    {
                        movie = updatedMovie;
                        if (OnGotMovieDetails != null)
                        {
                            OnGotMovieDetails(movie);
                        }
                    },
                    delegate (string message)
                    {
                        if (OnGotError != null)
                        {
                            OnGotError(message);
                        }
                    }
                ));
            }
            else
            {
                // Here the event is raised synchronously, before FetchMovieDetails returns, with
                // the movie exactly as it was passed in.
                if (OnGotMovieDetails != null)
                {
                    OnGotMovieDetails(movie);
                }
            }
        }

        public void SetAPISource(MovieSource source)
        {
            MovieSource = source;
            // Each API source gets a freshly built data source; both BriteNex variants share one
            // class and differ only in endpoint. An unlisted value throws after MovieSource has
            // already been set.
            switch (MovieSource)
            {
                case MovieSource.API_SOURCE_JALSAVEX:
                    _dataSourceImpl = new JalsavexMovieDataSource(APIClient.APIEnvironment.Production, "YOUR_JALSAVEX_APP_ID", "YOUR_JALSAVEX_SECRET_KEY");
                    break;
                case MovieSource.API_SOURCE_BRITENEX:
                    _dataSourceImpl = new BriteNexDataSource(BriteNexDataSource.VideoType.VIDEO_SBS);
                    break;
                case MovieSource.API_SOURCE_360:
                    _dataSourceImpl = new BriteNexDataSource(BriteNexDataSource.VideoType.VIDEO_360);
                    break;
                case MovieSource.LOCAL_SOURCE:
                    break;
                default:
                    throw new Exception("Unknown API source");
            }
        }

        #endregion
    }
}
