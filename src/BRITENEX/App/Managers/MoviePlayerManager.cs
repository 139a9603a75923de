using System;
using System.Collections;
using BRITENEX.DataModel;
using BRITENEX.MoviePlayer;
using UnityEngine;
using UnityEngine.Events;
using BRITENEX.App.SceneryManagement;
using BRITENEX.App.UI;
using BRITENEX.Utils;

namespace BRITENEX.App.Managers
{
    /// <summary>
    /// Manager of the global MoviePlayer.
    /// </summary>
    public sealed class MoviePlayerManager : Singleton<MoviePlayerManager>
    {
        #region Types
        /// <summary>
        /// Kind of program currently playing.
        /// </summary>
        public enum EventType
        {
            /// <summary>
            /// No VOD or LIVE program is playing
            /// </summary>
            NONE,
            /// <summary>
            /// VOD program is playing
            /// </summary>
            VOD,
            /// <summary>
            /// LIVE program is playing
            /// </summary>
            LIVE
        }
        #endregion

        #region Fields
        // Name of the shader property that accepts a dynamic Texture.
        private const string SHADERPROP_DYNAMIC_TEX = "_DynamicTex";

        // Behaviour managing
        private MoviePlayerBehaviour _moviePlayerBhv;

        // Indicator telling us if the current VOD program is in 360 format. 
        private bool _is360Video = false;

        // Indicator telling us if the current VOD program is in 180 format.
        private bool _is180Video = false;

        // Last displayed scenery 
        private Scenery _lastScenery = Scenery.NONE;

        // Textures
        [SerializeField] private Texture2D _blackTexture = null;

        // Light dimming coroutine.
        private Coroutine _lightDimmingCoroutine;
        #endregion

        #region Public properties and fields

        // Events
        [HideInInspector] public EventType CurrentEventType = EventType.NONE;
        [HideInInspector] public string CurrentEventID = string.Empty;
        [HideInInspector] public UnityEvent OnPlayEvent = new UnityEvent();
        [HideInInspector] public UnityEvent OnPauseEvent = new UnityEvent();
        [HideInInspector] public UnityEvent OnMovieStopEvent = new UnityEvent();
        [HideInInspector] public UnityEvent OnMovieBufferingEvent = new UnityEvent();
        [HideInInspector] public UnityEvent OnMovieReadyEvent = new UnityEvent();
        [HideInInspector] public UnityEvent OnMovieLoadedEvent = new UnityEvent();
        [HideInInspector] public UnityEvent OnMovieStartLoadingEvent = new UnityEvent();
        [HideInInspector] public UnityEvent OnClearSubtitlesEvent = new UnityEvent();
        [HideInInspector] public MoviePlayerBehaviour.IdEvent OnSubtitlesChangedEvent = new MoviePlayerBehaviour.IdEvent();
        [HideInInspector] public MoviePlayerBehaviour.IdEvent OnLanguageChangedEvent = new MoviePlayerBehaviour.IdEvent();
        [HideInInspector] public MoviePlayerBehaviour.SeekEvent OnSeekEvent = new MoviePlayerBehaviour.SeekEvent();
        [HideInInspector] public MoviePlayerBehaviour.SeekEvent OnSeekEndedEvent = new MoviePlayerBehaviour.SeekEvent();
        [HideInInspector] public MoviePlayerBehaviour.SeekEvent OnDurationEvent = new MoviePlayerBehaviour.SeekEvent();
        [HideInInspector] public MoviePlayerBehaviour.SubEvent OnSubtitleEvent = new MoviePlayerBehaviour.SubEvent();
        [HideInInspector] public MoviePlayerBehaviour.ScreenChangeEvent OnVideoChangedEvent = new MoviePlayerBehaviour.ScreenChangeEvent();
        /// <summary>
        /// NonSerialized instead of HideInInspector, so Unity never serialises or replaces this
        /// event.
        /// </summary>
        [NonSerialized] public MoviePlayerBehaviour.ErrorEvent OnErrorEvent = new MoviePlayerBehaviour.ErrorEvent();
        #endregion

        #region Properties
        /// <summary>
        /// Gets the Movie Player texture (if available)
        /// </summary>
        public Texture2D MoviePlayerTexture { get { return _moviePlayerBhv ? _moviePlayerBhv.MoviePlayerTexture : null; } }

        /// <summary>
        /// Gets a value indicating that the Movie Player is playing
        /// </summary>
        public bool IsPlaying { get { return _moviePlayerBhv && _moviePlayerBhv.IsPlaying; } }

