using UnityEngine;
using UnityEngine.UI;

public class RivalSlotGUI : InventorySlotGUI
{
	public Image imageBackground;


	[ContextMenu ("GetReferences")]
	public override void GetReferences()
	{
		base.GetReferences ();
		if ( imageBackground == null )
		{
			GameObject bg = new GameObject("Background");
			// Reset after parenting so the new background starts at the slot's local origin.
			bg.transform.parent = transform;
			bg.transform.Reset();
			imageBackground = bg.AddComponent<Image>();
		}
		RectTransform rt = imageBackground.transform as RectTransform;
		rt.anchorMin = Vector2.one*0.5f;
		rt.anchorMax = Vector2.one*0.5f;
		rt.pivot = Vector2.one*0.5f;
        rt.anchoredPosition = Vector2.zero;
        // Centred and fixed to 30 units square, then moved first so it draws behind the item.
        rt.sizeDelta = Vector2.one * 30f;
		rt.SetAsFirstSibling();
		imageBackground.sprite = data.spriteNotebookSlot;
	}
}
