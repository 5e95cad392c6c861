/*
 * Turns the inventory slot GUI into a town board slot. GetReferences, run from the context menu,
 * strips child objects this slot does not use and restores the selector layout and icon. Selecting
 * the slot swaps in a selected sprite, and deselecting clears it.
 */
using EvsaLin;
using UnityEngine;

public class TownBoardSlotGUI : InventorySlotGUI
{
    public Vector2 exlamationOffset;

    [ContextMenu("GetReferences - TownboardSlotGUI")]
    public override void GetReferences()
    {
        // Selector placement and the icon sprite are read before the base call and written back
        // after it, so they survive it. Each falls back to null or zero when its image is missing.
        var selectorRect = imageSelector ? imageSelector.rectTransform : null;
        var iconSprite = imageItem ? imageItem.sprite : null;
        var selectorAnchordPosition = imageSelector ? selectorRect.anchoredPosition : Vector2.zero;
        var selectorSizeDelta = imageSelector ? selectorRect.sizeDelta : Vector2.zero;

        base.GetReferences();

        // These removed children must all be assigned, or reading .gameObject throws.
        DestroyImmediate(imageOutline.gameObject);
        DestroyImmediate(imageEffect.gameObject);
        DestroyImmediate(transformAffectParent.gameObject);
        DestroyImmediate(imageBlocked.gameObject);
        DestroyImmediate(textQuantity.gameObject);

        SetRect(imageExclamation.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(17, 17));

        selectorRect = imageSelector.rectTransform;
        selectorRect.anchoredPosition = selectorAnchordPosition;
        selectorRect.sizeDelta = selectorSizeDelta;

        imageItem.sprite = iconSprite;
        imageItem.SetNativeSize();

        imageExclamation.rectTransform.anchoredPosition = exlamationOffset;
    }

    protected override void _OnSlotSelected()
    {
        PlaySelectedAnimation(Constants.GetFloat("inventorySlotSelectPunchValue"));
        imageSelector.overrideSprite = data.spriteSelected;
    }

    protected override void _OnSlotDeselected()
    {
        // A null override makes the Image show its normal sprite again.
        imageSelector.overrideSprite = null;
    }
}
