// Stand-in for Heathen Engineering UIX virtual keyboard: a key layout that delivers pressed keys to its listeners, with shift state.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HeathenEngineering.UIX
{
    public enum KeyboardState { Normal, Shifted }

    public class KeyGlyph
    {
        public string normalString = "", shiftedString = "";
    }

    public class KeyboardKey
    {
        readonly KeyCode _code;
        public KeyGlyph keyGlyph = new KeyGlyph();
        internal KeyboardKey(KeyCode code, string normal, string shifted)
        {
            _code = code;
            keyGlyph.normalString = normal;
            keyGlyph.shiftedString = shifted;
        }
        public KeyCode ToKeyCode() => _code;
    }

    /// <summary>Digits, lower-case letters (upper case when shifted), Backspace and a shift key.</summary>
    public class Keyboard : MonoBehaviour
    {
        public bool useShiftToggle;
        public KeyboardState state;
        readonly List<KeyboardKey> _keys = DefaultKeys();

        public event EventHandler<KeyboardKey> KeyboardKeyPressed;

        static List<KeyboardKey> DefaultKeys()
        {
            var list = new List<KeyboardKey>();
            foreach (char c in "1234567890qwertyuiopasdfghjklzxcvbnm")
                list.Add(new KeyboardKey((KeyCode)c, c.ToString(), char.ToUpperInvariant(c).ToString()));
            list.Add(new KeyboardKey(KeyCode.Backspace, "", ""));
            list.Add(new KeyboardKey(KeyCode.LeftShift, "", ""));
            return list;
        }

        // A shift key toggles the shifted state; without useShiftToggle, shift lasts for one key only.
        void Press(KeyboardKey key)
        {
            bool shift = key.ToKeyCode() == KeyCode.LeftShift;
            if (shift) state = state == KeyboardState.Shifted ? KeyboardState.Normal : KeyboardState.Shifted;
            KeyboardKeyPressed?.Invoke(this, key);
            if (!shift && !useShiftToggle && state == KeyboardState.Shifted) state = KeyboardState.Normal;
        }

        // Test hook: presses, for each character, the key showing it ('\b' is Backspace).
        public void Type(string text)
        {
            foreach (char c in text)
            {
                string s = c.ToString();
                Press(_keys.Find(k => c == '\b' ? k.ToKeyCode() == KeyCode.Backspace : k.keyGlyph.normalString == s || k.keyGlyph.shiftedString == s)
                      ?? throw new ArgumentException("no key for '" + c + "'"));
            }
        }
    }
}
