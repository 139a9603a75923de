// Stand-in for Heathen Engineering UIX virtual keyboard: a key layout that delivers pressed keys to its listeners, with shift state.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HeathenEngineering.UIX
{
    public enum KeyboardState { Normal, Shifted, AltGr }

    public class KeyGlyph
    {
        public string normalString = "", shiftedString = "";
    }

    public class KeyboardKey
    {
        public KeyCode keyCode;
        public KeyGlyph keyGlyph = new KeyGlyph();
        public KeyboardKey(KeyCode code, string normal, string shifted)
        {
            keyCode = code;
            keyGlyph.normalString = normal;
            keyGlyph.shiftedString = shifted;
        }
        public KeyCode ToKeyCode() => keyCode;
    }

    public class Keyboard : MonoBehaviour
    {
        public bool useShiftToggle;
        public KeyboardState state;
        public List<KeyboardKey> keys = DefaultKeys();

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
        public void PressKey(KeyboardKey key)
        {
            bool shift = key.keyCode == KeyCode.LeftShift;
            if (shift) state = state == KeyboardState.Shifted ? KeyboardState.Normal : KeyboardState.Shifted;
            KeyboardKeyPressed?.Invoke(this, key);
            if (!shift && !useShiftToggle && state == KeyboardState.Shifted) state = KeyboardState.Normal;
        }

        public void PressKey(KeyCode code) => PressKey(keys.Find(k => k.keyCode == code) ?? throw new ArgumentException("no key " + code));

        // Test hook: presses, for each character, the key showing it ('\b' is Backspace).
        public void Type(string text)
        {
            foreach (char c in text)
            {
                if (c == '\b') { PressKey(KeyCode.Backspace); continue; }
                string s = c.ToString();
                PressKey(keys.Find(k => k.keyGlyph.normalString == s || k.keyGlyph.shiftedString == s)
                         ?? throw new ArgumentException("no key for '" + c + "'"));
            }
        }
    }
}
