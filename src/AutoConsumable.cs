using UnityEngine;

/// <summary>
/// Marks a stack that is used as soon as it is picked up instead of taking a bag slot
/// (HeroMerchantInventory.TryAddItem consumes it through its Consumable).
/// </summary>
public class AutoConsumable : MonoBehaviour
{
}
