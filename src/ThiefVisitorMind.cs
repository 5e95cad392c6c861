/*
 * Runs a thief visitor as a per-tick state machine. It wanders between interesting points, turns
 * around after each one to look for a victim, then steals either from a showcase or from a visitor
 * carrying an item, and leaves the shop. While the thief carries loot, a catch trigger and a
 * bobbing HUD are active. A caught message received before the thief nears the exit starts a
 * two-second fight that freezes the hero or brings the helper over. The loot then goes to the
 * hero's bag or is dropped. The static IsAnyoneBusy lets other code ask whether any thief is
 * stealing or fighting.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ThiefVisitorMind : CommonVisitorMind
{
    /// <summary>
    /// Shown bobbing above the thief from the moment it takes an item. It is hidden when a fight
    /// starts or when the thief gets within 60 units of the exit.
    /// </summary>
    public GameObject CaughtHUD;
    public GameObject caughtParticles;

    private GameObject _leavingShopPoint;
    /// <summary>
    /// Countdown in seconds. Visiting, victim searching and visitor approaching all share it, so
    /// each state change sets or inherits it.
    /// </summary>
    private float _lapse;
    /// <summary>
    /// Decremented once per point actually visited. Random wandering when no point is free does not
    /// consume it. At zero, the next idle moment sends the thief out.
    /// </summary>
    private int _interestingPointsToVisit;
    private bool _isShopClosed;

    private State _state;
    private StealingVisitorState _stealingVisitorState;
    private StealingShowcaseState _stealingShowcaseState;
    private MovingTo _movingTo;

    /// <summary>
    /// Excluded from the next pick so the thief never chooses the same point twice in a row.
    /// </summary>
    private TargetPoint _lastInterestingPointVisited;
    private ItemStack _pickedItem;

    /// <summary>
    /// Set after moving to a point, so that once the wait there expires the thief looks around for
    /// victims before choosing the next point.
    /// </summary>
    private bool _visitingSearch;
    private Facing _searchingVictimFacing;
    /// <summary>
    /// Counts the quarter turns made so far in the look-around. After four turns the search ends.
    /// </summary>
    private int _searchingVictimCount;

    [Header("Thief Visitor")]
    public float adviseRadius;
    [Header("Vistor Thief Visitor")]
    public float robRadius;
    private Agent _visitorToSteal;

    [Header("Showcase Thief Visitor")]
    public bool stealShowcase;
    private ShowcaseSlot _showcaseToSteal;

    /// <summary>
    /// Set by ThiefCaughtByWillMessage or ThiefCaughtByHelperMessage. It only matters in
    /// LeavingStep, and only while an item is being carried.
    /// </summary>
    private bool _caught;
    private bool _fighting;
    /// <summary>
    /// Chooses the fight branch: true freezes the hero, false summons the ShopHelper.
    /// </summary>
    private bool _caughtByWill;

    /// <summary>
    /// Collider2D on the second child. It is enabled only from the moment of the theft until the
    /// thief nears the exit or a fight starts.
    /// </summary>
    private Collider2D _caughtTrigger;
    private ParticleSystem _caughtParticles;

    /// <summary>
    /// Image to show
    /// </summary>
    public Sprite spriteVisitorType;

    [Header("Showcase Visitor")]
    public int minInterestingPoints = 3;
    public int maxInterestingPoints = 5;
     
    void Start()
    {
        _leavingShopPoint = ShopManager.Instance.references.shopExit.gameObject;
        _isShopClosed = false;
        _lapse = 0;
        _caught = false;
        _interestingPointsToVisit = UnityEngine.Random.Range(minInterestingPoints, maxInterestingPoints);
        _showcaseToSteal = null;
        // Requires the prefab to have at least two children. The trigger starts disabled so an
        // empty-handed thief cannot be caught.
        _caughtTrigger = transform.GetChild(1).GetComponent<Collider2D>();
        _caughtTrigger.enabled = false;

        // The particles are parented to the trigger and reset to its local origin, so they play at
        // the catch area.
        var instance = Instantiate(caughtParticles, _caughtTrigger.transform);
        instance.transform.Reset();
        _caughtParticles = instance.GetComponent<ParticleSystem>();

        _movingTo = MovingTo.None;
        _state = State.Visiting;

        if (spriteVisitorType) {
            
            ShowBubbleWithSpriteForTime(spriteVisitorType);
        }
        
    }

    /// <summary>
    /// Only raises flags for Tick to act on. Returns true for every message.
    /// </summary>
    public override bool ProcessMessage(AgentSystemMessage message)
    {
        if (message is ThiefCaughtByWillMessage)
        {
            _caught = true;
            _caughtByWill = true;
        }
        if (message is ThiefCaughtByHelperMessage)
        {
            _caught = true;
            _caughtByWill = false;
        }
        else if (message is CloseShopMessage)
        {
            _isShopClosed = true;
        }

        return true;
    }

    public override void Tick(float delta)
    {
        // Shop closing pre-empts any state other than Leaving. ChangeToLeaving runs once, and
        // every later tick reaches LeavingStep through the switch.
        if (_isShopClosed && _state != State.Leaving)
        {
            ChangeToLeaving();
        }
        else
        {
            switch (_state)
            {
                case State.Visiting:
                    VisitingStep(delta);
                    break;
                case State.SearchingVictim:
                    SearchingVictimStep(delta);
                    break;
                case State.StealingVisitor:
                    StealingVisitorStep(delta);
                    break;
                case State.StealingShowcase:
                    StealingShowcaseStep(delta);
                    break;
                case State.Leaving:
                    LeavingStep(delta);
                    break;
                default:
                    break;
            }
        }
    }

    protected void ChangeToVisiting(float lapse)
    {
        _movingTo = MovingTo.None;
        _lapse = lapse;
        _state = State.Visiting;
        // A victim given up is dropped, so the next search looks for one again.
        _showcaseToSteal = null;
        _visitorToSteal = null;
    }
     
    protected void ChangeToSearchingVictim()
    {
        _movingTo = MovingTo.None;
        _state = State.SearchingVictim;
        // The integer Range gives 0 to 3, one of the four Facing values.
        _searchingVictimFacing = (Facing)UnityEngine.Random.Range(0, 4);
        _searchingVictimCount = 0;
        _showcaseToSteal = null;
        _visitorToSteal = null;
    }

    protected void ChangeToStealingVisitor(Agent target)
    {
        _movingTo = MovingTo.None;
        _state = State.StealingVisitor;
        _visitorToSteal = target;
  
        // Every agent except this one is told a robbery has started.
        List<Agent> agents = m_AgentSystem.Agents();
        for (int i = 0; i < agents.Count; i++)
        {
            if (agents[i] == m_Owner)
                continue;

            agents[i].SendAgentMessage(new ThiefStartRobbing { thief = GetComponent<Thief>() });
        }
    }

    protected void ChangeToStealingShowcase(ShowcaseSlot target)
    {
        _movingTo = MovingTo.None;
        _state = State.StealingShowcase;
        _stealingShowcaseState = StealingShowcaseState.Approaching;
        _showcaseToSteal = target;
    }

    protected void ChangeToLeaving()
    {
        _movingTo = MovingTo.None;
        _state = State.Leaving;
        // _movingTo is now None, so LeavingStep's first idle tick routes the thief to the exit.
        m_OwnerBody.Stop();
        _visitorAnimations.PlayBubbleAnimation(BubbleAnimation.Disable);
    }

    void VisitingStep(float delta)
    {
        // The wait only counts down once the body has stopped, so the lapse measures time spent
        // standing at a point, not travel time.
        if (!m_OwnerBody.IsMoving)
        {
            //si estamos esperando a visitar un punto, contamos el tiempo
            if (_lapse > 0)
            {
                _lapse -= delta;
            }
            else
            {
                if (_visitingSearch) //Añade comportamiento a buscar posible víctimas en el mismo punto donde miró lo que le llamó la atención
                {
                    ChangeToSearchingVictim();
                }
                else
                {
                    //mira si aun tiene puntos para visitar
                    if (_interestingPointsToVisit > 0)
                    {
                        //Si aun tiene puntos de interes, muevete a uno
                        List<TargetPoint> points = _interestingPoints.FindAll(x => (!x.InUse));
                        // Removing the last point may leave the list empty even when that point is
                        // free, which triggers the wander branch below.
                        points.Remove(_lastInterestingPointVisited);

                        //queda algun punto libre?
                        if (points.Count > 0)
                        {
                            //Move
                            TargetPoint newPoint = points.GetRandom();
                            MoveToTargetPoint(newPoint);

                            //wait time
                            _lapse = UnityEngine.Random.Range(2, 5.0f);

                            _interestingPointsToVisit--;

                            _lastInterestingPointVisited = newPoint;

                            // The search is deferred until this point's wait expires.
                            _visitingSearch = true;
                        }
                        else
                        {
                            //Move
                            Vector2 target = (UnityEngine.Random.insideUnitCircle * 5.0f);
                            // No free point: step up to 5 units in a random direction, wait 1 s,
                            // then retry. _interestingPointsToVisit is left unchanged.
                            m_OwnerBody.MoveTo(transform.position + new Vector3(target.x, target.y));

                            //wait time
                            _lapse = 1.0f;

                            FreeLastTargetPoint();
                        }

                    }
                    else
                    {
                        //Change status to leave
                        ChangeToLeaving();
                    }
                }
            }
        }
    }

    void SearchingVictimStep(float delta)
    {
        if (_lapse > 0)
        {
            _lapse -= delta;
        }
        else
        {
            // No lapse is set on entering this state. The remaining lapse from Visiting is already
            // at or below zero, so the first turn happens at once.
            if (_searchingVictimCount < 4)
            {
                _searchingVictimCount++;
                // Facing advances by one modulo 4. Up and Down map to left and right, so the
                // sprite alternates sides on every turn: starting at Up, the turns are Right
                // (right), Down (left), Left (right), Up (left).
                _searchingVictimFacing = (Facing)(((int)_searchingVictimFacing + 1) % 4);

                switch (_searchingVictimFacing)
                {
                    case Facing.Up:
                        _visitorAnimations.OverrideFacingLeft();
                        break;
                    case Facing.Right:
                        _visitorAnimations.OverrideFacingRight();
                        break;
                    case Facing.Down:
                        _visitorAnimations.OverrideFacingLeft();
                        break;
                    case Facing.Left:
                        _visitorAnimations.OverrideFacingRight();
                        break;
                    default:
                        break;
                }

                _lapse = 1.0f;
            }
            else
            {
                // Faces the body down, then releases the override after 0.1 s so normal animation
                // facing resumes.
                _visitorAnimations.OverrideFacingDown();
                _visitorAnimations.StopOverridingFacing(0.1f);

                _visitingSearch = false;
                bool change = false;

                // Only one search kind runs per look-around. If it finds nothing, the thief goes
                // back to visiting after a 2–5 s wait.
                if (stealShowcase && _showcaseToSteal == null)
                {
                    ShowcaseSlot victim = SearchForShowcase();
                    if (victim != null)
                    {
                        change = true;
                        ChangeToStealingShowcase(victim);
                    }
                }
                else if (_visitorToSteal == null)
                {
                    Agent victim = SearchForVisitor();
                    if (victim != null)
                    {
                        change = true;
                        ChangeToStealingVisitor(victim);
                    }
                }

                if (!change)
                {
                    ChangeToVisiting(UnityEngine.Random.Range(2, 5.0f));
                }
            }
        }
    }

    void StealingVisitorStep(float delta)
    {
        switch (_stealingVisitorState)
        {
            case StealingVisitorState.Approaching:
                StealingVisitorApproachingStep(delta);
                break;
            case StealingVisitorState.Steal:
                StealingVisitorStealStep(delta);
                break;
            case StealingVisitorState.Exit:
                StealingVisitorExitStep(delta);
                break;
            default:
                break;
        }
    }

    void StealingShowcaseStep(float delta)
    {
        switch (_stealingShowcaseState)
        {
            case StealingShowcaseState.Approaching:
                StealingShowcaseApproachingStep(delta);
                break;
            case StealingShowcaseState.Steal:
                StealingShowcaseStealStep(delta);
                break;
            case StealingShowcaseState.Exit:
                StealingShowcaseExitStep(delta);
                break;
            default:
                break;
        }
    }

    void LeavingStep(float delta)
    {
        // During the fight the thief neither moves nor re-checks capture.
        if (_fighting)
        {
            return;
        }

        if (m_OwnerBody.IsMoving)
        {
            //If we are close to the exit door the thief can no longer be caught
            if (_movingTo == MovingTo.LeavingPoint && _caughtTrigger.enabled &&
                Vector3.Distance(_leavingShopPoint.transform.position, m_OwnerBody.transform.position) < 60.0f)
            {
                // Past this distance the thief is safe: the trigger and the HUD are switched off
                // even though the item is still carried.
                _caughtTrigger.enabled = false;
                CaughtHUD.SetActive(false);
            }
        }
        else
        {
            // Frees whatever target point the body last reserved, on every idle tick here.
            FreeLastTargetPoint();

            //We are going to left the shop?
            if (_movingTo == MovingTo.LeavingPoint)
            {
                if(_pickedItem)
                {
                    // Only a thief that reaches the exit with loot records the robbery. The value
                    // is unit price times quantity, e.g. 3 units at 20 gives 60.
                    HeroStatistics.Instance.RegisterThiefRobbery(_pickedItem.master, 
                        _pickedItem.Quantity, 
                        _pickedItem.unitSellingPrice * _pickedItem.Quantity);

                    _pickedItem = null;
                }
              
                //We are back to home
                Destroy(gameObject, 1.0f);
                // Clearing _movingTo stops the robbery from being re-registered in the tick before
                // the delayed Destroy takes effect.
                _movingTo = MovingTo.None;
            }
            else
            {
                //We have completed the visit to the shop and we are going to leave
                //We goes to the exit shop point to move outside
                m_OwnerBody.MoveTo(_leavingShopPoint.transform.position);
                // This branch also runs after a fight, because StartFight resets _movingTo, so the
                // thief resumes walking to the exit.
                _movingTo = MovingTo.LeavingPoint;
            }
        }

        //Caught while carrying the item: start the fight
        if (_pickedItem && _caught)
        {
            //Notify the other agents that the thief was caught
            List<Agent> agents = m_AgentSystem.Agents();
            // Runs at most once per theft. StartFight sets _fighting so later ticks return early,
            // and GiveItemToWill clears _pickedItem.
            for (int i = 0; i < agents.Count; i++)
            {
                if (agents[i] == m_Owner)
                    continue;

                agents[i].SendAgentMessage(new ThiefWasCaught { thief = GetComponent<Thief>() });
            }

            StartFight();
        }  
    }

    void StealingVisitorApproachingStep(float delta)
    {
        // Unity's overloaded == treats a destroyed Agent as null, so a victim that has left the
        // shop ends the chase.
        if (_visitorToSteal == null)
        {
            //visitor was not able to reach the vistor because was destroy
            ChangeToVisiting(1);
        }
        else
        {
            var mind = _visitorToSteal.Mind() as VisitorMind;
            if (mind != null)
            {
                //Visitor lost picked item but is moving to leave
                var pickTood = mind.PickedItem();
                // The victim no longer holds an item, so there is nothing to take.
                if (!pickTood)
                {
                    ChangeToVisiting(1);
                }
                else if (Vector3.Distance(transform.position, _visitorToSteal.transform.position) > robRadius)
                {
                    // The path is re-targeted at most every 0.5 s, because the victim keeps
                    // moving.
                    if (_lapse > 0)
                    {
                        _lapse -= delta;
                    }
                    else
                    {
                        m_OwnerBody.MoveTo(_visitorToSteal.transform.position);
                        _lapse = 0.5f;
                    }
                }
                else
                {
                    // Within robRadius: the thief stops and takes the item on the next tick.
                    m_OwnerBody.Stop();
                    _stealingVisitorState = StealingVisitorState.Steal;
                }
            }
        }
    }

    void StealingVisitorStealStep(float delta)
    {
        var victim = (_visitorToSteal.Mind() as VisitorMind);

        // This is re-read because the victim may have lost the item since the approach check. If
        // it is gone, the thief still moves to Exit and leaves empty-handed.
        _pickedItem = victim.PickedItem();

        if (_pickedItem)
        {
            _visitorToSteal.SendAgentMessage<YouAreBeingRobbedMessage>();

            _pickedItem.transform.SetParent(transform);
            _pickedItem.transform.Reset();

            //Set the thief over the visitors
            _pickedItem.depthOrderer.SetOver(_visitorAnimations.depthOrderer);

            //Enable the catch client area
            _caughtTrigger.enabled = true;

            ShowCaughtHUD();
            AdviseVisitors();
        }

        // Exit simply switches to Leaving on the next tick.
        _stealingVisitorState = StealingVisitorState.Exit;
    }

    void StealingVisitorExitStep(float delta)
    {
        ChangeToLeaving();
    }

    void StealingShowcaseApproachingStep(float delta)
    {
        // The showcase was emptied by someone else, so the thief resumes visiting after 1 s.
        if (!_showcaseToSteal.itemStack)
        {
            ChangeToVisiting(1);
        }
        else
        {
            if (!m_OwnerBody.IsMoving)
            {
                if (_movingTo == MovingTo.Showcase)
                {
                    _stealingShowcaseState = StealingShowcaseState.Steal;
                    _movingTo = MovingTo.None;
                }
                else
                {
                    // Two phases on idle ticks. First, claim the showcase's point if it is free
                    // and walk there. On the next idle tick after arriving, with _movingTo set to
                    // Showcase, move to Steal.
                    if (_showcaseToSteal.point.InUse)
                    {
                        ChangeToVisiting(0);
                    }
                    else
                    {
                        _movingTo = MovingTo.Showcase;
                        MoveToTargetPoint(_showcaseToSteal.point);
                    }
                }
            }
        }
    }

    void StealingShowcaseStealStep(float delta)
    {
        // Items for which ItemDatabase.IsGenerated is true are never taken. The thief looks around
        // again instead.
        if (!ItemDatabase.IsGenerated(_showcaseToSteal.itemStack.master))
        {
            //Mandamos un mensaje para indicarle a todos los agentes que se está robando
            List<Agent> agents = m_AgentSystem.Agents();
            for (int i = 0; i < agents.Count; i++)
            {
                if (agents[i] == m_Owner)
                    continue;
                
                agents[i].SendAgentMessage(new ThiefStartRobbing { thief = GetComponent<Thief>() });
            }

            // The rest of this branch depends on RetrieveItem returning a stack, since its
            // transform is used without a check.
            _pickedItem = _showcaseToSteal.RetrieveItem();

            ShowCaughtHUD();
            AdviseVisitors();

            _pickedItem.transform.SetParent(transform);
            _pickedItem.transform.Reset();

            //Set the thief over the visitors
            _pickedItem.depthOrderer.SetOver(_visitorAnimations.depthOrderer);

            //Enable the catch client area
            _caughtTrigger.enabled = true;

            _stealingShowcaseState = StealingShowcaseState.Exit;
        }
        else
        {
            ChangeToSearchingVictim();
        }
    }

    void StealingShowcaseExitStep(float delta)
    {
        ChangeToLeaving();
    }

    void ShowCaughtHUD()
    {
        CaughtHUD.gameObject.SetActive(true);
        CaughtHUD.transform.localPosition = Vector3.zero;
        // Infinite yoyo loop: the HUD bobs 10 units up and back every 0.15 s until HideCaughtHUD
        // kills the tween.
        CaughtHUD.transform.DOLocalMoveY(10.0f, 0.15f).SetLoops(-1, LoopType.Yoyo);

        MeshRenderer renderer = CaughtHUD.GetComponentInChildren<MeshRenderer>();
        // The UI sorting layer at order 3 draws the HUD mesh above the shop sprites.
        renderer.sortingLayerName = "UI";
        renderer.sortingOrder = 3;
    }

    void HideCaughtHUD()
    {
        // Passing false kills the tween without jumping to its end value. The HUD is then
        // deactivated.
        CaughtHUD.transform.DOKill(false);
        CaughtHUD.gameObject.SetActive(false);
    }

    void FreeWill() {
        GUIManager.Instance.AllowPanelChange();

        HeroMerchantController hero = HeroMerchant.Instance.heroMerchantController;
        hero.AllowMovement();

        _fighting = false;

        // This runs from a DOTween delayed call, which is not cancelled when this component is
        // destroyed, so Unity's destroyed-object checks guard these accesses.
        if (_caughtParticles)
        {
            _caughtParticles.Stop();
        }
        if (gameObject)
        {
            gameObject.GetOrAddComponent<SoundsThief>().StopFight();
        }
    }

    void FreeHelper() {
        //Tell the helper to stop fighting
        ShopHelper helper = FindObjectOfType<ShopHelper>();
        // Ends the helper's fight with the first ShopHelper found in the scene, the same lookup
        // StartFight used.
        helper.SendAgentMessage(new StopFighting());

        _caughtParticles.Stop();
        _fighting = false;

        gameObject.GetOrAddComponent<SoundsThief>().StopFight();
    }

    void AdviseVisitors()
    {
        var visitors = ShopManager.Instance.visitorGenerator.generatedVisitors;
        for (int i = 0; i < visitors.Count; i++)
        {
            var visitor = visitors[i];

            //Thieves doesn't notify between both of them
            if (visitor is Thief)
                continue;

            // The Vector2 casts drop z, so the radius is measured in the 2D plane. For example,
            // with adviseRadius 100, a visitor 80 units away is alerted.
            var vector = ((Vector2)transform.position - (Vector2)visitor.transform.position);
            if (vector.magnitude < adviseRadius)
            {
                visitor.SendAgentMessage(new SeenSomethingHorribleMessage
                {
                    position = transform.position
                });
            }
        }
    }

    static bool IsAnyoneFighting(ThiefVisitorMind[] minds)
    {
        for (int j = 0; j < minds.Length; j++)
            if (minds[j]._fighting)
                return true;

        return false;
    }

    static bool IsAnyoneStealing(ThiefVisitorMind[] minds)
    {
        // A thief that is leaving with loot still counts as stealing until GiveItemToWill or the
        // exit clears _pickedItem.
        for (int j = 0; j < minds.Length; j++)
            if (minds[j]._state == ThiefVisitorMind.State.StealingShowcase ||
                 minds[j]._state == ThiefVisitorMind.State.StealingVisitor ||
                 (minds[j]._state == ThiefVisitorMind.State.Leaving && minds[j]._pickedItem != null))
                return true;

        return false;
    }

    void StartFight()
    {
        _caughtParticles.Play();

        HideCaughtHUD();

        m_OwnerBody.Stop();
        // The speed is set to twice the navigation agent's maxSpeed for the walk to the exit that
        // follows the fight.
        m_OwnerBody.Speed = this.GetComponent<PolyNavAgent>().maxSpeed * 2f;
        _movingTo = MovingTo.None;

        // Caught by the hero: the hero is frozen and teleported onto the thief, and bag and panel
        // changes are blocked. FreeWill undoes all of this after 2 s.
        if (_caughtByWill)
        {
            //Prevent the user from movement
            HeroMerchantController hero = HeroMerchant.Instance.heroMerchantController;
            hero.ForbidMovement();
            hero.StopMovement();
            hero.TeleportTo(transform.position);

            //Prevent bag opening
            GUIManager.Instance.PreventPanelChange();

            DOVirtual.DelayedCall(2.0f, FreeWill);
        }
        else
        {
            ShopHelper helper = FindObjectOfType<ShopHelper>();
            helper.transform.position = transform.position;
            // Invoke by method name is cancelled if this component is destroyed.
            Invoke("FreeHelper", 2.0f);
        }
        // The item is handed over at a random moment within the 0–2 s fight window.
        Invoke("GiveItemToWill", UnityEngine.Random.Range(0, 2.0f));

        // The stack stays parented to the thief but is hidden until GiveItemToWill moves it to the
        // bag or drops it.
        _pickedItem.Hide();
        _caughtTrigger.enabled = false;

        _fighting = true;

        gameObject.GetOrAddComponent<SoundsThief>().PlayFight();
    }

    void GiveItemToWill()
    {
        //Is there space on willbag?
        if (HeroMerchant.Instance.heroMerchantInventory.TryAddItem(_pickedItem, 0))
        {
            Vector2 target = HUDManager.Instance.BagInfo.transform.position;
            Canvas canvas = GUIManager.Instance.GetComponent<Canvas>();
            RectTransform canvasRect = canvas.GetRectTransform();

            // Converts the bag icon's canvas position to a fraction of the canvas size, then
            // scales it by the camera extents. For example, with a 1920-wide canvas at scale 1, x
            // = 960 gives 0.5 × horizExent. The offset below adds camera x minus horizExent/2,
            // landing on camera x.
            target.x = CameraManager.Instance.horizExent * target.x / (canvas.scaleFactor * canvasRect.rect.size.x);
            target.y = CameraManager.Instance.vertExtent * (target.y / (canvas.scaleFactor * canvasRect.rect.size.y));

            target += (Vector2)CameraManager.Instance.transform.position - new Vector2(CameraManager.Instance.horizExent, CameraManager.Instance.vertExtent) * .5f;

            HUDManager.Instance.PlayItemAnimation(ItemDatabase.GetSprite(_pickedItem.master), transform.position, target, 0.4f, true);

            // Destroys the stack object only when its quantity has reached zero after the bag add.
            if (_pickedItem.Quantity == 0)
            {
                Destroy(_pickedItem.gameObject);
            }
        }
        else
        {
            // When the bag has no room, the item is dropped at the thief, pushed in the direction
            // of the hero.
            _pickedItem.Drop(transform.position, (HeroMerchant.Instance.transform.position - transform.position).normalized, 10.0f);
        }

        // Clearing the item stops the capture check in LeavingStep from firing again, and means
        // the exit records no robbery.
        _pickedItem = null;       
    }

    protected Agent SearchForVisitor()
    {
        // Returns the first carrying visitor in generator order, whatever its distance. Agents
        // whose mind is not a VisitorMind are skipped.
        var visitors = ShopManager.Instance.visitorGenerator.generatedVisitors;
        for (int i = 0; i < visitors.Count; i++)
        {
            var mind = visitors[i].Mind() as VisitorMind;
            if (mind != null)
            {
                ItemStack item = mind.PickedItem();
                if (item != null)
                {
                    return visitors[i];
                }
            }
        }

        return null;
    }

    protected ShowcaseSlot SearchForShowcase()
    {
        List<ShowcaseSlot> points = _showcasePoints.FindAll(x => IsShowcaseInteresting(x));
        if (points.Count > 0)
        {
            // Picks at random among the showcases that IsShowcaseInteresting accepts. Returns null
            // if there are none.
            return points.GetRandom();
        }

        return null;
    }

    public static bool IsAnyoneBusy() {
        // FindObjectsOfTypeAll also returns inactive objects and prefab assets. With default
        // fields (Visiting, not fighting), those count as neither stealing nor fighting.
        ThiefVisitorMind[] minds = Resources.FindObjectsOfTypeAll<ThiefVisitorMind>();

        return IsAnyoneFighting(minds) || IsAnyoneStealing(minds);
    }

    #region Steps Data    

    /// <summary>
    /// Visiting is the default value, so a freshly created mind is treated as visiting even before
    /// Start runs.
    /// </summary>
    enum State { Visiting, SearchingVictim, StealingVisitor, StealingShowcase, Leaving }
    enum Facing { Up, Right, Down, Left }
    enum MovingTo { None, LeavingPoint, Showcase}
    enum StealingVisitorState { Approaching, Steal, Exit }
    enum StealingShowcaseState { Approaching, Steal, Exit }

    #endregion

}
