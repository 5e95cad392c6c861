/*
 * Plays the forest windtree sprout attack sound when PlayWindtreeAttack is called.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundsWindTree : MonoBehaviour
{
    public void PlayWindtreeAttack()
    {
        MasterAudio.PlaySound("forest_dungeon_windtreesprout_attack");
    }
}
