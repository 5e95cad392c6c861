/*
 * Plays the seeder idle sound at this object's transform and keeps no handle with which to stop
 * it.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class SoundsForestSeeder : MonoBehaviour

{
    public void PlayForestSeederIdle()
    {
        MasterAudio.PlaySound3DAtTransform("forest_dungeon_forest_seeder_idle",transform);
    }
}
