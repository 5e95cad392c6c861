using UnityEngine;

/// <summary>
/// Look of one notebook culture tab: the culture's name term (read as "GUI/" + cultureName), its two
/// ornaments and the page colour.
/// </summary>
public class NotebookTabInfo : ScriptableObject
{
    public string cultureName;
    public Sprite ornament1;
    public Sprite ornament2;
    public Color backgroundColor = Color.white;
}
