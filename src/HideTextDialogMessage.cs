using UnityEngine;

/// <summary>
/// Carries no data; its type alone tells the agent to hide its dialog.
/// </summary>
public class HideTextDialogMessage : AgentSystemMessage
{

}
