/*
 * Shows a movie's title, synopsis and poster and lets the user start playback. Activation shows a
 * spinner, disables the watch button, subscribes to the movie data source and asks it for the
 * movie's details. The success handler runs on the main thread, where it fills the view and
 * enables the button. Watching fades out and, if the video has a URL, pushes the player state with
 * this movie one frame later. Moving back unsubscribes from the data source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BRITENEX.DataModel;
using BRITENEX.App.UI;
using BRITENEX.App.Managers;
using BRITENEX.App.ImageManagement;
using BRITENEX.App.Model;
using BRITENEX.App.MovieDataSource;
using BRITENEX.StateManager;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BRITENEX.App.States {
	public class MovieDescriptionState : UIState<UIBehaviour>
	{
		private bool _movieDetailsLoaded;

		[SerializeField] Text _title;
		[SerializeField] Image _poster;
		[SerializeField] Text _synopsis;
		[SerializeField] Button _watchButton;

		public Movie movie;
		[HideInInspector]
		public UnityEvent OnButtonClicked = new UnityEvent();

		public override void OnActivate() 
		{
			// base.OnActivate is not called here; it runs from OnGotMovieDetails or OnGotError
			// once the fetch answers.
			ShowSpinner();
			_watchButton.interactable = false;
			_movieDetailsLoaded = false;

			Singleton<MovieDataSourceBehaviour>.Instance.OnGotMovieDetails += OnGotMovieDetails;
			Singleton<MovieDataSourceBehaviour>.Instance.OnGotError += OnGotError;

			Singleton<MovieDataSourceBehaviour>.Instance.FetchMovieDetails(movie);

			// Removing before adding keeps exactly one click handler across repeated activations.
			_watchButton.onClick.RemoveListener(OnWatchButtonClicked);
			_watchButton.onClick.AddListener(OnWatchButtonClicked);
		}

		public override void OnMovePrevious()
		{
			base.OnMovePrevious();
			_movieDetailsLoaded = false;

			Singleton<MovieDataSourceBehaviour>.Instance.OnGotMovieDetails -= OnGotMovieDetails;
			Singleton<MovieDataSourceBehaviour>.Instance.OnGotError -= OnGotError;
		}

		public override void OnReload()
		{
			base.OnReload();
			// On reload, the button reflects whether the details had loaded.
			_watchButton.interactable = _movieDetailsLoaded;
		}

		void OnGotMovieDetails(Movie movie) 
		{
			// The UI work is queued for the main thread, since it touches Unity objects.
			Utils.Singleton<Utils.ThreadActionDispatcher>.Instance.EnqueueAction(Utils.ThreadActionDispatcher.QueueType.MainThread, delegate() 
			{
				base.OnActivate();
				// PopulateData reads the field movie, not this handler's parameter.
				PopulateData();
				_movieDetailsLoaded = true;
				_watchButton.interactable = true;
			});
		}

		void OnGotError(string message) 
		{
			base.OnActivate();
			PopulateData();
			HideSpinner();
			_movieDetailsLoaded = false;
			_watchButton.interactable = false;
			Singleton<PopupManager>.Instance.ShowPopup("Attention",
				message, null, "OK", null, String.Empty);
		}

		public void OnWatchButtonClicked()
		{
			FadeOut(1.1f);
			ShowSpinner();
				
			// A null or empty URL stops here: the spinner hides, the button keeps its state and no
			// player state is pushed.
			if (movie.CurrentVideo.URL == null || movie.CurrentVideo.URL.Equals(String.Empty)) {
				HideSpinner();
				Debug.LogError("MOVIE = " + movie.CurrentVideo.URL);
				return;
			}
			_watchButton.interactable = false;
			_uiManager.StartCoroutine(LoadPlayerState());
		}

		public IEnumerator LoadPlayerState()
		{
			yield return null;
			var playerState = Singleton<UISceneManager>.Instance.PlayerState;
			playerState.Movie = movie;
			// The player state is fetched from the scene manager and given this movie before being
			// pushed.
			StateManager.StateManager.Instance.PushState(playerState);
		}

	    public void PopulateData()
	    {
			_title.text = movie.Title;
			_synopsis.text = movie.Synopsis;

			StartCoroutine(LoadPoster());

			// The watch button is shown only for these two sources; for any other source its
			// active state is left unchanged.
			if(Singleton<MovieDataSourceBehaviour>.Instance.MovieSource == MovieSource.API_SOURCE_JALSAVEX || 
				Singleton<MovieDataSourceBehaviour>.Instance.MovieSource == MovieSource.API_SOURCE_BRITENEX)
				_watchButton.gameObject.SetActive(true);
			
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				_synopsis.fontSize = 11;
				_synopsis.lineSpacing = 1.2f;
			}


		    StartCoroutine(WaitCanvasUpdate());
	    }

		IEnumerator WaitCanvasUpdate ()
		{
			yield return new WaitForEndOfFrame ();
			// The synopsis is moved down by half its height: a height of 200 puts it at y = -100.
			float sizeDelta = _synopsis.rectTransform.sizeDelta.y;
			
			//Para repetição dos valores do extremo de y, sendo assim o valor da metade no extremo superior e a metade no extremo de baixo.
			float newY = -1f * (sizeDelta*0.5f);

			var synopsisPos = _synopsis.transform.localPosition;
			_synopsis.transform.localPosition = new Vector3(synopsisPos.x, newY, synopsisPos.z);
		}

		IEnumerator LoadPoster() 
		{
			// Without a poster URL the poster is left untouched.
			if(String.IsNullOrEmpty(movie.PosterURL))
				yield break;
			
			if (movie.PosterSprite != null)
			{
				_poster.color = new Color(1, 1, 1, 1);
				_poster.sprite = movie.PosterSprite;

				yield break;
			}

			_poster.color = new Color(1, 1, 1, 0.1f);
		    // Requests four times the displayed size: a preferred width of 50 asks for 200 pixels,
		    // which is also the crop target.
		    int expectedWidth = Convert.ToInt32(_poster.preferredWidth) * 4;
		    int expectedHeight = Convert.ToInt32(_poster.preferredHeight) * 4;
		    
		    var imageResource = new ImageResource
		    {
		        URL = movie.PosterURL,
		        ExpectedWidth = expectedWidth,
		        ExpectedHeight=  expectedHeight
		    };

		    Singleton<ImageManager>.Instance.LoadImageResource(imageResource,
		        (Texture2D texture) => {
		            if (texture != null) 
		            {
		                var cropRect = ImageUtilities.GetCropRect(texture, 
		                    new Vector2(expectedWidth, expectedHeight));
		                _poster.sprite = Sprite.Create(texture,
		                        cropRect,
		                        new Vector2(0.5f, 0.5f));
		                // Cached on the movie, so the next visit takes the early branch above
		                // without downloading.
		                movie.PosterSprite = _poster.sprite;
		                
		                StartCoroutine(FadeInPoster());
		            }
		        }, null);
		}

		IEnumerator FadeInPoster() 
		{
			// Raises alpha from 0.2 toward 1 in steps of 0.2, waiting 0.06 seconds between steps.
			var alpha = 0.2f;
		    while(alpha <= 1)
		    {
		        _poster.color = new Color(1f, 1f, 1f, alpha);
		        yield return new WaitForSeconds(0.06f);
		        alpha += 0.2f;
		    }
		}
	}
}
