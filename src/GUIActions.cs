/*
 * Builds one InControl action set for menu navigation. The constructor creates a named action for
 * each gamepad control and groups the stick and D-pad directions into three two-axis actions. It
 * then sets key repeat on Action1 and ends by calling SetDefaultBindings. The bindings map each
 * action to keyboard keys and controller controls, and several inputs feed more than one action,
 * so the W key moves both LeftStick and DPad. Submit is not a separate action but a second
 * reference to Action1.
 */
using System;
using InControl;


[Serializable]
public class GUIActions : PlayerActionSet
{
	/// <summary>
	/// Each directional action is one half of an axis, and the two-axis fields below read four of
	/// them together.
	/// </summary>
	public PlayerAction LeftStickUp;
	public PlayerAction LeftStickDown;
	public PlayerAction LeftStickRight;
	public PlayerAction LeftStickLeft;

	public PlayerAction RightStickUp;
	public PlayerAction RightStickDown;
	public PlayerAction RightStickRight;
	public PlayerAction RightStickLeft;

	public PlayerAction DPadUp;
	public PlayerAction DPadDown;
	public PlayerAction DPadRight;
	public PlayerAction DPadLeft;

	public PlayerAction Action1;
	public PlayerAction Action2;
	public PlayerAction Action3;
	public PlayerAction Action4;

	public PlayerAction ButtonLeftStick;
	public PlayerAction ButtonRightStick;

	public PlayerAction LeftBumper;
	public PlayerAction RightBumper;

	public PlayerAction LeftTrigger;
	public PlayerAction RightTrigger;

	public PlayerAction ButtonSelect;
	public PlayerAction ButtonStart;

	/// <summary>
	/// These combine the four directional actions of the same group and have no bindings of their
	/// own; they read whatever the directional actions are bound to.
	/// </summary>
	public PlayerTwoAxisAction LeftStick;
	public PlayerTwoAxisAction RightStick;
	public PlayerTwoAxisAction DPad;

	/// <summary>
	/// Set to the same object as Action1 in the constructor, so it has no separate name, state or
	/// bindings.
	/// </summary>
	public PlayerAction Submit;

	/// <summary>
	/// The order is creation, grouping, repeat timing, then bindings, because actions must exist
	/// before the two-axis actions combine them and before SetDefaultBindings adds bindings to
	/// them.
	/// </summary>
	public GUIActions() {
		LeftStickUp = CreatePlayerAction("LeftStickUp");
		LeftStickDown = CreatePlayerAction("LeftStickDown");
		LeftStickRight = CreatePlayerAction("LeftStickRight");
		LeftStickLeft = CreatePlayerAction("LeftStickLeft");

		RightStickUp = CreatePlayerAction("RightStickUp");
		RightStickDown = CreatePlayerAction("RightStickDown");
		RightStickRight = CreatePlayerAction("RightStickRight");
		RightStickLeft = CreatePlayerAction("RightStickLeft");

		DPadUp = CreatePlayerAction("DPadUp");
		DPadDown = CreatePlayerAction("DPadDown");
		DPadRight = CreatePlayerAction("DPadRight");
		DPadLeft = CreatePlayerAction("DPadLeft");

		Action1 = CreatePlayerAction("Action1");
		Action2 = CreatePlayerAction("Action2");
		Action3 = CreatePlayerAction("Action3");
		Action4 = CreatePlayerAction("Action4");

		// The string is the action's name within the set, so the button on the left stick is named
		// LeftStick, while the field LeftStick holds the two-axis action.
		ButtonLeftStick = CreatePlayerAction("LeftStick");
		ButtonRightStick = CreatePlayerAction("RightStick");

		LeftBumper = CreatePlayerAction("LeftBumper");
		RightBumper = CreatePlayerAction("RightBumper");

		LeftTrigger = CreatePlayerAction("LeftTrigger");
		RightTrigger = CreatePlayerAction("RightTrigger");

		ButtonSelect = CreatePlayerAction("Select");
		ButtonStart = CreatePlayerAction("Start");

		// This aliases Action1 instead of creating a new action, so every binding later added
		// through Submit is added to Action1.
		Submit = Action1;

		// The arguments go negative X, positive X, negative Y, positive Y. Holding only
		// LeftStickRight at full press gives X = +1, only LeftStickLeft gives X = −1, and both at
		// full press cancel to 0.
		LeftStick = CreateTwoAxisPlayerAction(LeftStickLeft, LeftStickRight, LeftStickDown, LeftStickUp);
		RightStick = CreateTwoAxisPlayerAction(RightStickLeft, RightStickRight, RightStickDown, RightStickUp);
		DPad = CreateTwoAxisPlayerAction(DPadLeft, DPadRight, DPadDown, DPadUp);

		// After Action1 has been held 0.2 seconds it repeats every 0.1 seconds, so a 0.45-second
		// hold repeats at 0.2, 0.3 and 0.4.
		Action1.FirstRepeatDelay = 0.2f;
		Action1.RepeatDelay = 0.1f;

		SetDefaultBindings();
	}

