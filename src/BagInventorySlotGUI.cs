/// <summary>
/// A slot of the hero's bag in the inventory panels; slotIndex is the bag index it shows and
/// writes to.
/// </summary>
public class BagInventorySlotGUI : InventorySlotGUI
{
    public override bool SetItemStack(ItemStack stack, bool forInitialize = false)
    {
        bool success = base.SetItemStack(stack, forInitialize);
        // On initialize the stack already comes from the bag, so nothing is written back.
        if (success && !forInitialize)
        {
            HeroMerchantInventory inventory = HeroMerchant.Instance.heroMerchantInventory;
            ItemStack current = inventory.GetItem(slotIndex);
            if (current != stack)
            {
                // Emptying first lets the bag raise its removal events for the stack replaced.
                if (current != null && stack != null)
                {
                    inventory.SetItem(null, slotIndex);
                }
                success = inventory.SetItem(stack, slotIndex);
            }
        }
        return success;
    }

    public override void UpdateItem()
    {
        SetItemStack(HeroMerchant.Instance.heroMerchantInventory.GetItem(slotIndex), true);
    }

    public override void DropItem()
    {
        base.DropItem();
        HeroMerchant.Instance.heroMerchantInventory.SetItem(null, slotIndex);
    }

    protected override bool CanPlaceItem(ItemStack stack)
    {
        return HeroMerchant.Instance.heroMerchantInventory.CanPlaceItemAt(stack, slotIndex);
    }
}
