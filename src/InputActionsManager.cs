/*
 * Holds the single gameplay action set as a ScriptableObject reached through Instance, which
 * reuses any loaded InputActionsManager or else creates one and calls Init. Init builds the
 * HeroMerchantActions set, sets listen options and adds default bindings. It also hooks
 * active-device changes so the left-stick dead zones come from Constants. SetDefaultBindings
 * installs the callbacks used when an action listens for a new binding, where Escape cancels
 * listening instead of being bound.
 */
using UnityEngine;
using InControl;

public class InputActionsManager : ScriptableObject
{
	/// <summary>
	/// Unity's overloaded bool check below treats a destroyed object as missing, so a destroyed
	/// instance is looked up or created again.
	/// </summary>
	private static InputActionsManager _instance;

	public HeroMerchantActions actions;

	public static InputActionsManager Instance
	{
		get {
			if (!_instance) {
				// FindObjectsOfTypeAll also returns loaded assets and inactive objects. The first
				// match is taken, and Init is not called on an instance found this way.
				InputActionsManager[] results = Resources.FindObjectsOfTypeAll<InputActionsManager>() ;
				if (results.Length > 0) {
					_instance = results[0] ;
				}
			}
			if (!_instance) {
				// Only a newly created instance is initialised here, so this is the path that sets
				// up actions.
				_instance = ScriptableObject.CreateInstance<InputActionsManager>() ;
				_instance.Init() ;
			}
			return _instance;
		}
	}

	// =================================================================================================================
	// INITIALIZATION
	// =================================================================================================================

	public void Init()
	{
		// Each call replaces the action set, and the device-changed subscription below is added
		// again on every call.
		actions = new HeroMerchantActions();

		actions.ListenOptions.IncludeControllers = true;
		actions.ListenOptions.IncludeKeys = true;
		actions.ListenOptions.IncludeMouseButtons = true;
	
		SetDefaultBindings();
		// SetDefaultBindings has already applied the dead zones to the current device, so this
		// subscription covers later device switches.
		InputManager.OnActiveDeviceChanged += InputManager_OnActiveDeviceChanged;

		// Once Action1 is held 0.2 seconds it repeats every 0.1 seconds, so a 0.35-second hold
		// repeats at 0.2 and 0.3.
		actions.Action1.FirstRepeatDelay = 0.2f;
		actions.Action1.RepeatDelay = 0.1f;
	}

	/// <summary>
	/// Only the left stick's dead zones change, and their values are read again from Constants each
	/// time a device becomes active.
	/// </summary>
	void InputManager_OnActiveDeviceChanged( InputDevice device )
	{
		device.LeftStick.LowerDeadZone = Constants.GetFloat("lowerDeadZone");
        device.LeftStick.UpperDeadZone = Constants.GetFloat("upperDeadZone");
	}

	/// <summary>
	/// Unity calls this when the ScriptableObject is destroyed, and it tears down the action set
	/// that Init created.
	/// </summary>
	void OnDestroy()
	{
		actions.Destroy();
	}

	// =================================================================================================================
	// INPUTS
	// =================================================================================================================

