/*
 * Checks MoviePlayerBehaviour on local MP4 files written by Mp4.Write. A missing path raises
 * OnErrorEvent, and a release right after LoadMovie leaves nothing playing. A second LoadMovie
 * replaces the first and plays with its own Duration, and playback works under the WindowsEditor
 * platform. Each test destroys the player, runs a frame and deletes the files it wrote.
 */
using BRITENEX.DataModel;
using BRITENEX.MoviePlayer;
using UnityEngine;
using Xunit;

namespace BriteNex.Tests
{
    public class MoviePlayerTests
    {
        /// <summary>
        /// The single Video has ID 0 to match CurrentTrackID 0, and its URL is the same path as
        /// LocalPath.
        /// </summary>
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
            // The error arrives through frames, so the test runs frames for up to 5 seconds
            // waiting on the listener.
            Assert.True(Player.RunUntil(() => error != null, 5f));
            Assert.False(player.IsLoaded);

            Object.Destroy(player.gameObject);
            Player.Frame();
        }

        [Fact]
        public void AMovieReleasedAsItStartsLoadingPlaysNowhere()
        {
            // 3000 is the duration in milliseconds written into the file's header.
            string path = Mp4.Write(640, 360, 3000);
            var player = new GameObject("player").AddComponent<MoviePlayerBehaviour>();
            player.LoadMovie(LocalMovie(path));
            // Released before the load is heard (the player screen left, the room's stop): nothing plays on.
            player.ReleasePlayer();
            Player.RunFor(1f);
            Assert.False(player.IsPlaying);

            Object.Destroy(player.gameObject);
            Player.Frame();
            System.IO.File.Delete(path);
        }

        [Fact]
        public void AMovieLoadedOverAnotherPlaysInItsPlaceForItsOwnLength()
        {
            string first = Mp4.Write(640, 360, 60000), second = Mp4.Write(1280, 720, 30000);
            var player = new GameObject("player").AddComponent<MoviePlayerBehaviour>();
            player.LoadMovie(LocalMovie(first));
            Assert.True(Player.RunUntil(() => player.IsLoaded && player.IsPlaying, 5f));
            // Loaded without a release in between: the first one stops, the second plays with its own duration.
            player.LoadMovie(LocalMovie(second));
            // 30000 is the second file's duration; the first file's 60000 must no longer be
            // reported.
            Assert.True(Player.RunUntil(() => player.Duration == 30000u && player.IsPlaying, 5f));

            Object.Destroy(player.gameObject);
            Player.Frame();
            System.IO.File.Delete(first);
            System.IO.File.Delete(second);
        }

        [Fact]
        public void PlaysInTheEditor()
        {
            // The editor also hooks the native player's log.
            System.Environment.SetEnvironmentVariable("BRITENEX_PLATFORM", "WindowsEditor");
            string path = Mp4.Write(640, 360, 3000);
            try
            {
                var player = new GameObject("player").AddComponent<MoviePlayerBehaviour>();
                player.LoadMovie(LocalMovie(path));
                Assert.True(Player.RunUntil(() => player.IsLoaded && player.IsPlaying, 5f));
                Object.Destroy(player.gameObject);
                Player.Frame();
            }
            finally
            {
                // Cleared in finally so the editor platform does not carry over to other tests.
                System.Environment.SetEnvironmentVariable("BRITENEX_PLATFORM", null);
                System.IO.File.Delete(path);
            }
        }
    }
}
