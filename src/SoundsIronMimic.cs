/*
 * Plays the iron mimic's wake, bite and two slam sounds. Each method triggers one sound group with
 * no position and no stored handle, so repeated calls overlap.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsIronMimic : MonoBehaviour
{
	public void PlayIronMimicWake()
	{
		MasterAudio.PlaySound("dungeon_general_iron_mimic_wake");
	}

	public void PlayIronMimicBite()
	{
		MasterAudio.PlaySound("dungeon_general_iron_mimic_bite");
	}

	public void PlayIronMimicSlam1()
	{
		MasterAudio.PlaySound("dungeon_general_iron_mimic_slam1");
	}

	public void PlayIronMimicSlam2()
	{
		MasterAudio.PlaySound("dungeon_general_iron_mimic_slam2");
	}
}
