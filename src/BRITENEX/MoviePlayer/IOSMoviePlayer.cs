/*
 * Drives a native video plugin linked into the iOS app through P/Invoke and turns its callbacks
 * into the public playback events. The constructor registers the static CallBackNative with the
 * plugin. That callback does not raise events itself: it appends them to a locked queue, and
 * Update drains the queue each frame so handlers run inside Update. Times cross the native
 * boundary in seconds and are exposed here in milliseconds. Subtitle cues are copied from the
 * plugin when it reports them loaded, then matched by UpdateSubtitles against the position last
 * read by GetPosition.
 */
using BRITENEX.DataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using BRITENEX.Utils;
using System.Text;

namespace BRITENEX.MoviePlayer
{
    public class IOSMoviePlayer : IMoviePlayer
    {
        #region Native callback
        /// <summary>
        /// Codes the plugin passes as the first callback argument; CallBackNative switches on these
        /// values, so they must match the plugin's numbering, and any other value falls through the
        /// switch and is ignored.
        /// </summary>
        public enum PlayBackEvents
        {
            VIDEO_LOADED = 0,
            VIDEO_ENDED = 1,
            SEEK_ENDED = 2,
            ERROR = 3,
            READY = 4,
            BUFFERING = 5,
            VIDEO_SIZE_CHANGED = 6,
            SUBTITLES_LOADED = 7,
            TEXTURE_RELEASE = 8
        }
        /// <summary>
        /// Shape of the plugin's callback: an event code, plus an error code and message that only
        /// the ERROR case reads.
        /// </summary>
        public delegate void NativeCallbackDelegate(int evt, int errorCode, String errorMsg);

        /// <summary>
        /// Unmanaged entry point for CallBackNative, created and handed to SetPlayerCallBack in the
        /// constructor.
        /// </summary>
        private IntPtr _functPtrNativeCallbackDelegate;
        #endregion

        #region Events

        // Interface events
        public event Action MovieLoaded;
        public event Action MovieSeekEnded;
        public event Action MovieEnded;
        public event Action MovieBuffering;
        public event Action MovieReady;
        public event Action SubCleared;
        public event Action<string> SubArrived;
        public event Action<uint, uint> VideoSizeChanged;
        public event Action<Error> MovieError;
        public event Action TextureRelease;

        #endregion

        #region External dependencies

        /// <summary>
        /// "__Internal" binds these imports to code statically linked into the iOS app binary;
        /// every native call in this class goes through these entry points.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "OpenVideoURL")]
        private static extern int OpenVideoURL([MarshalAs(UnmanagedType.LPStr)] String videoUrl);

        [DllImport("__Internal", EntryPoint = "OpenVideoURLWithTrack")]
        private static extern int OpenVideoURLWithTrack([MarshalAs(UnmanagedType.LPStr)] String videoUrl, int trackID);

        [DllImport("__Internal", EntryPoint = "GetNativeTexture")]
        private static extern void GetNativeTexture(ref IntPtr texturePtr);

        [DllImport("__Internal", EntryPoint = "SetNativeTexture")]
        private static extern void SetNativeTexture(IntPtr texturePtr);

        [DllImport("__Internal", EntryPoint = "OnUnityPlayerRender")]
        private static extern IntPtr OnUnityPlayerRender();

        [DllImport("__Internal", EntryPoint = "GetVideoDimensions")]
        private static extern int GetVideoDimensions(ref int width, ref int height);

        [DllImport("__Internal", EntryPoint = "PlayVideo")]
        private static extern void PlayVideo();

        [DllImport("__Internal", EntryPoint = "PauseVideo")]
        private static extern void PauseVideo();

        [DllImport("__Internal", EntryPoint = "StopVideo")]
        private static extern void StopVideo();

        [DllImport("__Internal", EntryPoint = "IsPlayingVideo")]
        private static extern bool IsPlayingVideo();

        /// <summary>
        /// Position, and duration below, come back in seconds through the ref argument.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "GetCurrentTime")]
        private static extern void GetCurrentTime(ref double position);

        [DllImport("__Internal", EntryPoint = "GetDuration")]
        private static extern void GetDuration(ref double duration);

        /// <summary>
        /// Takes the target position in seconds; SeekToPosition does the conversion from
        /// milliseconds.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "Seek")]
        private static extern void Seek(double position);

        [DllImport("__Internal", EntryPoint = "SetAudioMix")]
        private static extern void SetAudioMix(float left, float right);

        [DllImport("__Internal", EntryPoint = "SetPlayerCallBack")]
        private static extern void SetPlayerCallBack(IntPtr fp);

        [DllImport("__Internal", EntryPoint = "GetSubtitleCount")]
        private static extern int GetSubtitleCount();

