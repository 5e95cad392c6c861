// Stands in for InControl's InputManager: the attached devices and device managers, the active device (a
// device named "None" while no pad has been used), the device events, and the once-a-frame update of devices
// and player action sets, run by a hidden DontDestroyOnLoad object or by the first read in a frame.
// Also Logger. Its static state is cleared on EngineLoop.Resetting.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    /// <summary>
    /// Keeps the devices sorted by SortOrder, one manager per manager type and the attached action
    /// sets, and updates them in Sync at most once per frame, run by the hidden updater's Update or
    /// by the first ActiveDevice read of a frame. A device with new input becomes active only while
    /// the active one has none; detaching the active device falls back to a device named "None".
    /// Resetting clears every list and handler.
    /// </summary>
    public static class InputManager
    {
        static readonly List<InputDevice> devices = new List<InputDevice>();
        static readonly List<InputDeviceManager> deviceManagers = new List<InputDeviceManager>();
        static readonly List<PlayerActionSet> actionSets = new List<PlayerActionSet>();
        static InputDevice activeDevice;
        static InControlUpdater updater;
        static int lastFrame = -1;
        static ulong updateTick;

        public static event Action<InputDevice> OnDeviceDetached;
        public static event Action<InputDevice> OnActiveDeviceChanged;

        static InputManager()
        {
            EngineLoop.Resetting += ResetState;
            ResetState();
        }

        internal static InputDevice NullDevice { get; private set; }

        public static InputDevice ActiveDevice { get { Sync(); return activeDevice; } }

        // Makes the updater.
        public static bool SetupInternal()
        {
            EnsureUpdater();
            return true;
        }

        public static void AddDeviceManager<T>() where T : InputDeviceManager, new()
        {
            if (deviceManagers.Exists(m => m is T))
                return;
            deviceManagers.Add(new T());
        }

        public static void AttachDevice(InputDevice device)
        {
            if (device == null || devices.Contains(device))
                return;
            devices.Add(device);
            devices.Sort((a, b) => a.SortOrder.CompareTo(b.SortOrder));
        }

        public static void DetachDevice(InputDevice device)
        {
            if (!devices.Remove(device))
                return;
            if (OnDeviceDetached != null)
                OnDeviceDetached(device);
            if (activeDevice == device)
                SetActiveDevice(NullDevice);
        }

        internal static void AttachPlayerActionSet(PlayerActionSet set)
        {
            EnsureUpdater();
            if (!actionSets.Contains(set))
                actionSets.Add(set);
        }

        internal static void DetachPlayerActionSet(PlayerActionSet set) { actionSets.Remove(set); }

        static void SetActiveDevice(InputDevice device)
        {
            activeDevice = device;
            if (OnActiveDeviceChanged != null)
                OnActiveDeviceChanged(device);
        }

        static void EnsureUpdater()
        {
            if (updater != null)
                return;
            updater = Updaters.Make<InControlUpdater>("InControl");
        }

        // Once per frame: device managers, devices, the active device (the first device with new input),
        // then the action sets.
        internal static void Sync()
        {
            EnsureUpdater();
            if (Time.frameCount == lastFrame)
                return;
            lastFrame = Time.frameCount;
            updateTick++;
            float deltaTime = Time.unscaledDeltaTime;
            foreach (var manager in deviceManagers.ToArray())
                manager.Update(updateTick, deltaTime);
            foreach (var device in devices.ToArray())
                device.Update(updateTick, deltaTime);
            var used = devices.Find(d => d.HadInput);
            if (used != null && used != activeDevice && !activeDevice.HadInput)
                SetActiveDevice(used);
            foreach (var set in actionSets.ToArray())
                set.Update(updateTick, deltaTime);
        }

        static void ResetState()
        {
            foreach (var manager in deviceManagers)
                manager.Destroy();
            deviceManagers.Clear();
            devices.Clear();
            actionSets.Clear();
            OnDeviceDetached = null;
            OnActiveDeviceChanged = null;
            NullDevice = new InputDevice("None");
            activeDevice = NullDevice;
            updater = null;
            lastFrame = -1;
            updateTick = 0;
        }
    }

    internal sealed class InControlUpdater : MonoBehaviour
    {
        void Update() { InputManager.Sync(); }
    }

    public static class Logger
    {
        public static void LogError(string text) { Debug.LogError(text); }
    }
}