        /// <summary>
        /// Gets a value indicating that the Movie Player loaded a Movie
        /// </summary>
        public bool IsLoaded { get { return _moviePlayerBhv && _moviePlayerBhv.IsLoaded; } }

        /// <summary>
        /// Gets the current reading position of the Movie (if available)
        /// </summary>
        public uint CurrentPosition { get { return _moviePlayerBhv ? _moviePlayerBhv.CurrentPosition : 0; } }

        /// <summary>
        /// Gets the Duration of the Movie (if available)
        /// </summary>
        public uint Duration { get { return _moviePlayerBhv ? _moviePlayerBhv.Duration : 0; } }
        #endregion

        #region Behaviour and Components


        /// <summary>
        /// Sets behaviour attributes
        /// </summary>
        private void Awake()
        {
            // An empty string means no event is selected.
            CurrentEventID = string.Empty;

            // SET BEHAVIOUR PLAYER REFERENCE
            _moviePlayerBhv = GetComponent<MoviePlayerBehaviour>();
        }

        private void Start()
        {
            // Shaders sampling the shared texture show black until a movie delivers frames.
            Shader.SetGlobalTexture(SHADERPROP_DYNAMIC_TEX, _blackTexture);
        }

        private void OnEnable()
        {
            // SET BEHAVIOUR PLAYER REFERENCE
            _moviePlayerBhv = _moviePlayerBhv ?? FindObjectOfType<MoviePlayerBehaviour>();
            if (!_moviePlayerBhv)
            {
                enabled = false;
                return;
            }

            // LINK EVENTS
            _moviePlayerBhv.OnMovieStartLoadingEvent.AddListener(OnMovieStartLoading);
            _moviePlayerBhv.OnMovieLoadedEvent.AddListener(OnMovieLoaded);
            _moviePlayerBhv.OnMovieReadyEvent.AddListener(OnMovieReady);
            _moviePlayerBhv.OnMovieBufferingEvent.AddListener(OnMovieBuffering);
            _moviePlayerBhv.OnMovieStopEvent.AddListener(OnMovieStop);
            _moviePlayerBhv.OnPauseEvent.AddListener(OnPause);
            _moviePlayerBhv.OnPlayEvent.AddListener(OnPlay);
            _moviePlayerBhv.OnSeekEvent.AddListener(OnSeek);
            _moviePlayerBhv.OnSeekEndedEvent.AddListener(OnSeekEnded);
            _moviePlayerBhv.OnDurationEvent.AddListener(OnDuration);
            _moviePlayerBhv.OnSubtitleEvent.AddListener(OnSubtitle);
            _moviePlayerBhv.OnClearSubtitlesEvent.AddListener(OnClearSubtitles);
            _moviePlayerBhv.OnErrorEvent.AddListener(OnError);
            _moviePlayerBhv.OnLanguageChangedEvent.AddListener(OnLanguageChanged);
            _moviePlayerBhv.OnSubtitlesChangedEvent.AddListener(OnSubtitlesChanged);
            _moviePlayerBhv.OnVideoChangedEvent.AddListener(OnVideoChanged);
        }

        private void OnDisable()
        {
            if (_moviePlayerBhv)
            {
                // UNLINK EVENTS
                _moviePlayerBhv.OnMovieStartLoadingEvent.RemoveListener(OnMovieStartLoading);
                _moviePlayerBhv.OnMovieLoadedEvent.RemoveListener(OnMovieLoaded);
                _moviePlayerBhv.OnMovieReadyEvent.RemoveListener(OnMovieReady);
                _moviePlayerBhv.OnMovieBufferingEvent.RemoveListener(OnMovieBuffering);
                _moviePlayerBhv.OnMovieStopEvent.RemoveListener(OnMovieStop);
                _moviePlayerBhv.OnPauseEvent.RemoveListener(OnPause);
                _moviePlayerBhv.OnPlayEvent.RemoveListener(OnPlay);
                _moviePlayerBhv.OnSeekEvent.RemoveListener(OnSeek);
                _moviePlayerBhv.OnSeekEndedEvent.RemoveListener(OnSeekEnded);
                _moviePlayerBhv.OnDurationEvent.RemoveListener(OnDuration);
                _moviePlayerBhv.OnSubtitleEvent.RemoveListener(OnSubtitle);
                _moviePlayerBhv.OnClearSubtitlesEvent.RemoveListener(OnClearSubtitles);
                _moviePlayerBhv.OnErrorEvent.RemoveListener(OnError);
                _moviePlayerBhv.OnLanguageChangedEvent.RemoveListener(OnLanguageChanged);
                _moviePlayerBhv.OnSubtitlesChangedEvent.RemoveListener(OnSubtitlesChanged);
                _moviePlayerBhv.OnVideoChangedEvent.RemoveListener(OnVideoChanged);
            }
        }

