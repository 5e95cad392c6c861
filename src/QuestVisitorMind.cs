/*
 * Runs a quest-giving visitor. On Start it picks a quest it can offer, then either joins the
 * shop's quest queue or leaves. Messages only set flags that the next Tick consumes. The GiveQuest
 * state walks a sub-machine from approaching a queue slot, through waiting, to the quest point
 * where the transaction result is applied, and the Leaving state walks to the exit and destroys
 * the object. The queue is shared through ShopManager: a position taken with WaitInQuestQueue is
 * released with LeaveQuestQueue once the transaction ends.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sent to a visitor returning for a quest accepted earlier; its active quest then replaces the
/// selected quest.
/// </summary>
public class HasReturnedForQuestMessage : AgentSystemMessage
{
    public ActiveQuest activeQuest;
    public HasReturnedForQuestMessage(ActiveQuest quest)
    {
        activeQuest = quest;
    }
}

/// <summary>
/// The message that tells the quest visitor the quest transaction is complete,
/// and whether the quest was accepted.
/// </summary>
public class QuestTransactionComplete : AgentSystemMessage
{
    public bool accepted;
    public QuestTransactionComplete(bool a) {
        accepted = a;
    }
}

/// <summary>
/// Contains all logic for Visitor
/// </summary>
public class QuestVisitorMind : CommonVisitorMind {

    #region ENUMS

    private enum State
    {
        GiveQuest,
        Leaving
    }

    private enum GiveQuestState
    {
        Approaching,
        WaitInQueue,
        WaitInQuestPoint,
        Exit
    }
    private enum MovingTo
    {
        None,
        LeavingPoint,
        QuestQueue
    }

    #endregion ENUMS

    #region PROPERTIES

    public ActiveQuest ActiveQuest { get { return _activeQuest; } }

    #endregion PROPERTIES

    #region VARIABLES

    private State _state;
    private GiveQuestState _giveQuestState;
    private MovingTo _movingTo;

    /// <summary>
    /// -1 until the visitor joins the queue; 0 is the slot at the quest point itself.
    /// </summary>
    private int _queuePosition = -1;

    private bool _isShopClosed;
    private bool _hasToAdvanceInQueue;
    private bool _questTransactionComplete;

    public bool hasReturnedForQuest; //true if this npc comes back to tell a quest that has been accepted previously
    public bool questFulfilled; //true if the quest has been completed
    private bool _questAccepted;
    
    private int _nextQueuePosition;
    private GameObject _leavingShopPoint;
    private ActiveQuest _activeQuest;

    public Quest selectedQuest;

    public QuestVisitorType visitorType;
    public enum QuestVisitorType
    {
        Merchant,
        Hero
    }

    #endregion VARIABLES

    #region METHODS

    void Start()
    {
        _leavingShopPoint = ShopManager.Instance.references.shopExit.gameObject;

        //choose random quest
        GameSlot slot =GameManager.Instance.currentGameSlot;

        // Highest index among bits 1 to 4 set in the bitmask, defaulting to 1; for example,
        // culturesDefeated 0b1010 gives 3.
        int maxCultureDefeated = 1;
        for ( int i = 1; i < 5 ; i++ ) {
            if ( (slot.culturesDefeated & (1 << i)) > 0 ) {
                maxCultureDefeated = i;
            }
        }
        
        //determine the possible pool, those quests that are less or equal than current max culture and dungeon level visited
        //and not been given yet (not enounter by the HeroMerchant session)
        List<Quest> pool = QuestManager.GetQuests(x => 
            (int)x.culture <= maxCultureDefeated && 
            x.floor <= slot.maxDungeonLevelVisited[(int)x.culture] && 
            x.giverType == visitorType &&
            HeroMerchant.Instance.activeQuests.Find(y=> y.quest == x) == null
            );

        // A null selection sends the visitor straight to Leaving.
        selectedQuest = pool.GetRandom();

        if ( selectedQuest != null ) {
            ChangeToGiveQuest();
        } else {
            ChangeToLeaving();
        }
    }

    /// <summary>
    /// The else-if chain means each message sets only its own flags; the work happens in later
    /// ticks.
    /// </summary>
    public override bool ProcessMessage(AgentSystemMessage message)
    {
        if ( message is CloseShopMessage )
        {
            _isShopClosed = true;
        }
        else if ( message is AdvanceInQueueMessage )
        {
            _hasToAdvanceInQueue = true;
            var msg = message as AdvanceInQueueMessage;
            _nextQueuePosition = msg.nextPosition;
        }
        else if ( message is QuestTransactionComplete ) {
            _questTransactionComplete = true;
            _questAccepted = (message as QuestTransactionComplete ).accepted;
        }
        else if ( message is HasReturnedForQuestMessage ) {
            hasReturnedForQuest = true;
            var msg = message as HasReturnedForQuestMessage;
            _activeQuest = msg.activeQuest;
            selectedQuest = _activeQuest.quest;
        }

        return true;
    }

    public override void Tick(float delta)
    {
        switch ( _state )
        {
            case State.GiveQuest:
                GiveQuestStep(delta);
                break;
            case State.Leaving:
                LeavingStep(delta);
                break;
        }
    }

    protected void ChangeToGiveQuest()
    {
        _movingTo = MovingTo.None;
        _state = State.GiveQuest;
    }

    /// <summary>
    /// With PolyNav2DBody, Stop clears IsMoving, so the next LeavingStep starts the exit walk even
    /// if the visitor was mid-route.
    /// </summary>
    protected void ChangeToLeaving()
    {
        _movingTo = MovingTo.None;
        _state = State.Leaving;
        m_OwnerBody.Stop();
    }

    /// <summary>
    /// A closed shop overrides every sub-state, including one mid-transaction.
    /// </summary>
    public void GiveQuestStep(float delta)
    {
        if ( _isShopClosed )
        {
            ChangeToLeaving();
            return;
        }

        switch ( _giveQuestState )
        {
            case GiveQuestState.Approaching:
                GiveQuest_ApproachingStep(delta);
                break;
            case GiveQuestState.WaitInQueue:
                GiveQuest_WaitInQueueStep(delta);
                break;
            case GiveQuestState.WaitInQuestPoint:               
                GiveQuest_WaitInQuestPointStep(delta);
                break;
            case GiveQuestState.Exit:
                GiveQuest_ExitStep(delta);
                break;
        }
    }

    /// <summary>
    /// On the first idle tick it frees the held target point and heads for the exit. When the body
    /// stops after that walk, the object is destroyed 0.1 s later.
    /// </summary>
    void LeavingStep(float delta)
    {
        //once leaving point is reach will destroy object
        if ( !m_OwnerBody.IsMoving )
        {
            if ( _movingTo == MovingTo.LeavingPoint )
            {
                Destroy(gameObject, .1f);
                _movingTo = MovingTo.None;
            }
            else
            {
                FreeLastTargetPoint();
                m_OwnerBody.MoveTo(_leavingShopPoint.transform.position);
                _movingTo = MovingTo.LeavingPoint;
            }
        }
    }


    /// <summary>
    /// The first idle tick joins the queue and walks to that slot, and arrival at slot 0 takes the
    /// quest point. After an advance message, WaitInQueue stores the new position and returns here,
    /// where the still-set flag skips re-registering, so the visitor keeps its entry and only walks
    /// to the new slot.
    /// </summary>
    void GiveQuest_ApproachingStep( float delta )
    {

        if ( !m_OwnerBody.IsMoving )
        {
            if ( _movingTo == MovingTo.QuestQueue )
            {
                if ( _queuePosition == 0 )
                {
                    // Marks this visitor as the one offering at the point, and clears any earlier
                    // transaction flag so only a completion after arrival counts.
                    _giveQuestState = GiveQuestState.WaitInQuestPoint;
                    (_lastTargetPoint as QuestPoint).offeringVisitor = m_Owner as QuestVisitor;
                    _questTransactionComplete = false;
                }
                else
                {
                    _giveQuestState = GiveQuestState.WaitInQueue;
                }
                _movingTo = MovingTo.None;
            }
            else
            {

                if ( !_hasToAdvanceInQueue )
                {
                    _queuePosition = ShopManager.Instance.WaitInQuestQueue(m_Owner as QuestVisitor);
                }

                _hasToAdvanceInQueue = false;

                var target = ShopManager.Instance.GetTargetPointByQuestQueuePosition(_queuePosition);

                // If the shop has no point for this position, nothing moves and the lookup repeats
                // next tick.
                if ( target )
                {
                    MoveToTargetPoint(target);
                    _movingTo = MovingTo.QuestQueue;
                }

            }
        }
    }
    void GiveQuest_WaitInQueueStep( float delta )
    {
        if ( _hasToAdvanceInQueue )
        {
            _queuePosition = _nextQueuePosition;
            _giveQuestState = GiveQuestState.Approaching;
        }
    }
    /// <summary>
    /// A returning visitor with a fulfilled quest is paid and takes the item. A new offer is
    /// recorded only if accepted and the active list is below maxActiveQuests, so an acceptance at
    /// the limit is dropped.
    /// </summary>
    void GiveQuest_WaitInQuestPointStep( float delta )
    {
        if ( _questTransactionComplete )
        {
            if ( hasReturnedForQuest )
            {
                if ( questFulfilled )
                {
                    HeroMerchant.Instance.addGold(_activeQuest.quest.reward);

                    // Takes the first child of the shop's quest holder, reparents it to the
                    // visitor and draws it above the visitor's sprite.
                    ItemStack item = ShopManager.Instance.references.shopQuest.transform.GetChild(0).GetComponent<ItemStack>();
                    item.transform.parent = transform;
                    item.transform.Reset();
                    item.depthOrderer.SetOver(_visitorAnimations.depthOrderer);
                }
            }
            else if ( _questAccepted && HeroMerchant.Instance.activeQuests.Count < Constants.GetInt("maxActiveQuests")  ) {
                HeroMerchant.Instance.activeQuests.Add(new ActiveQuest(selectedQuest, m_Owner as QuestVisitor));
            }
            _giveQuestState = GiveQuestState.Exit;
            (_lastTargetPoint as QuestPoint).offeringVisitor = null;
            // Releases the position so the shop can advance the rest of the queue.
            ShopManager.Instance.LeaveQuestQueue(_queuePosition);
        }
    }
    void GiveQuest_ExitStep( float delta ) {
        ChangeToLeaving();
    }
    #endregion METHODS

}
