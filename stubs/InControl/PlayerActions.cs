// Stands in for InControl's player actions: PlayerActionSet (named actions, two-axis actions, default
// bindings, reset, save/load of the bindings to a string, last input type), PlayerAction (value, press,
// release and repeat state from its bindings each frame; listening for a new binding) and PlayerTwoAxisAction.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using UnityEngine;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        readonly List<PlayerAction> actions = new List<PlayerAction>();
        readonly List<PlayerTwoAxisAction> twoAxisActions = new List<PlayerTwoAxisAction>();

        protected PlayerActionSet()
        {
            Enabled = true;
            ListenOptions = new BindingListenOptions();
            InputManager.AttachPlayerActionSet(this);
        }

        public bool Enabled { get; set; }
        // The device the set reads; null reads InputManager.ActiveDevice.
        public InputDevice Device { get; set; }
        public InputDevice ActiveDevice { get { return Device ?? InputManager.ActiveDevice; } }
        public BindingListenOptions ListenOptions { get; set; }
        public ReadOnlyCollection<PlayerAction> Actions { get { return actions.AsReadOnly(); } }
        public BindingSourceType LastInputType { get; private set; }
        public event Action<BindingSourceType> OnLastInputTypeChanged;

        protected PlayerAction CreatePlayerAction(string name)
        {
            if (GetPlayerActionByName(name) != null)
                throw new InvalidOperationException("The action set already has an action named " + name);
            var action = new PlayerAction(name, this);
            actions.Add(action);
            return action;
        }

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
        {
            var action = new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
            twoAxisActions.Add(action);
            return action;
        }

        public PlayerAction GetPlayerActionByName(string name)
        {
            return actions.Find(a => a.Name == name);
        }

        // Every action goes back to its default bindings.
        public void Reset()
        {
            foreach (var action in actions)
                action.ResetBindings();
        }

        public void Destroy()
        {
            foreach (var action in actions)
                action.StopListeningForBinding();
            InputManager.DetachPlayerActionSet(this);
        }

        // One line: "Name=binding,binding;Name=..." for every action, e.g. "Action1=Key:J,Device:Action1;...".
        public string Save()
        {
            // This stub writes readable text. InControl's Save writes its bindings as binary data
            // encoded in Base64, so a string saved by one does not match what the other produces.
            var text = new StringBuilder();
            foreach (var action in actions)
            {
                var saved = new List<string>();
                foreach (var binding in action.UnfilteredBindings)
                    saved.Add(binding.Save());
                text.Append(action.Name).Append('=').Append(string.Join(",", saved)).Append(';');
            }
            return text.ToString();
        }

        // Actions named in the data take its bindings; the others keep theirs.
        public void Load(string data)
        {
            if (string.IsNullOrEmpty(data))
                return;
            foreach (var entry in data.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = entry.IndexOf('=');
                var action = equals < 0 ? null : GetPlayerActionByName(entry.Substring(0, equals));
                if (action == null)
                    continue;
                var bindings = new List<BindingSource>();
                foreach (var saved in entry.Substring(equals + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    bindings.Add(BindingSource.Load(saved));
                action.ClearBindingsInternal();
                foreach (var binding in bindings)
                    action.AddBinding(binding);
            }
        }

        internal void Update(ulong updateTick, float deltaTime)
        {
            var device = ActiveDevice;
            foreach (var action in actions.ToArray())
            {
                var source = action.Update(device, deltaTime);
                if (source != null && source.BindingSourceType != LastInputType)
                {
                    LastInputType = source.BindingSourceType;
                    if (OnLastInputTypeChanged != null)
                        OnLastInputTypeChanged(LastInputType);
                }
            }
            foreach (var action in twoAxisActions)
                action.Update();
            foreach (var action in actions.ToArray())
                if (action.IsListeningForBinding)
                    action.Listen(device);
        }
    }

    public class PlayerAction
    {
        readonly List<BindingSource> defaultBindings = new List<BindingSource>();
        readonly List<BindingSource> bindings = new List<BindingSource>();
        BindingListenOptions listenOptions;
        BindingSource replacing;
        float value, lastValue;
        double holdTime, nextRepeatTime;
        bool wasRepeated;

        internal PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
            FirstRepeatDelay = 0.8f;
            RepeatDelay = 0.1f;
        }

        public string Name { get; private set; }
        public PlayerActionSet Owner { get; private set; }
        public float FirstRepeatDelay { get; set; }
        public float RepeatDelay { get; set; }
        public InputDevice ActiveDevice { get { return Owner.ActiveDevice; } }
        public ReadOnlyCollection<BindingSource> UnfilteredBindings { get { return bindings.AsReadOnly(); } }

        public BindingListenOptions ListenOptions
        {
            get { return listenOptions ?? Owner.ListenOptions; }
            set { listenOptions = value; }
        }

        public float Value { get { InputManager.Sync(); return value; } }
        public float LastValue { get { InputManager.Sync(); return lastValue; } }
        public bool IsPressed { get { return Value != 0f; } }
        public bool WasPressed { get { InputManager.Sync(); return value != 0f && lastValue == 0f; } }
        public bool WasReleased { get { InputManager.Sync(); return value == 0f && lastValue != 0f; } }
        public bool HasChanged { get { InputManager.Sync(); return value != lastValue; } }
        // True on the frames a held action repeats: FirstRepeatDelay after the press, then every RepeatDelay.
        public bool WasRepeated { get { InputManager.Sync(); return wasRepeated; } }
        internal float CurrentValue { get { return value; } }

        public static implicit operator bool(PlayerAction action) { return action.IsPressed; }

        public void AddDefaultBinding(params Key[] keys) { AddDefaultBinding(new KeyBindingSource(keys)); }

        public void AddDefaultBinding(InputControlType control) { AddDefaultBinding(new DeviceBindingSource(control)); }

        public void AddDefaultBinding(BindingSource binding)
        {
            if (binding == null || defaultBindings.Contains(binding))
                return;
            defaultBindings.Add(binding);
            AddBinding(binding);
        }

        // False for null or a binding the action already has.
        public bool AddBinding(BindingSource binding)
        {
            if (binding == null || bindings.Contains(binding))
                return false;
            bindings.Add(binding);
            return true;
        }

        public bool InsertBindingAt(int index, BindingSource binding)
        {
            if (binding == null || bindings.Contains(binding))
                return false;
            bindings.Insert(Mathf.Clamp(index, 0, bindings.Count), binding);
            return true;
        }

        public void RemoveBinding(BindingSource binding)
        {
            int index = bindings.IndexOf(binding);
            if (index >= 0)
                bindings.RemoveAt(index);
        }

        internal void ClearBindingsInternal() { bindings.Clear(); }

        internal void ResetBindings()
        {
            bindings.Clear();
            bindings.AddRange(defaultBindings);
        }

        public bool IsListeningForBinding { get; private set; }

        // The next input found (by ListenOptions) replaces the given binding, or is added when it is null or gone.
        public void ListenForBindingReplacing(BindingSource binding)
        {
            foreach (var other in Owner.Actions)
                if (other != this)
                    other.StopListeningForBinding();
            replacing = binding;
            IsListeningForBinding = true;
        }

        public void StopListeningForBinding()
        {
            IsListeningForBinding = false;
            replacing = null;
        }

        // Returns the binding that gave this frame's value, null when none did.
        internal BindingSource Update(InputDevice device, float deltaTime)
        {
            lastValue = value;
            value = 0f;
            BindingSource source = null;
            if (Owner.Enabled)
            {
                foreach (var binding in bindings)
                {
                    float v = binding.GetValue(device);
                    if (Mathf.Abs(v) > Mathf.Abs(value))
                    {
                        value = v;
                        source = binding;
                    }
                }
            }
            wasRepeated = false;
            if (value != 0f && lastValue == 0f)
            {
                holdTime = 0.0;
                nextRepeatTime = FirstRepeatDelay;
            }
            else if (value != 0f)
            {
                holdTime += deltaTime;
                if (holdTime + 1e-4 >= nextRepeatTime)
                {
                    wasRepeated = true;
                    nextRepeatTime += Math.Max(RepeatDelay, 1e-3f);
                }
            }
            return source;
        }

        internal void Listen(InputDevice device)
        {
            var options = ListenOptions;
            var binding = Detect(options, device);
            if (binding == null)
                return;
            if (options.OnBindingFound != null && !options.OnBindingFound(this, binding))
                return;
            if (!IsListeningForBinding)
                return;
            var rejection = BindingSourceRejectionType.None;
            if (bindings.Contains(binding) && (binding != replacing || options.RejectRedundantBindings))
                rejection = BindingSourceRejectionType.DuplicateBindingOnAction;
            else if (!options.AllowDuplicateBindingsPerSet)
                foreach (var other in Owner.Actions)
                    if (other != this && other.bindings.Contains(binding))
                        rejection = BindingSourceRejectionType.DuplicateBindingOnActionSet;
            if (rejection != BindingSourceRejectionType.None)
            {
                if (options.OnBindingRejected != null)
                    options.OnBindingRejected(this, binding, rejection);
                return;
            }
            int index = replacing == null ? -1 : bindings.IndexOf(replacing);
            StopListeningForBinding();
            if (index >= 0)
                bindings[index] = binding;
            else
                bindings.Add(binding);
            if (options.OnBindingAdded != null)
                options.OnBindingAdded(this, binding);
        }

        // The input that went down this frame, as the options allow: keys, mouse buttons, the scroll wheel,
        // then the controls of a known device (or, with IncludeUnknownControllers, of an unknown one).
        static BindingSource Detect(BindingListenOptions options, InputDevice device)
        {
            if (options.IncludeKeys)
            {
                var combo = KeyInfo.Detect(options.IncludeModifiersAsFirstClassKeys);
                if (combo.HasValue)
                    return new KeyBindingSource(combo.Value);
            }
            if (options.IncludeMouseButtons)
                for (var m = Mouse.LeftButton; m <= Mouse.Button7; m++)
                {
                    int button = MouseBindingSource.ButtonIndex(m);
                    if (button >= 0 && Input.GetMouseButtonDown(button))
                        return new MouseBindingSource(m);
                }
            if (options.IncludeMouseScrollWheel)
            {
                float scroll = Input.GetAxisRaw("Mouse ScrollWheel");
                if (scroll != 0f)
                    return new MouseBindingSource(scroll > 0f ? Mouse.PositiveScrollWheel : Mouse.NegativeScrollWheel);
            }
            if (device == null)
                return null;
            bool unknown = device.DeviceStyle == InputDeviceStyle.Unknown;
            if (unknown ? !options.IncludeUnknownControllers : !options.IncludeControllers)
                return null;
            foreach (var control in device.Controls)
                if (control.WasPressed)
                    return unknown ? (BindingSource)new UnknownDeviceBindingSource(control.Target) : new DeviceBindingSource(control.Target);
            return null;
        }
    }

    // X is positive minus negative X action, Y likewise.
    public class PlayerTwoAxisAction : TwoAxisInputControl
    {
        readonly PlayerAction negativeX, positiveX, negativeY, positiveY;

        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            this.negativeX = negativeX;
            this.positiveX = positiveX;
            this.negativeY = negativeY;
            this.positiveY = positiveY;
        }

        internal void Update()
        {
            UpdateWithAxes(positiveX.CurrentValue - negativeX.CurrentValue, positiveY.CurrentValue - negativeY.CurrentValue);
        }
    }
}
