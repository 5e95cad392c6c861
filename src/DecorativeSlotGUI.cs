/*
 * Builds and styles the child hierarchy of a decorative inventory cell and swaps its selector
 * sprite on select and deselect. GetReferences, run from the editor context menu, creates or
 * reuses the Base, Image, Selector, Equipped and Quantity children, fills the inherited imageItem,
 * imageSelector and textQuantity fields, and adds a Selectable with no navigation. Awake
 * subscribes to SelectableEvents so that selection shows data.spriteSelected on the selector and
 * deselection clears it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DecorativeSlotGUI : InventorySlotGUI { 
    /// <summary>
    /// Returns the existing child with this name, or adds a new one, so running GetReferences again
    /// reuses the children instead of duplicating them.
    /// </summary>
    RectTransform AddRect(string name) {
        var rect = transform.Find(name) as RectTransform;
        if (rect)
            return rect;

        return gameObject.AddChild(name, true, typeof(RectTransform)).GetComponent<RectTransform>();
    }

    [ContextMenu("Get References")]
    override public void GetReferences() {
        var pivot = Vector2.one * 0.5f;

        var rect = AddRect("Base");
        rect.anchorMin = pivot;
        rect.anchorMax = pivot;
        rect.anchoredPosition = Vector2.zero;
        var image = rect.gameObject.GetOrAddComponent<Image>();
        image.sprite = data.spriteDecorativeBase;
        image.SetNativeSize();

        rect = AddRect("Image");
        rect.anchorMin = pivot;
        rect.anchorMax = pivot;
        rect.anchoredPosition = Vector2.zero;
        // The size is copied from Base, but SetNativeSize may then replace it with the assigned
        // sprite's own size.
        rect.sizeDelta = image.rectTransform.sizeDelta;
        image = rect.gameObject.GetOrAddComponent<Image>();
        image.sprite = data.spriteEmpty;
        image.SetNativeSize();
        imageItem = image;

        rect = AddRect("Selector");
        rect.anchorMin = pivot;
        rect.anchorMax = pivot;
        rect.anchoredPosition = Vector2.zero;
        rect.sizeDelta = image.rectTransform.sizeDelta;
        image = rect.gameObject.GetOrAddComponent<Image>();
        image.sprite = data.spriteEmpty;
        image.type = Image.Type.Sliced;
        image.SetNativeSize();
        imageSelector = image;

        // A right-aligned "E" across the bottom edge, 16 units high. DecorativePanel finds this
        // child by the name "Equipped" and toggles it.
        rect = AddRect("Equipped");
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.right;
        rect.pivot = new Vector2(1f, 0f);
        rect.sizeDelta = Vector2.up * 16f;
        var txt = rect.gameObject.GetOrAddComponent<Text>();
        txt.font = data.fontBig;
        txt.fontSize = 16;
        txt.alignment = TextAnchor.LowerRight;
        txt.text = "E";
        txt.color = data.colorTextDecorativeEquipped;

        rect = AddRect("Quantity");
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.right;
        rect.pivot = new Vector2(1f, 0f);
        rect.sizeDelta = Vector2.up * 16f;
        txt = rect.gameObject.GetOrAddComponent<Text>();
        txt.font = data.fontBig;
        txt.fontSize = 16;
        txt.alignment = TextAnchor.LowerRight;
        txt.text = string.Empty;
        textQuantity = txt;

        // Selectable
        var selectable = gameObject.GetOrAddComponent<Selectable>();
        selectable.transition = Selectable.Transition.None;
        // Navigation mode None turns off automatic directional movement between cells.
        selectable.navigation = new Navigation() { mode = Navigation.Mode.None };
        gameObject.GetOrAddComponent<SelectableEvents>();
    }

    override protected void Awake() {
        base.Awake();

        var events = gameObject.GetOrAddComponent<SelectableEvents>();
        // Select and deselect only swap the selector's override sprite; its base sprite stays
        // data.spriteEmpty.
        events.OnSelectEvent += Events_OnSelectEvent;
        events.OnDeselectEvent += Events_OnDeselectEvent;
    }

    void Events_OnDeselectEvent() {
        imageSelector.overrideSprite = null;
    }

    void Events_OnSelectEvent() {
        imageSelector.overrideSprite = data.spriteSelected;
    }
}
