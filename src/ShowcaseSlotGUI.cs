/*
 * Runs a showcase slot that copies its item into the owning Showcase and lets the player set a
 * unit selling price with plus and minus buttons on a price label. GetReferences finds the label
 * texts and button handlers by child position, and Awake subscribes AddMoney and SubtractMoney to
 * every handler. The price lives only as rich text in labelUnitPrice: SetLabelNumber writes it and
 * ParseLabelNumber reads it back. CommitEditingPrize then stores that value on the stack. Each
 * price change also sends unit price times quantity to the matching item position of
 * ownerShowcase. Enable and Disable add and remove the retrieval handler, so they should be called
 * in pairs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShowcaseSlotGUI : InventorySlotGUI
{
    [Header("-Showcase Slot GUI")]
    public List<Sprite> popularityImages;

    public Text labelUnitPrice;
    public Text labelTotalPrice;
    public Text labelUnits;

    public List<ButtonPrizeHandler> buttonPrizeHandlers;

    public List<Sprite> showcaseUpgradeSprites;

    public Image fancyCrystalImage;

    public Image baseImage;
    public Image popularityImage;
    public Selectable _selectableWithItem;

    public GameObject gameObjectFirstPrizeUnit;
    public GameObject gameObjectLabel;

    [Header("-Owner Showcase")]
    public Showcase ownerShowcase;

    [ContextMenu("GetReferences")]
    public override void GetReferences()
    {
        base.GetReferences();
        
        // The label is found by name and its texts by child index 0, 2 and 3, skipping 1.
        // Reordering the label's children breaks these references.
        gameObjectLabel = transform.Find("Showcase_Label_Image").gameObject;
        labelUnitPrice = gameObjectLabel.transform.GetChild(0).GetComponent<Text>();
        labelTotalPrice = gameObjectLabel.transform.GetChild(2).GetComponent<Text>();
        labelUnits = gameObjectLabel.transform.GetChild(3).GetComponent<Text>();

        // The list is cleared before refilling so that running this from the context menu again
        // does not duplicate handlers. Each child of the unit price text supplies one entry.
        buttonPrizeHandlers.Clear();
        foreach (Transform button in labelUnitPrice.transform)
        {
            buttonPrizeHandlers.Add(button.gameObject.GetComponent<ButtonPrizeHandler>());
        }

        _selectableWithItem = gameObjectLabel.GetComponent<Selectable>();

        imageOutline.sprite = data.spriteShowcaseOutline;
        textQuantity.color = new Color32(255, 255, 255, 255);
    }

    protected override void Awake()
    {
		// The subscriptions use the serialized list, so GetReferences must already have filled it
		// when the object awakes.
		for(int i = 0; i < buttonPrizeHandlers.Count; i++)
		{
            buttonPrizeHandlers[i].OnAdd += AddMoney;
            buttonPrizeHandlers[i].OnSubtract += SubtractMoney;
		}

        base.Awake();
    }

	public override bool SetItemStack(ItemStack stack, bool forInitialize = false)
	{
        bool success = base.SetItemStack(stack, forInitialize);

        // The showcase position is updated whether or not the base placement succeeded, and the
        // base result is returned unchanged.
        ownerShowcase.SetItemInPosition(stack, slotIndex);

        if (item != null)
        {
            ItemPriceInfo.Popularity popularity = ItemPriceManager.Instance.GetPopularity(stack.master);
            // The popularity value is cast to an index into popularityImages and the tag colour
            // array, so both need an entry for every popularity value in enum order.
            popularityImage.sprite = popularityImages[(int)popularity];
            popularityImage.SetNativeSize();
            // A normal placement replaces the price with the autocomplete price. An initializing
            // call keeps the stored unitSellingPrice and only displays it, for example 120 × 3
            // sends 360 to the showcase.
            if (!forInitialize)
            {
                ResetEditingPrize();
            }
			else
			{
                SetLabelNumber(stack.unitSellingPrice, stack.Quantity);
                ownerShowcase.itemPositions[slotIndex].SetPrice(stack.unitSellingPrice * stack.Quantity);
            }

			Image imageTagBg = _selectableWithItem.GetComponent<Image>();
            if (imageTagBg)
            {
                imageTagBg.color = Constants.GetColorArray("popularityTagColor")[(int)popularity];
            }
        }
        else
        {
            // Empty slot shows the Low popularity icon but the Neutral tag colour.
            popularityImage.sprite = popularityImages[(int)ItemPriceInfo.Popularity.Low];
            popularityImage.SetNativeSize();
            SetLabelNumber(0, 0);
            ownerShowcase.itemPositions[slotIndex].SetPrice(0);
            Image imageTagBg = _selectableWithItem.GetComponent<Image>();
            if (imageTagBg)
            {
                imageTagBg.color = Constants.GetColorArray("popularityTagColor")[(int)ItemPriceInfo.Popularity.Neutral];
            }
        }
        return success;
    }

	protected override void OnItemPicked()
	{
        base.OnItemPicked();
        // This is a Unity object truth test. The label is zeroed only when no stack remains after
        // the pick.
        if (!itemStack)
        {
            SetLabelNumber(0, 0);
        }
    }

    /// <summary>
    /// This override has no body, so dropping from a showcase slot does nothing here.
    /// </summary>
    public override void DropItem()
    {
    }

    public void Enable()
    {
        GameSlot gameSlot = GameManager.Instance.currentGameSlot;
        int shopLevel = gameSlot.townboardSaveInfo.GetShopLevel();
        // If the shop level is past the end of the sprite list, the current base sprite is kept.
        if (shopLevel < showcaseUpgradeSprites.Count)
        {
            baseImage.sprite = showcaseUpgradeSprites[shopLevel];
        }
        
        for (int i = 0; i < buttonPrizeHandlers.Count; i++)
        {
            buttonPrizeHandlers[i].Enable();
        }

        gameObjectLabel.GetComponent<Button>().interactable = true;

        // Calling Enable twice without Disable in between would add this handler twice.
        ownerShowcase.itemPositions[slotIndex].OnItemRetrieved += ShowcaseSlot_OnItemRetrieved;
    }
    /// <summary>
    /// When the showcase reports that its item was taken, the slot is emptied and that position's
    /// price is zeroed.
    /// </summary>
    private void ShowcaseSlot_OnItemRetrieved()
    {
        SetItem(null, 0, false);
        ownerShowcase.itemPositions[slotIndex].SetPrice(0);
    }

    public void Disable()
    {
        for (int i = 0; i < buttonPrizeHandlers.Count; i++)
        {
            buttonPrizeHandlers[i].Disable();
        }

        ownerShowcase.itemPositions[slotIndex].OnItemRetrieved -= ShowcaseSlot_OnItemRetrieved;
    }
    public void CommitEditingPrize()
    {
        // The buttons only edit the label text, so the stack keeps its old price until this commit
        // reads the label back.
        itemStack.unitSellingPrice = ParseLabelNumber();
        ownerShowcase.itemPositions[slotIndex].SetPrice(itemStack.unitSellingPrice * itemStack.Quantity);
    }
    /// <summary>
    /// Tries the last known price for Cheap, then TooCheap, Expensive and TooExpensive, and keeps
    /// the first positive one. If none is positive, the TooExpensive result is used as it is.
    /// </summary>
    public void ResetEditingPrize()
    {
        int autocompletePrice = ItemPriceManager.Instance.GetLastPrice(item, ItemPriceValoration.Cheap);
        if (autocompletePrice <= 0)
        {
            autocompletePrice = ItemPriceManager.Instance.GetLastPrice(item, ItemPriceValoration.TooCheap);
        }
        if (autocompletePrice <= 0)
        {
            autocompletePrice = ItemPriceManager.Instance.GetLastPrice(item, ItemPriceValoration.Expensive);
        }
        if (autocompletePrice <= 0)
        {
            autocompletePrice = ItemPriceManager.Instance.GetLastPrice(item, ItemPriceValoration.TooExpensive);
        }

        itemStack.unitSellingPrice = autocompletePrice;
        SetLabelNumber(itemStack.unitSellingPrice, itemStack.Quantity);
        ownerShowcase.itemPositions[slotIndex].SetPrice(itemStack.unitSellingPrice * itemStack.Quantity);

    }
    private int ParseLabelNumber()
    {
        string rawString = labelUnitPrice.text;
        // Removes each tag from the first '<' to the first '>'. For example
        // "<color=#32323244>000</color>120" becomes "000120", which parses to 120. int.Parse
        // throws if anything other than digits remains.
        while(rawString.Contains("<"))
        {
            int indexStart = rawString.IndexOf('<');
            int indexEnd = rawString.IndexOf('>') + 1;
            rawString = rawString.Remove(indexStart, indexEnd - indexStart);
        }

        return int.Parse(rawString);
    }

    private void SetLabelNumber(int unitPrice, int units)
    {
        // The format pads to at least six digits, so 120 becomes "000120".
        string priceString = unitPrice.ToString("000000");

        // Leading zeros are wrapped in a translucent grey colour tag, and only the significant
        // digits keep the normal colour.
        if (priceString[0] == '0')
        {
            if (unitPrice == 0)
            {
                // For a price of 0 all six zeros stay grey: the closing tag goes at the end.
                priceString += "</color>";
            }
            else
            {
                // Index 0 is already known to be '0'. The closing tag goes before the first
                // nonzero digit, so for "000120" it is inserted at i = 3.
                for (int i = 1; i < priceString.Length; i++)
                {
                    if (priceString[i] != '0')
                    {
                        priceString = priceString.Insert(i, "</color>");
                        break;
                    }
                }
            }

            labelUnitPrice.text = "<color=#32323244>" + priceString;
        }
        else
        {
            // Prices of 100000 or more have no leading zero and are shown without tags.
            labelUnitPrice.text = priceString;
        }

        

        // The "0." format prints the value as an integer with no decimal part.
        labelTotalPrice.text = (unitPrice * units).ToString("0.");
        labelUnits.text = "x" + units.ToString("0.");
    }

    private void AddMoney(int moneyToAdd)
    {
        int currentMoney = ParseLabelNumber();
        // The result is clamped to 0..999999 so it always fits the six-digit label, for example
        // 999950 + 100 gives 999999. Only the label changes until CommitEditingPrize runs.
        currentMoney = Mathf.Clamp(currentMoney + moneyToAdd, 0, 999999);
        SetLabelNumber(currentMoney, itemStack.Quantity);
    }
    private void SubtractMoney(int moneyToAdd)
    {
        int currentMoney = ParseLabelNumber();
        // The amount is subtracted and floored at 0, so 50 − 100 shows 0.
        currentMoney = Mathf.Clamp(currentMoney - moneyToAdd, 0, 999999);
        SetLabelNumber(currentMoney, itemStack.Quantity);
    }

    protected override bool CanPlaceItem(ItemStack stack)
    {
        // A showcase slot accepts any stack.
        return true;
    }
}
