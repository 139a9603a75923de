/*
 * Lets the user pick a movie source and then opens the matching screen. Selection events are
 * subscribed on activate or reload and unsubscribed when the state is left. A selection starts a
 * coroutine that stores the source and pushes either the file explorer, after an external storage
 * permission check, or the movie list. While the network manager reports a private room, the local
 * and 360 buttons are disabled and faded to half opacity.
 */
using BRITENEX.App.MovieDataSource;
using BRITENEX.App.Networking;
using BRITENEX.App.UI;
using BRITENEX.StateManager;
using BRITENEX.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
namespace BRITENEX.App.States
{
	public class MovieSourceState : UIState<UIMovieSourceManager>
	{
		#region UIState Methods

		public override void OnActivate()
		{
			base.OnActivate();
			_uiManager.OnMovieSourceSelected += OnMovieSourceSelected;
			RefreshSources();
		}

		public override void OnMoveNext()
		{
			base.OnMoveNext();
			_uiManager.OnMovieSourceSelected -= OnMovieSourceSelected;
		}

		public override void OnMovePrevious()
		{
			base.OnMovePrevious();
			// Both buttons are made interactable again on the way back, whatever the room state.
			_uiManager.LocalSource.interactable = true;
			_uiManager.ThreeSixtySource.interactable = true;

			_uiManager.OnMovieSourceSelected -= OnMovieSourceSelected;
		}

		public override void OnReload()
		{
			base.OnReload();
			_uiManager.OnMovieSourceSelected += OnMovieSourceSelected;
			RefreshSources();
		}

		#endregion

		public void OnMovieSourceSelected(MovieSource source)
		{
			// The coroutine runs on the UI manager's behaviour.
			_uiManager.StartCoroutine(LoadMovieListState(source));
		}

		public IEnumerator LoadMovieListState(MovieSource source)
		{
			yield return null;

			// The source is stored before any push, so the next state reads the new source when it
			// activates.
			Singleton<MovieDataSourceBehaviour>.Instance.SetAPISource(source);

			if (source == MovieSource.LOCAL_SOURCE)
			{
				// Without permission a popup asks for it; the file explorer opens only if the
				// request callback reports it was granted.
				if (!AppManager.CheckExternalStoragePermission())
				{
					Singleton<PopupManager>.Instance.ShowPopup(
						"External storage", "You need to enable the external storage permission to access your files",
						() => AppManager.RequestExternalStoragePermission((status) =>
						{
							if (!status) return;
							FileExplorerState fileExplorerState = Singleton<UISceneManager>.Instance.FileExplorerState;
							StateManager.StateManager.Instance.PushState(fileExplorerState);
						}),
						"Ok", null, "Cancel"
					);
				}
				else
				{
					FileExplorerState fileExplorerState = Singleton<UISceneManager>.Instance.FileExplorerState;
					StateManager.StateManager.Instance.PushState(fileExplorerState);
				}
			}
			else
			{
				MovieListState movieListState = Singleton<UISceneManager>.Instance.MovieListState;
				StateManager.StateManager.Instance.PushState(movieListState);
			}
		}

		public void RefreshSources()
		{
			_uiManager.LocalSource.interactable = !Singleton<NetworkManager>.Instance.InPrivateRoom;
			_uiManager.ThreeSixtySource.interactable = !Singleton<NetworkManager>.Instance.InPrivateRoom;

			StartCoroutine(FadeUi(!Singleton<NetworkManager>.Instance.InPrivateRoom, _uiManager.LocalSource.GetComponent<CanvasGroup>()));
			StartCoroutine(FadeUi(!Singleton<NetworkManager>.Instance.InPrivateRoom, _uiManager.ThreeSixtySource.GetComponent<CanvasGroup>()));
		}

		/// <summary>
		/// Interactable state changes at once. Alpha then eases for about one second of frames
		/// toward 1 or 0.5, each frame lerping from the current alpha by a smoothstep weight that
		/// grows with elapsed time.
		/// </summary>
		private IEnumerator FadeUi(bool isEnabled, CanvasGroup canvasGroup)
		{
			if (canvasGroup == null)
			{
				yield break;
			}

			float finalAlpha = isEnabled ? 1.0f : 0.5f;
			float lerp = 0.0f;
			canvasGroup.interactable = isEnabled;
			canvasGroup.blocksRaycasts = isEnabled;

			while (lerp < 1.0f)
			{
				canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, finalAlpha, Mathf.SmoothStep(0.0f, 1.0f, lerp));
				lerp += Time.deltaTime;
				yield return null;
			}
		}
	}
}
