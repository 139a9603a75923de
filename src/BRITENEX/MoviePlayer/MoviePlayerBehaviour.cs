/*
 * Wraps a platform-specific native movie player in a Unity component and republishes its state as
 * UnityEvents for UI code. Awake picks the implementation for the running platform, gives it a
 * texture pointer where needed and subscribes to its callbacks; those callbacks then drive
 * loading, resizing and release. Public methods such as LoadMovie, Play, Pause and SeekTo forward
 * commands to the implementation and raise matching events. While a poller coroutine runs, it
 * reads the position every half second. IsLoaded, _savedPosition and the poller handle are the
 * shared state that ties loading, seeking and release together.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;


using AOT;



using BRITENEX.DataModel;
using BRITENEX.Utils;

namespace BRITENEX.MoviePlayer {
	public class MoviePlayerBehaviour : MonoBehaviour {

		/// <summary>
		/// Delay in seconds that WaitForClearSubtitles waits before clearing subtitles.
		/// </summary>
		private const float TIME_CL_SUBS = 3f;

		[Tooltip("True if you want to automatically play after a seek without clicking on play button")]
		[SerializeField]
		private bool _playAfterSeek = true;
		
		/// <summary>
		/// Read from the native player once per load in OnMovieLoaded, then used to check the start
		/// position passed to LoadMovie.
		/// </summary>
		public uint Duration { get; private set; }

		/// <summary>
		/// Updated only by the UpdateInfos poller, so it can lag up to 0.5 s and stays frozen while
		/// no poller runs.
		/// </summary>
		public uint CurrentPosition { get; private set; }

		/// <summary>
		/// Asks the native player on every read, so Play and Pause can check the result right after
		/// their call to decide which event to raise.
		/// </summary>
		public bool IsPlaying { get { return _movieplayerImpl != null && _movieplayerImpl.IsPlaying(); } }

		/// <summary>
		/// Set by OnMovieLoaded, and cleared by LoadMovie and by a full ReleasePlayer; it decides
		/// whether ReleasePlayer also raises stop events.
		/// </summary>
		public bool IsLoaded { get; private set; }
	
		[HideInInspector]
		public UnityEvent OnPlayEvent = new UnityEvent();

		[HideInInspector]
		public UnityEvent OnPauseEvent = new UnityEvent();

		[HideInInspector]
		public UnityEvent OnMovieStopEvent = new UnityEvent();

		[HideInInspector]
		public UnityEvent OnMovieBufferingEvent = new UnityEvent();

		[HideInInspector]
		public UnityEvent OnMovieReadyEvent = new UnityEvent();

		[HideInInspector]
		public UnityEvent OnMovieLoadedEvent = new UnityEvent();

		[HideInInspector]
		public UnityEvent OnMovieStartLoadingEvent = new UnityEvent();

		[HideInInspector]
		public UnityEvent OnClearSubtitlesEvent = new UnityEvent();

		/// <summary>
		/// Carries a subtitle or audio track id.
		/// </summary>
		public class IdEvent : UnityEvent<int> { }

		[HideInInspector]
		public IdEvent OnSubtitlesChangedEvent = new IdEvent();

		[HideInInspector]
		public IdEvent OnLanguageChangedEvent = new IdEvent();

		/// <summary>
		/// Carries a position, and is also reused to publish the duration.
		/// </summary>
		public class SeekEvent : UnityEvent<uint> { }

		[HideInInspector]
		public SeekEvent OnSeekEvent = new SeekEvent();
		[HideInInspector]
		public SeekEvent OnSeekEndedEvent = new SeekEvent();
		[HideInInspector]
		public SeekEvent OnDurationEvent = new SeekEvent();

		public class SubEvent : UnityEvent<string> { }

		[HideInInspector]
		public SubEvent OnSubtitleEvent = new SubEvent();

		/// <summary>
		/// Carries width, height and the current video format.
		/// </summary>
		public class ScreenChangeEvent : UnityEvent<uint, uint, VideoFormat> { }

		[HideInInspector]
		public ScreenChangeEvent OnVideoChangedEvent = new ScreenChangeEvent();

		public class ErrorEvent : UnityEvent<Error> { }

		[NonSerialized]
		public ErrorEvent OnErrorEvent = new ErrorEvent();

		/// <summary>
		/// Whatever is serialized here is replaced in Awake on every supported platform.
		/// </summary>
		[SerializeField]
		private IMoviePlayer _movieplayerImpl = null;

		/// <summary>
		/// Starts as a 1x1 placeholder if unset, is replaced by a texture wrapping the native one
		/// in OnVideoSizeChanged, and is destroyed by OnTextureRelease.
		/// </summary>
		public Texture2D MoviePlayerTexture = null;

		/// <summary>
		/// Start position stored by LoadMovie and applied once when loading completes; 0 means no
		/// seek, so a requested start of 0 does nothing extra.
		/// </summary>
		private uint _savedPosition = 0;
		/// <summary>
		/// Handle of the running UpdateInfos coroutine; null means no poller, and Play and
		/// OnMovieLoaded only start one when it is null.
		/// </summary>
		private Coroutine _cUpdateInfos = null;

		// Use this for initialization
		void Awake() {
			CustomDebug.Trace("[Movie Player Behaviour] Movie player Awake", CustomDebug.DebugFormat.LOG);


			switch (Application.platform) {

				case RuntimePlatform.Android:
					CustomDebug.Trace("[Movie Player Behaviour] Initializing Android player [Exoplayer]...", CustomDebug.DebugFormat.LOG);
					_movieplayerImpl = new ExoAndroidMoviePlayer();
					ExoAndroidMoviePlayer androidPlayer = _movieplayerImpl as ExoAndroidMoviePlayer;
					// The GL setup runs as a coroutine on this component, so StopAllCoroutines in
					// OnDestroy also ends it.
					StartCoroutine(androidPlayer.InitGl());
					break;

				// The Windows editor uses the same implementation as UWP.
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.WSAPlayerX64:
					CustomDebug.Trace("[Movie Player Behaviour] Initializing UWP player [Media Foundation]...", CustomDebug.DebugFormat.LOG);
					_movieplayerImpl = new WinMoviePlayer();
					break;
				case RuntimePlatform.WindowsPlayer:
					CustomDebug.Trace("[Movie Player Behaviour] Initializing Windows player [Media Foundation]...", CustomDebug.DebugFormat.LOG);
					_movieplayerImpl = new WinMoviePlayer();
					break;
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					CustomDebug.Trace("[Movie Player Behaviour] Initializing macOS player [AVFoundation]...", CustomDebug.DebugFormat.LOG);
					_movieplayerImpl = new MacOSMoviePlayer();
					break;
				case RuntimePlatform.IPhonePlayer:
					CustomDebug.Trace("[Movie Player Behaviour] Initializing iOS player [AVFoundation]...", CustomDebug.DebugFormat.LOG);
					_movieplayerImpl = new IOSMoviePlayer();
					break;
				default:
					// Throwing here skips the subscriptions below and leaves _movieplayerImpl
					// null, so LoadMovie reports an error event instead of loading.
					throw new UnityException("[Movie Player Behaviour] Platform not supported for playback");
			}

			// The placeholder exists so that a native pointer can be handed to the non-Android
			// players below.
			if (MoviePlayerTexture == null) {
				CustomDebug.Trace("[Movie Player Behaviour] Create a dummy texture (1 * 1)", CustomDebug.DebugFormat.LOG);
				MoviePlayerTexture = new Texture2D(1, 1, TextureFormat.RGBA32, true, false);
			}

			// Android is skipped because its texture comes from GetExternalTexturePtr in
			// OnVideoSizeChanged instead.
			if (!Application.platform.Equals(RuntimePlatform.Android)) {
				IntPtr nativeTexture = MoviePlayerTexture.GetNativeTexturePtr();
				CustomDebug.Trace("[Movie Player Behaviour] Movie Texture id: " + nativeTexture, CustomDebug.DebugFormat.LOG);
				
				_movieplayerImpl.SetTexturePtr(nativeTexture, MoviePlayerTexture.width, MoviePlayerTexture.height);
			}

			// Every subscription here is undone in OnDestroy.
			_movieplayerImpl.MovieLoaded += OnMovieLoaded;
			_movieplayerImpl.MovieSeekEnded += OnMovieSeekEnded;
			_movieplayerImpl.MovieEnded += OnMovieEnded;
			_movieplayerImpl.MovieBuffering += OnMovieBuffering;
			_movieplayerImpl.MovieReady += OnMovieReady;
			_movieplayerImpl.SubArrived += OnSubtitleArrived;
			_movieplayerImpl.SubCleared += OnClearSubtitles;
			_movieplayerImpl.MovieError += OnError;
			_movieplayerImpl.VideoSizeChanged += OnVideoSizeChanged;
			_movieplayerImpl.TextureRelease += OnTextureRelease;
		}

        private void Update() {
            if (_movieplayerImpl == null) {
                return;
            }

            switch (Application.platform) {
                // Always call Update() on iOS as long as there is a valid movie, because the Metal texture is updated in that function (everywhere else, it's the Unity texture).
                case RuntimePlatform.IPhonePlayer:
                    // The cast relies on Awake having created the implementation that matches this
                    // platform.
                    if ((_movieplayerImpl as IOSMoviePlayer).GetExternalTexturePtr() == IntPtr.Zero) {
                        return;
                    }
                    break;
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    // Always call Update() on desktop Mac as long as there is a valid movie, because the OpenGL texture is updated in that function (everywhere else, it's the Unity texture).
                    if ((_movieplayerImpl as MacOSMoviePlayer).GetExternalTexturePtr() == IntPtr.Zero) {
                        return;
                    }
                    break;
            }

            _movieplayerImpl.Update();
        }

        /// <summary>
        /// OnDestroy runs ReleasePlayer again later; because IsLoaded is already false, that second
        /// call only releases the native player.
        /// </summary>
        void OnApplicationQuit() {
			CustomDebug.Trace("[Movie Player Behaviour] OnApplicationQuit", CustomDebug.DebugFormat.LOG);
			ReleasePlayer();
		}

		/// <summary>
		/// Losing app focus pauses playback, which stops the position poller. Regaining focus always
		/// plays, even if the user had paused.
		/// </summary>
		void OnApplicationPause(bool wasPaused) {
			if (wasPaused) {
				CustomDebug.Trace("[Movie Player Behaviour] Pause playback !", CustomDebug.DebugFormat.LOG);
				Pause();
			} else {
				CustomDebug.Trace("[Movie Player Behaviour] Restart playback !", CustomDebug.DebugFormat.LOG);
				Play();
			}
		}

		/// <summary>
		/// StopAllCoroutines ends the poller, any load coroutine and the Android GL setup. Handlers
		/// are detached before ReleasePlayer, so callbacks raised while releasing no longer reach
		/// this component.
		/// </summary>
		void OnDestroy() {
			StopAllCoroutines();
			if (_movieplayerImpl != null) {
				_movieplayerImpl.MovieLoaded -= OnMovieLoaded;
				_movieplayerImpl.MovieSeekEnded -= OnMovieSeekEnded;
				_movieplayerImpl.MovieEnded -= OnMovieEnded;
				_movieplayerImpl.MovieBuffering -= OnMovieBuffering;
				_movieplayerImpl.MovieReady -= OnMovieReady;
				_movieplayerImpl.SubArrived -= OnSubtitleArrived;
				_movieplayerImpl.SubCleared -= OnClearSubtitles;
				_movieplayerImpl.MovieError -= OnError;
				_movieplayerImpl.VideoSizeChanged -= OnVideoSizeChanged;
				_movieplayerImpl.TextureRelease -= OnTextureRelease;
			}
			
			CustomDebug.Trace("[MoviePlayerBehaviour] OnDestroy.", CustomDebug.DebugFormat.LOG);
			ReleasePlayer();
		}

		private void OnMovieSeekEnded() {
			CustomDebug.Trace("[Movie Player Behaviour] Movie seek ended ! at this position " + CurrentPosition, CustomDebug.DebugFormat.LOG);

			// A SeekTo issued by OnMovieLoaded for a saved start position therefore also starts or
			// pauses playback.
			if (_playAfterSeek) {
				Play();
			}
			else {
				Pause();
			}

			// CurrentPosition is the last polled value, so it can still be the position from
			// before the seek.
			OnSeekEndedEvent?.Invoke(CurrentPosition);

			if (_cUpdateInfos != null) {
				StopCoroutine(_cUpdateInfos);
			}

			// Any old poller is stopped first so two never run together; because Pause clears the
			// handle, a poller is running after every seek end, even when paused.
			_cUpdateInfos = StartCoroutine(UpdateInfos());
		}

		private void OnMovieLoaded() {
			// Guards against a repeated load notification re-running the setup below. The flag is
			// cleared in ReleasePlayer and when LoadMovie starts a new load.
			if (IsLoaded) {
				return;
			}
			IsLoaded = true;

			CustomDebug.Trace("[Movie Player Behaviour] Movie loaded !", CustomDebug.DebugFormat.LOG);

			Movie movie = _movieplayerImpl.GetCurrentMovie();
			// Only local non-DRM movies get their infos read here.
			if (movie.IsLocal && !movie.IsDRM) {
				_movieplayerImpl.GetLocalMovieInfos();
			}


			// Runs on the Apple platforms only; Windows and Android are excluded.
			if (!Application.platform.Equals(RuntimePlatform.Android) && !Application.platform.Equals(RuntimePlatform.WindowsEditor) && !Application.platform.Equals(RuntimePlatform.WindowsPlayer) && !Application.platform.Equals(RuntimePlatform.WSAPlayerX64)) {
				uint[] dimensions = _movieplayerImpl.GetDimensions();
				// Returning here skips the duration, the saved seek, the poller and
				// OnMovieLoadedEvent, and because IsLoaded is already true a repeated notification
				// will not retry.
				if (dimensions.Length != 2 || dimensions[0] == 0 || dimensions[1] == 0) {
					CustomDebug.Trace("[Movie Player Behaviour] There is something wrong with these dimensions ! ", CustomDebug.DebugFormat.ERROR);
					return;
				}

				// For example, a 1x1 placeholder against a 1920x1080 video fails the size test, so
				// the texture is rebuilt; a null texture left by OnTextureRelease is rebuilt too.
				if (MoviePlayerTexture == null || MoviePlayerTexture.width != dimensions[0] || MoviePlayerTexture.height != dimensions[1]) {
					OnVideoSizeChanged(dimensions[0], dimensions[1]);
				}

			}

			// Android always rebuilds, since its placeholder never received a native pointer.
			if (Application.platform.Equals(RuntimePlatform.Android)) {
				uint[] dimensions = _movieplayerImpl.GetDimensions();
				if (dimensions.Length != 2 || dimensions[0] == 0 || dimensions[1] == 0) {
					CustomDebug.Trace("[Movie Player Behaviour] There is something wrong with these dimensions ! ", CustomDebug.DebugFormat.ERROR);
					return;
				}

				OnVideoSizeChanged(dimensions[0], dimensions[1]);
			}
			
			Duration = _movieplayerImpl.GetDuration();

			OnDurationEvent?.Invoke(Duration);

			// With LoadMovie(movie, 90) and a Duration of 60, 90 is not below 60, so playback
			// seeks to 0; with a start of 30, it seeks to 30.
			if (_savedPosition != 0) {
				if (_savedPosition < Duration) {
					SeekTo(_savedPosition);
				}
				else {
					SeekTo(0);
				}
				// Cleared so the next load without a start position does not reuse it.
				_savedPosition = 0;
			}

			if (_cUpdateInfos == null) {
				_cUpdateInfos = StartCoroutine(UpdateInfos());
			}

			OnMovieLoadedEvent?.Invoke();
		}

		/// <summary>
		/// The texture is destroyed at once and the field nulled, so later code treats it as
		/// missing.
		/// </summary>
		private void OnTextureRelease() {
			if(MoviePlayerTexture != null) {
				CustomDebug.Trace("[Movie Player Behaviour] Releasing current texture object", CustomDebug.DebugFormat.LOG);
				DestroyImmediate(MoviePlayerTexture);
				MoviePlayerTexture = null;
			}
		}

        /// <summary>
        /// Each branch wraps the native texture of the matching implementation in a new Texture2D
        /// at the reported size; if that pointer is zero, the current texture is kept, but the
        /// event below still fires.
        /// </summary>
        private void OnVideoSizeChanged(uint width, uint height)
        {
            if (Application.platform.Equals(RuntimePlatform.WindowsEditor) || Application.platform.Equals(RuntimePlatform.WindowsPlayer) || Application.platform.Equals(RuntimePlatform.WSAPlayerX64))
            {
                IntPtr externalD3DTexture = (_movieplayerImpl as WinMoviePlayer).GetExternalTexturePtr();
                if (externalD3DTexture != IntPtr.Zero)
                {

                    CustomDebug.Trace("[Movie Player Behaviour] Create Direct3D texture from external pointer: " + externalD3DTexture, CustomDebug.DebugFormat.LOG);
                    // Windows alone asks for a linear texture in RGB24; the other platforms use
                    // non-linear RGBA or ARGB formats.
                    MoviePlayerTexture = Texture2D.CreateExternalTexture((int)width, (int)height, TextureFormat.RGB24, true, true, externalD3DTexture);
					MoviePlayerTexture.wrapMode = TextureWrapMode.Clamp;
				}


            }
            else if (Application.platform.Equals(RuntimePlatform.IPhonePlayer))
            {
                IntPtr externalMetalTextureLuma = (_movieplayerImpl as IOSMoviePlayer).GetExternalTexturePtr();
                if (externalMetalTextureLuma != IntPtr.Zero)
                {

                    CustomDebug.Trace("[Movie Player Behaviour] Create Metal texture from external pointer: " + externalMetalTextureLuma, CustomDebug.DebugFormat.LOG);
                    MoviePlayerTexture = Texture2D.CreateExternalTexture((int)width, (int)height, TextureFormat.ARGB32, true, false, externalMetalTextureLuma);
					MoviePlayerTexture.wrapMode = TextureWrapMode.Clamp;
					MoviePlayerTexture.filterMode = FilterMode.Bilinear;
                }
            }
            else if (Application.platform.Equals(RuntimePlatform.OSXPlayer) || Application.platform.Equals(RuntimePlatform.OSXEditor))
            {
                IntPtr externalOpenGLTexture = (_movieplayerImpl as MacOSMoviePlayer).GetExternalTexturePtr();
                if (externalOpenGLTexture != IntPtr.Zero)
                {
                    CustomDebug.Trace("[Movie Player Behaviour] Create OpenGL texture from external pointer: " + externalOpenGLTexture, CustomDebug.DebugFormat.LOG);
                    MoviePlayerTexture = Texture2D.CreateExternalTexture((int)width, (int)height, TextureFormat.RGBA32, true, false, externalOpenGLTexture);
					MoviePlayerTexture.wrapMode = TextureWrapMode.Clamp;
				}

            }
            else if (Application.platform.Equals(RuntimePlatform.Android))
            {
                IntPtr externalTexture = (_movieplayerImpl as ExoAndroidMoviePlayer).GetExternalTexturePtr();
                if (externalTexture != IntPtr.Zero)
                {

                    CustomDebug.Trace("[MoviePlayerBehaviour] Create Direct3D texture from external pointer: " + externalTexture, CustomDebug.DebugFormat.LOG);
                    MoviePlayerTexture = Texture2D.CreateExternalTexture((int)width, (int)height, TextureFormat.RGBA32, true, false, externalTexture);
					MoviePlayerTexture.wrapMode = TextureWrapMode.Clamp;
				}
            }


            // Reads the format from the current movie's video, so a movie must be loaded when this
            // runs.
            VideoFormat videoFormat = _movieplayerImpl.GetCurrentMovie().CurrentVideo.VideoFormat;
            CustomDebug.Trace("[Movie Player Behaviour] Video format : " + videoFormat, CustomDebug.DebugFormat.LOG);
            CustomDebug.Trace("[Movie Player Behaviour] OnVideoChangedEvent ", CustomDebug.DebugFormat.LOG);
            OnVideoChangedEvent?.Invoke(width, height, videoFormat);
		}

		/// <summary>
		/// The whole player is released when the movie ends, which clears IsLoaded and stops the
		/// poller.
		/// </summary>
		private void OnMovieEnded() {
			CustomDebug.Trace("[Movie Player Behaviour] Movie ended !", CustomDebug.DebugFormat.LOG);
			ReleasePlayer();
		}

		private void OnError(Error error) {
			CustomDebug.Trace("[Movie Player Behaviour] Failed to load the movie !", CustomDebug.DebugFormat.ERROR);
			// IsLoaded is left unchanged, so the error alone does not reset loading state.
			OnErrorEvent?.Invoke(error);
		}

		private void OnMovieBuffering() {
			CustomDebug.Trace("[Movie Player Behaviour] Movie is buffering...", CustomDebug.DebugFormat.LOG);
			OnMovieBufferingEvent?.Invoke();
		}

		/// <summary>
		/// Raising play or pause after ready, based on the native state, lets listeners resync
		/// after buffering.
		/// </summary>
		private void OnMovieReady() {
			CustomDebug.Trace("[Movie Player Behaviour] Movie is ready...", CustomDebug.DebugFormat.LOG);
			OnMovieReadyEvent?.Invoke();

			if (_movieplayerImpl.IsPlaying()) {
				OnPlayEvent?.Invoke();
			}
			else {
				OnPauseEvent?.Invoke();
			}
		}

		private void OnSubtitleArrived(string line) {
			OnSubtitleEvent?.Invoke(line);
		}

		private void OnClearSubtitles() {
			OnClearSubtitlesEvent?.Invoke();
		}

		public void LoadMovie(Movie movie = null, uint startPosition = 0) {
			if (_movieplayerImpl == null) {
				OnErrorEvent?.Invoke(new Error("0", "Failed to create the media player. Please contact us..."));
				return;
			}
			// Cleared before loading starts, so the OnMovieLoaded guard lets the new load's setup
			// run.
			IsLoaded = false;
			// Loading runs as a coroutine on this component.
			StartCoroutine(_movieplayerImpl.LoadMovie(movie));
			_savedPosition = startPosition;
			OnMovieStartLoadingEvent?.Invoke();
		}

		public void Play() {
			_movieplayerImpl?.Play();
			// The play event fires only if the native player reports playing afterwards.
			if (IsPlaying) {
				OnPlayEvent?.Invoke();
			}
			if (_cUpdateInfos == null) {
				_cUpdateInfos = StartCoroutine(UpdateInfos());
			}
		}

		public void Pause() {
			_movieplayerImpl?.Pause();
			if (!IsPlaying) {
				OnPauseEvent?.Invoke();
			}
			// Only the position poller stops, so a load started by LoadMovie and the Android GL
			// setup started in Awake go on. Clearing the handle lets Play or OnMovieLoaded start a
			// fresh poller later.
			if (_cUpdateInfos != null) {
				StopCoroutine(_cUpdateInfos);
			}
			_cUpdateInfos = null;
		}

		/// <summary>
		/// Raises events only; the native player itself is left untouched, and ReleasePlayer relies
		/// on this before releasing.
		/// </summary>
		public void Stop() {
			OnClearSubtitlesEvent?.Invoke();
			OnMovieStopEvent?.Invoke();
		}

		public void PlayPause() {
			if (_movieplayerImpl == null) {
				return;
			}
			if (IsPlaying) {
				Pause();
			}
			else {
				Play();
			}
		}

		/// <summary>
		/// When playing, it seeks to 0 and OnMovieSeekEnded then plays or pauses. Otherwise it
		/// reloads through the implementation directly, not LoadMovie, so IsLoaded, _savedPosition
		/// and the start-loading event are left as they are.
		/// </summary>
		public void RestartMovie() {
			if (_movieplayerImpl == null) {
				return;
			}
			if (IsPlaying) {
				_movieplayerImpl.SeekToPosition(0);
			}
			else {
				StartCoroutine(_movieplayerImpl.LoadMovie(null));
			}
		}

		/// <summary>
		/// Subtitles are cleared and the target is published through OnSeekEvent, the same event
		/// the poller uses, before the native seek is issued.
		/// </summary>
		public void SeekTo(uint position) {
			OnClearSubtitles();
			OnSeekEvent?.Invoke(position);
			_movieplayerImpl?.SeekToPosition(position);
		}

		/// <summary>
		/// Unlike most methods here, there is no null check on the implementation.
		/// </summary>
		public void SetAudioVolume(float gain) {
			// Both channels get the same gain, so this only scales overall volume and never pans.
			_movieplayerImpl.SetAudio2DMix(gain, gain);
		}

		/// <summary>
		/// Says if spatialization is supported by current platform.
		/// Currently supported on Android, Oculus mobile and Gear VR.
		/// </summary>
		public bool IsAudioSpatializationSupported() {
			// Only the Android implementation reports support.
			if (_movieplayerImpl is ExoAndroidMoviePlayer) {
				return true;
			}
			return false;
		}

		public void SetHeadOrientation(Quaternion pose) {
			if (_movieplayerImpl == null) {
				return;
			}

			// Only the Android and Windows implementations receive head orientation; the others
			// ignore it.
			if (_movieplayerImpl is ExoAndroidMoviePlayer) {
				(_movieplayerImpl as ExoAndroidMoviePlayer).SetHeadOrientation(pose);
			}
			else if (_movieplayerImpl is WinMoviePlayer) {
				(_movieplayerImpl as WinMoviePlayer).SetHeadOrientation(pose);
			}
		}

		public void SetSubtitles(int id) {
			// Selecting the subtitle id that is already active does nothing and raises no event.
			if (id == GetCurrentMovie().CurrentSubsID) {
				return;
			}
			_movieplayerImpl.SetSubtitles(id);
			OnSubtitlesChangedEvent?.Invoke(id);
		}

		public void SetTrack(int id) {

			Movie movie = GetCurrentMovie();
			// A missing movie or the already active track is ignored.
			if (movie == null || id == movie.CurrentTrackID) {
				return;
			}
			
			_movieplayerImpl?.SetTrack(id);
			OnLanguageChangedEvent?.Invoke(id);
		}

		public Movie GetCurrentMovie() {
			return _movieplayerImpl?.GetCurrentMovie();
		}

		public uint[] GetCurrentDimensions() {
			if (_movieplayerImpl == null) {
				// With no player, two zeros are returned, which is the shape and the invalid
				// values that OnMovieLoaded rejects.
				return new uint[2];
			}

			return _movieplayerImpl.GetDimensions();
		}

		public void ReleasePlayer() {
			// While nothing is loaded (a load in progress or failed, or the movie already released)
			// only the native player is released. This keeps OnDestroy and OnApplicationQuit from
			// running Stop and raising stop events twice after the movie has ended.
			if (IsLoaded == false) {
				_movieplayerImpl?.ReleasePlayer();
				return;
			}
			
			// Listeners get the clear-subtitles and stop events before the native player is
			// released.
			Stop();

			if (_cUpdateInfos != null) {
				StopCoroutine(_cUpdateInfos);
				_cUpdateInfos = null;
			}
			_savedPosition = 0;

			_movieplayerImpl?.ReleasePlayer();
			// Cleared last, so a second call only releases the native player.
			IsLoaded = false;

		}

		/// <summary>
		/// Polls the position every 0.5 s and reports it through OnSeekEvent, which is also raised
		/// for user seeks. A poll that throws is logged and skipped; the next one is made 0.5 s
		/// later. Apple players also pull subtitles here.
		/// </summary>
		IEnumerator UpdateInfos() {
			// The loop never ends on its own; it stops only through StopCoroutine,
			// StopAllCoroutines or the component going away.
			while (true) {
				try {
					CurrentPosition = _movieplayerImpl.GetPosition();

					OnSeekEvent?.Invoke(CurrentPosition);
				}
				catch (Exception e) {
					CustomDebug.Trace(e.Message, CustomDebug.DebugFormat.LOG);
				}
				// The subtitle pull is outside the try, so an exception from it is not caught like
				// one from the position read.
				if (Application.platform.Equals(RuntimePlatform.IPhonePlayer)) {
					(_movieplayerImpl as IOSMoviePlayer).UpdateSubtitles();
				}
				else if (Application.platform.Equals(RuntimePlatform.OSXPlayer) || Application.platform.Equals(RuntimePlatform.OSXEditor)) {
					(_movieplayerImpl as MacOSMoviePlayer).UpdateSubtitles();
				}
				yield return new WaitForSeconds(0.5f);
			}
		}

		/// <summary>
		/// Clears subtitles once, TIME_CL_SUBS seconds after being started.
		/// </summary>
		IEnumerator WaitForClearSubtitles() {
			yield return new WaitForSeconds(TIME_CL_SUBS);
			OnClearSubtitles();
		}
	}

}
