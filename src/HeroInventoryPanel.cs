/*
 * Runs the hero equipment side panel: it fills the equipment slots from HeroMerchantInventory,
 * shows stats, boss keys and weapon sets, and moves items between the bag and the equipped slots.
 * Enable pauses the game, syncs every slot, subscribes three static HeroMerchantInventory events
 * and starts a self-rescheduling preview tween. Disable must mirror it by unsubscribing, killing
 * that tween and unpausing. The right bumper sends the selected item to the bag or to equipment,
 * the left bumper swaps weapon sets and the right trigger searches the item in the notebook.
 * MoveToEquipment animates each move through HUDManager and records moves still in flight in
 * _tempInventoryOccupiedIndexes.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class HeroInventoryPanel : SideInventoryPanelContainer
{
	[Header("-Hero Inventory Panel")]
	public EquipmentInventorySlotGUI headSlot;

	public EquipmentInventorySlotGUI bodySlot;

	public EquipmentInventorySlotGUI bootsSlot;

	public EquipmentInventorySlotGUI potionSlot;

	public List<EquipmentInventorySlotGUI> weaponSlot;

	private int _equippedSlot;

	public Text labelVitality;

	public Text labelStrength;

	public Text labelDefense;

	public Text labelSpeed;

	public Text labelIntelligence;

	public Image imageCombatEffect;

	public Color colorWeaponSetOff;

	public Color colorWeaponSetOn;

	public Sprite spriteWeaponSet1Off;

	public Sprite spriteWeaponSet1On;

	public Sprite spriteWeaponSet2Off;

	public Sprite spriteWeaponSet2On;

	public Image imageWeaponSlot1Selector;

	public Image imageWeaponSlot2Selector;

	public Image imageWeaponSlot1;

	public Image imageWeaponSlot2;

	public Image imageBasePreview;

	public Image imageHeadPreview;

	public Image imageChestPreview;

	public Image imageBootsPreview;

	public Image imageQuickSearch;

	public Image golemKey;

	public Image forestKey;

	public Image desertKey;

	public Image techKey;

	[Header("-Panel References")]
	public NotebookPanel notebookPanel;

	/// <summary>
	/// Handle to the pending delayed call of UpdateWillPreview; it is kept so Disable can stop the
	/// self-rescheduling loop.
	/// </summary>
	private Tween updateWill;

	/// <summary>
	/// Moves whose fly animation has not finished, each keyed by its target slot, so a second item
	/// sent to the same slot before the first lands merges into the pending stack instead of
	/// starting another swap.
	/// </summary>
	private List<InventoryPanel.AnimatingItemStack> _tempInventoryOccupiedIndexes = new List<InventoryPanel.AnimatingItemStack>();

	[ContextMenu("RecalculateSlotNavigation")]
	protected override void RecalculateSlotNavigation()
	{
		// The base class builds the grid navigation first, and the lines below only override the
		// edges that lead into or out of the equipment column.
		base.RecalculateSlotNavigation();
		// Used as the row stride of the bag grid, so slots[4], [9], [14] and [19] are the last
		// slots of rows one to four and lead right to the weapon, head, body and boots slots.
		int num = 5;
		Selectable component = slots[num - 1].GetComponent<Selectable>();
		// Navigation is a struct, so each change is made on a copy and written back to the
		// Selectable.
		Navigation navigation = component.navigation;
		navigation.selectOnRight = weaponSlot[0].GetComponent<Selectable>();
		component.navigation = navigation;
		component = slots[num * 2 - 1].GetComponent<Selectable>();
		navigation = component.navigation;
		navigation.selectOnRight = headSlot.GetComponent<Selectable>();
		component.navigation = navigation;
		component = slots[num * 3 - 1].GetComponent<Selectable>();
		navigation = component.navigation;
		navigation.selectOnRight = bodySlot.GetComponent<Selectable>();
		component.navigation = navigation;
		component = slots[num * 4 - 1].GetComponent<Selectable>();
		navigation = component.navigation;
		navigation.selectOnRight = bootsSlot.GetComponent<Selectable>();
		component.navigation = navigation;
		component = slots[0].GetComponent<Selectable>();
		navigation = component.navigation;
		navigation.selectOnLeft = weaponSlot[0].GetComponent<Selectable>();
		component.navigation = navigation;
		component = weaponSlot[num].GetComponent<Selectable>();
		navigation = component.navigation;
		navigation.selectOnLeft = slots[num].GetComponent<Selectable>();
		component.navigation = navigation;
		component = slots[num * 2].GetComponent<Selectable>();
		navigation = component.navigation;
		navigation.selectOnLeft = weaponSlot[num * 2].GetComponent<Selectable>();
		component.navigation = navigation;
		component = weaponSlot[num * 2].GetComponent<Selectable>();
		navigation = component.navigation;
		navigation.selectOnLeft = slots[num * 2].GetComponent<Selectable>();
		component.navigation = navigation;
		component = slots[num * 3].GetComponent<Selectable>();
		navigation = component.navigation;
		navigation.selectOnLeft = weaponSlot[num * 3].GetComponent<Selectable>();
		component.navigation = navigation;
		component = weaponSlot[num * 3].GetComponent<Selectable>();
		navigation = component.navigation;
		navigation.selectOnLeft = slots[num * 3].GetComponent<Selectable>();
		component.navigation = navigation;
		component = slots[num * 4].GetComponent<Selectable>();
		navigation = component.navigation;
		navigation.selectOnLeft = weaponSlot[num * 4].GetComponent<Selectable>();
		component.navigation = navigation;
		component = weaponSlot[num * 4].GetComponent<Selectable>();
		navigation = component.navigation;
		navigation.selectOnLeft = slots[num * 4].GetComponent<Selectable>();
		component.navigation = navigation;
		// Utility slot 2 leads right to the potion slot and utility slot 0 leads left to it, which
		// places the potion slot at both ends of the utility row.
		component = utilitySlots[2].GetComponent<Selectable>();
		navigation = component.navigation;
		navigation.selectOnRight = potionSlot.GetComponent<Selectable>();
		component.navigation = navigation;
		component = utilitySlots[0].GetComponent<Selectable>();
		navigation = component.navigation;
		navigation.selectOnLeft = potionSlot.GetComponent<Selectable>();
		component.navigation = navigation;
	}

	protected override void Awake()
	{
		base.Awake();
	}

	public override void Enable()
	{
		base.Enable();
		// The HUD is shown but its bag info is hidden while the panel is open, and Disable shows
		// the bag info again.
		HUDManager.Instance.ShowAll();
		HUDManager.Instance.HideBagInfo();
		// The slots and labels are refreshed before the event handlers are attached, so the first
		// handler call works on a panel that is already in sync.
		UpdateBossKeys();
		SetEquippedItems();
		UpdateLabels();
		// These events are reached through the type name, so the handlers stay attached until
		// Disable removes them.
		HeroMerchantInventory.OnItemEquipped += OnItemEquipped;
		HeroMerchantInventory.OnItemUnequipped += OnItemUnequipped;
		HeroMerchantInventory.OnEquippedWeaponSetChange += HeroMerchantInventory_OnEquippedWeaponSetChange;
		// Hides the container two levels above the selected-item label.
		labelSelectedItem.transform.parent.parent.gameObject.SetActive(value: false);
		// The first preview refresh runs after 0.016 s in unscaled time, so the delay still runs
		// while the game is paused on the next line.
		updateWill = DOVirtual.DelayedCall(0.016f, UpdateWillPreview, ignoreTimeScale: true);
		GameManager.Instance.PauseGame(0f);
	}

	/// <summary>
	/// obj is the active weapon set: 0 lights selector 1 and dims selector 2, and 1 does the
	/// reverse. Any other value leaves the images as they are. The labels are refreshed in every
	/// case because the combat-effect icon follows the active set's weapon.
	/// </summary>
	private void HeroMerchantInventory_OnEquippedWeaponSetChange(int obj)
	{
		if (obj == 0)
		{
			imageWeaponSlot1Selector.color = colorWeaponSetOn;
			imageWeaponSlot1.sprite = spriteWeaponSet1On;
			imageWeaponSlot2Selector.color = colorWeaponSetOff;
			imageWeaponSlot2.sprite = spriteWeaponSet2Off;
		}
		else if (obj == 1)
		{
			imageWeaponSlot1Selector.color = colorWeaponSetOff;
			imageWeaponSlot1.sprite = spriteWeaponSet1Off;
			imageWeaponSlot2Selector.color = colorWeaponSetOn;
			imageWeaponSlot2.sprite = spriteWeaponSet2On;
		}
		UpdateLabels();
	}

	/// <summary>
	/// Undoes Enable: it detaches the same three handlers and kills the preview loop, which would
	/// otherwise keep rescheduling itself after the panel closes.
	/// </summary>
	public override void Disable()
	{
		base.Disable();
		HeroMerchantInventory.OnItemEquipped -= OnItemEquipped;
		HeroMerchantInventory.OnItemUnequipped -= OnItemUnequipped;
		HeroMerchantInventory.OnEquippedWeaponSetChange -= HeroMerchantInventory_OnEquippedWeaponSetChange;
		if (updateWill != null)
		{
			updateWill.Kill();
		}
		HUDManager.Instance.ShowBagInfo();
		HUDManager.Instance.KillAllItemAnimations();
		// The game is unpaused only if it is still paused.
		if (GameManager.Instance.isGamePaused)
		{
			GameManager.Instance.UnpauseGame();
		}
	}

	/// <summary>
	/// The stat labels are refreshed only when the base class handled the press, because an equip
	/// or unequip may have changed the stats.
	/// </summary>
	public override bool OnAButtonPressed(bool repeated)
	{
		if (base.OnAButtonPressed(repeated))
		{
			UpdateLabels();
			return true;
		}
		return false;
	}

	public override bool OnRightTriggerChange(float lastValue)
	{
		GameObject gameObject = InventoryPanel.currentSelectedSlot;
		// The search runs only when the base class handles the change and lastValue is exactly 0.
		if (base.OnRightTriggerChange(lastValue) && lastValue == 0f)
		{
			// itemMaster stays null when nothing is selected, the slot is empty, or the stack's
			// effect action is UknownAction, and that null is still passed to SearchItem.
			ItemMaster itemMaster = null;
			if ((bool)gameObject)
			{
				InventorySlotGUI component = gameObject.GetComponent<InventorySlotGUI>();
				if ((bool)component.itemStack)
				{
					ItemStack itemStack = component.itemStack;
					// The master is taken when the stack has no effect, or has an effect whose
					// action is not UknownAction.
					if (!itemStack.effect || (bool)itemStack.effect && !(itemStack.effect.GetAction() is UknownAction))
					{
						itemMaster = itemStack.master;
					}
				}
			}
			(right as NotebookPanel).SearchItem(itemMaster);
			return true;
		}
		return false;
	}

	public override bool OnRightBumperButtonPressed()
	{
		if (base.OnRightBumperButtonPressed())
		{
			if ((bool)InventoryPanel.currentSelectedSlot)
			{
				InventorySlotGUI inventorySlotGUI = InventoryPanel.currentSelectedSlot.GetComponent<InventorySlotGUI>();
				// num receives the count returned by MoveToBag or MoveToEquipment, and a result of
				// 0 plays the wrong-move animation on the slot.
				int num = 0;
				if (inventorySlotGUI is EquipmentInventorySlotGUI)
				{
					// An equipped slot sends its item back to the bag, and any other slot tries to
					// equip its item.
					num = MoveToBag(inventorySlotGUI, null);
					HeroMerchantInventory heroMerchantInventory = HeroMerchant.Instance.heroMerchantInventory;
					// If the second weapon went back to the bag while set 1 is active and the first
					// set holds a weapon, switch to set 0 so the active set is never left on an empty slot.
					if (num > 0 && inventorySlotGUI == weaponSlot[1] && heroMerchantInventory.GetEquippedWeaponSet() == 1 && (bool)heroMerchantInventory.GetEquippedStackBySlot(HeroMerchantInventory.EquipmentSlot.Weapon1))
					{
						heroMerchantInventory.EquipWeaponSet(0);
					}
				}
				else
				{
					num = MoveToEquipment(inventorySlotGUI);
					UpdateLabels();
				}
				if (num == 0)
				{
					inventorySlotGUI.PlayWrongAnimation();
				}
			}
			return true;
		}
		return false;
	}

	public override bool OnLeftBumperButtonPressed()
	{
		if (base.OnLeftBumperButtonPressed())
		{
			HeroMerchantInventory heroMerchantInventory = HeroMerchant.Instance.heroMerchantInventory;
			int equippedWeaponSet = heroMerchantInventory.GetEquippedWeaponSet();
			// The sets are swapped only when the other set holds a weapon. With set 0 active, 1 -
			// 0 checks set 1, and an empty set plays the cannot-swap feedback instead.
			if ((bool)heroMerchantInventory.GetWeaponSetWeapon(1 - equippedWeaponSet))
			{
				heroMerchantInventory.ToggleWeaponSet();
			}
			else
			{
				HUDManager.Instance.PlayCannotSwapWeaponSet();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns how many items of the slot's stack were placed, and 0 for an empty slot or a
	/// non-equipment item. It tries each equipment slot the item fits, in order, until the whole
	/// quantity is placed. A free or incompatible target gets a swap, a matching stack gets topped
	/// up, and a weapon that fits nowhere replaces the active set's weapon.
	/// </summary>
	private int MoveToEquipment(InventorySlotGUI slot)
	{
		ItemStack itemStack = slot.itemStack;
		if (!itemStack)
		{
			return 0;
		}
		if (!(itemStack.master is EquipmentItemMaster))
		{
			return 0;
		}
		Sprite overrideSprite = slot.imageItem.overrideSprite;
		HeroMerchantInventory heroMerchantInventory = HeroMerchant.Instance.heroMerchantInventory;
		int num = 0;
		int num2 = 0;
		// num3 is the starting quantity and num2 the amount placed so far. The loop stops as soon
		// as num2 reaches num3.
		int num3 = itemStack.Quantity;
		int equippedWeaponSet = heroMerchantInventory.GetEquippedWeaponSet();
		List<HeroMerchantInventory.EquipmentSlot> equipmentSlotsByItem = heroMerchantInventory.GetEquipmentSlotsByItem(itemStack.master);
		for (num = 0; num < equipmentSlotsByItem.Count && num2 < num3; num++)
		{
			// Both weapon slots are re-read on each pass, since an earlier pass may have changed
			// them.
			bool flag = HeroMerchant.Instance.heroMerchantInventory.GetEquippedStackBySlot(HeroMerchantInventory.EquipmentSlot.Weapon1);
			bool flag2 = HeroMerchant.Instance.heroMerchantInventory.GetEquippedStackBySlot(HeroMerchantInventory.EquipmentSlot.Weapon2);
			// A weapon slot is eligible by active set. For example, with set 0 active and Weapon2
			// empty, Weapon1 fails both of its tests and Weapon2 passes, so a new weapon fills the
			// empty inactive slot. If both slots hold weapons, only Weapon1, the active one, is
			// eligible. Non-weapon slots are always eligible.
			if ((equipmentSlotsByItem[num] == HeroMerchantInventory.EquipmentSlot.Weapon1 && ((equippedWeaponSet == 0 && flag2) || (equippedWeaponSet == 1 && !flag))) || (equipmentSlotsByItem[num] == HeroMerchantInventory.EquipmentSlot.Weapon2 && ((equippedWeaponSet == 1 && flag) || (equippedWeaponSet == 0 && !flag2))) || (equipmentSlotsByItem[num] != HeroMerchantInventory.EquipmentSlot.Weapon1 && equipmentSlotsByItem[num] != HeroMerchantInventory.EquipmentSlot.Weapon2))
			{
				ItemStack equippedStack = heroMerchantInventory.GetEquippedStackBySlot(equipmentSlotsByItem[num]);
				InventorySlotGUI slotByEquipmentSlot = GetSlotByEquipmentSlot(equipmentSlotsByItem[num]);
				// The swap path is taken when the target is empty or holds a stack that cannot
				// absorb the item (MaxStack 1 or a different kind).
				if (!equippedStack || (bool)equippedStack && (equippedStack.MaxStack == 1 || !equippedStack.CanStackWith(itemStack)))
				{
					List<InventoryPanel.AnimatingItemStack> list = _tempInventoryOccupiedIndexes.FindAll((InventoryPanel.AnimatingItemStack x) => x.to == slotByEquipmentSlot);
					// When no move into this target is in flight, a swap is recorded and the whole
					// quantity counts as placed. The slot contents change only when the animation
					// ends, and the source slot then receives the stack that was equipped at press
					// time.
					if (list.Count == 0)
					{
						InventoryPanel.AnimatingItemStack animatingItemStack = new InventoryPanel.AnimatingItemStack();
						animatingItemStack.from = slot;
						animatingItemStack.to = slotByEquipmentSlot;
						animatingItemStack.itemStack = itemStack;
						InventoryPanel.AnimatingItemStack animatingItem = animatingItemStack;
						_tempInventoryOccupiedIndexes.Add(animatingItem);
						OnInventorySlotSwap(slot, slotByEquipmentSlot);
						num2 = num3;
						HUDManager.Instance.PlayItemAnimation(overrideSprite, slot.RectTransform.position, slotByEquipmentSlot.RectTransform.position, 0.4f).OnComplete(delegate
						{
							slot.SetItemStack(equippedStack, forInitialize: false);
							slotByEquipmentSlot.SetItemStack(itemStack, forInitialize: false);
							_tempInventoryOccupiedIndexes.Remove(animatingItem);
						});
					}
					else
					{
						// When a move into this target is still in flight, the item merges into
						// that pending stack's free space. For example, FreeStack 3 with Quantity
						// 5 moves 3 and leaves 2 in the bag.
						for (int i = 0; i < list.Count && itemStack.Quantity > 0; i++)
						{
							ItemStack itemStack2 = list[i].itemStack;
							if (itemStack.CanStackWith(itemStack2))
							{
								int num4 = Mathf.Clamp(itemStack2.FreeStack, 0, itemStack.Quantity);
								if (num4 > 0)
								{
									itemStack.Quantity -= num4;
									itemStack2.Quantity += num4;
									num2 += num4;
									OnInventorySlotSwap(slot, slotByEquipmentSlot);
									HUDManager.Instance.PlayItemAnimation(overrideSprite, slot.RectTransform.position, slotByEquipmentSlot.RectTransform.position, 0.4f);
								}
							}
						}
					}
				}
				else if (equippedStack.CanStackWith(itemStack))
				{
					// Tops up a matching equipped stack. With FreeStack 2 and Quantity 1, the
					// clamp gives 1, and the animation only refreshes the target's display.
					int num5 = Mathf.Clamp(equippedStack.FreeStack, 0, itemStack.Quantity);
					if (num5 > 0)
					{
						itemStack.Quantity -= num5;
						equippedStack.Quantity += num5;
						OnInventorySlotSwap(slot, slotByEquipmentSlot);
						num2 += num5;
						HUDManager.Instance.PlayItemAnimation(overrideSprite, slot.RectTransform.position, slotByEquipmentSlot.RectTransform.position, 0.4f).OnComplete(delegate
						{
							slotByEquipmentSlot.UpdateItem();
						});
					}
				}
			}
		}
		// Reached when every candidate slot was tried and nothing was placed, for a weapon only.
		// The weapon then swaps with the active set's slot: Weapon1 for set 0, otherwise Weapon2.
		if (num == equipmentSlotsByItem.Count && num2 == 0 && itemStack.Equipment.equipmentMaster.equipmentSlot == EquipmentItemMaster.EquipmentSlot.Weapon)
		{
			HeroMerchantInventory.EquipmentSlot equipmentSlot = ((equippedWeaponSet != 0) ? HeroMerchantInventory.EquipmentSlot.Weapon2 : HeroMerchantInventory.EquipmentSlot.Weapon1);
			InventorySlotGUI slotByEquipmentSlot2 = GetSlotByEquipmentSlot(equipmentSlot);
			InventoryPanel.AnimatingItemStack animatingItemStack2 = new InventoryPanel.AnimatingItemStack();
			animatingItemStack2.from = slot;
			animatingItemStack2.to = slotByEquipmentSlot2;
			animatingItemStack2.itemStack = itemStack;
			InventoryPanel.AnimatingItemStack animatingItem2 = animatingItemStack2;
			_tempInventoryOccupiedIndexes.Add(animatingItem2);
			OnInventorySlotSwap(slot, slotByEquipmentSlot2);
			num2 = num3;
			HUDManager.Instance.PlayItemAnimation(overrideSprite, slot.RectTransform.position, slotByEquipmentSlot2.RectTransform.position, 0.4f).OnComplete(delegate
			{
				// The target's stack is read when the animation ends, not when the button was
				// pressed.
				slot.SetItemStack(slotByEquipmentSlot2.itemStack, forInitialize: false);
				slotByEquipmentSlot2.SetItemStack(itemStack, forInitialize: false);
				_tempInventoryOccupiedIndexes.Remove(animatingItem2);
			});
		}
		// When the whole quantity was placed the source slot is emptied. The stack object is
		// destroyed only if merging drained it to 0, because after a swap it lives on in the
		// target slot. A partial move only refreshes the source count.
		if (num3 == num2)
		{
			slot.SetItemStack(null, forInitialize: false);
			if (itemStack.Quantity == 0)
			{
				UnityEngine.Object.Destroy(itemStack.gameObject);
			}
		}
		else
		{
			slot.UpdateItem();
		}
		// The pick sound plays even when nothing was placed.
		PlayPickItemSound();
		return num2;
	}

	public override void Show()
	{
		base.Show();
	}

	private void UpdateLabels()
	{
		// "N0" prints a whole number with group separators, so a value of 1234.5 shows as "1,235"
		// under an English culture.
		string format = "N0";
		labelVitality.text = HeroMerchant.Instance.heroMerchantStats.currentHealth.maxValue.ToString(format);
		labelStrength.text = HeroMerchant.Instance.heroMerchantStats.strength.Value.ToString(format);
		labelDefense.text = HeroMerchant.Instance.heroMerchantStats.defense.Value.ToString(format);
		labelSpeed.text = HeroMerchant.Instance.heroMerchantStats.speed.Value.ToString(format);
		labelIntelligence.text = HeroMerchant.Instance.heroMerchantStats.intelligence.Value.ToString(format);
		HeroMerchantInventory heroMerchantInventory = HeroMerchant.Instance.heroMerchantInventory;
		Weapon weaponSetWeapon = heroMerchantInventory.GetWeaponSetWeapon(heroMerchantInventory.GetEquippedWeaponSet());
		// The combat-effect icon shows only when the active set has a weapon, its master is a
		// WeaponEquipmentMaster and its combatEffect name is not empty. The sprite then comes from
		// the effect component of the prefab registered under that name.
		imageCombatEffect.enabled = (bool)weaponSetWeapon;
		if (imageCombatEffect.enabled)
		{
			ItemMaster weaponMaster = weaponSetWeapon.weaponMaster;
			imageCombatEffect.enabled = weaponMaster is WeaponEquipmentMaster;
			if (imageCombatEffect.enabled)
			{
				string text = (weaponMaster as WeaponEquipmentMaster).combatEffect;
				imageCombatEffect.enabled = !string.IsNullOrEmpty(text);
				if (imageCombatEffect.enabled)
				{
					imageCombatEffect.sprite = PrefabRegister.Instance.GetPrefabByName(text).GetComponent<MoonlighterEffect>().sprite;
				}
			}
		}
	}

	/// <summary>
	/// Each key fades to full or zero alpha over 0.1 s. A key shows when its culture matches
	/// bossDefeatedCulture or its bit is set in culturesDefeated: Golem 2, Forest 4, Desert 8, Tech
	/// 16. For example, culturesDefeated = 6 shows the Golem and Forest keys.
	/// </summary>
	private void UpdateBossKeys()
	{
		GameManager instance = GameManager.Instance;
		GameSlot currentGameSlot = instance.currentGameSlot;
		if (instance.bossDefeatedCulture == ItemMaster.Culture.Golem || (currentGameSlot.culturesDefeated & (int)Mathf.Pow(2f, 1f)) > 0)
		{
			golemKey.DOFade(1f, 0.1f);
		}
		else
		{
			golemKey.DOFade(0f, 0.1f);
		}
		if (instance.bossDefeatedCulture == ItemMaster.Culture.Forest || (currentGameSlot.culturesDefeated & (int)Mathf.Pow(2f, 2f)) > 0)
		{
			forestKey.DOFade(1f, 0.1f);
		}
		else
		{
			forestKey.DOFade(0f, 0.1f);
		}
		if (instance.bossDefeatedCulture == ItemMaster.Culture.Desert || (currentGameSlot.culturesDefeated & (int)Mathf.Pow(2f, 3f)) > 0)
		{
			desertKey.DOFade(1f, 0.1f);
		}
		else
		{
			desertKey.DOFade(0f, 0.1f);
		}
		if (instance.bossDefeatedCulture == ItemMaster.Culture.Tech || (currentGameSlot.culturesDefeated & (int)Mathf.Pow(2f, 4f)) > 0)
		{
			techKey.DOFade(1f, 0.1f);
		}
		else
		{
			techKey.DOFade(0f, 0.1f);
		}
	}

	/// <summary>
	/// Loads every equipment slot with forInitialize true, then calls the weapon-set handler
	/// directly to sync the selectors, which also refreshes the labels.
	/// </summary>
	private void SetEquippedItems()
	{
		HeroMerchantInventory heroMerchantInventory = HeroMerchant.Instance.heroMerchantInventory;
		headSlot.SetItemStack(heroMerchantInventory.GetEquippedStackBySlot(headSlot.type), forInitialize: true);
		bodySlot.SetItemStack(heroMerchantInventory.GetEquippedStackBySlot(bodySlot.type), forInitialize: true);
		bootsSlot.SetItemStack(heroMerchantInventory.GetEquippedStackBySlot(bootsSlot.type), forInitialize: true);
		potionSlot.SetItemStack(heroMerchantInventory.GetEquippedStackBySlot(potionSlot.type), forInitialize: true);
		weaponSlot[0].SetItemStack(heroMerchantInventory.GetEquippedStackBySlot(HeroMerchantInventory.EquipmentSlot.Weapon1), forInitialize: true);
		weaponSlot[1].SetItemStack(heroMerchantInventory.GetEquippedStackBySlot(HeroMerchantInventory.EquipmentSlot.Weapon2), forInitialize: true);
		HeroMerchantInventory_OnEquippedWeaponSetChange(heroMerchantInventory.GetEquippedWeaponSet());
	}

	protected override void OnInventorySlotSelected(InventorySlotGUI obj)
	{
		base.OnInventorySlotSelected(obj);
		// An empty slot leaves the quick-search icon showing the previous item.
		if ((bool)obj.itemStack)
		{
			imageQuickSearch.overrideSprite = ItemDatabase.GetSprite(obj.item);
		}
	}

	/// <summary>
	/// Clears the GUI slot that matches the unequipped slot and refreshes the stats.
	/// </summary>
	private void OnItemUnequipped(ItemStack arg1, HeroMerchantInventory.EquipmentSlot slot)
	{
		EquipmentInventorySlotGUI equipmentInventorySlotGUI = null;
		equipmentInventorySlotGUI = GetSlotByEquipmentSlot(slot);
		equipmentInventorySlotGUI.SetItemStack(null, forInitialize: true);
		UpdateLabels();
	}

	private void OnItemEquipped(ItemStack arg1, HeroMerchantInventory.EquipmentSlot slot)
	{
		EquipmentInventorySlotGUI equipmentInventorySlotGUI = null;
		equipmentInventorySlotGUI = GetSlotByEquipmentSlot(slot);
		// Equipment slots with no GUI counterpart return null from GetSlotByEquipmentSlot and are
		// ignored here.
		if ((bool)equipmentInventorySlotGUI)
		{
			equipmentInventorySlotGUI.SetItemStack(arg1, forInitialize: true);
			UpdateLabels();
		}
	}

	/// <summary>
	/// Maps an inventory equipment slot to its GUI slot, and returns null for any value not listed.
	/// </summary>
	private EquipmentInventorySlotGUI GetSlotByEquipmentSlot(HeroMerchantInventory.EquipmentSlot arg2)
	{
		EquipmentInventorySlotGUI result = null;
		switch (arg2)
		{
		case HeroMerchantInventory.EquipmentSlot.Head:
			result = headSlot;
			break;
		case HeroMerchantInventory.EquipmentSlot.Body:
			result = bodySlot;
			break;
		case HeroMerchantInventory.EquipmentSlot.Boots:
			result = bootsSlot;
			break;
		case HeroMerchantInventory.EquipmentSlot.Weapon1:
			result = weaponSlot[0];
			break;
		case HeroMerchantInventory.EquipmentSlot.Weapon2:
			result = weaponSlot[1];
			break;
		case HeroMerchantInventory.EquipmentSlot.Potion:
			result = potionSlot;
			break;
		}
		return result;
	}

	/// <summary>
	/// Refreshes the character preview and then schedules itself again 0.016 s later, so it repeats
	/// until Disable kills updateWill. The old handle is killed first so updateWill always holds
	/// the one pending call.
	/// </summary>
	private void UpdateWillPreview()
	{
		if (updateWill != null)
		{
			updateWill.Kill();
		}
		ItemStack equippedItemByType = HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Head);
		// Each armor preview copies the sprite of the first child under the "InGameArt" child of
		// the equipment's art. The preview is cleared when nothing is equipped there or the hero
		// is in ShopMode.
		if ((bool)equippedItemByType && HeroMerchant.Instance.currentMode != HeroMerchant.HeroMerchantMode.ShopMode)
		{
			imageHeadPreview.overrideSprite = equippedItemByType.GetComponent<Equipment>().InGameArt.transform.Find("InGameArt").GetChild(0)
				.GetComponent<SpriteRenderer>().sprite;
		}
		else
		{
			imageHeadPreview.overrideSprite = null;
		}
		equippedItemByType = HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Body);
		if ((bool)equippedItemByType && HeroMerchant.Instance.currentMode != HeroMerchant.HeroMerchantMode.ShopMode)
		{
			imageChestPreview.overrideSprite = equippedItemByType.GetComponent<Equipment>().InGameArt.transform.Find("InGameArt").GetChild(0)
				.GetComponent<SpriteRenderer>().sprite;
		}
		else
		{
			imageChestPreview.overrideSprite = null;
		}
		equippedItemByType = HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Boots);
		if ((bool)equippedItemByType && HeroMerchant.Instance.currentMode != HeroMerchant.HeroMerchantMode.ShopMode)
		{
			imageBootsPreview.overrideSprite = equippedItemByType.GetComponent<Equipment>().InGameArt.transform.Find("InGameArt").GetChild(0)
				.GetComponent<SpriteRenderer>().sprite;
		}
		else
		{
			imageBootsPreview.overrideSprite = null;
		}
		// The base body sprite is copied on every pass, so the preview follows the hero's current
		// sprite.
		imageBasePreview.overrideSprite = HeroMerchant.Instance.depthOrderer.gameObject.GetComponent<SpriteRenderer>().sprite;
		updateWill = DOVirtual.DelayedCall(0.016f, UpdateWillPreview, ignoreTimeScale: true);
	}
}
