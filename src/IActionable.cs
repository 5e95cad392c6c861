/// <summary>
/// An object the hero can act on through an ActionTrigger: the texts of its instant and
/// long-pressed actions for the prompt, and whether each action is blocked right now.
/// </summary>
public interface IActionable
{
    string GetInstantActionText();

    string GetLongPressedActionText();

    bool IsInstantActionBlocked();

    bool IsLongPressedActionBlocked();
}
