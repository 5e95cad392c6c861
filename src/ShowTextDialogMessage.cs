using UnityEngine;

/// <summary>
/// Tells the agent to show text in its dialog.
/// </summary>
public class ShowTextDialogMessage : AgentSystemMessage
{
    public string text;

    public ShowTextDialogMessage(string txt)
    {
        text = txt;
    }
}
