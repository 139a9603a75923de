/*
 * Shows the movie list for the data source currently selected on MovieDataSourceBehaviour, with
 * one of three serialized UIList instances picked per source. On activation it either restores a
 * list that already holds items or subscribes to the source's events and starts a fetch, whose
 * results come back through OnGotMovies or OnGotErrors and are marshalled onto the main thread.
 * PopulateList wraps each Movie in a MovieCard, and each card loads its poster through
 * ImageManager when its prefab is attached. Posters are cached back onto the Movie so a reattached
 * or reloaded card reuses the sprite. Leaving the state stops any pending load and unsubscribes
 * from the source events.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BRITENEX.App.ImageManagement;
using BRITENEX.App.Model;
using BRITENEX.App.MovieDataSource;
using BRITENEX.App.UI;
using BRITENEX.DataModel;
using BRITENEX.StateManager;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BRITENEX.App.States
{
	public class MovieListState : UIState<UIBehaviour>
	{
		#region Custom Publics enums

		/// <summary>
		/// Tracks a card's poster: NotLoaded allows a new download, Loading blocks duplicate
		/// requests, Loaded means the sprite is in place.
		/// </summary>
		public enum MovieCardLoadingState
		{
			NotLoaded,
			Loading,
			Loaded,
		}

		#endregion Custom Publics enums

		#region Serializable Fields

		[SerializeField] private GameObject _noMovie;
		[SerializeField] private Text _title;
		[SerializeField] private UIList _listLatest;
		[SerializeField] private UIList _list3D;
		[SerializeField] private UIList _list360;
		[SerializeField] private UIPager _pager;

		#endregion Serializable Fields

		#region Private Members

		/// <summary>
		/// The list in use for the current source; OnActivate or OnReload assigns it, and every
		/// other method works on it.
		/// </summary>
		private UIList _uiList;

		/// <summary>
		/// Set once movies have arrived; it makes OnReload refresh the existing cards instead of
		/// fetching again.
		/// </summary>
		private bool _gotMovies;

		/// <summary>
		/// Handle of the fetch coroutine, kept so leaving the state can stop it.
		/// </summary>
		private Coroutine _loadList;

		#endregion Private Members

		// helper class to deal with movies cards
		internal sealed class MovieCard : UIListItem
		{
			/// <summary>
			/// Title length cap: titleText keeps a title of up to 20 characters as it is, and a
			/// 25-character title becomes its first 20 characters followed by "...".
			/// </summary>
			static int MaxNumberofChar = 20;
			
			#region Private Members

			private MovieCardLoadingState _loadingState;

			#endregion Private Members

			#region Public Properties

			public MovieCardLoadingState LoadingState
			{
				get { return _loadingState; }
			}

			/// <summary>
			/// Behaviour that runs the fade coroutine; PopulateList sets it to the owning state,
			/// and a null value would throw once a download succeeds.
			/// </summary>
			public MonoBehaviour ParentBehaviour { get; set; }

			#endregion Public Properties

			#region Public Methods

			/// <summary>
			/// Downloads again when there is no sprite or the state was reset to NotLoaded;
			/// otherwise it only restores full opacity on the poster already shown.
			/// </summary>
			public void ReloadImage()
			{
				if (!GameObject)
				{
					return;
				}

				Image imagePoster = GameObject.GetComponent<Image>();
				if (imagePoster.sprite == null || _loadingState == MovieCardLoadingState.NotLoaded)
				{
					Movie movie = (Movie)DataContext;
					LoadPosterFromURL(movie);
				}
				else
				{
					imagePoster.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
				}
			}

			/// <summary>
			/// Resets the state before the null check, so a detached card can still download again
			/// later; any late download callback is dropped by the image check in
			/// LoadPosterFromURL.
			/// </summary>
			public void CancelLoadPoster()
			{
				_loadingState = MovieCardLoadingState.NotLoaded;
				if (GameObject == null)
				{
					return;
				}

				Image imagePoster = GameObject.GetComponent<Image>();
				imagePoster.sprite = null;
			}

			#endregion Public Methods

			#region Private Methods

			private void LoadPosterFromURL(Movie movie)
			{
				// Without a URL the placeholder children are shown, and the state stays NotLoaded.
				if (string.IsNullOrEmpty(movie.PosterURL))
				{
					UpdateEmptyCover(true);
					return;
				}

				// Stops a second request while one is Loading, or after the poster is Loaded.
				if (_loadingState != MovieCardLoadingState.NotLoaded)
				{
					return;
				}

				_loadingState = MovieCardLoadingState.Loading;

				Image imagePoster = GameObject.GetComponent<Image>();
				// A sprite cached on the Movie by an earlier download is reused at once, with no
				// network call.
				if (movie.PosterSprite != null)
				{
					imagePoster.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
					imagePoster.sprite = movie.PosterSprite;
					UpdateEmptyCover(false);
					_loadingState = MovieCardLoadingState.Loaded;
				}
				else
				{
					// The poster is dimmed to 0.1 alpha while its image downloads.
					imagePoster.color = new Color(1.0f, 1.0f, 1.0f, 0.1f);

					// The image is requested at four times the card's size, so a 150x220 rect asks
					// for 600x880.
					int expectedWidth = System.Convert.ToInt32(RectArea.width) * 4;
					int expectedHeight = System.Convert.ToInt32(RectArea.height) * 4;
					ImageResource imageResource = new ImageResource
					{
						URL = movie.PosterURL,
						ExpectedWidth = expectedWidth,
						ExpectedHeight = expectedHeight
					};

					Singleton<ImageManager>.Instance.LoadImageResource(imageResource, (texture) =>
					{
						// A card detached before the download ended leaves its old prefab, maybe
						// another card's now, as it is.
						if (!GameObject || GameObject.GetComponent<Image>() != imagePoster)
						{
							return;
						}

						// On iPhone the whole texture is used; other platforms get a crop rect
						// computed from the requested size.
						Rect imageRect = Application.platform == RuntimePlatform.IPhonePlayer
							? new Rect(0, 0, texture.width, texture.height)
							: ImageUtilities.GetCropRect(texture, new Vector2(expectedWidth, expectedHeight));

						// The sprite is built with a centred pivot.
						imagePoster.sprite = Sprite.Create(texture, imageRect, new Vector2(0.5f, 0.5f));
						// Texture and sprite are stored on the Movie, so later cards for the same
						// movie take the cached branch above.
						movie.Poster = texture;
						movie.PosterSprite = imagePoster.sprite;
						UpdateEmptyCover(false);
						_loadingState = MovieCardLoadingState.Loaded;
						// FadeIn yields, so it must run as a coroutine on a MonoBehaviour.
						ParentBehaviour.StartCoroutine(FadeIn());
					}, () =>
					{
						if (!GameObject || GameObject.GetComponent<Image>() != imagePoster)
						{
							return;
						}

						UpdateEmptyCover(true);
						// On failure the state goes back to NotLoaded, so a later ReloadImage
						// retries the download.
						_loadingState = MovieCardLoadingState.NotLoaded;
					});
				}
			}

			/// <summary>
			/// Toggles every child object that carries an Image, inactive ones included, and never
			/// the card's own poster: true shows the empty-cover placeholder and false hides it.
			/// </summary>
			private void UpdateEmptyCover(bool enable)
			{
				if (!GameObject)
				{
					return;
				}

				if (GameObject.transform.childCount > 0)
				{
					Image[] uiChildren = GameObject.GetComponentsInChildren<Image>(true);
					foreach (Image child in uiChildren)
					{
						if (child.gameObject != GameObject)
						{
							child.gameObject.SetActive(enable);
						}
					}
				}
			}

			/// <summary>
			/// Raises alpha from 0.2 in steps of 0.2, holding each step for 0.06 s.
			/// </summary>
			private IEnumerator FadeIn()
			{
				if (!GameObject)
				{
					yield break;
				}

				Image image = GameObject.GetComponent<Image>();
				for (float alpha = 0.2f; alpha <= 1.0f; alpha += 0.2f)
				{
					image.color = new Color(1.0f, 1.0f, 1.0f, alpha);
					yield return new WaitForSeconds(0.06f);
				}
			}

			/// <summary>
			/// Clears the sprite and all click listeners before the prefab is handed to another
			/// card, so it does not keep this movie's poster or handler.
			/// </summary>
			public override void OnBeforeDetachPrefab()
			{
				if (!GameObject)
				{
					return;
				}

				CancelLoadPoster();
				GameObject.GetComponent<Button>().onClick.RemoveAllListeners();
			}

			/// <summary>
			/// Runs each time a prefab is bound to this card: it names the object, sets the title
			/// text, wires the click and starts the poster load.
			/// </summary>
			public override void OnAfterAttachPrefab()
			{
				if (!GameObject)
				{
					return;
				}

				Movie movie = (Movie)DataContext;
				GameObject.name = movie.Title;

				string movieTitle = movie.Title;
				StringBuilder titleText = new StringBuilder();
				if (movieTitle.Length > MaxNumberofChar)
				{
					titleText.Append(movieTitle.Remove(MaxNumberofChar));
					titleText.Append("...");
				}
				else
				{
					titleText.Append(movieTitle);
				}
				//poster title display
				if(GameObject.transform.Find("Title")!= null)
					GameObject.transform.Find("Title").GetComponent<Text>().text = movie.Title;

				// The click handler captures this card's movie. For the 360 source it opens the
				// player directly; every other source opens the description screen.
				GameObject.GetComponent<Button>().onClick.AddListener(() =>
				{
					if (Singleton<MovieDataSourceBehaviour>.Instance.MovieSource == MovieSource.API_SOURCE_360)
					{
						PlayerState playerState = Singleton<UISceneManager>.Instance.PlayerState;
						playerState.Movie = movie;
						StateManager.StateManager.Instance.PushState(playerState);
					}
					else
					{
						MovieDescriptionState movieDescState = Singleton<UISceneManager>.Instance.MovieDescriptionStateState;
						movieDescState.movie = movie;
						StateManager.StateManager.Instance.PushState(movieDescState);
					}
				});

				LoadPosterFromURL(movie);
			}

			public override void ReloadItem()
			{
				if (!GameObject)
				{
					return;
				}

				ReloadImage();
			}

			#endregion Private Methods
		}

		#region Unity lifecycle

		/// <summary>
		/// All lists start hidden; OnActivate shows only the one for the current source.
		/// </summary>
		public void Awake()
		{
			_list3D.gameObject.SetActive(false);
			_list360.gameObject.SetActive(false);
			_listLatest.gameObject.SetActive(false);
		}

		#endregion Unity lifecycle

		#region UIState Methods

		/// <summary>
		/// Subscribes to the source events before choosing the list, so the fetch started below
		/// always has its handlers in place.
		/// </summary>
		public override void OnActivate()
		{
			base.OnActivate();
			_noMovie.SetActive(false);
			Singleton<MovieDataSourceBehaviour>.Instance.OnGotMovies += OnGotMovies;
			Singleton<MovieDataSourceBehaviour>.Instance.OnGotError += OnGotErrors;

			switch (Singleton<MovieDataSourceBehaviour>.Instance.MovieSource)
			{
				case MovieSource.API_SOURCE_JALSAVEX:
					_title.text = "Latest trailers";
					_uiList = _listLatest;
					_pager.UIList = _listLatest;
					break;

				case MovieSource.API_SOURCE_BRITENEX:
					_title.text = "3D videos";
					_uiList = _list3D;
					_pager.UIList = _list3D;
					break;

				case MovieSource.API_SOURCE_360:
					_title.text = "360 videos";
					_uiList = _list360;
					_pager.UIList = _list360;
					break;			
			}

			_uiList.gameObject.SetActive (true);
			_pager.ResetPageCount();

			// A list that still holds items from an earlier visit is restored and its cards
			// refreshed, and no new fetch is made.
			if (_uiList.IsEmpty == false)
			{
				//The list restore last header and content position.
				_uiList.RestartList();
				OnReload();
				return;
			}

			gameObject.SetActive(true);

			_loadList = StartCoroutine(LoadMovies());
		}

		/// <summary>
		/// Leaving forward hides the list without StopList, so its items stay for when this state
		/// is reloaded.
		/// </summary>
		public override void OnMoveNext()
		{
			base.OnMoveNext();
			_uiList.gameObject.SetActive(false);
			if (_loadList != null)
			{
				StopCoroutine(_loadList);
			}
			Singleton<MovieDataSourceBehaviour>.Instance.OnGotMovies -= OnGotMovies;
			Singleton<MovieDataSourceBehaviour>.Instance.OnGotError -= OnGotErrors;
		}

		/// <summary>
		/// Going back stops any pending fetch, and StopList saves the list's position before it is
		/// hidden.
		/// </summary>
		public override void OnMovePrevious()
		{
			base.OnMovePrevious();

			if (_loadList != null)
			{
				StopCoroutine(_loadList);
			}

			//The list save last header and content position.
			_uiList.StopList();
			_uiList.gameObject.SetActive(false);

			Singleton<MovieDataSourceBehaviour>.Instance.OnGotMovies -= OnGotMovies;
			Singleton<MovieDataSourceBehaviour>.Instance.OnGotError -= OnGotErrors;
		}

		/// <summary>
		/// Called when this state comes back to the top. If movies were already received, each card
		/// reloads its poster; otherwise it resubscribes and fetches again.
		/// </summary>
		public override void OnReload()
		{
			base.OnReload();
			gameObject.SetActive(true);
			_uiList.gameObject.SetActive(true);
			
			if (_gotMovies)
			{
				foreach (UIListItem item in _uiList.Items)
				{
					item.ReloadItem();
				}
			}
			else
			{
				_uiList = GetComponentInChildren<UIList>();

				Singleton<MovieDataSourceBehaviour>.Instance.OnGotMovies += OnGotMovies;
				Singleton<MovieDataSourceBehaviour>.Instance.OnGotError += OnGotErrors;

				switch (Singleton<MovieDataSourceBehaviour>.Instance.MovieSource)
				{
					case MovieSource.API_SOURCE_JALSAVEX:
						_title.text = "Latest trailers";
						break;

					case MovieSource.API_SOURCE_BRITENEX:
						_title.text = "3D videos";
						break;

					case MovieSource.LOCAL_SOURCE:
						_title.text = "Local videos";
						break;
				}

				_loadList = StartCoroutine(LoadMovies());
			}
		}

		#endregion UIState Methods

		/// <summary>
		/// Rebuilds the list from scratch: it clears, adds one card per movie with this state as
		/// ParentBehaviour, and calls Rebuild only after every item is added. An empty result shows
		/// the no-movie object.
		/// </summary>
		private void PopulateList(List<Movie> listMovies)
		{
			_uiList.Clear();

			foreach (Movie m in listMovies)
			{
				MovieCard item = new MovieCard { DataContext = m, ParentBehaviour = this };
				_uiList.Items.Add(item);
			}

			if (listMovies.Count == 0)
			{
				if (_noMovie != null)
				{
					_noMovie.SetActive(true);
				}
			}

			_uiList.Rebuild();
		}

		/// <summary>
		/// Waits one frame before showing the spinner and requesting the list; the outcome arrives
		/// later through OnGotMovies or OnGotErrors.
		/// </summary>
		private IEnumerator LoadMovies()
		{
			yield return null;

			ShowSpinner();

			Singleton<MovieDataSourceBehaviour>.Instance.FetchMovieList();
		}

		public void OnGotMovies(List<Movie> movies)
		{
			// do not change UI in a non-main thread (e.g. not in this delegate)
			Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread,
			 () =>
			 {
				 FadeIn();
				 PopulateList(movies);
				 HideSpinner();
				 // Set last, so that from now on OnReload refreshes cards instead of fetching.
				 _gotMovies = true;
			 });
		}

		/// <summary>
		/// Hides the spinner and shows the error; the popup's OK leaves this state.
		/// </summary>
		public void OnGotErrors(string message)
		{
			// do not change UI in a non-main thread (e.g. not in this delegate)
			Singleton<ThreadActionDispatcher>.Instance.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread,
			 () =>
			 {
				 HideSpinner();
				
				 Singleton<PopupManager>.Instance.ShowPopup(
						"An error has occurred", message,
						() => StateManager.StateManager.Instance.PopState(), "OK", null
					);
			 });
		}

		/// <summary>
		/// Builds one fixed movie with a single video and hands it to PopulateList, which replaces
		/// the list's contents.
		/// </summary>
		private void AddStandardTestMovie()
		{
			Movie movie = new Movie
			{
				Title = "Argo",
				Synopsis = "Argo Fuck Yourself",
				ProductionYear = "2012",
				PosterURL = "https://s3-eu-west-1.amazonaws.com/jalsavex-unicorn/argo/poster.jpg",
				IsDRM = false,
				IsPlayable = true,
			};

			Video video = new Video
			{
				ID = 1,
				Text = "English",
				LanguageCode = "en",
				URL = "https://s3-eu-west-1.amazonaws.com/jalsavex-unicorn/argo/argo.mp4"
			};
			movie.Videos.Add(video);

			List<Movie> movies = new List<Movie> { movie };
			PopulateList(movies);
		}

		/// <summary>
		/// Builds one fixed DRM streaming movie with two language videos and a subtitle, then
		/// passes it to PopulateList.
		/// </summary>
		private void AddStreamingTestMovie()
		{
			Movie movie = new Movie
			{
				Title = "Gravity",
				Synopsis = "Bruno dans l'Espace en streaming",
				ProductionYear = "2013",
				PosterURL = "http://cdn.moviehost.example/imagesnew/bigCover/MEDP102969.jpg",
				IsDRM = true,
				IsPlayable = true,
				IsLocal = false,
			};

			Video videoEN = new Video
			{
				ID = 2,
				Text = "English",
				LanguageCode = "en",
				URL = "https://ms3.test.expressplay.com:8443/hms/ms3/rights/?b=EXPRESSPLAY_TOKEN_PLACEHOLDER#https%3A%2F%2Fcdn.moviehost.example%2Fdash%2Fwarner_gravity_vm_feature%2Fwarner_gravity_vm_feature.mpd".Replace(".mpd", "._en_.mpd")
			};
			movie.Videos.Add(videoEN);

			Video videoFR = new Video
			{
				ID = 3,
				Text = "Français",
				LanguageCode = "fre",
				URL = "https://ms3.test.expressplay.com:8443/hms/ms3/rights/?b=EXPRESSPLAY_TOKEN_PLACEHOLDER#https%3A%2F%2Fcdn.moviehost.example%2Fdash%2Fwarner_gravity_vm_feature%2Fwarner_gravity_vm_feature.mpd".Replace(".mpd", "._fre_.mpd")
			};
			movie.Videos.Add(videoFR);

			Subtitle subtitle = new Subtitle
			{
				Text = "Français",
				SubtitleURL = "https://cdn.moviehost.example/images/sub/warner_gravity.vtt"
			};
			movie.Subtitles.Add(subtitle);

			List<Movie> movies = new List<Movie> { movie };
			PopulateList(movies);
		}

		/// <summary>
		/// Builds one fixed local DRM movie whose two language videos share a file under
		/// persistentDataPath, then passes it to PopulateList.
		/// </summary>
		private void AddOfflineTestMovie()
		{
			Movie movie = new Movie
			{
				Title = "Gravity",
				Synopsis = "Bruno dans l'Espace hors ligne",
				ProductionYear = "2013",
				PosterURL = "http://cdn.moviehost.example/imagesnew/bigCover/MEDP102969.jpg",
				IsDRM = true,
				IsPlayable = true,
				IsLocal = true,
			};

			string offlineMovie = Application.persistentDataPath + "/gravity.mlv";
			Video video = new Video
			{
				ID = 3,
				Text = "Français",
				LanguageCode = "fre",
				URL = offlineMovie
			};
			movie.Videos.Add(video);

			Video videoEN = new Video
			{
				ID = 2,
				Text = "English",
				LanguageCode = "en",
				URL = offlineMovie
			};
			movie.Videos.Add(videoEN);

			Subtitle subtitle = new Subtitle
			{
				Text = "Français",
				SubtitleURL = "https://cdn.moviehost.example/images/sub/warner_gravity.vtt"
			};
			movie.Subtitles.Add(subtitle);

			List<Movie> movies = new List<Movie> { movie };
			PopulateList(movies);
		}
	}
}
