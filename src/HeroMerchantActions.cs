/*
 * Declares an InControl action set for gameplay input with the same action layout as the menu set.
 * The constructor only creates the named actions and the three two-axis groups. No bindings or
 * repeat timing are set here; InputActionsManager.Init adds them after it constructs the set.
 */
using System;
using InControl;


[Serializable]
public class HeroMerchantActions : PlayerActionSet
{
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

	public PlayerTwoAxisAction LeftStick;
	public PlayerTwoAxisAction RightStick;
	public PlayerTwoAxisAction DPad;

	public PlayerAction Submit;

	public HeroMerchantActions() 
	{
		LeftStickUp = CreatePlayerAction( "LeftStickUp" );
		LeftStickDown = CreatePlayerAction( "LeftStickDown" );
		LeftStickRight = CreatePlayerAction( "LeftStickRight" );
		LeftStickLeft = CreatePlayerAction( "LeftStickLeft" );

		RightStickUp = CreatePlayerAction( "RightStickUp" );
		RightStickDown = CreatePlayerAction( "RightStickDown" );
		RightStickRight = CreatePlayerAction( "RightStickRight" );
		RightStickLeft = CreatePlayerAction( "RightStickLeft" );

		DPadUp = CreatePlayerAction( "DPadUp" );
		DPadDown = CreatePlayerAction( "DPadDown" );
		DPadRight = CreatePlayerAction( "DPadRight" );
		DPadLeft = CreatePlayerAction( "DPadLeft" );

		Action1 = CreatePlayerAction( "Action1" );
		Action2 = CreatePlayerAction( "Action2" );
		Action3 = CreatePlayerAction( "Action3" );
		Action4 = CreatePlayerAction( "Action4" );

		ButtonLeftStick = CreatePlayerAction( "LeftStick" );
		ButtonRightStick = CreatePlayerAction( "RightStick" );

		LeftBumper = CreatePlayerAction( "LeftBumper" );
		RightBumper = CreatePlayerAction( "RightBumper" );

		LeftTrigger = CreatePlayerAction( "LeftTrigger" );
		RightTrigger = CreatePlayerAction( "RightTrigger" );

		ButtonSelect = CreatePlayerAction( "Select" );
		ButtonStart = CreatePlayerAction( "Start" );

		// Unlike the menu set, Submit here is a separate named action rather than a reference to
		// Action1.
		Submit = CreatePlayerAction( "Submit" );

		// These are built after the directional actions exist, with arguments in the order
		// negative X, positive X, negative Y, positive Y. So LeftStickLeft alone at full press
		// gives X = −1 and LeftStickUp alone gives Y = +1.
		LeftStick = CreateTwoAxisPlayerAction( LeftStickLeft, LeftStickRight, LeftStickDown, LeftStickUp );
		RightStick = CreateTwoAxisPlayerAction( RightStickLeft, RightStickRight, RightStickDown, RightStickUp );
		DPad = CreateTwoAxisPlayerAction( DPadLeft, DPadRight, DPadDown, DPadUp );

	}
}
