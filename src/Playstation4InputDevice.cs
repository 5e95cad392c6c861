/*
 * Feeds an InControl controller device for one PS4 controller slot from Unity's legacy Input API.
 * The constructor derives a joystick number from the user id and calls CacheNames to cache the
 * KeyCode of each button and the axis name of each analog axis. It then registers the controls
 * InControl will expose. Each Update reads the cached buttons and axes into the matching controls,
 * negates the vertical axes, derives the four D-pad directions from the D-pad axes, and ends with
 * Commit. The enum positions also serve as the button and axis numbers in the cached names, so
 * reordering an enum changes which input each control reads.
 */
using System;
using UnityEngine;
using InControl;


// @cond nodoc
public class Playstation4InputDevice : InputDevice
{
    /// <summary>
    /// A member's position is its joystick button number, so Cross is button 0 and R3 is button 9.
    /// Count sizes the cache array.
    /// </summary>
    enum PS4Button
    {
        Cross,
        Circle,
        Square,
        Triangle,
        LeftShoulder,
        RightShoulder,
        TouchPad,
        Options,
        L3,
        R3,
        Count
    }

    /// <summary>
    /// A member's position is its analog axis number, so RightTrigger reads axis 2 and LeftTrigger
    /// reads axis 7. Count sizes the cache array.
    /// </summary>
    enum PS4Axis
    {
        LeftStickHorizontal,
        LeftStickVertical,
        RightTrigger,
        RightStickHorizontal,
        RightStickVertical,
        DPadHorizontal,
        DPadVertical,
        LeftTrigger,
        Count
    }

    /// <summary>
    /// Both arrays are filled once by CacheNames and indexed by enum value.
    /// </summary>
    KeyCode[] buttonKeyCode;
    string[] axisName;

    /// <summary>
    /// These dead zones go only to the stick, trigger and D-pad controls. Face buttons, shoulder
    /// buttons and the other buttons are added without them.
    /// </summary>
    const float LowerDeadZone = 0.2f;
    const float UpperDeadZone = 0.9f;

    public Playstation4InputDevice(int userId)
        : base("Playstation 4 Controller")
    {
        UserId = userId;
        // Slot 0 reads the Joystick1 names, slot 1 reads the Joystick2 names, and so on.
        JoystickId = userId + 1;
        SortOrder = userId;

        Meta = "Playstation 4 Device #" + userId;

        DeviceClass = InputDeviceClass.Controller;
        DeviceStyle = InputDeviceStyle.PlayStation4;

        // Must run after JoystickId is set, because every cached name embeds it.
        CacheNames();

        AddControl(InputControlType.LeftStickLeft, "Left Stick Left", LowerDeadZone, UpperDeadZone);
        AddControl(InputControlType.LeftStickRight, "Left Stick Right", LowerDeadZone, UpperDeadZone);
        AddControl(InputControlType.LeftStickUp, "Left Stick Up", LowerDeadZone, UpperDeadZone);
        AddControl(InputControlType.LeftStickDown, "Left Stick Down", LowerDeadZone, UpperDeadZone);

        AddControl(InputControlType.RightStickLeft, "Right Stick Left", LowerDeadZone, UpperDeadZone);
        AddControl(InputControlType.RightStickRight, "Right Stick Right", LowerDeadZone, UpperDeadZone);
        AddControl(InputControlType.RightStickUp, "Right Stick Up", LowerDeadZone, UpperDeadZone);
        AddControl(InputControlType.RightStickDown, "Right Stick Down", LowerDeadZone, UpperDeadZone);

        AddControl(InputControlType.LeftTrigger, "Left Trigger", LowerDeadZone, UpperDeadZone);
        AddControl(InputControlType.RightTrigger, "Right Trigger", LowerDeadZone, UpperDeadZone);

        AddControl(InputControlType.DPadUp, "DPad Up", LowerDeadZone, UpperDeadZone);
        AddControl(InputControlType.DPadDown, "DPad Down", LowerDeadZone, UpperDeadZone);
        AddControl(InputControlType.DPadLeft, "DPad Left", LowerDeadZone, UpperDeadZone);
        AddControl(InputControlType.DPadRight, "DPad Right", LowerDeadZone, UpperDeadZone);

        AddControl(InputControlType.DPadX, "DPad X", LowerDeadZone, UpperDeadZone);
        AddControl(InputControlType.DPadY, "DPad Y", LowerDeadZone, UpperDeadZone);

        AddControl(InputControlType.Action1, "Cross");
        AddControl(InputControlType.Action2, "Circle");
        AddControl(InputControlType.Action3, "Square");
        AddControl(InputControlType.Action4, "Triangle");

        AddControl(InputControlType.LeftBumper, "Left Bumper");
        AddControl(InputControlType.RightBumper, "Right Bumper");

        AddControl(InputControlType.LeftStickButton, "Left Stick Button");
        AddControl(InputControlType.RightStickButton, "Right Stick Button");

        AddControl(InputControlType.Share, "Share");
        AddControl(InputControlType.Options, "Options");
        AddControl(InputControlType.TouchPadButton, "Touch Pad Button");
    }


    internal int UserId { get; private set; }

    public int JoystickId { get; private set; }

    public bool IsConnected
    {
        get { return false; }
    }


