/*
 * Tests the local-file explorer from start to finish. Each test builds a small folder tree under
 * its own temp root and points BRITENEX_DATA_PATH below it. It then either boots the whole host
 * and drives the explorer by clicking its buttons and grid items, or adds the manager components
 * straight to new GameObjects. The helpers read the explorer's grid and managers through private
 * fields. Listing subscribes to OnContentChanged before it acts and pumps frames until the new
 * listing arrives. Dispose stops the host, puts the environment variable back and deletes the
 * whole temp tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BRITENEX.App;
using BRITENEX.App.FileExplorer;
using BRITENEX.App.FileExplorer.UI;
using BRITENEX.App.Managers;
using BRITENEX.App.MovieDataSource;
using BRITENEX.App.States;
using BRITENEX.App.UI;
using BRITENEX.App.VideoDetection;
using BRITENEX.DataModel;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static BriteNex.Tests.TestSupport;
using States = BRITENEX.StateManager.StateManager;

namespace BriteNex.Tests
{
    /// <summary>Local files (issue 7): a folder tree made for each test, the program's data under a temp folder.</summary>
    public class FileExplorerTests : IDisposable
    {
        /// <summary>
        /// Guid format "N" gives 32 hex digits with no dashes, so each test instance gets a root of
        /// its own and runs cannot collide.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "britenex-files-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// _oldData is read in the field initializer, before the constructor overwrites the
        /// variable, so Dispose can put it back; if it was unset this is null, and setting null
        /// removes the variable again.
        /// </summary>
        readonly string _tree, _films, _trip, _oldData = Environment.GetEnvironmentVariable("BRITENEX_DATA_PATH");

        public FileExplorerTests()
        {
            _tree = Path.Combine(_root, "Videos");
            _films = Path.Combine(_tree, "Films");
            _trip = Path.Combine(_films, "Trip.mp4");
            // The tree is Videos/Films/Drama, Videos/Series and Videos/.cache. The dot-named
            // folder and the x.mp4 inside it must never appear, as the first listing "Films/
            // Series/ Clip.MKV" shows.
            foreach (var d in new[] { Path.Combine(_films, "Drama"), Path.Combine(_tree, "Series"), Path.Combine(_tree, ".cache") }) Directory.CreateDirectory(d);
            // A real 640 by 360 clip with a length of 3000, the figures the playback test checks
            // against player.Duration and GetCurrentDimensions.
            File.Move(Mp4.Write(640, 360, 3000), _trip);
            // Empty files: Clip.MKV checks that an upper-case extension is accepted, notes.txt
            // that other extensions are dropped, and ".cache/x.mp4" puts a video inside the hidden
            // folder.
            foreach (var f in new[] { "Clip.MKV", "notes.txt", ".cache/x.mp4" }) File.WriteAllText(Path.Combine(_tree, f), "");
            Environment.SetEnvironmentVariable("BRITENEX_DATA_PATH", Path.Combine(_root, "data"));
            // Every boot and every new FileExplorerManager in these tests therefore starts in
            // Videos.
            PlayerPrefs.SetString("lastfolder", _tree); // where the previous session left the explorer
        }

        public void Dispose()
        {
            StopHost();
            Environment.SetEnvironmentVariable("BRITENEX_DATA_PATH", _oldData);
            // The delete is recursive, so it also removes the data folder and anything the program
            // wrote there.
            Directory.Delete(_root, true);
        }

        // ---- The jobs, as a user does them in the booted program ----

        [Fact]
        public void BrowsesFoldersFirstThenVideosInAndOutOfFolders()
        {
            var explorer = OpenExplorer();
            // Folders come first and the hidden .cache folder and notes.txt are left out.
            Assert.Equal("Films/ Series/ Clip.MKV", Shown());

            Click("Films");
            Assert.Equal("Drama/ Trip.mp4", Shown());
            // Going up from Films lands on Videos. Listing waits until the reloaded grid is there
            // before Shown reads it.
            Listing(() => Press(Field<Button>(explorer, "_parentButton")));
            Assert.Equal("Films/ Series/ Clip.MKV", Shown());
            // The child button goes forward again into Films, the folder just left. That empties
            // the forward stack, so the button turns off.
            Listing(() => Press(Field<Button>(explorer, "_childButton")));
            Assert.Equal(_films, FileExplorerManager.Instance.CurrentDirectory.FullName);
            Assert.False(Field<Button>(explorer, "_childButton").interactable);
        }

        [Fact]
        public void MarksAFolderFavouriteFindsItAfterARestartAndReopensTheLastFolder()
        {
            var explorer = OpenExplorer();
            Click("Films");
            Press(Field<Button>(explorer, "_favoriteButton"));
            // favorite.dat holds one full path per line, here only the Films folder.
            Assert.Equal(new[] { _films }, File.ReadAllLines(Path.Combine(Application.persistentDataPath, "favorite.dat")));
            Listing(() => Press(Field<Button>(explorer, "_parentButton")));
            Click("Series");

            // Stopping and booting again stands in for a restart. The explorer must open on
            // Series, the last folder visited, and not on Films.
            StopHost();
            explorer = OpenExplorer();
            Assert.Equal(Path.Combine(_tree, "Series"), FileExplorerManager.Instance.CurrentDirectory.FullName);
            // Single fails unless exactly one favourite came back from favorite.dat.
            var favorite = Field<UIGrid>(Field<object>(explorer, "_favoriteManager"), "_favoriteList").Items.Single();
            Assert.Equal(_films, Field<DirectoryInfo>(favorite, "DirectoryInfo").FullName);
            Listing(() => favorite.GameObject.GetComponent<FavoriteItemFormatter>().Button.onClick.Invoke());
            Assert.Equal("Drama/ Trip.mp4", Shown());
            Assert.True(favorite.GameObject.GetComponent<FavoriteItemFormatter>().IsOn);
            // Films is a favourite, so the star button shows its "on" sprite after the jump.
            Assert.Same(Field<Sprite>(explorer, "_favoriteSpriteOn"), Field<Button>(explorer, "_favoriteButton").image.sprite);
        }

        [Fact]
        public void ListsTheDrivesAndGoesToOne()
        {
            // A home folder with a desktop: the drives, the one that holds the test's folders among them, then the desktop.
            string home = Environment.GetEnvironmentVariable("HOME"), desktop = Directory.CreateDirectory(Path.Combine(_root, "Desktop")).FullName;
            // HOME points at the temp root only while the program boots, so the Desktop folder
            // made above is the one it lists. The real value is restored at once.
            Environment.SetEnvironmentVariable("HOME", _root);
            var explorer = OpenExplorer();
            Environment.SetEnvironmentVariable("HOME", home);
            var drives = Field<UIGrid>(Field<object>(explorer, "_specialFoldersManager"), "_drivesList");
            var listed = drives.Items.Select(i => Field<FileExplorerManager.DriveContent>(i, "ContentInfo").FullName).ToList();
            Assert.Contains(Path.GetPathRoot(_tree), listed);
            // The desktop is listed after every drive.
            Assert.Equal(desktop, listed.Last());

            Click("Films");
            Listing(() => Press(Field<Button>(explorer, "_parentButton")));
            // Only items that are on screen have a GameObject to click, so the first such drive is
            // taken.
            var drive = drives.Items.First(i => i.GameObject != null);
            Listing(() => drive.GameObject.GetComponent<SpecialFoldersFormatter>().Button.onClick.Invoke());
            // The current folder becomes the drive root itself.
            Assert.Equal(Field<FileExplorerManager.DriveContent>(drive, "ContentInfo").FullName, FileExplorerManager.Instance.CurrentDirectory.FullName);
            // Going up from Films had stacked it for going forward. Jumping to a drive clears that
            // stack.
            Assert.Empty(FileExplorerManager.Instance.ChildDirectories);
            Assert.True(drive.GameObject.GetComponent<SpecialFoldersFormatter>().IsOn);
        }

        [Fact]
        public void ReopensTheLastFolderUnlessItIsGone()
        {
            // The manager works without the booted program and reads the lastfolder preference as
            // it starts.
            var manager = new GameObject("FileExplorerManager").AddComponent<FileExplorerManager>();
            Assert.Equal(_tree, manager.CurrentDirectory.FullName);
            manager.ChangeDirectory(new DirectoryInfo(_films));
            Player.Reset();
            // ChangeDirectory stored Films, so a new manager opens there.
            Assert.Equal(_films, new GameObject("FileExplorerManager").AddComponent<FileExplorerManager>().CurrentDirectory.FullName);

            Player.Reset();
            Directory.Delete(_films, true);
            // Once the stored folder has been deleted, the manager falls back to the first logical
            // drive and removes the preference.
            Assert.Equal(Directory.GetLogicalDrives()[0], new GameObject("FileExplorerManager").AddComponent<FileExplorerManager>().CurrentDirectory.FullName);
            Assert.False(PlayerPrefs.HasKey("lastfolder"));
        }

        [Fact]
        public void DetectsNoFormatAtOnceOffAndroid()
        {
            var detector = new GameObject("VideoDetectionManager").AddComponent<VideoDetectionManager>();
            VideoFormat? format = null;
            // The callback runs before the call returns, with NONE, and the detector turns itself
            // off.
            detector.DetectVideoFormat(f => format = f, _trip, 3000);
            Assert.Equal(VideoFormat.NONE, format);
            Assert.False(detector.enabled);
        }

        [Fact]
        public void PlaysAClickedVideoThroughTheNativePlayer()
        {
            OpenExplorer();
            // A file named as a video that holds none: the error is seen over the explorer, which answers clicks again.
            Entry("Clip.MKV").GameObject.GetComponent<ContentFormatter>().Button.onClick.Invoke();
            // RunUntil returns false when the 20 seconds run out, so a popup that never shows
            // fails the test instead of hanging it.
            Assert.True(Player.RunUntil(() => PopupManager.Instance.IsShowingPopup, 20f));
            Assert.True(UISceneManager.Instance.IsVisible);
            Assert.IsType<FileExplorerState>(States.Instance.CurrentState);
            // Dismissing the error must leave the explorer working: the next clicks open Films and
            // the real clip.
            Field<Button>(PopupManager.Instance, "_okButton").onClick.Invoke();
            Click("Films");
            Entry("Trip.mp4").GameObject.GetComponent<ContentFormatter>().Button.onClick.Invoke();
            var player = MoviePlayerManager.Instance;
            Assert.True(Player.RunUntil(() => player.IsLoaded && player.IsPlaying, 20f));
            Assert.IsType<PlayerState>(States.Instance.CurrentState);
            Assert.Equal(_trip, player.GetCurrentMovie().CurrentVideo.URL);
            // The duration uses the same units as the third argument given to Mp4.Write.
            Assert.Equal(3000u, player.Duration);
            Assert.Equal(new uint[] { 640, 360 }, player.GetCurrentDimensions());
            // At its end the player closes on the explorer.
            Assert.True(Player.RunUntil(() => { System.Threading.Thread.Sleep(5); return States.Instance.CurrentState is FileExplorerState; }, 20f));
        }

        // ---- The rules the jobs rest on ----

        [Fact]
        public void ListsFoldersThenOnlyTheVideoExtensionsAndNothingFromAFolderThatCannotBeRead()
        {
            // ".WEBM" is upper case to show that matching ignores letter case.
            string[] videos = { ".mp4", ".mpg", ".mpeg", ".flv", ".mkv", ".avi", ".mov", ".asf", ".mp2", ".mpv", ".mpe", ".m2v", ".m4v",
                ".svi", ".3gp", ".3g2", ".f4v", ".f4p", ".WEBM", ".vob", ".wmv", ".yuv", ".rm", ".rmvb", ".amv" };
            string mixed = Path.Combine(_tree, "Mixed");
            Directory.CreateDirectory(Path.Combine(mixed, "Sub"));
            Directory.CreateDirectory(Path.Combine(mixed, ".hidden"));
            // Files that must be left out: audio, subtitles, text, a partial download whose last
            // extension is .part, and a file named "mp4" that has no extension at all.
            foreach (var name in videos.Select(e => "v" + e).Concat(new[] { "a.mp3", "b.srt", "c.txt", "d.mp4.part", "mp4" }))
                File.WriteAllText(Path.Combine(mixed, name), "");
            var manager = new GameObject("FileExplorerManager").AddComponent<FileExplorerManager>();

            var listed = Listing(() => manager.ChangeDirectory(new DirectoryInfo(mixed)));
            // Sub is the only folder listed, since .hidden starts with a dot.
            Assert.Equal("Sub", Assert.IsType<DirectoryInfo>(listed[0]).Name);
            // Both sides are sorted because the order of the files within the listing is not
            // fixed.
            Assert.Equal(videos.Select(e => "v" + e).OrderBy(n => n), listed.Skip(1).Select(i => Assert.IsType<FileInfo>(i).Name).OrderBy(n => n));

            // A folder gone since it was listed (a drive pulled out) cannot be read: empty, and the explorer goes on.
            Directory.Delete(mixed, true);
            Assert.Empty(Listing(() => manager.ChangeDirectory(new DirectoryInfo(mixed))));
            // The parent, Videos, now holds Films, Series and Clip.MKV: three entries, with .cache
            // hidden and Mixed deleted.
            Assert.Equal(3, Listing(() => manager.GoToParent()).Count);
        }

        [Fact]
        public void GoingUpStacksTheFoldersToGoForwardAgainButNotAtARoot()
        {
            var manager = new GameObject("FileExplorerManager").AddComponent<FileExplorerManager>();
            // Traced: Drama, then up to Films (stack: Drama), then up to Videos (stack: Drama,
            // Films). Each pop takes the most recent entry, Films first and then Drama, which
            // leaves the stack empty.
            manager.ChangeDirectory(new DirectoryInfo(Path.Combine(_films, "Drama")));
            manager.GoToParent();
            manager.GoToParent();
            Assert.Equal(_tree, manager.CurrentDirectory.FullName);
            manager.PopChildDirectory();
            Assert.Equal(_films, manager.CurrentDirectory.FullName);
            manager.PopChildDirectory();
            Assert.Equal(Path.Combine(_films, "Drama"), manager.CurrentDirectory.FullName);
            Assert.Empty(manager.ChildDirectories);

            var root = new DirectoryInfo(Path.GetPathRoot(_tree));
            manager.ChangeDirectory(root);
            // A root has no parent, so GoToParent keeps the very same DirectoryInfo instance and
            // stacks nothing.
            Assert.False(manager.ParentExists());
            manager.GoToParent();
            Assert.Same(root, manager.CurrentDirectory);
            Assert.Empty(manager.ChildDirectories);
        }

        [Fact]
        public void RefusingTheStoragePermissionStaysOnTheSourceMenu()
        {
            // A Daydream phone, as the program detects it at start.
            VRScene.Env("Android", "daydream");
            Host.Boot();
            Assert.True(Player.RunUntil(() => Host.MenuState is MovieSourceState, 60f));
            // The granted permissions are copied first so that the finally block can restore them
            // for later tests.
            var granted = GvrPermissionsRequester.GrantedPermissions.ToArray();
            GvrPermissionsRequester.GrantedPermissions.Clear();
            // From here on the fake requester answers every permission request with a refusal.
            GvrPermissionsRequester.UserGrants = false;
            try
            {
                UnityEngine.Object.FindObjectOfType<UIMovieSourceManager>().OnApiSourceChanged((int)MovieSource.LOCAL_SOURCE);
                Assert.True(Player.RunUntil(() => PopupManager.Instance.IsShowingPopup, 5f));
                Field<Button>(PopupManager.Instance, "_okButton").onClick.Invoke();
                // One second gives any state change time to happen before the test checks that
                // nothing left the source menu.
                Player.RunFor(1f);
                Assert.IsType<MovieSourceState>(States.Instance.CurrentState);
            }
            finally { GvrPermissionsRequester.UserGrants = true; GvrPermissionsRequester.GrantedPermissions.UnionWith(granted); VRScene.Env(null, null); }
        }

        /// <summary>
        /// A bare grid item whose overrides do nothing, so the grid can be tested with no explorer
        /// content.
        /// </summary>
        class Tile : UIGridItem
        {
            public override void ReloadItem() { }
            public override void OnBeforeDetachPrefab() { }
            public override void OnAfterAttachPrefab() { }
        }

        [Theory]
        [InlineData(UIGrid.UIListScrollDirection.VERTICAL)]
        [InlineData(UIGrid.UIListScrollDirection.HORIZONTAL)]
        public void AGridScrolledOverSeveralCellsAFrameShowsTheNextItemsInReadingOrder(UIGrid.UIListScrollDirection direction)
        {
            var go = new GameObject("Grid", typeof(RectTransform));
            // A component added to an inactive GameObject does not run Awake until it is
            // activated. That lets the private fields be set first.
            go.SetActive(false);
            var grid = go.AddComponent<UIGrid>();
            grid.ScrollDirection = direction;
            // Three by two elements means six cells on screen, the count checked after scrolling.
            SetField(grid, "_elements", new Vector2Int(3, 2));
            SetField(grid, "_scrollVelocity", 2.5f); // cells of 1: up to two and a half cells a frame
            SetField(grid, "_listItemPrefab", Resources.Prefab("Tests/GridTile", typeof(RectTransform)));
            var scroll = new GameObject("Scroll", typeof(RectTransform));
            scroll.transform.SetParent(go.transform, false);
            SetField(grid, "_scrollTransform", scroll.transform);
            var items = Enumerable.Range(0, 20).Select(i => new Tile()).ToList();
            grid.Items.AddRange(items);
            go.SetActive(true);
            Player.Frame();

            bool vertical = direction == UIGrid.UIListScrollDirection.VERTICAL;
            // A delta of -3 on y scrolls a vertical grid down, and +3 on x moves a horizontal one
            // along, three cells at most.
            grid.OnScroll(new PointerEventData(null) { scrollDelta = vertical ? new Vector2(0, -3) : new Vector2(3, 0) });
            // Three seconds of frames let the scroll, capped at 2.5 cells a frame, come to rest.
            Player.RunFor(3f);

            // Rows top to bottom for a vertical grid, columns left to right for a horizontal one.
            var cells = items.Where(i => i.GameObject != null).Select(i => (item: items.IndexOf(i), p: i.GameObject.transform.localPosition))
                .OrderBy(c => vertical ? -c.p.y : c.p.x).ThenBy(c => vertical ? c.p.x : -c.p.y).ToList();
            // Six distinct rounded positions show that each cell is filled exactly once.
            Assert.Equal(6, cells.Select(c => (Mathf.RoundToInt(c.p.x), Mathf.RoundToInt(c.p.y))).Distinct().Count());
            // A first item other than 0 shows that the grid really moved.
            Assert.NotEqual(0, cells[0].item);
            // The items shown must follow on from one another and wrap past the end. For example,
            // 17 first gives 17, 18, 19, 0, 1, 2.
            Assert.Equal(Enumerable.Range(cells[0].item, 6).Select(i => i % 20), cells.Select(c => c.item));

            // An item added while the grid scrolls leaves every item interactable.
            grid.OnScroll(new PointerEventData(null) { scrollDelta = vertical ? new Vector2(0, -3) : new Vector2(3, 0) });
            // The item is added while the second scroll is still moving.
            grid.AddItemSafely(new Tile());
            Assert.All(grid.Items, i => Assert.True(i.Interactable));
        }

        // ---- Helpers ----

        static UIGrid Grid => Field<UIGrid>(UnityEngine.Object.FindObjectOfType<FileExplorerState>(), "_itemGrid");

        /// <summary>
        /// Each explorer grid item keeps its file or folder in the private ContentInfo field.
        /// </summary>
        static FileSystemInfo Info(UIGridItem item) => Field<FileSystemInfo>(item, "ContentInfo");

        /// <summary>
        /// First throws if no item has that name.
        /// </summary>
        static UIGridItem Entry(string name) => Grid.Items.First(i => Info(i).Name == name);

        /// <summary>The explorer's grid: folders (with a slash), then files; the file system orders each run freely, so each is sorted.</summary>
        static string Shown()
        {
            // For example, the items Series, Films and Clip.MKV give "Series/", "Films/" and
            // "Clip.MKV".
            var names = Grid.Items.Select(Info).Select(i => i is DirectoryInfo ? i.Name + "/" : i.Name).ToList();
            // The folders are the leading run of names ending in a slash, two in that example.
            int folders = names.TakeWhile(n => n.EndsWith("/")).Count();
            // Each run is sorted on its own with ordinal order, so upper case sorts before lower
            // case. The example yields "Films/ Series/ Clip.MKV".
            return string.Join(" ", names.Take(folders).OrderBy(n => n, StringComparer.Ordinal).Concat(names.Skip(folders).OrderBy(n => n, StringComparer.Ordinal)));
        }

        /// <summary>Boots the program and picks the local source, as a user does from the room's menu.</summary>
        static FileExplorerState OpenExplorer()
        {
            Host.Boot();
            Assert.True(Player.RunUntil(() => Host.MenuState is MovieSourceState, 60f));
            // Picking the local source lists the last folder, so the call is wrapped in Listing to
            // wait for that listing.
            Listing(() => UnityEngine.Object.FindObjectOfType<UIMovieSourceManager>().OnApiSourceChanged((int)MovieSource.LOCAL_SOURCE));
            Player.RunFor(1f); // the screen fades in
            return Assert.IsType<FileExplorerState>(States.Instance.CurrentState);
        }

        static void Click(string name) => Listing(() => Entry(name).GameObject.GetComponent<ContentFormatter>().Button.onClick.Invoke());

        /// <summary>
        /// The click goes through Unity's pointer-click handler. A Button that is not interactable
        /// ignores it, unlike a direct onClick.Invoke.
        /// </summary>
        static void Press(Button button) => ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

        /// <summary>Does what makes the explorer list a folder and waits for the listing, which a worker thread makes.</summary>
        static List<FileSystemInfo> Listing(Action action)
        {
            List<FileSystemInfo> listed = null;
            // The listener is added before the action runs, so a listing that finishes at once is
            // still caught.
            UnityEngine.Events.UnityAction<List<FileSystemInfo>> got = l => listed = l;
            FileExplorerManager.Instance.OnContentChanged.AddListener(got);
            action();
            // On timeout listed stays null and the assertion fails.
            Assert.True(Player.RunUntil(() => listed != null, 10f));
            // Removing the listener keeps later listings from writing into this call's variable.
            FileExplorerManager.Instance.OnContentChanged.RemoveListener(got);
            return listed;
        }

    }
}
