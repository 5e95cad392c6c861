/*
 * Empty message; on receiving it the helper clears its fighting flag, ending Fight.
 */
using UnityEngine;

public class StopFighting : AgentSystemMessage 
{

}
