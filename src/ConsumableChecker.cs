/// <summary>
/// Handed to a consumable's CanConsume message; the item's effect component clears canConsume when
/// it cannot be used now (for example a healing potion at full health).
/// </summary>
public class ConsumableChecker
{
    public bool canConsume = true;
}
