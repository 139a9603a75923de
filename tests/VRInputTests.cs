/*
 * Tests which input module VRInputManager picks for each platform and device, and whether
 * pointing, clicks, drags, scrolling and back presses reach objects in a minimal scene. The test
 * first sets the platform with VRScene.Env and sets controller state on the static input classes
 * (OVRInput.State, GvrControllerInput, SteamVR_Controller, Input). It then builds a VRScene and
 * advances time with Player, which makes the chosen module turn that state into pointer events.
 * Probe and its subclasses count the events that arrive. Dispose resets the player, the
 * environment variables and most of the static input state, so one test's controllers do not pick
 * the next test's module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRITENEX.App;
using BRITENEX.App.Controls;
using BRITENEX.App.Controls.Modules;
using BRITENEX.App.VR;
using BRITENEX.Controls;
using BRITENEX.Controls.Modules;
using BRITENEX.Controls.Raycasters;
using BRITENEX.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valve.VR;
using Xunit;
using Object = UnityEngine.Object;
using ScrollRect = BRITENEX.UI.ScrollRect;

namespace BriteNex.Tests
{
    /// <summary>Counts what reaches a pointed object, and takes back presses.</summary>
    public class Probe : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IBackButtonHandler
    {
        /// <summary>
        /// Public counters, read by the tests after running frames.
        /// </summary>
        public int Enters, Clicks, Backs;
        public void OnPointerEnter(PointerEventData e) => Enters++;
        public void OnPointerClick(PointerEventData e) => Clicks++;
        /// <summary>
        /// Called through the back-button stack, where VRScene registers its target.
        /// </summary>
        public void OnShortPress() => Backs++;
    }

    /// <summary>A probe that can also be dragged (a list or a slider).</summary>
    public class DragProbe : Probe, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Begin is not counted; Drags counts each drag step and Ends each end, which the tests
        /// expect once per drag.
        /// </summary>
        public int Drags, Ends;
        public void OnBeginDrag(PointerEventData e) { }
        public void OnDrag(PointerEventData e) => Drags++;
        public void OnEndDrag(PointerEventData e) => Ends++;
    }

    /// <summary>A probe that takes presses (a button or a web view) and counts their releases.</summary>
    public class PressProbe : Probe, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Down is not counted; Ups counts releases, which the release-elsewhere tests expect on
        /// the pressed item.
        /// </summary>
        public int Ups;
        public void OnPointerDown(PointerEventData e) { }
        public void OnPointerUp(PointerEventData e) => Ups++;
    }

    /// <summary>
    /// One platform's scene: the camera rig (eye camera, reticle), the event system with the platform's components, a target
    /// 3 m ahead (box collider, horizontal ScrollRect, probe) on top of the back-button stack. Set the platform first (Env).
    /// </summary>
    sealed class VRScene : IDisposable
    {
        /// <summary>
        /// The eye camera is tagged MainCamera and carries the reticle as a child.
        /// </summary>
        public readonly Camera Eye;
        public readonly UIReticle Reticle;
        public readonly GameObject Events;
        public readonly Probe Target;
        public readonly ScrollRect Scroll;

        /// <summary>
        /// Builds the scene in the order its components need: rig, then target, then event system.
        /// </summary>
        public VRScene(params Type[] eventSystemComponents)
        {
            ((List<Type>)typeof(VRInputManager).GetField("_availableInputModules", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
            var rig = new GameObject("CameraRig");
            // The rig stays inactive while it is set up, so its components do not start until the
            // camera is tagged and the reticle has its Canvas and CanvasGroup.
            rig.SetActive(false);
            var cameras = rig.AddComponent<CameraManager>();
            // The _mainCamera child is created by CameraManager, since nothing else has been added
            // to the rig.
            Eye = rig.transform.Find("_mainCamera").GetComponent<Camera>();
            Eye.tag = "MainCamera";
            Reticle = cameras.Reticle;
            Reticle.name = "Reticle";
            Reticle.transform.SetParent(Eye.transform, false);
            Reticle.gameObject.AddComponent<Canvas>();
            Reticle.gameObject.AddComponent<CanvasGroup>();
            rig.SetActive(true);

            var target = new GameObject("Target", typeof(RectTransform));
            // The target is 3 m straight ahead of the eye, which looks along +z.
            target.transform.position = new Vector3(0, 0, 3);
            target.AddComponent<BoxCollider>();
            ((RectTransform)target.transform).sizeDelta = new Vector2(400, 100);
            Scroll = target.AddComponent<ScrollRect>();
            Scroll.ContentRect.sizeDelta = new Vector2(1600, 100);
            Scroll.EnableScroll();
            Target = target.AddComponent<Probe>();
            // Puts the target on the back-button stack, so back presses increase Target.Backs.
            BackButtonManager.Instance.AddShortPressHandler(Target);

            Events = new GameObject("EventSystem");
            Events.AddComponent<EventSystem>();
            Events.AddComponent<VRInputManager>();
            // The event system is added last, once the rig and target exist, with the platform's
            // own components.
            foreach (var t in eventSystemComponents) Events.AddComponent(t);
            // 0.1 s gives VRInputManager time to choose and start its module.
            Player.RunFor(0.1f);
        }

        /// <summary>
        /// Class name of the current input module, or null when none is chosen.
        /// </summary>
        public string Module { get { var m = VRInputManager.CurrentInputModule; return m != null ? m.GetType().Name : null; } }
        /// <summary>
        /// Shown means the canvas is enabled and the reticle has fully faded in; a reticle that is
        /// still fading does not count.
        /// </summary>
        public bool ReticleShown => Reticle.GetComponent<Canvas>().enabled && Reticle.GetComponent<CanvasGroup>().alpha > 0.99f;

        /// <summary>
        /// Finds a program type by its simple name, for types the tests refer to only by name;
        /// First throws if there is none.
        /// </summary>
        public static Type Program(string name) => typeof(AppManager).Assembly.GetTypes().First(t => t.Name == name);

        /// <summary>
        /// The three variables the program reads for platform, XR device and model; null clears
        /// one, as Dispose does.
        /// </summary>
        public static void Env(string platform, string device, string model = null)
        {
            Environment.SetEnvironmentVariable("BRITENEX_PLATFORM", platform);
            Environment.SetEnvironmentVariable("BRITENEX_XR_DEVICE", device);
            Environment.SetEnvironmentVariable("BRITENEX_XR_MODEL", model);
        }

        /// <summary>Points a controller at a world point (or away from everything).</summary>
        public static void Aim(Transform controller, Vector3? at) =>
            controller.rotation = at.HasValue ? Quaternion.LookRotation(at.Value - controller.position) : Quaternion.Euler(0, 90, 0);

        /// <summary>Holds for a few frames, then releases for a frame.</summary>
        public static void Press(Action<bool> set, float seconds = 0.1f)
        {
            set(true);
            Player.RunFor(seconds);
            set(false);
            // One frame after the release lets the module handle the up before the caller's
            // asserts.
            Player.Frame();
        }

        /// <summary>
        /// Clears the player, environment, start mode and the Oculus, joystick and Daydream input
        /// state set by the tests.
        /// </summary>
        public void Dispose()
        {
            Player.Reset();
            Env(null, null);
            PlayerPrefs.DeleteKey("BRITENEX.VRStartMode");
            OVRInput.ConnectedControllers = OVRInput.ActiveController = OVRInput.Controller.None;
            Input.joystickNames = new string[0];
            GvrControllerInput.ClickButton = GvrControllerInput.AppButton = GvrControllerInput.IsTouching = false;
        }
    }

    public class VRInputTests
    {
        /// <summary>
        /// Escape is the back key for the mobile, Gear, Remote and Xbox tests.
        /// </summary>
        static void Escape(bool down) => Input.SetKey(KeyCode.Escape, down);

        /// <summary>
        /// Android with no XR device; start mode 1 gives the Cardboard gaze module and 0 gives
        /// device touch.
        /// </summary>
        static VRScene Mobile(bool vr)
        {
            VRScene.Env("Android", "");
            PlayerPrefs.SetInt("BRITENEX.VRStartMode", vr ? 1 : 0);
            return new VRScene(typeof(MobilePlatformBehaviour));
        }

        /// <summary>
        /// Two items 2 m ahead that take presses: presses on the first and releases over the second, then presses on it
        /// again and releases over nothing.
        /// </summary>
        static PressProbe[] PressOnOneReleaseElsewhere(Action<bool> press, Action<Vector3?> aim)
        {
            // Two items 2 m ahead at x -0.7 and 0.7, each with a collider so pointers can hit it.
            var items = new[] { -0.7f, 0.7f }.Select(x =>
            {
                var item = new GameObject("Item");
                item.transform.position = new Vector3(x, 0, 2);
                item.AddComponent<BoxCollider>();
                return item.AddComponent<PressProbe>();
            }).ToArray();
            // Two rounds, each starting pressed on the first item: one releases over the second
            // item, the other aimed away (null) from everything.
            foreach (var to in new[] { items[1].transform.position, (Vector3?)null })
            {
                aim(items[0].transform.position);
                Player.RunFor(0.03f);
                press(true);
                Player.RunFor(0.03f);
                aim(to);
                Player.RunFor(0.03f);
                press(false);
                Player.RunFor(0.03f);
            }
            return items;
        }

        [Fact]
        public void CardboardGazeHoversFillsAndDwellClicks()
        {
            // The target gets a Button before any frame runs.
            using (var s = Mobile(true))
            {
                s.Target.gameObject.AddComponent<Button>();
                Assert.Equal("CardboardGazeInputModule", s.Module);
                // After 1 s of gaze the target has been entered once, the reticle sits at z 2.5
                // and is partly filled.
                Player.RunFor(1f);
                Assert.Equal(1, s.Target.Enters);
                Assert.True(s.ReticleShown);
                Assert.Equal(2.5f, s.Reticle.transform.position.z, 2);
                Assert.InRange(s.Reticle.GetComponentInChildren<Image>().fillAmount, 0.3f, 0.7f);
                // 1.2 s more, 2.2 s of gaze in all, brings exactly one click.
                Player.RunFor(1.2f);
                Assert.Equal(1, s.Target.Clicks);
                VRScene.Press(Escape);
                Assert.Equal(1, s.Target.Backs);
            }
        }

        [Fact]
        public void CardboardTapClicksWhatTheGazeHolds()
        {
            using (var s = Mobile(true))
            {
                // The tap module is chosen explicitly, since the gaze module is the default in VR
                // mode.
                s.Events.GetComponent<VRInputManager>().SetInputModule(typeof(CardboardTapInputModule));
                Player.Frame();
                Assert.Equal("CardboardTapInputModule", s.Module);
                // Looking 90 degrees to the side hits nothing, so a tap there clicks nothing.
                s.Eye.transform.rotation = Quaternion.Euler(0, 90, 0);
                VRScene.Press(b => Input.SetMouseButton(0, b));
                Assert.Equal(0, s.Target.Clicks);
                s.Eye.transform.rotation = Quaternion.identity;
                Player.Frame();
                VRScene.Press(b => Input.SetMouseButton(0, b));
                Assert.Equal(1, s.Target.Clicks);
                VRScene.Press(Escape);
                Assert.Equal(1, s.Target.Backs);
            }
        }

        [Fact]
        public void DeviceTouchTapsAndSwipesTheList()
        {
            using (var s = Mobile(false))
            {
                Assert.Equal("DeviceTouchInputModule", s.Module);
                Assert.False(s.Reticle.GetComponent<Canvas>().enabled);
                // The mouse position serves as the finger, placed on the target's screen point.
                Vector2 finger = s.Eye.WorldToScreenPoint(s.Target.transform.position);
                Input.mousePosition = finger;
                Player.Frame();
                Assert.Equal(1, s.Target.Enters);
                VRScene.Press(b => Input.SetMouseButton(0, b));
                Assert.Equal(1, s.Target.Clicks);

                Input.SetMouseButton(0, true);
                // The finger moves 5 px left each frame, 45 px in all, while held.
                for (int i = 0; i < 10; i++) { Input.mousePosition = finger - new Vector2(i * 5, 0); Player.Frame(); }
                Input.SetMouseButton(0, false);
                Player.Frame();
                // Moving the finger left moves the content left, a negative offset.
                Assert.True(s.Scroll.Offset.x < 0);
                // The drag adds no click.
                Assert.Equal(1, s.Target.Clicks);
                VRScene.Press(Escape);
                Assert.Equal(1, s.Target.Backs);
            }
        }

        static VRScene Gear(OVRInput.Controller connected)
        {
            VRScene.Env("Android", "oculus");
            OVRInput.ConnectedControllers = connected;
            // The remote is active when it is connected; otherwise the headset touchpad is.
            OVRInput.ActiveController = connected.HasFlag(OVRInput.Controller.RTrackedRemote) ? OVRInput.Controller.RTrackedRemote : OVRInput.Controller.Touchpad;
            return new VRScene(typeof(GearPlatformBehaviour), typeof(GearRemoteManager), typeof(OVRManager));
        }

        /// <summary>
        /// Ten touch samples, x from 0.6 down by 0.12 each to -0.48, then lift.
        /// </summary>
        static void Swipe(Action<Vector2?> touch)
        {
            for (int i = 0; i < 10; i++) { touch(new Vector2(0.6f - i * 0.12f, 0)); Player.Frame(); }
            touch(null);
            Player.Frame();
        }

        /// <summary>
        /// Writes the touch state of controller c: touching at a point, or lifted when at is null.
        /// </summary>
        static void Touchpad(OVRInput.Controller c, Vector2? at)
        {
            var state = OVRInput.State(c);
            state.Touches = at.HasValue ? OVRInput.Touch.PrimaryTouchpad : OVRInput.Touch.None;
            state.Touchpad = at ?? Vector2.zero;
        }

        [Fact]
        public void GearHeadsetTouchpadTapsAndSwipes()
        {
            using (var s = Gear(OVRInput.Controller.Touchpad))
            {
                Assert.Equal("GearInputModule", s.Module);
                // The headset's gaze enters the target without any input.
                Assert.Equal(1, s.Target.Enters);
                Assert.True(s.ReticleShown);
                // A touch at the pad's centre, then lifting, is a click.
                VRScene.Press(b => Touchpad(OVRInput.Controller.Touchpad, b ? Vector2.zero : (Vector2?)null));
                Assert.Equal(1, s.Target.Clicks);
                Swipe(at => Touchpad(OVRInput.Controller.Touchpad, at));
                Assert.True(s.Scroll.Offset.x != 0);
                Assert.Equal(1, s.Target.Clicks);
                VRScene.Press(Escape);
                Assert.Equal(1, s.Target.Backs);

                var items = PressOnOneReleaseElsewhere(b => Touchpad(OVRInput.Controller.Touchpad, b ? Vector2.zero : (Vector2?)null), at => VRScene.Aim(s.Eye.transform, at));
                // Each round gives the first item its up, and the second item gets neither an up
                // nor a click.
                Assert.Equal(new[] { 2, 0, 0 }, new[] { items[0].Ups, items[1].Ups, items[1].Clicks });
            }
        }

        [Fact]
        public void GearRemoteLaserPointsClicksAndSwipes()
        {
            using (var s = Gear(OVRInput.Controller.Touchpad | OVRInput.Controller.RTrackedRemote))
            {
                Assert.Equal("GearRemoteInputModule", s.Module);
                Assert.False(s.Reticle.GetComponent<Canvas>().enabled);
                var remote = Object.FindObjectOfType<GearRemoteManager>().RTrackedRemote;
                // The laser is added to the right remote, whose beam is drawn by a LineRenderer
                // beneath it.
                var laser = remote.gameObject.AddComponent<App.Controls.Remotes.LaserPointer>();
                var beam = remote.GetComponentInChildren<LineRenderer>();
                // Turned 90 degrees the remote hits nothing, and the beam is drawn 20 long.
                OVRInput.State(OVRInput.Controller.RTrackedRemote).Rotation = Quaternion.Euler(0, 90, 0);
                Player.Frame();
                int enters = s.Target.Enters;
                Assert.Equal(20f, Vector3.Distance(beam.GetPosition(0), beam.GetPosition(1)), 2);
                OVRInput.State(OVRInput.Controller.RTrackedRemote).Rotation = Quaternion.identity;
                Player.Frame();
                Assert.Equal(enters + 1, s.Target.Enters);
                // Pointing ahead, the beam ends on the target at z 2.5.
                Assert.Equal(2.5f, beam.GetPosition(1).z, 2);

                var remoteState = OVRInput.State(OVRInput.Controller.RTrackedRemote);
                VRScene.Press(b => remoteState.Buttons = b ? OVRInput.Button.PrimaryIndexTrigger : OVRInput.Button.None);
                Assert.Equal(1, s.Target.Clicks);
                Swipe(at => Touchpad(OVRInput.Controller.RTrackedRemote, at));
                Assert.True(s.Scroll.Offset.x != 0);
                VRScene.Press(Escape);
                Assert.Equal(1, s.Target.Backs);

                // Released over another item, then over nothing: the first item gets its pointer-up, nothing is clicked.
                Action<bool> trigger = b => remoteState.Buttons = b ? OVRInput.Button.PrimaryIndexTrigger : OVRInput.Button.None;
                Action<Vector3?> aim = at => remoteState.Rotation = at.HasValue ? Quaternion.LookRotation(at.Value - remote.position) : Quaternion.Euler(0, 90, 0);
                var items = PressOnOneReleaseElsewhere(trigger, aim);
                Assert.Equal(new[] { 3, 0 }, new[] { items[0].Ups, items[1].Clicks });

                // A drag that leaves every object ends there, once.
                var list = new GameObject("List").AddComponent<DragProbe>();
                items[0].transform.SetParent(list.transform, true);
                aim(items[0].transform.position);
                Player.RunFor(0.03f);
                trigger(true);
                Player.RunFor(0.03f);
                // 0.2 to the right still hits the item, then the remote is aimed away before
                // release.
                aim(items[0].transform.position + new Vector3(0.2f, 0, 0));
                Player.RunFor(0.03f);
                aim(null);
                Player.RunFor(0.03f);
                trigger(false);
                Player.RunFor(0.03f);
                // Drags counted at release must stay the same 0.1 s later, and the drag ends once.
                int drags = list.Drags;
                Player.RunFor(0.1f);
                Assert.True(drags > 0);
                Assert.Equal(new[] { drags, 1 }, new[] { list.Drags, list.Ends });
            }
        }

        [Fact]
        public void DaydreamControllerPointsClicksSwipesAndGoesBack()
        {
            // The environment is set before the controller and pointer exist, so the scene finds
            // them.
            VRScene.Env("Android", "daydream");
            var controller = new GameObject("GvrControllerPointer").AddComponent<GvrTrackedController>();
            var pointer = new GameObject("Laser").transform;
            pointer.SetParent(controller.transform, false);
            // The laser starts 0.2 right and 0.3 below the controller, so aiming is done on the
            // pointer itself.
            pointer.localPosition = new Vector3(0.2f, -0.3f, 0);
            pointer.gameObject.AddComponent<LaserPointerPhysicsRaycaster>();
            // Aimed away before the scene starts, so the target has not been entered yet.
            VRScene.Aim(pointer, null);
            using (var s = new VRScene(VRScene.Program("DaydreamPlatformBehaviour")))
            {
                Assert.Equal("DaydreamRemoteInputModule", s.Module);
                Assert.Equal(0, s.Target.Enters);
                VRScene.Aim(pointer, s.Target.transform.position);
                Player.Frame();
                Assert.Equal(1, s.Target.Enters);
                VRScene.Press(b => GvrControllerInput.ClickButton = b);
                Assert.Equal(1, s.Target.Clicks);
                // Touching and touch position both come from the Swipe samples; lifting clears
                // them.
                Swipe(at => { GvrControllerInput.IsTouching = at.HasValue; GvrControllerInput.TouchPos = at ?? Vector2.zero; });
                Assert.True(s.Scroll.Offset.x != 0);
                // The app button is the Daydream back button.
                VRScene.Press(b => GvrControllerInput.AppButton = b);
                Assert.Equal(1, s.Target.Backs);

                // Only the click on the second item is checked here.
                Assert.Equal(0, PressOnOneReleaseElsewhere(b => GvrControllerInput.ClickButton = b, at => VRScene.Aim(pointer, at))[1].Clicks);
            }
        }

        /// <summary>An Oculus avatar whose hands carry the lasers (the Touch controllers' poses set by the test).</summary>
        static Transform TouchHands()
        {
            // The avatar stays inactive until both hands have lasers and the helper is added, then
            // all start together.
            var avatar = new GameObject("LocalAvatar");
            avatar.SetActive(false);
            var hands = avatar.AddComponent<OvrAvatar>();
            hands.ControllerLeft.gameObject.AddComponent<LaserPointerPhysicsRaycaster>();
            hands.ControllerRight.gameObject.AddComponent<LaserPointerPhysicsRaycaster>();
            avatar.AddComponent<TouchControllerHelper>();
            avatar.SetActive(true);
            // The right hand is returned as the pointer the tests aim.
            return hands.ControllerRight.transform;
        }

        static VRScene Rift(OVRInput.Controller connected, params string[] joysticks)
        {
            VRScene.Env("WindowsPlayer", "Oculus");
            OVRInput.ConnectedControllers = connected;
            // Right Touch is active whenever the Touch pair is connected; otherwise the connected
            // value itself is.
            OVRInput.ActiveController = connected.HasFlag(OVRInput.Controller.RTouch) ? OVRInput.Controller.RTouch : connected;
            Input.joystickNames = joysticks;
            return new VRScene(typeof(OculusRiftPlatformBehaviour), typeof(OVRManager));
        }

        /// <summary>
        /// Sets or clears only bit b of the controller's buttons, leaving other held buttons as
        /// they are.
        /// </summary>
        static void Buttons(OVRInput.Controller c, OVRInput.Button b, bool down) =>
            OVRInput.State(c).Buttons = down ? OVRInput.State(c).Buttons | b : OVRInput.State(c).Buttons & ~b;

        [Fact]
        public void OculusTouchPointsClicksScrollsAndGoesBack()
        {
            using (var s = Rift(OVRInput.Controller.Touch))
            {
                var hand = TouchHands();
                Assert.Equal("OculusTouchInputModule", s.Module);
                VRScene.Aim(hand, null);
                Player.RunFor(0.1f);
                // The hand aimed away for 0.1 s has entered nothing.
                Assert.Equal(0, s.Target.Enters);
                VRScene.Aim(hand, s.Target.transform.position);
                Player.Frame();
                Assert.Equal(1, s.Target.Enters);
                VRScene.Press(b => Buttons(OVRInput.Controller.RTouch, OVRInput.Button.PrimaryIndexTrigger, b));
                Assert.Equal(1, s.Target.Clicks);
                // The right thumbstick held fully right for 0.1 s scrolls the list.
                VRScene.Press(b => OVRInput.State(OVRInput.Controller.RTouch).Thumbstick = b ? new Vector2(1, 0) : Vector2.zero);
                Assert.True(s.Scroll.Offset.x != 0);
                // Button Two on the right Touch is back.
                VRScene.Press(b => Buttons(OVRInput.Controller.RTouch, OVRInput.Button.Two, b));
                Assert.Equal(1, s.Target.Backs);

                var items = PressOnOneReleaseElsewhere(b => Buttons(OVRInput.Controller.RTouch, OVRInput.Button.PrimaryIndexTrigger, b), at => VRScene.Aim(hand, at));
                Assert.Equal(new[] { 2, 0, 0 }, new[] { items[0].Ups, items[1].Ups, items[1].Clicks });
            }
        }

        [Fact]
        public void OculusRemoteClicksPansAndTheBackKeyReachesTheStack()
        {
            using (var s = Rift(OVRInput.Controller.Remote))
            {
                Assert.Equal("OculusRemoteInputModule", s.Module);
                Assert.Equal(1, s.Target.Enters);
                Assert.True(s.ReticleShown);
                VRScene.Press(b => Buttons(OVRInput.Controller.Remote, OVRInput.Button.One, b));
                Assert.Equal(1, s.Target.Clicks);
                // The D-pad right held 0.3 s pans the list to a negative offset.
                VRScene.Press(b => Buttons(OVRInput.Controller.Remote, OVRInput.Button.DpadRight, b), 0.3f);
                Assert.True(s.Scroll.Offset.x < 0);
                VRScene.Press(Escape);
                Assert.Equal(1, s.Target.Backs);

                var items = PressOnOneReleaseElsewhere(b => Buttons(OVRInput.Controller.Remote, OVRInput.Button.One, b), at => VRScene.Aim(s.Eye.transform, at));
                Assert.Equal(new[] { 2, 0, 0 }, new[] { items[0].Ups, items[1].Ups, items[1].Clicks });
            }
        }

        [Fact]
        public void XboxPadClicksPansAndTheBackKeyReachesTheStack()
        {
            // No Oculus controllers, only a joystick named as an Xbox pad, gives the Xbox module.
            using (var s = Rift(OVRInput.Controller.None, "Controller (Xbox One For Windows)"))
            {
                Assert.Equal("XBoxOneInputModule", s.Module);
                Assert.Equal(1, s.Target.Enters);
                VRScene.Press(b => Input.SetButton("Submit", b));
                Assert.Equal(1, s.Target.Clicks);
                // A small axis value for one frame before the full press.
                Input.SetAxis("Horizontal", 0.055f);
                Player.Frame();
                VRScene.Press(b => Input.SetAxis("Horizontal", b ? 1f : 0f), 0.3f);
                Assert.True(s.Scroll.Offset.x < 0);
                VRScene.Press(Escape);
                Assert.Equal(1, s.Target.Backs);

                var items = PressOnOneReleaseElsewhere(b => Input.SetButton("Submit", b), at => VRScene.Aim(s.Eye.transform, at));
                Assert.Equal(new[] { 2, 0, 0 }, new[] { items[0].Ups, items[1].Ups, items[1].Clicks });
            }
        }

        /// <summary>The SteamVR camera rig's two wands (tracked indices 1 and 2), the right one with the laser raycaster.</summary>
        static Transform ViveWands()
        {
            // SteamVR's controller manager provides the left and right wand objects the components
            // are added to.
            var wands = new GameObject("[CameraRig]").AddComponent<SteamVR_ControllerManager>();
            wands.left.AddComponent<SteamVR_TrackedController>().controllerIndex = 1;
            wands.right.AddComponent<SteamVR_TrackedController>().controllerIndex = 2;
            wands.left.AddComponent<SteamVR_TrackedObject>().index = (SteamVR_TrackedObject.EIndex)1;
            wands.right.AddComponent<SteamVR_TrackedObject>().index = (SteamVR_TrackedObject.EIndex)2;
            wands.right.AddComponent<LaserPointerPhysicsRaycaster>();
            return wands.right.transform;
        }

        static VRScene Vive()
        {
            VRScene.Env("WindowsPlayer", "OpenVR", "Vive MV");
            ViveWands();
            return new VRScene(typeof(VivePlatformBehaviour));
        }

        /// <summary>
        /// Sets or clears the button's bit (1 shifted by its id) in wand 2's touched or pressed
        /// mask; index 2 is the right wand.
        /// </summary>
        static void Vive(EVRButtonId button, bool down, bool touch = false)
        {
            var wand = SteamVR_Controller.Input(2);
            ulong mask = 1ul << (int)button;
            if (touch) wand.Touched = down ? wand.Touched | mask : wand.Touched & ~mask;
            else wand.Pressed = down ? wand.Pressed | mask : wand.Pressed & ~mask;
        }

        [Fact]
        public void ViveWandPointsClicksSwipesAndGoesBack()
        {
            using (var s = Vive())
            {
                var wand = Object.FindObjectOfType<SteamVR_ControllerManager>().right.transform;
                Assert.Equal("ViveInputModule", s.Module);
                VRScene.Aim(wand, null);
                Player.Frame();
                int enters = s.Target.Enters;
                VRScene.Aim(wand, s.Target.transform.position);
                Player.Frame();
                Assert.Equal(enters + 1, s.Target.Enters);
                // Axis1 is the wand's trigger, Axis0 its touchpad, and ApplicationMenu is back.
                VRScene.Press(b => Vive(EVRButtonId.k_EButton_Axis1, b));
                Assert.Equal(1, s.Target.Clicks);
                Swipe(at => { Vive(EVRButtonId.k_EButton_Axis0, at.HasValue, true); SteamVR_Controller.Input(2).Axis[0] = at ?? Vector2.zero; });
                Assert.True(s.Scroll.Offset.x != 0);
                VRScene.Press(b => Vive(EVRButtonId.k_EButton_ApplicationMenu, b));
                Assert.Equal(1, s.Target.Backs);

                var items = PressOnOneReleaseElsewhere(b => Vive(EVRButtonId.k_EButton_Axis1, b), at => VRScene.Aim(wand, at));
                Assert.Equal(new[] { 2, 0, 0 }, new[] { items[0].Ups, items[1].Ups, items[1].Clicks });

                // On the Vive that the program detects as it starts, the local avatar's hands stay and raise the index finger while the trigger is up.
                new GameObject("AppManager").AddComponent<AppManager>();
                var body = new GameObject("LocalAvatar", typeof(Animator));
                var hands = body.AddComponent<BRITENEX.App.Avatars.HandsAnimator>();
                hands.IsMine = true;
                Player.Frame();
                // The hands object still exists and mask bit 8 is set while the trigger is up.
                Assert.True(hands && (hands.AnimationMask & 8) != 0);
                Vive(EVRButtonId.k_EButton_Axis1, true);
                Player.Frame();
                Assert.Equal(0, hands.AnimationMask & 8);
                // Releases the trigger again, as Dispose does not clear the wand's masks.
                Vive(EVRButtonId.k_EButton_Axis1, false);
            }
        }

        [Fact]
        public void RiftPicksTheTouchControllersThenTheXboxPad()
        {
            // With both connected, Touch wins over the Remote.
            using (var s = Rift(OVRInput.Controller.Touch | OVRInput.Controller.Remote, "Xbox One"))
                Assert.Equal("OculusTouchInputModule", s.Module);
            // Without Touch, the Xbox pad wins over the Remote.
            using (var s = Rift(OVRInput.Controller.Remote, "Xbox One"))
                Assert.Equal("XBoxOneInputModule", s.Module);
        }

        [Fact]
        public void GearFollowsTheLastUsedOfHeadsetAndRemote()
        {
            using (var s = Gear(OVRInput.Controller.Touchpad | OVRInput.Controller.RTrackedRemote))
            {
                Assert.Equal("GearRemoteInputModule", s.Module);
                // Changing the active controller switches the module within 0.1 s, with the
                // reticle shown only for the headset.
                OVRInput.ActiveController = OVRInput.Controller.Touchpad;
                Player.RunFor(0.1f);
                Assert.Equal("GearInputModule", s.Module);
                Assert.True(s.ReticleShown);
                OVRInput.ActiveController = OVRInput.Controller.RTrackedRemote;
                Player.RunFor(0.1f);
                Assert.Equal("GearRemoteInputModule", s.Module);
                Assert.False(s.Reticle.GetComponent<Canvas>().enabled);
            }
        }

        [Fact]
        public void TheCardboardToggleSwapsGazeAndTouch()
        {
            using (var s = Mobile(false))
            {
                var mobile = s.Events.GetComponent<MobilePlatformBehaviour>();
                // Turning VR on switches XR and the gaze module on; turning it off returns to
                // touch with the reticle hidden.
                mobile.SetVrEnabled(true);
                Player.RunFor(0.1f);
                Assert.Equal("CardboardGazeInputModule", s.Module);
                Assert.True(UnityEngine.XR.XRSettings.enabled && s.ReticleShown);
                mobile.SetVrEnabled(false);
                Player.RunFor(0.1f);
                Assert.Equal("DeviceTouchInputModule", s.Module);
                Assert.False(UnityEngine.XR.XRSettings.enabled || s.Reticle.GetComponent<Canvas>().enabled);
            }
        }

        [Theory]
        [InlineData("touch"), InlineData("vive"), InlineData("gear")]
        public void DraggingAnItemDragsItsListAndDoesNotClickIt(string device)
        {
            using (var s = device == "touch" ? Rift(OVRInput.Controller.Touch) : device == "vive" ? Vive() : Gear(OVRInput.Controller.Touchpad))
            {
                // Eye and touchpad are the Gear case; touch and vive replace both with their hand
                // or wand and trigger.
                Transform pointer = s.Eye.transform;
                Action<bool> press = b => Touchpad(OVRInput.Controller.Touchpad, b ? Vector2.zero : (Vector2?)null);
                if (device == "touch")
                {
                    pointer = TouchHands();
                    press = b => Buttons(OVRInput.Controller.RTouch, OVRInput.Button.PrimaryIndexTrigger, b);
                }
                else if (device == "vive")
                {
                    pointer = Object.FindObjectOfType<SteamVR_ControllerManager>().right.transform;
                    press = b => Vive(EVRButtonId.k_EButton_Axis1, b);
                }
                // The item has no drag handler, so the drags counted are its parent list's.
                var list = new GameObject("List").AddComponent<DragProbe>();
                var item = new GameObject("Item");
                item.transform.SetParent(list.transform);
                item.transform.position = new Vector3(0, 0, 2);
                item.AddComponent<BoxCollider>();
                var itemProbe = item.AddComponent<Probe>();
                VRScene.Aim(pointer, item.transform.position);
                Player.RunFor(0.1f);
                VRScene.Press(press);
                // A press without moving clicks the item and starts no drag.
                Assert.Equal(new[] { 1, 0 }, new[] { itemProbe.Clicks, list.Drags });

                press(true);
                Player.RunFor(0.1f);
                // Turning the pointer 5 degrees while pressed drags the list; the release ends it
                // without a click.
                pointer.rotation *= Quaternion.Euler(0, 5, 0);
                Player.RunFor(0.1f);
                press(false);
                Player.Frame();
                Assert.True(list.Drags > 0);
                Assert.Equal(new[] { 1, 1 }, new[] { itemProbe.Clicks, list.Ends });

                // A drag that leaves every object and is released there ends once, and no drag follows.
                press(true);
                Player.RunFor(0.1f);
                pointer.rotation *= Quaternion.Euler(0, 5, 0);
                Player.RunFor(0.1f);
                VRScene.Aim(pointer, null);
                Player.RunFor(0.1f);
                press(false);
                Player.Frame();
                int drags = list.Drags;
                Player.RunFor(0.1f);
                // Two ends in all, and no drag step after the release.
                Assert.Equal(new[] { drags, 2 }, new[] { list.Drags, list.Ends });
            }
        }

        [Fact]
        public void TheReticleFadesOverTheSeekBarAndADragAcrossItSeeks()
        {
            using (var s = Gear(OVRInput.Controller.Touchpad))
            {
                var bar = new GameObject("SeekBar", typeof(RectTransform));
                bar.transform.position = new Vector3(0, 0, 2);
                ((RectTransform)bar.transform).sizeDelta = new Vector2(1, 0.1f);
                bar.AddComponent<BoxCollider>();
                // The slider spans 1 x 0.1 at 2 m, with values up to 60000.
                var slider = bar.AddComponent<UIPlayerSlider>();
                slider.maxValue = 60000;
                var seeks = new List<uint>();
                slider.OnClicked.AddListener(seeks.Add);
                Player.RunFor(0.4f);
                // Over the slider the reticle has faded to alpha 0 after 0.4 s.
                Assert.Equal(0f, s.Reticle.GetComponent<CanvasGroup>().alpha);

                Touchpad(OVRInput.Controller.Touchpad, Vector2.zero);
                Player.RunFor(0.1f);
                // A touch held while the gaze turns 5 degrees drags across the bar; release
                // reports exactly one seek above 0.
                s.Eye.transform.rotation = Quaternion.Euler(0, 5, 0);
                Player.RunFor(0.5f);
                Touchpad(OVRInput.Controller.Touchpad, null);
                Player.Frame();
                Assert.Single(seeks);
                Assert.True(seeks[0] > 0);

                // Looking away brings the reticle back, fully shown.
                s.Eye.transform.rotation = Quaternion.Euler(0, 90, 0);
                Player.RunFor(0.4f);
                Assert.True(s.ReticleShown);
            }
        }
    }
}
