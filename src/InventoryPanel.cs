/*
 * Runs the inventory screen. It sets explicit gamepad navigation across a grid of bag slots and
 * the utility slots, and maps the A, B, X and Y buttons to picking, swapping, using, dropping or
 * closing. It keeps slot visuals in step with the hero's inventory through static events. Enable
 * subscribes to the slot-selection, inventory-change and item-action events and Disable removes
 * them, so the two must stay paired. MoveToBag moves a stack into the bag behind a flying-icon
 * animation and commits each destination only when its animation completes, reserving target slots
 * in between.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;
using System.Linq;
using DG.Tweening;
using EvsaLin.Languages.I2;

/// <summary>
/// Many members are virtual or protected so derived panels can change selection, swap and
/// inventory-change handling while keeping the button and event wiring here.
/// </summary>
public class InventoryPanel : Panel
{
	#region Properties	
	/// <summary>
	/// Records one MoveToBag transfer that is still animating. It holds the source slot, the
	/// destination slot and the stack that will be placed there when the flight ends.
	/// </summary>
	protected class AnimatingItemStack
	{
        public InventorySlotGUI from;
		public InventorySlotGUI to;
        public ItemStack itemStack;
        public Tween tween;
	}
    #region Globals
    /// <summary>
    /// Static, so every InventoryPanel instance shares one current selection. The button handlers
    /// read it to find the slot they act on.
    /// </summary>
    public static GameObject currentSelectedSlot;
    #endregion

    [Header("-Inventory Panel")]
    public Animator animator;
    /// <summary>
    /// Selected when the panel is enabled, and used to seed currentSelectedSlot and the item label.
    /// </summary>
    public GameObject firstSelectedGameObject;
    /// <summary>
    /// List order defines inventory index: LoadSlots gives slots[i] index i, and the inventory
    /// callbacks and MoveToBag index this list with inventory slot numbers.
    /// </summary>
    public List<InventorySlotGUI> slots;
    public List<UtilityInventorySlot> utilitySlots;
    /// <summary>
    /// The label's grandparent object is the visible name box, and it is shown or hidden instead of
    /// the label itself.
    /// </summary>
    public Text labelSelectedItem;

    private bool _itemChartWasHidden;
    /// <summary>
    /// Set when A arrives as a held repeat, so the following release does not also run PickOrSwap
    /// on the slot the repeat already picked from.
    /// </summary>
    private bool _aRepeated = false;

    /// <summary>
    /// Reservations for stacks still flying into empty bag slots. Later MoveToBag calls read it to
    /// avoid claiming the same slot and to top up the in-flight stack instead.
    /// </summary>
    private List<AnimatingItemStack> _tempBagOccupiedIndexes = new List<AnimatingItemStack>();
    /// <summary>
    /// Effect objects spawned by the break and send-to-shop callbacks. Disable destroys any still
    /// alive so none outlive the panel.
    /// </summary>
    private List<GameObject> itemEffectsAnimations = new List<GameObject>();
    #endregion

    public InventoryPanel() { }

    #region Unity Methods
    /// <summary>
    /// Available from the inspector context menu, so the explicit navigation can be rebuilt in the
    /// editor after the slot lists change.
    /// </summary>
    [ContextMenu("RecalculateSlotNavigation")]
    protected virtual void RecalculateSlotNavigation()
	{
        // Despite the names, col = i % PanelRows, so the grid is five slots wide and PanelCols (4)
        // is the number of rows. Indexing only stays in range when slots holds exactly twenty
        // entries and utilitySlots has at least three.
        int PanelRows = 5;
        int PanelCols = 4;

        Selectable sel;
        Navigation navigation;

        for (int i = 0; i < slots.Count; i++)
        {
            sel = slots[i].GetComponent<Selectable>();
            // Navigation is a struct, so this is a copy. The edits below take effect only once it
            // is assigned back to sel.navigation at the end of the iteration.
            navigation = sel.navigation;
            navigation.mode = Navigation.Mode.Explicit;

            int col = i % PanelRows;
            int row = i / PanelRows;

            // Columns 0 and 1 route vertically to utilitySlots[0], columns 3 and 4 to
            // utilitySlots[2], and the middle column 2 to utilitySlots[1]. For example, i = 15
            // gives col 0 and row 3: up goes to slots[10], down to utilitySlots[0], left wraps to
            // slots[19] and right to slots[16].
            if (col < 2)//LEFT COLUMN
            {
                //UP DOWN
                if (row == 0)
                {
                    navigation.selectOnUp = utilitySlots[0].GetComponent<Selectable>();
                    navigation.selectOnDown = slots[i + PanelRows].GetComponent<Selectable>();
                }
                else if (row == PanelCols - 1)
                {
                    navigation.selectOnUp = slots[i - PanelRows].GetComponent<Selectable>();
                    navigation.selectOnDown = utilitySlots[0].GetComponent<Selectable>();
                }
                else
                {
                    navigation.selectOnUp = slots[i - PanelRows].GetComponent<Selectable>();
                    navigation.selectOnDown = slots[i + PanelRows].GetComponent<Selectable>();
                }

                //LEFT RIGHT
                if (col == 0)
                {
                    // Left from the first column wraps to the last slot of the same row: i = 5
                    // goes to slots[9].
                    navigation.selectOnLeft = slots[i + PanelRows - 1].GetComponent<Selectable>();
                }
                else
                {
                    navigation.selectOnLeft = slots[i - 1].GetComponent<Selectable>();
                }
                navigation.selectOnRight = slots[i + 1].GetComponent<Selectable>();
            }
            else if (col > 2)//Right column
            {
                //UP DOWN
                if (row == 0)
                {
                    navigation.selectOnUp = utilitySlots[2].GetComponent<Selectable>();
                    navigation.selectOnDown = slots[i + PanelRows].GetComponent<Selectable>();
                }
                else if (row == PanelCols - 1)
                {
                    navigation.selectOnUp = slots[i - PanelRows].GetComponent<Selectable>();
                    navigation.selectOnDown = utilitySlots[2].GetComponent<Selectable>();
                }
                else
                {
                    navigation.selectOnUp = slots[i - PanelRows].GetComponent<Selectable>();
                    navigation.selectOnDown = slots[i + PanelRows].GetComponent<Selectable>();
                }
                //LEFT RIGHT
                if (col == PanelRows - 1)
                {
                    // The last column has no right neighbour, so moving right there leaves the
                    // selection where it is.
                    navigation.selectOnRight = null;
                }
                else
                {
                    navigation.selectOnRight = slots[i + 1].GetComponent<Selectable>();
                }
                navigation.selectOnLeft = slots[i - 1].GetComponent<Selectable>();
            }
            else
            {
                //UP DOWN
                if (row == 0)
                {
                    navigation.selectOnUp = utilitySlots[1].GetComponent<Selectable>();
                    navigation.selectOnDown = slots[i + PanelRows].GetComponent<Selectable>();
                }
                else if (row == PanelCols - 1)
                {
                    navigation.selectOnUp = slots[i - PanelRows].GetComponent<Selectable>();
                    navigation.selectOnDown = utilitySlots[1].GetComponent<Selectable>();
                }
                else
                {
                    navigation.selectOnUp = slots[i - PanelRows].GetComponent<Selectable>();
                    navigation.selectOnDown = slots[i + PanelRows].GetComponent<Selectable>();
                }
                //LEFT RIGHT
                navigation.selectOnLeft = slots[i - 1].GetComponent<Selectable>();
                navigation.selectOnRight =  slots[i+1].GetComponent<Selectable>();

            }
            sel.navigation = navigation;

        }



        //Utility slots navigation
        sel = utilitySlots[0].GetComponent<Selectable>();
        navigation = sel.navigation;
        navigation.mode = Navigation.Mode.Explicit;
        navigation.selectOnLeft = utilitySlots[2].GetComponent<Selectable>();
        navigation.selectOnRight = utilitySlots[1].GetComponent<Selectable>();
        // The utility slots form a horizontal ring (0 → 1 → 2 → 0). Each one links up to the
        // bottom row and down to the top row above its column group: with 20 slots, slot 0 goes up
        // to slots[15] and down to slots[0].
        navigation.selectOnUp = slots[slots.Count - PanelRows].GetComponent<Selectable>();
        navigation.selectOnDown = slots[0].GetComponent<Selectable>();
        sel.navigation = navigation;

        sel = utilitySlots[1].GetComponent<Selectable>();
        navigation = sel.navigation;
        navigation.mode = Navigation.Mode.Explicit;
        navigation.selectOnLeft = utilitySlots[0].GetComponent<Selectable>();
        navigation.selectOnRight = utilitySlots[2].GetComponent<Selectable>();
        // PanelRows / 2 is integer division (2), so with 20 slots this is up to slots[17] and down
        // to slots[2], the middle column.
        navigation.selectOnUp = slots[slots.Count - PanelRows / 2 - 1].GetComponent<Selectable>();
        navigation.selectOnDown = slots[PanelRows / 2].GetComponent<Selectable>();
        sel.navigation = navigation;

        sel = utilitySlots[2].GetComponent<Selectable>();
        navigation = sel.navigation;
        navigation.mode = Navigation.Mode.Explicit;
        navigation.selectOnLeft = utilitySlots[1].GetComponent<Selectable>();
        navigation.selectOnRight = utilitySlots[0].GetComponent<Selectable>();
        // With 20 slots: up to slots[19], down to slots[4], the rightmost column.
        navigation.selectOnUp = slots[slots.Count - 1].GetComponent<Selectable>();
        navigation.selectOnDown = slots[PanelRows - 1].GetComponent<Selectable>();
        sel.navigation = navigation;


    }
	#endregion

	#region Panel Methods
	public override void Enable()
    {
        // The shared slot dialog is created before anything else and destroyed at the end of
        // Disable.
        InventorySlotGUI.CreateDialog();

        GUIManager.Instance.preventInputPropagation = true;
        base.Enable();

		// Each Enable adds these handlers. Disable must remove every one, or a later Enable would
		// register them twice and callbacks would fire twice.
		InventorySlotGUI.OnSlotSelected += OnInventorySlotSelected;
		InventorySlotGUI.OnSlotDeselected += OnInventorySlotDeselected;
        HeroMerchantInventory.OnItemAddedToInventory += OnItemAddedToInventory;
        HeroMerchantInventory.OnItemChanged += OnItemChanged;
        HeroMerchantInventory.OnItemRemovedFromInventory += OnItemRemovedFromInventory;
        if (GameManager.Instance.IsDungeonSceneLoaded())
        {
            HUDManager.Instance.DisableMinimap();
            HUDManager.Instance.wandererFeedback.PlayHideAnimation(true);
        }

		if (animator)
		{
			// Rebinds the open-state behaviours to this panel before the Opened transition they
			// may react to.
			RefreshAnimatorStatesReferences();
			animator.SetBool("Opened", true);
		}

		if (HeroMerchant.Instance)
		{
			HeroMerchant.Instance.heroMerchantController.StopMovement();
		}

        // Reassigns slot indexes from list order before any inventory event or selection uses
        // them.
        LoadSlots();

        _itemChartWasHidden = false;
        _aRepeated = false;

        if (labelSelectedItem)
        {
            labelSelectedItem.transform.parent.parent.gameObject.SetActive(false);
        }

        // Every utility slot is enabled. Emblem and Mirror are then shown only when unlocked, and
        // Pendant and other kinds keep their current active state.
        utilitySlots.ForEach(delegate (UtilityInventorySlot slot)
        {
            slot.Enable();
            switch (slot.utility)
            {
                case UtilityItem.Emblem:
                    slot.gameObject.SetActive(HeroMerchant.Instance.UnlockedEmblem);
                    break;
                case UtilityItem.Mirror:
                    slot.gameObject.SetActive(HeroMerchant.Instance.UnlockedMirror);
                    break;
                case UtilityItem.Pendant:
                    break;
                default:
                    break;
            }
        });

        if (EventSystem.current && firstSelectedGameObject)
        {
            EventSystem.current.SetSelectedGameObject(firstSelectedGameObject);
        }

        // Seeds the shared selection directly, and calls the selection handler by hand so the item
        // label reflects the initial slot.
        currentSelectedSlot = firstSelectedGameObject;
        if (firstSelectedGameObject)
        {
            InventorySlotGUI slot = firstSelectedGameObject.GetComponent<InventorySlotGUI>();
            if (slot)
            {
                OnInventorySlotSelected(slot);
            }
        }

        BreakEffectAction.OnBreakEffectApplied += OnBreakEffectApplied;
        SendItemToShopAction.OnSendToShopActionApplied += OnSendToShopActionApplied;

        MoonlighterAnalytics.OpenInventory();
    }

    public override void Disable()
    {
        // Undoes Enable in roughly reverse order: it restores hero movement and HUD, removes
        // subscriptions, cleans up effects and the pending swap, then destroys the dialog.
        base.Disable();

        if (animator)
		{
			animator.SetBool("Opened", false);
		}

        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();

        InventorySlotGUI.OnSlotSelected -= OnInventorySlotSelected;
		InventorySlotGUI.OnSlotDeselected -= OnInventorySlotDeselected;
        if (GameManager.Instance.IsDungeonSceneLoaded())
        {
            HUDManager.Instance.EnableMinimap();
            HUDManager.Instance.wandererFeedback.RestoreStatus();
        }

        // Effects already destroyed by their two-second timer read as null under Unity's
        // destroyed-object check and are skipped. DOKill on the transform also stops their pending
        // delayed call, because that call was targeted at the transform.
        for (int i = 0; i<itemEffectsAnimations.Count;i++)  {
            if(itemEffectsAnimations[i] != null)
            {
                itemEffectsAnimations[i].transform.DOKill();
                Destroy(itemEffectsAnimations[i]);
            }
        }
        itemEffectsAnimations.Clear();

        HeroMerchantInventory.OnItemAddedToInventory -= OnItemAddedToInventory;
        HeroMerchantInventory.OnItemChanged -= OnItemChanged;
        HeroMerchantInventory.OnItemRemovedFromInventory -= OnItemRemovedFromInventory;
        SendItemToShopAction.OnSendToShopActionApplied -= OnSendToShopActionApplied;

        // Any swap still in progress is cancelled so no picked item stays attached to a closed
        // panel.
        InventorySlotGUI.CancelSwap();

        utilitySlots.ForEach(delegate (UtilityInventorySlot slot)
        {
            slot.Disable();
        });

        if (labelSelectedItem)
        {
            labelSelectedItem.transform.parent.parent.gameObject.SetActive(false);
        }

        BreakEffectAction.OnBreakEffectApplied -= OnBreakEffectApplied;
        EventSystem.current.SetSelectedGameObject(null);

        InventorySlotGUI.DestroyDialog();
    }

    /// <summary>
    /// Only a held repeat acts here, by picking from the current slot. A plain press waits for the
    /// release handler. Returns true whenever the base panel accepted the input.
    /// </summary>
    public override bool OnAButtonPressed(bool repeated)
    {
        if (base.OnAButtonPressed(false))
        {
            if (currentSelectedSlot != null)
            {
                if (currentSelectedSlot.GetComponent<InventorySlotGUI>() != null)
                {
                    InventorySlotGUI slot = currentSelectedSlot.GetComponent<InventorySlotGUI>();

                    // Remembered until release so that a pick made by a repeat is not followed by
                    // a PickOrSwap on release.
                    _aRepeated = repeated;
                    if (_aRepeated)
                        InventorySlotGUI.PickItem(slot, true);
                }
            }
            return true;
        }

        return false;
    }

    public override bool OnAButtonReleased()
    {
        if (base.OnAButtonReleased())
        {
            if (currentSelectedSlot != null)
            {
                if (currentSelectedSlot.GetComponent<InventorySlotGUI>() != null)
                {
                    InventorySlotGUI slot = currentSelectedSlot.GetComponent<InventorySlotGUI>();
                    
                    // A utility slot that can be picked from behaves by kind: Mirror takes part in
                    // normal pick/swap and Pendant or Emblem is used directly. Any other slot,
                    // including a utility slot that cannot be picked from, falls through to
                    // PickOrSwap unless A was held.
                    UtilityInventorySlot utilitySlot = slot as UtilityInventorySlot;
                    if (utilitySlot && utilitySlot.canPick)
                    {
                        switch (utilitySlot.utility)
                        {
                            case UtilityItem.Mirror:
                                InventorySlotGUI.PickOrSwap(slot);
                                break;
                            case UtilityItem.Pendant:
                            case UtilityItem.Emblem:
                                utilitySlot.UseUtilityItem();
                                break;
                        }
                    }
                    else if(!_aRepeated)
                    {
                        InventorySlotGUI.PickOrSwap(slot);
                    }   
                }
            }

            // Cleared on every accepted release so the next press starts fresh.
            _aRepeated = false;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Y first drops any carried swap item into the world at the hero's position, then closes the
    /// panel unless the Mirror slot is animating. Returns true only when that close actually left
    /// the panel inactive.
    /// </summary>
    public override bool OnYButtonPressed()
    {
        if (base.OnYButtonPressed())
        {
            if (InventorySlotGUI.swapItem)
            {
                InventorySlotGUI.swapItem.Drop(HeroMerchant.Instance.transform.position, 30f, null);
                InventorySlotGUI.swapItem = null;
                InventorySlotGUI.CancelSwap();
            }

            UtilityInventorySlot mirrorSlot = utilitySlots.Find(x => x.utility == UtilityItem.Mirror);
            if (!mirrorSlot || (mirrorSlot && !mirrorSlot.IsPlayingAnimation))
            {
                GUIManager.Instance.DisableCurrentPanel();
                if (!_isActive)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public override bool OnBButtonPressed()
    {
        if (base.OnBButtonPressed())
        {
            // While a swap is in progress, B only cancels it and the panel stays open.
            if (InventorySlotGUI.swapOrigin)
            {
                InventorySlotGUI.CancelSwap();
                return true;
            }

            // The panel closes only when no utility slot is animating. Otherwise B closes the
            // dialogs of the animating slots, leaving the Emblem's running.
            if (utilitySlots.TrueForAll(delegate (UtilityInventorySlot x)
            {
                return !x.IsPlayingAnimation;
            }))
            {
                GUIManager.Instance.DisableCurrentPanel();
                if (!_isActive)
                {
                    return true;
                }
            }
            else
            {
                for (int i = 0; i < utilitySlots.Count; i++)
                {
                    if (utilitySlots[i].IsPlayingAnimation && utilitySlots[i].utility != UtilityItem.Emblem)
                    {
                        utilitySlots[i].DisableDialog();
                    }
                }
            }
        }

        return false;
    }

    #region Callbacks
    /// <summary>
    /// Spawns the break effect as a child of the slot with the given inventory index. It is
    /// destroyed after two seconds with the delay ignoring time scale, and is tracked so Disable
    /// can remove it sooner.
    /// </summary>
    private void OnBreakEffectApplied(int slot)
    {
        GameObject obj = Resources.Load("ItemEffects/BreakEffectAnimation") as GameObject;
        if (obj)
        {
            GameObject go = GameObject.Instantiate(obj.gameObject);
            DOVirtual.DelayedCall(2, delegate
            {
                Destroy(go);
            }, true).SetTarget(go.transform);
            itemEffectsAnimations.Add(go);
            go.transform.SetParent(slots[slot].transform);
            go.transform.Reset();
        }
    }

    /// <summary>
    /// Same two-second lifetime as the break effect, but this one is parented to the GUI dynamic
    /// foreground and only placed at the slot's world position, at unit scale.
    /// </summary>
    private void OnSendToShopActionApplied(int slot)
    {
        GameObject obj = Resources.Load("ItemEffects/SendToShopEffectAnimation") as GameObject;
        if (obj)
        {
            GameObject go = GameObject.Instantiate(obj.gameObject);

            DOVirtual.DelayedCall(2, delegate
            {
                Destroy(go);
            }, true).SetTarget(go.transform);

            itemEffectsAnimations.Add(go);
            go.transform.SetParent(GUIManager.Instance.dynamicForeground.transform);
            go.transform.position = slots[slot].transform.position;
            go.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// X uses the consumable in the selected slot. On success it settles the slot by type: a bag
    /// slot is cleared at zero or refreshed, a potion equipment slot updates or is unequipped with
    /// the HUD kept in step, and a chest slot updates. Returns true whenever the base panel
    /// accepted the input.
    /// </summary>
    public override bool OnXButtonPressed()
    {
        if (base.OnXButtonPressed())
        {
            if (currentSelectedSlot)
            {
                InventorySlotGUI slot = currentSelectedSlot.GetComponent<InventorySlotGUI>();

                if (slot.itemStack && slot.itemStack.Consumable)
                {
                    ConsumableItemMaster consumableItem = slot.item as ConsumableItemMaster;
                    // Read before the item is consumed, because the panel closes after a
                    // successful Guidance consumption.
                    var isGuidanceConsumed = consumableItem.consumableEffectName.Contains("Guidance");

                    Consumable consumable = slot.itemStack.Consumable;
                    if (consumable.SendConsumeEvent())
                    {
                        slot.PlaySelectedAnimation(Constants.GetFloat("inventorySlotPressPunchValue"));
                        BagInventorySlotGUI bagSlot = currentSelectedSlot.GetComponent<BagInventorySlotGUI>();
                        if (bagSlot)
                        {
                            // Quantity 0 means the last unit was used, so the bag entry is removed
                            // rather than refreshed.
                            if (bagSlot.itemStack.Quantity == 0)
                            {
                                HeroMerchant.Instance.heroMerchantInventory.SetItem(null, bagSlot.slotIndex);
                            }
                            else
                            {
                                HeroMerchant.Instance.heroMerchantInventory.RefreshSlotAt(bagSlot.slotIndex);
                            }
                        }
                        else
                        {
                            EquipmentInventorySlotGUI equipmentSlot = currentSelectedSlot.GetComponent<EquipmentInventorySlotGUI>();
                            if (equipmentSlot)
                            {
                                if (equipmentSlot.type == HeroMerchantInventory.EquipmentSlot.Potion)
                                {
                                    if (equipmentSlot.itemStack.Quantity > 0)
                                    {
                                        equipmentSlot.UpdateItem();
                                        HUDManager.Instance.SetPotionQuantity(equipmentSlot.itemStack.Quantity);
                                    }
                                    else
                                    {
                                        HeroMerchant.Instance.heroMerchantInventory.SetEquippedItemByType(null, HeroMerchantInventory.EquipmentSlot.Potion);
                                        HUDManager.Instance.SetEmptyConsumableIcon();
                                    }
                                }
                            }
                            else
                            {
                                ChestSlotGUI chestSlot = currentSelectedSlot.GetComponent<ChestSlotGUI>();
                                if (chestSlot)
                                {
                                    chestSlot.UpdateItem();
                                }
                            }
                        }

                        if (isGuidanceConsumed)
                            GUIManager.Instance.DisableCurrentPanel();
                    }
                    else
                    {
                        // A consume that reports failure only plays the wrong-input animation, and
                        // the item is left untouched.
                        slot.PlayWrongAnimation();
                    }
                }
            }
            return true;
        }

        return false;
    }
	#endregion

	protected virtual void Awake()
	{
        if (animator == null)
		{
			animator = GetComponent<Animator>();
		}
		RefreshAnimatorStatesReferences();
	}

	void RefreshAnimatorStatesReferences()
	{
		// Gives each open-state behaviour on the animator a reference back to this panel. It is
		// repeated in Enable before Opened is set.
		var states = animator.GetBehaviours<InventroyPanelOpenState>();
		foreach (var state in states)
		{
			state.inventoryPanel = this;
		}
    }

    private void Start()
    {

    }

    private void OnDestroy()
    {
        // Removes only the inventory subscriptions. The other handlers are removed in Disable.
        HeroMerchantInventory.OnItemAddedToInventory -= OnItemAddedToInventory;
        HeroMerchantInventory.OnItemChanged -= OnItemChanged;
        HeroMerchantInventory.OnItemRemovedFromInventory -= OnItemRemovedFromInventory;
    }

    #endregion

    protected void LoadSlots()
    {
        // Index i comes from list position and is stored as short.
        for (short i = 0; i<slots.Count; i++)
        {
            slots[i].SetInventorySlotIndex(i);
            slots[i].AnimateAffectArrows();
        }
    }

	protected virtual void OnInventorySlotDeselected(InventorySlotGUI obj)
	{
		if (labelSelectedItem != null)
		{
			labelSelectedItem.transform.parent.parent.gameObject.SetActive(false);
			labelSelectedItem.text = string.Empty;
		}
	}

	/// <summary>
	/// The label changes only while the panel is active. A utility slot shows its localized name
	/// key unless it holds a stack, in which case the stack's display name wins.
	/// </summary>
	protected virtual void OnInventorySlotSelected(InventorySlotGUI obj)
	{
		if (labelSelectedItem != null && IsActive())
		{
			UtilityInventorySlot utilitySlot = obj as UtilityInventorySlot;
			if (utilitySlot == null)
			{
				SetSelectedLabelText(obj.itemStack);
			}
			else
			{
				labelSelectedItem.transform.parent.parent.gameObject.SetActive(IsActive());
				string displayName = Localization.Get(utilitySlot.nameKey);
				if (utilitySlot.itemStack)
				{
					Equipment equipment = utilitySlot.itemStack.GetComponent<Equipment>();
					displayName = utilitySlot.itemStack.DisplayName;
				}
				labelSelectedItem.text = displayName;
			}
		}

        // The selector sound plays on every selection while the panel receives input, independent
        // of whether the label changed.
        if(receiveInput)
            PlaySelectorMovementSound();
    }

    /// <summary>
    /// Null hides the name box and clears the text. Otherwise the name comes from the quest
    /// localization key "QUESTS/" + nameKey when the master's name contains "Notes", and from
    /// displayName otherwise.
    /// </summary>
    private void SetSelectedLabelText(ItemStack itemStack)
    {
        if (itemStack != null)
        {
            String itemName = itemStack.master.name.Contains("Notes") ? Localization.Get("QUESTS/" + itemStack.master.nameKey)
                                                                      : itemStack.master.displayName;
            Equipment equipment = itemStack.GetComponent<Equipment>();
            // Passes the stack's Equipment component to GetEnchantedName along with the base name.
            itemName = ItemStack.GetEnchantedName(itemName, equipment);
            labelSelectedItem.text = name;
            labelSelectedItem.transform.parent.parent.gameObject.SetActive(IsActive());
            // A stack whose effect action is an UknownAction shows "???" in place of its name.
            UknownAction unknownItem = itemStack.effect ? itemStack.effect.GetAction() as UknownAction : null;
            labelSelectedItem.text = unknownItem ? "???" : itemName;
        }
        else
        {
            labelSelectedItem.transform.parent.parent.gameObject.SetActive(false);
            labelSelectedItem.text = string.Empty;
        }
    }

    public virtual void OnInventorySlotPicked(InventorySlotGUI slot)
    {
        PlayPickItemSound();
    }

	/// <summary>
	/// The label shows the destination's stack as it is when this is called. From MoveToBag that is
	/// before the flight completes and the slot refreshes.
	/// </summary>
	public virtual void OnInventorySlotSwap(InventorySlotGUI origin, InventorySlotGUI destination)
	{
        PlayDropItemSound();
        SetSelectedLabelText(destination.itemStack);
	}

	/// <summary>
	/// Returns the quantity moved to the bags
	/// </summary>
	protected int MoveToBag(InventorySlotGUI slot, System.Action callback = null)
    {
        int i = 0;
        int MovedQtt = 0;
        ItemStack stack = slot.itemStack;

        // A missing stack moves nothing.
        if (!stack) return 0;

        int TotalQuantityToMove = stack.Quantity;
        Sprite icon = slot.imageItem.overrideSprite;
        HeroMerchantInventory inventory = HeroMerchant.Instance.heroMerchantInventory;

        List<int> indexesOfStackedItem = inventory.GetItemIndexes(stack.master);
        while (i < indexesOfStackedItem.Count && stack.Quantity > 0)
        {
            int index = indexesOfStackedItem[i];

            // Indexes where CanPlaceItemAt refuses the stack are skipped.
            if (!inventory.CanPlaceItemAt(stack, index, true))
            {
                i++;
                continue;
            }

            ItemStack slotStack = inventory.GetItem(index);
            if (slotStack != null)
            {
                // Takes as much as the target has room for, capped at what remains. With 7 left: a
                // stack with FreeStack 3 takes 3, then one with FreeStack 10 takes the other 4 and
                // the loop stops.
                int QuantityApplied = Mathf.Clamp(slotStack.FreeStack, 0, stack.Quantity);
                if (QuantityApplied > 0)
                {
                    stack.Quantity -= QuantityApplied;
                    slotStack.Quantity += QuantityApplied;

                    MovedQtt += QuantityApplied;
                    OnInventorySlotSwap(slot, slots[index]);
                    HUDManager.Instance.PlayItemAnimation(icon, slot.RectTransform.position, slots[index].RectTransform.position
                    , 0.4f, false).OnComplete(delegate
                    {
                        if (callback != null)
                        {
                            callback();
                        }
                        inventory.RefreshSlotAt(index);
                    });
                }
            }
            i++;
        }

        // Stacks still in flight are not in the inventory yet, so they are found through the
        // reservations. Merging into them means the combined stack lands when that animation's
        // SetItem runs.
        var usedPath = _tempBagOccupiedIndexes.FindAll(x => x.itemStack.CanStackWith(stack));
        i = 0;
        while (i < usedPath.Count && stack.Quantity > 0)
        {
            AnimatingItemStack animatingItem = usedPath[i];
            ItemStack itemStack = animatingItem.itemStack;

            if (!stack.CanStackWith(itemStack))
            {
                i++;
                continue;
            }

			// Room is reduced by whatever the destination GUI slot currently shows. For example,
			// FreeStack 10 with 4 shown leaves 6.
			int itemStackFreeStack = itemStack.FreeStack;
			if (animatingItem.to.itemStack)
			{
				itemStackFreeStack -= animatingItem.to.itemStack.Quantity;
			}
			int QuantityApplied = Mathf.Clamp(itemStackFreeStack, 0, stack.Quantity);
            if (QuantityApplied > 0)
            {
                stack.Quantity -= QuantityApplied;
                itemStack.Quantity += QuantityApplied;

                MovedQtt += QuantityApplied;
                int index = animatingItem.to.slotIndex;
                OnInventorySlotSwap(slot, slots[index]);
                HUDManager.Instance.PlayItemAnimation(icon, slot.RectTransform.position, slots[index].RectTransform.position, 
                    0.4f, false)
                    .OnComplete(delegate
                    {
                        if (callback != null)
                        {
                            callback();
                        }
                        inventory.RefreshSlotAt(index);
                    });
            }
            i++;
        }

        if (stack.Quantity > 0)
        {
            // The whole remaining stack object travels to one free slot that the inventory reports
            // empty and allowed, and that no running animation has reserved. Setting MovedQtt to
            // the total ends the loop after the first match.
            while (i < inventory.slots.Length && MovedQtt < TotalQuantityToMove)
            {
                if (inventory.GetItem(i) == null && inventory.CanPlaceItemAt(stack, i, false) 
                    && _tempBagOccupiedIndexes.Find(x => x.to == slots[i]) == null)
                {
                    int index = i;
                    AnimatingItemStack animatingItem = new AnimatingItemStack {  from = slot, to = slots[i], itemStack = stack };
                    _tempBagOccupiedIndexes.Add(animatingItem);

                    OnInventorySlotSwap(slot, slots[i]);

                    HUDManager.Instance.PlayItemAnimation(icon, slot.RectTransform.position, slots[i].RectTransform.position, 
                        0.4f, false).OnComplete(delegate
                        {
                            // The reservation is released before SetItem, so the slot stops
                            // counting as reserved only as the stack is placed.
                            _tempBagOccupiedIndexes.Remove(animatingItem);

                            if (callback != null)
                                callback();

                            inventory.SetItem(stack, index);
                        });

                    MovedQtt = TotalQuantityToMove;
                }
                i++;
            }
        }

        // Only a full move empties the source slot. The stack object is destroyed only if it was
        // merged away entirely; a stack sent whole to a free slot has Quantity > 0 and survives. A
        // stack with quantity 0 also lands here (0 == 0) and is destroyed.
        if (TotalQuantityToMove == MovedQtt)
        {
            slot.SetItemStack(null, false);

            if (stack.Quantity == 0)
            {
                Destroy(stack.gameObject);
            }
        } else
        {
            // On a partial move the source keeps the remainder and just redraws.
            slot.UpdateItem();
        }

        PlayPickItemSound();
        return MovedQtt;
    }

    virtual protected void OnItemAddedToInventory(ItemStack obj, int index)
    {
        // Inventory indexes outside the slot list are ignored, so an inventory larger than this
        // panel's grid does not throw.
        if (slots.Count > 0 && index >= 0 && index < slots.Count)
        {
            slots[index].SetItemStack(obj, true);
        }
    }

    virtual protected void OnItemChanged(int index)
    {
        // If Unity reports the panel's object as destroyed, Disable runs so the handler
        // unsubscribes. The bounds-checked update below still runs.
        if (this.gameObject == null)
        {
            Disable();
        }

        if(slots.Count > 0 && index >= 0 && index < slots.Count)
        {
            slots[index].UpdateItem();
        }
    }

    private void OnItemRemovedFromInventory(ItemStack arg1, int index)
    {
        if (slots.Count > 0 && index >= 0 && index < slots.Count)
        {
            slots[index].SetItemStack(null, true);
        }
    }
    
    
    /// <summary>
    /// Fire-and-forget MasterAudio sound groups addressed by name; the clips are not tracked after
    /// they start.
    /// </summary>
    public void PlaySelectorMovementSound()
    {
        MasterAudio.PlaySoundAndForget("gui_selector_movement");
    }

    public void PlayPickItemSound()
    {
        MasterAudio.PlaySoundAndForget("gui_selector_pick");
    }

    public void PlayDropItemSound()
    {
        MasterAudio.PlaySoundAndForget("gui_selector_drop");
    }
}
