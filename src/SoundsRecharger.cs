/*
 * Plays the recharger's start and attack sounds, each as a separate untracked Master Audio call.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsRecharger : MonoBehaviour
{
	public void PlayRechargerStart()
	{
		MasterAudio.PlaySound("tesla_dungeon_recharger_start");
	}

	public void PlayRechargerAttack()
	{
		MasterAudio.PlaySound("tesla_dungeon_recharger_attack");
	}
}
