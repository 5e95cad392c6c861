/*
 * Drives one shop visitor as a state machine that the agent system ticks. Tick dispatches on the
 * top-level State to a step method, and the Showcase and Paying states run their own sub-state
 * machines. ProcessMessage only sets flags and stores values; the step methods read those on later
 * ticks, so a message has no effect until the current state checks it. A visitor wanders between
 * interesting points, judges showcase prices, and either buys by queueing at the cash point or
 * takes stock from the sales box. Every visit ends by walking to the shop exit, where the visitor
 * destroys itself.
 */
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using System;
using System.Collections.Generic;
using UnityEngine;

public class VisitorMind : CommonVisitorMind
{
    /// <summary>
    /// Holds a showcase the visitor turned down, together with its unit price at that moment.
    /// IsShowcaseInteresting uses this to make the slot attractive again once the price changes.
    /// </summary>
    [Serializable]
    private class RejectedShowcaseSlot
    {
        public ShowcaseSlot slot;

        public int lastPrize;

        public RejectedShowcaseSlot(ShowcaseSlot s)
        {
            slot = s;
            lastPrize = s.itemStack.unitSellingPrice;
        }
    }

    public enum ItemCategory
    {
        AllItems,
        MerchantItems,
        HeroItems
    }

    public enum VisitShowcaseTypes
    {
        Linear,
        Random
    }

    /// <summary>
    /// Records which destination the current body movement was started for. A step method that
    /// finds the body stopped uses it to tell arrival apart from the need to start walking.
    /// </summary>
    private enum MovingTo
    {
        None,
        LeavingPoint,
        Showcase,
        CashQueue,
        SalesBox
    }

    private enum State
    {
        Visiting,
        Showcase,
        SalesBox,
        Paying,
        Shocked,
        Robbed,
        Leaving
    }

    private enum ShowcaseState
    {
        Approaching,
        Validating,
        Pick,
        Exit
    }

    private enum PayingState
    {
        Approaching,
        WaitInQueue,
        WaitInCashPoint,
        Exit
    }

    private const float _showcaseValidateTime = 1f;

    [HeaderAttribute("Showcase Visitor")]
    public bool visitShowcase;

    public bool visitOnlyCoolShowcase;

    /// <summary>
    /// Filters showcase items: MerchantItems excludes EquipmentItemMaster items, and HeroItems
    /// accepts only those.
    /// </summary>
    public VisitorMind.ItemCategory interestedIn;

    /// <summary>
    /// Passed to GetPriceValoration along with the item whenever a showcase price is judged.
    /// </summary>
    public float overprice;

    [SerializeField]
    private VisitorMind.VisitShowcaseTypes visitShowcaseType;

    public bool visitSalesBox;

    /// <summary>
    /// Compared against Random.value in the range 0 to 1. A value of 0.25 sends roughly one
    /// decision in four to a non-empty sales box.
    /// </summary>
    public float visitSalesBoxProb;

    public bool visitAlsoInterestingPoints;

    [RangeAttribute(0f, 1f)]
    public float visitInterestingPointsProb;

    /// <summary>
    /// Patience at the queue or the cash point, in the same units as the tick delta. It is
    /// multiplied by the shop's patientCustomers stat when the visitor reaches its queue spot.
    /// </summary>
    public float maxWaitingTime;

    [HeaderAttribute("Showcase Visitor")]
    public int minInterestingPoints = 3;

    public int maxInterestingPoints = 5;

    [HeaderAttribute("Selective buyer")]
    public Sprite spriteVisitorType;

    private List<VisitorMind.RejectedShowcaseSlot> _rejectedShowcasePoints;

    private GameObject _leavingShopPoint;

    private VisitorMind.State _state;

    private VisitorMind.ShowcaseState _showcaseState;

    private VisitorMind.PayingState _payingState;

    private VisitorMind.MovingTo _movingTo;

    /// <summary>
    /// Countdown shared by all states. Steps subtract delta and act only once it is used up, and
    /// each transition sets it to the delay it needs.
    /// </summary>
    private float _lapse;

    /// <summary>
    /// Counts TooExpensive verdicts; at three the visitor leaves instead of browsing on.
    /// </summary>
    private int _overpricedShowcasesVisited;

    private int _interestingPointsToVisit;

    private bool _isShopClosed;

    private bool _robbed;

    private bool _shocked;

    private Vector3 _shockedPosition = default(Vector3);

    private ShowcaseSlot _showcaseSelected;

