/*
 * Empty message that ThiefCatcher sends to its parent thief when catching it.
 */
using UnityEngine;

public class ThiefCaughtByWillMessage : AgentSystemMessage 
{

}
