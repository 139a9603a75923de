/*
 * A UI state for browsing the file system through the FileExplorerManager singleton. The manager's
 * OnContentChanged event drives PopulateContentGrid, which refreshes the favorite icon, the
 * navigation buttons, the header texts and the grid. Grid items raise a static OnItemSelected
 * event. Choosing a directory calls ChangeDirectory, while choosing a file builds a local Movie,
 * fetches its details, detects its video format and pushes the player state. All listeners are
 * added in OnEnable and removed in OnDisable.
 */
using System.Collections.Generic;
using System.IO;
using BRITENEX.App.FileExplorer;
using BRITENEX.App.FileExplorer.UI;
using BRITENEX.App.MovieDataSource;
using BRITENEX.App.UI;
using BRITENEX.App.VideoDetection;
using BRITENEX.Controls;
using BRITENEX.DataModel;
using BRITENEX.StateManager;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Application = UnityEngine.Application;

namespace BRITENEX.App.States
{
    public class FileExplorerState : UIState <UIBehaviour>
    {
        #region private types
        /// <summary>
        /// A grid item bound to one FileSystemInfo. It adds its click listener to the formatter's
        /// button when a prefab is attached and removes it before detach, so a detached prefab no
        /// longer reports clicks for this item.
        /// </summary>
        internal class ContentEntry : UIGridItem
        {
            #region public types
            public delegate void ItemEvent(ContentEntry item);
            #endregion

            #region public properties
            public FileSystemInfo ContentInfo;
            #endregion
            
            #region public events
            /// <summary>
            /// The event is static and shared by all entries, so the single subscription in
            /// OnEnable receives clicks from every entry. OnDisable must unsubscribe, because the
            /// static event keeps the state referenced.
            /// </summary>
            public static event ItemEvent OnItemSelected;
            #endregion

            #region public methods
            public override void ReloadItem()
            {
            }
            public override void OnBeforeDetachPrefab()
            {
                if (_formatter)
                {
                    _formatter.Button.onClick.RemoveListener(OnItemClicked);
                }
            }

            public override void OnAfterAttachPrefab()
            {
                // The formatter is looked up on every attach and stored, so the following
                // OnBeforeDetachPrefab removes the listener from the same button.
                _formatter = GameObject.GetComponent <ContentFormatter>();
                if (_formatter) _formatter.PopulateData(ContentInfo);
                
                _formatter.Button.onClick.AddListener(OnItemClicked);
            }
            #endregion
            
            #region private methods
            void OnItemClicked()
            {
                // When no state is subscribed, for example while the explorer is disabled, a click
                // is ignored.
                if (OnItemSelected != null)
                {
                    OnItemSelected(this);
                }
            }
            #endregion
            
            #region private fields
            ContentFormatter _formatter;
            #endregion
        }
        #endregion

        #region public methods
        protected void OnEnable()
        {
            _parentButton.onClick.AddListener(OnParentButtonClicked);
            _favoriteButton.onClick.AddListener(OnFavoriteButtonClicked);
            // The method group is bound to the same Instance here and in OnDisable, so the two
            // delegates compare equal and RemoveListener can find and remove this listener.
            _childButton.onClick.AddListener(Singleton <FileExplorerManager>.Instance.PopChildDirectory);
            
            ContentEntry.OnItemSelected += OnContentEntrySelected;
            Singleton <FileExplorerManager>.Instance.OnContentChanged.AddListener(PopulateContentGrid);
            VRInputManager.CurrentInputModule.UpdateAllRaycasters();
        }

        protected void OnDisable()
        {
            _parentButton.onClick.RemoveListener(OnParentButtonClicked);
            _favoriteButton.onClick.RemoveListener(OnFavoriteButtonClicked);
            _childButton.onClick.RemoveListener(Singleton <FileExplorerManager>.Instance.PopChildDirectory);
                
            ContentEntry.OnItemSelected -= OnContentEntrySelected;
            // A destroyed Unity object tests as false, so removal is skipped once the manager is
            // gone.
            if(Singleton <FileExplorerManager>.Instance)
                Singleton <FileExplorerManager>.Instance.OnContentChanged.RemoveListener(PopulateContentGrid);
        }

