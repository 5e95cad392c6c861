/*
 * Plays the same windtree sprout attack group as the wind tree sound component.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundsWindTreeSprout : MonoBehaviour
{
    public void PlayWindtreeAttack()
    {
        MasterAudio.PlaySound("forest_dungeon_windtreesprout_attack");
    }
}
