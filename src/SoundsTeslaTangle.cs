/*
 * Plays the tesla tangle's start and attack sounds through MasterAudio, one public method for
 * each.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundsTeslaTangle : MonoBehaviour
{
    public void PlayTeslaTangleStart()
    {
        MasterAudio.PlaySound("tesla_dungeon_tesla_tangle_start");
    }

    public void PlayTeslaTangleAttack()
    {
        MasterAudio.PlaySound("tesla_dungeon_tesla_tangle_attack");
    }
}
