/*
 * Two public methods, each firing its own unpositioned MasterAudio sound by name; neither keeps a
 * handle or any state.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundFertilizerSpawn : MonoBehaviour
{
    public void PlayFertilizedSpawn()
    {
        MasterAudio.PlaySound("forest_dungeon_fertilizer_spawn");
    }
    public void PlayFertilizerSpawned()
    {
        MasterAudio.PlaySound("forest_dungeon_fertilizer_spawned");
    }
}
