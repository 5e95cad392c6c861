using UnityEngine;

/// <summary>
/// The pick-up area of an item lying in the world: while CanPick, the hero walking over it takes the item into his
/// bag, as much of it as fits.
/// </summary>
public class PickOnWalk : MonoBehaviour
{
    private bool _canPick;

    public bool CanPick
    {
        get { return _canPick; }
        set { _canPick = value; }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        TryPick(other);
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        TryPick(other);
    }

    private void TryPick(Collider2D other)
    {
        if (!_canPick || other.tag != "Player" || !HeroMerchant.Instance)
        {
            return;
        }

        ItemStack stack = GetComponentInParent<ItemStack>();
        if (stack == null || !HeroMerchant.Instance.heroMerchantInventory.TryAddItem(stack))
        {
            return;
        }

        if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
        {
            DungeonManager.Instance.currentDungeonRoom.RemoveDropItem(stack);
        }
        if (stack.Quantity == 0)
        {
            Destroy(stack.gameObject);
        }
    }
}
