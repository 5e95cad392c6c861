/*
 * Fades the logo image in from fully transparent to opaque over 1.5 seconds when it starts.
 */
using UnityEngine;
using DG.Tweening;

public class MainMenuLogoSequence : MonoBehaviour {


	// Use this for initialization
	void Start () {
		AppearSequence();
	}
	

	public void AppearSequence(){
		// A zero-duration fade makes the image invisible at once, so the next fade always begins
		// from transparent.
		gameObject.GetComponent<UnityEngine.UI.Image>().CrossFadeAlpha(0, 0, false);
		gameObject.GetComponent<UnityEngine.UI.Image>().CrossFadeAlpha(1, 1.5f, false);
	}
}
