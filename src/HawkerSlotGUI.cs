/*
 * Adds a background image to an inventory slot, building it on demand as a centred 30 by 30 child
 * that renders behind the slot's other children and takes its sprite from the slot's data.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class HawkerSlotGUI : InventorySlotGUI
{
    public Image imageBackground;

    /// <summary>
    /// The context menu entry lets this setup run from the Unity inspector as well as from code.
    /// </summary>
    [ContextMenu("GetReferences")]
    public override void GetReferences()
    {
        base.GetReferences();
        if (imageBackground == null)
        {
            // A new child is created only when no background is assigned; the layout below is
            // reapplied to an existing one.
            GameObject goBackground = new GameObject("Background");
            goBackground.transform.parent = transform;
            goBackground.transform.Reset();
            imageBackground = goBackground.AddComponent<Image>();
        }
        RectTransform rect = imageBackground.transform as RectTransform;
        rect.anchorMin = Vector2.one * 0.5f;
        rect.anchorMax = Vector2.one * 0.5f;
        rect.pivot = Vector2.one * 0.5f;
        rect.anchoredPosition = Vector2.zero;
        rect.sizeDelta = Vector2.one * 30;
        // Being first sibling draws the background beneath the item image.
        rect.SetAsFirstSibling();

        imageBackground.sprite = data.spriteNotebookSlot;
    }
}
