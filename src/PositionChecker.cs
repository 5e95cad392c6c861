/*
 * Completes the step on any frame where this object is strictly closer than radius to target; Init
 * sets both, with radius defaulting to 1.
 */
using UnityEngine;
using EvsaLin;

public class PositionChecker : TutorialChecker
{
	public Vector3 target = Vector3.zero;
	public float radius = 0;

	void Update()
	{
		if(Vector3.Distance(transform.position,target) < radius)
		{
			OnCompleted();
		}
	}

	public void Init(Vector3 t, float r = 1f)
	{
		target = t;
		radius = r;
	}
}
