/*
 * Plays the forest boss roots attack sound when the roots start and the end sound when they
 * finish.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsRoots2 : MonoBehaviour
{
	public void PlayRootsStart()
	{
		MasterAudio.PlaySound("forest_dungeon_boss_roots_attack");
	}

	public void PlayRootsFinish()
	{
		MasterAudio.PlaySound("forest_dungeon_boss_roots_end");
	}
}
