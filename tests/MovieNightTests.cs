/*
 * Drives the whole program through its movie-night screens against LoopbackServers. It boots to
 * the menu, opens an event's card and description, enters a code on the on-screen keyboard, then
 * checks the state StateManager lands in, the code saved in PlayerPrefs, popups, and the countdown
 * and rental texts. The server clock is moved through admin requests before each Boot or Reopen,
 * because the program reads it as it starts. RealTimeUntil runs frames on wall time while the
 * program waits on the servers. Each test calls Stop in finally, and tests that copy the data also
 * delete that folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using System.Threading;
using BRITENEX.App.Managers;
using BRITENEX.App.MovieNightEvents;
using BRITENEX.App.States;
using BRITENEX.App.UI;
using HeathenEngineering.UIX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BriteNex.Tests.TestSupport;
using StateManager = BRITENEX.StateManager.StateManager;

namespace BriteNex.Tests
{
    /// <summary>The movie-night screenings through the booted program, on the loopback screening API.</summary>
    public class MovieNightTests
    {
        /// <summary>
        /// Host header for the screening API, used by both the event and admin requests.
        /// </summary>
        const string Api = "api.movienight.example";

        /// <summary>
        /// Read on every use, so it follows each push and pop of the state stack.
        /// </summary>
        static Component State => (Component)StateManager.Instance.CurrentState;

        // A part of the current state's screen, by the name of the field that holds it.
        static T Part<T>(string field) where T : Component => State.transform.Find(field).GetComponent<T>();

        // Saved codes, and a Facebook token that would sign in with Facebook instead of as a guest.
        static void ClearPrefs()
        {
            // Deleting a key that is not there does nothing, so this runs both before a new user's
            // boot and after each test.
            foreach (var key in new[] { "Event 1", "Event 2", "Event 3", "BRITENEX.FBAccessToken" }) PlayerPrefs.DeleteKey(key);
        }

        /// <summary>
        /// Stops the host, then clears what it saved, so the next test boots with no codes.
        /// </summary>
        static void Stop()
        {
            StopHost();
            ClearPrefs();
        }

        /// <summary>
        /// With newUser false the saved codes stay, which Reopen relies on. Waits up to 60
        /// simulated seconds for the menu, then up to 10 wall-clock seconds for events that all
        /// have tiles, since cards are found by those tiles.
        /// </summary>
        static void Boot(bool newUser = true)
        {
            if (newUser) ClearPrefs();
            Player.Reset();
            Host.Boot();
            Assert.True(Player.RunUntil(() => Host.MenuState != null, 60f));
            Assert.True(RealTimeUntil(() => MovieNightManager.Instance.EventsList.Count > 0 && MovieNightManager.Instance.EventsList.All(e => e.Tile), 10f));
        }

        // The program started again with what it saved (the codes), then the event's card and its watch button, which
        // take a saved code past the form.
        static void Reopen(int id)
        {
            // Stopping first means the new boot starts over with only PlayerPrefs carried across.
            StopHost();
            Boot(false);
            OpenCodeScreen(id);
        }

        static void ClickCard(int id)
        {
            // First throws if the id is not in the list. The card is the one whose button sprite
            // is that event's tile.
            var tile = MovieNightManager.Instance.EventsList.First(e => e.ID == id).Tile;
            UnityEngine.Object.FindObjectsOfType<MovieNightCardFormatter>().First(c => c.Button.image.sprite == tile).Button.onClick.Invoke();
        }

        // Clicks the event's card, then the watch button of its description.
        static void OpenCodeScreen(int id)
        {
            ClickCard(id);
            Part<Button>("_watchButton").onClick.Invoke();
            // One frame lets the state pushed by the watch button come up before its parts are
            // looked up.
            Player.Frame();
        }

        static void Submit(string code)
        {
            // Checks that the submit button became interactable after typing, so a code the form
            // refuses fails here instead of clicking a dead button.
            Part<Keyboard>("_keyboard").Type(code);
            Assert.True(Part<Button>("_submitButton").interactable);
            Part<Button>("_submitButton").onClick.Invoke();
        }

        /// <summary>
        /// The admin endpoint answers JSON whose "code" field is a new code for that event.
        /// </summary>
        static string Issue(LoopbackServers servers, int id) => (string)JsonNode.Parse(servers.Send(HttpMethod.Post, Api, "/admin/codes?event=" + id))["code"];

        // Sets the server clock 'offset' seconds from real time; the program reads it as it starts.
        static void ServerClock(LoopbackServers servers, long offset) => servers.Send(HttpMethod.Post, Api, "/admin/time?offset=" + offset);

        // The server clock 'seconds' before event 1 starts.
        static void BeforeStart(LoopbackServers servers, long seconds) => ServerClock(servers,
            (long)JsonNode.Parse(servers.Send(HttpMethod.Get, Api, "/events"))[0]["movie_starts_at"] - seconds - DateTimeOffset.UtcNow.ToUnixTimeSeconds());

        // Runs frames on the wall clock, which the screenings' countdowns and the servers' answers follow.
        static bool RealTimeUntil(Func<bool> done, float seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // Each pass sleeps about 10 ms, then runs one frame as long as the real time since the
            // last pass. Passes at 0.012 and 0.025 s give frames of 0.012 and 0.013 s. done is
            // checked after every frame, and false is returned once the seconds run out.
            for (double last = 0, now; (now = clock.Elapsed.TotalSeconds) < seconds; last = now)
            {
                Thread.Sleep(10);
                Player.Frame((float)(now - last));
                if (done()) return true;
            }
            return false;
        }

        /// <summary>
        /// Joins every Text under the component, inactive ones included, with "|", so a popup's
        /// message can be searched as one string.
        /// </summary>
        static string Texts(Component c) => string.Join("|", c.GetComponentsInChildren<Text>(true).Select(t => t.text));

        // The listeners on a button's click, as the engine's event keeps them.
        static Delegate[] Listeners(Button b) => (Delegate[])typeof(UnityEngine.Events.UnityEventBase).GetProperty("Listeners", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(b.onClick);

        /// <summary>
        /// Expects three cards and event 1's title and bold date line. Opening it a second time
        /// must leave one listener on the watch button, so reopening a description does not add
        /// handlers.
        /// </summary>
        [Fact]
        public void ScreeningsAppearAsCardsAndOpenTheirDescription()
        {
            using (new LoopbackServers())
                try
                {
                    Boot();
                    Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<MovieNightCardFormatter>().Length);

                    ClickCard(1);
                    Assert.Equal("Argo — live screening", Part<Text>("_title").text);
                    // The date line is a capitalised day word, a two-digit day, a month word, "à"
                    // and an hour written like 20h30.
                    Assert.Matches(@"^<b>[A-Z]\w+ \d\d \w+ à \d\dh\d\d</b>\nWatch Argo together", Part<Text>("_synopsis").text);

                    // Opened again, its watch button has one listener.
                    StateManager.Instance.PopState();
                    ClickCard(1);
                    Assert.Single(Listeners(Part<Button>("_watchButton")));
                }
                finally { Stop(); }
        }

        [Fact]
        public void AWrongCodeIsRefusedWithThePopupAndASavedOneIsForgotten()
        {
            using (new LoopbackServers())
                try
                {
                    Boot();
                    // A wrong code is saved before opening, so the watch button goes through the
                    // saved-code check and not the form.
                    PlayerPrefs.SetString("Event 1", "ZZZZZZ");
                    OpenCodeScreen(1);
                    Assert.True(RealTimeUntil(() => PopupManager.Instance.IsShowingPopup, 5f));
                    Assert.False(PlayerPrefs.HasKey("Event 1"));
                    Assert.Contains("Code n'existe pas", Texts(PopupManager.Instance));

                    PopupManager.Instance.transform.Find("_okButton").GetComponent<Button>().onClick.Invoke();
                    // After OK the code form is still showing, so a code can be typed by hand.
                    Assert.True(State.gameObject.activeSelf);
                    Submit("ABCDEF");
                    Assert.True(RealTimeUntil(() => PopupManager.Instance.IsShowingPopup, 5f));
                    // A refused typed code keeps the redeem state current and saves nothing.
                    Assert.IsType<MovieNightRedeemCodeState>(StateManager.Instance.CurrentState);
                    Assert.False(PlayerPrefs.HasKey("Event 1"));
                }
                finally { Stop(); }
        }

        [Fact]
        public void AnIssuedCodeOpensTheLiveRoomWhoseCountdownFollowsTheServerClock()
        {
            using (var servers = new LoopbackServers())
                try
                {
                    // 2 * 3600 + 90 is 7290 seconds, 2 h 1 min 30 s before start, which the
                    // countdown shows as "02 heures 01 minute " followed by seconds.
                    BeforeStart(servers, 2 * 3600 + 90);
                    Boot();
                    string code = Issue(servers, 1);
                    OpenCodeScreen(1);
                    Submit(code);
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightEventIdlingState, 5f));
                    Assert.Equal(code, PlayerPrefs.GetString("Event 1"));
                    // The room is recognised by a custom property holding the event id as the
                    // string "1".
                    Assert.True(RealTimeUntil(() => PhotonNetwork.inRoom && PhotonNetwork.room.CustomProperties.ContainsValue("1"), 5f));
                    Player.Frame();
                    Assert.Equal("Séance dans", Part<Text>("_movieDateText").text);
                    Assert.StartsWith("02 heures 01 minute ", Part<Text>("_movieStartsAtText").text);

                    // Started again at other server times, the saved code opens the room.
                    BeforeStart(servers, 3 * 86400);
                    // Three days before start gives a scheduled date instead of a countdown.
                    Reopen(1);
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightEventIdlingState, 5f));
                    Player.Frame();
                    Assert.Equal("Séance prévue", Part<Text>("_movieDateText").text);
                    Assert.Matches(@"^\w+ \d\d \w+ à \d\dh\d\d$", Part<Text>("_movieStartsAtText").text);
                    // 98 seconds is 1 min 38 s; after booting's few seconds the countdown still
                    // starts with "01 minute et 3".
                    BeforeStart(servers, 98);
                    Reopen(1);
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightEventIdlingState, 5f));
                    Player.Frame();
                    Assert.StartsWith("01 minute et 3", Part<Text>("_movieStartsAtText").text);
                    // -5410 puts the start 5410 seconds in the past, which the idling screen shows
                    // as an ended showing.
                    BeforeStart(servers, -5410);
                    Reopen(1);
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightEventIdlingState, 5f));
                    Player.Frame();
                    Assert.StartsWith("La séance est terminée.", Part<Text>("_movieDateText").text);

                    // Leaving asks first; coming back re-checks the saved code without the form.
                    StateManager.Instance.PopState();
                    PopupManager.Instance.transform.Find("_okButton").GetComponent<Button>().onClick.Invoke();
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState.GetType().Name == "MovieNightMovieDescriptionState", 5f));
                    // From the description, the watch button finds the saved code and reaches
                    // idling with no form.
                    Part<Button>("_watchButton").onClick.Invoke();
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightEventIdlingState, 5f));
                }
                finally { Stop(); }
        }

        /// <summary>
        /// Starts 30 seconds into the showing. The player must reach 30000 ms and still be within
        /// 35000 ms, joining at the live point and not at 0, under the LIVE event type.
        /// </summary>
        [Fact]
        public void ALateViewerJoinsTheShowingAtTheLivePosition()
        {
            // A copy of the data whose first audio track is not numbered 0.
            string data = DataWith(("events.json", File.ReadAllText(Path.Combine(LoopbackServers.RepoRoot(), "example", "data", "events.json")).Replace("\"track\": 0", "\"track\": 2")));
            using (var servers = new LoopbackServers(data))
                try
                {
                    BeforeStart(servers, -30);
                    Boot();
                    string code = Issue(servers, 1);
                    OpenCodeScreen(1);
                    Submit(code);
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is PlayerState, 10f));
                    Assert.True(RealTimeUntil(() => MoviePlayerManager.Instance.CurrentPosition >= 30000, 10f));
                    Assert.InRange(MoviePlayerManager.Instance.CurrentPosition, 30000u, 35000u);
                    Assert.Equal(MoviePlayerManager.EventType.LIVE, MoviePlayerManager.Instance.CurrentEventType);
                }
                finally { Stop(); Directory.Delete(data, true); }
        }

        [Fact]
        public void ALiveShowingThatFailsToLoadShowsItsErrorAndLeavesThePlayer()
        {
            // A copy of the data whose showing links a file that is not there.
            var events = JsonNode.Parse(File.ReadAllText(Path.Combine(LoopbackServers.RepoRoot(), "example", "data", "events.json"))).AsArray();
            // A 600-second duration keeps the showing live 30 seconds after its start.
            events[0]["duration"] = 600;
            events[0]["video"]["url"] = "media/none.mp4";
            string data = DataWith(("events.json", events.ToJsonString()));
            using (var servers = new LoopbackServers(data))
                try
                {
                    BeforeStart(servers, -30);
                    Boot();
                    string code = Issue(servers, 1);
                    OpenCodeScreen(1);
                    Submit(code);
                    Assert.True(RealTimeUntil(() => PopupManager.Instance.IsShowingPopup && Texts(PopupManager.Instance).StartsWith("Error"), 10f));
                    // The error popup must appear and the state must not be PlayerState, so the
                    // player was left.
                    Assert.IsNotType<PlayerState>(StateManager.Instance.CurrentState);
                }
                finally { Stop(); Directory.Delete(data, true); }
        }

        [Fact]
        public void AViewerWhoWaitedSeesTheLightsGoOffThenTheShowingFromItsStart()
        {
            using (var servers = new LoopbackServers())
                try
                {
                    // 12 seconds before start, the viewer waits on the idling screen until
                    // playback begins by itself.
                    BeforeStart(servers, 12);
                    Boot();
                    string code = Issue(servers, 1);
                    OpenCodeScreen(1);
                    Submit(code);
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightEventIdlingState, 5f));
                    var idling = (MovieNightEventIdlingState)State;
                    Assert.True(RealTimeUntil(() => MoviePlayerManager.Instance.IsPlaying, 20f));
                    // A global _Blend under 0.1 is the dimmed light, and a position under 3000 ms
                    // means the showing plays from its start.
                    Assert.True(Shader.GetGlobalFloat("_Blend") < 0.1f);
                    Assert.InRange(MoviePlayerManager.Instance.CurrentPosition, 0u, 3000u);
                    Player.RunFor(1f);
                    // _isMovieEnded is private, so it is read by reflection a second after
                    // playback began.
                    Assert.False((bool)typeof(MovieNightEventIdlingState).GetField("_isMovieEnded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(idling));
                }
                finally { Stop(); }
        }

        [Fact]
        public void ARentedVodShowsItsTimeLeftPlaysAndExpiresByTheServerClock()
        {
            // A second rental beside event 2.
            var events = JsonNode.Parse(File.ReadAllText(Path.Combine(LoopbackServers.RepoRoot(), "example", "data", "events.json"))).AsArray();
            // A JsonNode can have only one parent, so event 2 is deep-cloned before being added as
            // event 4.
            var other = events[1].DeepClone();
            other["id"] = 4;
            events.Add(other);
            string data = DataWith(("events.json", events.ToJsonString()));
            using (var servers = new LoopbackServers(data))
                try
                {
                    Boot();
                    string code = Issue(servers, 2);
                    OpenCodeScreen(2);
                    Submit(code);
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightVODDescriptionState, 5f));
                    Assert.Equal("Temps restant pour voir votre film :", Part<Text>("_remainingTimeTitle").text);
                    Part<Button>("_watchButton").onClick.Invoke();
                    Assert.True(RealTimeUntil(() => MoviePlayerManager.Instance.IsPlaying, 10f));
                    Assert.Equal(MoviePlayerManager.EventType.VOD, MoviePlayerManager.Instance.CurrentEventType);

                    // Started again at later server times, the saved code opens the rental's description.
                    ServerClock(servers, 22 * 3600 - 30);
                    Reopen(2);
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightVODDescriptionState, 5f));
                    Assert.Equal("01 jour et 02 heures", Part<Text>("_remainingTime").text);

                    // 48 hours and a minute later, the rental shows as expired and its watch
                    // button is hidden.
                    ServerClock(servers, 48 * 3600 + 60);
                    Reopen(2);
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightVODDescriptionState, 5f));
                    Assert.Equal("Votre location a expiré", Part<Text>("_remainingTimeTitle").text);
                    Assert.False(Part<Button>("_watchButton").gameObject.activeSelf);

                    // The shared screen lets the other rental, with its time left, be watched.
                    StateManager.Instance.PopState();
                    // Two pops step back far enough that ClickCard can find event 4's card.
                    StateManager.Instance.PopState();
                    Player.Frame();
                    code = Issue(servers, 4);
                    OpenCodeScreen(4);
                    Submit(code);
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightVODDescriptionState, 5f));
                    Assert.True(Part<Button>("_watchButton").interactable && Part<Button>("_watchButton").gameObject.activeSelf);
                    // The description screen shared by both rentals must come back visible,
                    // interactable and with one listener.
                    Assert.Single(Listeners(Part<Button>("_watchButton")));
                }
                finally { Stop(); Directory.Delete(data, true); }
        }
    }
}