        /// <summary>
        /// Invoked when the movie is loaded and ready for playback
        /// </summary>
        private void OnMovieLoaded()
        {
            // The player texture may be created only once loading finishes, so the global shader
            // texture is rebound here and again on ready.
            Shader.SetGlobalTexture(SHADERPROP_DYNAMIC_TEX, MoviePlayerTexture);

            if (OnMovieLoadedEvent != null)
            {
                OnMovieLoadedEvent.Invoke();
            }
        }

        /// <summary>
        /// Invoked whe the movie is ready, and will be played.
        /// </summary>
        private void OnMovieReady()
        {
            Shader.SetGlobalTexture(SHADERPROP_DYNAMIC_TEX, MoviePlayerTexture);

            if (OnMovieReadyEvent != null)
            {
                OnMovieReadyEvent.Invoke();
            }
        }

        /// <summary>
        /// Invoked when the movie starts loading
        /// </summary>
        private void OnMovieStartLoading()
        {
            // SET THE TEXTURE OF THE PLAYER AS THE DYNAMIC TEXTURE.
            Shader.SetGlobalTexture(SHADERPROP_DYNAMIC_TEX, _blackTexture);

            if (OnMovieStartLoadingEvent != null)
            {
                OnMovieStartLoadingEvent.Invoke();
            }
        }

        /// <summary>
        /// Invoked when the movie buffers for whatever reason.
        /// </summary>
        private void OnMovieBuffering()
        {
            if (OnMovieBufferingEvent != null)
            {
                OnMovieBufferingEvent.Invoke();
            }
        }

        /// <summary>
        /// Invoked when the movie stops.
        /// (Also called when the movie suddenly stopped BECAUSE of an error).
        /// </summary>
        private void OnMovieStop()
        {
            // SET THE DYNAMIC TEXTURE TO BLACK.
            Shader.SetGlobalTexture(SHADERPROP_DYNAMIC_TEX, _blackTexture);

            // A pending dimming coroutine would otherwise load the movie after it was stopped.
            if (_lightDimmingCoroutine != null)
            {
                StopCoroutine(_lightDimmingCoroutine);
            }

            // SWITCH IF NEEDED TO DEFAULT SCENERY
            if (_is360Video || _is180Video)
            {
                RestoreStandardScenery(() => {
                    if (OnMovieStopEvent != null)
                        OnMovieStopEvent.Invoke();
                });
                return;
            }

            if (OnMovieStopEvent != null)
            {
                OnMovieStopEvent.Invoke();
            }
        }

        /// <summary>
        /// Invoked when the movie paused
        /// </summary>
        private void OnPause()
        {
            if (OnPauseEvent != null)
            {
                OnPauseEvent.Invoke();
            }
        }

        /// <summary>
        /// Invoked when the movie begins playback
        /// </summary>
        private void OnPlay()
        {
            if (OnPlayEvent != null)
            {
                OnPlayEvent.Invoke();
            }
        }

        /// <summary>
        /// Invoked when a seek is asked
        /// (This is not called if the movie stops automatically because read chunk is empty)
        /// </summary>
        /// <param name="position">Position of the seek (un ms)</param>
        private void OnSeek(uint position)
        {
            if (OnSeekEvent != null)
            {
                OnSeekEvent.Invoke(position);
            }
        }

        /// <summary>
        /// Invoked when an ask is finished
        /// </summary>
        /// <param name="position"></param>
        private void OnSeekEnded(uint position)
        {
            if(OnSeekEndedEvent != null)
            {
                OnSeekEndedEvent.Invoke(position);
            }
        }

        /// <summary>
        /// Invoked when the stream changes (happens on quality update)
        /// </summary>
        /// <param name="width">New texture width</param>
        /// <param name="height">New texture height</param>
        /// <param name="format">New texture format</param>
        private void OnVideoChanged(uint width, uint height, VideoFormat format)
        {
            // In this case, the MoviePlayerTexture is recreated and we have to apply the changes.
            Shader.SetGlobalTexture(SHADERPROP_DYNAMIC_TEX, MoviePlayerTexture);

            if (OnVideoChangedEvent != null)
            {
                OnVideoChangedEvent.Invoke(width, height, format);
            }
        }

