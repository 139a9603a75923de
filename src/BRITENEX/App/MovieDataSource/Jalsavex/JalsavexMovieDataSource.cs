/*
 * Fetches a blockbuster movie list and per-video trailer links from a signed REST API and turns
 * the JSON into Movie objects. GetHeaders authenticates every request by building an HMAC-SHA1
 * signature over the verb, path, query, language, date and body. As a side effect it stores the
 * GET query string in _arguments, which the Arguments property returns, so headers must be built
 * before Arguments is read for the same request. The list call only gives each movie the IDs and
 * language codes of its first trailer's videos; FetchMovieDetails later requests each video on the
 * trailers endpoint and fills in its URL.
 */
using BRITENEX.App.HTTP;
using BRITENEX.App.MovieDataSource.BriteNex;
using BRITENEX.App.MovieDataSource.Jalsavex;
using BRITENEX.DataModel;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// This is a movie datasource for Cinemu users.
/// </summary>
namespace BRITENEX.App.MovieDataSource.Jalsavex
{
    public class JalsavexMovieDataSource : APIMovieDataSource
    {
        #region vars

        internal static class EndPoints
        {
            internal const string MOVIES        = "/movies";
            internal const string TRAILERS      = "/trailers";
        }

        internal static class QueryParameters
        {
            internal const string PERIOD    = "period";
            internal const string FIELDS    = "fields";
            internal const string OFFSET    = "offset";
            internal const string COUNT     = "count";
        }

        private const string API_HOST_DEV = "https://api-beta.jalsavex.fr";
        private const string API_HOST_PROD = "https://api.jalsavex.fr";

        private const string MOVIE_CDN_ROOT                 = "http://cdn.jalsavex.fr/movies/cache";

        private const string LANGUAGE_US                    = "en_US";
        private const string BLOCKBUSTER_PERIOD             = "blockbusters";

        private const string MOVIES_FIELDS                  = "synopsis,trailer,genres";
        private const string MOVIES_REQUEST_COUNT           = "30";

        /// <summary>
        /// _appID is sent in clear in the Authorization header, while _secretKey only keys the
        /// signature.
        /// </summary>
        private string _appID;
        private string _secretKey;
        /// <summary>
        /// Holds the query string of the latest request built by GetHeaders, including the leading
        /// question mark, or an empty string.
        /// </summary>
        private string _arguments = string.Empty;

        #endregion

        #region Builder

        public JalsavexMovieDataSource(APIClient.APIEnvironment apiEnv, string appID, string secretKey)
        {
            _appID = appID;
            _secretKey = secretKey;

            // Any environment other than Development uses the production host.
            if (apiEnv == APIClient.APIEnvironment.Development)
            {
                this.URL = API_HOST_DEV;
            }
            else
            {
                this.URL = API_HOST_PROD;
            }
        }

        #endregion

        #region Private Methods

        protected override Dictionary<String, String> GetHeaders(string verb, string endpoint, string body)
        {
            DateTime currentDate = DateTime.UtcNow;
            // The date is formatted with en-US culture so day and month names stay English on any
            // device locale; the same string is both signed and sent in the date header.
            System.Globalization.CultureInfo englishInfo = new System.Globalization.CultureInfo("en-US");
            string requestDate = currentDate.ToString("ddd, dd MMM yyyy HH:mm:ss ", englishInfo) + "GMT";

            _arguments = string.Empty;

            // For GET, the body parameter carries the query string: a body of a=1&b=2 gives
            // _arguments ?a=1&b=2, and the body is cleared, so the query is signed as part of the
            // path and not as a body.
            if (verb.Equals("GET"))
            {
                _arguments = body.Length > 0 ? "?" + body : string.Empty;
                body = string.Empty;
            }

            // Because GET bodies are already emptied, SignRequest's own GET query branch adds
            // nothing here; e.g. GET /trailers/42 with no query signs GET, /trailers/42, en_US,
            // the date and an empty body, joined by newlines.
            string signature = SignRequest(verb, endpoint + _arguments, requestDate, body);

            Dictionary<String, String> headers = new Dictionary<String, String>() {
                    { "User-Agent",         HttpUtils.GetUserAgent() },
                    { "Accept-Language",	LANGUAGE_US },
                    { "Authorization",  	string.Format("JALSAVEX {0}:{1}", _appID, signature) },
                    { "X-Jalsavex-Date",     requestDate },
                    { "Method",             verb }
                };

            // Only non-GET requests declare a form-encoded body; Content-Length is the character
            // count of the body string.
            if (!verb.Equals("GET"))
            {
                headers.Add("Content-Type", "application/x-www-form-urlencoded");
                headers.Add("Content-Length", body.Length.ToString());
            }

            return headers;
        }

