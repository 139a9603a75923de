/*
 * Declares what every video backend must offer. Callers load a Movie through a coroutine, then
 * play, pause, seek and choose tracks and subtitles through calls. The backend reports loading,
 * buffering, readiness, end, errors, subtitle text and size changes back through events.
 */
using System;
using System.Collections;
using BRITENEX.DataModel;

namespace BRITENEX.MoviePlayer
{
    /// <summary>
    /// A platform video backend driven from the main thread by MoviePlayerBehaviour. Times are in
    /// milliseconds.
    /// </summary>
    public interface IMoviePlayer
    {
        event Action MovieLoaded;
        event Action MovieSeekEnded;
        event Action MovieEnded;
        event Action MovieBuffering;
        event Action MovieReady;
        event Action<string> SubArrived;
        event Action SubCleared;
        event Action<Error> MovieError;
        event Action<uint, uint> VideoSizeChanged;
        event Action TextureRelease;

        void SetTexturePtr(IntPtr texturePtr, int width, int height);
        void Update();
        Movie GetCurrentMovie();
        void GetLocalMovieInfos();
        uint[] GetDimensions();
        uint GetDuration();
        uint GetPosition();
        bool IsPlaying();
        /// <summary>
        /// Returns an IEnumerator for the caller to run as a coroutine; the movie may be left out,
        /// which passes null.
        /// </summary>
        IEnumerator LoadMovie(Movie movie = null);
        void Play();
        void Pause();
        void SeekToPosition(uint time);
        void SetAudio2DMix(float left, float right);
        void SetSubtitles(int subsId);
        void SetTrack(int id);
        void ReleasePlayer();
    }
}
