using System;
using BRITENEX.DataModel;

namespace BRITENEX.App.VideoDetection
{
    /// <summary>
    /// Finds the projection and stereo layout of a local video and reports it to the callback.
    /// </summary>
    public interface IVideoDetector
    {
        void DetectFormat(Action<VideoFormat> callback, string localPath, int duration);
    }
}
