/*
 * Asset holding the sprites and localization keys the staff panel shows for one staff entry.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptables/GUI/TownboardStaffData", fileName = "Staff")]
public class TownboardStaffData : ScriptableObject
{
    public Sprite spritePortrait;
    public Sprite spritePreview;
    public Sprite spriteIcon;
    public string titleLocKey;
    public string descriptionLocKey;
}
