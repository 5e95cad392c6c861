/*
 * Triggers the gold mimic's wake, move attack and shoot sounds. Each method fires one sound group
 * and keeps no handle to stop it.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsGoldMimic : MonoBehaviour
{
	public void PlayGoldMimicWake()
	{
		MasterAudio.PlaySound("dungeon_general_gold_mimic_wake");
	}

	public void PlayGoldMimicMoveAttack()
	{
		MasterAudio.PlaySound("dungeon_general_gold_mimic_move");
	}

	public void PlayGoldMimicShoot()
	{
		MasterAudio.PlaySound("dungeon_general_gold_mimic_shoot");
	}
}
