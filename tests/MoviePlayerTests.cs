using System.IO;
using System.Threading;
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
        public void LoadsPlaysSeeksAndEndsAnMp4()
        {
            string path = Mp4.Write(640, 360, 3000, "English", "Français");
            var player = new GameObject("player").AddComponent<MoviePlayerBehaviour>();
            uint duration = 0;
            bool seekEnded = false, stopped = false;
            player.OnDurationEvent.AddListener(d => duration = d);
            player.OnSeekEndedEvent.AddListener(p => seekEnded = true);
            player.OnMovieStopEvent.AddListener(() => stopped = true);

            player.LoadMovie(LocalMovie(path));
            Assert.True(Player.RunUntil(() => player.IsLoaded, 5f));
            Assert.Equal(3000u, duration);
            Assert.True(player.IsPlaying);
            Assert.Equal(new uint[] { 640, 360 }, player.GetCurrentDimensions());
            Assert.Equal(new[] { "NONE", "English", "Français" }, player.GetCurrentMovie().Videos.ConvertAll(v => v.Text));

            Thread.Sleep(300);
            Player.RunFor(0.6f);
            Assert.InRange(player.CurrentPosition, 100u, 3000u);

            player.SeekTo(2500);
            Player.RunFor(0.6f);
            Assert.True(seekEnded);
            Assert.InRange(player.CurrentPosition, 2500u, 3000u);
            Thread.Sleep(600);
            Assert.True(Player.RunUntil(() => stopped, 5f));

            Object.Destroy(player.gameObject);
            Player.Frame();
            File.Delete(path);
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
