/*
 * Plays the slime swallow sound through Master Audio each time PlaySlimeSwallow is called.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundSlimeSwallow : MonoBehaviour
{
    public void PlaySlimeSwallow()
    {
        MasterAudio.PlaySound("golem_dungeon_slime_swallow");
    }
}
