// Stand-in for the Unity engine: Input (keys, buttons, axes and mouse, set by the host or tests).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The keys the code names; characters cast to a KeyCode keep their code (Return 13, Backspace 8, Delete 127).</summary>
    public enum KeyCode { Backspace = 8, Return = 13, Escape = 27, Delete = 127, LeftShift = 304, AltGr = 313 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    /// <summary>Input as the host or the tests set it: Set* calls change the state seen from the next frame (or the current one inside a frame).</summary>
    public static class Input
    {
        static readonly Dictionary<string, int> _pressedAt = new Dictionary<string, int>(), _releasedAt = new Dictionary<string, int>();
        static readonly HashSet<string> _held = new HashSet<string>();
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        static int NextSeenFrame => Player.InFrame ? Time.frameCount : Time.frameCount + 1;
        static void Set(string id, bool pressed)
        {
            if (pressed == _held.Contains(id)) return;
            if (pressed) { _held.Add(id); _pressedAt[id] = NextSeenFrame; } else { _held.Remove(id); _releasedAt[id] = NextSeenFrame; }
        }
        static bool WentDown(string id) => _held.Contains(id) && _pressedAt.TryGetValue(id, out var f) && f == Time.frameCount;
        static bool WentUp(string id) => !_held.Contains(id) && _releasedAt.TryGetValue(id, out var f) && f == Time.frameCount;
        public static void SetKey(KeyCode key, bool pressed) => Set("key " + key, pressed);
        public static void SetButton(string button, bool pressed) => Set("button " + button, pressed);
        public static void SetMouseButton(int button, bool pressed) => Set("mouse " + button, pressed);
        public static void SetAxis(string axis, float value) => _axes[axis] = value;
        public static string[] joystickNames { get; set; } = new string[0];

        public static Vector3 mousePosition { get; set; }
        public static bool GetKeyDown(KeyCode key) => WentDown("key " + key);
        public static bool GetKeyUp(KeyCode key) => WentUp("key " + key);
        public static bool GetButtonDown(string name) => WentDown("button " + name);
        public static bool GetButtonUp(string name) => WentUp("button " + name);
        public static bool GetMouseButton(int button) => _held.Contains("mouse " + button);
        public static bool GetMouseButtonDown(int button) => WentDown("mouse " + button);
        public static bool GetMouseButtonUp(int button) => WentUp("mouse " + button);
        public static float GetAxis(string name) => _axes.TryGetValue(name, out var v) ? v : 0f;
        public static string[] GetJoystickNames() => joystickNames.ToArray();
    }
}
