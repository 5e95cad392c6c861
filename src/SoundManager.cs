/*
 * Scene-wide audio helper reached through a lazily found static instance. Three methods map a
 * dungeon culture to a culture-prefixed sound name and play it unpositioned. The other two set the
 * dialogue group's volume and play a selector sound. No sound handles are kept, so nothing here
 * can stop what it starts.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Cached reference, filled on first access to Instance rather than in Awake.
    /// </summary>
    private static SoundManager _instance;

    public static SoundManager Instance {
        get {
            // Unity's overloaded equality treats a destroyed component as null, so a destroyed
            // cached instance also triggers a new scene search. If no SoundManager exists, the
            // getter returns null and searches again on every access.
            if(_instance == null) 
            {
                _instance = FindObjectOfType<SoundManager>();
            }
            return _instance;
        }
    }

    public void PlayNormalDoorClosing(ItemMaster.Culture culture)
    {
        // Golem, Forest and Desert keep their own prefix while Tech maps to tesla; for example,
        // Desert plays desert_dungeon_normal_door_closing. Any other culture value matches no case
        // and plays nothing.
        switch(culture)
        {
            case ItemMaster.Culture.Golem:
                MasterAudio.PlaySound("golem_dungeon_normal_door_closing");
                break;
            case ItemMaster.Culture.Forest:
                MasterAudio.PlaySound("forest_dungeon_normal_door_closing");
                break;
            case ItemMaster.Culture.Desert:
                MasterAudio.PlaySound("desert_dungeon_normal_door_closing");
                break;
            case ItemMaster.Culture.Tech:
                MasterAudio.PlaySound("tesla_dungeon_normal_door_closing");
                break;
        }
    }
    public void PlayBossDoorClosing(ItemMaster.Culture culture)
    {
        // Uses the same culture-to-prefix mapping as the normal door, with the boss_door_closing
        // suffix.
        switch(culture)
        {
            case ItemMaster.Culture.Golem:
                MasterAudio.PlaySound("golem_dungeon_boss_door_closing");
                break;
            case ItemMaster.Culture.Forest:
                MasterAudio.PlaySound("forest_dungeon_boss_door_closing");
                break;
            case ItemMaster.Culture.Desert:
                MasterAudio.PlaySound("desert_dungeon_boss_door_closing");
                break;
            case ItemMaster.Culture.Tech:
                MasterAudio.PlaySound("tesla_dungeon_boss_door_closing");
                break;
        }
    }   
    public void PlayFallingFloor(ItemMaster.Culture culture)
    {
        switch(culture)
        {
            case ItemMaster.Culture.Golem:
                MasterAudio.PlaySound("golem_dungeon_fallingfloor");
                break;
            case ItemMaster.Culture.Forest:
                MasterAudio.PlaySound("forest_dungeon_fallingfloor");
                break;
            case ItemMaster.Culture.Desert:
                MasterAudio.PlaySound("desert_dungeon_fallingfloor");
                break;
            case ItemMaster.Culture.Tech:
                MasterAudio.PlaySound("tesla_dungeon_fallingfloor");
                break;
        }
    }
    public void SetDialogueVolume(float vol)
    {
        // Sets the volume of the whole MasterAudio group, which affects every sound in it rather
        // than one playing instance.
        MasterAudio.SetGroupVolume("gui_citizen_dialogue", vol);
    }

    public void PlayUIMovement()
    {
        MasterAudio.PlaySound("gui_selector_movement");
    }
}