    private bool _showcaseValidated;

    private ItemPriceValoration _showcaseValoration;

    /// <summary>
    /// Set by BubbleAnimationEndedMessage and cleared whenever a new bubble has to be waited for.
    /// _bubbleAnimationEndedType tells which bubble finished.
    /// </summary>
    private bool _bubbleAnimationEnded;

    private BubbleAnimation _bubbleAnimationEndedType;

    private ItemStack _pickedItem;

    /// <summary>
    /// Showcases this visitor has already chosen. IsShowcaseInteresting skips them, except for a
    /// rejected slot whose price has since changed.
    /// </summary>
    private List<ShowcaseSlot> _showcasesVisited;

    private Type _selectiveItemToBuy;

    /// <summary>
    /// Set by AdvanceInQueueMessage and consumed by PayingWaitInQueueState, which walks the visitor
    /// to _nextQueuePosition.
    /// </summary>
    private bool _hasToAdvanceInQueue;

    private int _nextQueuePosition;

    /// <summary>
    /// Position returned by ShopManager.WaitInCashQueue. Zero means the visitor is at the cash
    /// point itself; higher values are places in the line.
    /// </summary>
    private int _queuePosition;

    private bool _buyTransactionComplete;

    public ItemPriceValoration LastItemValoration
    {
        get
        {
            return _showcaseValoration;
        }
        set
        {
            _showcaseValoration = value;
        }
    }

    public VisitorMind()
    {
    }

    private void Start()
    {
        _showcasesVisited = new List<ShowcaseSlot>();
        _leavingShopPoint = ShopManager.Instance.references.shopExit.gameObject;
        _rejectedShowcasePoints = new List<VisitorMind.RejectedShowcaseSlot>();
        _isShopClosed = false;
        _robbed = false;
        _lapse = 0f;
        // Random.Range with int arguments excludes the upper bound, so with 3 and 5 the visitor
        // gets 3 or 4 interesting-point visits.
        _interestingPointsToVisit = UnityEngine.Random.Range(minInterestingPoints, maxInterestingPoints);
        _movingTo = VisitorMind.MovingTo.None;
        _state = VisitorMind.State.Visiting;
        // The optional visitor-type sprite is shown in a bubble for two seconds on arrival.
        if (spriteVisitorType)
        {
            ShowBubbleWithSpriteForTime(spriteVisitorType, 2f);
        }
    }

    public override bool ProcessMessage(AgentSystemMessage message)
    {
        // Every message is acknowledged by returning true, and unrecognised types change nothing.
        if (message is CloseShopMessage)
        {
            _isShopClosed = true;
        }
        else if (message is BubbleAnimationEndedMessage)
        {
            Debug.Log("Message 1");
            _bubbleAnimationEnded = true;
            BubbleAnimationEndedMessage bubbleAnimationEndedMessage = message as BubbleAnimationEndedMessage;
            _bubbleAnimationEndedType = bubbleAnimationEndedMessage.animation;
        }
        else if (message is AdvanceInQueueMessage)
        {
            _hasToAdvanceInQueue = true;
            AdvanceInQueueMessage advanceInQueueMessage = message as AdvanceInQueueMessage;
            _nextQueuePosition = advanceInQueueMessage.nextPosition;
            Debug.Log("Has to advance queue to position" + _nextQueuePosition);
        }
        else if (message is BuyTransactionCompleteMessage)
        {
            _buyTransactionComplete = true;
        }
        else if (message is YouAreBeingRobbedMessage)
        {
            // Dropping _pickedItem stops Tick from repositioning the item, and the visitor no
            // longer holds it when it leaves.
            _robbed = true;
            _pickedItem = null;
        }
        else if (message is SeenSomethingHorribleMessage)
        {
            _shocked = true;
            _shockedPosition = (message as SeenSomethingHorribleMessage).position;
        }
        return true;
    }

    public override void Tick(float delta)
    {
        switch (_state)
        {
            case VisitorMind.State.Visiting:
                VisitingStep(delta);
                break;
            case VisitorMind.State.Showcase:
                ShowcaseStep(delta);
                break;
            case VisitorMind.State.SalesBox:
                SalesBoxStep(delta);
                break;
            case VisitorMind.State.Paying:
                PayingStep(delta);
                break;
            case VisitorMind.State.Robbed:
                RobbedStep(delta);
                break;
            case VisitorMind.State.Leaving:
                LeavingStep(delta);
                break;
        }
        // Keeps the carried item 12 units out from the visitor along its current facing, every
        // tick.
        if (_pickedItem != null)
        {
            _pickedItem.transform.localPosition = _visitorAnimations.GetFacing() * 12f;
        }
    }

