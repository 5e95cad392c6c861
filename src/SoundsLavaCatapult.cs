/*
 * Plays the lava catapult's spin, start, scratch, open, attack and stop sounds as separate
 * untracked calls. PlaylavacatapultStop plays a stop sound; it does not halt the other sounds.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsLavaCatapult : MonoBehaviour
{
	public void PlayLavaCatapultSpin()
	{
		MasterAudio.PlaySound("desert_dungeon_lava_catapult_spin");
	}

	public void PlayLavaCatapultScratch()
	{
		MasterAudio.PlaySound("desert_dungeon_lava_catapult_scratch");
	}

	public void PlayLavaCatapultAttack()
	{
		MasterAudio.PlaySound("desert_dungeon_lava_catapult_attack");
	}

	public void PlayLavaCatapultStartScratch()
	{
		MasterAudio.PlaySound("desert_dungeon_lava_catapult_start");
	}

	public void PlayLavaCatapultOpen()
	{
		MasterAudio.PlaySound("desert_dungeon_lava_catapult_open");
	}

	public void PlaylavacatapultStop()
	{
		MasterAudio.PlaySound("desert_dungeon_lava_catapult_stop");
	}
}
