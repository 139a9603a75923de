/*
 * Reads a video catalogue API that answers with a bare JSON array of movies, and turns each entry
 * into a Movie holding exactly one Video. The constructor fixes which of two list endpoints is
 * used. DeserializeMovieJSON reads that same endpoint again for every entry to choose the field
 * names for the video and poster URLs. No request headers or query parameters are supplied, and
 * the display_type string sets each video's format flags.
 */
using BRITENEX.App.HTTP;
using BRITENEX.DataModel;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BRITENEX.App.MovieDataSource.BriteNex
{
    public class BriteNexDataSource : APIMovieDataSource
    {
        #region const

        public enum VideoType
        {
            VIDEO_360,
            VIDEO_SBS
        }

        internal class EndPoints
        {

            public const string VIDEO360_ENDPOINT = "/360";
            public const string VIDEOSBS_ENDPOINT = "/videos/sbs";
        }
        #endregion



        #region vars
        private const string BRITENEX_API_URL = "http://api.videocatalog.example";

        private string _movieListEndpoint = string.Empty;
        private string _arguments = string.Empty;

        #endregion

        #region Builder

        public BriteNexDataSource(VideoType type)
        {
            // Only the two VideoType values are handled; any other value cast to the enum leaves
            // _movieListEndpoint empty.
            switch (type)
            {
                case VideoType.VIDEO_360:
                    _movieListEndpoint = EndPoints.VIDEO360_ENDPOINT;
                    break;
                case VideoType.VIDEO_SBS:
                    _movieListEndpoint = EndPoints.VIDEOSBS_ENDPOINT;
                    break;
            }
            URL = BRITENEX_API_URL;
        }

        #endregion

        #region overrides

        protected override Dictionary<String, String> GetHeaders(string verb, string endpoint, string body)
        {
            // No extra headers are sent for this source; GetMovieListRequestParameters below
            // likewise adds no parameters.
            return null;
        }

        protected override string MovieListEndpoint
        {
            get
            {
                return _movieListEndpoint;
            }
        }

        protected override string Arguments
        {
            get
            {
                return _arguments;
            }
        }

        protected override Dictionary<string, string> GetMovieListRequestParameters()
        {
            return null;
        }

        protected override List<Movie> DeserializeMovieListJSON(JSONNode moviesData)
        {
            List<Movie> movielist = new List<Movie>();

            // The response root is expected to be the array itself, unlike the Jalsavex source,
            // which nests it under a key.
            JSONArray data = moviesData as JSONArray;

            foreach (JSONNode movieData in data)
            {
                movielist.Add(DeserializeMovieJSON(movieData));
            }

            return movielist;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Deserialize json into movie object
        /// </summary>
        /// <param name="movieData">json containing movie data</param>
        /// <returns>movie object</returns>
        private Movie DeserializeMovieJSON(JSONNode movieData)
        {
            // SimpleJSON's ToString returns JSON text, so string values arrive wrapped in quotes;
            // each Replace pair strips every quote and backslash, so the JSON text of the string
            // Paris, quotes included, becomes Paris.
            Movie movie = new Movie()
            {
                IsLocal = false,
                ID = movieData["id"].AsInt,
                Title = movieData["title"].ToString().Replace("\"", string.Empty).Replace("\\", string.Empty)
            };

            // An empty title after stripping falls back to a fixed label.
            if (string.IsNullOrEmpty(movie.Title))
                movie.Title = "Title not available";

            movie.Synopsis = movieData["description"].ToString().Replace("\"", string.Empty).Replace("\\", string.Empty);
            movie.Duration = movieData["duration"].ToString().Replace("\"", string.Empty).Replace("\\", string.Empty);
            movie.ProductionYear = string.Empty;

            //At the moment it's only vo video format, we need to give it a text & language code ...
            Video video = new Video()
            {
                ID = movie.ID,
                Text = "VO",
                LanguageCode = "VO"
            };

            // The single video shares the movie's ID, so it also becomes the current track.
            movie.CurrentTrackID = (int)video.ID;

            if (MovieListEndpoint.Equals(EndPoints.VIDEO360_ENDPOINT))
            {
                video.VideoFormat = VideoFormat.FRR_SPHERICAL_360;
                video.URL = movieData["video"].ToString().Replace("\"", string.Empty).Replace("\\", string.Empty);
                movie.PosterURL = movieData["image"].ToString().Replace("\"", string.Empty).Replace("\\", string.Empty);
                // The timestamp is parsed as a long and passed to DateTime(long), which treats it
                // as a tick count; a non-numeric value makes long.Parse throw, and nothing here
                // catches it, so the whole list deserialization stops.
                movie.ReleaseDate = new DateTime(long.Parse(movieData["timestamp"].ToString().Replace("\"", string.Empty).Replace("\\", string.Empty)));
                // This assignment replaces the format set above, so display_type decides the final
                // value.
                video.VideoFormat = GetVideoFormatFromString((string)movieData["display_type"]);
            }
            else
            {
                // The SBS endpoint uses different field names and sets no release date.
                movie.PosterURL = movieData["poster_url"].ToString().Replace("\"", string.Empty).Replace("\\", string.Empty);
                video.URL = movieData["video_url"].ToString().Replace("\"", string.Empty).Replace("\\", string.Empty);
                video.VideoFormat = GetVideoFormatFromString((string)movieData["display_type"]);
            }

            movie.Videos.Add(video);
            // An ExpressPlay MS3 link is a Marlin stream whose licence is the link itself.
            movie.IsDRM = video.URL.Contains("https://ms3");
            // Only movies flagged as DRM get a Drm object; others keep whatever Drm value the
            // Movie starts with.
            if (movie.IsDRM)
                movie.Drm = new Drm { Type = DrmType.MARLIN, LicenseServerUrl = video.URL };
            return movie;
        }

        private static VideoFormat GetVideoFormatFromString(string format)
        {
            // Maps display_type to format flags, combining them with bitwise OR for 360 stereo
            // layouts, e.g. 360_tb gives FRR_SPHERICAL_360 | FRR_SPHERICAL_TOP_DOWN; 2d, a null
            // string and any unknown value all give NONE.
            switch (format)
            {
                case "2d": return VideoFormat.NONE;
                case "3d_sbs": return VideoFormat.FRR_SPHERICAL_SBS;
                case "3d_tb": return VideoFormat.FRR_SPHERICAL_TOP_DOWN;
                case "360": return VideoFormat.FRR_SPHERICAL_360;
                case "360_sbs": return VideoFormat.FRR_SPHERICAL_360 | VideoFormat.FRR_SPHERICAL_SBS;
                case "360_tb": return VideoFormat.FRR_SPHERICAL_360 | VideoFormat.FRR_SPHERICAL_TOP_DOWN;
                default: return VideoFormat.NONE;
            }
        }


        #endregion
    }
}