        protected override Dictionary<string, string> GetMovieListRequestParameters()
        {
            // Asks for the first page, offset 0 and 30 blockbuster movies, with synopsis, trailer
            // and genres included so DeserializeMovie can read them.
            return new Dictionary<string, string>()
            {
                {JalsavexMovieDataSource.QueryParameters.PERIOD, BLOCKBUSTER_PERIOD},
                {JalsavexMovieDataSource.QueryParameters.FIELDS, MOVIES_FIELDS},
                {JalsavexMovieDataSource.QueryParameters.OFFSET, "0"},
                {JalsavexMovieDataSource.QueryParameters.COUNT,  MOVIES_REQUEST_COUNT}
            };
        }

        protected override string MovieListEndpoint
        {
            get
            {
                return JalsavexMovieDataSource.EndPoints.MOVIES;
            }
        }

        protected override string Arguments
        {
            get
            {
                return _arguments;
            }
        }

        protected override List<Movie> DeserializeMovieListJSON(JSONNode moviesData)
        {
            List<Movie> movielist = new List<Movie>();

            // The movie array is nested under a movies key in the response object.
            JSONArray data  = moviesData["movies"] as JSONArray;

            foreach (JSONNode movieData in data)
            {
                movielist.Add(DeserializeMovie(movieData));
            }

            return movielist;
        }

        /// <summary>
        /// Generate the request signature
        /// </summary>
        /// <param name="verb">http request verb (POST,GET,PUT,DELETE)</param>
        /// <param name="date">UTC date string of the request</param>
        /// <param name="endpoint">Uri of the request /movies/24</param>
        /// <returns>signature of the request as string hashed in sha1</returns>
        private string SignRequest(string verb, string endpoint, string date, string body)
        {
            // The lines are the verb, the path with its optional query, the language, the date
            // and, for non-GET only, the body; the hash is keyed with _secretKey, and any change
            // to this layout changes the signature.
            String stringToSign = verb + "\n" +
                                endpoint +
                                ((verb.Equals("GET") && body.Length > 0 ? "?" + body : string.Empty)) + "\n" +
                                LANGUAGE_US + "\n" +
                                date + "\n" +
                                ((!verb.Equals("GET") && body.Length > 0 ? body : string.Empty));

            return HttpUtils.HashHMacSha1(stringToSign, _secretKey);
        }

        private string FormatPosterURL(long id)
        {
            // Posters are not read from the JSON but built from the movie ID, e.g. ID 24 gives
            // MOVIE_CDN_ROOT followed by /360x480_24.jpg.
            return string.Format("{0}/360x480_{1}.jpg", MOVIE_CDN_ROOT, id);
        }

        /// <summary>
        /// Deserialize json into movie object
        /// </summary>
        /// <param name="movieData">json containing movie data</param>
        /// <returns>movie object</returns>
        private Movie DeserializeMovie(JSONNode movieData)
        {
            // Quotes and backslashes are stripped from the JSON text; a duration of exactly 0h00
            // is treated as unknown and stored as empty.
            Movie movie = new Movie()
            {
                IsDRM  = false,
                IsLocal = false,
                ID = movieData["id"].AsInt,
                Title = movieData["title"].ToString().Replace("\"",string.Empty).Replace("\\",string.Empty),
                Synopsis = movieData["synopsis"].ToString().Replace("\"", string.Empty).Replace("\\", string.Empty),
                Duration = movieData["duration"].ToString().Replace("\"", string.Empty) != "0h00" ? movieData["duration"].ToString().Replace("\"", string.Empty) : string.Empty,
                ProductionYear = movieData["production_year"].ToString(),
                PosterURL = FormatPosterURL(movieData["id"].AsInt)
            };

            if (string.IsNullOrEmpty(movie.Title))
                movie.Title = "Title not available";

            try
            {
                // An unparsable or missing date is left unknown instead of failing the whole
                // movie.
                movie.ReleaseDate = Convert.ToDateTime(movieData["release_date"].ToString().Replace("\"", string.Empty));
            }
            catch
            {
                // DateTime.MinValue stands for an unknown release date.
                movie.ReleaseDate = DateTime.MinValue;
            }

            JSONArray genredata = movieData["genres"] as JSONArray;

            foreach (JSONNode genreData in genredata)
            {
                Genre genre = new Genre();
                genre.ID = genreData["id"].AsInt;
                genre.Name = genreData["name"].ToString().Replace("\"", string.Empty).Replace("\\", string.Empty);

                // Genres whose name is empty after stripping are skipped.
                if(!string.IsNullOrEmpty(genre.Name))
                    movie.Genres.Add(genre);
            }

            JSONArray trailersdata = movieData["trailer"] as JSONArray;
            // Only the first trailer's videos are used; a movie without trailers keeps an empty
            // video list and gets no current track.
            if (trailersdata != null && trailersdata.Count > 0)
            {
                JSONArray videosdata = trailersdata[0]["videos"] as JSONArray;

                foreach (JSONNode videoData in videosdata)
                {
                    Video video = new Video()
                    {
                        ID = videoData["id"].AsInt
                    };

                    // The numeric format picks the language label; a value matching none of the
                    // three cases leaves Text and LanguageCode unset, but the video is still
                    // added.
                    switch (videoData["format"].AsInt)
                    {
                        case (int)LanguageVersion.NORMAL:
                            video.Text = "VF";
                            video.LanguageCode = "VF";
                            break;
                        case (int)LanguageVersion.VOST:
                            video.Text = "VOST";
                            video.LanguageCode = "VOST";
                            break;
                        case (int)LanguageVersion.VO:
                            video.Text = "VO";
                            video.LanguageCode = "VO";
                            break;
                    }

                    movie.Videos.Add(video);
                }
            }

            // E.g. videos VF, VOST, VOST picks the first VOST, while a single VF is picked as the
            // first video.
            if (movie.Videos.Count > 0)
            {
                // default language is VO, otherwise VOST, otherwise the first video
                Video defaultVideo = null;
                foreach (Video video in movie.Videos)
                {
                    if (video.LanguageCode == "VO")
                    {
                        defaultVideo = video;
                        break;
                    }
                }

                if (defaultVideo == null)
                {
                    foreach (Video video in movie.Videos)
                    {
                        if (video.LanguageCode == "VOST")
                        {
                            defaultVideo = video;
                            break;
                        }
                    }
                }

                if (defaultVideo == null)
                {
                    defaultVideo = movie.Videos[0];
                }

                movie.CurrentTrackID = (int)defaultVideo.ID;
            }

            return movie;
        }

