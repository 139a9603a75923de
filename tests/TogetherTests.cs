/*
 * Boots the whole program against LoopbackServers and PhotonRemote to test Facebook sign-in,
 * friends, invitations and the shared room. PhotonRemote plays the other players and rooms. Each
 * test follows the same path: Boot, act by invoking buttons found through their private fields,
 * wait with Player.RunUntil, and call Stop in a finally block. Stop matters because
 * NetworkManager.Instance, PhotonNetwork, the StateManager and PlayerPrefs are shared by every
 * test in the process. Tests that change server data work on a copy made by DataWith and delete it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using BRITENEX.App.Managers;
using BRITENEX.App.Networking;
using BRITENEX.App.SeatManagement;
using BRITENEX.App.States;
using BRITENEX.App.UI;
using BRITENEX.App.UserDataSource;
using BRITENEX.App.UserDataSource.Facebook;
using BRITENEX.Controls;
using BRITENEX.DataModel;
using BRITENEX.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BriteNex.Tests.TestSupport;
using Object = UnityEngine.Object;
using States = BRITENEX.StateManager.StateManager;

namespace BriteNex.Tests
{
    /// <summary>Sign-in, friends and invitations, the shared room.</summary>
    public class TogetherTests
    {
        /// <summary>
        /// Resource path of the avatar prefab that PhotonRemote instantiates for remote players;
        /// the object array passed with it seeds the avatar's look.
        /// </summary>
        const string Man = "App/Prefabs/Avatars/V2/App-PR_Man";
        /// <summary>
        /// Read on every use rather than cached, so after a StopHost and a new Boot it gives the
        /// instance of the current boot.
        /// </summary>
        static NetworkManager Net => NetworkManager.Instance;

        /// <summary>
        /// Starts each test as a guest. The token is deleted first so the boot cannot sign in with
        /// one left by a previous test. The boot then waits up to 60 s for the menu state and runs
        /// 0.2 s more before the test acts.
        /// </summary>
        static void Boot()
        {
            PlayerPrefs.DeleteKey(FacebookDataSource.PLAYER_PREF_FB_ACCESS_TOKEN);
            Player.Reset();
            Host.Boot();
            // RunUntil returns false on timeout, so a boot that never reaches the menu fails here
            // instead of in a later step.
            Assert.True(Player.RunUntil(() => Host.MenuState != null, 60f));
            Player.RunFor(0.2f);
        }

        /// <summary>
        /// Deletes the token again after StopHost, so one saved during the test does not reach the
        /// next Boot.
        /// </summary>
        static void Stop()
        {
            StopHost();
            PlayerPrefs.DeleteKey(FacebookDataSource.PLAYER_PREF_FB_ACCESS_TOKEN);
        }

        /// <summary>
        /// Reads a Button field by name through reflection and invokes its onClick directly, with
        /// no pointer events. A wrong name ends in an exception from the field lookup once it runs
        /// out of base types.
        /// </summary>
        static void Click(object owner, string button) => Field<Button>(owner, button).onClick.Invoke();

        // The user panel's one button: Facebook sign-in for a guest, sign-out for a Facebook user.
        static void ClickUserPanel() => Field<GameObject>(Object.FindObjectOfType<UIUserPanel>(), "_popUpPanel").GetComponent<Button>().onClick.Invoke();

        /// <summary>
        /// One click on the user panel of a guest starts the Facebook sign-in; the wait allows 20
        /// s. The account signed in is the first entry of users.json, which the invitation test
        /// relies on when it moves another user to the front.
        /// </summary>
        static void SignInWithFacebook()
        {
            ClickUserPanel();
            Assert.True(Player.RunUntil(() => Net.IsFBAuthenticated, 20f));
        }

        // A shown notice by its message and sender's name.
        static GameObject Notice(string message, string name) => Object.FindObjectOfType<UINotification>().GetComponentsInChildren<Text>()
            .Where(t => t.text == message && t.transform.parent.Find("UserName").GetComponent<Text>().text == name)
            .Select(t => t.transform.parent.parent.gameObject).FirstOrDefault();

        /// <summary>
        /// Returns the raw response body of the user's notifications on the loopback invitation
        /// host; callers search it with Contains for JSON fragments.
        /// </summary>
        static string Notifications(LoopbackServers servers, string user) => servers.Send(HttpMethod.Get, "api.invitations.example", "/" + user + "/notifications");

        /// <summary>
        /// Covers a full round: guest, Facebook sign-in, sign-out, then a second sign-in, which
        /// must not add the friends a second time.
        /// </summary>
        [Fact]
        public void AGuestGetsANameAFacebookUserIsShownAndSignOutClearsTheToken()
        {
            using (var servers = new LoopbackServers())
            {
                Boot();
                try
                {
                    var panel = Object.FindObjectOfType<UIUserPanel>();
                    // The guest name is one adjective and one animal from these two lists of six,
                    // so 36 names are possible, and it is also the Photon nickname.
                    Assert.Matches("^(Shy|Crazy|Lazy|Singer|Bored|Annoying) (Rabbit|Turtle|Frog|Cow|Bull|Duck)$", Net.User.FullName);
                    Assert.Equal(Net.User.FullName, PhotonNetwork.player.NickName);
                    Assert.Equal("Connect with friends", Field<Text>(panel, "_userName").text);

                    SignInWithFacebook();
                    Assert.Equal("Alice Martin", Field<Text>(panel, "_userName").text);
                    Assert.NotNull(Net.User.Picture);
                    Assert.Same(Net.User.Picture, Field<Image>(panel, "_userPicture").sprite);
                    Assert.Equal(new[] { "Bruno Lefèvre", "Chloé Durand" }, Net.User.Friends.Select(f => f.FullName));
                    // A Facebook user's nickname is the first name plus the last name's initial
                    // and a dot.
                    Assert.Equal("Alice M.", PhotonNetwork.player.NickName);
                    Assert.IsType<MovieSourceState>(States.Instance.CurrentState);
                    string token = PlayerPrefs.GetString(FacebookDataSource.PLAYER_PREF_FB_ACCESS_TOKEN);
                    // The saved token is checked against the loopback graph server, which answers
                    // for the signed-in user.
                    Assert.Contains("Alice", servers.Send(HttpMethod.Get, "graph.facebook.com", "/me?access_token=" + token));

                    // For a Facebook user the same panel button signs out.
                    ClickUserPanel();
                    Assert.True(Player.RunUntil(() => Net.IsAuthenticated && !Net.IsFBAuthenticated, 10f));
                    Assert.False(PlayerPrefs.HasKey(FacebookDataSource.PLAYER_PREF_FB_ACCESS_TOKEN));
                    Assert.Equal("Connect with friends", Field<Text>(panel, "_userName").text);
                    // The old token is polled for up to 5 s, not checked once, until the graph
                    // server answers that it is invalid.
                    Assert.True(Player.RunUntil(() => servers.Send(HttpMethod.Get, "graph.facebook.com", "/me?access_token=" + token).Contains("Invalid"), 5f));

                    SignInWithFacebook();
                    // Two friends after the second sign-in shows that the list from the first one
                    // was replaced, not appended to.
                    Assert.Equal(2, Net.User.Friends.Count);
                }
                finally
                {
                    Stop();
                }
            }
        }

        // A finger that swipes 20 units up the sign-in page, as the touch module reports it, scrolls the page by half that.
        [Fact]
        public void ASwipeOnTheSignInPageScrollsItByHalfTheFingersTravel()
        {
            using (new LoopbackServers())
            {
                Boot();
                try
                {
                    SignInWithFacebook();
                    // The web view sits in a private field of the WebViewState singleton, and only
                    // SignInWithFacebook has shown it.
                    var page = Field<WebView>(WebViewState.Instance, "_webView");
                    page.OnBeginTouchPad(new TouchPadArgs(TouchPadGestureType.PAN, Vector3.zero));
                    page.OnPanTouchPad(new TouchPadArgs(TouchPadGestureType.PAN, new Vector3(0, 10, 0)));
                    page.OnPanTouchPad(new TouchPadArgs(TouchPadGestureType.PAN, new Vector3(0, 20, 0)));
                    // Fingers at 0, 10 and 20 make 20 units of travel; at half that, the page
                    // moves 10.
                    Assert.Equal(10, page.GetContentOffset().y);
                }
                finally
                {
                    Stop();
                }
            }
        }

        [Fact]
        public void AnInvitedFriendIsNotifiedAndAcceptingJoinsTheHostsRoom()
        {
            // An unchanged private copy of the example data, because the test rewrites its
            // users.json; the copy is deleted in finally.
            string data = DataWith();
            using (var servers = new LoopbackServers(data))
            {
                try
                {
                    Boot();
                    SignInWithFacebook();
                    Click(Object.FindObjectOfType<UIControlPanel>(), "_inviteButton");
                    var invite = UISceneManager.Instance.InviteState;
                    Assert.Same(invite, States.Instance.CurrentState);
                    // Exactly one toggle must carry the second user's name; Single throws
                    // otherwise.
                    invite.GetComponentsInChildren<Toggle>().Single(t => t.GetComponentInChildren<Text>().text == "Bruno Lefèvre").isOn = true;
                    Click(invite, "_inviteButton");
                    // Sending an invitation moves the host into a room that is not visible in the
                    // lobby.
                    Assert.True(Player.RunUntil(() => PhotonNetwork.inRoom && !PhotonNetwork.room.IsVisible, 10f));
                    // The room name is kept for the invited user's boot, and held receives the
                    // body that matched.
                    string room = PhotonNetwork.room.Name, held = null;
                    Player.RunFor(1f);
                    Assert.NotNull(Notice("will answer your invitation", "Bruno Lefèvre"));
                    // User 1002's notifications are polled until they name the room; the matching
                    // body is kept in held for the checks below.
                    Assert.True(Player.RunUntil(() => (held = Notifications(servers, "1002")).Contains(room), 5f));
                    Assert.Contains("\"message\":\"Hi, would you like to join me ?\"", held);
                    // The sender's uid, 1001, is the user who signed in first.
                    Assert.Contains("\"uid\":\"1001\"", held);
                    // Signs the first user out through the panel before the host and its world are
                    // torn down.
                    ClickUserPanel();
                    StopHost();

                    // Bruno signs in on his own device, where Alice's room is open.
                    var users = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "users.json"))).AsArray();
                    // Moving the invited user to the front of users.json makes the next Facebook
                    // sign-in use that account.
                    var bruno = users[1];
                    users.RemoveAt(1);
                    users.Insert(0, bruno);
                    File.WriteAllText(Path.Combine(data, "users.json"), users.ToJsonString());
                    // Opens the invitation's room again under the host's name, so the fresh boot
                    // finds it.
                    PhotonRemote.OpenRoom(room, new RoomOptions { IsVisible = false, MaxPlayers = 4 }, "Alice Martin");
                    Boot();
                    SignInWithFacebook();
                    Assert.Equal("Bruno Lefèvre", Net.User.FullName);
                    GameObject notice = null;
                    // The notice is polled and captured, so its button can be clicked once it
                    // appears.
                    Assert.True(Player.RunUntil(() => (notice = Notice("wants you to join a room", "Alice Martin")) != null, 10f));

                    notice.GetComponent<Button>().onClick.Invoke();
                    Assert.IsType<InviteAnswerState>(States.Instance.CurrentState);
                    Click(Object.FindObjectOfType<UIInviteAnswerManager>(), "_acceptButton");
                    // Accepting leaves no current state; the room join follows on its own.
                    Assert.Null(States.Instance.CurrentState);
                    Assert.True(Player.RunUntil(() => PhotonNetwork.inRoom && PhotonNetwork.room.Name == room, 10f));
                    // The invited user joins the host's room as a client, not as master.
                    Assert.False(PhotonNetwork.isMasterClient);
                    // The sender's notifications receive an "accepted" action once the join is
                    // done.
                    Assert.True(Player.RunUntil(() => Notifications(servers, "1001").Contains("\"action_type\":\"accepted\""), 5f));
                }
                finally
                {
                    Stop();
                    Directory.Delete(data, true);
                }
            }
        }

        [Fact]
        public void TheHostsPlaybackReachesTheMoviePlayerInTheSharedRoom()
        {
            // The movie is 60000 long in the units that SeekMovie and CurrentPosition use, so the
            // seek to 30000 below lands halfway.
            string path = Mp4.Write(640, 360, 60000, "English", "Français");
            var sent = new List<(string Name, object[] Data)>();
            Action<PhotonView, string, object[]> report = (v, name, data) => sent.Add((name, data));
            // Every message the program sends through Photon is recorded. The handler is static,
            // so it is removed in finally; otherwise later tests would keep adding to this list.
            PhotonRemote.Sent += report;
            Boot();
            try
            {
                PhotonRemote.OpenRoom("party", new RoomOptions { IsVisible = false, MaxPlayers = 4 }, "Host");
                // Accepting an invitation to the room opened under "Host" joins it as a client.
                Net.SendAcceptInvitation(new Invitation { Room = "party" });
                Assert.True(Player.RunUntil(() => PhotonNetwork.inRoom && PhotonNetwork.room.Name == "party", 10f));
                var host = PhotonNetwork.otherPlayers.Single();
                var net = Object.FindObjectOfType<NetworkController>();
                // A joining client first asks the master for a spawn seat.
                Assert.True(Player.RunUntil(() => sent.Any(s => s.Name == "RequestSpawnSeat"), 5f));
                // The host's answer carries the local player's ID and seat 2, sent on the local
                // player's own view.
                PhotonRemote.Rpc(host, net.LocalPlayer.photonView, "ResponseMasterClient", PhotonNetwork.player.ID, 2);
                Assert.True(Player.RunUntil(() => net.LocalPlayer.Seat != null, 2f));
                Assert.Equal(2, net.LocalPlayer.Seat.ID);
                // Two players in a room of at most four.
                Assert.Equal("2/4 live players", Field<Text>(Object.FindObjectOfType<UIPhonePanel>(), "_livePlayersText").text);

                // The host's avatar, its look seeded, and its body stream.
                var hostAvatar = PhotonRemote.Instantiate(host, Man, Vector3.zero, Quaternion.identity, new object[] { 42 }).GetComponent<NetworkPlayer>();
                // One frame lets the new avatar start before its first stream arrives.
                Player.Frame();
                var view = hostAvatar.photonView;
                PhotonRemote.Serialize(view, new NetworkPlayerPositions { HeadRot = Quaternion.Euler(0, 90, 0) });
                // The local player's own NetworkPlayerPositions stream goes out in reply, which
                // shows that serialization runs in this room.
                Assert.True(Player.RunUntil(() => sent.Any(s => s.Name == "OnPhotonSerializeView" && s.Data[0] is NetworkPlayerPositions), 2f));

                var manager = MoviePlayerManager.Instance;
                var movie = new Movie { IsLocal = true, LocalPath = path, CurrentTrackID = 0 };
                movie.Videos.Add(new Video { ID = 0, URL = path });
                var changes = new List<string>();
                // Both events are recorded in one list, so a single check covers their order and
                // their ids.
                manager.OnLanguageChangedEvent.AddListener(id => changes.Add("language " + id));
                manager.OnSubtitlesChangedEvent.AddListener(id => changes.Add("subtitles " + id));
                // Playback commands arrive as RPCs on the host avatar's view, not on the local
                // player's.
                PhotonRemote.Rpc(host, view, "StartMovie", movie, 0);
                Assert.True(Player.RunUntil(() => manager.IsLoaded && manager.IsPlaying, 20f));
                PhotonRemote.Rpc(host, view, "PauseMovie");
                Assert.True(Player.RunUntil(() => !manager.IsPlaying, 1f));
                PhotonRemote.Rpc(host, view, "PlayMovie");
                Assert.True(Player.RunUntil(() => manager.IsPlaying, 1f));
                PhotonRemote.Rpc(host, view, "SeekMovie", 30000);
                // The seek is checked on the playing behaviour's position, with 2 s to get there.
                Assert.True(Player.RunUntil(() => Object.FindObjectOfType<BRITENEX.MoviePlayer.MoviePlayerBehaviour>().CurrentPosition >= 30000, 2f));
                PhotonRemote.Rpc(host, view, "SetLanguage", 2);
                PhotonRemote.Rpc(host, view, "SetSubtitlesLanguage", 1);
                Assert.True(Player.RunUntil(() => changes.Count == 2, 1f));
                Assert.Equal(new[] { "language 2", "subtitles 1" }, changes);

                // Emoji both ways, and the microphone toggle.
                PhotonRemote.Rpc(host, view, "SendMessage", 3);
                Assert.True(Player.RunUntil(() => hostAvatar.transform.Find("Emoji_3") != null, 1f));
                net.SendEmoji(1);
                // Checked without running a frame, so the emoji message is sent within SendEmoji
                // itself.
                Assert.Contains(sent, s => s.Name == "SendMessage" && (int)s.Data[0] == 1);
                var controls = Object.FindObjectOfType<UIControlPanel>();
                var recorder = net.LocalPlayer.GetComponent<PhotonVoiceRecorder>();
                Click(controls, "_buttonMicro");
                // The control panel's microphone state and the voice recorder's Transmit flag
                // change together.
                Assert.True(controls.IsMicro && recorder.Transmit);
                Click(controls, "_buttonMicro");
                Assert.False(controls.IsMicro || recorder.Transmit);

                // Leaving the private room for a public one releases the movie.
                var leave = Object.FindObjectOfType<UIRoom>();
                // The room panel is fully shown in the private room and hidden, alpha 0, once a
                // public room is joined.
                Assert.Equal(1f, leave.GetComponent<CanvasGroup>().alpha);
                Click(leave, "_quitRoom");
                Assert.True(Player.RunUntil(() => PhotonNetwork.inRoom && PhotonNetwork.room.IsVisible, 10f));
                Assert.Equal(0f, leave.GetComponent<CanvasGroup>().alpha);
                Assert.False(manager.IsLoaded);
            }
            finally
            {
                PhotonRemote.Sent -= report;
                Stop();
                File.Delete(path);
            }
        }

        /// <summary>
        /// Passes if Randomize does not throw on this hand-built hierarchy; nothing else is
        /// asserted.
        /// </summary>
        [Fact]
        public void ABeardedAvatarWhoseHairIsAPlainMeshTakesItsLook()
        {
            var avatar = new GameObject("Bot");
            Transform body = avatar.transform;
            // Each new node becomes the parent of the next, so body ends at
            // Bot/Avatar/Body/PolyAv.
            foreach (var node in new[] { "Avatar", "Body", "PolyAv" }) { var g = new GameObject(node); g.transform.SetParent(body, false); body = g.transform; }
            foreach (var node in new[] { "Beard", "Hair" }) new GameObject(node, typeof(MeshFilter), typeof(MeshRenderer)).transform.SetParent(body, false);
            var look = avatar.AddComponent<BRITENEX.App.Avatars.AvatarRandomizer>();
            var meshes = Field<BRITENEX.App.Avatars.AvatarMeshesSet>(look, "_meshesSet");
            // Beard and hair share one array with one empty mesh entry, and the hair palette has
            // one empty colour pair.
            meshes.BeardMeshes = meshes.HairMeshes = new[] { new BRITENEX.App.Avatars.AvatarMeshesSet.MeshWithTexture() };
            Field<global::App.ColorDuoPalette>(look, "_colorPaletteHair").Palette = new[] { new global::App.ColorDuoPalette.ColorDuo() };
            look.Randomize(42);
            // Destroyed and followed by a frame, so the avatar is gone before the next test.
            Object.Destroy(avatar);
            Player.Frame();
        }

        [Fact]
        public void AProfilePictureThatFailsEndsFacebookSignInWithAnErrorAndTheGuestStays()
        {
            string data = DataWith();
            // 1001 is the signing-in user, so removing this image makes the profile picture
            // request fail.
            File.Delete(Path.Combine(data, "images", "user-1001.png"));
            using (var servers = new LoopbackServers(data))
            {
                Boot();
                try
                {
                    string guest = Net.User.FullName;
                    ClickUserPanel();
                    var popup = Object.FindObjectOfType<PopupManager>();
                    // The popup text is polled, since the failure is reported only after the
                    // sign-in requests run.
                    Assert.True(Player.RunUntil(() => Field<Text>(popup, "_message").text == "Unable to get user picture", 20f));
                    Assert.False(Net.IsFBAuthenticated);
                    Assert.Equal(guest, Net.User.FullName);
                    Assert.IsType<MovieSourceState>(States.Instance.CurrentState);
                }
                finally
                {
                    Stop();
                    Directory.Delete(data, true);
                }
            }
        }

        [Fact]
        public void DecliningTheFacebookDialogEndsSignInWithAnErrorAndTheGuestStays()
        {
            // Read from the example data itself, then written into the copy by DataWith in place
            // of its users.json.
            var users = JsonNode.Parse(File.ReadAllText(Path.Combine(LoopbackServers.RepoRoot(), "example", "data", "users.json")));
            // Marks the first user, the one who signs in, as refusing the Facebook dialog.
            users[0]["declines"] = true;
            string data = DataWith(("users.json", users.ToJsonString()));
            using (new LoopbackServers(data))
            {
                Boot();
                try
                {
                    string guest = Net.User.FullName;
                    ClickUserPanel();
                    var popup = Object.FindObjectOfType<PopupManager>();
                    Assert.True(Player.RunUntil(() => Field<Text>(popup, "_message").text == "Login was cancelled or denied", 20f));
                    Assert.Equal(guest, Net.User.FullName);
                    Assert.IsType<MovieSourceState>(States.Instance.CurrentState);
                }
                finally
                {
                    Stop();
                    Directory.Delete(data, true);
                }
            }
        }

        [Fact]
        public void FriendsInvitationsShowOnceADeclineTellsTheSenderAndEachAnswerLeavesOneState()
        {
            using (var servers = new LoopbackServers())
            {
                Boot();
                try
                {
                    SignInWithFacebook();
                    // Two invitations come from friend 1002 and one from 9999, which no notice
                    // below shows.
                    foreach (var from in new[] { "1002", "1002", "9999" })
                        servers.Send(HttpMethod.Post, "api.invitations.example", "/" + from + "/invites?message=Come&room=r&to=1001");
                    // A message that a URL would cut short arrives whole.
                    new CustomInvitationSource("1001").Invitefriends(new Invitation { Message = "Tom & Jerry #1?", Room = "r4", To = { "1003" } });
                    // User 1003's notifications hold the whole message text, including &, # and ?.
                    Assert.True(Player.RunUntil(() => Notifications(servers, "1003").Contains("\"message\":\"Tom & Jerry #1?\""), 5f));
                    // User 1003 declines the invitation numbered 4 straight through the server.
                    servers.Send(HttpMethod.Put, "api.invitations.example", "/1003/invites/4?action=decline");
                    Assert.True(Player.RunUntil(() => Notice("has declined your invitation", "Chloé Durand") != null, 8f));
                    // Six more seconds of polling must not show the two invitations again.
                    Player.RunFor(6f);
                    var invites = Object.FindObjectOfType<UINotification>().GetComponentsInChildren<Text>().Where(t => t.text == "wants you to join a room").ToList();
                    // Exactly two invitation notices, both from user 1002.
                    Assert.Equal(new[] { "Bruno Lefèvre", "Bruno Lefèvre" }, invites.Select(t => t.transform.parent.Find("UserName").GetComponent<Text>().text));

                    foreach (var invite in invites)
                    {
                        invite.transform.parent.parent.GetComponent<Button>().onClick.Invoke();
                        var answer = Object.FindObjectOfType<UIInviteAnswerManager>();
                        Assert.IsType<InviteAnswerState>(States.Instance.CurrentState);
                        Assert.Equal("Come", Field<Text>(answer, "_messageText").text);
                        Click(answer, "_declineButton");
                        // Each decline closes the answer state and returns to MovieSourceState,
                        // not to a stack of answer states.
                        Assert.IsType<MovieSourceState>(States.Instance.CurrentState);
                    }
                    // Three parts of the split mean two "refused" actions, one for each declined
                    // invitation.
                    Assert.True(Player.RunUntil(() => Notifications(servers, "1002").Split("\"action_type\":\"refused\"").Length == 3, 5f));
                }
                finally
                {
                    Stop();
                }
            }
        }

        [Fact]
        public void TheMasterSeatsArrivalsOnFreeSpawnSeatsRefusesTakenOnesAndAnUnseatedGuestLeaves()
        {
            var sent = new List<(string Name, object[] Data)>();
            Action<PhotonView, string, object[]> report = (v, name, data) => sent.Add((name, data));
            PhotonRemote.Sent += report;
            Boot();
            try
            {
                var net = Object.FindObjectOfType<NetworkController>();
                // After a plain boot the local player is master and sits on seat 0.
                Assert.Equal(0, net.LocalPlayer.Seat.ID);
                var guest = PhotonRemote.Join("Guest");
                Player.Frame();
                var avatar = PhotonRemote.Instantiate(guest, Man, Vector3.zero, Quaternion.identity, new object[] { 7 }).GetComponent<NetworkPlayer>();
                Assert.True(Player.RunUntil(() => avatar.Seat != null, 1f));
                // The guest is given seat 1, the next free spawn seat.
                Assert.Equal(1, avatar.Seat.ID);

                // The guest's moves are no seat change of the local player.
                int seatChanges = 0;
                net.OnSeatChanged.AddListener(() => seatChanges++);
                PhotonRemote.Rpc(guest, avatar.photonView, "RequestSeat", 0);
                Player.RunFor(0.1f);
                // A request for a taken seat is refused with -1 for the guest's ID.
                Assert.Contains(sent, s => s.Name == "ResponseMasterClient" && (int)s.Data[0] == guest.ID && (int)s.Data[1] == -1);
                // A free seat is one whose AuthorizedSeat is true.
                var free = Object.FindObjectsOfType<Seat>().First(s => s.AuthorizedSeat);
                PhotonRemote.Rpc(guest, avatar.photonView, "RequestSeat", free.ID);
                Assert.True(Player.RunUntil(() => avatar.Seat == free, 1f));
                // The room's PlayersMap property maps each player's ID to a seat ID.
                Assert.Equal(free.ID, ((Dictionary<int, int>)PhotonNetwork.room.CustomProperties["PlayersMap"])[guest.ID]);
                // The seat the guest left is free again.
                Assert.True(Object.FindObjectsOfType<Seat>().Single(s => s.ID == 1).AuthorizedSeat);
                Assert.Equal(0, seatChanges);

                // In a room whose master never answers, the request is repeated for the time limit, then the room is left.
                PhotonRemote.OpenRoom("silent", new RoomOptions { IsVisible = false, MaxPlayers = 4 });
                Net.SendAcceptInvitation(new Invitation { Room = "silent" });
                Assert.True(Player.RunUntil(() => PhotonNetwork.inRoom && PhotonNetwork.room.Name == "silent", 10f));
                // Cleared so that only the requests sent in the silent room are counted.
                sent.Clear();
                // Meanwhile the master seats itself: that answer is not the one awaited.
                var master = PhotonNetwork.otherPlayers.Single();
                var masterAvatar = PhotonRemote.Instantiate(master, Man, Vector3.zero, Quaternion.identity, new object[] { 3 }).GetComponent<NetworkPlayer>();
                Player.Frame();
                // The master answers for its own ID, so this answer is not accepted for the local
                // player.
                PhotonRemote.Rpc(master, masterAvatar.photonView, "ResponseMasterClient", master.ID, 1);
                // Without an answer for the local player, the room is left within 10 s.
                Assert.True(Player.RunUntil(() => !PhotonNetwork.inRoom, 10f));
                Assert.InRange(sent.Count(s => s.Name == "RequestSpawnSeat"), 4, 6);
            }
            finally
            {
                PhotonRemote.Sent -= report;
                Stop();
            }
        }
    }
}
