/*
 * Agent-system message that carries the world position of something horrible that was seen.
 */
using UnityEngine;

public class SeenSomethingHorribleMessage : AgentSystemMessage 
{
	public Vector3 position;
}
