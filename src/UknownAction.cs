/// <summary>
/// Hides what its stack is: slots and the world show the unknown-item sprite until the effect is
/// removed, which the dungeon results do when the hero gets home.
/// </summary>
public class UknownAction : InventorySlotAction
{
}
