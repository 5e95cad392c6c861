/*
 * Runs the hawker shop screen, where the player browses decorative items by culture tab and buys
 * them for gold. Enable fills the four tabs from the item database and the save slot, and the item
 * selector reports the highlighted slot back through ItemSelector_OnSelectedSlotChange. The A
 * button checks ownership and gold, then opens a confirmation dialog whose accept callback charges
 * the price, adds the item and plays a particle animation. While that animation runs, _crafting
 * makes every input handler return false. Each dialog stores the focused UI object first so that
 * closing it can hand focus back.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using EvsaLin;
using EvsaLin.Languages;
using EvsaLin.Languages.I2;
using DarkTonic.MasterAudio;
using EvsaLin.Platforms;

/// <summary>
/// Class HawkerPanel. Used to show the hawker items and allow to buy theme.
/// </summary>
public class HawkerPanel : InventoryPanel
{
    /// <summary>
    /// Prefab for the single confirmation dialog that Awake creates and reuses for the purchase
    /// prompt and both warnings.
    /// </summary>
    [Header("-Hawker Panel")]
    public GameObject shoperConfirmationPanelPrefab;
    public Vector2 shoperConfirmationPanelInitialPos;
    public InventorySlotGUI slotToBuy;
    public ItemSelector itemSelector;
    public DecorationBuyPanel buyDetailsPanel;

    [Header("I2 Keys")]
    public string I2KeySuccessful;
    public string I2KeyNotEnoughGold;
    public string I2KeyAlreadyHasThatItem;

    /// <summary>
    /// Item slot that was highlighted in the selector, or null; the A button buys it, and both
    /// warning dialogs reset it to null.
    /// </summary>
    GameObject _lastSelected;
    bool _slotToBuySelected = false;
    string _selectedAdjective;
    GameObject _lastSelectableBeforeCrafting;
    InventorySlotGUI _selectedSlotToBuy = null;
    ShoperConfirmationPanel _shoperConfirmationPanel;

    public CraftAnimationIngredient craftedItem;
    public Image craftParticlesImage;
    public List<Sprite> craftParticlesSprites;
    bool _crafting;

    #region UNITY
    protected override void Awake()
    {
        base.Awake();
        // Creates the dialog once as a child of this panel; moving it to last sibling draws it
        // above the other UI children.
        _shoperConfirmationPanel = gameObject.AddChild(shoperConfirmationPanelPrefab, true).GetComponent<ShoperConfirmationPanel>();
        _shoperConfirmationPanel.transform.SetAsLastSibling();
        _shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
        _shoperConfirmationPanel.Hide();

        // Start listeners
        itemSelector.OnSelectedSlotChange += ItemSelector_OnSelectedSlotChange;
    }
    #endregion

    #region ACTIONS
    public override void Enable()
    {
        // Resetting scale if left in another place.
        craftedItem.transform.localScale = Vector3.one;
        craftParticlesImage.transform.localScale = Vector3.one;
        HUDManager.Instance.HideAllHUDSExceptMoney();
        MasterAudio.PlaySound("hawker_open_gui");
        // Tabs are rebuilt and tab 0 selected after the base panel is enabled, so purchases and
        // discoveries made since the last visit show up.
        base.Enable();
        RefreshTabs();
        DisableDialog();
        itemSelector.SelectTab(0);
        _shoperConfirmationPanel.Hide();
        craftedItem.Hide();
    }

    /// <summary>
    /// Updates the tabs
    /// </summary>
    void RefreshTabs()
    {
        // Get discovered decorative
        List<string> discoveredDecorative = GameManager.Instance.currentGameSlot.decorativeItemsDiscovered;
        ResfrestTabCulture(0, Localization.Get("GUI/CULTURE_GOLEM_NAME"), ItemMaster.Culture.Golem, discoveredDecorative);
        ResfrestTabCulture(1, Localization.Get("GUI/CULTURE_FOREST_NAME"), ItemMaster.Culture.Forest, discoveredDecorative);
        ResfrestTabCulture(2, Localization.Get("GUI/CULTURE_DESERT_NAME"), ItemMaster.Culture.Desert, discoveredDecorative);
        ResfrestTabCulture(3, Localization.Get("GUI/CULTURE_TECH_NAME"), ItemMaster.Culture.Tech, discoveredDecorative);
    }

    /// <summary>
    /// Fills one selector tab; it stays empty unless the culture has at least one discovered item.
    /// </summary>
    void ResfrestTabCulture(int index, string name, ItemMaster.Culture culture, List<string> discoveredDecorative)
    {
        List<ItemMaster> items = new List<ItemMaster>();
        List<bool> discovered = new List<bool>();
        // Get culture defeated
        int culturesDefeated = GameManager.Instance.currentGameSlot.culturesDefeated;
        // Each defeated culture sets one bit, indexed by its enum value; for a value of 2 the mask
        // is 1 << 2 = 4, so the test is true only if bit 4 is set.
        bool cultureDefeated = (culturesDefeated & (1 << (int)culture)) > 0;
     
        if (CultureManager.Instance.GetCultureInfo(culture).GetDiscoveredItems().Count > 0)
        {
            // Get items
            items = ItemDatabase.GetItems(x => (x.culture == culture && x is DecorativeItemMaster));
            // Remove boss decorations
            if (cultureDefeated == false)
                items.RemoveAll(x => (x as DecorativeItemMaster).isFromBoss);
 
            // Get NEW item values
            for (int i = 0; i < items.Count; i++)
            {
                // The flag is true for items whose name is not yet in the discovered list, which
                // marks them as new in the tab.
                discovered.Add(discoveredDecorative.Contains(items[i].name) == false);
            }
        }
        itemSelector.SetTabInfo(index, name, items, discovered);
    }

    int GoldValueMaxMinComparer(CultureManager.CultureInfo.ItemDiscovery x, CultureManager.CultureInfo.ItemDiscovery y)
    {
        return x.master.goldValue - y.master.goldValue;
    }

    public override void Disable()
    {
        craftedItem.Hide();
        HUDManager.Instance.ShowAll();
        base.Disable();
        _lastSelected = null;
        DisableDialog();
        itemSelector.DeselectSlot();
    }
    #endregion

    #region INPUT
    /// <summary>
    /// Returns false while the purchase animation runs or when the base panel rejects the press;
    /// held (repeated) presses are consumed but trigger nothing.
    /// </summary>
    public override bool OnAButtonPressed(bool repeated)
    {
        if (_crafting)
            return false;

        if (base.OnAButtonPressed(repeated) && !repeated)
        {
            // While the dialog waits for an accept or cancel answer, the press is left to the
            // dialog's own callbacks.
            if (!_shoperConfirmationPanel.IsWaitingForUserInput())
            {
                // An open dialog that is not waiting for an answer is one of the two warnings, so
                // A just closes it.
                if (_shoperConfirmationPanel.IsActive())
                {
                    // Disable it
                    DisableDialog();
                }
                else if (_selectedSlotToBuy != null && _selectedSlotToBuy.item != null)
                {
                    int cost = ItemPriceManager.Instance.GetCorrectPrice(_selectedSlotToBuy.item);
                    // Ownership is checked before gold, so an owned item gets the already-owned
                    // message even when the player cannot afford it.
                    if(GameManager.Instance.currentGameSlot.decorativeItemsDiscovered.Contains(_selectedSlotToBuy.item.name))
                    {
                        EnableAlreadyOwnedDialog();
                    }
                    else if (HeroMerchant.Instance.heroMerchantStats.gold.Value < cost)
                    {
                        EnableNotEnoughGoldDialog();
                    }
                    else
                    {
                        // Add pop-up that you have aquired a new decoration
                        craftedItem.Show(ItemDatabase.GetSprite(_selectedSlotToBuy.item));
                        // The preview is shown half transparent until the purchase is accepted,
                        // when OnAcceptCraft fades it to full opacity.
                        craftedItem.item.DOFade(0.5f, 0.1f);
                        AskForConfirmation(_selectedSlotToBuy.item.displayName);


                        // The chosen item is mirrored into the preview slot at the sprite's own
                        // pixel size; DisableDialog clears this slot again.
                        slotToBuy.SetItem(_selectedSlotToBuy.item, 0, false);
                        slotToBuy.imageItem.SetNativeSize();
                    }
                }
            }
            return true;
        }
        return false;
    }

    public override bool OnBButtonPressed()
    {
        if (_crafting)
            return false;

        // Backing out of an open dialog closes it without leaving the shop; otherwise the base
        // panel handles B.
        if (_shoperConfirmationPanel.IsActive())
        {
            craftedItem.Hide();
            DisableDialog();
            return true;
        }
        else 
            return base.OnBButtonPressed();
    }

    public override bool OnYButtonPressed()
    {
        if (_crafting)
            return false;

        if (_shoperConfirmationPanel.IsActive())
        {
            DisableDialog();
            craftedItem.Hide();
            return true;
        }
        return base.OnYButtonPressed();
    }

    public override bool OnRightBumperButtonPressed()
    {
        if (_crafting)
            return false;

        // Tab switching is swallowed while any dialog is open, so the highlighted item cannot
        // change under the prompt.
        if (_shoperConfirmationPanel.IsActive())
            return true;

        if (base.OnRightBumperButtonPressed())
        {
            itemSelector.SelectNextTab();
            return true;
        }

        return false;
    }

    public override bool OnLeftBumperButtonPressed()
    {
        if (_crafting)
            return false;

        if (_shoperConfirmationPanel.IsActive())
            return true;

        if (base.OnLeftBumperButtonPressed())
        {
            itemSelector.SelectPreviousTab();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Assumes slot is never null, since slot.item is read without a check; an empty slot clears
    /// the details panel with price 0.
    /// </summary>
    void ItemSelector_OnSelectedSlotChange(int index, InventorySlotGUI slot)
    {
        _selectedSlotToBuy = slot;
        ItemMaster item = slot.item;
        if (item != null)
        {
            buyDetailsPanel.Detail(item as DecorativeItemMaster, ItemPriceManager.Instance.GetCorrectPrice(item));
        }
        else
        {
            buyDetailsPanel.Detail(null, 0);
        }
    }
    #endregion

    #region DIALOG
    /// <summary>
    /// Clears the preview slot, hides the dialog and returns focus to whatever was selected before
    /// the last dialog opened.
    /// </summary>
    void DisableDialog()
    {
        slotToBuy.SetItem(null, 0, false);
        _shoperConfirmationPanel.Hide();
        EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeCrafting);
    }
    void EnableAdviseDialog(int cost)
    {
    }

    #region CONFIRMATION REQUIRED
    void AskForConfirmation(string name)
    {
        // Save last selected
        _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(null);
        // Send event
        _shoperConfirmationPanel.Show(I2KeySuccessful, true, new KeyValuePair<string, string>("ITEM_NAME", name));
        // Both callbacks are set again on every prompt, since this same dialog instance also shows
        // the warnings.
        _shoperConfirmationPanel.SetAcceptCallback(OnAcceptCraft);
        _shoperConfirmationPanel.SetCancelCallback(OnCancelCraft);
    }
    #endregion

    #region NOT ENOUGH GOLD
    void EnableNotEnoughGoldDialog()
    {
        // Save last selected
        _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(null);
        // Clearing the target means later A presses do nothing until the selector reports a slot
        // again.
        _selectedSlotToBuy = null;
        _shoperConfirmationPanel.Show(I2KeyNotEnoughGold, false);
    }
    #endregion

        #region ALREADY OWNED
    void EnableAlreadyOwnedDialog()
    {
        // Save last selected
        _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(null);
        _selectedSlotToBuy = null;
        _shoperConfirmationPanel.Show(I2KeyAlreadyHasThatItem, false);
    }
    #endregion

    #region ACCEPT CALLBACK
    /// <summary>
    /// Subtracts the price first, then adds a one-item stack to inventory slot 0; if the add
    /// succeeds and leaves the stack at quantity 0, the emptied stack object is destroyed.
    /// </summary>
    void OnAcceptCraft()
    {
        int cost = ItemPriceManager.Instance.GetCorrectPrice(_selectedSlotToBuy.item);
        MasterAudio.PlaySound("shop_item_sold");
        HeroMerchant.Instance.addGold(-cost);
        
        ItemStack s = ItemStack.Create(_selectedSlotToBuy.item, 1);
        if(HeroMerchant.Instance.heroMerchantInventory.TryAddItem(s, 0))
        {
            if (s.Quantity == 0)
                Destroy(s.gameObject);
        }

        craftedItem.item.DOFade(1, 0.1f);
        // Refresh discovered items
        RefreshTabs();
        DisableDialog();

        // PassInput for now
        GUIManager.Instance.preventInputPropagation = true;
        
        // Check for all decorative items achievement.
        List<ItemMaster> allDecorative =  ItemDatabase.GetItems(x => x is DecorativeItemMaster);
        // The achievement fires once the discovered count equals the total number of decorative
        // items in the database.
        if (GameManager.Instance.currentGameSlot.decorativeItemsDiscovered.Count == allDecorative.Count)
        {
            Platform.Achievements.UnlockAchievement("ALL_DECORATIVE_ITEMS");
        }

        _crafting = true;
        // Speed based, so 20 is read as a rate rather than a duration; _crafting is cleared both
        // when the tween completes and when it is killed, so input does not stay locked.
        craftParticlesImage.DOSprite(craftParticlesSprites, 20.0f).SetSpeedBased().OnComplete(() => 
        {
            _crafting = false;
            craftedItem.Hide();
        }).OnKill(() => 
        {
            _crafting = false;
            craftedItem.Hide();
        });
    }
    #endregion

    #region CANCEL CALLBACK
    /// <summary>
    /// Only restores focus and hides the preview; the price has not been taken at this point.
    /// </summary>
    void OnCancelCraft()
    {
        // Just disable panel
        craftedItem.Hide();
        EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeCrafting);
    }
    #endregion
    #endregion
}
