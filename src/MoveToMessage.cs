using UnityEngine;

/// <summary>
/// Tells the agent to walk to position.
/// </summary>
public class MoveToMessage : AgentSystemMessage
{
    public Vector3 position;

    public MoveToMessage(Vector3 pos)
    {
        position = pos;
    }
}
