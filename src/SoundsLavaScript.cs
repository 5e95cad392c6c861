/*
 * Plays the lava spawn sound at this object's transform position.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsLavaScript : MonoBehaviour
{
	public void PlayDesertBossLavaSpawn()
	{
		MasterAudio.PlaySound3DAtTransform("desert_dungeon_lava_spawn", transform);
	}

	public void PlayDesertBossLavaSpawned()
	{
	}
}
