/*
 * Shows a save indicator: it fades in the image and text, plays the sprite list on the image, and
 * fades the particle start colour to transparent white. After the animation plus idleDuration it
 * stops the particles, runs the stored callback and asks the GUI manager to close the current
 * panel.
 */
using System.Collections.Generic;
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SavingPanel : Panel
{
	[Header("Saving Panel")]
	public float textDuration;
	public float idleDuration;

	public ParticleSystem system;
	public Text saveText;
	public Image saveImage;

	public List<Sprite> saveAnimation;

	private Action _callback = null;
	public void Enable(Action callback = null)
	{
		base.Enable();

		_callback = callback;

		saveImage.DOKill();

		float totalDuration = 12f;
		// The animation length is frame count divided by twelve; for example, 24 sprites give d =
		// 2 seconds.
		float d = (saveAnimation.Count * (1f / totalDuration));

		saveImage.DOFade(0f, 0f); saveText.DOFade(0f, 0f);

		saveImage.DOFade(1f, 0.1f).SetDelay(0.01f);
		saveText.DOFade(1f, 0.1f).SetDelay(0.01f);
		saveImage.DOSprite(saveAnimation, d).SetDelay(0.01f);

		saveImage.DOFade(0f, 0.1f).SetDelay(d);
		saveImage.DOFade(0f, 0.1f).SetDelay(d);
		// SetDelay(d) makes OnDurationFinished run d + idleDuration seconds after Enable.
		DOVirtual.DelayedCall(idleDuration,OnDurationFinished).SetDelay(d);

		Color c = Color.white;
		DOTween.To(() => c, (value) => { c = value; system.startColor = c; }, new Color32(255, 255, 255, 0), textDuration + idleDuration).SetEase(Ease.OutQuint);
		system.Play();
	}

	public override void Disable()
	{
		base.Disable();
	}

	public void OnDurationFinished()
	{
		system.Stop();
		if (_callback != null) _callback();

		GUIManager.Instance.DisableCurrentPanelAfterTime(0.1f);
	}
}
