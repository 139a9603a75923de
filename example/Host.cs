// The host's part of the program: what the engine would load from the project's scenes and prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BRITENEX.App;
using BRITENEX.App.Controls;
using BRITENEX.App.FileExplorer;
using BRITENEX.App.FileExplorer.UI;
using BRITENEX.App.Intro;
using BRITENEX.App.Managers;
using BRITENEX.App.MovieDataSource;
using BRITENEX.App.MovieNightEvents;
using BRITENEX.App.Networking;
using BRITENEX.App.Networking.Stadium;
using BRITENEX.App.SceneryManagement;
using BRITENEX.App.SeatManagement;
using BRITENEX.App.States;
using BRITENEX.App.UI;
using BRITENEX.App.VideoDetection;
using BRITENEX.App.VR;
using BRITENEX.App.Avatars;
using BRITENEX.Controls;
using BRITENEX.Managers;
using BRITENEX.MoviePlayer;
using BRITENEX.UI;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>One object of a scene or prefab: its name, its script components (added in this order, after its children) and its scene data.</summary>
public sealed class Obj
{
    /// <summary>
    /// Name of the GameObject that Build creates; code also finds objects by it, as Sources does
    /// with "Trailers" and "3D" and the friends list with "Friend".
    /// </summary>
    public string Name;
    /// <summary>
    /// Build adds these in array order, after all children exist. A type the object already has is
    /// skipped rather than added again, such as a RectTransform that Build creates with the
    /// GameObject.
    /// </summary>
    public Type[] Components;
    /// <summary>
    /// Defaults to an empty array so that Build and Flatten can walk every Obj without a null
    /// check.
    /// </summary>
    public Obj[] Children = new Obj[0];
    /// <summary>
    /// Runs once, after the components are added and while the object is still inactive. Activation
    /// comes after it, so the components' Awake and OnEnable see the fields it has set.
    /// </summary>
    public Action<GameObject> Data;
    /// <summary>
    /// With no component types, params gives an empty array, so new Obj("Laser") is a bare object.
    /// </summary>
    public Obj(string name, params Type[] components) { Name = name; Components = components; }
}

/// <summary>
/// Builds the program's scenes, prefabs and materials at runtime. Boot registers the resources and
/// builds BootScene. OnSceneLoaded then fills each scene the engine loads by name from Scenes.
/// Watch and MenuState report the program's state between frames.
/// </summary>
public static class Host
{
    /// <summary>Length of the intro's animation, after which its animation event calls IntroSceneBehaviour.OnIntroAnimationEnded.</summary>
    public static float IntroSeconds = 3f;

    /// <summary>The boot scene ("Main"), the first scene of the build: AppManager and the persistent managers.</summary>
    public static readonly Obj[] BootScene = {
        new Obj("AppManager", typeof(AppManager)) { Data = g => Set(g.GetComponent<AppManager>(), "_firstLoadedScenery", Scenery.THEATER) },
        new Obj("ThreadActionDispatcher", typeof(ThreadActionDispatcher)),
        new Obj("MoviePlayer", typeof(MoviePlayerBehaviour), typeof(MoviePlayerManager)),
        new Obj("SceneryManager", typeof(SceneryManager)),
        new Obj("NetworkManager", typeof(NetworkManager)),
        new Obj("BackButtonManager", typeof(BackButtonManager)),
        new Obj("SoundManager", typeof(SoundManager)),
        new Obj("VideoDetectionManager", typeof(VideoDetectionManager)),
        new Obj("FileExplorerManager", typeof(FileExplorerManager)),
        new Obj("MovieDataSource", typeof(MovieDataSourceBehaviour)),
    };

