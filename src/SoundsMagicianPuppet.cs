/*
 * Plays the magician puppet's move sound, and for its attack plays a fire puppet attack sound
 * group.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsMagicianPuppet : MonoBehaviour
{
	public void PlayMagicianPuppetMove()
	{
		MasterAudio.PlaySound("desert_dungeon_magician_puppet_move");
	}

	public void PlayMagicianPuppetAttack()
	{
		MasterAudio.PlaySound("desert_dungeon_fire_puppet_attack2");
	}
}
