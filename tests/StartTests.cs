/*
 * Boots the whole program under different environments: a plain boot to the room's menu, checking
 * the clock, pause and quit, and phone boots with a chosen XR device run through OnAPhone. Each
 * test resets Player, boots Host itself and in a finally block stops it and clears the environment
 * variables it set. OnAPhone also runs its own loopback servers and captures console output while
 * its job runs, failing the test if that output contains "Exception".
 */
using System;
using System.IO;
using System.Linq;
using BRITENEX.App.Managers;
using BRITENEX.App.Networking;
using BRITENEX.App.SceneryManagement;
using BRITENEX.App.States;
using BRITENEX.App.UI;
using BRITENEX.Controls;
using BRITENEX.Controls.Modules;
using BRITENEX.DataModel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static BriteNex.Tests.TestSupport;
using Object = UnityEngine.Object;

namespace BriteNex.Tests
{
    public class StartTests
    {
        [Fact]
        public void BootsToTheRoomsMenuAndPassesPauseAndQuitToTheManagers()
        {
            Player.Reset();
            string path = Mp4.Write(640, 360, 60000);
            // A local time of about 15 h, which the status bar shows on the 24-hour clock.
            int offset = (15 - DateTime.UtcNow.Hour + 24) % 24;
            // An Etc/GMT zone's sign is inverted: UTC hour 10 gives offset 5 and Etc/GMT-5, i.e.
            // UTC+5, local 15. Offsets over 14 wrap west: UTC hour 19 gives 20, then Etc/GMT+4,
            // i.e. UTC-4, again local 15.
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset > 14 ? 24 - offset : -offset).ToString("+0;-0"));
            // .NET caches the local zone, so the cache is cleared for TZ to take effect; the
            // finally block does the same after unsetting it.
            TimeZoneInfo.ClearCachedData();
            Host.Boot();
            try
            {
                Assert.True(Player.RunUntil(() => Host.MenuState != null, 60f));
                Assert.IsType<MovieSourceState>(Host.MenuState);
                Assert.Equal(Scenery.THEATER, SceneryManager.Instance.CurrentScenery);
                Assert.True(PhotonNetwork.room.IsVisible);
                // 15 or 16 is accepted since the hour may roll over between computing the zone and
                // reading the label.
                Assert.Matches(@"^1[56]:\d\d$", Field<Text>(Object.FindObjectOfType<UIPhonePanel>(), "_hour").text);

                var movie = new Movie { IsLocal = true, LocalPath = path, CurrentTrackID = 0 };
                movie.Videos.Add(new Video { ID = 0, URL = path });
                MoviePlayerManager.Instance.LoadMovie(movie);
                Assert.True(Player.RunUntil(() => MoviePlayerManager.Instance.IsLoaded && MoviePlayerManager.Instance.IsPlaying, 20f));
                Player.RunFor(1f);

                Player.Pause(true);
                Player.Frame();
                // Pausing the application pauses the movie and stops Photon's message queue;
                // resuming restores both.
                Assert.False(MoviePlayerManager.Instance.IsPlaying);
                Assert.False(PhotonNetwork.isMessageQueueRunning);
                Player.Pause(false);
                Player.Frame();
                Assert.True(MoviePlayerManager.Instance.IsPlaying);
                Assert.True(PhotonNetwork.isMessageQueueRunning);

                Application.Quit();
                // Quitting starts the disconnect at once.
                Assert.Equal(ClientState.Disconnecting, PhotonNetwork.connectionStateDetailed);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", null);
                TimeZoneInfo.ClearCachedData();
                StopHost();
                File.Delete(path);
            }
        }

        // The program on a phone with that VR device (none: Cardboard or touch), booted to the menu; then the job, with no exception
        // logged on its way.
        static void OnAPhone(string device, Action<UISceneManager> job)
        {
            // The real console is kept so the finally block can put it back.
            TextWriter console = Console.Out, log = new StringWriter();
            // The platform and XR device must be set before Reset and Boot.
            Environment.SetEnvironmentVariable("BRITENEX_PLATFORM", "Android");
            Environment.SetEnvironmentVariable("BRITENEX_XR_DEVICE", device);
            Player.Reset();
            // The using covers the whole try statement, so the servers are disposed only after the
            // finally block has run.
            using (new LoopbackServers())
                try
                {
                    Host.Boot();
                    Assert.True(Player.RunUntil(() => Host.MenuState != null, 60f));
                    // Capture starts after the boot, so only output from the job is checked.
                    Console.SetOut(log);
                    job(UISceneManager.Instance);
                    Assert.DoesNotContain("Exception", log.ToString());
                }
                finally
                {
                    Console.SetOut(console);
                    Environment.SetEnvironmentVariable("BRITENEX_PLATFORM", null);
                    Environment.SetEnvironmentVariable("BRITENEX_XR_DEVICE", null);
                    // The BRITENEX.VRStartMode preference is deleted so that a later boot does not
                    // read a value left by this job.
                    PlayerPrefs.DeleteKey("BRITENEX.VRStartMode");
                    StopHost();
                }
        }

        // The control panel starts whole (its other Java calls answered by blank objects), a catalogue shows every card, the
        // Cardboard toggle turns on gaze, which it keeps when the phone wakes.
        [Fact]
        public void OnAPhoneTheMenuShowsEveryCardAndTheCardboardToggleTurnsOnGaze() => OnAPhone(null, ui =>
        {
            // The category button is invoked directly, not through the event system.
            ui.MovieSourceState.transform.Find("3D").GetComponent<Button>().onClick.Invoke();
            var cards = Field<UIList>(ui.MovieListState, "_list3D");
            // Both cards must exist and their GameObjects must not be destroyed.
            Assert.True(Player.RunUntil(() => cards.Items.Count == 2 && cards.Items.All(c => c.GameObject), 20f));
            // The toggle is clicked through the event system, as the user would.
            ExecuteEvents.Execute(Field<Toggle>(ui.UIControl, "_cardboardToggle").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            Player.RunFor(0.5f);
            Assert.IsType<CardboardGazeInputModule>(VRInputManager.CurrentInputModule);
            Player.Pause(true);
            Player.Pause(false);
            Player.RunFor(0.5f);
            // After the sleep and wake, gaze input is still active.
            Assert.IsType<CardboardGazeInputModule>(VRInputManager.CurrentInputModule);
        });

        // Gear VR: a trailer from its card plays on the phone's player, and signing in goes through the phone's browser.
        [Fact]
        public void OnAGearVrPhoneATrailerPlaysAndSignInGoesThroughThePhonesBrowser() => OnAPhone("oculus", ui =>
        {
            ui.MovieSourceState.transform.Find("Trailers").GetComponent<Button>().onClick.Invoke();
            var cards = Field<UIList>(ui.MovieListState, "_listLatest");
            Assert.True(Player.RunUntil(() => cards.Items.Count > 0 && cards.Items[0].GameObject, 20f));
            cards.Items[0].GameObject.GetComponent<Button>().onClick.Invoke();
            var watch = Field<Button>(ui.MovieDescriptionStateState, "_watchButton");
            // The watch button becomes interactable once the description has loaded.
            Assert.True(Player.RunUntil(() => watch.interactable, 10f));
            var movies = MoviePlayerManager.Instance;
            bool loading = false;
            movies.OnMovieStartLoadingEvent.AddListener(() => loading = true);
            watch.onClick.Invoke();
            // The phone sleeps as the trailer starts loading; woken, it plays the trailer.
            Assert.True(Player.RunUntil(() => loading, 10f));
            Player.Pause(true);
            Player.Pause(false);
            Assert.True(Player.RunUntil(() => movies.IsLoaded && movies.IsPlaying, 10f));
            // A real sleep of 500 ms, since the video advances by the clock and not by frames.
            System.Threading.Thread.Sleep(500);
            // Pause and play read the position afresh; the pause holds it.
            movies.Pause();
            movies.Play();
            Player.Frame();
            uint held = movies.CurrentPosition;
            // After about half a second of play the position is at least 400 ms.
            Assert.InRange(held, 400u, movies.Duration);
            movies.Pause();
            System.Threading.Thread.Sleep(500);
            movies.Play();
            Player.Frame();
            // Half a second spent paused adds at most 200 ms to the held position.
            Assert.InRange(movies.CurrentPosition, held, held + 200);

            Field<GameObject>(Object.FindObjectOfType<UIUserPanel>(), "_popUpPanel").GetComponent<Button>().onClick.Invoke();
            // Sign-in completes through the phone's browser path.
            Assert.True(Player.RunUntil(() => NetworkManager.Instance.IsFBAuthenticated, 20f));
            Assert.Equal("Alice Martin", Field<Text>(Object.FindObjectOfType<UIUserPanel>(), "_userName").text);
        });

        // Daydream: signing in opens a web view without the phone's browser, which asks for the computer; back leaves it.
        [Fact]
        public void OnADaydreamPhoneSignInAsksForTheComputer() => OnAPhone("daydream", ui =>
        {
            Field<GameObject>(Object.FindObjectOfType<UIUserPanel>(), "_popUpPanel").GetComponent<Button>().onClick.Invoke();
            var popup = Object.FindObjectOfType<PopupManager>();
            // The popup text asks the user to sign in from a computer.
            Assert.True(Player.RunUntil(() => Field<Text>(popup, "_message").text.Contains("login to Facebook from your computer"), 10f));
            Player.RunFor(0.5f);
            // Popping the state is the back step that leaves the web view.
            BRITENEX.StateManager.StateManager.Instance.PopState();
        });
    }
}
