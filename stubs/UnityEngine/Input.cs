// Stand-in for UnityEngine.Input: keys, mouse buttons and axes are held by the stand-in and set by the start's key
// script (PressKey, HoldKey, SetAxis: the stand-in's own members); nothing is pressed otherwise.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> toPress = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> toRelease = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> toHold = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>
        /// Settable in this stub, unlike Unity's Input.mousePosition, which is read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        // The key goes down at the start of the next frame, and up one frame later.
        public static void PressKey(KeyCode key) { toPress.Add(key); }
        public static void HoldKey(KeyCode key, bool isDown) { if (isDown) toHold.Add(key); else toRelease.Add(key); }

        static readonly HashSet<KeyCode> pressedOnce = new HashSet<KeyCode>();

        internal static void NextFrame()
        {
            down.Clear(); up.Clear();
            foreach (var k in pressedOnce) if (!toPress.Contains(k)) toRelease.Add(k);
            pressedOnce.Clear();
            foreach (var k in toRelease) if (held.Remove(k)) up.Add(k);
            toRelease.Clear();
            foreach (var k in toPress.Concat(toHold))
                if (held.Add(k)) down.Add(k);
            pressedOnce.UnionWith(toPress);
            toPress.Clear(); toHold.Clear();
        }

        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); toPress.Clear(); toRelease.Clear(); toHold.Clear(); pressedOnce.Clear();
            axes.Clear();
            mousePosition = Vector3.zero;
        }

        // Unity's key names ("a", "space", "mouse 0", "left shift", "up").
        public static KeyCode KeyFromName(string name)
        {
            name = name.Trim().ToLowerInvariant();
            if (name.StartsWith("mouse ")) return KeyCode.Mouse0 + int.Parse(name.Substring(6));
            if (name.Length == 1 && name[0] >= 'a' && name[0] <= 'z') return KeyCode.A + (name[0] - 'a');
            if (name.Length == 1 && name[0] >= '0' && name[0] <= '9') return KeyCode.Alpha0 + (name[0] - '0');
            switch (name)
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.Return;
            }
            KeyCode k;
            if (Enum.TryParse(name.Replace(" ", ""), true, out k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        /// <summary>
        /// An axis that was never set gives 0 in this stub, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up in its input settings.
        /// </summary>
        public static float GetAxisRaw(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
    }
}
