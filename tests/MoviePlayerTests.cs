using BRITENEX.DataModel;
using BRITENEX.MoviePlayer;
using UnityEngine;
using Xunit;

namespace BriteNex.Tests
{
    public class MoviePlayerTests
    {
        static Movie LocalMovie(string path)
        {
            var movie = new Movie { IsLocal = true, LocalPath = path, CurrentTrackID = 0 };
            movie.Videos.Add(new Video { ID = 0, URL = path });
            return movie;
        }

        [Fact]
        public void AMissingFileRaisesAnError()
        {
            var player = new GameObject("player").AddComponent<MoviePlayerBehaviour>();
            Error error = null;
            player.OnErrorEvent.AddListener(e => error = e);

            player.LoadMovie(LocalMovie("/nonexistent/movie.mp4"));
            Assert.True(Player.RunUntil(() => error != null, 5f));
            Assert.False(player.IsLoaded);

            Object.Destroy(player.gameObject);
            Player.Frame();
        }
    }
}
