/// <summary>
/// Destroys the stacks in its directions when the dungeon results settle the bag
/// (DungeonResultsPanel.SetBagResult).
/// </summary>
public class ExplodeInventoryAction : InventorySlotAction
{
}
