/*
 * Plays the three gloves main attack swing sounds and the charged attack sound, which the spear
 * also uses, one untracked call each.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsGloves : MonoBehaviour
{
	public void PlayGloves01()
	{
		MasterAudio.PlaySound("gloves_main_attack_swing");
	}

	public void PlayGloves02()
	{
		MasterAudio.PlaySound("gloves_main_attack_swing2");
	}

	public void PlayGloves03()
	{
		MasterAudio.PlaySound("gloves_main_attack_swing3");
	}

	public void PlayGlovesCharged()
	{
		MasterAudio.PlaySound("will_attack_charged");
	}
}
