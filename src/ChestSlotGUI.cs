using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//Script for the slots in the chest. We need a different one because the first ChestSlotGUI's slots needs to know what chest it is.
public class ChestSlotGUI : InventorySlotGUI
{
	[Header("-ChestSlotGUI")]

	public Chest ownerChest;
	public bool doesNotChangeOutline;

	[ContextMenu("GetReferences")]
	public override void GetReferences()
	{
		base.GetReferences();
		textQuantity.color = Color.white;
	}

	public void Init(Chest c, int index)
	{
		//Pass the ItemStack reference to the Slot corresponding on the index, then we show the item
		ownerChest = c;
		slotIndex = index;

		// Indexes beyond the stored contents keep whatever stack the slot showed before.
		if (index < ownerChest.ChestContent.Count)
		{
			//Initialize the slot with the item in the chest
			SetItemStack(ownerChest.ChestContent[slotIndex], true);
		}
	}

	public override bool SetItemStack(ItemStack stack, bool forInitialize = false)
	{
		if (base.SetItemStack(stack, forInitialize))
		{
			// Writes to the chest only on a real change. During initialization the chest already
			// holds this stack, so nothing is written back.
			if (!forInitialize)
			{
				//Only set the item when not initializing
				if (ownerChest.ChestContent[slotIndex] != stack)
				{
					ownerChest.SetItem(stack, slotIndex);
				}
				ownerChest.RefreshIndex();
			}

			SetChestOutline();
			return true;
		}
		return false;
	}

	void SetChestOutline()
	{
		if (doesNotChangeOutline)
		{
			return;
		}

		//Change the chest color frame for a custom one only when there is an item inside the chest and the item has an effect.
		imageOutline.overrideSprite = item == null || !effect ? data.spriteChestOutline : data.spriteChestOutlineEffect;

		//Based on the type of Chest, the color will change.
		switch (ownerChest.type)
		{
			// A wooden chest with no ShopManager uses the plain wooden colour. In a shop, the
			// sales box gets its own colour and other wooden chests use the shop colour.
			case Chest.chestType.WOOD: imageOutline.color = !ShopManager.Instance ? data.colorWoodenOutline : ownerChest == ShopManager.Instance.references.salesBox ? data.colorSalesBoxOutline : data.colorWoodenShopOutline; break;
			case Chest.chestType.IRON: imageOutline.color = data.colorIronOutline; break;
			case Chest.chestType.GOLD: imageOutline.color = data.colorGoldOutline; break;
			case Chest.chestType.BLUE: imageOutline.color = data.colorBlueOutline; break;
			case Chest.chestType.PURPLE: imageOutline.color = data.colorPurpleOutline; break;
			case Chest.chestType.PIRATE: imageOutline.color = data.colorPirateOutline; break;
			case Chest.chestType.PEDESTAL: imageOutline.color = data.colorPedestalOutline; break;
		}
	}

	public override void UpdateItem()
	{
		SetItemStack(ownerChest.ChestContent[slotIndex], true);
	}

	public override void DropItem()
	{
		base.DropItem();
		ownerChest.ChestContent[slotIndex] = null;
	}

	protected override void _Show(bool show)
    {
        base._Show(show);

		SetChestOutline();

	}

	/// <summary>
	/// Chest slots accept any stack. Placement rules are checked in the chest itself, for example
	/// by CanPlaceItemAt.
	/// </summary>
	protected override bool CanPlaceItem(ItemStack stack)
    {
		return true;
	}
}
