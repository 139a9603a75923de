// Stand-in for SteamVR (plugin scripts SteamVR, SteamVR_Controller, SteamVR_Events, SteamVR_* components): nothing connected; tests set device state.
using System;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

public class SteamVR
{
    public static bool active => false; // no SteamVR runtime
}

public class SteamVR_Camera : MonoBehaviour
{
    public static float sceneResolutionScale { set { } }
}

public class SteamVR_ControllerManager : MonoBehaviour
{
    public GameObject left, right;
}

public class SteamVR_TrackedObject : MonoBehaviour
{
    public enum EIndex { Hmd = 0 } // other tracked devices are (EIndex)n
    public EIndex index;
}

public class SteamVR_TrackedController : MonoBehaviour
{
    public uint controllerIndex;
}

// With nothing connected no event is ever sent, so listeners are not kept.
public static class SteamVR_Events
{
    public class Event<T>
    {
        public void Listen(Action<T> a) { }
    }

    public class Event<T0, T1>
    {
        public void Listen(Action<T0, T1> a) { }
        public void Remove(Action<T0, T1> a) { }
    }

    public static readonly Event<int, bool> DeviceConnected = new Event<int, bool>(); // (device index, connected)
    public static readonly Event<bool> InputFocus = new Event<bool>();
}

public static class SteamVR_Controller
{
    public static class ButtonMask
    {
        public const ulong Grip = 1ul << 2;
        public const ulong Axis0 = 1ul << (int)EVRButtonId.k_EButton_Axis0;
        public const ulong Trigger = 1ul << (int)EVRButtonId.k_EButton_Axis1;
    }

    static readonly Dictionary<int, Device> _devices = new Dictionary<int, Device>();

    // Test hook: Input(i) is the device at tracked index i (0 is the headset); set its Pressed/Touched/Axis.
    public static Device Input(int index)
    {
        if (!_devices.TryGetValue(index, out var d)) _devices[index] = d = new Device();
        return d;
    }

    public class Device
    {
        public ulong Pressed, Touched;            // test hooks: button masks held / touched (1ul << (int)EVRButtonId)
        public Vector2[] Axis = new Vector2[5];   // test hook: axes k_EButton_Axis0..4

        ulong _p, _t, _pp, _pt;
        int _frame = -1;

        // Inside a frame the set state is sampled once per frame and Down/Up compare with the previous
        // sample; between frames the live state is compared with the last sample.
        void Sample()
        {
            if (!Player.InFrame || _frame == Time.frameCount) return;
            _frame = Time.frameCount;
            _pp = _p; _pt = _t; _p = Pressed; _t = Touched;
        }
        ulong P { get { Sample(); return Player.InFrame ? _p : Pressed; } }
        ulong PP => Player.InFrame ? _pp : _p;
        ulong T { get { Sample(); return Player.InFrame ? _t : Touched; } }
        ulong PT => Player.InFrame ? _pt : _t;

        static ulong M(EVRButtonId id) => 1ul << (int)id;
        public bool GetPress(ulong mask) => (P & mask) != 0;
        public bool GetTouch(ulong mask) => (T & mask) != 0;
        public bool GetPressDown(EVRButtonId id) => (P & ~PP & M(id)) != 0;
        public bool GetPressUp(EVRButtonId id) => (~P & PP & M(id)) != 0;
        public bool GetTouch(EVRButtonId id) => GetTouch(M(id));
        public bool GetTouchUp(EVRButtonId id) => (~T & PT & M(id)) != 0;

        public Vector2 GetAxis(EVRButtonId id)
        {
            int i = id - EVRButtonId.k_EButton_Axis0;
            return i >= 0 && i < Axis.Length ? Axis[i] : Vector2.zero;
        }

        public void TriggerHapticPulse(ushort durationMicroSec, EVRButtonId id = EVRButtonId.k_EButton_Axis0) { }
    }
}