    public override void Update(ulong updateTick, float deltaTime)
    {
        UpdateWithState( InputControlType.Action1, GetButtonState((int)PS4Button.Cross), updateTick, deltaTime );
		UpdateWithState( InputControlType.Action2, GetButtonState((int)PS4Button.Circle), updateTick, deltaTime );
		UpdateWithState( InputControlType.Action3, GetButtonState((int)PS4Button.Square), updateTick, deltaTime );
		UpdateWithState( InputControlType.Action4, GetButtonState((int)PS4Button.Triangle), updateTick, deltaTime );

        UpdateWithState( InputControlType.LeftBumper, GetButtonState((int)PS4Button.LeftShoulder), updateTick, deltaTime );
        UpdateWithState( InputControlType.RightBumper, GetButtonState((int)PS4Button.RightShoulder), updateTick, deltaTime );

        UpdateWithState( InputControlType.TouchPadButton, GetButtonState((int)PS4Button.TouchPad), updateTick, deltaTime );

        UpdateWithState( InputControlType.LeftStickButton, GetButtonState((int)PS4Button.L3), updateTick, deltaTime );
        UpdateWithState( InputControlType.RightStickButton, GetButtonState((int)PS4Button.R3), updateTick, deltaTime );

        UpdateWithState( InputControlType.Options, GetButtonState((int)PS4Button.Options), updateTick, deltaTime );

        // The raw vertical value is negated before it reaches the stick; the right stick and the
        // D-pad below are treated the same way.
        Vector2 LeftStickVector = new Vector2( GetAnalogValue((int)PS4Axis.LeftStickHorizontal), -GetAnalogValue((int)PS4Axis.LeftStickVertical) );
        UpdateLeftStickWithValue(LeftStickVector, updateTick, deltaTime);

        UpdateWithValue( InputControlType.RightTrigger, GetAnalogValue((int)PS4Axis.RightTrigger), updateTick, deltaTime );

        Vector2 RightStickVector = new Vector2( GetAnalogValue((int)PS4Axis.RightStickHorizontal), -GetAnalogValue((int)PS4Axis.RightStickVertical) );
		UpdateRightStickWithValue( RightStickVector, updateTick, deltaTime );

		// Worked example: a raw D-pad vertical of 1 becomes y = -1, which sets DPadUp and gives
		// DPadY -1. A raw value of 0 sets neither up nor down.
		Vector2 dpadVector = new Vector2( GetAnalogValue((int)PS4Axis.DPadHorizontal), -GetAnalogValue((int)PS4Axis.DPadVertical) );
        UpdateWithState( InputControlType.DPadUp, dpadVector.y < 0.0f, updateTick, deltaTime );
        UpdateWithState( InputControlType.DPadDown, dpadVector.y > 0.0f, updateTick, deltaTime );
        UpdateWithState( InputControlType.DPadLeft, dpadVector.x < 0.0f, updateTick, deltaTime );
        UpdateWithState( InputControlType.DPadRight, dpadVector.x > 0.0f, updateTick, deltaTime );
        UpdateWithValue( InputControlType.DPadX, dpadVector.x, updateTick, deltaTime );
        UpdateWithValue( InputControlType.DPadY, dpadVector.y, updateTick, deltaTime );

		UpdateWithValue( InputControlType.LeftTrigger, GetAnalogValue((int)PS4Axis.LeftTrigger), updateTick, deltaTime );

        // Called after all the controls are written, which applies the whole state for this tick.
        Commit(updateTick, deltaTime);
    }


    bool GetButtonState(int button)
    {
        // Input.GetKey is true for every frame the button is held, not only on the press.
        return Input.GetKey(buttonKeyCode[button]);
    }


    float GetAnalogValue(int button)
    {
        // GetAxisRaw returns the value without smoothing. The name must exist in the project's
        // Input Manager settings.
        return Input.GetAxisRaw( axisName[ button ] );
    }

    public override void Vibrate(float leftMotor, float rightMotor)
    {
    }

    public void ChangeColor(Color32 color)
    {
    }
	
    void CacheButtoKeycode( PS4Button button )
    {
        int i = (int) button;
        // Example: JoystickId 1 and Square (2) give "Joystick1Button2". Enum.Parse throws
        // ArgumentException if no KeyCode member has that name.
        buttonKeyCode[ i ] = (KeyCode) Enum.Parse( typeof(KeyCode), string.Format( "Joystick{0}Button{1}", JoystickId, i ) );
    }

    void CacheAnalogAxisName( PS4Axis axis )
    {
        int i = (int) axis;
        // Example: slot 0's RightTrigger becomes "joystick 1 analog 2".
        axisName[ i ] = string.Format( "joystick {0} analog {1}", JoystickId, i );
    }

    void CacheNames()
    {
        // Sized by Count, so every enum value has a slot.
        buttonKeyCode = new KeyCode[ (int) PS4Button.Count ];
        axisName = new string[ (int) PS4Axis.Count ];

        CacheButtoKeycode( PS4Button.Cross );
        CacheButtoKeycode( PS4Button.Circle );
        CacheButtoKeycode( PS4Button.Square );
        CacheButtoKeycode( PS4Button.Triangle );
        CacheButtoKeycode( PS4Button.LeftShoulder );
        CacheButtoKeycode( PS4Button.RightShoulder );
        CacheButtoKeycode( PS4Button.TouchPad );
        CacheButtoKeycode( PS4Button.Options );
        CacheButtoKeycode( PS4Button.L3 );
        CacheButtoKeycode( PS4Button.R3 );

        CacheAnalogAxisName( PS4Axis.LeftStickHorizontal );
        CacheAnalogAxisName( PS4Axis.LeftStickVertical );
        CacheAnalogAxisName( PS4Axis.RightTrigger );
        CacheAnalogAxisName( PS4Axis.RightStickHorizontal );
        CacheAnalogAxisName( PS4Axis.RightStickVertical );
        CacheAnalogAxisName( PS4Axis.DPadHorizontal );
        CacheAnalogAxisName( PS4Axis.DPadVertical );
        CacheAnalogAxisName( PS4Axis.LeftTrigger );
    }
}
// @endcond
