// Stands in for InControl's enums: the device control types, keyboard keys (read through UnityEngine.KeyCode),
// mouse controls, device styles and classes, binding source types and rejection reasons.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    /// <summary>
    /// Holds only a small part of InControl's InputControlType, which also has generic buttons,
    /// analog axes and many more targets, so a type's number in this stub can differ from its
    /// number in the library.
    /// </summary>
    public enum InputControlType
    {
        None,
        LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        Action1, Action2, Action3, Action4,
        LeftTrigger, RightTrigger, LeftBumper, RightBumper,
        LeftStickX, LeftStickY, RightStickX, RightStickY, DPadX, DPadY,
        Back, Start, Select, System, Options, Pause, Menu, Share, View, Minus, Plus,
        TouchPadButton, TouchPadXAxis, TouchPadYAxis
    }

    /// <summary>
    /// Lists fewer keys than InControl's Key, so any key the library has beyond these cannot be
    /// bound or detected here.
    /// </summary>
    public enum Key
    {
        None,
        // Either-side modifiers first, then the sided ones (see KeyInfo.IsModifier).
        Shift, Alt, Command, Control,
        LeftShift, LeftAlt, LeftCommand, LeftControl, RightShift, RightAlt, RightCommand, RightControl,
        Escape, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Backquote, Minus, Equals, Backspace, Tab, LeftBracket, RightBracket, Backslash, Semicolon, Quote,
        Return, Comma, Period, Slash, Space, Insert, Delete, Home, End, PageUp, PageDown,
        LeftArrow, UpArrow, RightArrow, DownArrow,
        Pad0, Pad1, Pad2, Pad3, Pad4, Pad5, Pad6, Pad7, Pad8, Pad9,
        PadDivide, PadMultiply, PadMinus, PadPlus, PadEnter, PadPeriod
    }

    // Values from 10 up are the extra mouse buttons (Button4 is 10).
    public enum Mouse
    {
        None, LeftButton, RightButton, MiddleButton, NegativeX, PositiveX, NegativeY, PositiveY,
        PositiveScrollWheel, NegativeScrollWheel, Button4, Button5, Button6, Button7
    }

    /// <summary>
    /// Has fewer styles than InControl's InputDeviceStyle, which names many more controller
    /// families.
    /// </summary>
    public enum InputDeviceStyle { Unknown, Xbox360, XboxOne, PlayStation2, PlayStation3, PlayStation4, NintendoSwitch }

    /// <summary>
    /// Has fewer classes than InControl's InputDeviceClass, which also separates other kinds of
    /// device.
    /// </summary>
    public enum InputDeviceClass { Unknown, Controller }

    public enum BindingSourceType { None, DeviceBindingSource, KeyBindingSource, MouseBindingSource, UnknownDeviceBindingSource }

    public enum BindingSourceRejectionType { None, DuplicateBindingOnAction, DuplicateBindingOnActionSet }

    // Key -> the KeyCodes that read it; names mostly match KeyCode's (Key1 is Alpha1, Pad1 is Keypad1).
    internal static class KeyInfo
    {
        static readonly Dictionary<Key, KeyCode[]> codes = new Dictionary<Key, KeyCode[]>();

        static KeyInfo()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key == Key.None)
                    continue;
                string name = key.ToString();
                var list = new List<KeyCode>();
                if (key <= Key.Control)
                {
                    Add(list, "Left" + name);
                    Add(list, "Right" + name);
                }
                else
                {
                    if (name.Length == 4 && name.StartsWith("Key")) name = "Alpha" + name.Substring(3);
                    else if (name.StartsWith("Pad")) name = "Keypad" + name.Substring(3);
                    else if (key == Key.Backquote) name = "BackQuote";
                    Add(list, name);
                }
                codes[key] = list.ToArray();
            }
        }

        static void Add(List<KeyCode> list, string name)
        {
            KeyCode code;
            if (Enum.TryParse(name, out code))
                list.Add(code);
        }

        public static bool IsModifier(Key key) { return key >= Key.Shift && key <= Key.RightControl; }

        public static bool IsDown(Key key)
        {
            KeyCode[] c;
            if (!codes.TryGetValue(key, out c))
                return false;
            foreach (var code in c)
                if (Input.GetKey(code))
                    return true;
            return false;
        }

        static bool WentDown(Key key)
        {
            foreach (var code in codes[key])
                if (Input.GetKeyDown(code))
                    return true;
            return false;
        }

        // The combo of the key that went down this frame, with the held modifiers before it; a modifier alone
        // counts only when modifiers are first-class keys.
        public static KeyCombo? Detect(bool modifiersFirstClass)
        {
            for (Key key = Key.LeftShift; key <= Key.PadPeriod; key++)
            {
                if (!WentDown(key))
                    continue;
                if (IsModifier(key))
                {
                    if (modifiersFirstClass)
                        return new KeyCombo(key);
                    continue;
                }
                var keys = new List<Key>();
                if (!modifiersFirstClass)
                    for (Key m = Key.Shift; m <= Key.Control; m++)
                        if (IsDown(m))
                            keys.Add(m);
                keys.Add(key);
                return new KeyCombo(keys.ToArray());
            }
            return null;
        }
    }

    public struct KeyCombo : IEquatable<KeyCombo>
    {
        readonly Key[] keys;

        public KeyCombo(params Key[] keys)
        {
            var list = new List<Key>();
            if (keys != null)
                foreach (var k in keys)
                    if (k != Key.None && !list.Contains(k))
                        list.Add(k);
            this.keys = list.ToArray();
        }

        public int IncludeCount { get { return keys == null ? 0 : keys.Length; } }

        public Key GetInclude(int index)
        {
            if (index < 0 || index >= IncludeCount)
                throw new IndexOutOfRangeException("Index " + index + " is out of the combo's " + IncludeCount + " keys.");
            return keys[index];
        }

        // Pressed while every key of a non-empty combo is held.
        public bool IsPressed
        {
            get
            {
                if (IncludeCount == 0)
                    return false;
                foreach (var k in keys)
                    if (!KeyInfo.IsDown(k))
                        return false;
                return true;
            }
        }

        public override string ToString() { return IncludeCount == 0 ? string.Empty : string.Join("+", keys); }

        public bool Equals(KeyCombo other)
        {
            if (IncludeCount != other.IncludeCount)
                return false;
            for (int i = 0; i < IncludeCount; i++)
                if (Array.IndexOf(other.keys, keys[i]) < 0)
                    return false;
            return true;
        }

        public override bool Equals(object obj) { return obj is KeyCombo && Equals((KeyCombo)obj); }

        public override int GetHashCode()
        {
            int hash = 0;
            for (int i = 0; i < IncludeCount; i++)
                hash ^= 1 << ((int)keys[i] % 31);
            return hash;
        }

        public static bool operator ==(KeyCombo a, KeyCombo b) { return a.Equals(b); }
        public static bool operator !=(KeyCombo a, KeyCombo b) { return !a.Equals(b); }

        internal static KeyCombo Parse(string text)
        {
            var list = new List<Key>();
            foreach (var part in text.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Key k;
                if (!Enum.TryParse(part, out k))
                    throw new FormatException("Unknown key " + part);
                list.Add(k);
            }
            return new KeyCombo(list.ToArray());
        }
    }
}
