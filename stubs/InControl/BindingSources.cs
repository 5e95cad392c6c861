// Stands in for InControl's binding sources (what an action is bound to: a key combo, a mouse control, a
// control of a known or unknown device), read from the engine stand-in's Input each frame, and for the
// options that steer listening for a new binding.
using System;
using UnityEngine;

namespace InControl
{
    public abstract class BindingSource : IEquatable<BindingSource>
    {
        public abstract string Name { get; }
        public abstract string DeviceName { get; }
        public abstract BindingSourceType BindingSourceType { get; }
        public abstract float GetValue(InputDevice device);
        public abstract bool Equals(BindingSource other);
        internal abstract string Save();

        public override bool Equals(object obj) { return Equals(obj as BindingSource); }
        public override int GetHashCode() { return Save().GetHashCode(); }

        public static bool operator ==(BindingSource a, BindingSource b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Equals(b);
        }

        public static bool operator !=(BindingSource a, BindingSource b) { return !(a == b); }

        // Reads back what Save wrote ("Key:Shift+A", "Mouse:LeftButton", "Device:Action1", "Unknown:Action1").
        internal static BindingSource Load(string text)
        {
            // The plug-in's binding sources save and load through binary writers and readers; this
            // text form belongs to this stub alone and is not the plug-in's saved format.
            int colon = text.IndexOf(':');
            string kind = colon < 0 ? text : text.Substring(0, colon), value = colon < 0 ? "" : text.Substring(colon + 1);
            switch (kind)
            {
                case "Key": return new KeyBindingSource(KeyCombo.Parse(value));
                case "Mouse": return new MouseBindingSource((Mouse)Enum.Parse(typeof(Mouse), value));
                case "Device": return new DeviceBindingSource((InputControlType)Enum.Parse(typeof(InputControlType), value));
                case "Unknown": return new UnknownDeviceBindingSource((InputControlType)Enum.Parse(typeof(InputControlType), value));
            }
            throw new FormatException("Unknown binding " + text);
        }
    }

    public class KeyBindingSource : BindingSource
    {
        public KeyBindingSource(KeyCombo keyCombo) { Control = keyCombo; }
        public KeyBindingSource(params Key[] keys) { Control = new KeyCombo(keys); }

        public KeyCombo Control { get; private set; }
        public override string Name { get { return Control.ToString(); } }
        public override string DeviceName { get { return "Keyboard"; } }
        public override BindingSourceType BindingSourceType { get { return BindingSourceType.KeyBindingSource; } }
        public override float GetValue(InputDevice device) { return Control.IsPressed ? 1f : 0f; }
        public override bool Equals(BindingSource other) { var k = other as KeyBindingSource; return k != null && k.Control == Control; }
        internal override string Save() { return "Key:" + Control; }
    }

    public class MouseBindingSource : BindingSource
    {
        public MouseBindingSource(Mouse mouseControl) { Control = mouseControl; }

        public Mouse Control { get; private set; }
        public override string Name { get { return Control.ToString(); } }
        public override string DeviceName { get { return "Mouse"; } }
        public override BindingSourceType BindingSourceType { get { return BindingSourceType.MouseBindingSource; } }

        // Unity's mouse button number of a button control, -1 for the axes.
        internal static int ButtonIndex(Mouse control)
        {
            if (control >= Mouse.LeftButton && control <= Mouse.MiddleButton) return control - Mouse.LeftButton;
            if (control >= Mouse.Button4) return 3 + (control - Mouse.Button4);
            return -1;
        }

        public override float GetValue(InputDevice device)
        {
            int button = ButtonIndex(Control);
            if (button >= 0)
                return Input.GetMouseButton(button) ? 1f : 0f;
            switch (Control)
            {
                case Mouse.NegativeX: return Mathf.Max(0f, -Input.GetAxisRaw("Mouse X"));
                case Mouse.PositiveX: return Mathf.Max(0f, Input.GetAxisRaw("Mouse X"));
                case Mouse.NegativeY: return Mathf.Max(0f, -Input.GetAxisRaw("Mouse Y"));
                case Mouse.PositiveY: return Mathf.Max(0f, Input.GetAxisRaw("Mouse Y"));
                case Mouse.NegativeScrollWheel: return Mathf.Max(0f, -Input.GetAxisRaw("Mouse ScrollWheel"));
                case Mouse.PositiveScrollWheel: return Mathf.Max(0f, Input.GetAxisRaw("Mouse ScrollWheel"));
            }
            return 0f;
        }

        public override bool Equals(BindingSource other) { var m = other as MouseBindingSource; return m != null && m.Control == Control; }
        internal override string Save() { return "Mouse:" + Control; }
    }

    // A control of the action set's device when that device has a known layout.
    public class DeviceBindingSource : BindingSource
    {
        public DeviceBindingSource(InputControlType control) { Control = control; }

        public InputControlType Control { get; private set; }

        public override string Name
        {
            get
            {
                var control = InputManager.ActiveDevice.GetControl(Control);
                return control.Target == Control ? control.Handle : Control.ToString();
            }
        }

        public override string DeviceName
        {
            get { var device = InputManager.ActiveDevice; return device == InputManager.NullDevice ? "Controller" : device.Name; }
        }

        public override BindingSourceType BindingSourceType { get { return BindingSourceType.DeviceBindingSource; } }
        public override float GetValue(InputDevice device) { return device == null ? 0f : device.GetControl(Control).Value; }
        public override bool Equals(BindingSource other) { var d = other as DeviceBindingSource; return d != null && d.Control == Control; }
        internal override string Save() { return "Device:" + Control; }
    }

    // A control of a device without a known layout (style Unknown); it reads nothing from a known one.
    public class UnknownDeviceBindingSource : BindingSource
    {
        public UnknownDeviceBindingSource(InputControlType control) { Control = control; }

        public InputControlType Control { get; private set; }
        public override string Name { get { return Control.ToString(); } }
        public override string DeviceName { get { return "Unknown Controller"; } }
        public override BindingSourceType BindingSourceType { get { return BindingSourceType.UnknownDeviceBindingSource; } }

        public override float GetValue(InputDevice device)
        {
            return device == null || device.DeviceStyle != InputDeviceStyle.Unknown ? 0f : device.GetControl(Control).Value;
        }

        public override bool Equals(BindingSource other) { var u = other as UnknownDeviceBindingSource; return u != null && u.Control == Control; }
        internal override string Save() { return "Unknown:" + Control; }
    }

    public class BindingListenOptions
    {
        public bool IncludeControllers = true;
        public bool IncludeUnknownControllers;
        public bool IncludeKeys = true;
        public bool IncludeMouseButtons;
        public bool IncludeMouseScrollWheel;
        public bool IncludeModifiersAsFirstClassKeys;
        public bool AllowDuplicateBindingsPerSet;
        // When set, listening for a replacement that finds the very binding being replaced rejects it.
        public bool RejectRedundantBindings;

        // Returning false ignores the found binding and listening goes on.
        public Func<PlayerAction, BindingSource, bool> OnBindingFound;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
        public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
    }
}