    /// <summary>The scenes that the code loads by name, each a list of root objects.</summary>
    public static readonly Dictionary<string, Obj[]> Scenes = new Dictionary<string, Obj[]>
    {
        ["Mobile"] = Rig(typeof(MobilePlatformBehaviour)),
        ["Daydream"] = Rig(ProgramType("DaydreamPlatformBehaviour")).Append(new Obj("GvrControllerPointer", typeof(GvrTrackedController)) { Children = new[] { new Obj("Laser") { Data = Laser } } }).ToArray(),
        ["Gear"] = Rig(typeof(GearPlatformBehaviour), typeof(GearRemoteManager), typeof(OVRManager)),
        ["Oculus"] = Rig(typeof(OculusRiftPlatformBehaviour), typeof(OVRManager)).Append(new Obj("LocalAvatar", typeof(OvrAvatar), typeof(BRITENEX.App.Controls.Modules.TouchControllerHelper)) { Data = g => {
            // Data runs before OvrAvatar is activated, so it reads ControllerLeft and
            // ControllerRight as they stand right after AddComponent. Each of the two controller
            // objects then gets a laser raycaster.
            Laser(g.GetComponent<OvrAvatar>().ControllerLeft.gameObject); Laser(g.GetComponent<OvrAvatar>().ControllerRight.gameObject); } }).ToArray(),
        ["Vive"] = Rig(typeof(VivePlatformBehaviour)).Append(new Obj("[CameraRig]", typeof(SteamVR_ControllerManager)) { Data = g => {
            // The manager's left and right fields are the two wand objects that get tracking
            // components below.
            var wands = g.GetComponent<SteamVR_ControllerManager>();
            // Each pair gives one integer to both components, cast to uint for controllerIndex and
            // to EIndex for index: the left wand gets 1 and the right wand gets 2.
            foreach (var (wand, i) in new[] { (wands.left, 1), (wands.right, 2) }) { wand.AddComponent<SteamVR_TrackedController>().controllerIndex = (uint)i; wand.AddComponent<SteamVR_TrackedObject>().index = (SteamVR_TrackedObject.EIndex)i; }
            // Only the right wand gets a laser.
            Laser(wands.right); } }).ToArray(),
        ["Webview"] = new[] { new Obj("WebView", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(Image), typeof(WebView), typeof(WebViewState)) },
        ["Intro"] = new[] { new Obj("Intro", typeof(IntroSceneBehaviour)) },
        ["UI"] = new[] { new Obj("UI", typeof(RectTransform), typeof(CanvasGroup), typeof(CustomCurvedUI.CustomCurvedUISettings), typeof(UISceneManager)) { Children = new[] {
            new Obj("VisibilityHandler"),
            Sources(State(typeof(UIMovieSourceManager), typeof(MovieSourceState))),
            Catalog(State(typeof(Image), typeof(MovieListState))),
            State(typeof(Image), typeof(MovieDescriptionState)),
            PlayerScreen(State(typeof(UIBriteNexMoviePlayer), typeof(PlayerState))),
            new Obj("Subtitles", typeof(UISubtitlesHandler)),
            Explorer(State(typeof(Image), typeof(FileExplorerState))),
            // The friends list and its card: a toggle with Card/Picture and Card/Footer/Footer/Name.
            State(typeof(Image), typeof(InviteState), new Obj("Friends", typeof(UIList)) { Children = new[] { new Obj("Friend", typeof(Toggle)) { Children = new[] { new Obj("Card") { Children = new[] {
                new Obj("Picture", typeof(Image)), new Obj("Footer") { Children = new[] { new Obj("Footer") { Children = new[] { new Obj("Name", typeof(Text)) } } } } } } } } },
                Data = g => { var card = g.transform.Find("Friend").gameObject; card.SetActive(false); Set(g.GetComponent<UIList>(), "_itemPrefab", card); Child(g.GetComponent<UIList>().ScrollRect.gameObject, "Mask", typeof(Mask)); } }),
            State(typeof(Image), typeof(GuestState)),
            State(typeof(UIInviteAnswerManager), typeof(InviteAnswerState)),
            new Obj("ScenerySwitch", typeof(UIScenerySwitch)) { Children = Enum.GetValues(typeof(Scenery)).Cast<Scenery>().Skip(1).Select(s =>
                new Obj(s.ToString(), typeof(UISceneryItem)) { Data = g => Set(g.GetComponent<UISceneryItem>(), "_sceneryType", s) }).ToArray() },
            new Obj("UserPanel", typeof(UIUserPanel)) { Data = g => Child((GameObject)Get(g.GetComponent<UIUserPanel>(), "_popUpPanel"), null, typeof(Button)) },
            new Obj("ControlPanel", typeof(UIControlPanel)) { Data = g => {
                    // The home button held in the private _homeButton field gets a child named
                    // "Image" with an Image. Child creates that child with a RectTransform.
                    Child(((Button)Get(g.GetComponent<UIControlPanel>(), "_homeButton")).gameObject, "Image", typeof(Image));
                    // The cardboard toggle gets an "On" child with an Image, added the same way.
                    Child(((Toggle)Get(g.GetComponent<UIControlPanel>(), "_cardboardToggle")).gameObject, "On", typeof(Image)); },
                Children = new[] { new Obj("EmojiGrid") { Children =
                Enumerable.Range(0, 6).Select(i => new Obj("Emoji" + i, typeof(Image), typeof(Button))).ToArray() } } },
            new Obj("Popup", typeof(PopupManager)),
            new Obj("Room", typeof(UIRoom)),
            new Obj("PhonePanel", typeof(UIPhonePanel)),
            // A notice: a clickable card whose picture holds the message, icon, master icon and name.
            new Obj("Notifications", typeof(UINotification)) { Children = new[] { new Obj("Notification", typeof(CanvasGroup), typeof(Button)) { Children = new[] {
                new Obj("UserPicture", typeof(Image)) { Children = new[] { new Obj("Message", typeof(Text)), new Obj("Icon", typeof(Image)), new Obj("MasterIcon"), new Obj("UserName", typeof(Text)) } } } } },
                Data = g => { var n = g.transform.Find("Notification").gameObject; n.SetActive(false); Set(g.GetComponent<UINotification>(), "_notificationPrefab", n); Set(g.GetComponent<UINotification>(), "_notificationIcons", new Sprite[8]); } },
            new Obj("MovieNightEvents", typeof(MovieNightEventSourceBehaviour)) { Data = g => {
                // Makes the card prefab at its resource path with a MovieNightCardFormatter on it;
                // here it is not checked first whether something already loads there.
                var card = Resources.Prefab("UI/Prefabs/UI-PR_MovieNightCard", typeof(MovieNightCardFormatter));
                // A null name puts the Image on the card button's own object rather than on a
                // child.
                Child(card.GetComponent<MovieNightCardFormatter>().Button.gameObject, null, typeof(Image));
                // The finished card is stored in the behaviour's private prefab field before the
                // behaviour wakes.
                Set(g.GetComponent<MovieNightEventSourceBehaviour>(), "_movieNightCardPrefab", card); } },
        } } },
        ["Theater"] = new[] { new Obj("Lights", typeof(SceneryLightManager)) { Children = new[] { new Obj("Projector", typeof(ParticleSystem), typeof(TheaterProjectorLightShaft)) } } }
            .Concat(Room(new Obj("Theater", typeof(TheaterSceneryBehaviour)), "Theater-PR_Seats", 40, typeof(SeatPositionMode), typeof(SeatLODManager), typeof(MovieTheaterNetworkController))).ToArray(),
        ["Stadium"] = Room(new Obj("Stadium", ProgramType("StadiumSceneryBehaviour")), "Seats", 8, typeof(StadiumNetworkController)),
        ["Beach"] = Room(new Obj("Beach", typeof(BeachBehaviour)) { Data = g => {
            // Each eye's scenery object, read from its private field, gets a MeshRenderer on
            // itself.
            foreach (var eye in new[] { "_leftEyeScenery", "_rightEyeScenery" }) Child((GameObject)Get(g.GetComponent<BeachBehaviour>(), eye), null, typeof(MeshRenderer)); } }),
        ["360"] = Room(new Obj("360", typeof(ThreeSixtyBehaviour))),
        ["180"] = Room(new Obj("180", typeof(OneEightyBehaviour))),
        ["Void"] = Room(new Obj("Void", typeof(VoidSceneryBehaviour))),
    };