        /// <summary>
        /// Re-enables pointer interaction on the curved canvas, then asks the manager to list the
        /// current directory. The grid itself is rebuilt only in PopulateContentGrid, the
        /// OnContentChanged listener.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            CustomCurvedUI.CustomCurvedUISettings curvedUI = GetComponent <CustomCurvedUI.CustomCurvedUISettings>();
            if (curvedUI)
            {
                curvedUI.Interactable = true;
                curvedUI.BlocksRaycasts = true;
            }
            
            Singleton <FileExplorerManager>.Instance.ListCurrentDirectory();
        }

        /// <summary>
        /// Leaving this state turns off interaction and raycast blocking, so the hidden panel stops
        /// taking pointer input. OnActivate and OnReload turn both back on.
        /// </summary>
        public override void OnMovePrevious()
        {
            base.OnMovePrevious();

            CustomCurvedUI.CustomCurvedUISettings curvedUI = GetComponent <CustomCurvedUI.CustomCurvedUISettings>();
            if (curvedUI)
            {
                curvedUI.Interactable = false;
                curvedUI.BlocksRaycasts = false;
            }
        }

        public override void OnMoveNext()
        {
            base.OnMoveNext();

            CustomCurvedUI.CustomCurvedUISettings curvedUI = GetComponent <CustomCurvedUI.CustomCurvedUISettings>();
            if (curvedUI)
            {
                curvedUI.Interactable = false;
                curvedUI.BlocksRaycasts = false;
            }
        }

        public override void OnReload()
        {
            base.OnReload();

            CustomCurvedUI.CustomCurvedUISettings curvedUI = GetComponent <CustomCurvedUI.CustomCurvedUISettings>();
            if (curvedUI)
            {
                curvedUI.Interactable = true;
                curvedUI.BlocksRaycasts = true;
            }
        }
        #endregion

        #region private methods
        void OnContentEntrySelected(ContentEntry contentEntry)
        {
            // Child history is cleared on every selection, directory or file. PopulateContentGrid
            // then disables the child button because ChildDirectories is empty.
            Singleton <FileExplorerManager>.Instance.ChildDirectories.Clear();
            if (contentEntry.ContentInfo is DirectoryInfo)
            {
                DirectoryInfo info = contentEntry.ContentInfo as DirectoryInfo;
                Singleton <FileExplorerManager>.Instance.ChangeDirectory(info);
            }
            else if (contentEntry.ContentInfo is FileInfo)
            {
                FileInfo info = contentEntry.ContentInfo as FileInfo;
                var url = info.FullName;
                if(Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    url = string.Format("file://{0}", url).Replace(" ", "%20");
                }
                // Duration is set to "0" here and later read with int.Parse in OnGotMovieDetails,
                // so it must remain an integer string unless the data source replaces it.
                Movie movie = new Movie()
                {
                    Title = contentEntry.ContentInfo.Name,
                    IsLocal = true,
                    LocalPath = info.FullName,
                    Videos = new List <Video>()
                    {
                        new Video()
                        {
                            URL = url
                        }
                    },
                    Duration = "0"
                };
                
                FadeOut(1.1f);
                ShowSpinner();
                // The handler is subscribed before the fetch starts, so a result raised during
                // FetchMovieDetails is still received. OnGotMovieDetails then unsubscribes it,
                // making each subscription one-shot.
                Singleton <MovieDataSourceBehaviour>.Instance.OnGotMovieDetails += OnGotMovieDetails;
                Singleton <MovieDataSourceBehaviour>.Instance.FetchMovieDetails(movie);
            }
        }

        /// <summary>
        /// The second step of file playback. It receives the fetched Movie, starts format detection
        /// on the current video's URL, and only in the detection callback stores the format, hands
        /// the movie to the player state and pushes that state.
        /// </summary>
        void OnGotMovieDetails(Movie movie)
        {
            // int.Parse throws FormatException if Duration is not an integer string, and in that
            // case the unsubscribe below is not reached.
            Singleton <VideoDetectionManager>.Instance.DetectVideoFormat((format) =>
            {
                movie.CurrentVideo.VideoFormat = format;
                PlayerState playerState = Singleton <UISceneManager>.Instance.PlayerState;
                playerState.Movie = movie;
                StateManager.StateManager.Instance.PushState(playerState);
            }, movie.CurrentVideo.URL, int.Parse(movie.Duration));
            // The unsubscribe runs right after detection starts, not after it finishes. It stops
            // later detail results from reaching this state, while the pending format callback
            // still runs.
            Singleton <MovieDataSourceBehaviour>.Instance.OnGotMovieDetails -= OnGotMovieDetails;
        }

