// Stands in for InControl's devices: InputDevice with its controls (a subclass feeds them each frame from
// Input and commits), the two-axis sticks with radial dead zones, and InputDeviceManager, which attaches devices.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public class InputControl
    {
        float pending;

        internal InputControl(InputControlType target, string handle, float lowerDeadZone, float upperDeadZone)
        {
            Target = target;
            Handle = handle;
            LowerDeadZone = lowerDeadZone;
            UpperDeadZone = upperDeadZone;
            IsButton = IsButtonType(target);
        }

        public InputControlType Target { get; private set; }
        public string Handle { get; private set; }
        public float LowerDeadZone { get; set; }
        public float UpperDeadZone { get; set; }
        public float Value { get; private set; }
        public float LastValue { get; private set; }
        public bool IsPressed { get { return Value != 0f; } }
        public bool WasPressed { get { return Value != 0f && LastValue == 0f; } }
        public bool HasChanged { get { return Value != LastValue; } }

        internal bool IsButton { get; private set; }

        // Sticks' directions and the X/Y axes are not buttons.
        static bool IsButtonType(InputControlType target)
        {
            string name = target.ToString();
            if (name.EndsWith("X") || name.EndsWith("Y") || name.EndsWith("Axis")) return false;
            return !(name.StartsWith("LeftStick") || name.StartsWith("RightStick")) || name.EndsWith("Button");
        }

        // Several updates in one frame keep the strongest value.
        internal void Set(float value)
        {
            if (Mathf.Abs(value) > Mathf.Abs(pending))
                pending = value;
        }

        internal void Commit()
        {
            LastValue = Value;
            Value = pending;
            pending = 0f;
        }

        internal static float ApplyDeadZone(float value, float lower, float upper)
        {
            float magnitude = Mathf.Abs(value);
            if (magnitude <= lower)
                return 0f;
            return Mathf.Sign(value) * Mathf.Clamp01((magnitude - lower) / Mathf.Max(upper - lower, 0.0001f));
        }
    }

    public class TwoAxisInputControl
    {
        Vector2 value, lastValue;

        public float LowerDeadZone { get; set; }
        public float UpperDeadZone { get; set; }

        public TwoAxisInputControl() { UpperDeadZone = 1f; }

        public Vector2 Value { get { InputManager.Sync(); return value; } }
        public Vector2 LastValue { get { InputManager.Sync(); return lastValue; } }
        public float X { get { return Value.x; } }
        public float Y { get { return Value.y; } }
        public bool IsPressed { get { return Value != Vector2.zero; } }
        public bool HasChanged { get { InputManager.Sync(); return value != lastValue; } }

        public static implicit operator bool(TwoAxisInputControl control) { return control.IsPressed; }

        // Radial dead zone: lengths up to LowerDeadZone read zero, from UpperDeadZone full.
        internal Vector2 UpdateWithAxes(float x, float y)
        {
            lastValue = value;
            var v = new Vector2(x, y);
            float magnitude = v.magnitude;
            value = magnitude == 0f ? Vector2.zero : v * (InputControl.ApplyDeadZone(magnitude, LowerDeadZone, UpperDeadZone) / magnitude);
            return value;
        }
    }

    public class InputDevice
    {
        static readonly InputControl NullControl = new InputControl(InputControlType.None, "None", 0f, 1f);
        readonly List<InputControl> controls = new List<InputControl>();
        readonly Dictionary<InputControlType, InputControl> byType = new Dictionary<InputControlType, InputControl>();

        public InputDevice(string name)
        {
            Name = name;
            Meta = string.Empty;
            LeftStick = new TwoAxisInputControl { LowerDeadZone = 0.2f, UpperDeadZone = 0.9f };
            RightStick = new TwoAxisInputControl { LowerDeadZone = 0.2f, UpperDeadZone = 0.9f };
        }

        public string Name { get; protected set; }
        public string Meta { get; protected set; }
        public int SortOrder { get; protected set; }
        public InputDeviceClass DeviceClass { get; protected set; }
        public InputDeviceStyle DeviceStyle { get; protected set; }
        public TwoAxisInputControl LeftStick { get; private set; }
        public TwoAxisInputControl RightStick { get; private set; }
        internal List<InputControl> Controls { get { return controls; } }

        // The control of that type, or a control that always reads zero when the device lacks it.
        public InputControl GetControl(InputControlType type)
        {
            InputControl control;
            return byType.TryGetValue(type, out control) ? control : NullControl;
        }

        public bool AnyButton { get { InputManager.Sync(); return controls.Exists(c => c.IsButton && c.IsPressed); } }
        public bool AnyButtonWasPressed { get { InputManager.Sync(); return controls.Exists(c => c.IsButton && c.WasPressed); } }
        internal bool HadInput { get { return controls.Exists(c => c.Value != 0f && c.HasChanged); } }

        protected InputControl AddControl(InputControlType target, string handle)
        {
            return AddControl(target, handle, 0f, 1f);
        }

        protected InputControl AddControl(InputControlType target, string handle, float lowerDeadZone, float upperDeadZone)
        {
            var control = new InputControl(target, handle, lowerDeadZone, upperDeadZone);
            controls.RemoveAll(c => c.Target == target);
            controls.Add(control);
            byType[target] = control;
            return control;
        }

        protected void UpdateWithState(InputControlType target, bool state, ulong updateTick, float deltaTime)
        {
            // This stub ignores updateTick and deltaTime here and in the other update methods;
            // InControl records the tick on the control that it updates.
            GetControl(target).Set(state ? 1f : 0f);
        }

        protected void UpdateWithValue(InputControlType target, float value, ulong updateTick, float deltaTime)
        {
            var control = GetControl(target);
            control.Set(InputControl.ApplyDeadZone(value, control.LowerDeadZone, control.UpperDeadZone));
        }

        protected void UpdateLeftStickWithValue(Vector2 value, ulong updateTick, float deltaTime)
        {
            UpdateStick(LeftStick.UpdateWithAxes(value.x, value.y), InputControlType.LeftStickLeft);
        }

        protected void UpdateRightStickWithValue(Vector2 value, ulong updateTick, float deltaTime)
        {
            UpdateStick(RightStick.UpdateWithAxes(value.x, value.y), InputControlType.RightStickLeft);
        }

        // The stick's dead-zoned value feeds its direction controls and X/Y axes as they are.
        void UpdateStick(Vector2 v, InputControlType left)
        {
            bool isLeft = left == InputControlType.LeftStickLeft;
            GetControl(left).Set(Mathf.Max(0f, -v.x));
            GetControl(isLeft ? InputControlType.LeftStickRight : InputControlType.RightStickRight).Set(Mathf.Max(0f, v.x));
            GetControl(isLeft ? InputControlType.LeftStickDown : InputControlType.RightStickDown).Set(Mathf.Max(0f, -v.y));
            GetControl(isLeft ? InputControlType.LeftStickUp : InputControlType.RightStickUp).Set(Mathf.Max(0f, v.y));
            GetControl(isLeft ? InputControlType.LeftStickX : InputControlType.RightStickX).Set(v.x);
            GetControl(isLeft ? InputControlType.LeftStickY : InputControlType.RightStickY).Set(v.y);
        }

        protected void Commit(ulong updateTick, float deltaTime)
        {
            // Commit ignores updateTick and deltaTime in this stub; InControl stamps the committed
            // controls and the device with the tick.
            foreach (var control in controls)
                control.Commit();
        }

        public virtual void Update(ulong updateTick, float deltaTime) { }

        // No motors here.
        public virtual void Vibrate(float leftMotor, float rightMotor) { }

        public void Vibrate(float intensity) { Vibrate(intensity, intensity); }
    }

    public abstract class InputDeviceManager
    {
        protected List<InputDevice> devices = new List<InputDevice>();

        public abstract void Update(ulong updateTick, float deltaTime);

        public virtual void Destroy() { }
    }
}