        /// <summary>
        /// Invoked when duration is available
        /// </summary>
        /// <param name="duration">Duration in ms</param>
        private void OnDuration(uint duration)
        {
            if (OnDurationEvent != null)
            {
                OnDurationEvent.Invoke(duration);
            }
        }

        /// <summary>
        /// Invoked when a new subtitle occurs
        /// </summary>
        /// <param name="sub">New current subtitle</param>
        private void OnSubtitle(string sub)
        {
            if (OnSubtitleEvent != null)
            {
                OnSubtitleEvent.Invoke(sub);
            }
        }

        /// <summary>
        /// Invoked when subtitles must be cleared (!= empty)
        /// </summary>
        private void OnClearSubtitles()
        {
            if (OnClearSubtitlesEvent != null)
            {
                OnClearSubtitlesEvent.Invoke();
            }
        }

        /// <summary>
        /// Invoked when an error occurs.
        /// The player will stop automatically and OnMovieStopEvent will be Invoked.
        /// </summary>
        /// <param name="err"></param>
        private void OnError(Error err)
        {
            // Also stops a pending load, since an error ends playback.
            if (_lightDimmingCoroutine != null)
            {
                StopCoroutine(_lightDimmingCoroutine);
            }

            if (OnErrorEvent != null)
            {
                OnErrorEvent.Invoke(err);
            }
        }

        /// <summary>
        /// Invoked when audios tracks changes.
        /// </summary>
        /// <param name="lang"></param>
        private void OnLanguageChanged(int lang)
        {
            if (OnLanguageChangedEvent != null)
            {
                OnLanguageChangedEvent.Invoke(lang);
            }
        }

        /// <summary>
        /// Invoked when subtitles tracks changes.
        /// </summary>
        /// <param name="sub"></param>
        private void OnSubtitlesChanged(int sub)
        {
            if (OnSubtitlesChangedEvent != null)
            {
                OnSubtitlesChangedEvent.Invoke(sub);
            }
        }
        #endregion

        #region Public methods
        public void SwtichTo360Playback(System.Action callback = null)
        {
            // Only calls back when already in 360 mode, so the fade and scene load happen once per
            // switch.
            if (_is360Video) { if (callback != null) { callback(); } return; }
            _is360Video = true;
            _is180Video = false;
            Singleton<UISceneManager>.Instance.IsVisible = false;
            // Save current scenery state
            if (Singleton<SceneryManager>.Instance.CurrentScenery != Scenery.ONEEIGHTY
                && Singleton<SceneryManager>.Instance.CurrentScenery != Scenery.THREESIXTY)
            {
                _lastScenery = Singleton<SceneryManager>.Instance.CurrentScenery;
            }
            // The scenery loads only once the fade to black finishes, hiding the swap. The
            // listener is added before IsVisible starts the fade so it cannot miss the event.
            Singleton<CameraManager>.Instance.CameraFader.OnFadeFinished.AddListener(() =>
            {
                // Change scenery
                Singleton<SceneryManager>.Instance.LoadScenery(Scenery.THREESIXTY, () =>
                {
                    if (callback != null) { callback(); }
                    Singleton<CameraManager>.Instance.CameraFader.IsVisible = false;
                    Singleton<UISceneManager>.Instance.IsVisible = true;
                    
                    // Unloads the 360 scene a frame later if playback changed away from 360 during
                    // the load.
                    StartCoroutine(WaitForThreeSixtyScene());
                });
            });
            Singleton<CameraManager>.Instance.CameraFader.IsVisible = true;
        }

        public void SwitchTo180Playback(System.Action callback = null)
        {
            if (_is180Video) { if (callback != null) { callback(); } return; }
            _is180Video = true;
            _is360Video = false;
            Singleton<UISceneManager>.Instance.IsVisible = false;
            // Save current scenery state
            if (Singleton<SceneryManager>.Instance.CurrentScenery != Scenery.ONEEIGHTY
                && Singleton<SceneryManager>.Instance.CurrentScenery != Scenery.THREESIXTY)
            {
                _lastScenery = Singleton<SceneryManager>.Instance.CurrentScenery;
            }
            Singleton<CameraManager>.Instance.CameraFader.OnFadeFinished.AddListener(() =>
            {
                // Change scenery
                Singleton<SceneryManager>.Instance.LoadScenery(Scenery.ONEEIGHTY, () =>
                {
                    if (callback != null) { callback(); }
                    Singleton<CameraManager>.Instance.CameraFader.IsVisible = false;
                    Singleton<UISceneManager>.Instance.IsVisible = true;

                    // Same check as for 360: the 180 scene is unloaded if another mode was chosen
                    // meanwhile.
                    StartCoroutine(WaitForOneEightyScene());
                });
            });
            Singleton<CameraManager>.Instance.CameraFader.IsVisible = true;
        }

