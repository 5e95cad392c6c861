/*
 * Plays the spear's three main attack swings, the charged attack sound it shares with the gloves,
 * and the secondary attack's loop, crash, finish and stop sounds. No handles are kept, so
 * PlaySpearSecondaryStop plays a separate stop sound and does not end the loop sound.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsSpear : MonoBehaviour
{
	public void PlaySpearMainAttack()
	{
		MasterAudio.PlaySound("spear_main_attack_swing");
	}

	public void PlaySpearMainAttack2()
	{
		MasterAudio.PlaySound("spear_main_attack_swing2");
	}

	public void PlaySpearMainAttack3()
	{
		MasterAudio.PlaySound("spear_main_attack_swing3");
	}

	public void PlaySpearCharged()
	{
		MasterAudio.PlaySound("will_attack_charged");
	}

	public void PlaySpearSecondaryLoop()
	{
		MasterAudio.PlaySound("spear_secondary_loop");
	}

	public void PlaySpearSecondaryCrash()
	{
		MasterAudio.PlaySound("spear_secondary_attack_crash");
	}

	public void PlaySpearSecondaryFinish()
	{
		MasterAudio.PlaySound("spear_secondary_finish");
	}

	public void PlaySpearSecondaryStop()
	{
		MasterAudio.PlaySound("spear_secondary_stop");
	}
}