    /// <summary>Resources that the code loads or instantiates by path (Resources.Load, PhotonNetwork.Instantiate).</summary>
    public static readonly Dictionary<string, Type[]> Prefabs = new Dictionary<string, Type[]>
    {
        ["App/Prefabs/Avatars/V2/App-PR_Man"] = new[] { typeof(PhotonView), ProgramType("NetworkPlayerBody"), typeof(AvatarRandomizer) },
        ["App/Prefabs/Avatars/V2/App-PR_Woman"] = new[] { typeof(PhotonView), ProgramType("NetworkPlayerBody"), typeof(AvatarRandomizer) },
        ["App/Prefabs/Avatars/V2/App-PR_BotMan"] = new[] { typeof(AvatarRandomizer) },
        ["App/Prefabs/Avatars/V2/App-PR_BotWoman"] = new[] { typeof(AvatarRandomizer) },
        ["UI/Prefabs/UI-PR_MovieNightEventDescriptionState"] = new[] { typeof(CanvasGroup), typeof(Image), ProgramType("MovieNightMovieDescriptionState") },
        ["UI/Prefabs/UI-PR_MovieNightRedeemCodeState"] = new[] { typeof(CanvasGroup), typeof(Image), typeof(MovieNightRedeemCodeState) }.Concat(Enumerable.Repeat(typeof(RedeemCodeCharacter), 6)).ToArray(),
        ["UI/Prefabs/UI-PR_MovieNightEventIdlingState"] = new[] { typeof(CanvasGroup), typeof(Image), typeof(MovieNightEventIdlingState) },
        ["UI/Prefabs/UI-PR_MovieNightVODDescriptionState"] = new[] { typeof(CanvasGroup), typeof(Image), typeof(MovieNightVODDescriptionState) },
    };

