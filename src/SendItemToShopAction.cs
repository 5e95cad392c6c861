using System;
using UnityEngine;

/// <summary>
/// Sends the stacks in its directions home: they leave the bag for the rescued items, which the
/// shop puts into its chests when it loads (ShopManager.RecoverRescuedItems).
/// </summary>
public class SendItemToShopAction : InventorySlotAction
{
    /// <summary>
    /// Raised with the bag index whose stack was sent to the shop.
    /// </summary>
    public static event Action<int> OnSendToShopActionApplied;

    protected override void OnStackAffected(int index)
    {
        HeroMerchantInventory inventory = HeroMerchant.Instance.heroMerchantInventory;
        ItemStack stack = inventory.GetItem(index);
        GameObject rescuedItems = GameObject.Find("RescuedItems");
        if (!stack || !rescuedItems)
        {
            return;
        }
        inventory.SetItem(null, index);
        stack.transform.SetParent(rescuedItems.transform);
        if (stack.effect)
        {
            stack.effect.Destroy();
            stack.effect = null;
        }
        if (OnSendToShopActionApplied != null)
        {
            OnSendToShopActionApplied(index);
        }
    }
}
