/*
 * Empty agent-system message that carries no data beyond its type.
 */
using UnityEngine;

public class YouAreBeingRobbedMessage : AgentSystemMessage
{

}