        private void DeserializeTrailersJSON(Video video, JSONNode jsonTrailers)
        {
            // Picks the best MP4 quality present, 720p then 480p then 360p; if none exists, the
            // URL is left as it was and an error is logged.
            if (jsonTrailers["videos"]["mp4"]["720p"] != null)
            {
                video.URL = jsonTrailers["videos"]["mp4"]["720p"].ToString().Replace("\"", string.Empty).Replace("\\", string.Empty);
            }
            else if (jsonTrailers["videos"]["mp4"]["480p"] != null)
            {
                video.URL = jsonTrailers["videos"]["mp4"]["480p"].ToString().Replace("\"", string.Empty).Replace("\\", string.Empty);
            }
            else if (jsonTrailers["videos"]["mp4"]["360p"] != null)
            {
                video.URL = jsonTrailers["videos"]["mp4"]["360p"].ToString().Replace("\"", string.Empty).Replace("\\", string.Empty);
            }
            else
            {
                Debug.LogError("Unable to retrieve trailer URLs");
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sends one trailer request per video. The success callback fires only after every request
        /// has succeeded; the first failure, or a movie without videos, calls errorCallback once.
        /// </summary>
        public override IEnumerator FetchMovieDetails(Movie movie, Action<Movie> successCallback, Action<string> errorCallback)
        {
            //Filling each video
            int treatedVideos = 0;
            // treatedVideos and failed are shared by every request's callbacks and change only
            // when responses arrive.
            bool failed = false;

            if (movie.Videos.Count == 0 && errorCallback != null)
                errorCallback("No trailer available for this movie");

            // Requests are started back to back without waiting; the coroutine ends at once, and
            // results come later through the callbacks.
            foreach (Video video in movie.Videos)
            {
                string requestEndPoint = JalsavexMovieDataSource.EndPoints.TRAILERS + "/" + video.ID;

                // A GET with an empty body leaves _arguments empty, so the URL below has no query
                // string.
                Dictionary<String, String> headers = GetHeaders("GET", requestEndPoint, string.Empty);

                string url = GetApiUrl() + requestEndPoint;

                Action<JSONNode> successAction =
                    delegate (JSONNode jsonEntry)
                    {
                        DeserializeTrailersJSON(video, jsonEntry);

                        treatedVideos++;

                        // Success fires when the count of successful responses reaches the number
                        // of videos, so a single failed request means successCallback is never
                        // called.
                        if (treatedVideos == movie.Videos.Count)
                        {
                            if (successCallback != null)
                            {
                                successCallback(movie);
                            }
                        }
                    };

                HttpManager.Instance.SendRequest<JSONNode>(BestHTTP.HTTPMethods.Get, url, null, headers, successAction,
                    delegate (string message)
                    {
                        Debug.Log("[JalsavexMovieDataSource] error : " + message);
                        if (!failed && errorCallback != null)
                            errorCallback(message);
                        failed = true;
                    });
            }
            yield break;
        }
        #endregion
    }
}