    /// <summary>
    /// Boot registers each of these paths as a plain Standard-shader material, but only where
    /// nothing loads there yet.
    /// </summary>
    public static readonly string[] Materials = { "Theater/Materials/Theater-M_SeatOutline", "Theater/Materials/Theater-M_SeatUnAuthorized" };

    /// <summary>Registers the resources, answers scene loads and creates the boot scene: the engine starting the player.</summary>
    public static void Boot()
    {
        // An entry that already loads is left alone; each other entry is made from its list of
        // component types. After this loop every key in Prefabs loads.
        foreach (var p in Prefabs) if (Resources.Load(p.Key) == null) Resources.Prefab(p.Key, p.Value);
        // A body avatar's hands show their first child and are animated.
        foreach (var g in Prefabs.Keys.Select(p => (GameObject)Resources.Load(p)))
        {
            // The loop above relies on every key loading and casts each resource to GameObject.
            // The true argument includes inactive objects. Only hand managers with no children get
            // an empty "Hand" child.
            foreach (var h in g.GetComponentsInChildren<HandPositionManager>(true)) if (h.transform.childCount == 0) new GameObject("Hand").transform.SetParent(h.transform, false);
            // An Animator is added only where the HandsAnimator's object has none, so running Boot
            // again adds no second one.
            foreach (var a in g.GetComponentsInChildren<HandsAnimator>(true)) if (!a.GetComponent<Animator>()) a.gameObject.AddComponent<Animator>();
        }
        // Each material is named after its own path, so logs and inspection show where it came
        // from.
        foreach (var m in Materials) if (Resources.Load(m) == null) Resources.Register(m, new Material(Shader.Find("Standard")) { name = m });
        // The handler is subscribed before any boot object exists, so every scene those objects go
        // on to load gets filled.
        SceneManager.sceneLoaded += OnSceneLoaded;
        Debug.Log("[Host] Boot scene: " + string.Join(", ", BootScene.Select(o => o.Name)));
        // Each root is built and activated in array order, so AppManager's components wake before
        // ThreadActionDispatcher or any later manager exists.
        foreach (var o in BootScene) Build(o, null);
    }

    /// <summary>The menu's state once it has reached the room's chooser or the guest queue, else null.</summary>
    public static object MenuState
    {
        // This is re-evaluated on every read; Program polls it each frame to stop its first run.
        get
        {
            // This reads the shared state machine's current state, which may be null before any
            // state is entered.
            var s = BRITENEX.StateManager.StateManager.Instance.CurrentState;
            // The result is non-null only while inside a Photon room and in a MovieSourceState or
            // GuestState; in any other case the caller gets null.
            return PhotonNetwork.inRoom && (s is MovieSourceState || s is GuestState) ? s : null;
        }
    }

    // What the host reports of the program's own state, logged as it changes (found, never created through Instance).
    static readonly Dictionary<string, Func<object>> Watched = new Dictionary<string, Func<object>>
    {
        ["Scenes"] = () => string.Join(", ", new[] { "Main" }.Concat(Scenes.Keys).Where(n => SceneManager.GetSceneByName(n).isLoaded)),
        ["AppManager.VrPlatform"] = () => Object.FindObjectOfType<CameraManager>() ? (object)AppManager.VrPlatform : null,
        ["CameraFader"] = () => Object.FindObjectOfType<CameraFader>() is CameraFader f ? Fade(f.IsVisible, f.GetComponentInChildren<CanvasGroup>().alpha) : null,
        ["SceneryManager.CurrentScenery"] = () => Object.FindObjectOfType<SceneryManager>()?.CurrentScenery,
        ["Scenery behaviours"] = () => string.Join(", ", Object.FindObjectsOfType<SceneryBehaviour>().Select(b => b.GetType().Name + " : " + b.GetType().BaseType.Name)),
        ["Photon"] = () => PhotonNetwork.connectionStateDetailed + (PhotonNetwork.inRoom ? " " + (PhotonNetwork.room.IsVisible ? "public" : "private") + " room of " + PhotonNetwork.room.PlayerCount : ""),
        ["Local player seat"] = () => Object.FindObjectOfType<NetworkController>()?.LocalPlayer?.Seat?.ID,
        ["StateManager.CurrentState"] = () => BRITENEX.StateManager.StateManager.Instance.CurrentState?.GetType().Name,
    };
    /// <summary>
    /// Holds the last logged text for each Watched key; a key is added only when its first
    /// non-empty value is logged.
    /// </summary>
    static readonly Dictionary<string, string> _seen = new Dictionary<string, string>();

