/*
 * Drifts a menu cloud back and forth across the screen forever. Start picks the first leg from
 * moveDirection. Each leg jumps the cloud to the opposite edge at a new random height, then tweens
 * x to the far edge at constant speed. When that tween completes, it starts the leg in the other
 * direction.
 */
using UnityEngine;
using DG.Tweening;

public class MainMenuCloud : MonoBehaviour {
	public enum StartScreenCloudMoveDirection {Left, Right};

	public Tweener moveTween;
	/// <summary>
	/// Set in the Inspector to choose the first leg; after that, each leg overwrites it with its
	/// current heading.
	/// </summary>
	public StartScreenCloudMoveDirection moveDirection;


	//Defaults for the cloud movement
	private static int maxXPos = 500;
	/// <summary>
	/// With maxXPos these are the edges: every leg starts at one and tweens to the other, 1000
	/// units away.
	/// </summary>
	private static int minXPos = -500;
		
	private static int maxYPos = 150;
	/// <summary>
	/// Int Random.Range excludes the upper bound, so heights run from -35 to 149.
	/// </summary>
	private static int minYPos = -35;
	
	private static int minTime = 60;
	/// <summary>
	/// Leg durations in seconds, drawn from 60 to 179, so the speed over 1000 units is roughly 5.6
	/// to 16.7 units per second.
	/// </summary>
	private static int maxTime = 180;
	


	// Use this for initialization
	void Start () {
		if (moveDirection == StartScreenCloudMoveDirection.Left){
			MoveLeft();
		} else {
			MoveRight();
		}
	}
	
	void MoveLeft(){
		moveDirection = StartScreenCloudMoveDirection.Left;				
		
		SetCloudInRandomYCoord();
		SetCloudRightXCoord();
		
		// DOMoveX tweens world-space x. OnComplete chains the opposite leg, which keeps the cycle
		// running.
		moveTween = gameObject.GetComponent<RectTransform>().DOMoveX(minXPos, Random.Range(minTime, maxTime)).OnComplete(MoveRight);
		moveTween.SetEase(Ease.Linear);
	}
	
	void MoveRight(){
		moveDirection = StartScreenCloudMoveDirection.Right;
		
		SetCloudInRandomYCoord();
		SetCloudLeftXCoord();
		
		moveTween = gameObject.GetComponent<RectTransform>().DOMoveX(maxXPos, Random.Range(minTime, maxTime)).OnComplete(MoveLeft);
		moveTween.SetEase(Ease.Linear);
	}

	public void SetCloudInRandomYCoord(){
		Vector3 currentPosition = gameObject.GetComponent<RectTransform>().localPosition;
		gameObject.GetComponent<RectTransform>().localPosition = new Vector3(currentPosition.x,
		                                                                    Random.Range(minYPos, maxYPos),
		                                                                    currentPosition.z);
	}

	public void SetCloudLeftXCoord(){
		Vector3 currentPosition = gameObject.GetComponent<RectTransform>().localPosition;
		gameObject.GetComponent<RectTransform>().localPosition = new Vector3(minXPos,
		                                                                    currentPosition.y,
		                                                                    currentPosition.z);
	}

	public void SetCloudRightXCoord(){
		Vector3 currentPosition = gameObject.GetComponent<RectTransform>().localPosition;
		gameObject.GetComponent<RectTransform>().localPosition = new Vector3(maxXPos,
		                                                                    currentPosition.y,
		                                                                    currentPosition.z);
	}
}
