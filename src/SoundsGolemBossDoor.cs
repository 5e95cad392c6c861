/*
 * Plays the golem boss door closing sound once per call.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsGolemBossDoor : MonoBehaviour
{
	public void PlayGolemBossDoor()
	{
		MasterAudio.PlaySound("golem_dungeon_boss_door_closing");
	}
}