    /// <summary>
    /// For example, visible with alpha 1 gives "black" and visible with alpha 0.4 gives "fading to
    /// black". Not visible with alpha 0 gives "clear", and with alpha 0.3 gives "fading in". Exact
    /// equality works because CameraFader's MoveTowards lands exactly on 0 or 1.
    /// </summary>
    static string Fade(bool visible, float alpha) => alpha == (visible ? 1f : 0f) ? (visible ? "black" : "clear") : (visible ? "fading to black" : "fading in");

    /// <summary>Logs what changed in the watched state since the last call; call it between frames.</summary>
    public static void Watch()
    {
        foreach (var w in Watched)
        {
            // A null result, from an object not found, becomes a null string.
            var v = w.Value()?.ToString();
            // Null, empty and unchanged values are skipped without touching _seen. An object that
            // vanishes and returns with its old value therefore logs nothing.
            if (string.IsNullOrEmpty(v) || (_seen.TryGetValue(w.Key, out var old) && old == v)) continue;
            // The value is recorded before logging, so the next call compares against it.
            _seen[w.Key] = v;
            Debug.Log("[Host] " + w.Key + ": " + v);
        }
    }

    /// <summary>
    /// Called by the engine after each scene load; it fills the scene with its Scenes entry.
    /// </summary>
    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Scene names that are not in Scenes, such as the boot scene "Main", only log a warning.
        if (!Scenes.TryGetValue(scene.name, out var objects)) { Debug.LogWarning("[Host] No contents for scene " + scene.name); return; }
        // Flatten lists the component types of every object in the scene, and Distinct keeps one
        // of each. Theater's 40 seats, for instance, add Seat, MeshRenderer and BoxCollider once.
        Debug.Log("[Host] Scene " + scene.name + " loaded, made: " + string.Join(", ", objects.SelectMany(Flatten).Select(t => t.Name).Distinct()));
        // The roots are built in the scene's array order, with no parent, so they sit at the
        // scene's root.
        foreach (var o in objects) Build(o, null);
        // The intro's animation raises its end event after the clip's length.
        if (scene.name != "Intro") return;
        Debug.Log("[Host] Intro animation plays for " + IntroSeconds + " s, then its event calls IntroSceneBehaviour.OnIntroAnimationEnded");
        // Build has already activated the intro object, so FindObjectOfType finds it.
        var intro = Object.FindObjectOfType<IntroSceneBehaviour>();
        // The coroutine runs on the intro object, so the call never happens if that object is
        // disabled or destroyed before the delay ends.
        intro.StartCoroutine(After(IntroSeconds, intro.OnIntroAnimationEnded));
    }

    /// <summary>
    /// Depth-first, with the children's types before the object's own, the same order in which
    /// Build adds them.
    /// </summary>
    static IEnumerable<Type> Flatten(Obj o) => o.Children.SelectMany(Flatten).Concat(o.Components);

    /// <summary>
    /// Waits the given seconds of scaled time, then calls action once.
    /// </summary>
    static IEnumerator After(float seconds, Action action) { yield return new WaitForSeconds(seconds); action(); }

    // Children first; then the object's components, which wake once its scene data is in (as a scene loads).
    static GameObject Build(Obj o, Transform parent)
    {
        // An object gets a RectTransform when its parent has one or when it lists RectTransform.
        // So "VisibilityHandler" under "UI" gets one, and "Laser" under "GvrControllerPointer"
        // keeps a plain Transform.
        var g = parent is RectTransform || o.Components.Contains(typeof(RectTransform)) ? new GameObject(o.Name, typeof(RectTransform)) : new GameObject(o.Name);
        // false keeps local position, rotation and scale, so the child sits at its parent's
        // origin.
        if (parent != null) g.transform.SetParent(parent, false);
        // Children come first, so components that look up their children when they wake find them
        // built.
        foreach (var c in o.Children) Build(c, g.transform);
        // Only objects with Data are deactivated. Without Data, each component wakes as it is
        // added.
        if (o.Data != null) g.SetActive(false);
        // This skips types already present, such as the RectTransform made at creation.
        foreach (var t in o.Components) if (g.GetComponent(t) == null) g.AddComponent(t);
        // Data sees all the components in place, but none of them has woken yet if Data exists.
        o.Data?.Invoke(g);
        // Waking happens here for objects with Data; objects that were never deactivated are
        // unaffected.
        g.SetActive(true);
        return g;
    }

    // A camera rig: pivot > head > eye cameras > reticle and fader; the fader starts clear.
    static Obj[] Rig(params Type[] platform) => new[] {
        new Obj("CameraRig", typeof(CameraManager)) { Data = g => {
            var rig = g.GetComponent<CameraManager>();
            // The main camera comes from the rig's private field. The "MainCamera" tag makes
            // Camera.main return it.
            var eye = (Camera)Get(rig, "_mainCamera");
            eye.tag = "MainCamera";
            // Builds the hierarchy pivot, then head, with local values kept.
            rig.HeadTransform.SetParent(rig.PivotTransform, false);
            // Both eye cameras follow the head.
            foreach (var t in new Component[] { eye, (Camera)Get(rig, "_secondaryCamera") }) t.transform.SetParent(rig.HeadTransform, false);
            // The reticle and fader are parented to the main camera, so they stay in front of the
            // view as it moves.
            foreach (var t in new Component[] { rig.Reticle, rig.CameraFader }) t.transform.SetParent(eye.transform, false);
            // The reticle gets a Canvas and a CanvasGroup.
            rig.Reticle.gameObject.AddComponent<Canvas>();
            rig.Reticle.gameObject.AddComponent<CanvasGroup>();
            // Setting alpha to 0 before the rig wakes makes CameraFader's Awake read IsVisible as
            // false, so the view starts clear. The true argument also reaches an inactive
            // CanvasGroup.
            rig.CameraFader.GetComponentInChildren<CanvasGroup>(true).alpha = 0f; } },
        new Obj("EventSystem", new[] { typeof(EventSystem), typeof(VRInputManager) }.Concat(platform).ToArray()),
    };

    // A state's screen; lists get the mask and grids the scrolled rect that their prefabs hold.
    static Obj State(Type ui, Type state, params Obj[] children) => new Obj(state.Name, typeof(CanvasGroup), ui, state) { Children = children, Data = g => {
        // Children are built before this runs, so every UIList below the state, including inactive
        // ones, gets a Mask on its scroll rect's object.
        foreach (var list in g.GetComponentsInChildren<UIList>(true)) Child(list.ScrollRect.gameObject, null, typeof(Mask));
        // Each grid gets a child named "Scroll" with a RectTransform, stored as its private scroll
        // transform.
        foreach (var grid in g.GetComponentsInChildren<UIGrid>(true)) { var r = new GameObject("Scroll", typeof(RectTransform)); r.transform.SetParent(grid.transform, false); Set(grid, "_scrollTransform", r.transform); } } };

    // The source picker: a button per MovieSource (trailers, 3D, 360, local), each calling OnApiSourceChanged with its number.
    static Obj Sources(Obj screen)
    {
        // Keeps State's Data so the new Data can run it first.
        var state = screen.Data;
        // Replaces the children State was given, which are none here, with the two picker buttons.
        screen.Children = new[] { new Obj("Trailers", typeof(Image), typeof(Button)), new Obj("3D", typeof(Image), typeof(Button)) };
        screen.Data = g => {
            state(g);
            var m = g.GetComponent<UIMovieSourceManager>();
            // The first two buttons are the children made above; the last two come from the
            // manager's own properties.
            var buttons = new[] { g.transform.Find("Trailers").GetComponent<Button>(), g.transform.Find("3D").GetComponent<Button>(), m.ThreeSixtySource, m.LocalSource };
            // Copying i gives each listener its own number: Trailers 0, 3D 1, the 360 source 2,
            // the local source 3. Without the copy, all four would capture the shared loop
            // variable and pass 4.
            for (int i = 0; i < buttons.Length; i++) { int source = i; buttons[i].onClick.AddListener(() => m.OnApiSourceChanged(source)); } };
        return screen;
    }

    // The catalogue: each list scrolls its scroll rect's content, laid from the viewport's top-left corner where the pager counts pages
    // from; its card (kept off) is a poster with a title and an empty-cover image.
    static Obj Catalog(Obj screen)
    {
        // Keeps State's Data; it runs first, so the lists already have their Masks.
        var state = screen.Data;
        screen.Data = g => {
            state(g);
            foreach (var list in g.GetComponentsInChildren<UIList>(true)) {
                // One chained assignment sets all four vectors to (0, 1), the top-left corner.
                list.ScrollRect.ViewportRect.pivot = list.ScrollRect.ContentRect.pivot = list.ScrollRect.ContentRect.anchorMin = list.ScrollRect.ContentRect.anchorMax = new Vector2(0, 1);
                // The content rect is what the list scrolls.
                Set(list, "_scrollArea", list.ScrollRect.ContentRect);
                // The list must already hold a GameObject in its private item prefab field; the
                // cast needs it.
                var card = (GameObject)Get(list, "_itemPrefab");
                // The card gets an Image and a Button on itself, plus "Title" and "Cover"
                // children.
                card.AddComponent<Image>(); card.AddComponent<Button>(); Child(card, "Title", typeof(Text)); Child(card, "Cover", typeof(Image));
                // The card is kept inactive so the template itself never shows.
                card.SetActive(false); } };
        return screen;
    }

    // The player screen: play/pause icons, a toggle per row of the track and subtitle lists, and a closed settings panel holding
    // the stereo, projection and light panels (exclusive toggles, the light boost slider up to 4).
    static Obj PlayerScreen(Obj screen)
    {
        var state = screen.Data;
        screen.Data = g => {
            // The state's masks and scroll children are added before the player's own parts.
            state(g);
            var player = g.GetComponent<UIBriteNexMoviePlayer>();
            // The play/pause button gets one "Play" and one "Pause" child, each with an Image.
            foreach (var icon in new[] { "Play", "Pause" }) Child(((Button)Get(player, "_playPauseButton")).gameObject, icon, typeof(Image));
            foreach (var grid in g.GetComponentsInChildren<UIGrid>(true)) {
                // Each grid's row prefab gets a Toggle on itself and a "Text" child with a Text.
                Child((GameObject)Get(grid, "_listItemPrefab"), null, typeof(Toggle)); Child((GameObject)Get(grid, "_listItemPrefab"), "Text", typeof(Text));
                // Each grid's private _elements field is set to (1, 8).
                Set(grid, "_elements", new Vector2Int(1, 8)); }
            var settings = (GameObject)Get(player, "_settingsPanel");
            // The settings panel starts hidden.
            settings.SetActive(false);
            foreach (var type in new[] { typeof(BRITENEX.App.UI.Settings.StereoSettingsBehaviour), typeof(BRITENEX.App.UI.Settings.VideoFormatSettingsBehaviour), typeof(BRITENEX.App.UI.Settings.LightSettingsBehaviour) }) {
                // Each settings behaviour gets its own panel, with a ToggleGroup, under the
                // settings object.
                var panel = new GameObject(type.Name, typeof(RectTransform), typeof(ToggleGroup));
                panel.transform.SetParent(settings.transform, false);
                var behaviour = panel.AddComponent(type);
                // Every non-public instance Toggle field of the behaviour's type joins the panel's
                // group, except _invertedStereoToggle. Only one toggle in a panel can then be on
                // at a time. Each such field must already hold a Toggle, or the cast and .group
                // assignment throw.
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(Toggle) && f.Name != "_invertedStereoToggle"))
                    ((Toggle)f.GetValue(behaviour)).group = panel.GetComponent<ToggleGroup>();
                // Only the light settings panel has its boost slider's maximum set to 4.
                if (behaviour is BRITENEX.App.UI.Settings.LightSettingsBehaviour) ((Slider)Get(behaviour, "_luminanceBoostSlider")).maxValue = 4f; } };
        return screen;
    }

    // The file explorer: its buttons show an image; it and its two panels have each a grid (files, favourites, drives) of rows made from a prefab.
    static Obj Explorer(Obj screen)
    {
        // Keeps State's Data to run last.
        var state = screen.Data;
        screen.Data = g => {
            // Every button under the explorer with no Graphic gets an Image on its own object.
            foreach (var b in g.GetComponentsInChildren<Button>(true)) if (b.GetComponent<Graphic>() == null) Child(b.gameObject, null, typeof(Image));
            var explorer = g.GetComponent<FileExplorerState>();
            // The three owners are the explorer state itself and the two managers read from its
            // private fields.
            var owners = new[] { explorer, (Component)Get(explorer, "_favoriteManager"), (Component)Get(explorer, "_specialFoldersManager") };
            // Index i matches across the three arrays: 0 is the state, _itemGrid and
            // ContentFormatter; 1 is the favourites manager, _favoriteList and
            // FavoriteItemFormatter; 2 is the special folders manager, _drivesList and
            // SpecialFoldersFormatter.
            var fields = new[] { "_itemGrid", "_favoriteList", "_drivesList" };
            var rows = new[] { typeof(ContentFormatter), typeof(FavoriteItemFormatter), typeof(SpecialFoldersFormatter) };
            for (int i = 0; i < 3; i++) {
                // Each grid object is named after the field it fills and is placed under its
                // owner.
                var grid = new GameObject(fields[i], typeof(RectTransform));
                grid.transform.SetParent(owners[i].transform, false);
                var ui = grid.AddComponent<UIGrid>();
                // The row prefab path ends in the formatter's name, for example
                // "UI/Prefabs/FileExplorer/ContentFormatter".
                Set(ui, "_listItemPrefab", Resources.Prefab("UI/Prefabs/FileExplorer/" + rows[i].Name, typeof(RectTransform), rows[i]));
                Set(ui, "_elements", new Vector2Int(1, 6));
                // Set looks up the field on the owner's runtime type and its bases.
                Set(owners[i], fields[i], ui); }
            // State's Data runs after the grids exist, so the three new grids also get their
            // "Scroll" children.
            state(g); };
        return screen;
    }

    // A scenery: its screen, its seats (holding the network controller, the first four seats for arriving players) and its behaviour.
    static Obj[] Room(Obj scenery, string seatsName = null, int seats = 0, params Type[] seatsComponents)
    {
        // This object is returned only when seats is above 0. Its Data needs one of
        // seatsComponents to be a NetworkController, as both seated callers pass.
        var seatsObj = new Obj(seatsName, seatsComponents)
        {
            Children = Enumerable.Range(0, seats).Select(i => new Obj("Seat" + i, typeof(MeshRenderer), typeof(BoxCollider), typeof(Seat))
                { Data = g => { Set(g.GetComponent<Seat>(), "_id", i); g.GetComponent<Seat>().AuthorizedSeat = true; } }).ToArray(),
            Data = g => Set(g.GetComponent<NetworkController>(), "_networkSpawnSeats", g.GetComponentsInChildren<Seat>(true).Take(4).ToArray()),
        };
        // Every room has a screen object with a renderer, a collider and a ScreenManager.
        var screen = new Obj("Screen", typeof(MeshRenderer), typeof(MeshCollider), typeof(ScreenManager));
        // The scenery comes last, so the screen and seats exist when its behaviour wakes. With 0
        // seats, only the screen and scenery are built.
        return seats > 0 ? new[] { screen, seatsObj, scenery } : new[] { screen, scenery };
    }

    // The laser of a controller: the raycaster that the input modules point from.
    static void Laser(GameObject g) => g.AddComponent<BRITENEX.Controls.Raycasters.LaserPointerPhysicsRaycaster>();

    /// <summary>
    /// A null name adds the component to g itself; otherwise it goes on a new child with a
    /// RectTransform. For example, Child(card, "Title", typeof(Text)) makes card/Title.
    /// </summary>
    static void Child(GameObject g, string name, Type component)
    {
        if (name != null) { var c = new GameObject(name, typeof(RectTransform)); c.transform.SetParent(g.transform, false); g = c; }
        g.AddComponent(component);
    }

    /// <summary>
    /// Finds a type by its simple name in AppManager's assembly; First throws if no type has that
    /// name.
    /// </summary>
    static Type ProgramType(string name) => typeof(AppManager).Assembly.GetTypes().First(t => t.Name == name);

    /// <summary>
    /// Walks up the base types because GetField on a derived type does not return a base's private
    /// fields. A name found nowhere throws a NullReferenceException once the walk passes object.
    /// </summary>
    static FieldInfo Field(Type t, string name) => t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) ?? Field(t.BaseType, name);
    /// <summary>
    /// Reads the field through the target's runtime type, so private fields of the components can
    /// be read.
    /// </summary>
    static object Get(object target, string field) => Field(target.GetType(), field).GetValue(target);
    /// <summary>
    /// Writes the field the same way as Get reads it.
    /// </summary>
    static void Set(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);
}
