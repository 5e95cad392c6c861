/*
 * Plays portal open and close sounds and stops a loop by name.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
public class SoundsEmblemPortal : MonoBehaviour
{
    public void PlayEmblemOpen()
    {   
        // With no hero instance there is no sound. The distance check is strict, so a hero 149
        // units away hears it and one at 150 does not.
        if (HeroMerchant.Instance != null && Vector3.Distance(HeroMerchant.Instance.transform.position, transform.position) < 150) {
            // When a DungeonManager instance exists the sound plays unpositioned; otherwise it
            // plays at this transform.
            if(DungeonManager.Instance){
                MasterAudio.PlaySound("dungeon_general_emblem_portal_open");
            }else{
                MasterAudio.PlaySound3DAtTransform("dungeon_general_emblem_portal_open",transform);
            }
        }
    }
    public void PlayEmblemClose()
    {
        MasterAudio.PlaySound("dungeon_general_emblem_portal_close");
    }
    public void StopEmblemLoop()
    {
        MasterAudio.StopAllOfSound("dungeon_entrance_slime_door_opened_loop");
    }
}
