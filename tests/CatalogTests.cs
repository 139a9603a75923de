/*
 * Drives the whole program against the loopback servers: it boots to the source picker, clicks a
 * source and waits frame by frame for the cards and their posters. It then checks paging, the
 * details screen, playback, the error popup and the empty panel. Other tests call the data
 * sources, the HTTP service and the image service directly to check signing, parsing and failure
 * reporting. Each test gets its own preferences folder through BRITENEX_DATA_PATH, set in the
 * constructor and restored and deleted in Dispose. Tests that need other catalogue content run the
 * servers on a folder made by DataWith and delete it at the end, while the two vertical-list tests
 * build a list by hand and use no server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using BestHTTP;
using BRITENEX.App.ImageManagement;
using BRITENEX.App.Managers;
using BRITENEX.App.Model;
using BRITENEX.App.MovieDataSource;
using BRITENEX.App.MovieDataSource.BriteNex;
using BRITENEX.App.MovieDataSource.Jalsavex;
using BRITENEX.App.States;
using BRITENEX.App.UI;
using BRITENEX.Controls;
using BRITENEX.DataModel;
using BRITENEX.StateManager;
using BRITENEX.Utils;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static BriteNex.Tests.TestSupport;
using Object = UnityEngine.Object;

namespace BriteNex.Tests
{
    /// <summary>Online catalogues (issue 5): pick a source, browse its posters, open a movie, watch it; then the signature, the list parsing and the error paths.</summary>
    public class CatalogTests : IDisposable
    {
        /// <summary>
        /// The repository's example data folder; the tests read its files to know which titles and
        /// poster bytes to expect.
        /// </summary>
        static readonly string Data = Path.Combine(LoopbackServers.RepoRoot(), "example", "data");
        /// <summary>
        /// Requests are accepted only when these match the app_id and secret that the trailer
        /// server reads from jalsavex.json; the signing test shows this by failing with another
        /// key.
        /// </summary>
        const string AppId = "YOUR_JALSAVEX_APP_ID", Secret = "YOUR_JALSAVEX_SECRET_KEY";

        // A folder of its own for the saved preferences, so that no sign-in saved by another run takes part.
        readonly string _prefs = Path.Combine(Path.GetTempPath(), "catalog-" + Guid.NewGuid().ToString("N")), _oldPrefs = Environment.GetEnvironmentVariable("BRITENEX_DATA_PATH");

        /// <summary>
        /// xUnit makes a new instance for each test, so each test points the program at its own
        /// folder here.
        /// </summary>
        public CatalogTests() => Environment.SetEnvironmentVariable("BRITENEX_DATA_PATH", _prefs);

        /// <summary>
        /// Setting the variable back to a null old value removes it, so the environment is left as
        /// it was before the test.
        /// </summary>
        public void Dispose()
        {
            StopHost();
            Environment.SetEnvironmentVariable("BRITENEX_DATA_PATH", _oldPrefs);
            if (Directory.Exists(_prefs)) Directory.Delete(_prefs, true);
        }

        static UISceneManager Ui => Object.FindObjectOfType<UISceneManager>();
        static IState Current => StateManager.Instance.CurrentState;

        // Frames until done, each at least 5 ms long so that answers over the network have time to come.
        static bool Until(Func<bool> done, float seconds) => Player.RunUntil(() => { System.Threading.Thread.Sleep(5); return done(); }, seconds);

        // The program booted to the source picker, then a click on one of its buttons.
        static void Pick(string button)
        {
            Host.Boot();
            Assert.True(Until(() => Host.MenuState != null, 30));
            // The button is looked up by the name of its child object; a wrong name gives a null
            // Transform, and the GetComponent call then throws.
            Ui.MovieSourceState.transform.Find(button).GetComponent<Button>().onClick.Invoke();
        }

        // The catalogue's cards once those shown have a poster.
        static UIList Browse(string button, string list)
        {
            Pick(button);
            var cards = (UIList)Field<object>(Ui.MovieListState, list);
            // Cards without a live GameObject are off the shown page and are not waited for; the
            // wait ends once every shown card has its poster texture.
            Assert.True(Until(() => cards.Items.Count > 0 && cards.Items.All(c => !c.GameObject || ((Movie)c.DataContext).Poster != null), 20));
            return cards;
        }

        // Runs a data source's coroutine to its callback.
        static (List<Movie> Movies, string Error) Fetch(Func<Action<List<Movie>>, Action<string>, IEnumerator> fetch)
        {
            List<Movie> movies = null;
            string error = null;
            // The coroutine runs on the dispatcher singleton, and the wait ends on whichever
            // callback comes first, so one of the two returned values stays null.
            Singleton<ThreadActionDispatcher>.Instance.StartCoroutine(fetch(m => movies = m, e => error = e));
            Assert.True(Until(() => movies != null || error != null, 10));
            Player.Reset();
            return (movies, error);
        }

        static string[] Titles(string file)
        {
            var root = JsonNode.Parse(File.ReadAllText(Path.Combine(Data, file)));
            // jalsavex.json keeps its movies under a movies key, while the catalogue files are
            // bare arrays, as the files these tests write show.
            return (root is JsonObject ? root["movies"] : root).AsArray().Select(m => (string)m["title"]).ToArray();
        }

        [Fact]
        public void ThePagerTurnsTheListAPageAtATime()
        {
            // Page 2's posters come from a server that answers when the test says.
            var held = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            held.Start();
            // Nine movies: the first seven posters come from the data folder, and the eighth and
            // ninth from the held listener.
            string data = DataWith(("sbs.json", "[" + string.Join(",", Enumerable.Range(1, 9).Select(i =>
                "{ \"id\": " + i + ", \"title\": \"M" + i + "\", \"poster_url\": \"" + (i < 8 ? "images/sbs-1.png" : "http://" + held.LocalEndpoint + "/sbs-1.png") + "\", \"video_url\": \"media/sbs.mp4\", \"display_type\": \"2d\" }")) + "]"));
            using (new LoopbackServers(data))
            {
                var cards = Browse("3D", "_list3D");
                var pager = (UIPager)Field<object>(Ui.MovieListState, "_pager");
                var next = (Button)Field<object>(pager, "_nextButton");
                Player.Frame();
                // Seven cards to a page makes two pages: the label reads 1 of 2, the next button
                // is shown and the previous button is hidden.
                Assert.Equal(("1 <color=\"#666666\">/ 2</color>", true, false), (((Text)Field<object>(pager, "_pageNumberLabel")).text, next.gameObject.activeSelf, ((Button)Field<object>(pager, "_previousButton")).gameObject.activeSelf));
                Assert.Equal("1111111--", string.Concat(cards.Items.Select(c => c.GameObject ? "1" : "-")));
                next.onClick.Invoke();
                Player.RunFor(2);
                Assert.Equal(("2 <color=\"#666666\">/ 2</color>", false, true), (((Text)Field<object>(pager, "_pageNumberLabel")).text, next.gameObject.activeSelf, ((Button)Field<object>(pager, "_previousButton")).gameObject.activeSelf));
                // On page 2 only the last two cards have objects.
                Assert.Equal("-------11", string.Concat(cards.Items.Select(c => c.GameObject ? "1" : "-")));

                // Back before page 2's posters came, which then come: each card shows its own poster.
                ((Button)Field<object>(pager, "_previousButton")).onClick.Invoke();
                Player.RunFor(2);
                byte[] png = File.ReadAllBytes(Path.Combine(Data, "images", "sbs-1.png"));
                // Two connections, one per held poster; each request is read once, answered with a
                // bare HTTP response carrying the PNG, and closed.
                for (int i = 0; i < 2; i++)
                    using (var client = held.AcceptTcpClient())
                    {
                        client.GetStream().Read(new byte[4096]);
                        client.GetStream().Write(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + png.Length + "\r\nConnection: close\r\n\r\n").Concat(png).ToArray());
                    }
                // Runs frames with short sleeps for a second so that the late answers are taken
                // in; the false result is ignored.
                Until(() => false, 1);
                // Only page 1's cards have objects now, so this checks that the late page-2
                // posters did not land on any of them.
                foreach (var card in cards.Items.Where(c => c.GameObject))
                    Assert.Same(((Movie)card.DataContext).Poster, card.GameObject.GetComponent<Image>().sprite.texture);
            }
            held.Stop();
            Directory.Delete(data, true);
        }

        [Fact]
        public void APanStopsOnTheLastPageOfAListOfWholePages()
        {
            // Fourteen movies fill exactly two pages of seven.
            string data = DataWith(("sbs.json", "[" + string.Join(",", Enumerable.Range(1, 14).Select(i =>
                "{ \"id\": " + i + ", \"title\": \"M" + i + "\", \"poster_url\": \"images/sbs-1.png\", \"video_url\": \"media/sbs.mp4\", \"display_type\": \"2d\" }")) + "]"));
            using (new LoopbackServers(data))
            {
                var cards = Browse("3D", "_list3D");
                // A thousand leftward pans would go far past the end, yet the list must stop with
                // the second page shown.
                for (int i = 0; i < 1000; i++)
                    cards.ScrollRect.OnPanTouchPad(new TouchPadArgs(TouchPadGestureType.PAN, Vector3.zero) { direction = MoveDirection.Left, velocity = new Vector3(40, 0, 0) });
                Assert.Equal("-------1111111", Rows(cards));
            }
            Directory.Delete(data, true);
        }

        /// <summary>
        /// A list item that does nothing, for tests of layout and paging alone.
        /// </summary>
        class Row : UIListItem
        {
            public override void ReloadItem() { }
            public override void OnBeforeDetachPrefab() { }
            public override void OnAfterAttachPrefab() { }
        }

        // Nine rows of 100 in a vertical list of seven a page with its pager, its viewport's pivot where given.
        static (UIList List, UIPager Pager) VerticalList(Vector2 viewportPivot)
        {
            var go = new GameObject("List", typeof(RectTransform));
            // The object stays inactive while the list, the scroll rect and the pager are added
            // and wired, and is activated only once their fields and pivots are set.
            go.SetActive(false);
            var scroll = new GameObject("Scroll", typeof(RectTransform));
            scroll.transform.SetParent(go.transform, false);
            var list = go.AddComponent<UIList>();
            list.ScrollRect = scroll.AddComponent<BRITENEX.UI.ScrollRect>();
            var pager = go.AddComponent<UIPager>();
            SetField(pager, "_uiList", list);
            SetField(pager, "_direction", UIPager.Direction.Vertical);
            list.ScrollDirection = UIList.UIListScrollDirection.VERTICAL;
            list.ScrollRect.gameObject.AddComponent<Mask>();
            list.ScrollRect.ViewportRect.pivot = viewportPivot;
            // The content is anchored and pivoted at its top-left corner, so rows are laid
            // downward from the top.
            list.ScrollRect.ContentRect.pivot = list.ScrollRect.ContentRect.anchorMin = list.ScrollRect.ContentRect.anchorMax = new Vector2(0, 1);
            // Points the list's private scroll area at the scroll rect's content.
            SetField(list, "_scrollArea", list.ScrollRect.ContentRect);
            go.SetActive(true);
            list.Items.AddRange(Enumerable.Range(0, 9).Select(i => new Row()));
            list.Rebuild();
            Player.Frame();
            return (list, pager);
        }

        static string Rows(UIList list) => string.Concat(list.Items.Select(c => c.GameObject ? "1" : "-"));

        [Fact]
        public void AVerticalPagerTurnsAVerticalListAPageAtATime()
        {
            var (list, pager) = VerticalList(new Vector2(0, 1));
            var label = (Text)Field<object>(pager, "_pageNumberLabel");
            // Nine rows at seven a page give two pages; rows 8 and 9 have no objects on page 1.
            Assert.Equal(("1 <color=\"#666666\">/ 2</color>", "1111111--"), (label.text, Rows(list)));
            ((Button)Field<object>(pager, "_nextButton")).onClick.Invoke();
            Player.RunFor(2);
            // The seventh row reaches a hundredth of a unit into the second page.
            Assert.Equal(("2 <color=\"#666666\">/ 2</color>", "------111"), (label.text, Rows(list)));
        }

        [Fact]
        public void AVerticalListLaidFromTheViewportsCentreShowsItsFirstPage()
        {
            // A viewport pivoted at its centre must still start on rows 1 to 7.
            Assert.Equal("1111111--", Rows(VerticalList(new Vector2(0.5f, 0.5f)).List));
        }

        [Theory]
        [InlineData("Trailers", "_listLatest", "jalsavex.json", "Latest trailers", "http://api.jalsavex.fr/media/trailer-vo.mp4 http://api.jalsavex.fr/media/trailer-vf.mp4")]
        [InlineData("3D", "_list3D", "sbs.json", "3D videos", "http://api.videocatalog.example/media/sbs.mp4")]
        [InlineData("ThreeSixtySource", "_list360", "360.json", "360 videos", "http://api.videocatalog.example/media/360.mp4")]
        public void EachSourceListsItsMoviesACardOpensTheDetailsAndWatchPlaysTheFileWithPositionAndDuration(string button, string list, string file, string title, string urls)
        {
            using (new LoopbackServers())
            {
                var cards = Browse(button, list);
                Assert.Equal(title, ((Text)Field<object>(Ui.MovieListState, "_title")).text);
                // Card titles come in the same order as the movies in the source's file.
                Assert.Equal(Titles(file), cards.Items.Select(c => c.GameObject.transform.Find("Title").GetComponent<Text>().text));
                foreach (var card in cards.Items)
                    Assert.Same(((Movie)card.DataContext).Poster, card.GameObject.GetComponent<Image>().sprite.texture);
                Assert.False(((GameObject)Field<object>(Ui.MovieListState, "_noMovie")).activeSelf);

                // A 360 video goes straight to the player; the others open their details, again on a second visit, with
                // their video links (a trailer's in each language) and one listener on the watch button.
                var details = Ui.MovieDescriptionStateState;
                var watch = (Button)Field<object>(details, "_watchButton");
                // The second visit leaves the details and opens the same card again, so the test
                // sees whether the screen is set up anew; a 360 video ends the loop at once
                // because it opens the player.
                for (int visit = 0; visit < 2 && !(Current is PlayerState); visit++)
                {
                    if (visit > 0) { StateManager.Instance.PopState(); Player.RunFor(1); }
                    cards.Items[0].GameObject.GetComponent<Button>().onClick.Invoke();
                    // The watch button turns interactable once the details have loaded.
                    if (!(Current is PlayerState)) Assert.True(Until(() => watch.interactable, 10));
                }
                if (!(Current is PlayerState))
                {
                    Assert.Same(details, Current);
                    Assert.Equal(Titles(file)[0], ((Text)Field<object>(details, "_title")).text);
                    Assert.Equal(urls.Split(' '), details.movie.Videos.Select(v => v.URL));
                    // Reads the event's non-public listener list by reflection: after two visits
                    // there must still be exactly one listener, so a revisit does not add a
                    // second.
                    Assert.Single((Delegate[])typeof(UnityEngine.Events.UnityEventBase).GetProperty("Listeners", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(watch.onClick));
                    watch.onClick.Invoke();
                }
                var player = Singleton<MoviePlayerManager>.Instance;
                Assert.True(Until(() => Current is PlayerState && player.IsLoaded, 10));
                // The first link plays, which for a trailer is its first language.
                Assert.Equal(urls.Split(' ')[0], player.GetCurrentMovie().CurrentVideo.URL);
                // Half a second of real time and then a second of frames let playback move past
                // position 0.
                System.Threading.Thread.Sleep(500);
                Player.RunFor(1);
                var screen = Ui.PlayerState.MoviePlayer;
                // Positions and durations are in milliseconds, as the labels are built with
                // FromMilliseconds.
                Assert.InRange(player.CurrentPosition, 1u, player.Duration);
                Assert.Equal(Tools.TimeSpanToString(TimeSpan.FromMilliseconds(player.Duration)), ((Text)Field<object>(screen, "_durationInfo")).text);
                Assert.Equal(Tools.TimeSpanToString(TimeSpan.FromMilliseconds(player.CurrentPosition)), ((Text)Field<object>(screen, "_positionInfo")).text);
            }
        }

        [Theory]
        [InlineData("answers 500")]
        [InlineData("is down")]
        public void AServerThatFailsGivesTheErrorPopupWhoseOkGoesBack(string server)
        {
            // A body that is not JSON makes the catalogue server fail to parse its file and answer
            // 500.
            string data = DataWith(("sbs.json", "[ {"));
            using (new LoopbackServers(data))
            {
                if (server == "is down")
                    Environment.SetEnvironmentVariable("BRITENEX_HOSTS", string.Join(",", LoopbackServers.Hosts.Select(h => h + "=127.0.0.1:9")));
                Pick("3D");
                var popup = Singleton<PopupManager>.Instance;
                Assert.True(Until(() => popup.IsShowingPopup, 20));
                Assert.Equal("An error has occurred", ((Text)Field<object>(popup, "_title")).text);
                // The list stays empty after the error, and OK leads back to the source picker.
                Assert.Empty(((UIList)Field<object>(Ui.MovieListState, "_list3D")).Items);
                ((Button)Field<object>(popup, "_okButton")).onClick.Invoke();
                Assert.Same(Ui.MovieSourceState, Current);
            }
            Directory.Delete(data, true);
        }

        [Fact]
        public void AnEmptyCatalogueShowsTheNoMoviePanel()
        {
            // An empty array counts as a list without movies, not as an error: the panel shows and
            // no popup appears.
            string data = DataWith(("360.json", "[]"));
            using (new LoopbackServers(data))
            {
                Pick("ThreeSixtySource");
                var noMovie = (GameObject)Field<object>(Ui.MovieListState, "_noMovie");
                Assert.True(Until(() => noMovie.activeSelf, 20));
                Assert.False(Singleton<PopupManager>.Instance.IsShowingPopup);
            }
            Directory.Delete(data, true);
        }

        [Fact]
        public void TrailerRequestsAreSignedWithTheSecretKey()
        {
            using (new LoopbackServers())
            {
                // With the right secret the source lists the file's titles; with a wrong key the
                // server answers 401 and only the error callback runs.
                var signed = Fetch((ok, err) => new JalsavexMovieDataSource(APIClient.APIEnvironment.Production, AppId, Secret).FetchMoviesList(ok, err));
                Assert.Equal(Titles("jalsavex.json"), signed.Movies.Select(m => m.Title));
                var wrong = Fetch((ok, err) => new JalsavexMovieDataSource(APIClient.APIEnvironment.Production, AppId, "another key").FetchMoviesList(ok, err));
                Assert.Null(wrong.Movies);
                Assert.NotNull(wrong.Error);
            }
        }

        [Fact]
        public void ListsAreReadIntoMoviesWithTheirVideoTrackFormatAndDrm()
        {
            string ms3 = "https://ms3.test.example/hms/ms3/rights/?b=TOKEN#https%3A%2F%2Fcdn.example%2Ffilm.mpd";
            // Adds a third movie to the data folder's sbs.json by dropping its closing bracket.
            // The added movie has a DRM link, no poster and a top-and-bottom type.
            string data = DataWith(("sbs.json", File.ReadAllText(Path.Combine(Data, "sbs.json")).TrimEnd().TrimEnd(']') +
                ", { \"id\": 203, \"title\": \"Locked\", \"poster_url\": \"\", \"video_url\": \"" + ms3 + "\", \"display_type\": \"3d_tb\" } ]"));
            using (new LoopbackServers(data))
            {
                var trailers = Fetch((ok, err) => new JalsavexMovieDataSource(APIClient.APIEnvironment.Production, AppId, Secret).FetchMoviesList(ok, err)).Movies;
                // The third trailer entry has no video, so its current video is null.
                Assert.Equal(new[] { "VO", "VOST", null }, trailers.Select(m => m.CurrentVideo?.LanguageCode));
                Assert.Equal(new[] { "Thriller", "Drama" }, trailers[0].Genres.Select(g => g.Name));
                Assert.Equal(new[] { "2h00", "1h31", "" }, trailers.Select(m => m.Duration));
                Assert.Equal("http://cdn.jalsavex.fr/movies/cache/360x480_101.jpg", trailers[0].PosterURL);

                var sbs = Fetch((ok, err) => new BriteNexDataSource(BriteNexDataSource.VideoType.VIDEO_SBS).FetchMoviesList(ok, err)).Movies;
                // The added 3d_tb movie reads as a top-down format.
                Assert.Equal(new[] { VideoFormat.FRR_SPHERICAL_SBS, VideoFormat.NONE, VideoFormat.FRR_SPHERICAL_TOP_DOWN }, sbs.Select(m => m.CurrentVideo.VideoFormat));
                Assert.Equal("http://api.videocatalog.example/images/sbs-1.png", sbs[0].PosterURL);
                // Only the added movie is DRM, and its whole link is taken as the Marlin licence
                // server URL.
                Assert.Equal(new[] { false, false, true }, sbs.Select(m => m.IsDRM));
                Assert.Equal(DrmType.MARLIN, sbs[2].Drm.Type);
                Assert.Equal(ms3, sbs[2].Drm.LicenseServerUrl);

                var allAround = Fetch((ok, err) => new BriteNexDataSource(BriteNexDataSource.VideoType.VIDEO_360).FetchMoviesList(ok, err)).Movies;
                Assert.Equal(new[] { VideoFormat.FRR_SPHERICAL_360, VideoFormat.FRR_SPHERICAL_360 | VideoFormat.FRR_SPHERICAL_TOP_DOWN }, allAround.Select(m => m.CurrentVideo.VideoFormat));
                // Relative media paths come back as URLs on the host that was asked, because the
                // servers rewrite them.
                Assert.Equal("http://api.videocatalog.example/media/360.mp4", allAround[0].CurrentVideo.URL);
                Assert.Equal(new DateTime(636565824000000000), allAround[0].ReleaseDate);
            }
            Directory.Delete(data, true);
        }

        [Fact]
        public void AMovieWithoutTrailerShowsItsDetailsWithTheAttentionPopup()
        {
            using (new LoopbackServers())
            {
                // The third trailer has no video: its details still show fully, with the Attention
                // popup and a disabled watch button.
                Browse("Trailers", "_listLatest").Items[2].GameObject.GetComponent<Button>().onClick.Invoke();
                var popup = Singleton<PopupManager>.Instance;
                Assert.True(Until(() => popup.IsShowingPopup, 10));
                Player.RunFor(1);
                var details = Ui.MovieDescriptionStateState;
                Assert.Equal(("Attention", "The Artist", 1f), (((Text)Field<object>(popup, "_title")).text, ((Text)Field<object>(details, "_title")).text, details.GetComponent<CanvasGroup>().alpha));
                Assert.False(((Button)Field<object>(details, "_watchButton")).interactable);
            }
        }

        [Fact]
        public void TrailerDetailsReportFailedTrailersOnce()
        {
            using (new LoopbackServers())
            {
                var lost = new Movie { Title = "Lost" };
                // Two videos that the test expects the trailer server to fail on.
                lost.Videos.Add(new Video { ID = 1 });
                lost.Videos.Add(new Video { ID = 2 });
                int errors = 0, successes = 0;
                var source = new JalsavexMovieDataSource(APIClient.APIEnvironment.Production, AppId, Secret);
                Singleton<ThreadActionDispatcher>.Instance.StartCoroutine(source.FetchMovieDetails(lost, m => successes++, e => errors++));
                Assert.True(Until(() => errors > 0, 10));
                // Waits two more seconds to see neither a second error, despite the second failing
                // video, nor any success.
                Assert.False(Until(() => errors > 1 || successes > 0, 2));
                Assert.Equal((1, 0), (errors, successes));
            }
        }

        [Fact]
        public void HttpAndImageFailuresReachTheCallerAsOneError()
        {
            using (new LoopbackServers())
            {
                // The HTTP service is internal to the program: reached as the program's singleton.
                var type = typeof(MovieDataSourceBehaviour).Assembly.GetType("BRITENEX.App.HTTP.HttpManager");
                // Singleton<T> is closed over the internal type by reflection, and each generic
                // method is closed over JSONNode.
                var http = typeof(Singleton<>).MakeGenericType(type).GetProperty("Instance").GetValue(null);
                MethodInfo Method(string name) => type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).MakeGenericMethod(typeof(JSONNode));
                var calls = new List<string>();
                Action<JSONNode> ok = n => calls.Add("success");
                Action<string> err = e => calls.Add("error");

                // A body that is no JSON.
                Method("SendRequest").Invoke(http, new object[] { HTTPMethods.Get, "http://api.videocatalog.example/images/sbs-1.png", null, null, ok, err });
                // The PNG poster answers 200 but cannot be parsed as JSON; the extra half second
                // shows that no second call follows.
                Until(() => calls.Count > 0, 10);
                Player.RunFor(0.5f);
                Assert.Equal(new[] { "error" }, calls);

                // A request that timed out.
                calls.Clear();
                var request = new HTTPRequest(new Uri("http://api.videocatalog.example/360"));
                // The request is never sent: its state is set to TimedOut by reflection, and it is
                // handed to the finish handler with a null response.
                typeof(HTTPRequest).GetProperty("State").SetValue(request, HTTPRequestStates.TimedOut);
                Method("OnRequestFinished").Invoke(http, new object[] { request, null, ok, err });
                Player.RunFor(0.5f);
                Assert.Equal(new[] { "error" }, calls);

                // A poster that is not there.
                bool failed = false;
                // The server has no such image and answers 404, which must reach the failure
                // callback.
                Singleton<ImageManager>.Instance.LoadImageResource(new ImageResource { URL = "http://api.videocatalog.example/images/none.png" }, t => calls.Add("texture"), () => failed = true);
                Assert.True(Until(() => failed, 10));
            }
        }

        // Once a poster is loaded or has failed, the image service keeps nothing of it.
        [Fact]
        public void LoadedAndFailedPostersAreNotKeptByTheImageService()
        {
            using (new LoopbackServers())
            {
                int ended = 0;
                // Returns only a weak reference, so the test holds no strong one once the load has
                // started.
                WeakReference Load(string url)
                {
                    var poster = new ImageResource { URL = url, ExpectedWidth = 10, ExpectedHeight = 10 };
                    Singleton<ImageManager>.Instance.LoadImageResource(poster, t => ended++, () => ended++);
                    return new WeakReference(poster);
                }
                var posters = new[] { Load("http://api.videocatalog.example/images/sbs-1.png"), Load("http://api.videocatalog.example/images/none.png") };
                Assert.True(Until(() => ended == 2, 10));
                Player.RunFor(0.5f);
                // A forced collection after both loads have ended; a poster still referenced by
                // the image service would survive it.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Assert.DoesNotContain(posters, p => p.IsAlive);
            }
        }
    }
}
