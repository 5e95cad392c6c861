/*
 * Plays the repair drone attack sound once per call.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsRepairDrone : MonoBehaviour
{
    public void PlayRepairDroneAttack()
    {
        MasterAudio.PlaySound("tesla_dungeon_repair_drone_attack");
    }
}
