/*
 * Every frame, even in edit mode, places child k at firstSpacing plus k times spacing, and can
 * resize its RectTransform to fit.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WorldLayout : MonoBehaviour
{
	public Vector3 firstSpacing;

	public Vector3 spacing;

	public bool changeSizeToFit;

	[ContextMenu("Reposition")]
	public void Reposition()
	{
		Vector3 vector = firstSpacing;
		foreach (Transform item in base.transform)
		{
			item.localPosition = vector;
			vector += spacing;
		}
		if (changeSizeToFit)
		{
			RectTransform rectTransform = base.transform as RectTransform;
			int childCount = rectTransform.childCount;
			// Example: 3 children, spacing (2,-1) and firstSpacing (0,0) give a size of (6,3).
			Vector2 vector2 = new Vector2((float)childCount * spacing.x + firstSpacing.x, Mathf.Abs((float)childCount * spacing.y) + firstSpacing.y);
			rectTransform.sizeDelta = vector2;
		}
	}

	private void Update()
	{
		Reposition();
	}

	private void Start()
	{
	}

	private void OnDestroy()
	{
	}
}
