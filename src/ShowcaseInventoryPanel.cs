/*
 * Drives the inventory-side screen for one opened showcase. SetShowcase records which Showcase is
 * shown, then Enable pauses the day wheel, night fade and game before InitShowcaseGrid activates
 * as many GUI slots as the showcase type's value and wires controller navigation between them and
 * the bag grid in slots. The A button toggles price editing on a focused slot label, B and Y
 * commit that edit and X resets it. The right bumper moves the selected stack between bag and
 * showcase, and the right trigger runs a notebook search on its item. Pending showcase placements
 * are held in _tempShowcaseOccupiedIndexes until their fly animations end.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShowcaseInventoryPanel : SideInventoryPanelContainer
{
    /// <summary>
    /// Showcase whose positions the GUI slots mirror. Enable, the edit commits and MoveToShowcase
    /// all read it, so SetShowcase must run before the panel is enabled.
    /// </summary>
    [Header("-Showcase Inventory Panel")]
    public Showcase openendShowCase;
    
    /// <summary>
    /// GUI slots in grid order. Index i mirrors openendShowCase.itemPositions[i], and only the
    /// first _currentSlots are active.
    /// </summary>
    public List<ShowcaseSlotGUI> showcaseSlots;
    
    /// <summary>
    /// Slot whose price label has focus. The select and deselect handlers from Awake set and clear
    /// it, and A starts an edit only while it is set.
    /// </summary>
    private ShowcaseSlotGUI _currentSlotWithLabelSelected;
    /// <summary>
    /// Set together with _isEditingPrice by StartEditingPrice and cleared with it by
    /// CommitEditingPrice.
    /// </summary>
    private ShowcaseSlotGUI _currentSlotEditing;
    private bool _isEditingPrice = false;
    private bool _quicksearch;
    /// <summary>
    /// Number of active showcase slots, taken from the type's numeric value in InitShowcaseGrid.
    /// Disable iterates only these.
    /// </summary>
    private int _currentSlots = 0;
    /// <summary>
    /// Showcase slots per row. In the navigation handlers, even indices (index % COLUMNS == 0) move
    /// right to index + 1, and odd ones move left to index - 1.
    /// </summary>
    private const int COLUMNS = 2;
    
    /// <summary>
    /// Reservations for empty showcase slots that a stack is flying into. MoveToShowcase adds each
    /// entry, and the entry is removed when its animation completes. Until then, later moves can
    /// top the stack up or skip that slot.
    /// </summary>
    private List<InventoryPanel.AnimatingItemStack> _tempShowcaseOccupiedIndexes = new List<InventoryPanel.AnimatingItemStack>();

    protected override void Awake ()
    {
        base.Awake ();
        this.right = FindObjectOfType<NotebookPanel>();
        // slot is declared inside the loop body, so each select and deselect delegate captures its
        // own slot rather than the last one.
        for(int i=0;i<this.showcaseSlots.Count;i++) {
            ShowcaseSlotGUI slot = this.showcaseSlots[i];
            SelectableEvents selectableEvent = slot.gameObjectLabel.GetOrAddComponent<SelectableEvents>();
            selectableEvent.OnSelectEvent += delegate
            {
                this._currentSlotWithLabelSelected = slot;
                if(slot.item != null) {
                    this.ShowSpriteOnHalfBooks(ItemDatabase.GetSprite(slot.item));    
                }
                else {
                    this.HideSpriteOnHalfBooks();
                }
                this.labelSelectedItem.transform.parent.parent.gameObject.SetActive(true);
                // Items whose name contains Notes take their label from the localization key
                // QUESTS/ plus nameKey. Other items use displayName, and an empty slot clears the
                // text.
                if(slot.item != null && slot.item.name.Contains("Notes")) {
                    this.labelSelectedItem.text = EvsaLin.Languages.I2.Localization.Get("QUESTS/"+slot.item.nameKey);
                }
                else {
                    this.labelSelectedItem.text = slot.item != null ? slot.item.displayName : string.Empty;
                }
                this.PlaySelectorMovementSound();
            };

            selectableEvent.OnDeselectEvent += delegate
            {
                this._currentSlotWithLabelSelected = null;
            };
            
        }
    }

    public override void Hide ()
    {
        base.Hide ();
    }

    public override void Show ()
    {
        base.Show ();
        
    }

    public void SetShowcase (Showcase showcase)
    {
        // Only records the showcase and toggles the fancy crystal images; Enable builds the grid
        // later.
        this.openendShowCase = showcase;
        for(int i=0;i<this.showcaseSlots.Count;i++) {
            this.showcaseSlots[i].fancyCrystalImage.enabled = showcase.isFancy;
        }
    }

    public override void Enable ()
    {
        // Pauses the wheel, the night fade and the game first. It then builds the grid from
        // openendShowCase and drops any edit or label focus left from a previous opening.
        base.Enable ();
        GUIManager.Instance.dayAfternoonPanel.PauseWheelAnimation();
        CameraManager.Instance.nightFilter.PauseFade();
        GameManager.Instance.PauseGame(0f);
        this.InitShowcaseGrid(this.openendShowCase);
        this._isEditingPrice = false;
        this._currentSlotWithLabelSelected = null;
    }

    public override void Disable ()
    {
        base.Disable ();
        // Only the slots activated by InitShowcaseGrid are disabled. The wheel, fade and game
        // resume unless _quicksearch is set.
        for(int i=0;i<this._currentSlots;i++) {
            this.showcaseSlots[i].Disable();
        }

        HUDManager.Instance.KillAllItemAnimations ();
        if (!this._quicksearch) {
            GUIManager.Instance.dayAfternoonPanel.ResumeWheelAnimation ();
            CameraManager.Instance.nightFilter.ResumeFade ();
            GameManager.Instance.UnpauseGame ();
        }
    }

    public override bool OnAButtonPressed (bool repeated = false)
    {
        
        // Acts only when base accepts the press and it is not a repeat. With neither an edit nor a
        // focused label, nothing changes, but the method still returns true.
        if (base.OnAButtonPressed (repeated))
        {
            if (!repeated)
            {
                if (this._isEditingPrice) {
                    this.CommitEditingPrice();
                }
                else if(this._currentSlotWithLabelSelected!=null) {   
                    this.StartEditingPrice();
                }
            }
            return true;
        }
        return false;
    }

    private void StartEditingPrice ()
    {
        // Moves focus to the first price unit and disables the label button. It also clears
        // canPick on the matching world position, so ShowcaseSlot.RetrieveItem returns null during
        // the edit. It requires _currentSlotWithLabelSelected to be set.
        this.HideSpriteOnHalfBooks();
        Button btnSlot = this._currentSlotWithLabelSelected.gameObjectLabel.GetComponent<Button>();
        this._currentSlotEditing = this._currentSlotWithLabelSelected;
        EventSystem.current.SetSelectedGameObject(this._currentSlotWithLabelSelected.gameObjectFirstPrizeUnit);
        
        this._isEditingPrice = true;
        this.openendShowCase.itemPositions[this._currentSlotEditing.slotIndex].canPick = false;
        
        btnSlot.interactable = false;
    }

  
    private void CommitEditingPrice ()
    {
        // Reverses StartEditingPrice and commits the price on the GUI slot. It must run only while
        // editing, because it dereferences _currentSlotEditing.
        this.ShowSpriteOnHalfBooks(ItemDatabase.GetSprite(this._currentSlotEditing.item));
        Button btnSlot = this._currentSlotEditing.gameObjectLabel.GetComponent<Button>();
        btnSlot.interactable = true;
        EventSystem.current.SetSelectedGameObject(this._currentSlotEditing.gameObjectLabel);

        this.openendShowCase.itemPositions[this._currentSlotEditing.slotIndex].canPick = true;
        this._currentSlotEditing.CommitEditingPrize();
        
        this._currentSlotEditing = null;
        this._isEditingPrice = false;
    }

    public override bool OnBButtonPressed ()
    {
        // While editing, B commits the price and is consumed here without reaching base.
        if (this._isActive && this.receiveInput && this._isEditingPrice) {
            this.CommitEditingPrice();
            return true;
        }
        
        if (base.OnBButtonPressed())
        {
            return true;
        }
        return false;
    }

    public override bool OnYButtonPressed ()
    {
        if (base.OnYButtonPressed ())
        {
            // Y commits a pending edit only after base has handled the press.
            if (this._isEditingPrice) {
                this.CommitEditingPrice();
            }
            return true;
        }
        return false;
    }

    public override bool OnXButtonPressed ()
    {
        if (base.OnXButtonPressed())
        {
            // Resetting leaves the panel in edit mode; only a commit ends it.
            if (this._isEditingPrice) {	
                // Resets the price of the slot being edited.
                this._currentSlotEditing.ResetEditingPrize();	
            }
		
            return true;
        }
        return false;
    }

    public override bool OnRightBumperButtonPressed ()
    {
        if (base.OnRightBumperButtonPressed ())
        {
            if (InventoryPanel.currentSelectedSlot != null) {
                InventorySlotGUI slot = InventoryPanel.currentSelectedSlot.GetComponent<InventorySlotGUI>();
                ItemStack itemStack = slot.itemStack;
                int showTransitionQuantity = 0;
                if (itemStack != null) {
                    // A showcase slot sends its stack back through the base MoveToBag; any other
                    // slot sends it into the showcase. If 0 items move, the slot plays its wrong
                    // animation. The pick sound plays either way.
                    if(slot is ShowcaseSlotGUI) {
                        showTransitionQuantity+=this.MoveToBag(slot, null);	
                    }
                    else {
                        showTransitionQuantity += this.MoveToShowcase(slot);
                    }
                    if(showTransitionQuantity == 0) {
                        slot.PlayWrongAnimation();
                    }
                    this.PlayPickItemSound();
                }
            }

            return true;
        }
        return false;
    }

    public override bool OnRightTriggerChange (float lastValue)
    {
        // Searching is blocked while a price is being edited.
        if (this._isEditingPrice) {
            MasterAudio.PlaySound("gui_selector_error");
            return false;
        }
        bool check = false;
        GameObject currentGameObject = InventoryPanel.currentSelectedSlot;
        GameObject gameObjectLastSelection = null;
        // With no inventory slot selected but a label focused, the search uses that label's slot,
        // and the previous selection is kept so it can be restored through _selectedGameObject.
        if (!currentGameObject) {
            if (this._currentSlotWithLabelSelected) {
                currentGameObject = this._currentSlotWithLabelSelected.gameObject;
                gameObjectLastSelection = EventSystem.current.currentSelectedGameObject;
                check = true;
            }
        }
        // Acts only when base accepts and the lastValue passed in is 0.
        if (base.OnRightTriggerChange (lastValue) && lastValue==0f)
        {
            ItemMaster quicksearchMaster = null;
            if (currentGameObject)
            {
                if (check) {
                    this._selectedGameObject = gameObjectLastSelection;	
                }

                InventorySlotGUI slot = currentGameObject.GetComponent<InventorySlotGUI>();
                if (slot.itemStack)
                {
                    ItemStack itemStack = slot.itemStack;
                    // An item with no effect, or an effect whose action is not UknownAction, is
                    // searched by its master. Otherwise quicksearchMaster stays null, and the
                    // search still runs with null.
                    if (!itemStack.effect || (itemStack.effect && !(itemStack.effect.GetAction() is UknownAction)))
                    {
                        quicksearchMaster = itemStack.master;
                    }
                }
            }
            (this.right as NotebookPanel).SearchItem (quicksearchMaster);          
            return true;
        }
        return false;
    }


    /// <summary>
    /// Moves as much of the slot's stack into the showcase as fits, in three passes, and returns
    /// the quantity moved. Example: 10 items and one matching showcase stack with FreeStack 4. Pass
    /// one moves 4 and pass two finds no reservation. Pass three reserves the first free slot for
    /// the remaining 6, so 10 is returned.
    /// </summary>
    int MoveToShowcase(InventorySlotGUI slot) {
        ItemStack itemStack = slot.itemStack;
        Sprite overrideSprite = slot.imageItem.overrideSprite;
        HeroMerchantInventory heroMerchantInventory = HeroMerchant.Instance.heroMerchantInventory;
        int i = 0;
        int transferedQuantity = 0;
        if (!itemStack)
        {
            return 0;
        }
        int sourceQuantity = itemStack.Quantity;
        i = 0;
        for(; i<this.openendShowCase.itemPositions.Count && itemStack.Quantity>0;i++) {
            ItemStack candidateItemStack = this.openendShowCase.itemPositions[i].itemStack;
            if (candidateItemStack)
            {
                if (!itemStack.CanStackWith(candidateItemStack)) continue;
                // Clamp takes the smaller of the free room and what is left, never below 0.
                // FreeStack 4 with 10 left moves 4.
                int stackQuantity = Mathf.Clamp (candidateItemStack.FreeStack, 0, itemStack.Quantity);
                if (stackQuantity > 0) {
                    itemStack.Quantity -= stackQuantity;
                    candidateItemStack.Quantity += stackQuantity;
                    transferedQuantity += stackQuantity;
                    // index copies i because the completion callback runs after the loop has moved
                    // on; the GUI slot only refreshes when the fly animation ends.
                    int index = i;
                    HUDManager.Instance.PlayItemAnimation (overrideSprite, slot.RectTransform.position, this.showcaseSlots[index].RectTransform.position).OnComplete(delegate {
                        this.showcaseSlots[index].UpdateItem ();
                    });
                }
            }
        }

        if (itemStack.Quantity > 0)
        {
            // Second pass: stacks already flying into empty slots count as showcase stacks.
            // Repeated presses top them up instead of claiming another slot.
            List<InventoryPanel.AnimatingItemStack> animatingItemsWithSameMaster = this._tempShowcaseOccupiedIndexes.FindAll(x => x.itemStack.master == itemStack.master);
            i = 0;
            for (; i < animatingItemsWithSameMaster.Count && itemStack.Quantity > 0; i++)
            {
                InventoryPanel.AnimatingItemStack animatingItem = animatingItemsWithSameMaster[i];
                ItemStack candidateItemStack = animatingItem.itemStack;
                if (!itemStack.CanStackWith(candidateItemStack)) continue;
                int stackQuantity = Mathf.Clamp(candidateItemStack.FreeStack, 0, itemStack.Quantity);
                if (stackQuantity > 0)
                {
                    itemStack.Quantity -= stackQuantity;
                    candidateItemStack.Quantity += stackQuantity;
                    transferedQuantity += stackQuantity;
                    int index = animatingItem.to.slotIndex;
                    HUDManager.Instance.PlayItemAnimation(overrideSprite, slot.RectTransform.position,
                        this.showcaseSlots[index].RectTransform.position).OnComplete(delegate
                        {
                            this.showcaseSlots[index].UpdateItem();
                        });
                }
            }
        }

        if (itemStack.Quantity > 0) {
            i = 0;
            // Third pass: the whole remaining stack object goes to the first empty, unreserved
            // slot. Adding its quantity makes transferedQuantity equal sourceQuantity, which ends
            // the loop after one slot.
            for (; i < this.openendShowCase.itemPositions.Count && transferedQuantity<sourceQuantity; i++)
            {
                ItemStack candidateItemStack = this.openendShowCase.itemPositions[i].itemStack;
                // Slots reserved by a pending animation are skipped. Otherwise two quick moves
                // could both pick the same empty slot before the first SetItemStack runs.
                if (!candidateItemStack &&
                    this._tempShowcaseOccupiedIndexes.Find(x => x.to == showcaseSlots[i]) == null)
                {

                    InventoryPanel.AnimatingItemStack animatingItem = new InventoryPanel.AnimatingItemStack();
                    animatingItem.from = slot;
                    animatingItem.to = this.showcaseSlots[i];
                    animatingItem.itemStack = itemStack;
                    this._tempShowcaseOccupiedIndexes.Add(animatingItem);
                    transferedQuantity += itemStack.Quantity;
                    int index = i;
                    HUDManager.Instance.PlayItemAnimation(overrideSprite, slot.RectTransform.position,
                        this.showcaseSlots[index].RectTransform.position).OnComplete(delegate
                        {
                            this.showcaseSlots[index].SetItemStack(itemStack, false);
                            this._tempShowcaseOccupiedIndexes.Remove(animatingItem);
                        });
                }
            }
        }

        // The source slot is cleared when everything left it. The stack object is destroyed only
        // when it was fully merged (Quantity 0), not when it was moved whole into a slot.
        // Otherwise the slot just refreshes its reduced count.
        if (sourceQuantity == transferedQuantity)
        {
            slot.SetItemStack (null, false);
            if (itemStack.Quantity == 0)
            {
                Destroy (itemStack.gameObject);
            }
        }
        else
        {
            slot.UpdateItem ();
        }

        this.PlayPickItemSound();
        return transferedQuantity;
    }

    
    /// <summary>
    /// Activates the first (int)showcase.type GUI slots (Slot1x3 gives 3), hides the rest, binds
    /// each active slot to its showcase position and wires its move handlers. Both showcaseSlots
    /// and itemPositions need at least that many entries.
    /// </summary>
    private void InitShowcaseGrid(Showcase showcase) {
        int i = 0;
        int maxSlots = this.showcaseSlots.Count;
        this._currentSlots = (int)showcase.type;
        for (i = 0; i < _currentSlots; i++)
        {
            showcaseSlots[i].gameObject.SetActive(true);
            this.showcaseSlots[i].slotIndex = i;
            this.showcaseSlots[i].ownerShowcase = showcase;
            this.showcaseSlots[i].Enable();
        }
        for (i = _currentSlots; i < maxSlots; i++)
        { 
            showcaseSlots[i].gameObject.SetActive(false);
        }
        for (i = 0; i < _currentSlots; i++)
        {
            this.showcaseSlots[i].SetItemStack(showcase.itemPositions[i].itemStack, true);
            // Every active position is made pickable again on each opening.
            showcase.itemPositions[i].canPick = true;
            
            SelectableEvents selectableEvents = this.showcaseSlots[i].GetOrAddComponent<SelectableEvents>();
            // index copies i because a for-loop variable is shared by all iterations, and these
            // handlers run later.
            int index = 0;
            index = i;
            selectableEvents.OnMoveEvent += delegate (Vector2 dir)
            {
                GameObject nextSelected = null;
                if (dir.y > 0)
                {
                    // Up wraps by _currentSlots - 2. With 4 slots, index 0 goes to 2 and 3 goes to
                    // 1; with 2 slots it stays on the same index. An occupied target is entered at
                    // its label unless a swap is in progress.
                    ShowcaseSlotGUI targetSlot = this.showcaseSlots[(index + (_currentSlots-2)) % _currentSlots];
                    if (!targetSlot.itemStack || InventorySlotGUI.swapOrigin)
                    {
                        nextSelected = targetSlot.gameObject;
                    }
                    else
                    {
                        nextSelected = targetSlot.gameObjectLabel;
                    }
                }
                else if (dir.y < 0)
                {
                    ShowcaseSlotGUI currentSlot = this.showcaseSlots[index];
                    // Down goes to the slot's own label when it holds an item, otherwise it jumps
                    // with the same wrap formula.
                    if (!currentSlot.itemStack || InventorySlotGUI.swapOrigin)
                    {
                        nextSelected = this.showcaseSlots[(index + (_currentSlots - 2)) % _currentSlots].gameObject;
                    }
                    else
                    {
                        nextSelected = currentSlot.gameObjectLabel;
                    }
                }
                // Horizontal input is checked after vertical, so it overrides the vertical choice
                // when both axes are non-zero.
                if (dir.x > 0)
                {
                    if (index % COLUMNS == 0)
                    {
                        // A lone slot 0 (slot 1 inactive) leaves the showcase for inventory slot
                        // 0. Otherwise index + 1 wraps within the active slots.
                        if (index == 0 && !this.showcaseSlots[1].gameObject.activeInHierarchy)
                        {
                            nextSelected = this.slots[0].gameObject;        
                        }
                        else
                        {
                            nextSelected = this.showcaseSlots[(index + 1) % _currentSlots].gameObject;    
                        }
                       
                    }
                    else
                    {
                        // Odd indices 1 and 3 jump to inventory slots 0 and 10.
                        if (index == 1)
                        {
                            nextSelected = this.slots[0].gameObject;
                        }

                        if (index == 3)
                        {
                            nextSelected = this.slots[10].gameObject;
                        }
                    }
                }
                else if (dir.x < 0)
                {
                    // Left from an odd index goes to index - 1. From indices 0 and 2 it goes to
                    // inventory slots 4 and 14.
                    if (index % COLUMNS != 0)
                    {
                        nextSelected = this.showcaseSlots[(index - 1) % _currentSlots].gameObject;
                    }
                    else
                    {
                        if (index == 0)
                        {
                            nextSelected = this.slots[4].gameObject;
                        }

                        if (index == 2)
                        {
                            nextSelected = this.slots[14].gameObject;
                        }
                    }
                }
                EventSystem.current.SetSelectedGameObject(nextSelected);
            };
            
            
            // Second set of handlers, on each slot's price label.
            selectableEvents = this.showcaseSlots[i].gameObjectLabel.GetOrAddComponent<SelectableEvents>();
            selectableEvents.OnMoveEvent += delegate (Vector2 dir)
            {
                GameObject nextSelected = null;
                if (dir.y > 0)
                {
                    ShowcaseSlotGUI currentShowcaseSlot = this.showcaseSlots[index];
                    if (currentShowcaseSlot.itemStack)
                    {
                        nextSelected = currentShowcaseSlot.gameObject;
                    }
                    else
                    {
                        // Up from an empty slot's label wraps over maxSlots: with maxSlots 4,
                        // index 0 goes to 2.
                        nextSelected = this.showcaseSlots[(index + (maxSlots - 2)) % maxSlots].gameObject;
                    }
                }
                else if (dir.y < 0)
                {
                    // Down goes two ahead within the active slots. With 4 slots, index 0 goes to 2
                    // and index 2 wraps to 0.
                    nextSelected = this.showcaseSlots[(index + 2) % _currentSlots].gameObject;
                }

                if (dir.x > 0)
                {
                    if (index % COLUMNS == 0)
                    {
                        // index is even here, so index + 1 is the slot to the right. An active one
                        // is entered at its label when it holds an item.
                        ShowcaseSlotGUI next = this.showcaseSlots[index + 1];
                        if (next.gameObject.activeInHierarchy)
                        {
                            if (next.itemStack)
                            {
                                nextSelected = next.gameObjectLabel;
                            }
                            else
                            {
                                nextSelected = next.gameObject;
                            }
                        }
                        else
                        {
                            // With no active right neighbour, row picks an inventory slot. Index 0
                            // gives slot 5; index 2 with maxSlots above 1 gives 1*5 + 2 + 5 = 12.
                            int row = index / COLUMNS;
                            nextSelected = this.slots[(int) (row % maxSlots) * 5 + row * 2 + 5].gameObject;
                        }
                    }
                    else
                    {
                        
                        // column is index / COLUMNS, so index 1 picks slot 5 and index 3 picks
                        // slot 15.
                        int column = index / COLUMNS;
                        nextSelected = this.slots[(column != 0 ? 15 : 5)].gameObject;
                    }
                }
                else if (dir.x < 0)
                {
                    // Left from an odd label goes to the neighbour's label, or to the slot itself
                    // when it is empty. From indices 0 and 2 it goes to inventory slots 9 and 19.
                    if (index % COLUMNS != 0)
                    {
                        ShowcaseSlotGUI prev = this.showcaseSlots[index - 1];
                        if (prev.itemStack)
                        {
                            nextSelected = prev.gameObjectLabel;
                        }
                        else
                        {
                            nextSelected = prev.gameObject;
                        }
                    }
                    else
                    {
                        if (index == 0)
                        {
                            nextSelected = this.slots[9].gameObject;
                        }

                        if (index == 2)
                        {
                            nextSelected = this.slots[19].gameObject;
                        }
                    }
                }

                // Label handlers change the selection only when a target was found.
                if (nextSelected != null)
                {
                    EventSystem.current.SetSelectedGameObject(nextSelected);
                }
            };
        }

        // Rewires inventory slots 4, 9, 14, 19 and every fifth after, handling only rightward
        // moves. ClearOnMoveEvent first drops handlers bound on an earlier opening, so they do not
        // pile up.
        for (i = 4; i < this.slots.Count; i += 5) {
            InventorySlotGUI slot = this.slots[i];
            SelectableEvents selectableEvents = slot.GetOrAddComponent<SelectableEvents>();
            selectableEvents.ClearOnMoveEvent();
            selectableEvents.OnMoveEvent += delegate(Vector2 dir) {
                if (dir.x != 0) 
                {
                    if (dir.x > 0)
                    {
                        GameObject nextSelected = null;
                        if (slot.slotIndex == 4)
                        {
                            nextSelected = this.showcaseSlots[0].gameObject;
                        }
                        else if (slot.slotIndex == 9)
                        {
                            nextSelected = this.showcaseSlots[0].gameObject;
                        }
                        else if (slot.slotIndex == 14)
                        {
                            // Slot 14 targets showcase slot 2 when this type activates it,
                            // otherwise slot 0.
                            if (this.showcaseSlots[2].gameObject.activeInHierarchy)
                            {
                                nextSelected = this.showcaseSlots[2].gameObject;
                            }
                            else
                            {
                                nextSelected = this.showcaseSlots[0].gameObject;
                            }
                        }
                        else if (slot.slotIndex == 19)
                        {
                            if (this.showcaseSlots[2].gameObject.activeInHierarchy)
                            {
                                // Slot 19 enters an occupied target at its label unless swapItem
                                // is set.
                                if (this.showcaseSlots[2].itemStack && !InventorySlotGUI.swapItem)
                                {
                                    nextSelected = this.showcaseSlots[2].gameObjectLabel;
                                }
                                else
                                {
                                    nextSelected = this.showcaseSlots[2].gameObject;
                                }
                            }
                            else
                            {
                                if (this.showcaseSlots[0].itemStack && !InventorySlotGUI.swapItem)
                                {
                                    nextSelected = this.showcaseSlots[0].gameObjectLabel;
                                }
                                else
                                {
                                    nextSelected = this.showcaseSlots[0].gameObject;
                                }
                            }
                            
                        }
                        EventSystem.current.SetSelectedGameObject(nextSelected);
                    }
                }
            };
        }
        
        // The same for slots 0, 5, 10, 15 and onward, handling only leftward moves. Each falls
        // back to a lower showcase slot when the preferred one is inactive; slot 10 tries showcase
        // 3, then 1, then 0.
        for (i = 0; i < this.slots.Count; i += 5) {
            InventorySlotGUI slot = this.slots[i];
            SelectableEvents selectableEvents = slot.GetOrAddComponent<SelectableEvents>();
            selectableEvents.ClearOnMoveEvent();
            selectableEvents.OnMoveEvent += delegate(Vector2 dir)
            {
                if (dir.x != 0)
                {
                    if(dir.x < 0) {
                        GameObject nextSelected = null;       
                        if (slot.slotIndex == 0)
                        {
                            if (this.showcaseSlots[1].gameObject.activeInHierarchy)
                            {
                                nextSelected = this.showcaseSlots[1].gameObject;
                            }
                            else
                            {
                                nextSelected = this.showcaseSlots[0].gameObject;    
                            }
                        }
                        if (slot.slotIndex == 5)
                        {
                            if (this.showcaseSlots[1].gameObject.activeInHierarchy)
                            {
                                nextSelected = this.showcaseSlots[1].itemStack!=null?this.showcaseSlots[1].gameObjectLabel:this.showcaseSlots[1].gameObject;
                            }
                            else
                            {
                                nextSelected = this.showcaseSlots[0].gameObject;    
                            }
                        }
                        if (slot.slotIndex == 10)
                        {
                            if (this.showcaseSlots[3].gameObject.activeInHierarchy)
                            {
                                nextSelected = this.showcaseSlots[3].gameObject;
                            }
                            else if (this.showcaseSlots[1].gameObject.activeInHierarchy)
                            {
                                nextSelected = this.showcaseSlots[1].itemStack!=null ? this.showcaseSlots[1].gameObjectLabel : this.showcaseSlots[1].gameObject;
                            }
                            else
                            {
                                nextSelected = this.showcaseSlots[0].itemStack!=null ? this.showcaseSlots[0].gameObjectLabel : this.showcaseSlots[0].gameObject;
                            }
                        }
                        if (slot.slotIndex == 15)
                        {
                            if (this.showcaseSlots[3].gameObject.activeInHierarchy)
                            {
                                nextSelected = this.showcaseSlots[3].itemStack!=null ? this.showcaseSlots[3].gameObjectLabel : this.showcaseSlots[3].gameObject;
                            }
                            else if (this.showcaseSlots[1].gameObject.activeInHierarchy)
                            {
                                nextSelected = this.showcaseSlots[1].itemStack!=null ? this.showcaseSlots[1].gameObjectLabel : this.showcaseSlots[1].gameObject;
                            }
                            else
                            {
                                nextSelected = this.showcaseSlots[0].itemStack!=null ? this.showcaseSlots[0].gameObjectLabel : this.showcaseSlots[0].gameObject;
                            }
                        }
                        if (nextSelected)
                        {
                            EventSystem.current.SetSelectedGameObject(nextSelected);
                        }
                    }
                }
            };
            
        }

    }
}
