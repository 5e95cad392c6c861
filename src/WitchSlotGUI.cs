/*
 * An inventory slot that shows a recipe's crafted item instead of an item stack. WitchPotionsPanel
 * fills it during a confirmed craft and clears it afterwards. Selection and deselection are
 * announced through static events shared by every instance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class WitchSlotGUI : InventorySlotGUI
{
    /// <summary>
    /// Static, so a subscriber hears about every WitchSlotGUI and receives the slot that changed.
    /// </summary>
    public static event Action<WitchSlotGUI> OnWitchSlotSelected;
    public static event Action<WitchSlotGUI> OnWitchSlotDeselected;

    public Recipe recipe;
    public Image imageBackground;

    [ContextMenu("GetReferences")]
    public override void GetReferences()
    {
        base.GetReferences();

        // Creates a "Background" child if none is assigned, then centres it at 30×30. It is made
        // the first sibling so it draws behind the item image, and the outline is turned off.
        if (imageBackground == null)
        {
            GameObject go = new GameObject("Background");
            go.transform.parent = transform;
            go.transform.Reset();

            imageBackground = go.AddComponent<Image>();
        }

        imageBackground.rectTransform.anchorMin = Vector2.one * 0.5f;
        imageBackground.rectTransform.anchorMax = Vector2.one * 0.5f;
        imageBackground.rectTransform.pivot = Vector2.one * 0.5f;
        imageBackground.rectTransform.anchoredPosition = Vector2.zero;
        imageBackground.rectTransform.sizeDelta = Vector2.one * 30;

        imageBackground.rectTransform.SetAsFirstSibling();

        imageBackground.sprite = data.spriteNotebookSlot;

        imageOutline.enabled = false;
    }

    protected override void Awake()
    {
        base.Awake();
    }

    public bool SetItem(GameObject g, bool forInitialize = false)
    {
        return false;
    }

    protected override void _OnSlotSelected()
    {
        base._OnSlotSelected();
        OnWitchSlotSelected?.Invoke(this);
    }

    protected override void _OnSlotDeselected()
    {
        base._OnSlotDeselected();
        OnWitchSlotDeselected?.Invoke(this);
    }

    public void Init(Recipe r)
    {
        this.recipe = r;
        // A null recipe hides the icon and leaves the old sprite in place.
        this.imageItem.enabled = r != null;
        if(r != null)
        {
            this.imageItem.sprite = ItemDatabase.GetSprite(r.GetCraftedItem());

            // Locked recipes appear as a black silhouette at 20% opacity; unlocked ones show in
            // full colour.
            Color color = !r.IsUnlocked() ? Color.black : Color.white;
            color.a = !r.IsUnlocked() ? 0.2f : 1f;
            this.imageItem.color = color;          
        }       
    }
}
