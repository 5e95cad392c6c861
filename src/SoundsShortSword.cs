/*
 * Plays the three short sword main attack swing sounds, one method per swing, each an untracked
 * Master Audio call.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsShortSword : MonoBehaviour
{
	public void PlayShortSword01()
	{
		MasterAudio.PlaySound("short_sword_main_attack_swing");
	}

	public void PlayShortSword02()
	{
		MasterAudio.PlaySound("short_sword_main_attack_swing2");
	}

	public void PlayShortSword03()
	{
		MasterAudio.PlaySound("short_sword_main_attack_swing3");
	}
}
