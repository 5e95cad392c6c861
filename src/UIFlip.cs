/*
 * Context-menu commands that mirror this RectTransform's layout on axis 0 (horizontal) or axis 1
 * (vertical), passing keepPosition and recursive through.
 */
using UnityEngine;

public class UIFlip : MonoBehaviour
{
	public bool keepPosition;

	public bool recursive;

	[ContextMenu("FlipHorizontal")]
	private void FlipHorizontal()
	{
		RectTransformUtility.FlipLayoutOnAxis(base.transform as RectTransform, 0, keepPosition, recursive);
	}

	[ContextMenu("FlipVertical")]
	private void FlipVertical()
	{
		RectTransformUtility.FlipLayoutOnAxis(base.transform as RectTransform, 1, keepPosition, recursive);
	}
}
