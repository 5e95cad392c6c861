/*
 * Completes the step on any frame where at least one of the actions passed to Init reports
 * WasPressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvsaLin;
using InControl;

public class KeyPressedChecker : TutorialChecker
{
	List<PlayerAction> actions = null;

	static Predicate<PlayerAction> isPressed = ((x)=>
	{
		return x.WasPressed;
	});

	void Update()
	{
		if(actions.Find(isPressed) != null)
		{
			OnCompleted();
		}
	}

	public void Init(params PlayerAction[] t)
	{
		actions = new List<PlayerAction>(t);
	}
}
