/*
 * Plays the king golem arm lift sound once per call.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsKingGolemArm : MonoBehaviour
{
	public void PlayKingGolemArmLift()
	{
		MasterAudio.PlaySound("golem_dungeon_king_golem_handcrash_lift");
	}
}
