using System.IO;
using BRITENEX.App.Managers;
using BRITENEX.App.SceneryManagement;
using BRITENEX.App.States;
using BRITENEX.DataModel;
using UnityEngine;
using Xunit;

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
                TestSupport.StopHost();
                File.Delete(path);
            }
        }
    }
}
