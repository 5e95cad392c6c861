/*
 * Each frame sets X scale to the reciprocal of the reference's X scale.
 */
using UnityEngine;

public class GolemKingBossStickyPunchScale : MonoBehaviour
{
	public Transform reference;

	void Update()
	{
		transform.localScale = (1f / reference.localScale.x) * Vector3.right + Vector3.up + Vector3.forward;
	}
}
