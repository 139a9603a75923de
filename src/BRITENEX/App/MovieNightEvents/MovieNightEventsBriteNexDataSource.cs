/*
 * Talks to the screening web API through the shared HttpManager: it fetches and parses the event
 * list and starts image downloads for each event, checks access codes, fetches an event's video
 * description and reads the server clock. Each call builds its URL from the base chosen at
 * construction plus an endpoint path, and sends the headers from GetHeaders, except the time
 * request, which sends none. JSON replies become event and movie objects through the static
 * deserializers, which map the API's string codes to format and DRM enums. Results reach callers
 * through the MainThread queue, except image sprites and the server-time event, which are set or
 * raised in the HTTP callback itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BestHTTP;
using SimpleJSON;
using UnityEngine;
using BRITENEX.App.HTTP;
using BRITENEX.App.MovieNightEvents.DataModel;
using BRITENEX.DataModel;
using BRITENEX.Utils;

namespace BRITENEX.App.MovieNightEvents
{
    /// <summary>
    /// Client for the screening API: the event list, access-code checks, video lookup and the
    /// server clock. Success callbacks are passed to the MainThread queue.
    /// </summary>
    public sealed class MovieNightEventsBriteNexDataSource
    {
        /// <summary>
        /// Path suffixes appended to the base URL; events combines with an ID and videos or codes
        /// as events/{id}/videos and events/{id}/codes.
        /// </summary>
        internal class EndPoints
        {
            public const string MOVIE_NIGHT_SERVER_TIME = "/time";
            public const string MOVIE_NIGHT_EVENTS = "/events";
            public const string MOVIE_NIGHT_VIDEOS = "/videos";
            public const string MOVIE_NIGHT_CODES = "/codes";
        }

        private const string BRITENEX_API_URL = "https://api.movienight.example";
        private const string BRITENEX_API_BETA_URL = "https://api-beta.movienight.example";

        public enum ApiEnvironment
        {
            Production,
            Development
        }

        /// <summary>
        /// Base URL for every request; an enum value outside the two cases leaves it null.
        /// </summary>
        private string _apiUrl;

        /// <summary>
        /// The time received from calling <see cref="CheckServerTime"/> in seconds.
        /// </summary>
        public long ServerTime { get; internal set; }

        /// <summary>
        /// The time difference between the User device and the server time.
        /// </summary>
        public long TimeDifference { get; internal set; }

        /// <summary>
        /// Creates a new instance of the Movies BriteNex data source.
        /// </summary>
        /// <param name="apiEnvironment"></param>
        public MovieNightEventsBriteNexDataSource(ApiEnvironment apiEnvironment = ApiEnvironment.Production)
        {
            // Production maps to the main API URL, Development to the beta one.
            switch (apiEnvironment)
            {
                case ApiEnvironment.Production:
                    _apiUrl = BRITENEX_API_URL;
                    break;
                case ApiEnvironment.Development:
                    _apiUrl = BRITENEX_API_BETA_URL;
                    break;
            }
        }

        #region MovieNightEvents
        /// <summary>
        /// Sends a request to the server to retrieve the list of <see cref="MovieNightEvent"/>.
        /// </summary>
        /// <param name="successCallback">Callback to call on success.</param>
        public void GetMovieNightEvents(System.Action<List<MovieNightEvent>> successCallback)
        {
            // Filled inside the response handler and handed to the callback once every entry is
            // parsed.
            List<MovieNightEvent> events = new List<MovieNightEvent>();

            string url = _apiUrl + EndPoints.MOVIE_NIGHT_EVENTS;
            // successCallback is only reached from the success handler; null is passed as the
            // failure handler.
            Singleton<App.HTTP.HttpManager>.Instance.SendRequest<JSONArray>(
                HTTPMethods.Get,
                url,
                null,
                GetHeaders(),
                eventArray =>
                {
                    // Entries are parsed in array order; each one's card, poster and backdrop
                    // downloads are started but not awaited, so the list callback can run before
                    // any image has arrived.
                    for (var i = 0; i < eventArray.Count; i++)
                    {
                        MovieNightEvent movieNightEvent = DeserializeEvent(eventArray[i]);
                        if (!string.IsNullOrEmpty(movieNightEvent.CardUrl))
                        {
                            Singleton<App.HTTP.HttpManager>.Instance.SendRequest<Texture2D>(
                                HTTPMethods.Get,
                                movieNightEvent.CardUrl,
                                null,
                                GetHeaders(),
                                (texture) =>
                                {
                                    // Set directly in the HTTP callback, without the MainThread
                                    // queue; the sprite covers the whole texture with pivot (-1,
                                    // 1), from Vector2.up plus Vector2.left.
                                    movieNightEvent.Tile = Sprite.Create(texture,
                                        new Rect(0, 0, texture.width, texture.height), Vector2.up + Vector2.left);
                                },
                                null);
                        }

                        // The poster and the backdrop below follow the same pattern as the card
                        // tile.
                        if (!string.IsNullOrEmpty(movieNightEvent.PosterUrl))
                        {
                            Singleton<App.HTTP.HttpManager>.Instance.SendRequest<Texture2D>(
                                HTTPMethods.Get,
                                movieNightEvent.PosterUrl,
                                null,
                                GetHeaders(),
                                (texture) =>
                                {
                                    movieNightEvent.Poster = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                                        Vector2.up + Vector2.left);
                                },
                                null);
                        }

                        if (!string.IsNullOrEmpty(movieNightEvent.BackdropUrl))
                        {
                            Singleton<App.HTTP.HttpManager>.Instance.SendRequest<Texture2D>(
                                HTTPMethods.Get,
                                movieNightEvent.BackdropUrl,
                                null,
                                GetHeaders(),
                                (texture) =>
                                {
                                    movieNightEvent.Backdrop = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                                        Vector2.up + Vector2.left);
                                },
                                null);
                        }

                        events.Add(movieNightEvent);
                    }

                    // The null check on the callback runs on the main thread, when the queued
                    // action executes.
                    Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(Utils.ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        if (successCallback != null)
                        {
                            successCallback(events);
                        }
                    });
                },
                null);
        }

        /// <summary>
        /// Sends a request to the server to check a redeem code.
        /// </summary>
        /// <param name="eventId">The ID of the Event.</param>
        /// <param name="redeemCode">The redeem code.</param>
        /// <param name="callback">Callback to call on success.</param>
        public void CheckRedeemCode(string eventId, string redeemCode, System.Action<bool, long> callback)
        {
            // Example: event ID 42 posts to the base URL plus '/events/42/codes'.
            string url = _apiUrl + EndPoints.MOVIE_NIGHT_EVENTS + "/" + eventId + EndPoints.MOVIE_NIGHT_CODES;
            // The body carries the code, the device's unique identifier and the VR platform name.
            Dictionary<string, string> body = new Dictionary<string, string>
            {
                { "code", redeemCode },
                { "uuid", SystemInfo.deviceUniqueIdentifier },
                { "device", AppManager.VrPlatform.ToString() }
            };

            Singleton<HttpManager>.Instance.SendRequest<JSONNode>(
                HTTPMethods.Post,
                url,
                body,
                GetHeaders(),
                node =>
                {
                    Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(Utils.ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        if (callback != null)
                        {
                            // On success expires_at is parsed as a long and passed with true; the
                            // failure handler instead passes false and 0.
                            long secondsLeft = long.Parse(node["expires_at"]);
                            callback(true, secondsLeft);
                        }
                    });
                }, 
                (msg) => {
                    Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(Utils.ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        if (callback != null)
                        {
                            callback(false, 0);
                        }
                    });
                });
        }

        /// <summary>
        /// Sends a request to the server to retrieve a <see cref="Movie"/>.
        /// </summary>
        /// <param name="eventId">The ID of the Event.</param>
        /// <param name="redeemCode">The redeem code.</param>
        /// <param name="drmType">The drm to get.</param>
        /// <param name="callback">Callback to call on success.</param>
        public void GetMovieNightEventVideo(string eventId, string redeemCode, BRITENEX.DataModel.DrmType drmType, System.Action<Movie, long> callback)
        {
            // Example: code 'AB C' with WIDEVINE gives '?code=AB%20C&drm=wv', appended after
            // '/events/{id}/videos'.
            Dictionary<string, string> query = new Dictionary<string, string>
            {
                {  "code", redeemCode },
                {  "drm", GetDrmTypeToShortString(drmType) }
            };

            string parameters = BuildHttpQuery(query);
            string url = _apiUrl + EndPoints.MOVIE_NIGHT_EVENTS + "/" + eventId + EndPoints.MOVIE_NIGHT_VIDEOS + parameters;
            Singleton<HttpManager>.Instance.SendRequest<JSONNode>(
                HTTPMethods.Get,
                url,
                null,
                GetHeaders(),
                node =>
                {
                    // Parsing runs in the HTTP callback; only the callback invocation is queued to
                    // the main thread.
                    Movie movie = DeserializeMovie(node);

                    Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(Utils.ThreadActionDispatcher.QueueType.MainThread, () =>
                    {
                        if (callback != null)
                        {
                            // callback is only reached on success, since null is passed as the
                            // failure handler.
                            long secondsLeft = long.Parse(node["expires_at"]);
                            callback(movie, secondsLeft);
                        }
                    });
                },
                null);
        }
        #endregion

        #region Deserialization
        private static MovieNightEvent DeserializeEvent(JSONNode node)
        {
            // Start and finish times go through long.Parse, so those fields must hold integer
            // text; the other numeric fields use AsInt.
            MovieNightEvent MEvent = new MovieNightEvent
            {
                ID = node["id"].AsInt,
                Title = node["title"],
                TitleFull = node["title_full"],
                PosterUrl = node["poster_url"],
                BackdropUrl = node["backdrop_url"],
                MovieStartsAt = long.Parse(node["movie_starts_at"]),
                MovieEndsAt = long.Parse(node["movie_finishes_at"]),
                CurrentRegistration = node["current_registrations"].AsInt,
                MaxRegistration = node["max_registrations"].AsInt,
                Duration = node["duration"].AsInt,
                Synopsis = node["synopsis"],
                CardUrl = node["card_url"],
                EventType = node["event_type"]
            };

            return MEvent;
        }

        private static Movie DeserializeMovie(JSONNode node)
        {
            // Starts as non-DRM; IsDRM becomes true only if a drm node names a recognised type.
            Movie movieInstance = new Movie()
            {
                IsDRM = false
            };

            // Each subtitle entry adds its language as Text and its url as SubtitleURL.
            JSONArray subtitles = node["subtitles"] as JSONArray;
            if (subtitles != null && subtitles.Count > 0)
            {
                foreach (JSONNode subtitle in subtitles)
                {
                    Subtitle subtitleInstance = new Subtitle();
                    subtitleInstance.Text = subtitle["language"];
                    subtitleInstance.SubtitleURL = subtitle["url"];
                    movieInstance.Subtitles.Add(subtitleInstance);
                }
            }

            // The top-level url is the stream unless the drm node names MARLIN, in which case the
            // url inside the drm node is used.
            JSONNode drmNode = node["drm"];
            string movieLink = node["url"];
            if (drmNode != null && drmNode != string.Empty)
            {
                movieInstance.Drm = new Drm()
                {
                    Type = GetDrmTypeFromLongString(drmNode["type"]),
                    LicenseServerUrl = drmNode["license_server_url"]
                };
                movieInstance.IsDRM = (movieInstance.Drm.Type != BRITENEX.DataModel.DrmType.NONE);

                if (movieInstance.Drm.Type == BRITENEX.DataModel.DrmType.MARLIN)
                {
                    movieLink = drmNode["url"];
                }
            }

            // One Video per audio track, all with the same display format; without audio tracks a
            // single Video with the plain link is added, so at least one Video is always added
            // before Videos[0] is read.
            JSONArray audios = node["audio"] as JSONArray;
            if (audios != null && audios.Count > 0)
            {
                foreach (JSONNode audio in audios)
                {
                    string movieUrl = movieLink;
                    if (movieInstance.Drm != null && movieInstance.Drm.Type == BRITENEX.DataModel.DrmType.MARLIN)
                    {
                        var code = (string)audio["code"];
                        // MARLIN links get the audio code inserted before the extension, e.g.
                        // 'movie.mpd' with code 'fr' becomes 'movie.fr.mpd'; Replace affects every
                        // '.mpd' in the link.
                        movieUrl = movieLink.Replace(".mpd", $".{code}.mpd");
                    }
                    Video videoInstance = new Video()
                    {
                        URL = movieUrl,
                        VideoFormat = GetVideoFormatFromString(node["display_type"]),
                        LanguageCode = audio["code"],
                        Text = audio["language"],
                        ID = audio["track"].AsInt
                    };
                    movieInstance.Videos.Add(videoInstance);
                }
            }
            else
            {
                Video videoInstance = new Video()
                {
                    URL = movieLink,
                    VideoFormat = GetVideoFormatFromString(node["display_type"])
                };
                movieInstance.Videos.Add(videoInstance);
            }
            // The first video's track ID becomes the current track.
            movieInstance.CurrentTrackID = (int)movieInstance.Videos[0].ID;

            return movieInstance;
        }

        /// <summary>
        /// Gets the movie format from a <see cref="string"/>.
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private static VideoFormat GetVideoFormatFromString(string format)
        {
            // Unknown or missing values fall back to NONE, the same as '2d'; the 360 variants
            // combine two flags with |.
            switch (format)
            {
                case "2d":
                    return VideoFormat.NONE;
                case "3d_sbs":
                    return VideoFormat.FRR_SPHERICAL_SBS;
                case "3d_tb":
                    return VideoFormat.FRR_SPHERICAL_TOP_DOWN;
                case "360":
                    return VideoFormat.FRR_SPHERICAL_360;
                case "360_sbs":
                    return VideoFormat.FRR_SPHERICAL_360 | VideoFormat.FRR_SPHERICAL_SBS;
                case "360_tb":
                    return VideoFormat.FRR_SPHERICAL_360 | VideoFormat.FRR_SPHERICAL_TOP_DOWN;
            }
            return VideoFormat.NONE;
        }

        /// <summary>
        /// Builds a HTTP query from a Dictionary.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static string BuildHttpQuery(Dictionary<string, string> parameters)
        {
            // Null or empty input gives an empty string, so the URL then has no query part.
            if (parameters == null || parameters.Count == 0)
            {
                return string.Empty;
            }
            StringBuilder queryBuilder = new StringBuilder();
            // The first pair is prefixed with '?' and the rest with '&'; keys and values go
            // through Uri.EscapeDataString, which turns a space into %20.
            for (int i = 0; i < parameters.Count; i++)
            {
                queryBuilder.Append(i == 0 ? "?" : "&");
                queryBuilder.Append(System.Uri.EscapeDataString(parameters.ElementAt(i).Key));
                queryBuilder.Append("=");
                queryBuilder.Append(System.Uri.EscapeDataString(parameters.ElementAt(i).Value));
            }
            return queryBuilder.ToString();
        }

        /// <summary>
        /// Gets the short string associated with the drm type.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static string GetDrmTypeToShortString(BRITENEX.DataModel.DrmType type)
        {
            // NONE and any other unmatched value fall through to 'none'.
            switch (type)
            {
                case BRITENEX.DataModel.DrmType.PLAYREADY:
                    return "pr";
                case BRITENEX.DataModel.DrmType.MARLIN:
                    return "marlin";
                case BRITENEX.DataModel.DrmType.WIDEVINE:
                    return "wv";
            }
            return "none";
        }

        /// <summary>
        /// Gets the enum drm type from a <see cref="string"/> value.
        /// </summary>
        /// <param name="drmString"></param>
        /// <returns></returns>
        private static BRITENEX.DataModel.DrmType GetDrmTypeFromLongString(string drmString)
        {
            // Matching is exact and case-sensitive; anything unrecognised, as well as null or
            // empty, yields NONE.
            if (string.IsNullOrEmpty(drmString))
            {
                return BRITENEX.DataModel.DrmType.NONE;
            }
            if (drmString.Equals("playready"))
            {
                return BRITENEX.DataModel.DrmType.PLAYREADY;
            }
            if (drmString.Equals("widevine"))
            {
                return BRITENEX.DataModel.DrmType.WIDEVINE;
            }
            if (drmString.Equals("marlin"))
            {
                return BRITENEX.DataModel.DrmType.MARLIN;
            }
            return BRITENEX.DataModel.DrmType.NONE;
        }
        #endregion

        #region Server Time
        /// <summary>
        /// Sends a request to the server to check the SERVER'S time. (NOT CLIENT'S DEVICE)
        /// </summary>
        public void CheckServerTime()
        {
            string url = _apiUrl + EndPoints.MOVIE_NIGHT_SERVER_TIME;
            // Unlike the other requests, this one passes no headers.
            Singleton<HttpManager>.Instance.SendRequest<JSONNode>(
                HTTPMethods.Get,
                url,
                null,
                null,
                node =>
                {
                    System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                    // The device's own UTC seconds since the epoch serve as the fallback when the
                    // reply has no parsable 'time' value.
                    long serverTime = (long)(System.DateTime.UtcNow - epochStart).TotalSeconds;
                    try
                    {
                        long parsedTime;
                        if (long.TryParse(node["time"], out parsedTime))
                        {
                            serverTime = parsedTime;
                        }
                    }
                    catch (System.Exception) { }

                    // ServerTime is set and OnServerTimeRetrieved raised in the HTTP callback
                    // itself, without the MainThread queue; only ServerTime is written here.
                    ServerTime = serverTime;
                    Singleton<MovieNightManager>.Instance.OnServerTimeRetrieved.Invoke();
                },
                null);
        }
        #endregion

        #region Get Headers (Helpers)
        /// <summary>
        /// Gets the Default headers to be sent to a server.
        /// </summary>
        /// <returns></returns>
        protected Dictionary<string, string> GetHeaders()
        {
            // A new dictionary per call, holding only the User-Agent from HttpUtils.
            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                { "User-Agent", HttpUtils.GetUserAgent() },
            };

            return headers;
        }
        #endregion
    }
}
