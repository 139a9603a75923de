/*
 * Serializable video track with an ID, URL, label, language code and a VideoFormat flag set, plus
 * helpers that test the flags.
 */
using System;
using UnityEngine;
using BRITENEX.Utils;
namespace BRITENEX.DataModel
{
    [System.Serializable]
    public class Video
    {   
        public long ID { get; set; }
        public string URL   { get; set; }
        public string Text { get; set; }
        public VideoFormat VideoFormat { get; set; }
        public string LanguageCode { get; set; }
        public Video()
        {
            VideoFormat = VideoFormat.NONE;

            URL = "";
            Text = "";
            LanguageCode = "";
        }

        public bool HasFlag(VideoFormat flag)
        {            
            return VideoHasFlag(VideoFormat, flag);
        }

        public static bool VideoHasFlag(Video video, VideoFormat flag)
        {
            return VideoHasFlag(video.VideoFormat, flag);             
        }

        public static bool VideoHasFlag(VideoFormat format, VideoFormat flag)
        {
            // A flag matches only when all its bits are set in the format; e.g. format bits 0110
            // with flag 0010 give 0010, a match, and a zero flag matches any format.
            UInt64 value = Convert.ToUInt64(flag);

            // Checks if the flag is set on a 64-bit unsigned integer. 
            return (Convert.ToUInt64(format) & value) == value;
        }
    }
}
