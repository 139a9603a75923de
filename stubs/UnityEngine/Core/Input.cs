// Stand-in for the Unity engine: Input (keys, buttons, axes, mouse and touches, set by the host or tests).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36,
        Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62,
        Question = 63, At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod, KeypadDivide, KeypadMultiply,
        KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals, UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl,
        LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand, LeftWindows, RightWindows, AltGr, Help = 315, Print, SysReq, Break, Menu,
        RightApple = 309, LeftApple = 310,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7,
        JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15,
        JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19
    }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Input as the host or the tests set it: Set* calls change the state seen from the next frame (or the current one inside a frame).</summary>
    public static class Input
    {
        static readonly Dictionary<string, int> _down = new Dictionary<string, int>(), _up = new Dictionary<string, int>();
        static readonly HashSet<string> _held = new HashSet<string>();
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        static Touch[] _touches = new Touch[0];
        static int F => Player.InFrame ? Time.frameCount : Time.frameCount + 1;
        static void Set(string id, bool pressed)
        {
            if (pressed == _held.Contains(id)) return;
            if (pressed) { _held.Add(id); _down[id] = F; } else { _held.Remove(id); _up[id] = F; }
        }
        static bool Down(string id) => _held.Contains(id) && _down.TryGetValue(id, out var f) && f == Time.frameCount;
        static bool Up(string id) => !_held.Contains(id) && _up.TryGetValue(id, out var f) && f == Time.frameCount;
        public static void SetKey(KeyCode key, bool pressed) => Set("k" + key, pressed);
        public static void SetButton(string button, bool pressed) => Set("b" + button, pressed);
        public static void SetMouseButton(int button, bool pressed) { Set("m" + button, pressed); Set("k" + (KeyCode.Mouse0 + button), pressed); }
        public static void SetAxis(string axis, float value) => _axes[axis] = value;
        public static void SetTouches(params Touch[] touches) => _touches = touches ?? new Touch[0];
        public static string[] joystickNames { get; set; } = new string[0];

        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches => _touches.ToArray();
        public static int touchCount => _touches.Length;
        public static Touch GetTouch(int index) => _touches[index];
        public static bool GetKey(KeyCode key) => _held.Contains("k" + key);
        public static bool GetKeyDown(KeyCode key) => Down("k" + key);
        public static bool GetKeyUp(KeyCode key) => Up("k" + key);
        public static bool GetButton(string name) => _held.Contains("b" + name);
        public static bool GetButtonDown(string name) => Down("b" + name);
        public static bool GetButtonUp(string name) => Up("b" + name);
        public static bool GetMouseButton(int button) => _held.Contains("m" + button);
        public static bool GetMouseButtonDown(int button) => Down("m" + button);
        public static bool GetMouseButtonUp(int button) => Up("m" + button);
        public static float GetAxis(string name) => _axes.TryGetValue(name, out var v) ? v : 0f;
        public static string[] GetJoystickNames() => joystickNames.ToArray();
    }
}
