/*
 * Sways a low menu cloud from a random starting x to the left edge and back, endlessly, with one
 * linear yoyo tween.
 */
using UnityEngine;
using DG.Tweening;

public class MainMenuLowCloud : MonoBehaviour {

	public Tweener moveTween;

	//Defaults for the cloud movement
	private static int maxX = 240;
	private static int minX = -240;	

	public int minTime = 60;
	public int maxTime = 180;
	


	// Use this for initialization
	void Start () {
		Move();
		SetCloudInRandomXCoord();
	}

	void OnDisable() {
	}



	void Move(){
		// The duration runs from minTime to maxTime minus one seconds, because int Random.Range
		// excludes its upper bound.
		moveTween = gameObject.GetComponent<RectTransform>().DOMoveX(minX, Random.Range(minTime, maxTime)).OnComplete(Move);
		// With -1 loops the tween repeats forever, and Yoyo reverses each pass back toward the
		// start.
		moveTween.SetLoops(-1, LoopType.Yoyo);
		moveTween.SetEase(Ease.Linear);
	}

	public void SetCloudInRandomXCoord(){
		Vector3 currentPosition = gameObject.GetComponent<RectTransform>().localPosition;
		gameObject.GetComponent<RectTransform>().localPosition = new Vector3(Random.Range(minX, maxX),
		                                                                    currentPosition.y,
		                                                                    currentPosition.z);
	}
}
