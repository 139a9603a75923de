// Stand-in for the phone's video player, the Java class com/jalsavex/vr/unity/ExoPlayerBridge that ExoAndroidMoviePlayer creates through the
// Java bridge: it plays through the JalsavexPlayer stand-in (stubs/native: MP4 header, clock, tracks, WebVTT subtitles) and tells its listener
// what the phone's player would. Its playback thread is a hidden object's Update; nothing is decoded or drawn.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace com.jalsavex.vr.unity
{
    public class ExoPlayerBridge
    {
        // The listener's playback states, and the JalsavexPlayer stand-in's events and track types.
        const int StateBuffering = 2, StateReady = 3, StateEnded = 4;
        enum Native { Loaded, Ended, SeekEnded, Error, Ready, Buffering, SizeChanged, Subtitle }
        const int Audio = 1, Text = 3;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void NativeCallback(int evt, int code, string msg);

        [DllImport("JalsavexPlayer")] static extern int Player_OpenVideoURL([MarshalAs(UnmanagedType.LPWStr)] string url);
        [DllImport("JalsavexPlayer")] static extern int Player_AddSubtitlesURL([MarshalAs(UnmanagedType.LPWStr)] string url);
        [DllImport("JalsavexPlayer")] static extern void Player_SetPlayerCallBack(IntPtr fp);
        [DllImport("JalsavexPlayer")] static extern void Player_SetPlayWhenReady(bool playWhenReady);
        [DllImport("JalsavexPlayer")] static extern void Player_PlayVideo();
        [DllImport("JalsavexPlayer")] static extern void Player_PauseVideo();
        [DllImport("JalsavexPlayer")] static extern void Player_StopVideo();
        [DllImport("JalsavexPlayer")] static extern bool Player_IsPlayingVideo();
        [DllImport("JalsavexPlayer")] static extern void Player_Seek(double position);
        [DllImport("JalsavexPlayer")] static extern void Player_GetCurrentTime(ref double position);
        [DllImport("JalsavexPlayer")] static extern void Player_GetDuration(ref double duration);
        [DllImport("JalsavexPlayer")] static extern int Player_GetVideoDimensions(ref int width, ref int height);
        [DllImport("JalsavexPlayer")] static extern int Player_GetTrackCount(int type, ref int count);
        [DllImport("JalsavexPlayer")] static extern int Player_GetTrackName(int type, int index, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder name);
        [DllImport("JalsavexPlayer")] static extern int Player_SetActiveTrack(int type, int index);

        static readonly NativeCallback Callback = OnNative;
        static ExoPlayerBridge _current;
        static PlaybackThread _thread;

        AndroidJavaProxy _listener;
        string _url;
        bool _playWhenReady;
        readonly List<string> _subtitles = new List<string>();

        public ExoPlayerBridge(object activity) { }

        public void setOnPlayerListener(AndroidJavaProxy listener) => _listener = listener;
        public void addSubtitles(string url) => _subtitles.Add(url);
        public void clearSubtitles() => _subtitles.Clear();
        public void setMediaUrl(string url) => _url = url;
        public void playWhenReady(bool play) { _playWhenReady = play; Player_SetPlayWhenReady(play); }
        public void setSimplePlayer(IntPtr surface) => preparePlayer(true);

        // Buffering, then the media's header is read: loaded and sized at once, ready on the playback thread's next turn.
        public void preparePlayer(bool resetPosition)
        {
            _current = this;
            if (_thread == null)
            {
                var holder = new GameObject("ExoPlayerBridge stand-in");
                Object.DontDestroyOnLoad(holder);
                _thread = holder.AddComponent<PlaybackThread>();
            }
            Player_SetPlayerCallBack(Marshal.GetFunctionPointerForDelegate(Callback));
            _listener.Call("onStateChanged", _playWhenReady, StateBuffering);
            if (Player_OpenVideoURL(_url) == 0)
                foreach (var url in _subtitles) Player_AddSubtitlesURL(url);
        }

        public void releasePlayer() => Player_StopVideo();
        public void play() => Player_PlayVideo();
        public void pause() => Player_PauseVideo();
        public bool isPlaying() => Player_IsPlayingVideo();
        public void seekTo(long position) => Player_Seek(position);
        public long getCurrentPosition() { double ms = 0; Player_GetCurrentTime(ref ms); return (long)ms; }
        public long getDuration() { double ms = 0; Player_GetDuration(ref ms); return (long)ms; }
        public int getVideoWidth() { int w = 0, h = 0; Player_GetVideoDimensions(ref w, ref h); return w; }
        public int getVideoHeight() { int w = 0, h = 0; Player_GetVideoDimensions(ref w, ref h); return h; }

        // The JalsavexPlayer stand-in lists a "Disable" entry first among audio tracks; the phone's player lists only the tracks.
        public void setTextTrack(int index) => Player_SetActiveTrack(Text, index);
        public void setAudioTrack(int index) => Player_SetActiveTrack(Audio, index + 1);
        public int getTextTrackCount() { int n = 0; Player_GetTrackCount(Text, ref n); return n; }
        public int getAudioTrackCount() { int n = 0; Player_GetTrackCount(Audio, ref n); return Math.Max(0, n - 1); }
        public string getTrackInfo(int type, int index)
        {
            var name = new StringBuilder(1024);
            Player_GetTrackName(type, type == Audio ? index + 1 : index, name);
            return name.ToString();
        }

        static void OnNative(int evt, int code, string msg)
        {
            var listener = _current._listener;
            switch ((Native)evt)
            {
                case Native.Loaded: listener.Call("onPlayerReady", true); break;
                case Native.SizeChanged: listener.Call("onVideoSizeChanged", _current.getVideoWidth(), _current.getVideoHeight(), 0, 1f); break;
                case Native.Ready: listener.Call("onStateChanged", _current._playWhenReady, StateReady); break;
                case Native.Ended: listener.Call("onStateChanged", _current._playWhenReady, StateEnded); break;
                case Native.SeekEnded: listener.Call("onSeekEnd"); break;
                case Native.Error: listener.Call("onError", msg); break;
                case Native.Subtitle:
                    if (msg == "") listener.Call("onClearCues");
                    else listener.Call("onDrawCues", msg, "ALIGN_CENTER", 0f, 0, 0, 0.5f, 1, 1f);
                    break;
            }
        }

        // The player's own thread: each frame lets the JalsavexPlayer stand-in raise what is due (ready, ended, subtitle lines).
        sealed class PlaybackThread : MonoBehaviour
        {
            void Update() => Player_IsPlayingVideo();
        }
    }
}
