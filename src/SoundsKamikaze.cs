/*
 * Plays the kamikaze enemy's jump and explosion sounds, with one untracked Master Audio call per
 * method.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsKamikaze : MonoBehaviour
{
    public void PlayKamikazeJumpSound()
    {
        MasterAudio.PlaySound("golem_dungeon_kamikaze_jump");
    }

    public void PlayKamikazeExplosionSound()
    {
        MasterAudio.PlaySound("golem_dungeon_kamikaze_explosion");
    }

}
