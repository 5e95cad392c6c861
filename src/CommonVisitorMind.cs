using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the shop's visitor minds. Holds the shop points every visitor shares (set by
/// ShopManager.RefreshItemPositions), the target point this visitor occupies and its animations,
/// and judges showcase prices.
/// </summary>
public class CommonVisitorMind : Mind
{
    public static List<ShowcaseSlot> _showcasePoints = new List<ShowcaseSlot>();

    public static List<TargetPoint> _interestingPoints = new List<TargetPoint>();

    public static ChestVisitorSlot _salesBoxPoint;

    protected VisitorAnimations _visitorAnimations;

    /// <summary>
    /// The point this visitor walks to or stands on; it stays marked in use until freed.
    /// </summary>
    protected TargetPoint _lastTargetPoint;

    private void Awake()
    {
        _visitorAnimations = GetComponent<VisitorAnimations>();
    }

    /// <summary>
    /// Releases the point held before, takes the new one and walks to it.
    /// </summary>
    protected void MoveToTargetPoint(TargetPoint point)
    {
        FreeLastTargetPoint();
        if (point == null)
        {
            return;
        }
        _lastTargetPoint = point;
        point.InUse = true;
        m_OwnerBody.MoveTo(point.transform.position);
    }

    protected void FreeLastTargetPoint()
    {
        if (_lastTargetPoint)
        {
            _lastTargetPoint.InUse = false;
        }
        _lastTargetPoint = null;
    }

    /// <summary>
    /// A visitor removed from the shop (at closing time, in whatever state) gives its point back, so the next
    /// visitors can use it.
    /// </summary>
    private void OnDestroy()
    {
        FreeLastTargetPoint();
    }

    protected void ShowBubbleWithSpriteForTime(Sprite sprite, float time = 2f)
    {
        _visitorAnimations.PlayBubbleAnimationWithSprite(sprite);
        CancelInvoke("HideSpriteBubble");
        Invoke("HideSpriteBubble", time);
    }

    private void HideSpriteBubble()
    {
        _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable);
    }

    /// <summary>
    /// A showcase slot is worth a visit while it holds a stack that can be taken.
    /// </summary>
    protected virtual bool IsShowcaseInteresting(ShowcaseSlot slot)
    {
        return slot != null && slot.itemStack && slot.canPick;
    }

    /// <summary>
    /// Judges the stack's unit price against the item's value (ItemPriceManager.GetCorrectPrice).
    /// Below the cheap limit it is too cheap; up to the value, raised by the visitor's overprice,
    /// it is cheap; up to the expensive limit it is expensive; above it, too expensive. Items
    /// without value (generated ones) are ignored. Example with value 100, limits -0.1 and 0.1 and
    /// no overprice: 89 too cheap, 90-100 cheap, 101-110 expensive, 111 too expensive.
    /// </summary>
    protected ItemPriceValoration GetPriceValoration(ItemStack stack, float overprice)
    {
        ItemPriceManager prices = ItemPriceManager.Instance;
        int value = prices.GetCorrectPrice(stack.master);
        if (value <= 0)
        {
            return ItemPriceValoration.Ignore;
        }
        int price = stack.unitSellingPrice;
        if (price < prices.GetCheapPrice(stack.master, overprice))
        {
            return ItemPriceValoration.TooCheap;
        }
        if (price <= (int)(value * (1f + overprice)))
        {
            return ItemPriceValoration.Cheap;
        }
        if (price <= prices.GetExpensivePrice(stack.master, overprice))
        {
            return ItemPriceValoration.Expensive;
        }
        return ItemPriceValoration.TooExpensive;
    }
}
