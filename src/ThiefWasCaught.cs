/*
 * Message naming a caught thief; the helper moves it to its caught list.
 */
using UnityEngine;

public class ThiefWasCaught : AgentSystemMessage 
{
	public Thief thief;
}
