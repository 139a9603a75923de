using System;
using System.IO;
using System.Linq;
using BRITENEX.App.Managers;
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

namespace BriteNex.Tests
{
    public class StartTests
    {
        [Fact]
        public void BootsToTheRoomsMenuAndPassesPauseAndQuitToTheManagers()
        {
            Player.Reset();
            string path = Mp4.Write(640, 360, 60000);
            Host.Boot();
            try
            {
                Assert.True(Player.RunUntil(() => Host.MenuState != null, 60f));
                Assert.IsType<MovieSourceState>(Host.MenuState);
                Assert.Equal(Scenery.THEATER, SceneryManager.Instance.CurrentScenery);
                Assert.True(PhotonNetwork.room.IsVisible);

                var movie = new Movie { IsLocal = true, LocalPath = path, CurrentTrackID = 0 };
                movie.Videos.Add(new Video { ID = 0, URL = path });
                MoviePlayerManager.Instance.LoadMovie(movie);
                Assert.True(Player.RunUntil(() => MoviePlayerManager.Instance.IsLoaded && MoviePlayerManager.Instance.IsPlaying, 20f));
                Player.RunFor(1f);

                Player.Pause(true);
                Player.Frame();
                Assert.False(MoviePlayerManager.Instance.IsPlaying);
                Assert.False(PhotonNetwork.isMessageQueueRunning);
                Player.Pause(false);
                Player.Frame();
                Assert.True(MoviePlayerManager.Instance.IsPlaying);
                Assert.True(PhotonNetwork.isMessageQueueRunning);

                Application.Quit();
                Assert.Equal(ClientState.Disconnecting, PhotonNetwork.connectionStateDetailed);
            }
            finally
            {
                StopHost();
                File.Delete(path);
            }
        }

        // A phone: the control panel starts whole (its Java calls answered by blank objects), a catalogue shows every card,
        // the Cardboard toggle turns on gaze, and no exception is logged on the way.
        [Fact]
        public void OnAPhoneTheMenuShowsEveryCardAndTheCardboardToggleTurnsOnGaze()
        {
            TextWriter console = Console.Out, log = new StringWriter();
            Environment.SetEnvironmentVariable("BRITENEX_PLATFORM", "Android");
            Player.Reset();
            using (new LoopbackServers())
                try
                {
                    Host.Boot();
                    Assert.True(Player.RunUntil(() => Host.MenuState != null, 60f));
                    Console.SetOut(log);
                    var ui = UISceneManager.Instance;
                    ui.MovieSourceState.transform.Find("3D").GetComponent<Button>().onClick.Invoke();
                    var cards = Field<UIList>(ui.MovieListState, "_list3D");
                    Assert.True(Player.RunUntil(() => cards.Items.Count == 2 && cards.Items.All(c => c.GameObject), 20f));
                    ExecuteEvents.Execute(Field<Toggle>(ui.UIControl, "_cardboardToggle").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                    Player.RunFor(0.5f);
                    Assert.IsType<CardboardGazeInputModule>(VRInputManager.CurrentInputModule);
                    Player.Pause(true);
                    Player.Pause(false);
                    Player.RunFor(0.5f);
                    Assert.IsType<CardboardGazeInputModule>(VRInputManager.CurrentInputModule);
                    Assert.DoesNotContain("Exception", log.ToString());
                }
                finally
                {
                    Console.SetOut(console);
                    Environment.SetEnvironmentVariable("BRITENEX_PLATFORM", null);
                    PlayerPrefs.DeleteKey("BRITENEX.VRStartMode");
                    StopHost();
                }
        }
    }
}
