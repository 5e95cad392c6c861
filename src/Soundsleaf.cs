/*
 * Plays the leaf break sound and keeps its latest instance; the next break or StopLeaf fades it
 * out over half a second, then stops it.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using DG.Tweening;

public class Soundsleaf : MonoBehaviour
{
	private PlaySoundResult idle;

	public void PlayLeafBreak()
	{
		if (idle != null)
		{
			// Copies the handle so the delayed stop still targets this older instance after idle
			// is replaced below.
			PlaySoundResult previous = idle;
			previous.ActingVariation.FadeOutNow(0.5f);
			DOVirtual.DelayedCall(0.5f, () => previous.ActingVariation.Stop(false, false));
		}

		idle = MasterAudio.PlaySound("forest_dungeon_bladetreesprout_leafbreak");
	}

	public void StopLeaf()
	{
		if (idle != null)
		{
			idle.ActingVariation.FadeOutNow(0.5f);
			DOVirtual.DelayedCall(0.5f, () => idle.ActingVariation.Stop(false, false));
		}
	}
}
