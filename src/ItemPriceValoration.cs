/// <summary>
/// A visitor's opinion of a showcase price against the item's value. The values index
/// ItemPriceInfo.lastPricePerOpinion, so their order is part of the saved data.
/// </summary>
public enum ItemPriceValoration
{
    Ignore,
    TooCheap,
    Cheap,
    Expensive,
    TooExpensive
}
