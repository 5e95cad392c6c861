/*
 * Holds the integer given at construction, passed as an agent-system message.
 */
using UnityEngine;

public class AdvanceInQueueMessage : AgentSystemMessage
{
    public int nextPosition;

    public AdvanceInQueueMessage(int position)
    {
        nextPosition = position;
    }
}
