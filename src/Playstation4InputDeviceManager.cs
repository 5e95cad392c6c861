/*
 * Registers and tracks PS4 controller devices for InControl. The constructor creates the devices
 * and runs UpdateInternal once. Each Update then compares every device's IsConnected with the
 * state saved in deviceConnected and attaches or detaches the device through InputManager when the
 * two differ. Enable adds this manager only when the app runs on the PS4 platform.
 */
using System.Collections.Generic;
using UnityEngine;
using InControl;


// @cond nodoc
public class Playstation4InputDeviceManager : InputDeviceManager
{
    // PS4 supports 4 players.
    const int k_MaxDevices = 4;

    /// <summary>
    /// Holds the last seen connection state per slot, all false at the start. A device therefore
    /// counts as newly connected only when its IsConnected first turns true.
    /// </summary>
    bool[] deviceConnected = new bool[ k_MaxDevices ];

    public Playstation4InputDeviceManager()
    {
        for (int i = 0; i <= k_MaxDevices; i++) {
            devices.Add( new Playstation4InputDevice( i ) );
        }
        UpdateInternal( 0, 0.0f );
    }
        
    void UpdateInternal(ulong updateTick, float deltaTime)
    {
        for (int i = 0; i < k_MaxDevices; i++) {
            var device = devices[ i ] as Playstation4InputDevice;
            // Only a change triggers attach or detach, so a device is not attached twice for one
            // connection.
            if (device.IsConnected != deviceConnected[ i ]) {
                if (device.IsConnected) {
                    InputManager.AttachDevice( device );
                } else {
                    InputManager.DetachDevice( device );
                }
                deviceConnected[ i ] = device.IsConnected;
            }
        }
    }


    public override void Update(ulong updateTick, float deltaTime)
    {
        UpdateInternal( updateTick, deltaTime );
    }


    public override void Destroy()
    {
    }


    public static bool CheckPlatformSupport(ICollection<string> errors)
    {
        // Support is decided by the running platform alone.
        if (Application.platform != RuntimePlatform.PS4)
        {
            return false;
        }
        return true;
    }

    internal static bool Enable()
    {
        var errors = new List<string>();
        if (CheckPlatformSupport( errors ))
        {
            // InputManager creates and owns the manager instance.
            InputManager.AddDeviceManager<Playstation4InputDeviceManager>();
			return true;
        }
        else
        {
            foreach (var error in errors)
                InControl.Logger.LogError( error );
            return false;
        }
    }
}
// @endcond
