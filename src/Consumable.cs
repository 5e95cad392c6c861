using System;
using UnityEngine;

/// <summary>
/// Makes an item stack usable. Init adds the effect component named by the master's
/// consumableEffectName (HPPotionI, SpeedPotion...); using the stack asks that component through
/// the CanConsume message, then sends Consume and spends one unit.
/// </summary>
public class Consumable : MonoBehaviour
{
    public ConsumableItemMaster consumableMaster;

    public void Init(ConsumableItemMaster master)
    {
        consumableMaster = master;
        if (string.IsNullOrEmpty(master.consumableEffectName))
        {
            return;
        }
        Type effectType = Type.GetType(master.consumableEffectName);
        if (effectType == null || !typeof(Component).IsAssignableFrom(effectType))
        {
            Debug.LogError("Consumable effect not found: " + master.consumableEffectName);
            return;
        }
        if (!GetComponent(effectType))
        {
            gameObject.AddComponent(effectType);
        }
    }

    /// <summary>
    /// Returns whether one unit was used.
    /// </summary>
    public bool SendConsumeEvent()
    {
        ItemStack stack = GetComponent<ItemStack>();
        if (stack && stack.Quantity <= 0)
        {
            return false;
        }
        ConsumableChecker checker = new ConsumableChecker();
        gameObject.SendMessage("CanConsume", checker, SendMessageOptions.DontRequireReceiver);
        if (!checker.canConsume)
        {
            return false;
        }
        gameObject.SendMessage("Consume", SendMessageOptions.DontRequireReceiver);
        if (stack)
        {
            stack.Quantity--;
        }
        return true;
    }
}
