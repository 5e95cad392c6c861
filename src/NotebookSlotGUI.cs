/*
 * Turns an inventory slot into a read-only notebook entry that shows an item icon, a slot number
 * and either the item's name or "???" depending on `unlocked`. GetReferences is an edit-time step
 * run from the context menu. It removes base-slot children this layout does not use and lays the
 * rest out in a 30-unit row. SetItem fills that row at runtime. Stacks, effects and picking are
 * switched off. Selecting a slot whose exclamation marker is showing hides the marker and reports
 * the item as seen.
 */
using UnityEngine.UI;
using UnityEngine;

public class NotebookSlotGUI : InventorySlotGUI
{
    [HeaderAttribute("Notebook Slot")]
    public bool unlocked;
    public Image imageBackground;
    public Text textSlotNumber;

    [ContextMenu("GetReferences - NotebookSlotGUI")]
    public override void GetReferences()
    {
        base.GetReferences();

        // DestroyImmediate is needed because this runs from the context menu in edit mode, where
        // deferred Destroy is not allowed.
        DestroyImmediate(transformAffectParent.gameObject);
        DestroyImmediate(imageEffect.gameObject);
        DestroyImmediate(imageBlocked.gameObject);

        Vector2 cRight = new Vector2(0.5f, 0.5f);
        Vector2 cLeft = new Vector2(0, 0.5f);

        var background = GetOrAddChild("Background");
        imageBackground = background.GetOrAddComponent<Image>();

        SetRect(imageBackground.rectTransform, cLeft, cLeft, cLeft, new Vector2(10, 0), new Vector2(30, 30));
        // UI siblings draw in hierarchy order, so moving the background first keeps it behind the
        // icon, outline and labels.
        background.SetAsFirstSibling();

        imageExclamation.rectTransform.pivot = cRight;
        SetRect(imageExclamation.rectTransform, cLeft, cLeft, new Vector2(36.5f, 11.5f));

        imageWishlisted.rectTransform.pivot = cRight;
        SetRect(imageWishlisted.rectTransform, cLeft, cLeft, new Vector2(36.5f, 11.5f));
        SetRect(textQuantity.rectTransform, new Vector2(0.5f, 0), new Vector2(0.5f, 1), cRight, new Vector2(30f, -1.25f), new Vector2(111, 2.5f));
        imageBackground.sprite = data.spriteNotebookSlot;
        SetRect(imageSelector.rectTransform, cLeft, cLeft, new Vector2(0.5f, 0.5f), new Vector2(25, 0), new Vector2(30, 30));
        SetRect(imageItem.rectTransform, cLeft, cLeft, cLeft, new Vector2(10, 0), new Vector2(30, 30));
        SetRect(imageOutline.rectTransform, cLeft, cLeft, cLeft, new Vector2(10, 0), new Vector2(30, 30));
        imageOutline.enabled = false;
        textQuantity.color = new Color32(30, 123, 92, 255);
        textQuantity.alignment = TextAnchor.MiddleLeft;

        // Reuses a child named SlotNumber, creating one only when none exists, so repeated runs do
        // not add duplicate labels.
        if (!textSlotNumber)
        {
            var t = transform.Find("SlotNumber") as RectTransform;
            if (!t)
            {
                t = new GameObject("SlotNumber", typeof(RectTransform), typeof(Text)).GetComponent<RectTransform>();
                t.SetParent(transform);
                t.Reset();
            }
            textSlotNumber = t.GetComponent<Text>();
        }

        SetRect(textSlotNumber.rectTransform, cLeft, cLeft, cLeft, new Vector2(-6, 0), new Vector2(15, 30));
        textSlotNumber.font = data.fontSmall;
        textSlotNumber.alignment = TextAnchor.UpperRight;
        textSlotNumber.color = data.colorTextSlotNumber;
    }

    public bool SetItem(ItemMaster master, int index)
    {
        // The base call always gets 0; `index` is used only for the number label.
        base.SetItem(master, 0, true);
        textQuantity.gameObject.SetActive(true);

        //Item is null
        if (master == null)
        {
            textQuantity.text = "???";
            imageItem.enabled = false;
        }
        else
        {
            if (unlocked)
            {
                textQuantity.text = master.displayName;
                imageItem.color = Color.white;
            }
            else
            {
                textQuantity.text = "???";
                // Multiplying Color.black by 0.2 scales alpha too, giving (0, 0, 0, 0.2), a faint
                // silhouette for locked items.
                imageItem.color = Color.black * 0.2f;
            }
            imageItem.enabled = true;
        }

        // "N0" formats a whole number with the current culture's group separators, so 1234 shows
        // as "1,234" under English culture.
        textSlotNumber.text = index.ToString("N0");
        return true;
    }

    public override bool SetItemStack(ItemStack stack, bool forInitialize = false) { return false; }
    public override void SetEffect(Effect effect) { }

    protected override bool CanPickItem()
    {
        return false;
    }

    protected override void _OnSlotSelected()
    {
        base._OnSlotSelected();
        // Checking `enabled` limits the seen report to selections made while the marker is
        // visible.
        if(imageExclamation && imageExclamation.enabled)
        {
            DisableExclamation();
            CultureManager.Instance.MarkAsSeen(item);
        }
    }

    public void Init()
    {
        UpdateItem();
    }
}