        public void RestoreStandardScenery(System.Action callback = null)
        {
            // Nothing to restore unless a surround mode is flagged and a surround scene is really
            // current.
            if (!_is180Video && !_is360Video) { return; }
            if (Singleton<SceneryManager>.Instance.CurrentScenery != Scenery.ONEEIGHTY
                && Singleton<SceneryManager>.Instance.CurrentScenery != Scenery.THREESIXTY)
            {
                return;
            }
            Singleton<UISceneManager>.Instance.IsVisible = false;
            Singleton<CameraManager>.Instance.CameraFader.OnFadeFinished.AddListener(() =>
            {
                // Change scenery
                Singleton<SceneryManager>.Instance.LoadScenery(_lastScenery, () =>
                {
                    // Flags are cleared only once the standard scenery has loaded, so a second
                    // call during the fade passes the checks again.
                    _is360Video = false;
                    _is180Video = false;
                    if (callback != null) { callback(); }
                    Singleton<UISceneManager>.Instance.IsVisible = true;
                });
            });
            Singleton<CameraManager>.Instance.CameraFader.IsVisible = true;
        }

        /// <summary>
        /// Loads a movie.
        /// Switches the Movie Player enabled state on.
        /// Switches the scenery state if needed.
        /// </summary>
        /// <param name="movie">Movie data</param>
        /// <param name="startPosition">Starting position (in ms)</param>
        public void LoadMovie(Movie movie, uint startPosition = 0)
        {
            // If a dimming coroutine is still running, stop it.
            if (_lightDimmingCoroutine != null)
            {
                // Only one pending load can run; a new request cancels the previous dimming and
                // load.
                StopCoroutine(_lightDimmingCoroutine);
            }

            // Start new coroutine
            _lightDimmingCoroutine = StartCoroutine(WaitForLightDimming(movie, startPosition));
        }

        /// <summary>
        /// Plays the movie
        /// </summary>
        public void Play()
        {
            if (!_moviePlayerBhv) { return; }

            _moviePlayerBhv.Play();
        }

        /// <summary>
        /// Pauses the movie
        /// </summary>
        public void Pause()
        {
            if (!_moviePlayerBhv) { return; }

            _moviePlayerBhv.Pause();
        }

        /// <summary>
        /// Switches playing/paused state of the movie
        /// </summary>
        public void PlayPause()
        {
            if (!_moviePlayerBhv) { return; }

            _moviePlayerBhv.PlayPause();
        }

        /// <summary>
        /// Restarts movie
        /// </summary>
        public void RestartMovie()
        {
            if (_lightDimmingCoroutine != null)
            {
                StopCoroutine(_lightDimmingCoroutine);
            }

            if (!_moviePlayerBhv) { return; }

            _moviePlayerBhv.RestartMovie();
        }

        /// <summary>
        /// Set a seek position
        /// </summary>
        /// <param name="position"></param>
        public void SeekTo(uint position)
        {
            if (!_moviePlayerBhv) { return; }

            _moviePlayerBhv.SeekTo(position);
        }

        /// <summary>
        /// Sets camera pose to the movieplayer for audio spatialization
        /// </summary>
        /// <param name="pose"></param>
        public void SetHeadOrientation(Quaternion pose)
        {
            if (!_moviePlayerBhv) { return; }

            _moviePlayerBhv.SetHeadOrientation(pose);
        }

        /// <summary>
        /// Tells if the media supports audio spatialization
        /// </summary>
        /// <returns></returns>
        public bool IsAudioSpatializationSupported()
        {
            return _moviePlayerBhv.IsAudioSpatializationSupported();
        }

        /// <summary>
        /// Sets audio volume of the movie (between 0 and 1)
        /// </summary>
        /// <param name="gain"></param>
        public void SetVolume(float gain)
        {
            if (!_moviePlayerBhv) { return; }

            _moviePlayerBhv.SetAudioVolume(gain);
        }

        /// <summary>
        /// Specifies subtitles track
        /// </summary>
        /// <param name="sub"></param>
        public void SetSubtitles(int sub)
        {
            if (!_moviePlayerBhv) { return; }

            _moviePlayerBhv.SetSubtitles(sub);
        }

