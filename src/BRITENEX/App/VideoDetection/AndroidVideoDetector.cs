/*
 * Wraps a Java video-detection object on Android. The constructor creates it with the current
 * Unity activity and registers a Java proxy as its listener. DetectFormat stores the caller's
 * callback and starts detection on a local file. The Java side later calls
 * onVideoDetectionComplete with an integer type, which is converted to a VideoFormat and delivered
 * on the main thread. The callback is static and shared, so each DetectFormat call replaces the
 * previous one, and a result goes to whichever callback was set last.
 */
using System;
using BRITENEX.DataModel;
using BRITENEX.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BRITENEX.App.VideoDetection
{
    public class AndroidVideoDetector : IVideoDetector
    {
        /// <summary>
        /// AndroidJavaProxy forwards Java interface calls to C# methods by name, so the method
        /// below must keep the Java interface's name and signature.
        /// </summary>
        internal class OnVideoDetectionListener : AndroidJavaProxy
        {
            public OnVideoDetectionListener() :
                base("com.jalsavex.vr.unity.callbacks.VideoDetectionListener") { }

            // ReSharper disable once UnusedMember.Local
            void onVideoDetectionComplete(int type)
            {
                Debug.LogFormat("[AndroidVideoDetector] Detected format {0}", (AndroidVideoType)type);

                // Queued to the main thread so the callback can use Unity APIs; the callback is
                // read when the action runs, not when the result arrived.
                ThreadActionDispatcher.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
                {
                    if (_videoDetectedCallback != null)
                        _videoDetectedCallback(ConvertAndroidVideoTypeToVideoFormat((AndroidVideoType) type));
                });
            }
        }

        public enum AndroidVideoType
        {
            VIDEO_TYPE_PLAIN = 0,
            VIDEO_TYPE_SBS = 1,
            VIDEO_TYPE_OVER_UNDER = 2,
            VIDEO_TYPE_PLAIN_360 = 3,
            VIDEO_TYPE_SBS_360 = 4,
            VIDEO_TYPE_OVER_UNDER_360 = 5
        }

        private AndroidJavaObject _videoDetector;

        private static Action<VideoFormat> _videoDetectedCallback;

        public AndroidVideoDetector()
        {
            // using releases the Java class and activity references, while _videoDetector is kept
            // for later calls.
            using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (var activity = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    _videoDetector = new AndroidJavaObject("com/jalsavex/vr/unity/video/VideoDetection", activity);

                    if (_videoDetector == null)
                    {
                        Debug.LogError("[AndroidVideoDetector] Failed to create VideoDetection object !");
                        return;
                    }

                    _videoDetector.Call("setStereoVideoDetectionListener", new OnVideoDetectionListener());
                }
            }
        }

        public void DetectFormat(Action<VideoFormat> callback, string localPath, int duration)
        {
            // If construction failed, the callback is never called.
            if (_videoDetector == null)
                return;

            // Stored before detection starts, so a fast result cannot arrive before the callback
            // is in place.
            _videoDetectedCallback = callback;
            _videoDetector.Call("startDetection", localPath, duration);
        }

        /// <summary>
        /// Example: type 4, VIDEO_TYPE_SBS_360, yields FRR_SPHERICAL_360 and FRR_SPHERICAL_SBS
        /// combined, while type 0 maps to NONE. Any integer outside 0 to 5 throws, inside the
        /// queued main-thread action.
        /// </summary>
        private static VideoFormat ConvertAndroidVideoTypeToVideoFormat(AndroidVideoType androidVideoType)
        {
            switch (androidVideoType)
            {
                case AndroidVideoType.VIDEO_TYPE_PLAIN:
                    return VideoFormat.NONE;
                case AndroidVideoType.VIDEO_TYPE_SBS:
                    return VideoFormat.FRR_SPHERICAL_SBS;
                case AndroidVideoType.VIDEO_TYPE_OVER_UNDER:
                    return VideoFormat.FRR_SPHERICAL_TOP_DOWN;
                case AndroidVideoType.VIDEO_TYPE_PLAIN_360:
                    return VideoFormat.FRR_SPHERICAL_360;
                case AndroidVideoType.VIDEO_TYPE_SBS_360:
                    return VideoFormat.FRR_SPHERICAL_360 | VideoFormat.FRR_SPHERICAL_SBS;
                case AndroidVideoType.VIDEO_TYPE_OVER_UNDER_360:
                    return VideoFormat.FRR_SPHERICAL_360 | VideoFormat.FRR_SPHERICAL_TOP_DOWN;
                default:
                    throw new ArgumentOutOfRangeException("androidVideoType", androidVideoType, null);
            }
        }
    }
}