    /// <summary>
    /// Clears the validation and bubble flags so the next showcase is judged from scratch. The
    /// lapse delays the next browsing decision.
    /// </summary>
    protected void ChangeToVisiting(float lapse)
    {
        _lapse = lapse;
        _state = VisitorMind.State.Visiting;
        _showcaseValidated = false;
        _bubbleAnimationEnded = false;
    }

    protected void ChangeToShowcase(ShowcaseSlot slot)
    {
        _showcaseSelected = slot;
        // A revisited slot is removed from the rejected list, so its price is judged again and
        // recorded anew if it is turned down.
        _rejectedShowcasePoints.RemoveAll((VisitorMind.RejectedShowcaseSlot x) => (object)x.slot == _showcaseSelected);
        _state = VisitorMind.State.Showcase;
        _showcaseState = VisitorMind.ShowcaseState.Approaching;
    }

    protected void ChangeToSalesBox()
    {
        _state = VisitorMind.State.SalesBox;
    }

    protected void ChangeToPaying()
    {
        _state = VisitorMind.State.Paying;
        _payingState = VisitorMind.PayingState.Approaching;
        _movingTo = VisitorMind.MovingTo.None;
        // Joins the cash queue immediately; the returned position decides where
        // PayingApproachingState walks.
        _queuePosition = ShopManager.Instance.WaitInCashQueue(this.m_Owner as Visitor);
    }

