/*
 * Movie data received from the server, extending Content with playback, DRM and local-file details
 * plus lists of videos, subtitles and genres. The constructor fills strings with empty values and
 * ReleaseDate with MinValue so the derived properties have defined results, and Dispose releases
 * the poster texture and sprite, which are kept out of serialization.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using BRITENEX.Utils;
namespace BRITENEX.DataModel
{
    /*
     * Movie from Server Side
     * Inherit from it to add additional parameter for the extended movie template
     */
    [System.Serializable]
    public class Movie : Content
    {
        [System.NonSerialized]
        public Texture Poster;
        [System.NonSerialized]
        public Sprite PosterSprite;

        public string CODE { get; set; }
        public string Synopsis { get; set; }
        public string Duration { get; set; }
        public System.DateTime ReleaseDate { get; set; }
        public string ProductionYear { get; set; }

        public bool IsDRM { get; set; }
        public bool IsLocal { get; set; }
        public bool IsPlayable { get; set; }
        public bool IsLive { get; set; }          

        public string LocalPath     { get; set; }
        public string LocalLicencePath { get; set; }

        //Current selected track
        public int CurrentSubsID { get; set;}
        /// <summary>
        /// CurrentVideo looks up a video by this ID; the constructor starts it at 0 and
        /// CurrentSubsID at -1.
        /// </summary>
        public int CurrentTrackID { get; set; }
        /// <summary>
        /// Returns an empty string when ReleaseDate is unknown, the constructor's MinValue default.
        /// </summary>
        public string ReleaseYear
        {
            get
            {
                if (ReleaseDate == System.DateTime.MinValue)
                {
                    return "";
                }
                else
                {
                    return ReleaseDate.Year.ToString();
                }

            }
        }
        

        public string PosterURL    { get; set; }
        /// <summary>
        /// Joins genre names with a comma and space, e.g. genres Drama and Comedy give "Drama,
        /// Comedy"; no genres give an empty string.
        /// </summary>
        public string GenresAsString
        {
            get
            {
                List<string> _genres = new List<string>();
                foreach (var _genre in Genres)
                {
                    _genres.Add(_genre.Name);
                }

                if (_genres.Count > 0)
                {
                    return string.Join(", ", _genres.ToArray());
                }
                else
                {
                    return "";
                }
            }
        }

        public Drm Drm { get; set; }
        public Video CurrentVideo
        {
            get
            {
                // Skips the search on an empty list.
                if (Videos.Count == 0) return null;
                // Returns null when no video's ID equals CurrentTrackID, so a list whose IDs never
                // include 0 has no current video until the track ID is set.
                return Videos.FirstOrDefault(x => x.ID == CurrentTrackID);
            }
        }

        public List<Subtitle> Subtitles = new List<Subtitle>();
        public List<Video>    Videos    = new List<Video>();
        public List<Genre>    Genres    = new List<Genre>();

        public Movie()
        {

            CurrentTrackID = 0;
            CurrentSubsID  = -1;
            IsPlayable = true;
            IsDRM = false;
            IsLocal = false;
            IsLive = false;            

            Title = "";
            CODE = "";            
            Synopsis = "";
            Duration = "";
            ReleaseDate = System.DateTime.MinValue;
            ProductionYear = "";
            LocalPath = "";            
            LocalLicencePath = "";
        }



        /// <summary>
        /// Destroys the sprite before the texture and clears both fields, so a second call does
        /// nothing; Unity objects like these are not freed by garbage collection alone.
        /// </summary>
        public void Dispose()
        {
            if (PosterSprite != null)
            {
                UnityEngine.Object.DestroyImmediate(PosterSprite);
                PosterSprite = null;
            }

            if (Poster != null)
            {
                UnityEngine.Object.DestroyImmediate(Poster);
                Poster = null;
            }
        }
    }
}
