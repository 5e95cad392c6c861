/*
 * Carries no data, so the message type alone is the signal to receivers.
 */
using UnityEngine;

public class CloseShopMessage : AgentSystemMessage
{

}