        /// <summary>
        /// Specifies video quality
        /// </summary>
        /// <param name="id"></param>
        public void SetTrack(int id)
        {
            // Changing track cancels any load still waiting on the light dimming.
            if (_lightDimmingCoroutine != null)
            {
                StopCoroutine(_lightDimmingCoroutine);
            }

            if (!_moviePlayerBhv) { return; }

            _moviePlayerBhv.SetTrack(id);
        }

        /// <summary>
        /// Gets current reading movie
        /// </summary>
        /// <returns></returns>
        public Movie GetCurrentMovie()
        {
            // Get current movie if MoviePlayerBehaviour is available
            return _moviePlayerBhv ? _moviePlayerBhv.GetCurrentMovie() : null;
        }

        /// <summary>
        /// Get movie dimensions of current movie.
        /// </summary>
        /// <returns></returns>
        public uint[] GetCurrentDimensions()
        {
            // Get dimensions if MoviePlayerBehaviour is available
            return _moviePlayerBhv ? _moviePlayerBhv.GetCurrentDimensions() : new uint[] { 0, 0 };
        }

        public void ReleasePlayer()
        {
            // If a dimming coroutine is still running, stop it.
            if (_lightDimmingCoroutine != null)
            {
                StopCoroutine(_lightDimmingCoroutine);
            }

            if (!_moviePlayerBhv) { return; }
            _moviePlayerBhv.ReleasePlayer();
        }

        #endregion

        #region Coroutine methods
        /// <summary>
        /// Wait for a single frame so that the Threesixty scene effectively loads.
        /// </summary>
        /// <returns></returns>
        private IEnumerator WaitForThreeSixtyScene()
        {
            yield return null;

            if (!_is360Video)
            {
                Singleton<SceneryManager>.Instance.UnLoadScenery(Scenery.THREESIXTY);
            }
        }

        /// <summary>
        /// Wait for a single frame so that the Oneeighty scene effectively loads.
        /// </summary>
        /// <returns></returns>
        private IEnumerator WaitForOneEightyScene()
        {
            yield return null;

            if (!_is180Video)
            {
                Singleton<SceneryManager>.Instance.UnLoadScenery(Scenery.ONEEIGHTY);
            }
        }

        /// <summary>
        /// Dims the room, waits, then loads the movie, switching scenery first for spherical (360)
        /// or dome (180) video. Spherical is checked first, so it wins when a video has both flags.
        /// </summary>
        private IEnumerator WaitForLightDimming(Movie movie, uint startPosition)
        {
            // wait for a single frame, guarantee that any Update of the behaviour
            // is not executed in the middle of a frame.
            yield return null;

            _moviePlayerBhv = _moviePlayerBhv ?? FindObjectOfType<MoviePlayerBehaviour>();
            if (!_moviePlayerBhv)
            {
                yield break;
            }

            // DIM LIGHTS
            SceneryLightManager sceneryLightManager = FindObjectOfType<SceneryLightManager>();
            if (sceneryLightManager != null)
            {
                // Waits the same 2 seconds the dimming is given, so the movie starts in a dark
                // room; with no light manager it loads at once.
                sceneryLightManager.SwitchLightOff(2f);
                yield return new WaitForSeconds(2f);
            }

            // LOAD MOVIE
            try
            {
                // Load movie with a scenery switch.
                if (movie.CurrentVideo != null && movie.CurrentVideo.HasFlag(VideoFormat.FRR_SPHERICAL_360))
                {
                    SwtichTo360Playback(() =>
                    {
                        // For surround videos, loading starts inside the scenery callback, after
                        // the new scene has loaded behind the fade.
                        _moviePlayerBhv.LoadMovie(movie, startPosition);
                    });
                }
                else if (movie.CurrentVideo != null && movie.CurrentVideo.HasFlag(VideoFormat.FRR_SPHERICAL_180))
                {
                    SwitchTo180Playback(() =>
                    {
                        _moviePlayerBhv.LoadMovie(movie, startPosition);
                    });
                }
                // Load movie without a scenery switch.
                else
                {
                    _moviePlayerBhv.LoadMovie(movie, startPosition);
                }
            }
            catch (Exception)
            {
                // Only exceptions thrown synchronously are caught; those raised later inside
                // scenery callbacks are not.
                if (OnErrorEvent != null)
                {
                    OnErrorEvent.Invoke(new Error("0", "Failed to load movie !"));
                }
            }
        }
        #endregion
    }
}
