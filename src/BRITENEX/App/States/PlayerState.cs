/*
 * Plays the selected movie full screen. Activating the state adds listeners to MoviePlayerManager,
 * hides the scene UI, loads the movie and shows a spinner until the loaded or error event arrives.
 * Leaving the state removes the listeners, and going back also releases the player and switches
 * the scenery lights back on. For live events, CanPopState asks for confirmation, and _canPopState
 * records whether a pop is allowed.
 */
using BRITENEX.App.Managers;
using BRITENEX.App.UI;
using BRITENEX.DataModel;
using BRITENEX.StateManager;
using BRITENEX.Utils;
using UnityEngine;

namespace BRITENEX.App.States
{
	public class PlayerState : UIState<UIBriteNexMoviePlayer>
	{
		#region Private Members

		/// <summary>
		/// Becomes true only after the user confirms, the movie ends or loading fails; every
		/// activation, reload and exit resets it to false.
		/// </summary>
		private bool _canPopState;

		#endregion Private Members

		#region Public Properties
		[HideInInspector]
		public Movie Movie;

		public UIBriteNexMoviePlayer MoviePlayer
		{
			get { return _uiManager; }
		}

		#endregion Public Properties

		#region Private Methods

		private void AddPlayerListeners()
		{
			Singleton<MoviePlayerManager>.Instance.OnMovieLoadedEvent.AddListener(OnMovieLoaded);
			Singleton<MoviePlayerManager>.Instance.OnErrorEvent.AddListener(OnMovieLoadedFailed);
			Singleton<MoviePlayerManager>.Instance.OnMovieStopEvent.AddListener(OnMovieEnded);
		}

		private void RemovePlayerListeners()
		{
			// The manager may already be gone, for example during teardown, so the removal is
			// skipped.
			if (!Singleton<MoviePlayerManager>.Instance)
			{
				return;
			}
			Singleton<MoviePlayerManager>.Instance.OnMovieLoadedEvent.RemoveListener(OnMovieLoaded);
			Singleton<MoviePlayerManager>.Instance.OnErrorEvent.RemoveListener(OnMovieLoadedFailed);
			Singleton<MoviePlayerManager>.Instance.OnMovieStopEvent.RemoveListener(OnMovieEnded);
		}

		#endregion Private Methods

		#region Unity lifecycle

		private void Awake()
		{
			_uiManager = GetComponentInChildren<UIBriteNexMoviePlayer>();
		}

		#endregion Unity lifecycle

		#region UIState Methods

		public override void OnActivate()
		{
			base.OnActivate();
			gameObject.SetActive(true);
			AddPlayerListeners();
			_canPopState = false;

			// The scene UI is hidden during playback and shown again whenever a popup must appear.
			Singleton<UISceneManager>.Instance.IsVisible = false;

			Singleton<MoviePlayerManager>.Instance.LoadMovie(Movie);

			// display a spinner while the movie loads
			ShowSpinner();
		}

		public override void OnMoveNext()
		{
			base.OnMoveNext();
			gameObject.SetActive(false);
			_canPopState = false;
			RemovePlayerListeners();
		}

		public override void OnMovePrevious()
		{
			base.OnMovePrevious();
			gameObject.SetActive(false);

			_canPopState = false;

			RemovePlayerListeners();

			// Release player when exiting state
			Singleton<MoviePlayerManager>.Instance.ReleasePlayer();

			SceneryLightManager sceneObject = FindObjectOfType<SceneryLightManager>();
			if (sceneObject)
			{
				sceneObject.SwitchLightOn(2.0f);
			}
		}

		public override void OnReload()
		{
			base.OnReload();
			_canPopState = false;
			gameObject.SetActive(true);

			// movie is not loaded, back to previous state
			if (!Singleton<MoviePlayerManager>.Instance.IsLoaded)
			{
				StateManager.StateManager.Instance.PopState();
				return;
			}

			AddPlayerListeners();
		}

		#endregion UIState Methods

		/// <summary>
		/// Outside a live event every pop is allowed. In a live event the first request shows a
		/// confirmation and returns false; "Oui" sets the flag and pops again, and that second
		/// check passes. While a popup is showing, the current flag is returned and no new popup is
		/// opened.
		/// </summary>
		public override bool CanPopState()
		{
			if (
				string.IsNullOrEmpty(Singleton<MoviePlayerManager>.Instance.CurrentEventID)
				||
				Singleton<MoviePlayerManager>.Instance.CurrentEventType != MoviePlayerManager.EventType.LIVE
			)
			{
				return true;
			}

			if (!_canPopState && !Singleton<PopupManager>.Instance.IsShowingPopup)
			{
				Singleton<UISceneManager>.Instance.IsVisible = true;
				Singleton<PopupManager>.Instance.ShowPopup(
							"Vous allez quitter la séance", "Êtes-vous sûr ? Vous pouvez revenir après.",
							() =>
							{
								_canPopState = true;
								StateManager.StateManager.Instance.PopState();
							},
							"Oui",
							() =>
							{
								_canPopState = false;
							},
							"Non"
						);
			}

			return _canPopState;
		}

		/// <summary>
		/// Sets the flag first, so a live event's confirmation does not block the automatic exit.
		/// </summary>
		public void OnMovieEnded()
		{
			_canPopState = true;
			StateManager.StateManager.Instance.PopState();
		}

		public void OnMovieLoaded()
		{
			HideSpinner();
		}

		public void OnMovieLoadedFailed(MoviePlayer.Error error)
		{
			HideSpinner();
			Singleton<UISceneManager>.Instance.IsVisible = true;
			// The message is shown as "message (code)", e.g. "Timeout (42)".
			Singleton<PopupManager>.Instance.ShowPopup(
				"Error", string.Format("{0} ({1})", error.Message, error.Code),
				null, "OK"
			);
			// Pops right after showing the error popup, so the popup is seen on the previous
			// screen; the flag lets the pop through even for live showings.
			_canPopState = true;
			StateManager.StateManager.Instance.PopState();
		}
	}
}
