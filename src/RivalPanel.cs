/*
 * Runs the rival shop screen, where the player buys items from five culture tabs plus a sixth tab
 * of recoverable items taken from the scene. Enable fills the tabs, and the item selector's
 * slot-change event records the chosen slot and shows its price. The A button checks the player's
 * gold and opens the confirmation panel. Accepting deducts the gold, then adds the stack to the
 * hero's inventory or drops it at the hero, and plays a particle animation. While that animation
 * runs, _crafting is set and every button handler returns false. Every price shown, checked or
 * charged is the item's price times the "rivalGoldModifier" constant.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using EvsaLin.Languages;
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class RivalPanel : InventoryPanel
{
	[Header("Rival Panel")]
	public GameObject		 		shoperConfirmationPanelPrefab;
	public Vector2				shoperConfirmationPanelInitialPos;
	public InventorySlotGUI		 	slotToBuy;
	public ItemSelector				itemSelector;
	public BuyDetailsPanel 			buyDetailsPanel;

	[Header("I2 Keys")]
	public string I2KeySuccessful;
	public string I2KeyNotEnoughGold;
	public List<string> nameModifiers;

	//Logic
	private bool _slotToBuySelected;
	/// <summary>
	/// Saved before a dialog opens and restored by DisableDialog, so controller focus goes back to
	/// the slot the player was on.
	/// </summary>
	private GameObject _lastSelectableBeforeCrafting;
	/// <summary>
	/// Set by the selector event and cleared after an unsuccessful purchase, so a later A press
	/// does nothing until another slot is selected.
	/// </summary>
	private InventorySlotGUI _selectedSlotToBuy;
	private ShoperConfirmationPanel _shoperConfirmationPanel;
	public CraftAnimationIngredient craftedItem;
	public Image craftParticlesImage;
	public List<Sprite> craftParticlesSprites;
	/// <summary>
	/// Kept index-aligned with the entries of tab 5, so SelectedItemIndex on that tab picks the
	/// matching scene stack.
	/// </summary>
	private List<ItemStack> _lostWeapons = new List<ItemStack>();
	private bool _crafting;


	protected override void Awake ()
	{
		base.Awake ();

		// The panel is placed last among siblings so it draws over the shop content, and it starts
		// hidden.
		_shoperConfirmationPanel = this.gameObject.AddChild(shoperConfirmationPanelPrefab).GetComponent<ShoperConfirmationPanel>();
		_shoperConfirmationPanel.transform.SetAsLastSibling();
		_shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
		_shoperConfirmationPanel.Hide();
		itemSelector.OnSelectedSlotChange += ItemSelector_OnSelectedSlotChange;
	}

	public override void Enable ()
	{
		craftedItem.transform.localScale = Vector3.one;
		craftParticlesImage.transform.localScale = Vector3.one;
		// The last particle frame is shown as the resting image until the next purchase animation.
		craftParticlesImage.sprite = craftParticlesSprites[craftParticlesSprites.Count-1];
		HUDManager.Instance.HideAllHUDSExceptMoney();
		MasterAudio.PlaySound("rival_open_gui");
		base.Enable ();
		SelectNewAdjective();
		// Tab 0 leaves out equipment, ability, weapon and auto-consumable items, names containing
		// "Jelly" or "Quest", generated items and one item named here. Tabs 1 to 4 leave out only
		// equipment.
		itemSelector.SetTabInfo(0, Localization.Get("GUI/CULTURE_MERCHANT_NAME"), CultureManager.Instance.GetCultureInfo(ItemMaster.Culture.Merchant).GetDiscoveredItems(x=> x.name != "Empowering Crystal" && 
			!x.name.Contains("Jelly") &&
			!(x is EquipmentItemMaster) &&
			!(x is AbilityItemMaster) &&
			!(x is WeaponEquipmentMaster) &&
			!(x is AutoConsumableItemMaster) &&
			!x.name.Contains("Quest") &&
			!ItemDatabase.IsGenerated(x)));

		itemSelector.SetTabInfo(1, Localization.Get("GUI/CULTURE_GOLEM_NAME"), CultureManager.Instance.GetCultureInfo(ItemMaster.Culture.Golem).GetDiscoveredItems(x=> !(x is EquipmentItemMaster)));

		itemSelector.SetTabInfo(2, Localization.Get("GUI/CULTURE_FOREST_NAME"), CultureManager.Instance.GetCultureInfo(ItemMaster.Culture.Forest).GetDiscoveredItems(x=> !(x is EquipmentItemMaster)));

		itemSelector.SetTabInfo(3, Localization.Get("GUI/CULTURE_DESERT_NAME"), CultureManager.Instance.GetCultureInfo(ItemMaster.Culture.Desert).GetDiscoveredItems(x=> !(x is EquipmentItemMaster)));

		itemSelector.SetTabInfo(4, Localization.Get("GUI/CULTURE_TECH_NAME"), CultureManager.Instance.GetCultureInfo(ItemMaster.Culture.Tech).GetDiscoveredItems(x=> !(x is EquipmentItemMaster)));

		_lostWeapons.Clear ();
		foreach ( Transform t in GameObject.Find("RecuperableItems").transform)
		{
			_lostWeapons.Add(t.GetComponent<ItemStack>());
		}

		// Drops children that have no ItemStack component, so list indexes match the tab entries
		// built from it.
		_lostWeapons.RemoveAll(x=>!x);
		itemSelector.SetTabInfo(5, Localization.Get("GUI/RIVAL_LOST_WEAPONS_TAB_NAME"), _lostWeapons.ConvertAll<ItemMaster>(x=>x.master));

		DisableDialog ();
		craftedItem.Hide();
		// The first tab is selected last, after all tabs are filled.
		itemSelector.SelectTab(0);
		MoonlighterAnalytics.LeRetalierOpenPanelLogEvent();
	}

	public override void Disable ()
	{
		HUDManager.Instance.ShowAll();
		base.Disable ();
		craftedItem.Hide();
		DisableDialog();
		itemSelector.DeselectSlot();
		MoonlighterAnalytics.LeRetalierClosePanelLogEvent();
	}

	public override bool OnAButtonPressed(bool repeated)
	{   
		if ( _crafting )
			return false;

		// Only a fresh press that the base class handled opens a dialog; held repeats return
		// false.
		if ( base.OnAButtonPressed (repeated)  && !repeated)
		{
			// A second press while the confirmation waits for input does not start another
			// purchase.
			if ( !_shoperConfirmationPanel.IsWaitingForUserInput () && _selectedSlotToBuy != null && _selectedSlotToBuy.item != null )
			{

				// The cast truncates: a price of 101 with a modifier of 0.75 gives 75.75, so the
				// cost is 75.
				int goldToBuy = (int)(ItemPriceManager.Instance.GetCorrectPrice(_selectedSlotToBuy.item)*Constants.GetFloat("rivalGoldModifier"));
				if ( HeroMerchant.Instance.heroMerchantStats.gold.Value < goldToBuy )
				{
					this.EnableUnsuccessfulCraftDialog();
				}
				else
				{
					craftedItem.Show(ItemDatabase.GetSprite(_selectedSlotToBuy.item));
					// The item is shown at half alpha as a preview, and OnAcceptCraft fades it to
					// full.
					craftedItem.item.DOFade (0.5f, 0.1f);
					AskForConfirmation(_selectedSlotToBuy.item.displayName);
				}
			}
            
			return true;
		}
		return false;
	}

    public override bool OnBButtonPressed ()
    {
		if ( _crafting )
			return false;

		// While the confirmation is open, B closes it instead of running the base behaviour; Y and
		// the bumpers below do the same.
		if ( _shoperConfirmationPanel.IsActive() )
		{
			craftedItem.Hide();
			DisableDialog();
			return true;

        }

		return  base.OnBButtonPressed();
    }
    public override bool OnYButtonPressed ()
	{
		if ( _crafting )
			return false;

		if ( _shoperConfirmationPanel.IsActive() )
		{
			DisableDialog();
			craftedItem.Hide();
			return true;
		}

		return base.OnYButtonPressed();
	}
    public override bool OnRightBumperButtonPressed ()
    {
		if ( _crafting )
			return false;

		if ( _shoperConfirmationPanel.IsActive() )
        {
			DisableDialog();
			craftedItem.Hide();
            return true;
        }

        // The tab changes only when the base class accepted the bumper press.
        if (base.OnRightBumperButtonPressed())
        {
            itemSelector.SelectNextTab();
            return true;
        }

        return false;
	}

    public override bool OnLeftBumperButtonPressed ()
    {
		if ( _crafting )
			return false;

		if ( _shoperConfirmationPanel.IsActive() )
        {
			DisableDialog();
			craftedItem.Hide();
            return true;
        }

        if (base.OnLeftBumperButtonPressed())
        {
            itemSelector.SelectPreviousTab();
            return true;
        }

        return false;
	}

	private void ItemSelector_OnSelectedSlotChange (int index, InventorySlotGUI slot)
	{
		_selectedSlotToBuy = slot;
        ItemMaster item = slot.item;
        if (item != null)
        {
			// Uses the same truncated price formula as the purchase check, so the displayed and
			// charged amounts match.
			buyDetailsPanel.DetailItemOffer(item, (int)(ItemPriceManager.Instance.GetCorrectPrice(item)*Constants.GetFloat("rivalGoldModifier")));
            string originalName = buyDetailsPanel.textName.text;
            buyDetailsPanel.textName.text = originalName;
        }
        else
        {
            buyDetailsPanel.DetailItemOffer(null, 0);
        }
    }

    private void SelectNewAdjective()
    {
    }

	private void DisableDialog()
	{
        _shoperConfirmationPanel.Hide();
		slotToBuy.SetItem (null, 0);
        // Puts focus back on the control saved by AskForConfirmation or
        // EnableUnsuccessfulCraftDialog.
        EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeCrafting);
    }

	private void EnableAdviseDialog(int cost)
	{
	}

	private void AskForConfirmation(string name)
	{
		_lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        _shoperConfirmationPanel.Show(I2KeySuccessful, true, new KeyValuePair<string, string>("ITEM_NAME", name));
        // These callbacks are replaced on each call, so only the latest purchase is confirmed or
        // cancelled.
        _shoperConfirmationPanel.SetAcceptCallback(OnAcceptCraft);
        _shoperConfirmationPanel.SetCancelCallback(OnCancelCraft);
	}
    
	private void EnableUnsuccessfulCraftDialog()
	{
        _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        // Clearing focus and the selected slot keeps the A button from reopening the purchase
        // behind the message.
        EventSystem.current.SetSelectedGameObject(null);
        _selectedSlotToBuy = null;
        _shoperConfirmationPanel.Show(I2KeyNotEnoughGold, false);
	}

	private void OnAcceptCraft()
	{
		int goldToBuy = ItemPriceManager.Instance.GetCorrectPrice(_selectedSlotToBuy.item);
		MasterAudio.PlaySound("rival_finish_sell");
		MasterAudio.PlaySound("shop_item_sold");
		// The gold change is negative: a price of 100 with a modifier of 0.75 adds -75 gold.
		int gold = -(int)(goldToBuy*Constants.GetFloat("rivalGoldModifier"));
		HeroMerchant.Instance.addGold(gold);

		ItemStack stack = null;
		// On the recoverable tab the scene's own stack is bought; on the other tabs a new stack of
		// one is created.
		if ( itemSelector.SelectedTab == 5 )
		{
			stack = _lostWeapons[itemSelector.SelectedItemIndex];

		}
		else
		{
			stack = ItemStack.Create(_selectedSlotToBuy.item, 1);

		}
		// The gold is reported per unit, so it is divided by the stack quantity.
		MoonlighterAnalytics.LeRetalierCraftItemLogEvent(stack.master.name,gold/stack.Quantity);

		if ( HeroMerchant.Instance.heroMerchantInventory.TryAddItem(stack) )
		{
			// Tab 5 and _lostWeapons are rebuilt from the scene after the purchase, so their
			// indexes stay aligned.
			if(itemSelector.SelectedTab == 5  )
			{
				_lostWeapons.Clear ();
				foreach ( Transform t in GameObject.Find("RecuperableItems").transform)
				{
					_lostWeapons.Add(t.GetComponent<ItemStack>());
				}

				_lostWeapons.RemoveAll(x=>!x);
				itemSelector.SetTabInfo(5, Localization.Get("GUI/RIVAL_LOST_WEAPONS_TAB_NAME"), _lostWeapons.ConvertAll<ItemMaster>(x=>x.master));
			}

                
			// A stack whose quantity is zero after TryAddItem has its leftover object destroyed.
			if ( stack.Quantity == 0 )
				Destroy(stack.gameObject);
		}
		else
		{
			// If the inventory cannot take the stack, it is dropped below the hero instead, and
			// the gold is still spent.
			stack.Drop(HeroMerchant.Instance.transform.position, Vector2.down, 60f);
		}

        craftedItem.item.DOFade (1f, 0.1f);
		_crafting = true;
        // _crafting is reset in both OnComplete and OnKill, so input is unlocked even if the tween
        // is killed early.
        craftParticlesImage.DOSprite(craftParticlesSprites, 20f)
            .SetSpeedBased()
            .OnComplete(() => { _crafting = false; craftedItem.Hide(); })
            .OnKill(() => { _crafting = false; craftedItem.Hide(); });
        DisableDialog();
        // The same flag is set on cancel, after the dialog closes.
        GUIManager.Instance.preventInputPropagation = true;

		Platform.Achievements.AddToStatValue("NUM_ITEMS_RETAILER_BOUGHT", 1);


	}
    
	private void OnCancelCraft()
    {
        craftedItem.Hide();
		DisableDialog();
        GUIManager.Instance.preventInputPropagation = true;
    }
	
}