	/// <summary>
	/// Called from the constructor once every action and two-axis group exists, and it only adds
	/// default bindings to those actions.
	/// </summary>
	public void SetDefaultBindings()
	{
		// Inputs for keyboard
		LeftStickUp.AddDefaultBinding( Key.W );
		LeftStickUp.AddDefaultBinding( Key.UpArrow );
		LeftStickUp.AddDefaultBinding(InputControlType.LeftStickUp);

		LeftStickDown.AddDefaultBinding( Key.S );
		LeftStickDown.AddDefaultBinding( Key.DownArrow );
		LeftStickDown.AddDefaultBinding(InputControlType.LeftStickDown);

		LeftStickRight.AddDefaultBinding( Key.D );
		LeftStickRight.AddDefaultBinding( Key.RightArrow );
		LeftStickRight.AddDefaultBinding(InputControlType.LeftStickRight);

		LeftStickLeft.AddDefaultBinding( Key.A );
		LeftStickLeft.AddDefaultBinding( Key.LeftArrow );
		LeftStickLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
		// The D-pad also drives the LeftStick directions, so either the stick or the D-pad moves
		// the LeftStick two-axis action.
		LeftStickLeft.AddDefaultBinding(InputControlType.DPadLeft);
		LeftStickRight.AddDefaultBinding(InputControlType.DPadRight);
		LeftStickUp.AddDefaultBinding(InputControlType.DPadUp);
		LeftStickDown.AddDefaultBinding(InputControlType.DPadDown);

		RightStickUp.AddDefaultBinding(Key.PageUp);
        RightStickUp.AddDefaultBinding(InputControlType.RightStickUp);
        RightStickUp.AddDefaultBinding(InputControlType.TouchPadYAxis);

		RightStickDown.AddDefaultBinding(Key.PageDown);
        RightStickDown.AddDefaultBinding(InputControlType.RightStickDown);
        RightStickDown.AddDefaultBinding(InputControlType.TouchPadYAxis);

		RightStickRight.AddDefaultBinding(Key.PageDown);
        RightStickRight.AddDefaultBinding(InputControlType.RightStickRight);
        RightStickRight.AddDefaultBinding(InputControlType.TouchPadXAxis);

		RightStickLeft.AddDefaultBinding(Key.PageUp);
        RightStickLeft.AddDefaultBinding(InputControlType.RightStickLeft);
        RightStickLeft.AddDefaultBinding(InputControlType.TouchPadXAxis);

		ButtonLeftStick.AddDefaultBinding( InputControlType.LeftStickButton );
		ButtonRightStick.AddDefaultBinding( InputControlType.RightStickButton );

		// The DPad actions take the same keys and left-stick controls as the LeftStick directions,
		// so W, S, A, D, the arrow keys and the left stick move both two-axis actions together.
		DPadUp.AddDefaultBinding( Key.W );
		DPadUp.AddDefaultBinding( Key.UpArrow );
		DPadUp.AddDefaultBinding(InputControlType.LeftStickUp);

		DPadDown.AddDefaultBinding( Key.S );
		DPadDown.AddDefaultBinding( Key.DownArrow );
		DPadDown.AddDefaultBinding(InputControlType.LeftStickDown);

		DPadRight.AddDefaultBinding( Key.D );
		DPadRight.AddDefaultBinding( Key.RightArrow );
		DPadRight.AddDefaultBinding(InputControlType.LeftStickRight);

		DPadLeft.AddDefaultBinding( Key.A );
		DPadLeft.AddDefaultBinding( Key.LeftArrow );
		DPadLeft.AddDefaultBinding(InputControlType.LeftStickLeft);

        Action1.AddDefaultBinding( Key.J );
        Action1.AddDefaultBinding( InputControlType.Action1 );

        Action2.AddDefaultBinding( Key.L );
		Action2.AddDefaultBinding( Key.Backspace );
        Action2.AddDefaultBinding( InputControlType.Action2 );

        Action3.AddDefaultBinding( Key.K );
        Action3.AddDefaultBinding( InputControlType.Action3 );

        Action4.AddDefaultBinding( Key.I );
		Action4.AddDefaultBinding( Key.Escape );
        Action4.AddDefaultBinding( InputControlType.Action4 );

        ButtonLeftStick.AddDefaultBinding( Key.R );

        // Through the alias these bindings go to Action1, so Return and PadEnter also fire Action1
        // and follow its repeat timing.
        Submit.AddDefaultBinding( InputControlType.Action1 );
        Submit.AddDefaultBinding( Key.J );
		Submit.AddDefaultBinding(Key.Return);
		Submit.AddDefaultBinding(Key.PadEnter);

		ButtonRightStick.AddDefaultBinding( new Key[] { } );
		ButtonRightStick.AddDefaultBinding( new Key[] { } );

		LeftBumper.AddDefaultBinding( Key.Z );
        LeftBumper.AddDefaultBinding( InputControlType.LeftBumper );

        RightBumper.AddDefaultBinding( Key.C );
        RightBumper.AddDefaultBinding( InputControlType.RightBumper );

        LeftTrigger.AddDefaultBinding( Key.Q );
        LeftTrigger.AddDefaultBinding( InputControlType.LeftTrigger );

        RightTrigger.AddDefaultBinding( Key.E );
        RightTrigger.AddDefaultBinding( InputControlType.RightTrigger );

        ButtonSelect.AddDefaultBinding( Key.M );
		ButtonSelect.AddDefaultBinding(InputControlType.Select);
        ButtonSelect.AddDefaultBinding( InputControlType.Back );
		ButtonSelect.AddDefaultBinding(InputControlType.TouchPadButton);
		ButtonSelect.AddDefaultBinding(InputControlType.TouchPadButton);
		ButtonSelect.AddDefaultBinding(InputControlType.View);
		ButtonSelect.AddDefaultBinding(InputControlType.Minus);

		// Escape is bound to both Action4 and ButtonStart, so one press of Escape fires both
		// actions.
		ButtonStart.AddDefaultBinding(Key.Escape);
		ButtonStart.AddDefaultBinding(InputControlType.Start);
		ButtonStart.AddDefaultBinding(InputControlType.Pause);
		ButtonStart.AddDefaultBinding(InputControlType.Options);
		ButtonStart.AddDefaultBinding(InputControlType.Menu);
		ButtonStart.AddDefaultBinding(InputControlType.Plus);

}
}
