/// <summary>
/// Turns the stack in its first direction into copies of its own item when the dungeon results
/// settle the bag (DungeonResultsPanel.SetBagResult).
/// </summary>
public class TransmuteSlotAction : InventorySlotAction
{
}
