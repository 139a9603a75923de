/*
 * Routes video format detection to a detector chosen once in Awake, and only Android gets a real
 * one. A call made before Awake reports NONE, because the field is still null. On Android, the
 * result reaches the caller later through the callback.
 */
using System;
using BRITENEX.DataModel;
using BRITENEX.Utils;
using UnityEngine;

namespace BRITENEX.App.VideoDetection
{
	public class VideoDetectionManager : Singleton<VideoDetectionManager>
	{
		private IVideoDetector _videoDetectorImpl;

		private void Awake()
		{
			base.Awake();
			
			if (Application.platform == RuntimePlatform.Android)
				_videoDetectorImpl = new AndroidVideoDetector();
			else
			{
				_videoDetectorImpl = null;
				// Off Android this component is disabled, and DetectVideoFormat reports NONE
				// immediately.
				enabled = false;
			}
		}

        public void DetectVideoFormat(Action<VideoFormat> callback, string path, int duration)
        {
            if (_videoDetectorImpl == null)
            {
                if (callback != null)
                    callback(VideoFormat.NONE);

                return;
            }

            // The wrapper checks callback for null only when the result arrives, so a null
            // callback is accepted and detection still runs.
            _videoDetectorImpl.DetectFormat(format =>
            {
                if (callback != null)
                    callback(format);
            }, path, duration);
        }
	}
}