        /// <summary>
        /// Copies cue n's text into buffer and its start and end times, in seconds, into the refs.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "GetSubtitleItem")]
        private static extern void GetSubtitleItem(int n, StringBuilder buffer, ref long size, ref double timeStart, ref double timeEnd);

        [DllImport("__Internal", EntryPoint = "OpenSubtitleURL")]
        private static extern void OpenSubtitleURL(string url, string language);

        #endregion

        #region Properties

        /// <summary>
        /// Cached video size, refreshed by both GetDimensions and GetExternalTexturePtr.
        /// </summary>
        int _width;
        int _height;
        /// <summary>
        /// Cues of the selected subtitle track. Writes from CallBackNative, ReleasePlayer and
        /// SetSubtitles, and the read in UpdateSubtitles, all take the _events lock.
        /// </summary>
        List<SubtitleItem> _subtitleItems = new List<SubtitleItem>();
        /// <summary>
        /// Cue found by the previous UpdateSubtitles call; lets SubCleared fire once when captions
        /// end instead of every frame.
        /// </summary>
        SubtitleItem _previousSubtitleItem;

        #endregion

        #region Variables

        // Helper members
        private double _currentPosition;

        /// <summary>
        /// The list object is also the lock shared by CallBackNative, Update and the subtitle code.
        /// </summary>
        private List<IOSEvent> _events; // All the events received other than by player callback are stored in this queue.

        #endregion

        #region Singleton

        /// <summary>
        /// Static, so the selected movie is shared by every player instance and outlives any one of
        /// them.
        /// </summary>
        private static DataModel.Movie _currentMovie; // Current movie being played.
        /// <summary>
        /// Target of the static native callback; each constructor overwrites it, so callbacks reach
        /// the most recently created player.
        /// </summary>
        private static IOSMoviePlayer instance;

        #endregion

        /// <summary>
        /// Sets instance and creates the queue before registering, so a callback that arrives right
        /// after registration already has a target and a list to lock.
        /// </summary>
        public IOSMoviePlayer()
        {
            instance = this;

            _events = new List<IOSEvent>();
            // Set player bridge
            NativeCallbackDelegate nativeDelegate = CallBackNative;
            // Turns the delegate into an unmanaged function pointer the plugin can store and call.
            this._functPtrNativeCallbackDelegate = Marshal.GetFunctionPointerForDelegate(nativeDelegate);
            SetPlayerCallBack(_functPtrNativeCallbackDelegate);
        }

        #region Public methods

        /// <summary>
        /// Seconds to milliseconds, truncated by the uint cast: 95.4567 s gives 95456.
        /// </summary>
        public uint GetDuration()
        {
            double duration = 0;
            GetDuration(ref duration);

            return (uint)(duration * 1000);
        }

        /// <summary>
        /// Also leaves the position in seconds in _currentPosition, which GetCurrentSubtitle
        /// compares against, so captions follow the most recent call to this method.
        /// </summary>
        public uint GetPosition()
        {
            GetCurrentTime(ref _currentPosition);
            return (uint)(_currentPosition * 1000);
        }

        /// <summary>
        /// Refreshes the cached size and returns it as {width, height}.
        /// </summary>
        public uint[] GetDimensions()
        {
            GetVideoDimensions(ref _width, ref _height);
            return new uint[] { (uint)_width, (uint)_height };
        }

        /// <summary>
        /// Runs as a coroutine: the open call happens on the first step and the coroutine finishes
        /// on the next; load progress is reported through the callback events, not by this method.
        /// </summary>
        public System.Collections.IEnumerator LoadMovie(DataModel.Movie movie = null)
        {
            // A null or identical argument keeps the stored movie, so calling with no argument
            // reopens the current one.
            if (_currentMovie != movie && movie != null)
            {
                _currentMovie = movie;
            }

            CustomDebug.Trace(String.Format("Load new movie : {0}", _currentMovie.CurrentVideo.URL));
            // Local DRM content is opened with the stored track id; everything else is opened by
            // URL alone.
            if (_currentMovie.IsLocal && _currentMovie.IsDRM == true)
                OpenVideoURLWithTrack(_currentMovie.CurrentVideo.URL, _currentMovie.CurrentTrackID);
            else
                OpenVideoURL(_currentMovie.CurrentVideo.URL);

            yield return null;
        }

        /// <summary>
        /// Returns the plugin's texture handle and, as a side effect, refreshes the cached width
        /// and height.
        /// </summary>
        public IntPtr GetExternalTexturePtr()
        {
            IntPtr texturePtr = IntPtr.Zero;
            GetNativeTexture(ref texturePtr); // Native call

            // Dimensions
            GetVideoDimensions(ref _width, ref _height);

            return texturePtr;
        }

