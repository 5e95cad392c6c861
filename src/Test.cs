/*
 * Spins a PixelRotation in 90-degree steps. After each wait, one tween eases to the 45-degree
 * midpoint and a second to the full step, whose completion starts the next cycle.
 */
using DG.Tweening;
using PixelArtRotation;
using UnityEngine;

public class Test : MonoBehaviour {

	PixelRotation pixelRotation;
	float _target;
	public float speed = 1f;
	public float wait = 1f;

	void Start () {
		pixelRotation = GetComponent<PixelRotation>();

		OnComplete();
	}

	float GetAngle () {
		return pixelRotation.Angle;
	}

	void SetAngle (float v) {
		// Angle takes an int, so tweened values are truncated.
		pixelRotation.Angle = (int) v;
	}

	void OnComplete () {
		LaunchTween();
	}

	void LaunchTween () {
		DOTween.To(GetAngle, SetAngle, _target + 45f, speed * 0.5f).SetDelay(wait).SetEase(Ease.InSine);
		DOTween.To(GetAngle, SetAngle, _target + 90f, speed).SetDelay(wait + speed * 0.5f + 0.1f).OnComplete(OnComplete).SetEase(Ease.OutSine);

		_target += 90f;
		_target %= 360f;
	}
}
