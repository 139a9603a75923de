/*
 * Drives the running program through the player screen and the room's control bar, mostly by
 * delivering pointer clicks to components and stepping frames, then checks the movie player,
 * sceneries, lights, seats, volumes and state stack. Each test gets a fresh instance: the
 * constructor points BRITENEX_DATA_PATH at a new temporary folder, resets Player and boots Host
 * until a menu state exists, and Dispose stops the host and undoes what the tests change globally.
 * The Servers fixture keeps one LoopbackServers alive for the whole class. Watch is the shared
 * setup: it writes a one-minute MP4 with WebVTT subtitles, pushes the player state and waits for
 * playback.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BRITENEX.App;
using BRITENEX.App.Controls;
using BRITENEX.App.FileExplorer.UI;
using BRITENEX.App.Managers;
using BRITENEX.App.Networking;
using BRITENEX.App.SceneryManagement;
using BRITENEX.App.SeatManagement;
using BRITENEX.App.States;
using BRITENEX.App.UI;
using BRITENEX.App.UI.Settings;
using BRITENEX.DataModel;
using BRITENEX.StateManager;
using BRITENEX.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static BriteNex.Tests.TestSupport;
using Object = UnityEngine.Object;

namespace BriteNex.Tests
{
    /// <summary>The player screen and the room's controls, clicked as the input modules deliver clicks, with the start running.</summary>
    public class PlayerControlsTests : IClassFixture<PlayerControlsTests.Servers>, IDisposable
    {
        /// <summary>
        /// xUnit creates this once for the class and passes it to every test's constructor; it only
        /// holds the loopback servers open until all tests have run, then disposes them.
        /// </summary>
        public sealed class Servers : IDisposable
        {
            readonly LoopbackServers _servers = new LoopbackServers();
            public void Dispose() => _servers.Dispose();
        }

        /// <summary>
        /// A folder of the test's own, named with a new GUID without dashes and created as the
        /// field is initialised, before the constructor body runs; Dispose deletes it recursively.
        /// </summary>
        readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "britenex-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// The variable's value from before the test, possibly null, kept so Dispose can put it
        /// back after the constructor overwrites it.
        /// </summary>
        readonly string _dataPath = Environment.GetEnvironmentVariable("BRITENEX_DATA_PATH");

        // A new user: the program's saved data (PlayerPrefs) starts empty in a folder of the test's own.
        public PlayerControlsTests(Servers servers)
        {
            // Set before Player.Reset and Host.Boot, so that the program started next sees the
            // test's folder.
            Environment.SetEnvironmentVariable("BRITENEX_DATA_PATH", _dir);
            Player.Reset();
            Host.Boot();
            // The boot completes over later frames, so the constructor waits for a menu state with
            // a limit of 60 and fails the test if none appears.
            Assert.True(Player.RunUntil(() => Host.MenuState != null, 60f));
        }

        public void Dispose()
        {
            // The host is stopped before the folder is deleted, since the running program saves
            // into it (PlayerPrefs.txt in the lights test).
            StopHost();
            // The volume test sets the global AudioListener.volume to 0.4, then 0 and back; that
            // value outlives the host, so it is reset to full here.
            AudioListener.volume = 1f;
            Environment.SetEnvironmentVariable("BRITENEX_DATA_PATH", _dataPath);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Properties rather than cached fields: each access looks the singletons up again, so they
        /// stay current after the host is rebooted inside a test.
        /// </summary>
        static MoviePlayerManager Movies => MoviePlayerManager.Instance;
        static UIBriteNexMoviePlayer Screen => UISceneManager.Instance.PlayerState.MoviePlayer;
        static UIControlPanel Bar => UISceneManager.Instance.UIControl;

        /// <summary>
        /// Sends a pointer click through the current EventSystem's click handler on the component's
        /// object, the path a real click takes, then advances one frame so the reaction has run
        /// before the caller asserts.
        /// </summary>
        static void Click(Component c)
        {
            ExecuteEvents.Execute(c.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            Player.Frame();
        }

        /// <summary>
        /// Skips dragging the slider and invokes its OnClicked event directly with a position in
        /// milliseconds, e.g. 45000 for 0:45.
        /// </summary>
        static void Seek(uint ms) => Screen.GetComponentInChildren<UIPlayerSlider>().OnClicked.Invoke(ms);

        /// <summary>
        /// True only once the scenery is current, its scene is loaded and the camera fader is done:
        /// hidden and its canvas group fully transparent. CurrentScenery alone changes before the
        /// scene loads, as the 360 test shows.
        /// </summary>
        static bool Loaded(Scenery scenery) => SceneryManager.Instance.CurrentScenery == scenery && SceneManager.GetSceneByName(SceneryManager.GetSceneryName(scenery)).isLoaded
            && !Object.FindObjectOfType<CameraFader>().IsVisible && Object.FindObjectOfType<CameraFader>().GetComponentInChildren<CanvasGroup>().alpha == 0f;

        static Toggle Tile(UIGridItem item) => item.GameObject.GetComponent<Toggle>();

        // The control bar's scenery button opens the picker; once it has faded in, the user picks a scenery.
        static UIScenerySwitch Pick(Scenery scenery)
        {
            // The picker is a private field of the bar, read through reflection.
            var picker = Field<UIScenerySwitch>(Bar, "_scenerySwitch");
            Click(Bar.SceneryButton);
            // A click before the fade-in ends would reach a non-interactable canvas group and be
            // ignored, hence the wait with a limit of 2.
            Assert.True(Player.RunUntil(() => picker.GetComponent<CanvasGroup>().interactable, 2f));
            // First throws if the picker offers no item for that scenery, which fails the test at
            // once.
            Click(picker.GetComponentsInChildren<UISceneryItem>().First(i => i.Scenery == scenery).Toggle);
            return picker;
        }

        // The user picks a movie of two audio tracks and English subtitles (streamed, as a screening: French subtitles too, and a
        // video of the same URL per language): the player screen opens, the room dims, the movie plays; a click on the screen shows the menu again.
        Movie Watch(bool streamed = false)
        {
            // 60000 gives a file of one minute, shown later as 00:01:00, with audio tracks named
            // English and Français.
            string mp4 = Mp4.Write(1920, 1080, 60000, "English", "Français"), vtt = Path.Combine(_dir, "English.vtt"), fr = Path.Combine(_dir, "Français.vtt");
            // The file is moved into the test folder and mp4 is reassigned to the new path in the
            // same expression, so every later use points at the moved file and Dispose removes it.
            File.Move(mp4, mp4 = Path.Combine(_dir, Path.GetFileName(mp4)));
            // Two cues, 10 to 40 s and 50 to 58 s, the second on two lines; the first carries a
            // numeric identifier and the second none.
            File.WriteAllText(vtt, "WEBVTT\n\n1\n00:00:10.000 --> 00:00:40.000\nGood evening.\n\n00:00:50.000 --> 00:00:58.000\nThe show\nbegins.\n");
            // IsLocal is false only for the streamed case; LocalPath is set either way.
            var movie = new Movie { Title = "Argo", IsLocal = !streamed, LocalPath = mp4 };
            movie.Videos.Add(new Video { ID = 0, URL = mp4 });
            movie.Subtitles.Add(new Subtitle { SubtitleURL = vtt, Text = "English" });
            if (streamed)
            {
                File.WriteAllText(fr, "WEBVTT\n\n00:00:10.000 --> 00:00:40.000\nBonsoir.\n\n00:00:50.000 --> 00:00:58.000\nLe spectacle commence.\n");
                // Same URL as video 0, told apart only by LanguageCode; its ID 1 is what
                // CurrentTrackID reports once French is picked.
                movie.Videos.Add(new Video { ID = 1, URL = mp4, LanguageCode = "Français" });
                movie.Subtitles.Add(new Subtitle { SubtitleURL = fr, Text = "Français" });
            }
            // The movie must be set on the state before the push, since the push is what opens the
            // player screen.
            UISceneManager.Instance.PlayerState.Movie = movie;
            StateManager.Instance.PushState(UISceneManager.Instance.PlayerState);
            Assert.True(Player.RunUntil(() => Movies.IsLoaded && Movies.IsPlaying, 20f));
            // While the movie plays the menu is hidden; the click on the screen brings it back,
            // and the following second lets the fades settle before tests click its buttons.
            Assert.False(UISceneManager.Instance.IsVisible);
            Click(Object.FindObjectOfType<ScreenManager>());
            Assert.True(UISceneManager.Instance.IsVisible);
            Player.RunFor(1f);
            return movie;
        }

        [Fact]
        public void PlaysPausesSeeksShowsTimeAndTitleAndClosesItsPanelsWithBack()
        {
            Watch();
            var button = Field<Button>(Screen, "_playPauseButton");
            Assert.Equal("Argo", Field<Text>(Screen, "_title").text);
            // The duration label formats the 60000 ms file as hours, minutes and seconds:
            // 00:01:00.
            Assert.Equal("00:01:00", Field<Text>(Screen, "_durationInfo").text);
            // The button shows its Pause child while the movie plays and its Play child while
            // paused.
            Assert.True(button.transform.Find("Pause").gameObject.activeSelf);

            Click(button);
            Assert.False(Movies.IsPlaying);
            Assert.True(button.transform.Find("Play").gameObject.activeSelf);

            // Seeking from the paused state resumes playback, as the next assertions check; the
            // extra frame lets the position label catch up to 00:00:45.
            Seek(45000);
            Assert.True(Player.RunUntil(() => Movies.CurrentPosition >= 45000, 5f));
            Assert.True(Movies.IsPlaying);
            Player.Frame();
            Assert.Equal("00:00:45", Field<Text>(Screen, "_positionInfo").text);

            // Each panel opens alone; back closes it and stays on the player; a panel closed by its own button leaves back to the menu.
            GameObject settings = Field<GameObject>(Screen, "_settingsPanel"), language = Field<GameObject>(Screen, "_languagePanel");
            Click(Field<Button>(Screen, "_settingsButton"));
            Click(Field<Button>(Screen, "_languageButton"));
            // Opening the language panel closed the settings panel opened just before it.
            Assert.Equal((false, true), (settings.activeSelf, language.activeSelf));
            BackButtonManager.Instance.OnUIBackButtonClicked();
            Player.RunFor(0.5f);
            Assert.Equal((false, false), (settings.activeSelf, language.activeSelf));
            Assert.IsType<PlayerState>(StateManager.Instance.CurrentState);

            Click(Field<Button>(Screen, "_settingsButton"));
            // The second click closes the settings panel through its own button, so no panel is
            // open and back acts on the state stack.
            Click(Field<Button>(Screen, "_settingsButton"));
            BackButtonManager.Instance.OnUIBackButtonClicked();
            Player.RunFor(0.5f);
            Assert.IsType<MovieSourceState>(StateManager.Instance.CurrentState);
            // Leaving the player state also unloads the movie.
            Assert.False(Movies.IsLoaded);

            // Played again, the screen shows no time until the movie's own arrives.
            StateManager.Instance.PushState(UISceneManager.Instance.PlayerState);
            Player.RunFor(0.5f);
            // Position and duration return to placeholders and the title is emptied rather than
            // keeping the previous movie's values.
            Assert.Equal(("--:--:--", "--:--:--", ""), (Field<Text>(Screen, "_positionInfo").text, Field<Text>(Screen, "_durationInfo").text, Field<Text>(Screen, "_title").text));
            // The room hears each play, pause and seek once, however often the player was opened.
            var listeners = typeof(UnityEngine.Events.UnityEventBase).GetProperty("Listeners", BindingFlags.Instance | BindingFlags.NonPublic);
            // Reads UnityEventBase's non-public Listeners property through reflection and requires
            // exactly one delegate with a NetworkController target per event, after the player
            // state was pushed twice.
            Assert.All(new UnityEngine.Events.UnityEventBase[] { Screen.OnPlayClicked, Screen.OnPauseClicked, Screen.OnSeekCliked },
                e => Assert.Single(((Delegate[])listeners.GetValue(e)).Where(d => d.Target is NetworkController)));
        }

        [Fact]
        public void ChoosesTheAudioTrackAndTheSubtitlesWhoseLinesShowAtTheirTime()
        {
            Movie movie = Watch();
            Click(Field<Button>(Screen, "_languageButton"));
            var tracks = Field<UIGrid>(Screen.AudioChannelsManager, "_trackList").Items;
            var subs = Field<UIGrid>(Screen.SubtitlesManager, "_subList").Items;
            Assert.Equal(new[] { "NONE", "English", "Français" }, tracks.Select(t => t.GameObject.GetComponentInChildren<Text>().text));
            Assert.Equal(new[] { "NONE", "English" }, subs.Select(t => t.GameObject.GetComponentInChildren<Text>().text));
            // NONE comes first in both lists, so tile 1 is the first audio track and subtitle tile
            // 0 means none.
            Assert.True(Tile(tracks[1]).isOn && Tile(subs[0]).isOn);

            Click(Tile(tracks[2]));
            Assert.Equal("Français", Movies.GetCurrentMovie().CurrentVideo.LanguageCode);
            // The track tiles act as a group: turning on tile 2 turns tile 1 off.
            Assert.False(Tile(tracks[1]).isOn);

            var line = Object.FindObjectOfType<UISubtitlesHandler>().GetComponentInChildren<Text>();
            Click(Tile(subs[1]));
            // Subtitle tile 1 gives CurrentSubsID 0: the list index minus one, with NONE giving -1
            // further down.
            Assert.Equal(0, movie.CurrentSubsID);
            // 15000 ms falls inside the first cue, 10 to 40 s.
            Seek(15000);
            Assert.True(Player.RunUntil(() => line.text == "Good evening.", 5f));
            Assert.True(line.enabled);
            // 45000 ms falls in the gap between 40 and 50 s, so the line is emptied and its Text
            // disabled.
            Seek(45000);
            Assert.True(Player.RunUntil(() => line.text == "" && !line.enabled, 5f));
            // 51000 ms falls in the second cue, and its line break is kept in the text.
            Seek(51000);
            Assert.True(Player.RunUntil(() => line.text == "The show\nbegins.", 5f));

            Click(Tile(subs[0]));
            Assert.Equal(-1, movie.CurrentSubsID);
            // 52 s lies inside the second cue, so the empty text shows that NONE stops the lines
            // and not the timing.
            Seek(52000);
            Player.RunFor(1f);
            Assert.Equal("", line.text);
        }

        [Fact]
        public void TheChosenSubtitlesGoOnAfterTheStreamsAudioLanguageChanges()
        {
            Movie movie = Watch(streamed: true);
            Click(Field<Button>(Screen, "_languageButton"));
            var line = Object.FindObjectOfType<UISubtitlesHandler>().GetComponentInChildren<Text>();
            // Items[2] is the French subtitles: after NONE and English.
            Click(Tile(Field<UIGrid>(Screen.SubtitlesManager, "_subList").Items[2]));
            Seek(15000);
            Assert.True(Player.RunUntil(() => line.text == "Bonsoir.", 5f));

            // The stream is opened again in French; the French subtitles stay chosen.
            Click(Tile(Field<UIGrid>(Screen.AudioChannelsManager, "_trackList").Items[1]));
            // 1 is the ID of the French video added in Watch.
            Assert.Equal(1, movie.CurrentTrackID);
            Player.RunFor(0.5f);
            // The French second cue appearing after the reload shows the subtitle choice survived
            // the audio change.
            Seek(51000);
            Assert.True(Player.RunUntil(() => line.text == "Le spectacle commence.", 5f));
        }

        [Fact]
        public void OverridesTheStereoLayoutAndTheProjectionWhichSwitchesTheScenery()
        {
            Video video = Watch().CurrentVideo;
            // The bar's volume panel is opened first so that a bar panel is open when the scenery
            // change starts, checked below.
            Click(Field<Button>(Bar, "_buttonVolume"));
            Click(Field<Button>(Screen, "_settingsButton"));
            var stereo = Screen.GetComponentInChildren<StereoSettingsBehaviour>();
            var projection = Screen.GetComponentInChildren<VideoFormatSettingsBehaviour>();
            Assert.True(Field<Toggle>(stereo, "_noStereoToggle").isOn && Field<Toggle>(projection, "_standardToggle").isOn);

            Click(Field<Toggle>(stereo, "_sbsToggle"));
            // The stereo toggle writes the format into the movie's current video and sets the
            // screen material's _IsStereo to 1.
            Assert.Equal(VideoFormat.FRR_SPHERICAL_SBS, video.VideoFormat);
            Assert.Equal(1f, Field<Material>(Object.FindObjectOfType<ScreenManager>(), "_screenMat").GetFloat("_IsStereo"));

            // The change of scenery closes the bar's open panel as it starts.
            Click(Field<Toggle>(projection, "_360Toggle"));
            // CurrentScenery changes before the 360 scene has loaded, which the next line checks.
            Assert.True(Player.RunUntil(() => SceneryManager.Instance.CurrentScenery == Scenery.THREESIXTY, 5f));
            Assert.False(SceneManager.GetSceneByName("360").isLoaded);
            Assert.False(Bar.HasPanelOpen);
            Assert.True(Player.RunUntil(() => Loaded(Scenery.THREESIXTY) && Object.FindObjectOfType<ThreeSixtyBehaviour>() && Movies.IsPlaying, 10f));
            // The formats combine as bit flags: the projection is added while the side-by-side
            // layout is kept.
            Assert.Equal(VideoFormat.FRR_SPHERICAL_SBS | VideoFormat.FRR_SPHERICAL_360, video.VideoFormat);

            // The standard toggle removes only the 360 bit, returns to the theater and unloads the
            // 360 scene.
            Click(Field<Toggle>(projection, "_standardToggle"));
            Assert.True(Player.RunUntil(() => Loaded(Scenery.THEATER) && Object.FindObjectOfType<TheaterSceneryBehaviour>(), 10f));
            Assert.Equal(VideoFormat.FRR_SPHERICAL_SBS, video.VideoFormat);
            Assert.False(SceneManager.GetSceneByName("360").isLoaded);
        }

        // The room starts a second surround movie while the first plays: it plays in the scenery already shown.
        [Theory]
        [InlineData(VideoFormat.FRR_SPHERICAL_360, Scenery.THREESIXTY)]
        [InlineData(VideoFormat.FRR_SPHERICAL_180, Scenery.ONEEIGHTY)]
        public void ASecondSurroundMovieFromTheRoomPlaysInItsScenery(VideoFormat format, Scenery scenery)
        {
            // Two one-minute files at 3840 by 1920, loaded straight into the manager, so the
            // scenery comes from the video format alone.
            Movie[] movies = Enumerable.Range(0, 2).Select(i => new Movie { IsLocal = true, LocalPath = Mp4.Write(3840, 1920, 60000) }).ToArray();
            foreach (var m in movies) m.Videos.Add(new Video { ID = 0, URL = m.LocalPath, VideoFormat = format });
            Movies.LoadMovie(movies[0]);
            Assert.True(Player.RunUntil(() => Loaded(scenery) && Movies.IsLoaded && Movies.IsPlaying, 20f));
            // The second movie is loaded while the first still plays.
            Movies.LoadMovie(movies[1]);
            Assert.True(Player.RunUntil(() => Movies.GetCurrentMovie() == movies[1] && Movies.IsPlaying, 10f));
            // Checked right after the switch, so a scenery reload on the second movie would fail
            // the fader and scene checks.
            Assert.True(Loaded(scenery));
            // These files stay where Mp4.Write put them, outside the test folder, so they are
            // deleted here.
            foreach (var m in movies) File.Delete(m.LocalPath);
        }

        [Fact]
        public void TunesTheRoomLightsWhichAreSavedOnQuitAndReadBackAtTheNextStart()
        {
            Watch();
            // _Blend is 0 while the movie plays: the room is dimmed.
            Assert.Equal(0f, Shader.GetGlobalFloat("_Blend"));
            Click(Field<Button>(Screen, "_settingsButton"));
            var panel = Screen.GetComponentInChildren<LightSettingsBehaviour>();
            // Setting a Slider's value raises its onValueChanged, as a drag would.
            Field<Slider>(panel, "_luminanceBoostSlider").value = 2.5f;
            Field<Slider>(panel, "_luminanceMinimalThresholdSlider").value = 0.3f;
            var lights = Object.FindObjectOfType<SceneryLightManager>();
            Assert.Equal((2.5f, 0.3f), (lights.LightingDynamicBoost, lights.MinimalLuminanceThreshold));

            // Leaving the movie fades the room light in from where it is.
            Click(Field<Button>(Screen, "_settingsButton"));
            // Home leaves the movie while the settings panel is already closed.
            Click(Bar.HomeButton);
            Player.RunFor(0.1f);
            // A tenth of a second later the blend has only just started rising, so the light fades
            // rather than jumps; two seconds more take it to 1.
            Assert.InRange(Shader.GetGlobalFloat("_Blend"), 0.001f, 0.05f);
            Player.RunFor(2f);
            Assert.Equal(1f, Shader.GetGlobalFloat("_Blend"));

            Application.Quit();
            // Quitting wrote the preferences into the test folder, with the BoostLight key among
            // them.
            Assert.Contains("BoostLight", File.ReadAllText(Path.Combine(_dir, "PlayerPrefs.txt")));
            StopHost();
            // The shader globals are zeroed so that the values after the reboot can only come from
            // the saved preferences.
            Shader.SetGlobalFloat("_LightDynamicBoost", 0f);
            Shader.SetGlobalFloat("_MinimalLuminance", 0f);
            Host.Boot();
            Assert.True(Player.RunUntil(() => Host.MenuState != null, 60f));
            lights = Object.FindObjectOfType<SceneryLightManager>();
            Assert.Equal((2.5f, 0.3f), (lights.LightingDynamicBoost, lights.MinimalLuminanceThreshold));
        }

        [Fact]
        public void SwitchesTheSceneryBehindTheFaderAndTheMovieGoesOn()
        {
            // Disabled and enabled again, the manager forwards each event of the player once.
            Movies.enabled = false;
            // Disabled and enabled before Watch, so a listener added again on enable would count a
            // second pause below.
            Movies.enabled = true;
            Watch();
            int pauses = 0;
            Movies.OnPauseEvent.AddListener(() => pauses++);
            // The picker has already hidden itself after the pick.
            Assert.False(Pick(Scenery.BEACH).gameObject.activeSelf);
            Assert.True(Player.RunUntil(() => Loaded(Scenery.BEACH) && Object.FindObjectOfType<BeachBehaviour>(), 10f));
            Assert.False(SceneManager.GetSceneByName("Theater").isLoaded);
            // The switch pauses the movie exactly once, and it plays again once the beach is
            // shown.
            Assert.Equal(1, pauses);
            Assert.True(Movies.IsPlaying);
        }

        [Fact]
        public void ASceneryAskedForWhileAnotherLoadsTakesItsPlace()
        {
            SceneryManager.Instance.LoadScenery(Scenery.BEACH);
            // One frame lets the beach load begin before the void is asked for.
            Player.Frame();
            SceneryManager.Instance.LoadScenery(Scenery.VOID);
            Assert.True(Player.RunUntil(() => SceneManager.GetSceneByName("Void").isLoaded, 5f));
            // The extra half second gives a late beach load time to appear before only the void's
            // behaviour is allowed.
            Player.RunFor(0.5f);
            Assert.IsType<VoidSceneryBehaviour>(Assert.Single(Object.FindObjectsOfType<SceneryBehaviour>()));
        }

        [Fact]
        public void TakesTheSeatThatTheMasterGives()
        {
            var network = Object.FindObjectOfType<NetworkController>();
            // The master assigns a seat over the network some time after boot.
            Assert.True(Player.RunUntil(() => network.LocalPlayer != null && network.LocalPlayer.Seat != null, 10f));
            Click(Bar.SeatButton);
            // The seat button hides the menu so the seats themselves can be clicked.
            Assert.False(UISceneManager.Instance.IsVisible);
            // Free seats take the pointer; a seat held by a bot or a player does not answer a click.
            var seats = Object.FindObjectsOfType<Seat>();
            // AuthorizedSeat marks the free seats; the taken one excludes the player's own seat.
            Seat seat = seats.First(s => s.AuthorizedSeat), taken = seats.First(s => !s.AuthorizedSeat && s != network.LocalPlayer.Seat);
            Assert.Equal((true, false), (seat.GetComponent<BoxCollider>().enabled, taken.GetComponent<BoxCollider>().enabled));
            Click(taken);
            // Clicking a taken seat starts no fade.
            Assert.False(Object.FindObjectOfType<CameraFader>().IsVisible);

            // The menu turns to face the way the new seat faces.
            seat.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
            Click(seat);
            Assert.True(Player.RunUntil(() => network.LocalPlayer.Seat == seat && UISceneManager.Instance.IsVisible && !Object.FindObjectOfType<CameraFader>().IsVisible, 5f));
            // The menu's yaw matches the seat's 30 degrees to three decimal places.
            Assert.Equal(30f, UISceneManager.Instance.transform.rotation.eulerAngles.y, 3);
            Assert.False(seat.AuthorizedSeat);
            // Once taken, the seat is no longer free and stops answering clicks.
            Assert.False(seat.GetComponent<BoxCollider>().enabled);

            // Back leaves the seat choice without moving.
            Click(Bar.SeatButton);
            BackButtonManager.Instance.OnUIBackButtonClicked();
            Player.Frame();
            Assert.True(UISceneManager.Instance.IsVisible);
            // Back closes the choice with every seat collider disabled, the new one included.
            Assert.All(seats, s => Assert.False(s.GetComponent<BoxCollider>().enabled));
            Assert.Equal(seat, network.LocalPlayer.Seat);
        }

        [Fact]
        public void TheControlBarSetsTheVolumesOpensOnePanelAtATimeAndGoesBack()
        {
            Watch();
            GameObject volume = Field<GameObject>(Bar, "_volumeControlPanel"), emojis = Field<GameObject>(Bar, "_emojiPanel");
            Click(Field<Button>(Bar, "_buttonVolume"));
            Field<Slider>(Bar, "_sliderMoviePlayer").value = 0.4f;
            Field<Slider>(Bar, "_sliderSpeaker").value = 0.5f;
            var mixer = BRITENEX.Managers.SoundManager.Instance.AudioMixer;
            Assert.True(mixer.GetFloat("VoiceVolume", out float voice));
            // The movie slider sets AudioListener.volume directly; the speaker slider at 0.5 reads
            // back from the mixer's exposed VoiceVolume as -30.
            Assert.Equal((0.4f, -30f), (AudioListener.volume, voice));

            Click(Field<Button>(Bar, "_muteAllButton"));
            mixer.GetFloat("VoiceVolume", out voice);
            // Mute all gives 0 and -80; the second click restores 0.4 and -30.
            Assert.Equal((0f, -80f), (AudioListener.volume, voice));
            Click(Field<Button>(Bar, "_muteAllButton"));
            mixer.GetFloat("VoiceVolume", out voice);
            Assert.Equal((0.4f, -30f), (AudioListener.volume, voice));

            Click(Field<Button>(Bar, "_emojiButton"));
            // Opening the emoji panel closed the volume panel.
            Assert.Equal((false, true), (volume.activeSelf, emojis.activeSelf));
            BackButtonManager.Instance.OnUIBackButtonClicked();
            Assert.False(emojis.activeSelf);
            Assert.IsType<PlayerState>(StateManager.Instance.CurrentState);

            // While a movie plays the home button is styled Back; once home it turns Home again.
            Assert.Equal(HomeButtonStyle.Back, Bar.HomeButtonStyle);
            Click(Bar.HomeButton);
            Player.RunFor(0.5f);
            Assert.IsType<MovieSourceState>(StateManager.Instance.CurrentState);
            Assert.Equal(HomeButtonStyle.Home, Bar.HomeButtonStyle);
            Assert.False(Movies.IsLoaded);
        }

        [Fact]
        public void TheFormatPanelsShowTheLoadedMoviesFormatAndTheScreenHalvesOnlyAFrameTallEnoughForTwo()
        {
            // A guest's movie comes from the room (NetworkController.OnNetworkStartMovie): PlayerState holds none.
            string mp4 = Mp4.Write(1920, 2160, 60000);
            // 1920 by 2160 holds two 1920 by 1080 frames stacked, so the top-down layout fits.
            File.Move(mp4, mp4 = Path.Combine(_dir, "tall.mp4"));
            var movie = new Movie { IsLocal = true, LocalPath = mp4 };
            movie.Videos.Add(new Video { ID = 0, URL = mp4, VideoFormat = VideoFormat.FRR_SPHERICAL_TOP_DOWN });
            Movies.LoadMovie(movie);
            Assert.True(Player.RunUntil(() => Movies.IsLoaded, 20f));
            // The movie is loaded past the player state, which keeps another movie.
            Assert.NotSame(movie, UISceneManager.Instance.PlayerState.Movie);
            // The player state's object is activated without a push, so the format panels open
            // with the loaded movie.
            UISceneManager.Instance.PlayerState.gameObject.SetActive(true);
            Click(Field<Button>(Screen, "_settingsButton"));
            var stereo = Screen.GetComponentInChildren<StereoSettingsBehaviour>();
            Assert.True(Field<Toggle>(stereo, "_topDownToggle").isOn);
            Assert.True(Screen.GetComponentInChildren<VideoFormatSettingsBehaviour>().IsStandard);

            var screen = Field<Material>(Object.FindObjectOfType<ScreenManager>(), "_screenMat");
            // Top-down on a tall frame sets _IsTopDown and _Ratio to 1; no stereo on the same
            // frame gives 0 and 0.5.
            Assert.Equal((1f, 1f), (screen.GetFloat("_IsTopDown"), screen.GetFloat("_Ratio")));
            Click(Field<Toggle>(stereo, "_noStereoToggle"));
            Assert.Equal(VideoFormat.NONE, movie.CurrentVideo.VideoFormat);
            Assert.Equal((0f, 0.5f), (screen.GetFloat("_IsTopDown"), screen.GetFloat("_Ratio")));
        }

        [Fact]
        public void TheStadiumPlaysItsDemoMatchWhenNoMovieIsLoaded()
        {
            Pick(Scenery.STADIUM);
            Assert.True(Player.RunUntil(() => Loaded(Scenery.STADIUM) && Movies.IsLoaded && Movies.IsPlaying, 15f));
            // 5400000 ms is the 90 minutes of the demo match.
            Assert.Equal(("https://media.example/stadium/match.mp4", 5400000u), (Movies.GetCurrentMovie().CurrentVideo.URL, Movies.Duration));
            // A second client joins, and the voice client must reach Joined within the limit of 2.
            PhotonRemote.Join("Fan");
            Assert.True(Player.RunUntil(() => PhotonVoiceNetwork.ClientState == ExitGames.Client.Photon.LoadBalancing.ClientState.Joined, 2f));
        }
    }
}
