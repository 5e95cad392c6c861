/// <summary>
/// The hero's utility items, each with its own inventory slot (UtilityInventorySlot.utility).
/// </summary>
public enum UtilityItem
{
    Pendant,
    Mirror,
    Emblem
}
