/*
 * Empty message the helper sends to a thief it reaches while pursuing.
 */
using UnityEngine;

public class ThiefCaughtByHelperMessage : AgentSystemMessage 
{

}