        /// <summary>
        /// To be called in Update method by parent MonoBehaviour.
        /// </summary>
        public void Update()
        {
            // Hands the plugin's render function to Unity's render thread with event id 1, every
            // frame and before queued events are handled.
            GL.IssuePluginEvent(OnUnityPlayerRender(), 1); // Plugin update

            // Holding the lock while draining stops the callback from changing the list mid-loop;
            // handlers therefore run with the lock held.
            lock (_events)
            {
                for (int i = 0; i < _events.Count; i++)
                {
                    if (_events[i] != null)
                    {
                        // Size entries carry no action; their stored width and height go to
                        // VideoSizeChanged instead.
                        if (_events[i] is IOSSizeEvent)
                        {
                            IOSSizeEvent e = (IOSSizeEvent)_events[i];
                            VideoSizeChanged(e.videoSize[0], e.videoSize[1]);
                        }
                        else if (_events[i] != null)
                        {
                            // Invokes the delegate captured when the event was queued.
                            _events[i].action();
                        }
                    }
                }
                // Emptying after the loop makes each queued event fire once.
                _events.Clear();
            }
        }

        public void Pause()
        {
            PauseVideo();
        }

        public void Play()
        {
            PlayVideo();
        }

        /// <summary>
        /// Subtitle cues are cleared under the callback's lock before playback stops.
        /// </summary>
        public void ReleasePlayer()
        {
            if (_subtitleItems != null)
            {
                lock (_events) _subtitleItems.Clear();
            }
            StopVideo();
        }

        public void SeekToPosition(uint time)
        {
            // Milliseconds to seconds as a double, keeping the fraction: 90500 gives 90.5.
            Seek(time / 1000.0);
        }

        public void SetTexturePtr(IntPtr texturePtr, int width, int height)
        {
            SetNativeTexture(texturePtr);
        }

        public void SetAudio2DMix(float left, float right)
        {
            SetAudioMix(left, right);
        }

        /// <summary>
        /// Rebuilds the cue list from the plugin: clears it, asks for the count, then copies each
        /// cue's text and times in index order. CallBackNative calls this under the queue lock; a
        /// count of zero leaves the list empty.
        /// </summary>
        public void LoadSubtitles()
        {
            _subtitleItems.Clear(); // Clear the array before new load
            int cnt = GetSubtitleCount();
            double timeStart = 0, timeEnd = 0;
            long dmy_size = 0;
            for (int i = 0; i < cnt; i++)
            {
                // A fresh buffer with capacity for 2048 characters is made for each cue, since the
                // plugin writes the caption text into it.
                StringBuilder buffer = new StringBuilder(2048);
                GetSubtitleItem(i, buffer, ref dmy_size, ref timeStart, ref timeEnd);
                SubtitleItem item = new SubtitleItem(buffer.ToString(), timeStart, timeEnd);
                _subtitleItems.Add(item);
            }
        }

        /// <summary>
        /// Raises SubArrived on every call while a cue covers the position, not only when the cue
        /// changes; SubCleared fires only on the first call after that stops. Example with a 10–12
        /// s cue: positions 11, 11.5, 13, 14 give SubArrived, SubArrived, SubCleared, then nothing.
        /// </summary>
        public void UpdateSubtitles()
        {
            SubtitleItem current;
            // The same lock as CallBackNative, which refills the list on SUBTITLES_LOADED.
            lock (_events) current = GetCurrentSubtitle();

            if (current != null)
            {
                SubArrived(current.Caption);
            }
            else if (_previousSubtitleItem != null)
            {
                SubCleared();
            }

            // Storing the result is what limits SubCleared to one call per gap between cues.
            _previousSubtitleItem = current;
        }

