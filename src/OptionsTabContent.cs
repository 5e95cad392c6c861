using UnityEngine;

/// <summary>
/// One tab of the options panel. Select shows the stored values when the tab opens, Load applies them after
/// new options data has been read, and Save stores the tab's values in OptionsManager.
/// </summary>
public abstract class OptionsTabContent : MonoBehaviour
{
    public abstract void Select();

    public abstract void Load();

    public abstract void Save();
}
