/*
 * Shows one recipe as a slot in an inventory-style grid. The slot draws a centred background image
 * behind its content and raises static events when it is selected or deselected, so listeners
 * learn which slot has focus. Init binds a recipe and shows the crafted item's sprite: plain when
 * the recipe is unlocked, and a faint dark silhouette when it is locked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BlacksmithSlotGUI : InventorySlotGUI
{

    //-----------------------
    // Static
    //-----------------------

    public static event Action<BlacksmithSlotGUI> OnBlacksmithSlotSelected;
    public static event Action<BlacksmithSlotGUI> OnBlacksmithSlotDeselected;

    public Recipe recipe;

    public Image imageBackground;

    [ContextMenu("GetReferences")]
    public override void GetReferences()
    {
        base.GetReferences();

        // The background child is created only once, but every call still re-applies its layout
        // and sprite.
        if (this.imageBackground == null)
        {
            GameObject _bgo = new GameObject("Background");
            _bgo.transform.parent = this.transform;
            _bgo.transform.Reset();
            this.imageBackground = _bgo.AddComponent<Image>();
        }

        RectTransform _rt = this.imageBackground.transform as RectTransform;
        _rt.anchorMin = Vector2.one * 0.5f;
        _rt.anchorMax = Vector2.one * 0.5f;
        _rt.pivot = Vector2.one * 0.5f;
        _rt.anchoredPosition = Vector2.zero;
        // With the anchors at the centre, sizeDelta is the absolute size, so the box is 30x30
        // whatever size the slot is.
        _rt.sizeDelta = Vector2.one * 30;
        // Moving the background to the first sibling makes it render beneath the item icon and
        // other sibling images.
        _rt.SetAsFirstSibling();
        this.imageBackground.sprite = this.data.spriteNotebookSlot;

        this.imageOutline.enabled = false;
    }

    protected override void _OnSlotSelected()
    {
        base._OnSlotSelected();

        // The event is static, so every subscriber hears from every slot and must use the argument
        // to tell which slot it was.
        if (BlacksmithSlotGUI.OnBlacksmithSlotSelected != null)
        {
            BlacksmithSlotGUI.OnBlacksmithSlotSelected(this);
        }
    }

    protected override void _OnSlotDeselected()
    {
        base._OnSlotDeselected();

        if (BlacksmithSlotGUI.OnBlacksmithSlotDeselected != null)
        {
            BlacksmithSlotGUI.OnBlacksmithSlotDeselected(this);
        }
    }

    public void Init(Recipe r)
    {
        this.recipe = r;

        // A null recipe hides the icon and leaves an empty slot.
        this.imageItem.enabled = r != null;

        if (r != null)
        {
            this.imageItem.sprite = ItemDatabase.GetSprite(r.GetCraftedItem());

            // A locked recipe is tinted black at alpha 0.2, a dim silhouette. An unlocked one is
            // opaque white, which leaves the sprite's own colours unchanged.
            Color _color = r.IsUnlocked() ? Color.white : Color.black;
            _color.a = r.IsUnlocked() ? 1f : 0.2f;
            this.imageItem.color = _color;
        }
    }
}
