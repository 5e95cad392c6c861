/*
 * On Start, draws the attached TrailRenderer on the Background sorting layer at order 2.
 */
using UnityEngine;

public class TrailRendererOrder : MonoBehaviour
{
	private TrailRenderer trail;

	private void Start()
	{
		trail = GetComponent<TrailRenderer>();
		trail.sortingLayerName = "Background";
		trail.sortingOrder = 2;
	}
}
