/*
 * Windows IMoviePlayer that drives a native playback library through P/Invoke. The constructor
 * registers CallBackNative with the library and keeps its delegate alive. That callback only turns
 * playback codes into entries on a locked queue. Update, called by the owner once per frame, takes
 * at most one entry per call, raises the matching C# event and then issues the library's render
 * event. LoadMovie and SetTrack open video and subtitle URLs. GetLocalMovieInfos rebuilds the
 * movie's subtitle and audio lists from the library's track names. The current movie and the
 * language-change flag are static, so every instance shares them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using System.Text;

using BRITENEX.Utils;
using BRITENEX.DataModel;

namespace BRITENEX.MoviePlayer
{

    public class WinMoviePlayer : IMoviePlayer
    {

        /// <summary>
        /// The library reports the event code as a PlayBackEvents value, plus an error code and a
        /// string that carries either an error message or caption text.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NativeCallbackDelegate(int evt, int errorCode, String errorMsg);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void NativeDebugCallbackDelegate(String msg);

        /// <summary>
        /// Every import targets the same native library, and string arguments are passed as UTF-16
        /// (LPWStr).
        /// </summary>
        [DllImport("JalsavexPlayer")]
        static extern int Player_OpenVideoURL([MarshalAs(UnmanagedType.LPWStr)] string videoUrl);

        [DllImport("JalsavexPlayer")]
        static extern int Player_AddSubtitlesURL([MarshalAs(UnmanagedType.LPWStr)] string subtitlesUrl);

        [DllImport("JalsavexPlayer")]
        static extern void Player_GetNativeTexture(ref System.IntPtr texturePtr);

        [DllImport("JalsavexPlayer")]
        static extern void Player_SetNativeTexture(System.IntPtr texturePtr);

        /// <summary>
        /// Returns the render callback that Update passes to GL.IssuePluginEvent, so the library's
        /// rendering runs on Unity's render thread.
        /// </summary>
        [DllImport("JalsavexPlayer")]
        static extern System.IntPtr OnUnityPlayerRender();

        /// <summary>
        /// Fills _width and _height when it is called from GetExternalTexturePtr or from the
        /// size-change callback.
        /// </summary>
        [DllImport("JalsavexPlayer")]
        static extern int Player_GetVideoDimensions(ref int width, ref int height);
        [DllImport("JalsavexPlayer")]
        static extern void Player_PlayVideo();

        [DllImport("JalsavexPlayer")]
        static extern void Player_PauseVideo();

        [DllImport("JalsavexPlayer")]
        static extern void Player_StopVideo();

        [DllImport("JalsavexPlayer")]
        static extern bool Player_IsPlayingVideo();

        [DllImport("JalsavexPlayer")]
        static extern void Player_SetPlayWhenReady(bool playWhenReady);

        [DllImport("JalsavexPlayer")]
        static extern void Player_GetCurrentTime(ref double position);

        [DllImport("JalsavexPlayer")]
        static extern void Player_GetDuration(ref double duration);

        [DllImport("JalsavexPlayer")]
        static extern void Player_Seek(double position);
        [DllImport("JalsavexPlayer")]
        public static extern void Player_SetStereoVolume(float left, float right);

        [DllImport("JalsavexPlayer")]
        public static extern void Player_SetVolume(float volume);

        [DllImport("JalsavexPlayer")]
        public static extern void Player_SetPlayerCallBack(IntPtr fp);

        [DllImport("JalsavexPlayer")]
        public static extern void Player_SetDebugCallBack(IntPtr fp);

        [DllImport("JalsavexPlayer")]
        public static extern int Player_GetTrackCount(int trackType, ref int trackCount);

        /// <summary>
        /// The library writes the name into the caller's StringBuilder; the callers here give it a
        /// capacity of 1024 characters.
        /// </summary>
        [DllImport("JalsavexPlayer")]
        public static extern int Player_GetTrackName(int trackType, int trackIndex,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder trackName);

        [DllImport("JalsavexPlayer")]
        public static extern int Player_SetActiveTrack(int trackType, int trackIndex);

        /// <summary>
        /// SetHeadOrientation passes attitude, heading and bank into these three parameters, in
        /// that order.
        /// </summary>
        [DllImport("JalsavexPlayer")]
        public static extern void Player_SetAudioOrientation(float yaw, float pitch, float roll);
       

        //Movie Player events
        public event Action MovieLoaded;
        public event Action MovieSeekEnded;
        public event Action MovieEnded;
        public event Action MovieBuffering;
        public event Action MovieReady;
        public event Action SubCleared;
        public event Action<Error> MovieError;
        public event Action<string> SubArrived;
        public event Action<uint, uint> VideoSizeChanged;
        public event Action TextureRelease;
        /// <summary>
        /// CallBackNative fills this queue and Update drains it; both lock the queue object itself,
        /// so the callback and Update can run on different threads.
        /// </summary>
        Queue<WinEvent> _events = new Queue<WinEvent>();

        public WinMoviePlayer()
        {

            // The GCHandle keeps the delegate reachable while the library holds its function
            // pointer; if the delegate were collected, a later callback would jump into freed
            // code.
            NativeCallbackDelegate method_nativecallback = new NativeCallbackDelegate(CallBackNative);
            _handleNativeCallback = System.Runtime.InteropServices.GCHandle.Alloc(method_nativecallback);
            _intptr_NativeCallback_delegate = Marshal.GetFunctionPointerForDelegate(method_nativecallback);
            Player_SetPlayerCallBack(_intptr_NativeCallback_delegate);
            // The debug callback, which forwards library log lines, is registered only when
            // running in the Windows editor.
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                NativeDebugCallbackDelegate method_nativeDebugcallback = new NativeDebugCallbackDelegate(CallBackDebugNative);
                _handleNativeDebugCallback = System.Runtime.InteropServices.GCHandle.Alloc(method_nativeDebugcallback);
                _intptr_NativeDebugCallback_delegate = Marshal.GetFunctionPointerForDelegate(method_nativeDebugcallback);
                Player_SetDebugCallBack(_intptr_NativeDebugCallback_delegate);
            }
        }

        /// <summary>
        /// Frees the handles that kept the callback delegates alive; IsAllocated guards the debug
        /// handle, which exists only in the editor.
        /// </summary>
        ~WinMoviePlayer()
        {
            if (_handleNativeCallback.IsAllocated)
            {
                _handleNativeCallback.Free();
            }
            if (_handleNativeDebugCallback.IsAllocated)
            {
                _handleNativeDebugCallback.Free();
            }
        }

        /// <summary>
        /// The body is an iterator, so it runs on the first MoveNext and not at the call. A null
        /// argument replays the current movie, and a null current movie with no argument throws at
        /// that point.
        /// </summary>
        public IEnumerator LoadMovie(Movie movie = null)
        {
            Debug.Log("[WinMoviePlayer]: LoadMovie");
            if (_currentMovie == null && movie == null)
            {
                throw new NullReferenceException("[WinMoviePlayer] _currentMovie and movie are not defined !");
            }
            else if ((_currentMovie != movie) && movie != null)
            {
                _currentMovie = movie;
            }
            // A movie still open is stopped first, so its end is not raised over the new one.
            ReleasePlayer();
            // Cleared after the release so the next ReleasePlayer stops playback again.
            _isReleased = false;
            CustomDebug.Trace(string.Format("Load new movie : {0}", _currentMovie.CurrentVideo.URL), CustomDebug.DebugFormat.LOG);
            // Set before the URL is opened so playback begins as soon as the library is ready.
            Player_SetPlayWhenReady(true);
            Player_OpenVideoURL(_currentMovie.CurrentVideo.URL);
            // Each subtitle URL is added only after the video is opened.
            foreach (Subtitle subtitle in _currentMovie.Subtitles)
            {
                Player_AddSubtitlesURL(subtitle.SubtitleURL);
            }
            yield return null;
        }

        public uint GetDuration()
        {
            double _duration = 0;
            Player_GetDuration(ref _duration);
            // The cast drops the fraction: a duration of 125.9 returns 125. GetPosition truncates
            // the same way.
            return (uint)_duration;
        }

        public uint GetPosition()
        {
            double _position = 0;
            Player_GetCurrentTime(ref _position);
            return (uint)_position;
        }

        public uint[] GetDimensions()
        {
            // Returns the cached size from the last GetExternalTexturePtr or size-change callback,
            // so it is 0 x 0 before either has run.
            return new uint[] { (uint)_width, (uint)_height };
        }

        public void SetAudioGeneral(float volume)
        {
            Player_SetVolume(volume);
        }

        public void SetAudio2DMix(float left, float right)
        {
            Player_SetVolume(left);
        }

        public void SetHeadOrientation(Quaternion q)
        {
            // Converts the quaternion to three Euler angles in radians, with atan2 in ±π and asin
            // in ±π/2. Identity (0,0,0,1) gives all zeros. A 90° turn about Y, (0, 0.707, 0,
            // 0.707), gives bank = atan2(1, 0) = π/2 and heading = attitude = 0.
            float bank = Mathf.Atan2(2 * q.y * q.w + 2 * q.x * q.z, 1 - 2 * q.y * q.y - 2 * q.z * q.z);
            float heading = Mathf.Atan2(2 * q.x * q.w + 2 * q.y * q.z, 1 - 2 * q.x * q.x - 2 * q.z * q.z);
            float attitude = Mathf.Asin(2 * q.x * q.y + 2 * q.z * q.w);
            Player_SetAudioOrientation(attitude, heading, bank);
        }

        public IntPtr GetExternalTexturePtr()
        {
            IntPtr texturePtr = System.IntPtr.Zero;
            // Also refreshes the cached size, so GetDimensions matches the texture after this
            // call.
            Player_GetNativeTexture(ref texturePtr);
            Player_GetVideoDimensions(ref _width, ref _height);
            return texturePtr;
        }

        /// <summary>
        /// At most one queued event is handled per call, so a burst of callbacks is delivered over
        /// several frames in arrival order. Handlers run after the lock is released.
        /// </summary>
        public void Update()
        {
            WinEvent ev = null;
            lock (_events)
            {
                if (_events.Count > 0)
                {
                    ev = _events.Dequeue();
                }
            }
            // The size and error entries are tested first because their action is null; running
            // ev.action() on them would throw.
            if (ev is WinSizeEvent)
            {
                var size = (WinSizeEvent)ev;
                CustomDebug.Trace("[WinMoviePlayer] Video size changed : " + size.videoSize[0] + " x " + size.videoSize[1], CustomDebug.DebugFormat.LOG);
                // A size with a zero side is logged but not raised.
                if(size.videoSize[0] > 0 && size.videoSize[1] > 0)
                {
                    VideoSizeChanged?.Invoke(size.videoSize[0], size.videoSize[1]);
                }
            }
            else if (ev is WinErrorEvent)
            {
                var error = (WinErrorEvent)ev;
                MovieError?.Invoke(error.videoError);
            }
            else if (ev != null)
            {
                ev.action();
            }
            // Issued on every call, whether or not an event was handled, with event id 1.
            GL.IssuePluginEvent(OnUnityPlayerRender(), 1);
        }

        public void Pause()
        {
            Player_PauseVideo();
        }

        public void Play()
        {
            Player_PlayVideo();
        }

        public void ReleasePlayer()
        {
            // Stops playback only once until LoadMovie clears the flag, so Shutdown after a
            // release does nothing.
            if (_isReleased)
            {
                return;
            }
            _isReleased = true;
            Player_StopVideo();
        }

        public void SeekToPosition(uint time)
        {
            // The uint is widened to double, in the same units that GetPosition reads back.
            Player_Seek(time);
        }

        public void SetTexturePtr(IntPtr texturePtr, int width, int height)
        {
            // Only the pointer reaches the library; width and height are not passed on.
            Player_SetNativeTexture(texturePtr);
        }

        /// <summary>
        /// The values must match the codes the library sends as evt; a code with no case is dropped
        /// by the switch in CallBackNative.
        /// </summary>
        public enum PlayBackEvents
        {
            VIDEO_LOADED = 0x00,
            VIDEO_ENDED = 0x01,
            SEEK_ENDED = 0x02,
            ERROR = 0x03,
            READY = 0x04,
            BUFFERING = 0x05,
            VIDEO_SIZE_CHANGED = 0x06,
            SUBTITLES_LOADED = 0x07,
            TEXTURE_RELEASE = 0x08,
        }

        public void CallBackDebugNative(String msg)
        {
            CustomDebug.Trace("[Native C++] : " + msg, CustomDebug.DebugFormat.LOG);
        }
        /// <summary>
        /// Runs on whichever thread the library calls from and only queues work. Each case queues
        /// an entry only if its event has subscribers at that moment, and it captures that delegate
        /// value, so handlers added before Update runs are not called for it.
        /// </summary>
        public void CallBackNative(int evt, int errorCode, String errorMsg)
        {
            lock (_events)
            {
                switch ((PlayBackEvents)evt)
                {
                    case PlayBackEvents.VIDEO_LOADED:
                        if (MovieLoaded != null)
                        {
                                CustomDebug.Trace("VIDEO LOADED", CustomDebug.DebugFormat.LOG);
                                _events.Enqueue(new WinEvent(MovieLoaded));
                        }
                        break;
                    case PlayBackEvents.READY:
                        if (MovieReady != null)
                        {
                                CustomDebug.Trace("VIDEO READY", CustomDebug.DebugFormat.LOG);
                                // The movie's stored caption track is reapplied right here in the
                                // callback, before MovieReady is queued, and only when MovieReady
                                // has subscribers.
                                SetSubtitles(_currentMovie.CurrentSubsID);
                                _events.Enqueue(new WinEvent(MovieReady));
                        }
                        break;
                    case PlayBackEvents.BUFFERING:
                        if (MovieBuffering != null)
                        {

                                CustomDebug.Trace("VIDEO BUFFERING", CustomDebug.DebugFormat.LOG);
                                _events.Enqueue(new WinEvent(MovieBuffering));
 
                        }
                        break;
                    case PlayBackEvents.VIDEO_SIZE_CHANGED:
                        if (VideoSizeChanged != null)
                        {
                            CustomDebug.Trace("VIDEO SIZE CHANGED", CustomDebug.DebugFormat.LOG);
                            // The size is read inside the callback, so the queued entry holds the
                            // size at the time of the change and not at dequeue.
                            Player_GetVideoDimensions(ref _width, ref _height);
                            uint[] videoSize = GetDimensions();
                            _events.Enqueue(new WinSizeEvent(videoSize));
                        }
                        break;
                    case PlayBackEvents.ERROR:
                        if (MovieError != null)
                        {
                                CustomDebug.Trace("VIDEO ERROR", CustomDebug.DebugFormat.LOG);
                                _events.Enqueue(new WinErrorEvent(new Error(errorCode.ToString(), errorMsg)));

                        }
                        break;
                    case PlayBackEvents.VIDEO_ENDED:
                        if (MovieEnded != null)
                        {
                            // The first VIDEO_ENDED after SetTrack reopens a stream is not raised;
                            // the flag is then cleared whether or not anyone listens.
                            if(!_isChangingLanguage)
                            {
                                CustomDebug.Trace("VIDEO ENDED", CustomDebug.DebugFormat.LOG);
                                _events.Enqueue(new WinEvent(MovieEnded));
                            }                          
                        }
                        _isChangingLanguage = false;
                            break;
                    case PlayBackEvents.SEEK_ENDED:
                        if (MovieSeekEnded != null)
                        {
                                _events.Enqueue(new WinEvent(MovieSeekEnded));
                        }
                        break;
                    case PlayBackEvents.SUBTITLES_LOADED:
                        // The plugin sends the caption line that is due, or an empty one once it ends.
                        Action<string> subArrived = SubArrived;
                        // An empty or null string raises SubCleared; any other text is passed to
                        // SubArrived.
                        if (string.IsNullOrEmpty(errorMsg) && SubCleared != null)
                        {
                            _events.Enqueue(new WinEvent(SubCleared));
                        }
                        else if (!string.IsNullOrEmpty(errorMsg) && subArrived != null)
                        {
                            _events.Enqueue(new WinEvent(() => subArrived(errorMsg)));
                        }
                        break;
                    case PlayBackEvents.TEXTURE_RELEASE:
                        if (TextureRelease != null)
                        {
                            CustomDebug.Trace("TEXTURE RELEASE", CustomDebug.DebugFormat.LOG);
                            _events.Enqueue(new WinEvent(TextureRelease));
                        }
                        break;
                }
            }
        }

        public bool IsPlaying()
        {
            return Player_IsPlayingVideo();
        }

        public void SetSubtitles(int subsId)
        {
            _currentMovie.CurrentSubsID = subsId;
            // The same index is written to the movie; GetLocalMovieInfos stores -1 there.
            Player_SetActiveTrack((int)TrackType.CAPTION, subsId);
        }

        public void Shutdown()
        {
            ReleasePlayer();
        }

        public Movie GetCurrentMovie()
        {
            return _currentMovie;
        }

        public void GetLocalTrackInfos()
        {
        }

        /// <summary>
        /// Stores the new index first. A non-local movie is reopened from CurrentVideo's URL with
        /// all its subtitles, and _isChangingLanguage hides the next VIDEO_ENDED. A local movie
        /// switches the audio track in place by index.
        /// </summary>
        public void SetTrack(int id)
        {
            _currentMovie.CurrentTrackID = id;
            if (!_currentMovie.IsLocal)
            {
                _isChangingLanguage = true;
                Player_OpenVideoURL(_currentMovie.CurrentVideo.URL);
                foreach (Subtitle subtitle in _currentMovie.Subtitles)
                {
                    Player_AddSubtitlesURL(subtitle.SubtitleURL);
                }
            }
            else
            {
                Player_SetActiveTrack((int)TrackType.AUDIO, id);
            }
        }

        /// <summary>
        /// Rebuilds the movie's subtitle list from the library's caption track names. With at least
        /// two audio tracks it also replaces the movie's videos with one entry per audio track.
        /// </summary>
        public void GetLocalMovieInfos()
        {
            int subtitleCount = 0;
            Player_GetTrackCount((int)TrackType.CAPTION, ref subtitleCount);
            List<Subtitle> subtitles = new List<Subtitle>();
            for (int i = 0; i < subtitleCount; i++)
            {
                StringBuilder trackName = new StringBuilder(1024);
                Player_GetTrackName((int)TrackType.CAPTION, i, trackName);
                string name = trackName.ToString();
                // Strips the track prefix and brackets: "Track 2 - [English]" becomes "[English]"
                // and then "English". A blank result becomes "Track 2" and "Disable" becomes
                // "NONE".
                name = name.Replace("Track " + i + " - ", "");
                name = name.Replace("Track " + i, "");
                name = name.Replace("[", "");
                name = name.Replace("]", "");
                if (name.Trim().Length == 0)
                {
                    name = "Track " + i;
                }
                else if (name.Equals("Disable"))
                {
                    name = "NONE";
                }
                subtitles.Add(new Subtitle() { Text = name });
            }
            _currentMovie.Subtitles = subtitles;
            // No caption track is selected after the rebuild.
            _currentMovie.CurrentSubsID = -1;

            int audioCount = 0;
            Player_GetTrackCount((int)TrackType.AUDIO, ref audioCount);
            // With fewer than two audio tracks the method returns here, and the subtitle list
            // above has already been replaced.
            if (audioCount < 2)
            {
                Debug.LogError("[WinMoviePlayer] Error: no audio track found.");
                return;
            }

            Video currentVideo = _currentMovie.CurrentVideo;
            VideoFormat format = currentVideo.VideoFormat;
            string url = currentVideo.URL;
            // The file name without its extension is stripped as well: for a URL ending
            // "film.mp4", "film - Track 1 - [fr]" becomes "Track 1 - [fr]", then "[fr]", then
            // "fr".
            string fileName = System.IO.Path.GetFileNameWithoutExtension(url);
            List<Video> videos = new List<Video>();
            for (int i = 0; i < audioCount; i++)
            {
                StringBuilder trackName = new StringBuilder(1024);
                Player_GetTrackName((int)TrackType.AUDIO, i, trackName);
                string name = trackName.ToString();
                name = name.Replace(fileName + " - ", "");
                name = name.Replace("Track " + i + " - ", "");
                name = name.Replace("Track " + i, "");
                name = name.Replace("[", "");
                name = name.Replace("]", "");
                if (name.Trim().Length == 0)
                {
                    name = "Track " + i;
                }
                else if (name.Equals("Disable"))
                {
                    name = "NONE";
                }
                // Every entry shares the current URL and format, uses the track index as ID and
                // uses the cleaned name as both Text and LanguageCode.
                videos.Add(new Video() { ID = i, Text = name, LanguageCode = name, URL = url, VideoFormat = format });
            }
            _currentMovie.Videos = videos;
            // Index 1 always exists here, because fewer than two tracks returned above.
            _currentMovie.CurrentTrackID = 1;
        }

        /// <summary>
        /// A plain entry holds the action Update runs; the subclasses pass null and carry data that
        /// Update raises through the matching event.
        /// </summary>
        internal class WinEvent
        {
            public Action action;

            public WinEvent(Action action)
            {
                this.action = action;
            }
        }

        internal class WinSizeEvent : WinEvent
        {
            public uint[] videoSize;

            public WinSizeEvent(uint[] videoSize) : base(null)
            {
                this.videoSize = videoSize;
            }
        }

        internal class WinErrorEvent : WinEvent
        {
            public Error videoError;

            public WinErrorEvent(Error videoError) : base(null)
            {
                this.videoError = videoError;
            }
        }

        /// <summary>
        /// The values must match the track type codes the library expects in the track calls.
        /// </summary>
        enum TrackType
        {
            UNKNOWN = 0x00,
            AUDIO = 0x01,
            VIDEO = 0x02,
            CAPTION = 0x03,
        }

        private bool _isReleased;
        private int _width, _height;
        private GCHandle _handleNativeCallback;
        private System.IntPtr _intptr_NativeCallback_delegate;

        /// <summary>
        /// Static, so every instance reads and writes the same movie, including CallBackNative on
        /// READY.
        /// </summary>
        private static Movie _currentMovie;
        private static bool _isChangingLanguage;

        private GCHandle _handleNativeDebugCallback;
        private System.IntPtr _intptr_NativeDebugCallback_delegate;
    }
}
