using System;

/// <summary>
/// Breaks the effects of the stacks in its directions: placed in the bag, or with a stack placed
/// next to it, the neighbour loses its effect.
/// </summary>
public class BreakEffectAction : InventorySlotAction
{
    /// <summary>
    /// Raised with the bag index whose stack lost its effect.
    /// </summary>
    public static event Action<int> OnBreakEffectApplied;

    protected override void OnStackAffected(int index)
    {
        HeroMerchantInventory inventory = HeroMerchant.Instance.heroMerchantInventory;
        ItemStack stack = inventory.GetItem(index);
        if (!stack || !stack.effect)
        {
            return;
        }
        stack.effect.Destroy();
        stack.effect = null;
        inventory.RefreshSlotAt(index);
        if (OnBreakEffectApplied != null)
        {
            OnBreakEffectApplied(index);
        }
    }
}
