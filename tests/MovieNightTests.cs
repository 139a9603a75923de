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
        const string Api = "api.movienight.example";

        static Component State => (Component)StateManager.Instance.CurrentState;

        // A part of the current state's screen, by the name of the field that holds it.
        static T Part<T>(string field) where T : Component => State.transform.Find(field).GetComponent<T>();

        // Saved codes, and a Facebook token that would sign in with Facebook instead of as a guest.
        static void ClearPrefs()
        {
            foreach (var key in new[] { "Event 1", "Event 2", "Event 3", "BRITENEX.FBAccessToken" }) PlayerPrefs.DeleteKey(key);
        }

        static void Stop()
        {
            Host.Stop();
            ClearPrefs();
        }

        static void Boot()
        {
            ClearPrefs();
            Player.Reset();
            Host.Boot();
            Assert.True(Player.RunUntil(() => Host.MenuState != null, 60f));
            Assert.True(RealTimeUntil(() => MovieNightManager.Instance.EventsList.Count == 3 && MovieNightManager.Instance.EventsList.All(e => e.Tile), 10f));
        }

        static void ClickCard(int id)
        {
            var tile = MovieNightManager.Instance.EventsList.First(e => e.ID == id).Tile;
            UnityEngine.Object.FindObjectsOfType<MovieNightCardFormatter>().First(c => c.Button.image.sprite == tile).Button.onClick.Invoke();
        }

        // Clicks the event's card, then the watch button of its description.
        static void OpenCodeScreen(int id)
        {
            ClickCard(id);
            Part<Button>("_watchButton").onClick.Invoke();
            Player.Frame();
        }

        static void Submit(string code)
        {
            Part<Keyboard>("_keyboard").Type(code);
            Assert.True(Part<Button>("_submitButton").interactable);
            Part<Button>("_submitButton").onClick.Invoke();
        }

        static string Issue(LoopbackServers servers, int id) => (string)JsonNode.Parse(servers.Send(HttpMethod.Post, Api, "/admin/codes?event=" + id))["code"];

        // Sets the server clock 'offset' seconds from real time and has the program read it again.
        static void ServerClock(LoopbackServers servers, long offset)
        {
            long time = (long)JsonNode.Parse(servers.Send(HttpMethod.Post, Api, "/admin/time?offset=" + offset))["time"];
            var data = MovieNightManager.Instance.EventsBriteNexData;
            data.CheckServerTime();
            Assert.True(RealTimeUntil(() => Math.Abs(data.ServerTime - time) <= 1, 5f));
        }

        // The server clock 'seconds' before event 1 starts.
        static void BeforeStart(LoopbackServers servers, long seconds) =>
            ServerClock(servers, MovieNightManager.Instance.EventsList[0].MovieStartsAt - seconds - DateTimeOffset.UtcNow.ToUnixTimeSeconds());

        // Runs frames on the wall clock, which the screenings' countdowns and the servers' answers follow.
        static bool RealTimeUntil(Func<bool> done, float seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (double last = 0, now; (now = clock.Elapsed.TotalSeconds) < seconds; last = now)
            {
                Thread.Sleep(10);
                Player.Frame((float)(now - last));
                if (done()) return true;
            }
            return false;
        }

        static string Texts(Component c) => string.Join("|", c.GetComponentsInChildren<Text>(true).Select(t => t.text));

        [Fact]
        public void ScreeningsAppearAsCardsOnceAndOpenTheirDescription()
        {
            using (new LoopbackServers())
                try
                {
                    Boot();
                    MovieNightManager.Instance.OnMovieNightEventsRetrieved.Invoke();
                    Player.Frame();
                    Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<MovieNightCardFormatter>().Length);

                    ClickCard(1);
                    Assert.Equal("Argo — live screening", Part<Text>("_title").text);
                    Assert.Matches(@"^<b>[A-Z]\w+ \d\d \w+ à \d\dh\d\d</b>\nWatch Argo together", Part<Text>("_synopsis").text);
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
                    PlayerPrefs.SetString("Event 1", "ZZZZZZ");
                    OpenCodeScreen(1);
                    Assert.True(RealTimeUntil(() => PopupManager.Instance.IsShowingPopup, 5f));
                    Assert.False(PlayerPrefs.HasKey("Event 1"));
                    Assert.Contains("Code n'existe pas", Texts(PopupManager.Instance));

                    PopupManager.Instance.transform.Find("_okButton").GetComponent<Button>().onClick.Invoke();
                    Assert.True(State.gameObject.activeSelf);
                    Submit("ABCDEF");
                    Assert.True(RealTimeUntil(() => PopupManager.Instance.IsShowingPopup, 5f));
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
                    Boot();
                    BeforeStart(servers, 2 * 3600 + 90);
                    string code = Issue(servers, 1);
                    OpenCodeScreen(1);
                    Submit(code);
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightEventIdlingState, 5f));
                    Assert.Equal(code, PlayerPrefs.GetString("Event 1"));
                    Assert.True(RealTimeUntil(() => PhotonNetwork.inRoom && PhotonNetwork.room.CustomProperties.ContainsValue("1"), 5f));
                    Player.Frame();
                    Assert.Equal("Séance dans", Part<Text>("_movieDateText").text);
                    Assert.StartsWith("02 heures 01 minute ", Part<Text>("_movieStartsAtText").text);

                    BeforeStart(servers, 3 * 86400);
                    Player.Frame();
                    Assert.Equal("Séance prévue", Part<Text>("_movieDateText").text);
                    Assert.Matches(@"^\w+ \d\d \w+ à \d\dh\d\d$", Part<Text>("_movieStartsAtText").text);
                    BeforeStart(servers, 95);
                    Player.Frame();
                    Assert.StartsWith("01 minute et 3", Part<Text>("_movieStartsAtText").text);
                    BeforeStart(servers, -5410);
                    Player.Frame();
                    Assert.StartsWith("La séance est terminée.", Part<Text>("_movieDateText").text);

                    // Leaving and coming back re-checks the saved code without the form.
                    StateManager.Instance.PopState();
                    PopupManager.Instance.transform.Find("_okButton").GetComponent<Button>().onClick.Invoke();
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState.GetType().Name == "MovieNightMovieDescriptionState", 5f));
                    Part<Button>("_watchButton").onClick.Invoke();
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightEventIdlingState, 5f));
                }
                finally { Stop(); }
        }

        [Fact]
        public void ALateViewerJoinsTheShowingAtTheLivePosition()
        {
            // A copy of the data whose first audio track is not numbered 0.
            string data = DataWith(("events.json", File.ReadAllText(Path.Combine(LoopbackServers.RepoRoot(), "example", "data", "events.json")).Replace("\"track\": 0", "\"track\": 2")));
            using (var servers = new LoopbackServers(data))
                try
                {
                    Boot();
                    BeforeStart(servers, -30);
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
        public void AViewerWhoWaitedSeesTheLightsGoOffThenTheShowingFromItsStart()
        {
            using (var servers = new LoopbackServers())
                try
                {
                    Boot();
                    BeforeStart(servers, 12);
                    string code = Issue(servers, 1);
                    OpenCodeScreen(1);
                    Submit(code);
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightEventIdlingState, 5f));
                    var idling = (MovieNightEventIdlingState)State;
                    Assert.True(RealTimeUntil(() => MoviePlayerManager.Instance.IsPlaying, 20f));
                    Assert.True(Shader.GetGlobalFloat("_Blend") < 0.1f);
                    Assert.InRange(MoviePlayerManager.Instance.CurrentPosition, 0u, 3000u);
                    Player.RunFor(1f);
                    Assert.False((bool)typeof(MovieNightEventIdlingState).GetField("_isMovieEnded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(idling));
                }
                finally { Stop(); }
        }

        [Fact]
        public void ARentedVodShowsItsTimeLeftPlaysAndExpiresByTheServerClock()
        {
            using (var servers = new LoopbackServers())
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

                    // Back to the event's description, then in again at a later server time.
                    StateManager.Instance.PopState();
                    StateManager.Instance.PopState();
                    Player.Frame();
                    ServerClock(servers, 48 * 3600 - 1800 - 30);
                    Part<Button>("_watchButton").onClick.Invoke();
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightVODDescriptionState, 5f));
                    Assert.Equal("00 heure et 30 minutes", Part<Text>("_remainingTime").text);

                    StateManager.Instance.PopState();
                    Player.Frame();
                    ServerClock(servers, 48 * 3600 + 60);
                    Part<Button>("_watchButton").onClick.Invoke();
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightVODDescriptionState, 5f));
                    Assert.Equal("Votre location a expiré", Part<Text>("_remainingTimeTitle").text);
                    Assert.False(Part<Button>("_watchButton").gameObject.activeSelf);

                    // The shared screen lets a rental with time left be watched again.
                    StateManager.Instance.PopState();
                    Player.Frame();
                    ServerClock(servers, 0);
                    Part<Button>("_watchButton").onClick.Invoke();
                    Assert.True(RealTimeUntil(() => StateManager.Instance.CurrentState is MovieNightVODDescriptionState, 5f));
                    Assert.True(Part<Button>("_watchButton").interactable);
                }
                finally { Stop(); }
        }
    }
}
