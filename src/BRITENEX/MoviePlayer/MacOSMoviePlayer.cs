/*
 * Controls a native macOS video plugin library through P/Invoke and turns its callbacks into the
 * public playback events. The constructor keeps a delegate to the static CallBackNative and
 * registers its pointer with the plugin. Callbacks only append to a locked queue. Update, called
 * once per frame, issues the plugin's render event and drains that queue so handlers run inside
 * it. Durations, positions and seeks are converted between the plugin's seconds and the
 * milliseconds exposed here. Subtitle cues are copied from the plugin when it reports them loaded
 * and matched against the position last read by GetPosition.
 */
using BRITENEX.DataModel;
using BRITENEX.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace BRITENEX.MoviePlayer
{
    public class MacOSMoviePlayer : IMoviePlayer
    {
        #region Native callback

        /// <summary>
        /// Values the plugin sends as the first callback argument; CallBackNative switches on them,
        /// so they must match the plugin's numbering, and unknown codes fall through the switch and
        /// are ignored.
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
        /// Callback shape: an event code, plus an error code and message that only the ERROR case
        /// uses.
        /// </summary>
        public delegate void NativeCallbackDelegate(int evt, int errorCode, String errorMsg);

        /// <summary>
        /// Pointer made from _nativeDelegate and passed to SetPlayerCallBack in the constructor.
        /// </summary>
        private IntPtr _functPtrNativeCallbackDelegate;
        /// <summary>
        /// Kept so the delegate behind the pointer given to the plugin is not collected.
        /// </summary>
        private NativeCallbackDelegate _nativeDelegate;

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

        #region Native methods

        /// <summary>
        /// Every import below resolves against the same native plugin library, using the entry
        /// point named in its attribute.
        /// </summary>
        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "OpenVideoURL")]
        private static extern int OpenVideoURL([MarshalAs(UnmanagedType.LPStr)] String videoUrl);

        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "OpenVideoURLWithTrack")]
        private static extern int OpenVideoURLWithTrack([MarshalAs(UnmanagedType.LPStr)] String videoUrl, int trackID);

        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "GetNativeTexture")]
        private static extern void GetNativeTexture(ref IntPtr texturePtr);

        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "SetNativeTexture")]
        private static extern void SetNativeTexture(IntPtr texturePtr);

        /// <summary>
        /// Used by the three-argument SetTexturePtr, which passes the target size along with the
        /// texture handle.
        /// </summary>
        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "SetNativeTextureWithDimensions")]
        private static extern void SetNativeTextureWithDimensions(IntPtr texturePtr, int width, int height);

        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "OnUnityPlayerRender")]
        private static extern IntPtr OnUnityPlayerRender();

        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "GetVideoDimensions")]
        private static extern int GetVideoDimensions(ref int width, ref int height);

        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "PlayVideo")]
        private static extern void PlayVideo();

        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "PauseVideo")]
        private static extern void PauseVideo();

        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "StopVideo")]
        private static extern void StopVideo();

        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "IsPlayingVideo")]
        private static extern bool IsPlayingVideo();

        /// <summary>
        /// Position, and duration below, are returned in seconds through the ref argument.
        /// </summary>
        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "GetCurrentTime")]
        private static extern void GetCurrentTime(ref double position);

        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "GetDuration")]
        private static extern void GetDuration(ref double duration);

        /// <summary>
        /// Expects seconds; SeekToPosition converts from milliseconds.
        /// </summary>
        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "Seek")]
        private static extern void Seek(double position);

        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "SetAudioMix")]
        private static extern void SetAudioMix(float left, float right);

        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "SetPlayerCallBack")]
        private static extern void SetPlayerCallBack(IntPtr fp);

        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "GetSubtitleCount")]
        private static extern int GetSubtitleCount();

        /// <summary>
        /// Writes cue n's text into buffer and its start and end times, in seconds, into the refs.
        /// </summary>
        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "GetSubtitleItem")]
        private static extern void GetSubtitleItem(int n, StringBuilder buffer, ref long size, ref double timeStart, ref double timeEnd);

        [DllImport("CNMRUnityExtensionOSX", EntryPoint = "OpenSubtitleURL")]
        private static extern void OpenSubtitleURL(string url, string language);

        #endregion
        #region Properties

        /// <summary>
        /// Cached video size, written by GetDimensions and GetExternalTexturePtr.
        /// </summary>
        int _width;
        int _height;
        /// <summary>
        /// Cues of the selected subtitle track. Reloads from CallBackNative, clears in
        /// ReleasePlayer and SetSubtitles, and the read in UpdateSubtitles all hold the _events
        /// lock.
        /// </summary>
        List<SubtitleItem> _subtitleItems = new List<SubtitleItem>();
        /// <summary>
        /// Cue found on the previous UpdateSubtitles call; compared against so SubCleared is raised
        /// once when captions end.
        /// </summary>
        SubtitleItem _previousSubtitleItem;

        #endregion
        #region Variables

        /// <summary>
        /// Position in seconds from the last GetPosition call; subtitle matching reads it rather
        /// than querying the plugin.
        /// </summary>
        private double _currentPosition;

        /// <summary>
        /// The same list object is the lock used by CallBackNative, Update and the subtitle
        /// methods.
        /// </summary>
        private List<MacOSEvent> _events; // All the events received other than by player callback are stored in this queue.
        #endregion
        #region Singleton

        /// <summary>
        /// Static, so it is shared across player instances and survives recreating the player.
        /// </summary>
        private static DataModel.Movie _currentMovie; // Current movie being played.
        /// <summary>
        /// Lets the static callback reach a player; each constructor replaces it, so the newest
        /// player receives all callbacks.
        /// </summary>
        private static MacOSMoviePlayer instance;        

        #endregion
        /// <summary>
        /// Order matters: instance and the queue exist before the pointer is registered, so a
        /// callback arriving right away finds both.
        /// </summary>
        public MacOSMoviePlayer()
        {
            instance = this;
            _events = new List<MacOSEvent>();
            // Set player bridge
            _nativeDelegate = CallBackNative;
            // Produces the unmanaged function pointer the plugin stores and calls.
            this._functPtrNativeCallbackDelegate = Marshal.GetFunctionPointerForDelegate(_nativeDelegate);

            SetPlayerCallBack(_functPtrNativeCallbackDelegate);
        }

        #region Public methods

        /// <summary>
        /// Seconds to milliseconds with truncation: 7.0009 s gives 7000.
        /// </summary>
        public uint GetDuration()
        {
            double duration = 0;
            GetDuration(ref duration);
            return (uint)(duration * 1000);
        }

        /// <summary>
        /// The position also lands in _currentPosition in seconds, so subtitle matching uses
        /// whatever this call last returned.
        /// </summary>
        public uint GetPosition()
        {
            GetCurrentTime(ref _currentPosition);
            return (uint)(_currentPosition * 1000);
        }

        /// <summary>
        /// Refreshes the cached width and height and returns them as {width, height}.
        /// </summary>
        public uint[] GetDimensions()
        {
            GetVideoDimensions(ref _width, ref _height);
            return new uint[] { (uint)_width, (uint)_height };
        }

        /// <summary>
        /// Coroutine: the plugin open call runs on the first step and the coroutine ends on the
        /// next; whether loading succeeded is reported later through callback events.
        /// </summary>
        public System.Collections.IEnumerator LoadMovie(DataModel.Movie movie = null)
        {
            // Passing null or the same movie keeps the stored one, so a call without arguments
            // reopens the current movie.
            if (_currentMovie != movie && movie != null)
            {
                _currentMovie = movie;
            }

            CustomDebug.Trace(String.Format("Load new movie : {0}", _currentMovie.CurrentVideo.URL));
            // Local DRM content is opened with CurrentTrackID; all other content by URL only.
            if (_currentMovie.IsLocal && _currentMovie.IsDRM == true)
                OpenVideoURLWithTrack(_currentMovie.CurrentVideo.URL, _currentMovie.CurrentTrackID);
            else
                OpenVideoURL(_currentMovie.CurrentVideo.URL);

            yield return null;
        }

        /// <summary>
        /// Returns the plugin's texture handle and, in the same call, refreshes the cached
        /// dimensions.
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
            // Schedules the plugin's render function on Unity's render thread with event id 1 each
            // frame, before queued events are dispatched.
            GL.IssuePluginEvent(OnUnityPlayerRender(), 1); // Plugin update

            // The lock is held for the whole drain, so a callback cannot add entries mid-loop;
            // handlers run while the lock is held.
            lock (_events)
            {
                for (int i = 0; i < _events.Count; i++)
                {
                    if (_events[i] != null)
                    {
                        // Size entries were created with no action; their width and height are
                        // passed to VideoSizeChanged instead.
                        if (_events[i] is MacOSSizeEvent)
                        {
                            MacOSSizeEvent e = (MacOSSizeEvent)_events[i];
                            VideoSizeChanged(e.videoSize[0], e.videoSize[1]);
                        }
                        else if (_events[i] != null)
                        {
                            // Calls the delegate that was captured when the callback queued this
                            // entry.
                            _events[i].action();
                        }
                    }
                }
                // Clearing after dispatch means each entry is delivered once.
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
        /// Captions are cleared too, so none of this film shows over the next one.
        /// </summary>
        public void ReleasePlayer()
        {
            // Taken under the callback's lock so a concurrent SUBTITLES_LOADED reload cannot
            // interleave with the clear.
            lock (_events) _subtitleItems.Clear();
            StopVideo();
        }

        public void SeekToPosition(uint time)
        {
            // Divides by 1000.0 so the fraction survives: 1250 ms becomes 1.25 s, where integer
            // division would give 1.
            Seek(time / 1000.0);
        }

        /// <summary>
        /// Passes only the handle; the plugin is not given a size here.
        /// </summary>
        public void SetTexturePtr(IntPtr texturePtr)
        {
            SetNativeTexture(texturePtr);
        }

        // Used in 360
        public void SetTexturePtr(IntPtr texturePtr, int width, int height)
        {
            SetNativeTextureWithDimensions(texturePtr, width, height);
        }

        public void SetAudio2DMix(float left, float right)
        {
            SetAudioMix(left, right);
        }

        /// <summary>
        /// Replaces the cue list with the plugin's current cues: clear, read the count, then fetch
        /// each cue's text and times in index order. CallBackNative calls it while holding the
        /// queue lock; a zero count leaves the list empty.
        /// </summary>
        public void LoadSubtitles()
        {
            _subtitleItems.Clear(); // Clear the array before new load
            int cnt = GetSubtitleCount();
            double timeStart = 0, timeEnd = 0;
            long dmy_size = 0;
            for (int i = 0; i < cnt; i++)
            {
                // New buffer with capacity for 2048 characters per cue, filled by the native call
                // with the caption text.
                StringBuilder buffer = new StringBuilder(2048);
                GetSubtitleItem(i, buffer, ref dmy_size, ref timeStart, ref timeEnd);
                SubtitleItem item = new SubtitleItem(buffer.ToString(), timeStart, timeEnd);
                _subtitleItems.Add(item);
            }
        }

        /// <summary>
        /// SubArrived repeats on every call while a cue covers the position; SubCleared is raised
        /// only on the transition from a cue to none. Example, cue 5–8 s: positions 6, 7, 9, 10
        /// give SubArrived, SubArrived, SubCleared, nothing.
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

            // This assignment is what prevents repeated SubCleared calls between cues.
            _previousSubtitleItem = current;
        }

        /// <summary>
        /// Returns the first cue in list order whose [TimeStart, TimeEnd) range contains the
        /// position, or null; with cue 5–8 s, position 8.0 matches nothing, and with overlapping
        /// cues the earlier entry wins.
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
                // Opens the track's URL with its Text as the language; cues arrive through the
                // SUBTITLES_LOADED callback, which reloads the list.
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
        /// Lets the plugin call this static method in AOT builds; it reaches player state only
        /// through instance.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(NativeCallbackDelegate))]
        public static void CallBackNative(int evt, int errorCode, String errorMsg)
        {
            // All cases run under the queue lock, so the subtitle reload cannot overlap the read
            // in UpdateSubtitles.
            lock (instance._events)
            {
                switch (evt)
                {
                    case (int)PlayBackEvents.VIDEO_LOADED:
                        CustomDebug.Trace("[MacOSMoviePlayer] VIDEO_LOADED");
                        // Nothing is queued when there is no subscriber, and the current delegate
                        // is captured now, so handlers added after the callback miss this event.
                        if (instance.MovieLoaded != null)
                            instance._events.Add(new MacOSEvent(instance.MovieLoaded));
                        break;
                    case (int)PlayBackEvents.READY:
                        CustomDebug.Trace("[MacOSMoviePlayer] READY");
                        if (instance.MovieReady != null)
                            instance._events.Add(new MacOSEvent(instance.MovieReady));
                        break;
                    case (int)PlayBackEvents.BUFFERING:
                        CustomDebug.Trace("[MacOSMoviePlayer] BUFFERING");
                        if (instance.MovieBuffering != null)
                            instance._events.Add(new MacOSEvent(instance.MovieBuffering));
                        break;
                    case (int)PlayBackEvents.VIDEO_ENDED:
                        CustomDebug.Trace("[MacOSMoviePlayer] VIDEO_ENDED");
                        if (instance.MovieEnded != null)
                            instance._events.Add(new MacOSEvent(instance.MovieEnded));
                        break;
                    case (int)PlayBackEvents.SEEK_ENDED:
                        CustomDebug.Trace("[MacOSMoviePlayer] SEEK_ENDED");
                        if (instance.MovieSeekEnded != null)
                            instance._events.Add(new MacOSEvent(instance.MovieSeekEnded));
                        break;
                    case (int)PlayBackEvents.ERROR:
                        CustomDebug.Trace("[MacOSMoviePlayer] ERROR");
                        // Copied so the lambda holds a fixed delegate; the Error is built from the
                        // captured errorCode and errorMsg only when Update runs it.
                        Action<Error> movieError = instance.MovieError;
                        if (movieError != null)
                            instance._events.Add(new MacOSEvent(() => movieError(new Error(errorCode.ToString(), errorMsg))));
                        break;
                    case (int)PlayBackEvents.VIDEO_SIZE_CHANGED:
                        CustomDebug.Trace("[MacOSMoviePlayer] VIDEO_SIZE_CHANGED");
                        if (instance.VideoSizeChanged != null)
                        {
                            // Reads the new size immediately, which also updates the cache, and
                            // queues it as a size entry.
                            uint[] size = instance.GetDimensions();
                            instance._events.Add(new MacOSSizeEvent(size));
                        }
                        break;

                    // Subtitles
                    case (int)PlayBackEvents.SUBTITLES_LOADED:
                        CustomDebug.Trace("[MacOSMoviePlayer] SUBTITLES_LOADED");
                        // The cue list is rebuilt right away under the lock; no public event is
                        // queued for this code.
                        instance.LoadSubtitles();
                        break;

                    case (int)PlayBackEvents.TEXTURE_RELEASE:
                        CustomDebug.Trace("[MacOSMoviePlayer] TEXTURE_RELEASE");
                        if (instance.TextureRelease != null)
                            instance._events.Add(new MacOSEvent(instance.TextureRelease));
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
        /// Stores the track id on the current movie for the next LoadMovie of local DRM content.
        /// </summary>
        public void SetTrack(int trackID)
        {
            _currentMovie.CurrentTrackID = trackID;
        }


        public void GetLocalMovieInfos()
        {
        }

    }

    /// <summary>
    /// Queue entry carrying a video size instead of an action; Update recognizes it by type.
    /// </summary>
    class MacOSSizeEvent : MacOSEvent
    {
        /// <summary>
        /// Width at index 0 and height at index 1, as GetDimensions returns them.
        /// </summary>
        public uint[] videoSize;

        public MacOSSizeEvent(uint[] videoSize)
            : base(null)
        {
            this.videoSize = videoSize;
        }
    }
}