        /// <summary>
        /// Linear scan that returns the first cue whose half-open range [TimeStart, TimeEnd) holds
        /// the position; at 12.0 a 10–12 s cue no longer matches, and overlapping cues resolve to
        /// the earlier one in the list.
        /// </summary>
        SubtitleItem GetCurrentSubtitle()
        {
            if (_subtitleItems.Count == 0)
            {
                return null;
            }
            foreach (SubtitleItem item in _subtitleItems)
            {
                if (item.TimeStart <= _currentPosition && _currentPosition < item.TimeEnd)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// A negative id is stored as CurrentSubsID, opens nothing and clears the captions. An id
        /// past the list is ignored.
        /// </summary>
        public void SetSubtitles(int id)
        {
            if (_currentMovie == null)
                return;
            if (id < _currentMovie.Subtitles.Count)
                _currentMovie.CurrentSubsID = id;

            if (id >= 0 && id < _currentMovie.Subtitles.Count)
            {
                // Passes the track's URL with its Text as the language argument; the cue list
                // itself is refilled by the SUBTITLES_LOADED callback.
                OpenSubtitleURL(_currentMovie.Subtitles[id].SubtitleURL, _currentMovie.Subtitles[id].Text);
            }
            else if (id < 0)
            {
                lock (_events) _subtitleItems.Clear();
            }
        }
        #endregion

        #region Native Calls

        public void CallBackDebugNative(string msg)
        {
            CustomDebug.Trace("[Native C++] : " + msg);
        }

        /// <summary>
        /// Marks the method for AOT builds so the plugin can call it; because it is static, it
        /// reaches the player only through instance.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(NativeCallbackDelegate))]
        public static void CallBackNative(int evt, int errorCode, String errorMsg)
        {
            // Every case runs under the queue lock, including the subtitle reload, which therefore
            // cannot overlap the read in UpdateSubtitles.
            lock (instance._events)
            {
                switch (evt)
                {
                    case (int)PlayBackEvents.VIDEO_LOADED:
                        CustomDebug.Trace("[iOSMoviePlayer] VIDEO_LOADED");
                        // Events with no subscribers are dropped rather than queued, and the
                        // delegate is captured now, so a handler added after the event arrives
                        // does not receive it.
                        if (instance.MovieLoaded != null)
                            instance._events.Add(new IOSEvent(instance.MovieLoaded));
                        break;
                    case (int)PlayBackEvents.READY:
                        CustomDebug.Trace("[iOSMoviePlayer] READY");
                        if (instance.MovieReady != null)
                            instance._events.Add(new IOSEvent(instance.MovieReady));
                        break;
                    case (int)PlayBackEvents.BUFFERING:
                        CustomDebug.Trace("[iOSMoviePlayer] BUFFERING");
                        if (instance.MovieBuffering != null)
                            instance._events.Add(new IOSEvent(instance.MovieBuffering));
                        break;
                    case (int)PlayBackEvents.VIDEO_ENDED:
                        CustomDebug.Trace("[iOSMoviePlayer] VIDEO_ENDED");
                        if (instance.MovieEnded != null)
                            instance._events.Add(new IOSEvent(instance.MovieEnded));
                        break;
                    case (int)PlayBackEvents.SEEK_ENDED:
                        CustomDebug.Trace("[iOSMoviePlayer] SEEK_ENDED");
                        if (instance.MovieSeekEnded != null)
                            instance._events.Add(new IOSEvent(instance.MovieSeekEnded));
                        break;
                    case (int)PlayBackEvents.ERROR:
                        CustomDebug.Trace("[iOSMoviePlayer] ERROR");
                        // The lambda captures this copy along with errorCode and errorMsg, so the
                        // Error object is built only when Update runs it.
                        Action<Error> movieError = instance.MovieError;
                        if (movieError != null)
                            instance._events.Add(new IOSEvent(() => movieError(new Error(errorCode.ToString(), errorMsg))));
                        break;
                    case (int)PlayBackEvents.VIDEO_SIZE_CHANGED:
                        CustomDebug.Trace("[iOSMoviePlayer] VIDEO_SIZE_CHANGED");
                        if (instance.VideoSizeChanged != null)
                        {
                            // Dimensions are read at callback time, also updating the cache, and
                            // queued as a size entry.
                            uint[] size = instance.GetDimensions();
                            instance._events.Add(new IOSSizeEvent(size));
                        }
                        break;

                    // Subtitles
                    case (int)PlayBackEvents.SUBTITLES_LOADED:
                        CustomDebug.Trace("[iOSMoviePlayer] SUBTITLES_LOADED");
                        // Handled immediately instead of being queued, and raises no public event.
                        instance.LoadSubtitles();
                        break;

                    case (int)PlayBackEvents.TEXTURE_RELEASE:
                        CustomDebug.Trace("[iOSMoviePlayer] TEXTURE_RELEASE");
                        if (instance.TextureRelease != null)
                            instance._events.Add(new IOSEvent(instance.TextureRelease));
                        break;
                }
            }
        }
        #endregion

        public bool IsPlaying()
        {
            return IsPlayingVideo();
        }

        public void Shutdown()
        {
        }

        public DataModel.Movie GetCurrentMovie()
        {
            return _currentMovie;
        }

        public void GetLocalTrackInfos()
        {
        }

        /// <summary>
        /// Only records the track id on the movie; it is used the next time LoadMovie opens local
        /// DRM content.
        /// </summary>
        public void SetTrack(int trackID)
        {
            if (_currentMovie != null)
            {
                _currentMovie.CurrentTrackID = trackID;
            }
        }

        public void GetLocalMovieInfos()
        {
        }
    }

    /// <summary>
    /// Queue entry that holds a video size instead of an action; Update picks it out by its type.
    /// </summary>
    class IOSSizeEvent : IOSEvent
    {
        /// <summary>
        /// Two values, width then height, as GetDimensions returns them.
        /// </summary>
        public uint[] videoSize;

        public IOSSizeEvent(uint[] videoSize)
            : base(null)
        {
            this.videoSize = videoSize;
        }
    }
}
