/*
 * Drives a Java ExoPlayer bridge object through Unity's JNI wrappers and connects its video output
 * to a native rendering plugin that owns the Android surface and the GPU texture. InitGl must run
 * first: it fetches the plugin's render-event function and registers a managed callback. After
 * that, LoadMovie creates or reuses the bridge, feeds it subtitles, DRM data or a URL, and
 * attaches the plugin surface. The nested listener receives the bridge's callbacks off the main
 * thread and forwards each one through ThreadActionDispatcher to the main thread. Surface, render
 * function, current movie and language-change flag are static, so every instance shares them.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using BRITENEX.DataModel;
using BRITENEX.Utils;
using UnityEngine;

namespace BRITENEX.MoviePlayer
{
	/// <summary>
	/// Wraps the native ExoPlayer bridge. Frames reach a GPU texture through the BriteNexMediaSurface
	/// plugin, and player callbacks are queued onto the main thread before any event is raised.
	/// </summary>
	public class ExoAndroidMoviePlayer : IMoviePlayer
	{
		/**
         * Render event callbacks
		 */
		public enum GLEventType
		{
			Initialize,
			Shutdown,
			Update,
			Resize,
		}

		public enum NativeEvents
		{
			TEXTURE_RESIZED = 1
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void NativeCallbackDelegate(int evt, int errorCode, string msgError);

		/// <summary>
		/// Category selectors passed as the first argument of the bridge's getTrackInfo in
		/// GetLocalMovieInfos.
		/// </summary>
		internal const int TRACKINFO_SUBTITLE_LANG = 3;
		internal const int TRACKINFO_AUDIO_LANG = 1;

		private static IntPtr _androidSurface = IntPtr.Zero;
		private static IntPtr _renderFunc = IntPtr.Zero;
		/// <summary>
		/// Kept across loads so LoadMovie() with no argument replays the last movie; Shutdown
		/// clears it.
		/// </summary>
		private static Movie _currentMovie;
		/// <summary>
		/// Set while a streamed movie is reloaded for an audio change, so the VIDEO_ENDED state
		/// from that release does not raise MovieEnded. onPlayerReady(true) clears it.
		/// </summary>
		private static bool _isChangingLanguage;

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

		private AndroidJavaObject _mediaPlayer = null;
		private AndroidJavaObject _currentActivity = null;
		private OnPlayerListener _playerListener;
		
		/// <summary>
		/// Keeps the callback delegate reachable while native code holds its function pointer; the
		/// finalizer frees it.
		/// </summary>
		private GCHandle _handleNativeCallback;
		private IntPtr _inptr_native_callback_delegate;


		[DllImport("BriteNexMediaSurface")]
		private static extern IntPtr BRITENEX_AndroidNative_GetRenderEventFunc();

		[DllImport("BriteNexMediaSurface")]
		private static extern IntPtr BRITENEX_AndroidNative_GetSurfaceObject();

		[DllImport("BriteNexMediaSurface")]
		private static extern IntPtr BRITENEX_AndroidNative_GetTextureNativePtr();

		[DllImport("BriteNexMediaSurface")]
		private static extern void BRITENEX_AndroidNative_SetNativeCallback(IntPtr nativeCallback);

		[DllImport("BriteNexMediaSurface")]
		private static extern void BRITENEX_AndroidNative_SetSize(int width, int height);


		public ExoAndroidMoviePlayer()
		{
			CustomDebug.Trace("[ExoAndroidMoviePlayer] ExoAndroidMoviePlayer().");
			float time = Singleton<ThreadActionDispatcher>.Instance.MainElapsedTime;
		}

		~ExoAndroidMoviePlayer()
		{
			if (_handleNativeCallback.IsAllocated)
			{
				_handleNativeCallback.Free();
			}
		}

		//--
		// Raise plugin render event.
		//--
		private static void IssuePluginEvent(GLEventType eventType)
		{
			// Only queues the event. The plugin handles it later on the render thread, and
			// _renderFunc must already be set by InitGl.
			GL.IssuePluginEvent(_renderFunc, (int) eventType);
		}

		public void SetTexturePtr(IntPtr tex, int width, int height)
		{
		}

		public IEnumerator InitGl()
		{
			// Initialize is issued before any surface is requested, because SetSurface later asks
			// the plugin for its surface object.
			_renderFunc = ExoAndroidMoviePlayer.BRITENEX_AndroidNative_GetRenderEventFunc();
			ExoAndroidMoviePlayer.IssuePluginEvent(GLEventType.Initialize);

			// Lets one frame pass after the Initialize event is queued before the callback is
			// registered.
			yield return null;
			// The delegate is held by the GCHandle, not just a local, so the pointer given to the
			// plugin stays valid after this coroutine ends.
			var callback = new NativeCallbackDelegate(NativeCallback);
			_handleNativeCallback = GCHandle.Alloc(callback, GCHandleType.Normal);
			_inptr_native_callback_delegate = Marshal.GetFunctionPointerForDelegate(callback);
			ExoAndroidMoviePlayer.BRITENEX_AndroidNative_SetNativeCallback(_inptr_native_callback_delegate);
		}

		public IntPtr GetExternalTexturePtr()
		{
			return ExoAndroidMoviePlayer.BRITENEX_AndroidNative_GetTextureNativePtr();

		}

		public IEnumerator LoadMovie(Movie movie = null)
		{
			// Because the body is an iterator, nothing below, including the null check, runs until
			// the caller first advances the coroutine.
			yield return null;
			CustomDebug.Trace("[ExoAndroidMoviePlayer] Load Movie");

			// A null argument is allowed only when an earlier call left a movie in _currentMovie.
			if (_currentMovie == null && movie == null)
			{
				throw new NullReferenceException("[ExoAndroidMoviePlayer] _currentMovie and movie are not defined ! ");
			}
			
			if (movie != null)
			{
				_currentMovie = movie;
			}

			CustomDebug.Trace("[ExoAndroidMoviePlayer] Try load media ...");

			// The first load creates the player and attaches the surface. Later loads reuse the
			// same surface and only release, set the URL and prepare again; after Shutdown reset
			// the surface, they attach the new one as the first load does.
			if (_mediaPlayer == null)
			{
				CreateMediaPlayer();

				if (_mediaPlayer == null)
				{
					throw new ApplicationException("[ExoAndroidMoviePlayer] Failed to create media player");
				}
				SetUrl();
				SetSurface();
			}
			else
			{
				ReleasePlayer();
				SetUrl();
				if (_androidSurface == IntPtr.Zero) SetSurface();
				else PreparePlayer();
			}
		}

		private void SetDrmContent()
		{
			if (_mediaPlayer == null) return;
			
			// The bridge call runs on the Android UI thread, so it happens after this method
			// returns and reads _currentMovie when it executes.
			_currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
			{
				CustomDebug.Trace("[ExoAndroidMoviePlayer] Set DRM content... "); 
				// A non-null Merchant picks the six-value DRMToday path. Otherwise only the video
				// URL and license server URL are sent.
				if (_currentMovie.Drm.Merchant != null)
				{
					SetDRMTodayContent();
					return;
				}

				var values = new string[2];
				values[0] = _currentMovie.CurrentVideo.URL;
				values[1] = _currentMovie.Drm.LicenseServerUrl; 
				
				_mediaPlayer.Call("setDrmContent", values);
			}));
		}

		private void SetDRMTodayContent()
		{
			// Array order is the positional contract with the bridge's setDrmTodayContent: URL,
			// asset, user, session, merchant, token.
			var values = new string[6];
			values[0] = _currentMovie.CurrentVideo.URL;
			values[1] = _currentMovie.Drm.AssetId;
			values[2] = _currentMovie.Drm.UserId;
			values[3] = _currentMovie.Drm.SessionId;
			values[4] = _currentMovie.Drm.Merchant;
			values[5] = _currentMovie.Drm.Token;
			
			// Session id and token are printed as asterisks; the other fields appear as they are.
			CustomDebug.Trace("Movie : url: "+_currentMovie.CurrentVideo.URL+"\n"+
			            "asset: "+_currentMovie.Drm.AssetId+"\n"+
			            "userID: "+_currentMovie.Drm.UserId+"\n"+
						"SessionID: ***\n"+
						"Merchant: "+_currentMovie.Drm.Merchant+"\n"+
			            "Token: ***");
			_mediaPlayer.Call("setDrmTodayContent", values);
		}

		private void CreateMediaPlayer()
		{
			// Requires Unity's Android player activity. The bridge is constructed with that
			// activity.
			using (var playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				_currentActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
				_mediaPlayer = new AndroidJavaObject("com/jalsavex/vr/unity/ExoPlayerBridge", _currentActivity);

				if (_mediaPlayer == null)
				{
					CustomDebug.Trace("[ExoAndroidMoviePlayer] localMediaPlayer is null !", CustomDebug.DebugFormat.ERROR);
					return;
				}

				CustomDebug.Trace("[ExoAndroidMoviePlayer] SetOnPlayerListener...");
				// Passing the events copies their current invocation lists, so handlers subscribed
				// after the first load are not seen by the listener.
				_playerListener = new OnPlayerListener(MovieSeekEnded, MovieEnded, MovieLoaded, MovieReady, MovieBuffering, SubArrived, SubCleared, MovieError);
				_mediaPlayer.Call("setOnPlayerListener", _playerListener);
			}
		}

		private void SetSurface()
		{
			if (_mediaPlayer == null) return;
			if (_androidSurface == IntPtr.Zero)
			{
				// The surface is fetched once and cached until Shutdown resets it.
				_androidSurface = ExoAndroidMoviePlayer.BRITENEX_AndroidNative_GetSurfaceObject();
			}
			CustomDebug.Trace("[ExoAndroidMoviePlayer] Give this surface to media player with id: " + _androidSurface.ToString());
			// playWhenReady is set before the surface is attached, so playback can begin as soon
			// as the bridge becomes ready.
			_mediaPlayer.Call("playWhenReady", true);
			_currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
			{
				CustomDebug.Trace("[ExoAndroidMoviePlayer] Set surface player...");
				// The surface is a raw native object pointer, so it is passed through a jvalue and
				// a looked-up method ID rather than AndroidJavaObject.Call.
				IntPtr setSimplePlayer = AndroidJNI.GetMethodID(_mediaPlayer.GetRawClass(), "setSimplePlayer", "(Landroid/view/Surface;)V");
				var parms =  new jvalue[1];
				parms[0].l = _androidSurface;
				AndroidJNI.CallVoidMethod(_mediaPlayer.GetRawObject(), setSimplePlayer, parms);
			}));
		}

		private void SetUrl()
		{
			CustomDebug.Trace("[ExoAndroidMoviePlayer] Set URL");
			// Every subtitle URL is added before the media source, on each load, after
			// ReleasePlayer has cleared the previous ones.
			foreach (var sub in _currentMovie.Subtitles)
			{
				_mediaPlayer.Call("addSubtitles", sub.SubtitleURL);
			}
			// DRM movies get their media only through SetDrmContent and never reach setMediaUrl;
			// local movies use LocalPath instead of the video URL.
			if (_currentMovie.IsDRM)
			{
				SetDrmContent();
				return;
			}
			_mediaPlayer.Call("setMediaUrl", _currentMovie.IsLocal ? _currentMovie.LocalPath : _currentMovie.CurrentVideo.URL);
		}

		private void PreparePlayer()
		{
			CustomDebug.Trace("[ExoAndroidMoviePlayer] : PreparePlayer");
			_mediaPlayer.Call("playWhenReady", true);
			// Only the prepare call is posted to the UI thread; playWhenReady is set directly
			// beforehand.
			_currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
			{
				CustomDebug.Trace("[ExoAndroidMoviePlayer] : Preparing Player");
				_mediaPlayer.Call("preparePlayer", true);
			}));
		}

		public void Play()
		{
			if (_mediaPlayer == null) return;
			// The IsPlaying check avoids sending play to a running player. Pause uses the mirror
			// check.
			if (IsPlaying() == false)
			{
				_mediaPlayer.Call("play");
			}
		}

		public void Pause()
		{
			if (_mediaPlayer == null) return;
			if (IsPlaying())
			{
				_mediaPlayer.Call("pause");
			}
		}

		public void Shutdown()
		{
			ReleasePlayer();
			// Tells the plugin to tear down its side before the cached surface pointer is dropped.
			// _mediaPlayer is kept, so a later LoadMovie takes the reuse path and re-attaches a
			// fresh surface.
			IssuePluginEvent(GLEventType.Shutdown);
			_androidSurface = IntPtr.Zero;
			_currentMovie = null;
			_isChangingLanguage = false;
		}

		public void ReleasePlayer()
		{
			if (_mediaPlayer == null) return;
			
			// Subtitles are cleared synchronously; the release itself is posted to the UI thread
			// and finishes later.
			ClearSubtitles();
			_currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
			{
				CustomDebug.Trace("[ExoAndroidMoviePlayer] : Releasing Player");
				_mediaPlayer.Call("releasePlayer");
			}));
		}

		public void SeekToPosition(uint time)
		{
			// The uint position is widened to long to match the bridge's seekTo signature.
			_mediaPlayer?.Call("seekTo", (long) time);
		}

		public void SetSubtitles(int subId)
		{
			if (_mediaPlayer == null) return;
			// The chosen id is recorded on the movie before the bridge is told, so the model
			// matches the selection even while the call is pending.
			_currentMovie.CurrentSubsID = subId;
			_mediaPlayer.Call("setTextTrack", subId);
		}

		public void ClearSubtitles()
		{
			_mediaPlayer?.Call("clearSubtitles");
		}

		public void SetHeadOrientation(Quaternion q)
		{
			_mediaPlayer?.Call("setHeadOrientation", new[] {q.w, q.x, q.y, q.z});
		}

		public void SetTrack(int trackId)
		{
			if (_mediaPlayer == null) return;

			_currentMovie.CurrentTrackID = trackId;
			// Local and DRM movies switch audio tracks in place. A streamed movie is reloaded
			// instead: release, set the URL from the updated movie, then prepare. This skips
			// SetSurface because the surface is already attached.
			if (_currentMovie.IsLocal || _currentMovie.IsDRM)
			{
				_mediaPlayer.Call("setAudioTrack", trackId);
			}
			else
			{
				_isChangingLanguage = true;
				ReleasePlayer();
				SetUrl();
				PreparePlayer();	
			}
		}

		public void GetLocalMovieInfos()
		{
			// Only local, non-DRM movies with a created player are introspected; otherwise the
			// movie's lists stay as they are.
			if (_currentMovie.IsDRM || !_currentMovie.IsLocal || _mediaPlayer == null) return;

			// The format is read before Videos is cleared and written back after CurrentTrackID is
			// reset to 0. The rebuilt current entry then carries the old format.
			VideoFormat saveFormat = _currentMovie.CurrentVideo.VideoFormat;
			
			int textTrackCount = _mediaPlayer.Call<int>("getTextTrackCount");
			_currentMovie.Subtitles.Clear();
			_currentMovie.Videos.Clear();
			for (int i = 0; i < textTrackCount; i++)
			{
				// Subtitle entries get only display text. For example, a track info result of "en"
				// becomes "Sub en".
				var sub = new Subtitle {Text = "Sub " + _mediaPlayer.Call<string>("getTrackInfo", TRACKINFO_SUBTITLE_LANG, i)};
				_currentMovie.Subtitles.Add(sub);
			}

			int audioTrackCount = _mediaPlayer.Call<int>("getAudioTrackCount");

			CustomDebug.Trace("[ExoAndroidMoviePlayer] track count : " + audioTrackCount);
			
			for (int j = 0; j < audioTrackCount; j++)
			{
				// Each audio track becomes a Video whose ID is its track index, so three tracks
				// give IDs 0, 1 and 2.
				var video = new Video {ID = j, Text = "Audio " + _mediaPlayer.Call<string>("getTrackInfo", TRACKINFO_AUDIO_LANG, j) };
				_currentMovie.Videos.Add(video);
			}

			_currentMovie.CurrentTrackID = 0;
			_currentMovie.CurrentVideo.VideoFormat = saveFormat;
		}

		public uint GetPosition()
		{
			if (_mediaPlayer == null) return 0;

			// The bridge returns a long, which is cast to uint. GetDuration does the same.
			return (uint) _mediaPlayer.Call<long>("getCurrentPosition");
		}

		public uint GetDuration()
		{
			if (_mediaPlayer == null) return 0;

			return (uint)(_mediaPlayer.Call<long>("getDuration"));
		}

		public uint[] GetDimensions()
		{
			// Returns width then height, or 0 and 0 before a player exists.
			var dimensions = new uint[2];
			if (_mediaPlayer == null) { 
				dimensions[0] = 0;
				dimensions[1] = 0;
			} else { 
				dimensions[0] = (uint) _mediaPlayer.Call<int>("getVideoWidth");
				dimensions[1] = (uint) _mediaPlayer.Call<int>("getVideoHeight");
			}
			return dimensions;
		}

		public Movie GetCurrentMovie()
		{
			return _currentMovie;
		}

		public bool IsPlaying()
		{
			if (_mediaPlayer == null) return false;
			return _mediaPlayer.Call<bool>("isPlaying");
		}

		public bool PlayPause()
		{
			if (_mediaPlayer == null) return false;
			// Toggling is done by the bridge, and its boolean result is returned as is.
			return _mediaPlayer.Call<bool>("playPause");
		}

		public void SetAudio2DMix(float left, float right)
		{
			_mediaPlayer?.Call("setStereoVolume", left);
		}

		public void Update()
		{
			// Must be called every frame from the main thread so the plugin can update the texture
			// with the latest frame.
			ExoAndroidMoviePlayer.IssuePluginEvent(GLEventType.Update);
		}

		/// <summary>
		/// Invoked by native code, possibly off the main thread, so the event is only raised
		/// through the dispatcher. Unknown event codes are ignored.
		/// </summary>
		private void NativeCallback(int evt, int errorCode, string msgError)
		{
			CustomDebug.Trace("[NativeCallback] Native Event was raised : ");
			switch ( (NativeEvents) evt)
			{
				case NativeEvents.TEXTURE_RESIZED:
				{
					Debug.Log("[NativeCallback] Texture resized...");
					Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(
						ThreadActionDispatcher.QueueType.MainThread,
						() =>
						{
							// Dimensions are read from the bridge when the queued action runs, not
							// when the resize is reported.
							var dimensions = GetDimensions();
							VideoSizeChanged?.Invoke(dimensions[0], dimensions[1]);
						}
					);
						
				}
				break;
			}
		}
	    
		/// <summary>
		/// Proxy for the bridge's listener interface. Java calls its lower-case methods by name, so
		/// renaming them breaks the callbacks.
		/// </summary>
		private class OnPlayerListener : AndroidJavaProxy
		{
			/// <summary>
			/// Set by onPlayerReady(true) and cleared by the next VIDEO_READY, so MovieLoaded fires
			/// once per preparation.
			/// </summary>
			private bool _isWaitingForFirstReady;
			
			public event Action MovieSeekEnded;
			public event Action MovieEnded;
			public event Action MovieLoaded;
			public event Action MovieReady;
			public event Action MovieBuffering;
			public event Action SubCleared;
			public event Action<string> SubArrived;
			public event Action<Error> MovieError;
			
			private enum LogType
			{
				/// <summary>
				/// Only these two priorities are logged; onPluginLog drops other values.
				/// </summary>
				ERROR = 6, LOG = 3
			}

			private enum PlayBackEvents
			{
				VIDEO_IDLE = 1, VIDEO_BUFFERING = 2, VIDEO_READY = 3, VIDEO_ENDED = 4
			}

			public OnPlayerListener(Action eventSeek, Action eventEnded, Action eventLoaded, Action eventReady, Action eventBuffering, Action<string> eventSubtitle, Action eventClearSubtitle, Action<Error>eventError) : base("com.jalsavex.vr.unity.callbacks.ExoPlayerBridgeListener")
			{
				MovieSeekEnded = eventSeek;
				MovieLoaded = eventLoaded;
				MovieReady = eventReady;
				MovieEnded = eventEnded;
				MovieBuffering = eventBuffering;
				SubArrived = eventSubtitle;
				SubCleared = eventClearSubtitle;
				MovieError = eventError;
			}

			private void onStateChanged(bool playWhenReady, int playbackState)
			{
				switch ((PlayBackEvents)playbackState)
				{
					case PlayBackEvents.VIDEO_ENDED:
						{
							CustomDebug.Trace("[OnPlayerListener] VIDEO_ENDED");
							if (_isChangingLanguage == false)
							{
								Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () => MovieEnded?.Invoke());
							}
							break;
						}
					case PlayBackEvents.VIDEO_BUFFERING:
						{
							CustomDebug.Trace("[OnPlayerListener] VIDEO_BUFFERING");
							Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () => MovieBuffering?.Invoke());
							break;
						}

					case PlayBackEvents.VIDEO_READY:
						{
							CustomDebug.Trace("[OnPlayerListener] VIDEO_READY");
							if (_isWaitingForFirstReady)
							{
								// MovieLoaded is enqueued before MovieReady, so on the first ready
								// state handlers see Loaded first, then Ready.
								Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () => MovieLoaded?.Invoke());
								_isWaitingForFirstReady = false;
							}
							// Unlike MovieLoaded, MovieReady is raised on every READY state,
							// including after buffering or a seek.
							Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () => MovieReady?.Invoke());
						}
						break;

					case PlayBackEvents.VIDEO_IDLE:
						{
							break;
						}
					
					default :
					{
						CustomDebug.Trace("[OnPlayerListener] Unhandled state arrived : " + playbackState, CustomDebug.DebugFormat.WARNING);
						break;
					}
				}
			}

			private void onClearCues()
			{
				CustomDebug.Trace("[OnPlayerListener] onClearCues");
				Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () => SubCleared?.Invoke());
			}

			private void onPlayerReady(bool isReady)
			{
				CustomDebug.Trace("[OnPlayerListener] onPlayerReady");
				if (isReady)
				{
					// Arms the one-time MovieLoaded for the next READY state and ends any
					// audio-change reload begun in SetTrack.
					_isWaitingForFirstReady = true;
					_isChangingLanguage = false;
				}
			}

			private void onSeekEnd()
			{
				CustomDebug.Trace("[OnPlayerListener] onSeekdEnd");
				Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () => MovieSeekEnded?.Invoke());
			}

			private void onDrawCues(string text, string textAlignment, float line, int lineType, int lineAnchor, float position, int positionAnchor, float size)
			{
				Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () => SubArrived?.Invoke(text));
			}

			private void onVideoSizeChanged(int width, int height, int unappliedRotationDegrees, float pixelRatio)
			{
				CustomDebug.Trace("[OnPlayerListener] onVideoSizeChanged, w : " + width + " , height : "+ height);
				// The size goes straight to the plugin on the callback thread, but the Resize
				// render event is issued from the main thread. The plugin's TEXTURE_RESIZED reply
				// then reaches NativeCallback and raises VideoSizeChanged.
				BRITENEX_AndroidNative_SetSize(width, height);
				Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () =>
				{
					GL.IssuePluginEvent(ExoAndroidMoviePlayer._renderFunc, (int)ExoAndroidMoviePlayer.GLEventType.Resize);
				});
			}

			private void onDrmError(string code, string message)
			{
				Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () => MovieError?.Invoke(new Error(code, message)));
			}

			private void onError(string message)
			{
				// Generic errors have no code from the bridge, so "0" is used to tell them apart
				// from DRM errors that carry one.
				Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () => MovieError?.Invoke(new Error("0", message)));
			}

			private void onPluginLog(int logType, string msg)
			{
				switch ((LogType)logType)
				{
					case LogType.ERROR:
						CustomDebug.Trace(msg, CustomDebug.DebugFormat.ERROR);
						break;
					case LogType.LOG:
						CustomDebug.Trace(msg);
						break;
				}
			}
		}
	}
}