        void OnParentButtonClicked()
        {
            Singleton <FileExplorerManager>.Instance.GoToParent();
        }

        void OnFavoriteButtonClicked()
        {
            // The boolean result of AddFavorite alone decides the icon: true shows the on sprite
            // and false shows the off sprite.
            if (_favoriteManager.AddFavorite(Singleton <FileExplorerManager>.Instance.CurrentDirectory))
                _favoriteButton.image.sprite = _favoriteSpriteOn;
            else
                _favoriteButton.image.sprite = _favoriteSpriteOff;
        }

        /// <summary>
        /// Called with the manager's listing of the current directory. Button states and header
        /// texts are read from the manager, not from contentInfos.
        /// </summary>
        void PopulateContentGrid(List <FileSystemInfo> contentInfos)
        {
            if (_favoriteManager.IsFavorites(Singleton <FileExplorerManager>.Instance.CurrentDirectory))
                _favoriteButton.image.sprite = _favoriteSpriteOn;

            else
                _favoriteButton.image.sprite = _favoriteSpriteOff;

            if (Singleton <FileExplorerManager>.Instance.ParentExists())
            {
                _parentButton.interactable = true;
                _parentButton.image.color = Color.white;
            }
            else
            {
                _parentButton.interactable = false;
                // A disabled button keeps its white tint but drops to 0.25 alpha, so it appears
                // faded.
                _parentButton.image.color = new Color(1f, 1f, 1f, 0.25f);
            }

            if (Singleton <FileExplorerManager>.Instance.ChildDirectories.Count == 0)
            {
                _childButton.interactable = false;
                _childButton.image.color = new Color(1f, 1f, 1f, 0.25f);
            }
            else
            {
                _childButton.interactable = true;
                _childButton.image.color = Color.white;
            }
            var text = Singleton <FileExplorerManager>.Instance.CurrentDirectory.FullName;
            // A path of 23 or more characters keeps its first 23 characters plus "...". For
            // example, C:\Media\Videos\Holiday\Clips (29 characters) becomes
            // C:\Media\Videos\Holiday..., and a path of exactly 23 characters keeps every
            // character but still gets the ellipsis.
            if (text.Length >= MAX_CHARACTERS_PATH_HEADER)
            {
                text = text.Substring(0, MAX_CHARACTERS_PATH_HEADER) + "...";
            }
            _currentPathText.text = text;
            
            text = Singleton <FileExplorerManager>.Instance.CurrentDirectory.Name;
            // The same rule applies with a limit of 14 characters. For example, "Summer Holidays"
            // (15 characters) becomes "Summer Holiday...".
            if (text.Length >= MAX_CHARACTERS_TITLE_HEADER)
            {
                text = text.Substring(0, MAX_CHARACTERS_TITLE_HEADER) + "...";
            }
            _currentDirectoryTitleText.text = text;
            
            List <ContentEntry> entries = new List <ContentEntry>();
            // The grid is cleared before new items are added, so no entries from the previous
            // directory remain. An empty contentInfos list leaves an empty grid after Rebuild.
            _itemGrid.Clear();

            foreach (FileSystemInfo contentInfo in contentInfos)
            {
                entries.Add(new ContentEntry()
                {
                    ContentInfo = contentInfo
                });
            }
            
            // Entries are added in the order of contentInfos, one per FileSystemInfo, and Rebuild
            // is called only after all of them are in place.
            _itemGrid.Items.AddRange(entries.ToArray());
            _itemGrid.Rebuild();
        }
        #endregion

        #region private fields
        const int MAX_CHARACTERS_PATH_HEADER  = 23;
        const int MAX_CHARACTERS_TITLE_HEADER = 14;

        #region UI elements
        [Header("UI Elements")]
        [SerializeField] UIGrid                       _itemGrid;
        [SerializeField] Button                       _parentButton;
        [SerializeField] Button                       _childButton;
        [SerializeField] Button                       _favoriteButton;
        [SerializeField] Text                         _currentPathText;
        [SerializeField] Text                         _currentDirectoryTitleText;
        [SerializeField] FileExplorerFavoritesManager _favoriteManager;
        [SerializeField] FileExplorerSpecialFoldersManager _specialFoldersManager;
        [SerializeField] Sprite                       _favoriteSpriteOn;
        [SerializeField] Sprite                       _favoriteSpriteOff;
        #endregion
        #endregion
    }
}
