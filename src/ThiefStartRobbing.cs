/*
 * Message naming a thief that started robbing; the helper queues it for pursuit.
 */
using UnityEngine;

public class ThiefStartRobbing : AgentSystemMessage 
{
	public Thief thief;
}
