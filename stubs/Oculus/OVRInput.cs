// Stand-in for Oculus Utilities OVRInput: nothing connected by default; tests set ConnectedControllers, ActiveController and State(c).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class OVRInput
{
    [Flags] public enum Controller : uint
    {
        None = 0, LTouch = 1, RTouch = 2, Touch = LTouch | RTouch, Remote = 4, Touchpad = 8,
        LTrackedRemote = 16, RTrackedRemote = 32, Active = 0x80000000,
    }

    [Flags] public enum Button
    {
        None = 0, One = 1, Two = 2, PrimaryIndexTrigger = 4, PrimaryHandTrigger = 8, PrimaryThumbstick = 16,
        PrimaryTouchpad = 32, DpadUp = 64, DpadDown = 128, DpadLeft = 256, DpadRight = 512, Any = ~None,
    }

    [Flags] public enum Touch { None = 0, PrimaryTouchpad = 1 }
    [Flags] public enum NearTouch { PrimaryIndexTrigger = 1, PrimaryThumbButtons = 2 }
    public enum Axis2D { PrimaryThumbstick, PrimaryTouchpad }

    // Test-settable state of one controller.
    public class ControllerState
    {
        public Button Buttons;
        public Touch Touches;
        public NearTouch NearTouches;
        public Vector2 Thumbstick, Touchpad;
        public Vector3 Position;
        public Quaternion Rotation = Quaternion.identity;
        internal ControllerState seen, prev;
        internal ControllerState Copy() => (ControllerState)MemberwiseClone();
    }

    public static Controller ConnectedControllers; // test hook: flags of the connected controllers
    public static Controller ActiveController;     // test hook: what GetActiveController reports and Controller.Active means

    static readonly Dictionary<Controller, ControllerState> _states = new Dictionary<Controller, ControllerState>();
    static int _frame = -1;

    // Test hook: the state of one controller (LTouch, RTouch, Remote, Touchpad, LTrackedRemote, RTrackedRemote).
    public static ControllerState State(Controller c)
    {
        if (!_states.TryGetValue(c, out var s)) _states[c] = s = new ControllerState();
        return s;
    }

    // Inside a frame the set state is sampled once per frame and Down/Up compare with the previous
    // sample; between frames the live state is compared with the last sample.
    public static void Update()
    {
        if (!Player.InFrame || _frame == Time.frameCount) return;
        _frame = Time.frameCount;
        foreach (var s in _states.Values) { s.prev = s.seen; s.seen = s.Copy(); }
    }

    // (now, previous) of each connected controller that c names
    static IEnumerable<(ControllerState now, ControllerState was)> Matching(Controller c)
    {
        Update();
        if (c == Controller.Active) c = ActiveController;
        foreach (var kv in _states)
        {
            var (now, was) = Player.InFrame ? (kv.Value.seen, kv.Value.prev) : (kv.Value, kv.Value.seen);
            if ((kv.Key & c) != 0 && (kv.Key & ConnectedControllers) == kv.Key && now != null) yield return (now, was);
        }
    }

    // edge: 0 held, 1 went down, 2 went up
    static bool Query(Controller c, Func<ControllerState, int> bits, int mask, int edge)
    {
        foreach (var (s, p) in Matching(c))
        {
            int now = bits(s), was = p == null ? 0 : bits(p);
            if (((edge == 0 ? now : edge == 1 ? now & ~was : was & ~now) & mask) != 0) return true;
        }
        return false;
    }

    public static bool Get(Button b, Controller c = Controller.Active) => Query(c, s => (int)s.Buttons, (int)b, 0);
    public static bool GetDown(Button b, Controller c = Controller.Active) => Query(c, s => (int)s.Buttons, (int)b, 1);
    public static bool GetUp(Button b, Controller c = Controller.Active) => Query(c, s => (int)s.Buttons, (int)b, 2);
    public static bool Get(Touch t, Controller c = Controller.Active) => Query(c, s => (int)s.Touches, (int)t, 0);
    public static bool GetDown(Touch t, Controller c = Controller.Active) => Query(c, s => (int)s.Touches, (int)t, 1);
    public static bool GetUp(Touch t, Controller c = Controller.Active) => Query(c, s => (int)s.Touches, (int)t, 2);
    public static bool Get(NearTouch t, Controller c = Controller.Active) => Query(c, s => (int)s.NearTouches, (int)t, 0);

    public static Vector2 Get(Axis2D a, Controller c = Controller.Active)
    {
        foreach (var (s, _) in Matching(c))
        {
            var v = a == Axis2D.PrimaryThumbstick ? s.Thumbstick : s.Touchpad;
            if (v != Vector2.zero) return v;
        }
        return Vector2.zero;
    }

    public static bool IsControllerConnected(Controller c) => c != Controller.None && (ConnectedControllers & c) == c;
    public static Controller GetActiveController() => ActiveController;
    public static Vector3 GetLocalControllerPosition(Controller c) => State(c).Position;
    public static Quaternion GetLocalControllerRotation(Controller c) => State(c).Rotation;
}
