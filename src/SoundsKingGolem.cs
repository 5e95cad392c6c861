/*
 * Plays the king golem's pre-avalanche sound once per call.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsKingGolem : MonoBehaviour
{
	public void PlayKingGolemPreAvalanch()
	{
		MasterAudio.PlaySound("golem_dungeon_king_golem_avalanch_pre");
	}
}