    /// <summary>
    /// Stops the visitor and raises the Warning bubble. RobbedStep waits out the lapse, then waits
    /// for that Warning bubble to report ended before leaving.
    /// </summary>
    protected void ChangeToRobbed(float lapse)
    {
        _state = VisitorMind.State.Robbed;
        _movingTo = VisitorMind.MovingTo.None;
        _lapse = lapse;
        m_OwnerBody.Stop();
        _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Warning);
        Debug.Log("ChangeToRobbed 1");
        _bubbleAnimationEnded = false;
        DarkTonic.MasterAudio.MasterAudio.PlaySound("shop_thief_warning", 1f, null, 0f, null, false, false);
    }

    protected void ChangeToLeaving()
    {
        // Resets the move target so LeavingStep starts a fresh walk to the exit on its first
        // stopped tick.
        _movingTo = VisitorMind.MovingTo.None;
        _state = VisitorMind.State.Leaving;
        m_OwnerBody.Stop();
        _visitorAnimations.StopOverridingFacing(0f);
        _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable);
        if (_pickedItem != null)
        {
            _pickedItem = null;
        }
    }

    private void VisitingStep(float delta)
    {
        // A closed shop overrides every other decision in this state.
        if (_isShopClosed)
        {
            ChangeToLeaving();
            return;
        }
        // A shock stops the visitor, makes it jump and look toward the reported position.
        // ChangeToVisiting(0f) zeroes the lapse so no earlier wait delays the next decision, and
        // the flag is consumed.
        if (_shocked)
        {
            this.m_OwnerBody.Stop();
            this.m_OwnerBody.Jump(15f);
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Warning);
            _visitorAnimations.LookTo(_shockedPosition, true);
            ChangeToVisiting(0f);
            _shocked = false;
        }
        // Decisions are made only after the body has stopped and the lapse has run out.
        if (m_OwnerBody.IsMoving)
        {
            return;
        }
        if (_lapse > 0f)
        {
            _lapse -= delta;
            return;
        }
        // flag means try the sales box or a showcase this time; flag2 means wander to an
        // interesting point. With both showcases and interesting points enabled this is a coin
        // flip. Choosing to wander resets the remaining wander count to one, so that wander is
        // allowed whatever count was left.
        bool flag = false;
        bool flag2 = true;
        if (visitShowcase)
        {
            if (visitAlsoInterestingPoints)
            {
                flag = (UnityEngine.Random.value >= 0.5f);
                flag2 = !flag;
                if (flag2)
                {
                    _interestingPointsToVisit = 1;
                }
            }
            else
            {
                flag = true;
            }
        }
        if (flag)
        {
            // The sales box is chosen only when it is enabled, the roll is under visitSalesBoxProb
            // and the chest is not empty.
            if (visitSalesBox && UnityEngine.Random.value < visitSalesBoxProb && CommonVisitorMind._salesBoxPoint.chest.ChestContent.Count > 0)
            {
                ChangeToSalesBox();
            }
            else
            {
                List<ShowcaseSlot> list = CommonVisitorMind._showcasePoints.FindAll((ShowcaseSlot x) => IsShowcaseInteresting(x));
                // If the coin flip chose a showcase but none is interesting, flag2 stays false and
                // nothing happens this tick, so the decision is retried on the next tick.
                if (list.Count > 0)
                {
                    ShowcaseSlot showcaseSlot = null;
                    // Used only to check that at least one interesting slot is free. The pick is
                    // made from the full list, so the chosen slot can still be in use and is
                    // checked again below.
                    List<ShowcaseSlot> list2 = list.FindAll((ShowcaseSlot x) => !x.point.InUse);
                    if (list2.Count > 0)
                    {
                        if (visitShowcaseType == VisitorMind.VisitShowcaseTypes.Linear)
                        {
                            if (visitOnlyCoolShowcase)
                            {
                                // Orders non-cool slots before cool ones, and each group by total
                                // stack value (unit price times quantity) ascending; Reverse then
                                // puts the most valuable cool slot first. For example, cool stacks
                                // worth 50 and 80 and a plain one worth 200 sort to 200, 50, 80
                                // and reverse to 80, 50, 200.
                                list.Sort(delegate (ShowcaseSlot x, ShowcaseSlot y)
                                {
                                    if (x.isCool && !y.isCool)
                                    {
                                        return 1;
                                    }
                                    if (y.isCool && !x.isCool)
                                    {
                                        return -1;
                                    }
                                    int num = (x.itemStack.unitSellingPrice * x.itemStack.Quantity).CompareTo(y.itemStack.unitSellingPrice * y.itemStack.Quantity);
                                    if (x.isCool && y.isCool)
                                    {
                                        return num;
                                    }
                                    return num;
                                });
                                list.Reverse();
                            }
                            // Without the cool sort, Linear takes the first interesting slot in
                            // _showcasePoints order.
                            showcaseSlot = list[0];
                        }
                        else if (visitShowcaseType == VisitorMind.VisitShowcaseTypes.Random)
                        {
                            if (visitOnlyCoolShowcase)
                            {
                                // Random mode first tries a random cool slot, and falls back to
                                // any interesting slot if that yields null.
                                showcaseSlot = list.FindAll((ShowcaseSlot x) => x.isCool).GetRandom();
                            }
                            if (showcaseSlot == null)
                            {
                                showcaseSlot = list.GetRandom();
                            }
                        }
                        // The slot counts as visited as soon as it is chosen, even when the check
                        // below finds it busy.
                        _showcasesVisited.Add(showcaseSlot);
                    }
                    // A missing or busy choice turns this decision into a wander.
                    if (showcaseSlot != null && !showcaseSlot.point.InUse)
                    {
                        ChangeToShowcase(showcaseSlot);
                        flag2 = false;
                    }
                    else
                    {
                        flag2 = true;
                    }
                }
            }
        }
        else if (CommonVisitorMind._showcasePoints.Count > 0)
        {
            flag2 = true;
        }
        else
        {
            ChangeToLeaving();
        }
        if (flag2)
        {
            // With a free interesting point, the visitor walks there, lingers a random 2 to 5 of
            // lapse and spends one wander. If every point is taken, it steps to a random spot
            // within 5 units, retries after a lapse of 1 and releases its last target point,
            // without spending a wander.
            if (_interestingPointsToVisit > 0)
            {
                List<TargetPoint> list3 = CommonVisitorMind._interestingPoints.FindAll((TargetPoint x) => !x.InUse);
                if (list3.Count > 0)
                {
                    MoveToTargetPoint(list3.GetRandom());
                    _lapse = UnityEngine.Random.Range(2f, 5f);
                    _interestingPointsToVisit--;
                }
                else
                {
                    Vector2 vector = UnityEngine.Random.insideUnitCircle * 5f;
                    m_OwnerBody.MoveTo(base.transform.position + new Vector3(vector.x, vector.y));
                    _lapse = 1f;
                    FreeLastTargetPoint();
                }
            }
            else
            {
                ChangeToLeaving();
            }
        }
    }

    private void ShowcaseStep(float delta)
    {
        switch (_showcaseState)
        {
            case VisitorMind.ShowcaseState.Approaching:
                ShowcaseApproachingState(delta);
                break;

            case VisitorMind.ShowcaseState.Validating:
                ShowcaseValidatingState(delta);
                break;

            case VisitorMind.ShowcaseState.Pick:
                ShowcasePickState(delta);
                break;

            case VisitorMind.ShowcaseState.Exit:
                ShowcaseExitState(delta);
                break;
        }
    }

    private void SalesBoxStep(float delta)
    {
        if (_isShopClosed)
        {
            ChangeToLeaving();
            return;
        }
        // If the chest empties before the visitor gets there, it goes back to browsing after a
        // short pause.
        if (CommonVisitorMind._salesBoxPoint.chest.ChestContent.Count == 0)
        {
            ChangeToVisiting(0.3f);
            return;
        }
        if (this.m_OwnerBody.IsMoving)
        {
            return;
        }
        if (_lapse > 0f)
        {
            _lapse -= delta;
            return;
        }
        // Works over two stopped ticks. The first starts the walk to the sales box and sets a
        // lapse of 1. Once the body has stopped and that lapse is over, MovingTo.SalesBox marks
        // arrival.
        if (_movingTo == VisitorMind.MovingTo.SalesBox)
        {
            ItemStack itemStack = CommonVisitorMind._salesBoxPoint.chest.ChestContent.GetRandom((ItemStack x) => x);
            if (itemStack != null)
            {
                // Unit price is the item's correct price reduced by the fraction for the current
                // sales-box level, truncated and floored at 1. For example, a price of 10 with a
                // 0.25 entry gives (int)7.5 = 7, and a quantity of 3 then gives 21 gold.
                int num = UnityEngine.Mathf.Max(1, (int)((float)ItemPriceManager.Instance.GetCorrectPrice(itemStack.master) * (1f - Constants.GetFloatArray("salesboxPricePercentPerLevel")[GameManager.Instance.currentGameSlot.townboardSaveInfo.GetSalesBoxLevel()])));
                if (num > 0)
                {
                    num *= itemStack.Quantity;
                    HeroStatistics.Instance.RegisterSalesBoxSell(itemStack.master, num);
                    CommonVisitorMind._salesBoxPoint.chest.RemoveItem(itemStack.master, itemStack.Quantity);
                    SalesBoxInventoryPanel.UpdateSalesBoxPreview(CommonVisitorMind._salesBoxPoint.chest);
                }
                // RemoveItem above takes the items out of the chest inventory; here the gold is
                // paid and the stack object is hidden, then destroyed a second later.
                HeroMerchant.Instance.addGold(num);
                itemStack.Hide();
                UnityEngine.Object.Destroy(itemStack.gameObject, 1f);
            }
            _movingTo = VisitorMind.MovingTo.None;
            ChangeToVisiting(0.5f);
        }
        else
        {
            _movingTo = VisitorMind.MovingTo.SalesBox;
            MoveToTargetPoint(CommonVisitorMind._salesBoxPoint.target);
            _lapse = 1f;
        }
    }

    private void PayingStep(float delta)
    {
        // A robbery interrupts paying in any sub-state: the visitor drops out of the queue and, if
        // it was at position 0, frees the cash point it had claimed.
        if (_robbed)
        {
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopWaiting);
            ChangeToRobbed(1f);
            ShopManager.Instance.LeaveQueue(_queuePosition);
            if (_queuePosition == 0)
            {
                (_lastTargetPoint as CashPoint).visitorBuying = null;
            }
            return;
        }
        switch (_payingState)
        {
            case VisitorMind.PayingState.Approaching:
                PayingApproachingState(delta);
                break;
            case VisitorMind.PayingState.WaitInQueue:
                PayingWaitInQueueState(delta);
                break;
            case VisitorMind.PayingState.WaitInCashPoint:
                PayingWaitInCashPointState(delta);
                break;
            case VisitorMind.PayingState.Exit:
                PayingExitState(delta);
                break;
        }
    }

    private void RobbedStep(float delta)
    {
        // Waits out the lapse first, then only the end of the Warning bubble lets the visitor
        // leave; any other bubble ending is ignored.
        if (_lapse > 0f)
        {
            _lapse -= delta;
        }
        else if (_bubbleAnimationEnded && _bubbleAnimationEndedType == BubbleAnimation.Warning)
        {
            ChangeToLeaving();
        }
    }

    private void LeavingStep(float delta)
    {
        // The first stopped tick releases the held target point and walks to the exit. A later
        // stopped tick with MovingTo.LeavingPoint means arrival and destroys the visitor.
        if (!m_OwnerBody.IsMoving)
        {
            if (_movingTo == VisitorMind.MovingTo.LeavingPoint)
            {
                UnityEngine.Object.Destroy(base.gameObject, 0.1f);
                _movingTo = VisitorMind.MovingTo.None;
                return;
            }
            FreeLastTargetPoint();
            m_OwnerBody.MoveTo(_leavingShopPoint.transform.position);
            _movingTo = VisitorMind.MovingTo.LeavingPoint;
        }
        else if (Vector3.Distance(base.transform.position, _leavingShopPoint.transform.position) < 5f)
        {
            m_OwnerBody.Stop();
            _movingTo = VisitorMind.MovingTo.None;
            UnityEngine.Object.Destroy(base.gameObject, 0.1f);
        }
    }

    private void ShowcaseApproachingState(float delta)
    {
        // Stopped with MovingTo.Showcase means the visitor has arrived. It shows the thinking
        // bubble, faces the showcase and waits a lapse of 1 before validating.
        if (!m_OwnerBody.IsMoving)
        {
            if (_movingTo == VisitorMind.MovingTo.Showcase)
            {
                _showcaseValidated = false;
                _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Thinking);
                _showcaseState = VisitorMind.ShowcaseState.Validating;
                _lapse = 1f;
                _visitorAnimations.LookTo(_showcaseSelected.point.transform.position, true);
                _movingTo = VisitorMind.MovingTo.None;
                return;
            }
            // A vanished or occupied slot sets the state to Leaving directly rather than through
            // ChangeToLeaving, so the bubble and facing resets there are not applied.
            if (_showcaseSelected == null || _showcaseSelected.point.InUse)
            {
                _state = VisitorMind.State.Leaving;
                FreeLastTargetPoint();
                return;
            }
            m_OwnerBody.Stop();
            MoveToTargetPoint(_showcaseSelected.point);
            _movingTo = VisitorMind.MovingTo.Showcase;
        }
    }

    private void ShowcaseValidatingState(float delta)
    {
        // Runs in passes. The first pass after the lapse computes the price verdict and plays the
        // matching bubble, and later passes wait on that bubble before deciding.
        if (_lapse > 0f)
        {
            _lapse -= delta;
            return;
        }
        // The item can be gone by the time thinking ends; the visitor then clears its bubble and
        // goes back to browsing.
        if (!_showcaseSelected.itemStack)
        {
            ChangeToVisiting(0f);
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable);
            return;
        }
        if (!_showcaseValidated)
        {
            _showcaseValoration = GetPriceValoration(_showcaseSelected.itemStack, overprice);
            Debug.Log("ShowcaseValidatingState 1");
            _bubbleAnimationEnded = false;
            ItemPriceValoration showcaseValoration = _showcaseValoration;
            if (showcaseValoration != ItemPriceValoration.Ignore)
            {
                if (showcaseValoration != ItemPriceValoration.TooCheap)
                {
                    if (showcaseValoration != ItemPriceValoration.Cheap)
                    {
                        if (showcaseValoration != ItemPriceValoration.Expensive)
                        {
                            if (showcaseValoration == ItemPriceValoration.TooExpensive)
                            {
                                _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.TalkTooExpensive);
                                ItemPriceManager.Instance.RegisterItemPricePerOpinion(_showcaseSelected.itemStack, ItemPriceValoration.TooExpensive);
                                this._overpricedShowcasesVisited++;
                                Platform.Achievements.AddToStatValue("ITEMS_HIGH_PRICE_SELL_NUM", 1f);
                            }
                        }
                        else
                        {
                            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.TalkExpensive);
                        }
                    }
                    else
                    {
                        _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.TalkCheap);
                    }
                }
                else
                {
                    _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.TalkTooCheap);
                }
            }
            else
            {
                _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopThinking);
                Debug.Log("Message Ignore 1");
                _bubbleAnimationEnded = true;
                _showcaseValidated = true;
            }
            _showcaseValidated = true;
            return;
        }
        // Cheap, Expensive and TooCheap go straight to Pick without waiting. Their talk bubble
        // still plays, and ShowcaseExitState waits for it to end before paying.
        bool flag = _showcaseValoration == ItemPriceValoration.Cheap || _showcaseValoration == ItemPriceValoration.Expensive || _showcaseValoration == ItemPriceValoration.TooCheap;
        if (!flag)
        {
            if (_bubbleAnimationEnded)
            {
                // Three TooExpensive verdicts end the visit, whatever this showcase's outcome.
                if (this._overpricedShowcasesVisited >= 3)
                {
                    ChangeToLeaving();
                    return;
                }
                // The angry bubble has finished, so the visitor returns to browsing without
                // recording a rejection.
                if (_bubbleAnimationEndedType == BubbleAnimation.TalkAngry)
                {
                    ChangeToVisiting(0f);
                    return;
                }
                // Judging the current price again catches a price change made while the bubble
                // played; the visitor then shows TalkAngry and waits for it.
                if (_showcaseValoration != GetPriceValoration(_showcaseSelected.itemStack, overprice))
                {
                    _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.TalkAngry);
                    Debug.Log("ShowcaseValidatingState 2");
                    _bubbleAnimationEnded = false;
                }
                else if (_showcaseValoration == ItemPriceValoration.Ignore || _showcaseValoration == ItemPriceValoration.TooExpensive)
                {
                    // Rejection stores the current price, so the slot becomes interesting again
                    // only after its price changes.
                    _rejectedShowcasePoints.Add(new VisitorMind.RejectedShowcaseSlot(_showcaseSelected));
                    ChangeToVisiting(0f);
                }
            }
            return;
        }
        _showcaseState = VisitorMind.ShowcaseState.Pick;
    }

    private void ShowcasePickState(float delta)
    {
        // Takes the item into the visitor's hierarchy, resets its transform and draws it over the
        // visitor. A slot that cannot be picked, or that yields no item, sends the visitor back to
        // browsing.
        if (_showcaseSelected.canPick)
        {
            _pickedItem = _showcaseSelected.RetrieveItem();
            if (_pickedItem)
            {
                _pickedItem.transform.SetParent(base.transform);
                _pickedItem.transform.Reset();
                _pickedItem.depthOrderer.SetOver(_visitorAnimations.depthOrderer);
                _showcaseState = VisitorMind.ShowcaseState.Exit;
                return;
            }
            ChangeToVisiting(0f);
        }
        else
        {
            ChangeToVisiting(0f);
        }
    }

    private void ShowcaseExitState(float delta)
    {
        // Waits for the talk bubble from validation to end before joining the cash queue.
        if (!_bubbleAnimationEnded)
        {
            return;
        }
        ChangeToPaying();
    }

    private void PayingApproachingState(float delta)
    {
        // Walks to the point for the current queue position. On arrival, patience becomes
        // maxWaitingTime times patientCustomers, so 20 and 1.5 give 30.
        if (m_OwnerBody.IsMoving)
        {
            return;
        }
        if (_movingTo == VisitorMind.MovingTo.CashQueue)
        {
            _lapse = maxWaitingTime * ShopManager.Instance.shopStats["patientCustomers"];
            // Position 0 puts the item on the cash counter and claims the cash point; any other
            // position just waits in line.
            if (_queuePosition == 0)
            {
                _payingState = VisitorMind.PayingState.WaitInCashPoint;
                ShopManager.Instance.references.shopCash.PlaceItem(_pickedItem);
                (_lastTargetPoint as CashPoint).visitorBuying = (m_Owner as Visitor);
            }
            else
            {
                _payingState = VisitorMind.PayingState.WaitInQueue;
            }
            _visitorAnimations.OverrideFacingUp();
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Waiting);
            _movingTo = VisitorMind.MovingTo.None;
            return;
        }
        TargetPoint targetPointByQueuePosition = ShopManager.Instance.GetTargetPointByQueuePosition(_queuePosition);
        MoveToTargetPoint(targetPointByQueuePosition);
        _movingTo = VisitorMind.MovingTo.CashQueue;
    }

    private void PayingWaitInQueueState(float delta)
    {
        // An advance request returns to Approaching so the visitor walks to its new spot, and its
        // patience restarts on arrival there.
        if (_hasToAdvanceInQueue)
        {
            _hasToAdvanceInQueue = false;
            _queuePosition = _nextQueuePosition;
            _payingState = VisitorMind.PayingState.Approaching;
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopWaiting);
            return;
        }
        if (_lapse > 0f)
        {
            _lapse -= delta;
            return;
        }
        // When patience runs out, the visitor leaves the queue and keeps the item parented to
        // itself. The hero still gets price times visitorLeavePenalty times quantity, recorded as
        // a sale; a price of 40, a factor of 0.5 and a quantity of 2 give 40.
        ShopManager.Instance.LeaveQueue(_queuePosition);
        _payingState = VisitorMind.PayingState.Exit;
        _pickedItem.SetParent(base.transform, true);
        _pickedItem.depthOrderer.SetOver(_visitorAnimations.depthOrderer);
        int num = (int)((float)_pickedItem.unitSellingPrice * Constants.GetFloat("visitorLeavePenalty") * (float)_pickedItem.Quantity);
        HeroMerchant.Instance.addGold(num);
        HeroStatistics.Instance.RegisterItemSell(_pickedItem.master, _pickedItem.Quantity, num);
        Platform.Achievements.AddToStatValue("VISITORS_OUT_NUM", 1f);
    }

    private void PayingWaitInCashPointState(float delta)
    {
        // A completed transaction releases the queue spot and the cash point, drops the item
        // reference so nothing is carried out, and moves on to leaving.
        if (_buyTransactionComplete)
        {
            _buyTransactionComplete = false;
            ShopManager.Instance.LeaveQueue(_queuePosition);
            _pickedItem = null;
            _payingState = VisitorMind.PayingState.Exit;
            _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.StopWaiting);
            (_lastTargetPoint as CashPoint).visitorBuying = null;
            return;
        }
        if (_lapse > 0f)
        {
            _lapse -= delta;
            return;
        }
        // When patience runs out at the cash point, the same leave payout is made, but without
        // multiplying by quantity: a price of 40 and a factor of 0.5 give 20 whatever the stack
        // size.
        ShopManager.Instance.LeaveQueue(_queuePosition);
        _payingState = VisitorMind.PayingState.Exit;
        (_lastTargetPoint as CashPoint).visitorBuying = null;
        int num = (int)((float)_pickedItem.unitSellingPrice * Constants.GetFloat("visitorLeavePenalty"));
        _pickedItem.SetParent(base.transform, true);
        _pickedItem.depthOrderer.SetOver(_visitorAnimations.depthOrderer);
        HeroMerchant.Instance.addGold(num);
        HeroStatistics.Instance.RegisterItemSell(_pickedItem.master, _pickedItem.Quantity, num);
        Platform.Achievements.AddToStatValue("VISITORS_OUT_NUM", 1f);
    }

    private void PayingExitState(float delta)
    {
        ChangeToLeaving();
    }

    public ItemStack PickedItem()
    {
        return _pickedItem;
    }

    protected override bool IsShowcaseInteresting(ShowcaseSlot slot)
    {
        // A rejected slot whose price differs from the remembered one is interesting at once, and
        // every other check is skipped.
        VisitorMind.RejectedShowcaseSlot rejectedShowcaseSlot = _rejectedShowcasePoints.Find((VisitorMind.RejectedShowcaseSlot x) => (object)x.slot == slot);
        if (rejectedShowcaseSlot != null && slot.itemStack && rejectedShowcaseSlot.lastPrize != slot.itemStack.unitSellingPrice)
        {
            return true;
        }
        bool flag = false;
        // Otherwise the slot needs a stack with a positive unit price that matches interestedIn. A
        // cool slot is refused outright unless visitOnlyCoolShowcase is set, and the slot must
        // also pass the base check and not be visited already.
        if (slot.itemStack && slot.itemStack.unitSellingPrice > 0)
        {
            switch (interestedIn)
            {
                case VisitorMind.ItemCategory.AllItems:
                    flag = true;
                    break;
                case VisitorMind.ItemCategory.MerchantItems:
                    flag = !(slot.itemStack.master is EquipmentItemMaster);
                    break;
                case VisitorMind.ItemCategory.HeroItems:
                    flag = (slot.itemStack.master is EquipmentItemMaster);
                    break;
            }
        }
        if (!visitOnlyCoolShowcase && slot.isCool)
        {
            return false;
        }
        return base.IsShowcaseInteresting(slot) && !this._showcasesVisited.Contains(slot) && flag;
    }

    public static bool IsAnyoneBuying()
    {
        // FindObjectsOfTypeAll also returns inactive objects and loaded assets. The result is true
        // if any of them is at a showcase or paying.
        VisitorMind[] array = Resources.FindObjectsOfTypeAll<VisitorMind>();
        for (int i = 0; i < array.Length; i++)
        {
            VisitorMind visitorMind = array[i];
            if (visitorMind._state == VisitorMind.State.Showcase || visitorMind._state == VisitorMind.State.Paying)
            {
                return true;
            }
        }
        return false;
    }
}
