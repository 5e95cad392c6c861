/*
 * Plays the wood mimic's wake, bite and slam sounds through MasterAudio, one public method per
 * sound group.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundsWoodMimic : MonoBehaviour
{
    
    public void PlayWoodMimicWake()
    {
        MasterAudio.PlaySound("dungeon_mimic_wood_wake");
    }

    public void PlayWoodMimicBite()
    {
        MasterAudio.PlaySound("dungeon_mimic_wood_bite");
    }

    public void PlayWoodMimicSlam()
    {
        MasterAudio.PlaySound("dungeon_mimic_wood_slam");
    }
}
