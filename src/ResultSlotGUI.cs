/*
 * Adds a "lost item" overlay image to an inventory slot, and can hide or destroy the effect object
 * of the slot's item stack. GetReferences rebuilds the slot's children, lets the base class set up
 * the slot again, and then sets the overlay up as a horizontal fill that starts empty.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ResultSlotGUI : InventorySlotGUI
{
	public Image imageLost;
	public bool isBag=true;

	[ContextMenu ("GetReferences")]
	public override void GetReferences()
	{
		// DestroyImmediate removes the child at once, so childCount drops and the loop ends; the
		// base setup then starts from an empty hierarchy.
		while ( transform.childCount > 0 )
			DestroyImmediate (transform.GetChild(0).gameObject);

		base.GetReferences ();

		if ( !imageLost )
		{
			Transform tImage = transform.Find ("Lost_Image");
			if ( tImage )
			{
				imageLost = tImage.GetComponent<Image> ();
			}
			else
			{
				imageLost = this.gameObject.AddChild("Lost_Image").AddComponent<Image>();
			}
		}

		// isBag defaults to true, which picks the bag variant of the lost sprite.
		imageLost.sprite = isBag==false? data.spriteLostItem : data.spriteLostBagItem;
		imageLost.rectTransform.anchorMin = new Vector2 ( 0.5f, 0.5f);
		imageLost.rectTransform.anchorMax = new Vector2 ( 0.5f, 0.5f);
		imageLost.rectTransform.anchoredPosition= Vector2.zero;
		imageLost.SetNativeSize();
		imageLost.type = Image.Type.Filled;
		imageLost.fillMethod = Image.FillMethod.Horizontal;
		imageLost.fillOrigin = 0;
		// With fillAmount 0 the filled overlay draws nothing until other code raises it.
		imageLost.fillAmount = 0;

		imageLost.rectTransform.SetAsLastSibling ();
	}

	/// <summary>
	/// Hides the effect but keeps it attached to the stack, so it can be shown again; DestroyEffect
	/// also clears the reference.
	/// </summary>
	public void UndoEffect()
	{
		if ( itemStack != null && itemStack.effect )
		{
			itemStack.effect.SetActive(false);
		}
		UpdateItem();
	}

	public void DestroyEffect()
	{
		if ( itemStack != null && itemStack.effect )
		{
			itemStack.effect.SetActive(false);
			itemStack.effect.Destroy ();
			itemStack.effect = null;
		}
		UpdateItem();
	}
}
