/*
 * Shows and edits the item in one equipment slot of the hero's inventory. A stack is placed only
 * if CheckIfCanEquipItem allows it for this slot's type, and an accepted stack is then written to
 * the hero's equipped items. UpdateItem reads equippedItems back into the slot with forInitialize
 * set, so that path skips the write-back. The Potion slot also switches the HUD consumable icon.
 */
using DG.Tweening;
using UnityEngine;

public class EquipmentInventorySlotGUI : InventorySlotGUI
{
    [UnityEngine.Header("-Equipment Inventory Slot GUI")]
    public HeroMerchantInventory.EquipmentSlot type;

    [ContextMenu("GetReferences - EquipmentInventorySlot")]
    public override void GetReferences()
    {
        base.GetReferences();

        // Picks the empty-slot sprite for this type; Ability1 and Ability2 leave the sprite as it
        // is.
        switch (type) {
            case HeroMerchantInventory.EquipmentSlot.Head:
                imageItem.sprite = data.imageHeadEquipmentBase;
                break;
            case HeroMerchantInventory.EquipmentSlot.Body:
                imageItem.sprite = data.imageHeadBodyEquipmentBase;
                break;
            case HeroMerchantInventory.EquipmentSlot.Boots:
                imageItem.sprite = data.imageHeadBootsEquipmentBase;
                break;
            case HeroMerchantInventory.EquipmentSlot.Weapon1:
                imageItem.sprite = data.imageWeaponEquipmentBase;
                break;
            case HeroMerchantInventory.EquipmentSlot.Weapon2:
                imageItem.sprite = data.imageWeaponEquipmentBase;
                break;
            case HeroMerchantInventory.EquipmentSlot.Ability1:
                break;
            case HeroMerchantInventory.EquipmentSlot.Ability2:
                break;
            case HeroMerchantInventory.EquipmentSlot.Potion:
                imageItem.sprite = data.imagePotionEquipmentBase;
                break;
        }
    }
    public override bool SetItemStack(ItemStack stack, bool forInitialize = false)
    {
        // If the check fails, the base placement never runs, but the potion icon and image
        // enabling below still run.
        bool success = HeroMerchant.Instance.heroMerchantInventory.CheckIfCanEquipItem(stack, type);
        if (success) {
            success = base.SetItemStack(stack, forInitialize);
            if(!forInitialize) {
                //  try to place the item on hero
                if(success){
                    // Uses the itemStack field, which the base call has just set, rather than the
                    // stack argument.
                    success = HeroMerchant.Instance.heroMerchantInventory.SetEquippedItemByType(itemStack, type);
                }
            }
        }

        // The icon follows itemStack whether or not this call succeeded.
        if(type == HeroMerchantInventory.EquipmentSlot.Potion) {
            if(itemStack != null) GUIManager.Instance.HUDSPanel.SetPotionConsumableIcon();
            else GUIManager.Instance.HUDSPanel.SetEmptyConsumableIcon();
        }

        imageItem.enabled = true;
        return success;
    }
    public override void UpdateItem()
    {
        // Casting the enum to int means equippedItems must be ordered like EquipmentSlot.
        SetItemStack(HeroMerchant.Instance.heroMerchantInventory.equippedItems[(int)type], true);   
    }
    public override void DropItem()
    {
        base.DropItem();
        HeroMerchant.Instance.heroMerchantInventory.SetEquippedItemByType(null, type);
    }
    protected override bool CanPlaceItem(ItemStack stack)
    {
        return HeroMerchant.Instance.heroMerchantInventory.CheckIfCanEquipItem(stack, type);
    }
}
