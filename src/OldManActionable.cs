/// <summary>
/// Offers only an instant talk action with a localized label; the long-press action has empty text
/// and always reports blocked.
/// </summary>
public class OldManActionable : IActionable
{

    public string GetInstantActionText()
    {
        return EvsaLin.Languages.I2.Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsInstantActionBlocked()
    {
        return false;
    }

    public bool IsLongPressedActionBlocked()
    {
        return true;
    }
}