	void SetDefaultBindings()
	{
	    // Applies the dead zones to the device that is active now, since the change event only
	    // covers later switches.
	    InputManager_OnActiveDeviceChanged( InputManager.ActiveDevice );
		// Inputs for keyboard
		
		actions.LeftStickUp.AddDefaultBinding( Key.W );
		actions.LeftStickUp.AddDefaultBinding(InputControlType.DPadUp);
		actions.LeftStickUp.AddDefaultBinding(InputControlType.LeftStickUp);

		actions.LeftStickDown.AddDefaultBinding( Key.S );
		actions.LeftStickDown.AddDefaultBinding( InputControlType.DPadDown );
		actions.LeftStickDown.AddDefaultBinding(InputControlType.LeftStickDown);

		actions.LeftStickRight.AddDefaultBinding( Key.D );
		actions.LeftStickRight.AddDefaultBinding( InputControlType.DPadRight );
		actions.LeftStickRight.AddDefaultBinding(InputControlType.LeftStickRight);

		actions.LeftStickLeft.AddDefaultBinding( Key.A );
		actions.LeftStickLeft.AddDefaultBinding( InputControlType.DPadLeft );
		actions.LeftStickLeft.AddDefaultBinding( InputControlType.LeftStickLeft );

		// In this set the arrow keys drive the right stick, while the left stick and DPad use W,
		// S, A and D.
		actions.RightStickUp.AddDefaultBinding( Key.UpArrow );
        actions.RightStickUp.AddDefaultBinding( InputControlType.RightStickUp );
        actions.RightStickUp.AddDefaultBinding( InputControlType.TouchPadYAxis );

		actions.RightStickDown.AddDefaultBinding( Key.DownArrow );
        actions.RightStickDown.AddDefaultBinding( InputControlType.RightStickDown );
        actions.RightStickDown.AddDefaultBinding( InputControlType.TouchPadYAxis );

		actions.RightStickRight.AddDefaultBinding( Key.RightArrow );
        actions.RightStickRight.AddDefaultBinding( InputControlType.RightStickRight );
        actions.RightStickRight.AddDefaultBinding( InputControlType.TouchPadXAxis );

		actions.RightStickLeft.AddDefaultBinding( Key.LeftArrow );
        actions.RightStickLeft.AddDefaultBinding( InputControlType.RightStickLeft );
        actions.RightStickLeft.AddDefaultBinding( InputControlType.TouchPadXAxis );

		actions.ButtonRightStick.AddDefaultBinding( InputControlType.RightStickButton );
		actions.ButtonLeftStick.AddDefaultBinding( InputControlType.LeftStickButton );

		// The DPad directions share W, S, A, D and the left stick with the LeftStick directions,
		// so those inputs move both two-axis actions.
		actions.DPadUp.AddDefaultBinding( Key.W );
		actions.DPadUp.AddDefaultBinding( InputControlType.LeftStickUp );

		actions.DPadDown.AddDefaultBinding( Key.S );
		actions.DPadDown.AddDefaultBinding( InputControlType.LeftStickDown );

		actions.DPadRight.AddDefaultBinding( Key.D );
		actions.DPadRight.AddDefaultBinding( InputControlType.LeftStickRight );

		actions.DPadLeft.AddDefaultBinding( Key.A );
		actions.DPadLeft.AddDefaultBinding( InputControlType.LeftStickLeft );

        actions.Action1.AddDefaultBinding( Key.J );
        actions.Action1.AddDefaultBinding( InputControlType.Action1 );

        actions.Action2.AddDefaultBinding( Key.L );
        actions.Action2.AddDefaultBinding( InputControlType.Action2 );

        actions.Action3.AddDefaultBinding( Key.K );
        actions.Action3.AddDefaultBinding( InputControlType.Action3 );

        actions.Action4.AddDefaultBinding( Key.I );
        actions.Action4.AddDefaultBinding( InputControlType.Action4 );

        actions.ButtonLeftStick.AddDefaultBinding( Key.R );

        actions.ButtonRightStick.AddDefaultBinding( new Key[]{} );
		actions.ButtonRightStick.AddDefaultBinding( new Key[]{} );

		actions.LeftBumper.AddDefaultBinding( Key.Z );
        actions.LeftBumper.AddDefaultBinding( InputControlType.LeftBumper );

        actions.RightBumper.AddDefaultBinding( Key.C );
        actions.RightBumper.AddDefaultBinding( InputControlType.RightBumper );

        actions.LeftTrigger.AddDefaultBinding( Key.Space );
        actions.LeftTrigger.AddDefaultBinding( InputControlType.LeftTrigger );

        actions.RightTrigger.AddDefaultBinding( Key.E );
        actions.RightTrigger.AddDefaultBinding( InputControlType.RightTrigger );

        actions.ButtonSelect.AddDefaultBinding( Key.M );
		actions.ButtonSelect.AddDefaultBinding(InputControlType.Select);
        actions.ButtonSelect.AddDefaultBinding( InputControlType.Back );
		actions.ButtonSelect.AddDefaultBinding(InputControlType.TouchPadButton);
		actions.ButtonSelect.AddDefaultBinding(InputControlType.View);
		actions.ButtonSelect.AddDefaultBinding(InputControlType.Minus);

		actions.ButtonStart.AddDefaultBinding(Key.Escape);
		actions.ButtonStart.AddDefaultBinding(Key.P);
		actions.ButtonStart.AddDefaultBinding(InputControlType.Start);
		actions.ButtonStart.AddDefaultBinding(InputControlType.Pause);
		actions.ButtonStart.AddDefaultBinding(InputControlType.Options);
		actions.ButtonStart.AddDefaultBinding(InputControlType.Menu);
		actions.ButtonStart.AddDefaultBinding(InputControlType.Plus);
		
		
		//
		// Listening
		//

		actions.ListenOptions.IncludeUnknownControllers = true;
		
		// Called for each input found while an action listens for a new binding. Pressing Escape
		// stops listening and returns false so Escape is not bound, and any other input returns
		// true to accept it.
		actions.ListenOptions.OnBindingFound = (action, binding) => {
			if (binding == new KeyBindingSource( Key.Escape )) {
				action.StopListeningForBinding();
				return false;
			}
			return true;
		};

		// Uses += so each call to SetDefaultBindings adds another logger, while OnBindingFound
		// above is replaced by assignment.
		actions.ListenOptions.OnBindingAdded += (action, binding) => {
			Debug.Log( "Binding added... " + binding.DeviceName + ": " + binding.Name );
		};

		actions.ListenOptions.OnBindingRejected += (action, binding, reason) => {
			Debug.Log( "Binding rejected... " + reason );
		};
	}

}
