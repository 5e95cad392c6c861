/*
 * Runs the witch's enchanting screen. Each time the panel is enabled it sorts the shop's
 * enchantable equipment into six selector tabs, one for armour and five for weapon types, each
 * with its recipe list. Picking a slot sets the current item and recipe. A opens either a craft
 * confirmation or a reason it can't be crafted, and X toggles the item on the wishlist. Accepting
 * spends gold and ingredients, rebuilds the tabs and plays a glow, ingredient and particle
 * animation. While `_enchanting` is true, every input handler returns early, until the glow has
 * faded back out.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EvsaLin.Languages.I2;

public class WitchEnchantmentsPanel : MonoBehaviour {

    [Header("-Witch Enchantments")]
    public GameObject shoperConfirmationPanelPrefab;
    public Vector2 shoperConfirmationPanelInitialPos;

    [Header("-Enchantment Refs")]
    public Image imageItemEnchanting;
    public GameObject enchantSlot;
    public Image imageEnchantGlow;
    public ItemSelector itemSelector;
    public UpgradeDetailsPanel itemDetailsPanel;

    /// <summary>
    /// Shows the sprite of the item being enchanted while the ingredient sprites gather around it.
    /// </summary>
    public CraftAnimationIngredient craftedItem;
    /// <summary>
    /// Slot i shows the item needed by recipe ingredient i; slots past the recipe's ingredient
    /// count stay hidden.
    /// </summary>
    public List<CraftAnimationIngredient> animationIngredients;

    public ParticleSystem craftParticles;
    public Image craftParticlesImage;
    public List<Sprite> craftParticlesSprites;

    [Header("I2 Keys")]
    [I2.Loc.TermsPopup]
    public string I2KeySuccessful;
    [I2.Loc.TermsPopup]
    public string I2KeyNotEnoughGold;
    [I2.Loc.TermsPopup]
    public string I2KeyNotEnoughMaterials;
    [I2.Loc.TermsPopup]
    public string I2KeyNotEnoughMaterialsAndGold;
    [I2.Loc.TermsPopup]
    public string I2KeyMaxLevel;
    [I2.Loc.TermsPopup]
    public string I2KeyAddToWishlist;
    [I2.Loc.TermsPopup]
    public string I2KeyRemoveFromWishlist;

    [Space]
    public I2.Loc.Localize localizeWishlistButtonText;
    public GameObject buttonWishlist;

    /// <summary>
    /// Set when a craftable item's confirmation opens; the bumpers use it to cancel that
    /// confirmation before they switch tabs.
    /// </summary>
    private bool _hasSelectedAnItem;
    /// <summary>
    /// True from the start of the enchant animation until OnEnchantAnimationEnd; the input handlers
    /// and Disable check it first.
    /// </summary>
    private bool _enchanting;
    /// <summary>
    /// Radius, in local units, of the circle around the crafted item in which ingredient sprites
    /// are scattered.
    /// </summary>
    private float _ingredientRadius = 50f;

    /// <summary>
    /// Item under the selector cursor, or null when the cursor is on a slot past the end of the
    /// tab's list.
    /// </summary>
    private ItemStack _itemEnchanting;
    private InventorySlotGUI _currentSelectedSlot;

    private EnchantmentRecipe _enchantment;
    private Tween _tweenGlow;
    /// <summary>
    /// UI object that was selected when a dialog opened; closing the dialog or ending the animation
    /// gives focus back to it.
    /// </summary>
    private GameObject _lastSlotSelected;

    /// <summary>
    /// Index 0 holds armour, and 1 to 5 hold short sword, big sword, spear, gloves and bow. The tab
    /// index from the selector indexes this list directly.
    /// </summary>
    private List<List<ItemStack>> _itemsPerTab;
    private List<List<EnchantmentRecipe>> _enchantmentsPerTab;
    private int _tabIndex;

    private ShoperConfirmationPanel _shoperConfirmationPanel;
    private WitchPanel _witchPanel;

    #region Monobehaviour's Methods

    private void Awake() {
        // The dialog is placed as the last sibling so it draws above the panel's other UI, and it
        // starts hidden.
        _shoperConfirmationPanel = base.gameObject.AddChild(shoperConfirmationPanelPrefab).GetComponent<ShoperConfirmationPanel>();
        _shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
        _shoperConfirmationPanel.transform.SetAsLastSibling();
        _shoperConfirmationPanel.Hide();
        _itemsPerTab = new List<List<ItemStack>>();
        _enchantmentsPerTab = new List<List<EnchantmentRecipe>>();
    }

    private void Start() {
        itemSelector.OnSelectedSlotChange += ItemSelector_OnSelectedSlotChange;
        itemSelector.OnSelectedTabChange += ItemSelector_OnSelectedTabChange;
        // The glow starts at alpha 0 so that the fade tween below runs from invisible to full over
        // 2 seconds.
        imageEnchantGlow.color = new Color32(255,255,255,0);
        _tweenGlow = imageEnchantGlow.DOFade(1f, 2f).SetEase(Ease.OutExpo);
        // Auto-kill is turned off, so the one tween can be played forward on selection, played
        // backwards on accept and rewound on cancel as often as needed. It is paused so nothing
        // plays until an item is chosen.
        _tweenGlow.SetAutoKill(false).SetRecyclable(true).Pause();
    }
    #endregion

    public void Enable(WitchPanel witchPanel) {
        _witchPanel = witchPanel;
        _enchantmentsPerTab.Clear();
        RefreshTabs();
        itemDetailsPanel.DetailItem(null, null, 1f);
        // The particle image rests on the last sprite of the sequence until an enchant plays the
        // whole sequence.
        craftParticlesImage.sprite = craftParticlesSprites[craftParticlesSprites.Count - 1];
        DisableDialog();

        // Selecting tab 0 after RefreshTabs makes the selector show the freshly built armour list.
        itemSelector.SelectTab(0);
        HideRecipeAnimationItems();

        _hasSelectedAnItem = false;
        _enchanting = false;
    }

    private void RefreshTabs() {
        _itemsPerTab.Clear();
        _enchantmentsPerTab.Clear();
        // One list per tab. SetTabInfo below reads indices 0 to 5 without checking, so all six
        // must exist even when empty.
        for (int i = 0; i < 6; i++) {
            _itemsPerTab.Add(new List<ItemStack>());
        }

        // Armour and weapons have separate caps. An item whose enchantmentLevel has reached its
        // cap is left out of every tab.
        var maxEchantmentLevel = Constants.GetInt("maxEnchantmentLevel");
        var maxWeaponEnchantmentLevel = Constants.GetInt("maxWeaponEnchantmentLevel");

        // Add armor items
        _itemsPerTab[0].AddRange(ShopManager.Instance.GetAllItemsOfType(HeroMerchantInventory.EquipmentSlot.Head, HeroMerchantInventory.EquipmentSlot.Body, HeroMerchantInventory.EquipmentSlot.Boots).FindAll(x => x.Equipment && x.Equipment.enchantmentLevel < maxEchantmentLevel));

        // Add all weapons items
        var items = ShopManager.Instance.GetAllItemsOfType(HeroMerchantInventory.EquipmentSlot.Weapon1, HeroMerchantInventory.EquipmentSlot.Weapon2);
        // Unlike armour, a weapon must also have an enchantment recipe to be listed. Each of the
        // five lines is the same filter with a different weaponType. Items from the weapon slots
        // are cast to WeaponEquipmentMaster to read that type.
        _itemsPerTab[1].AddRange(items.FindAll(x => RecipeManager.Instance.GetEnchantment(x.master.name) != null && x.Equipment && x.Equipment.enchantmentLevel < maxWeaponEnchantmentLevel && (x.master as WeaponEquipmentMaster).weaponType == WeaponEquipmentMaster.WeaponType.ShortSword));
        _itemsPerTab[2].AddRange(items.FindAll(x => RecipeManager.Instance.GetEnchantment(x.master.name) != null && x.Equipment && x.Equipment.enchantmentLevel < maxWeaponEnchantmentLevel && (x.master as WeaponEquipmentMaster).weaponType == WeaponEquipmentMaster.WeaponType.BigSword));
        _itemsPerTab[3].AddRange(items.FindAll(x => RecipeManager.Instance.GetEnchantment(x.master.name) != null && x.Equipment && x.Equipment.enchantmentLevel < maxWeaponEnchantmentLevel && (x.master as WeaponEquipmentMaster).weaponType == WeaponEquipmentMaster.WeaponType.Spear));
        _itemsPerTab[4].AddRange(items.FindAll(x => RecipeManager.Instance.GetEnchantment(x.master.name) != null && x.Equipment && x.Equipment.enchantmentLevel < maxWeaponEnchantmentLevel && (x.master as WeaponEquipmentMaster).weaponType == WeaponEquipmentMaster.WeaponType.Gloves));
        _itemsPerTab[5].AddRange(items.FindAll(x => RecipeManager.Instance.GetEnchantment(x.master.name) != null && x.Equipment && x.Equipment.enchantmentLevel < maxWeaponEnchantmentLevel && (x.master as WeaponEquipmentMaster).weaponType == WeaponEquipmentMaster.WeaponType.Bow));

        for (int i = 0; i < _itemsPerTab.Count; i++) {
            // Recipes are looked up by the item master's name. Null results are removed, so IsSeen
            // below is never called on null. On the weapon tabs the filter already required a
            // recipe, so nothing is dropped there. On the armour tab, items without a recipe drop
            // out of this list.
            _enchantmentsPerTab.Add(_itemsPerTab[i].ConvertAll(stack => RecipeManager.Instance.GetEnchantment(stack.master.name)));
            _enchantmentsPerTab[i].RemoveAll(x => x == null);
        }

        itemSelector.SetTabInfo(0, Localization.Get("GUI/SELECTOR_ARMOR"), _itemsPerTab[0].ConvertAll(stack => stack.master), null, _enchantmentsPerTab[0].ConvertAll(recipe => recipe.IsSeen()));
        itemSelector.SetTabInfo(1, Localization.Get("GUI/SELECTOR_SHORT_SWORD"), _itemsPerTab[1].ConvertAll(stack => stack.master), null, _enchantmentsPerTab[1].ConvertAll(recipe => recipe.IsSeen()));
        itemSelector.SetTabInfo(2, Localization.Get("GUI/SELECTOR_BIG_SWORD"), _itemsPerTab[2].ConvertAll(stack => stack.master), null, _enchantmentsPerTab[2].ConvertAll(recipe => recipe.IsSeen()));
        itemSelector.SetTabInfo(3, Localization.Get("GUI/SELECTOR_SPEAR"), _itemsPerTab[3].ConvertAll(stack => stack.master), null, _enchantmentsPerTab[3].ConvertAll(recipe => recipe.IsSeen()));
        itemSelector.SetTabInfo(4, Localization.Get("GUI/SELECTOR_GLOVES"), _itemsPerTab[4].ConvertAll(stack => stack.master), null, _enchantmentsPerTab[4].ConvertAll(recipe => recipe.IsSeen()));
        itemSelector.SetTabInfo(5, Localization.Get("GUI/SELECTOR_BOW"), _itemsPerTab[5].ConvertAll(stack => stack.master), null, _enchantmentsPerTab[5].ConvertAll(recipe => recipe.IsSeen()));
    }


    #region Button Handlers

    public void OnXButtonPressed() {
        if (_enchanting) {
            return;
        }

        // While a dialog is up, X only closes it; the wishlist is toggled only when no dialog is
        // showing.
        if (_shoperConfirmationPanel.IsActive()) {
            DisableDialog();
            return;
        }

        if (_itemEnchanting == null || _enchantment == null) {
            return;
        }

        var wishlist = HeroMerchant.Instance.wishlistManager;
        var master = _itemEnchanting.master;
        // Toggles the item: a recipe already on the wishlist is removed, otherwise this recipe is
        // added. The button label is switched to the action that now applies.
        if (wishlist.ContainsRecipeFor(master)) {
            wishlist.Remove(master);
            localizeWishlistButtonText.SetTerm(I2KeyAddToWishlist);
        } else {
            wishlist.AddEnchantment(_enchantment);
            localizeWishlistButtonText.SetTerm(I2KeyRemoveFromWishlist);
        }

        // Redraws the selected slot so it reflects the changed wishlist state.
        _currentSelectedSlot.UpdateItem();
    }

    /// <summary>
    /// Returns false and changes nothing while the enchant animation runs. Otherwise it clears the
    /// selection, glow and dialog and returns true.
    /// </summary>
    public bool Disable() {
        if (_enchanting) {
            return false;
        }
        itemSelector.DeselectSlot();
        StopEnchanting();
        _enchanting = false;
        DisableDialog();
        _itemEnchanting = null;
        return true;

    }

    public void OnAButtonPressed() {
        if (_enchanting) {
            return;
        }
        if (_shoperConfirmationPanel.IsActive()) {
            // The success dialog is shown with true and its own accept and cancel callbacks. The
            // failure messages are shown with false, and for those, A just closes the dialog.
            if (!_shoperConfirmationPanel.IsWaitingForUserInput()) {
                DisableDialog();
            }
            return;
        }
        
        if (_itemEnchanting != null && _enchantment != null) {
            // The cap depends on whether the item has a Weapon component. For example, an item at
            // the cap fails the first test and opens the max-level message in
            // EnableUnsuccessfulCraftDialog.
            var maxLevel = !_itemEnchanting.GetComponent<Weapon>() ? Constants.GetInt("maxEnchantmentLevel") : Constants.GetInt("maxWeaponEnchantmentLevel");
            if (_itemEnchanting.GetComponent<Equipment>().enchantmentLevel < maxLevel && _enchantment.CanCraft()) {
                imageItemEnchanting.overrideSprite = ItemDatabase.GetSprite(_itemEnchanting.master);
                EnableSuccessfulCraftDialog(_itemEnchanting.master.displayName);
                _hasSelectedAnItem = true;
                // The glow fades in while the confirmation waits; PlayEnchantAnim later plays it
                // backwards.
                PlaySelectEnchantmentAnim();


            } else {
                EnableUnsuccessfulCraftDialog();
            }
        }
    }

    private void PlaySelectEnchantmentAnim() {
        _tweenGlow.PlayForward();
    }

    private void OnEnchantAnimationEnd() {
        HideRecipeAnimationItems();
        // Returns focus to the slot remembered when the confirmation opened, so controller
        // navigation continues from there.
        _lastSlotSelected.GetComponent<Selectable>().Select();
        imageItemEnchanting.overrideSprite = null;
        _witchPanel.blockInput = false;
        _enchanting = false;
    }

    private void AcceptEnchantment() {
        // Gold, ingredients and the item's level change first, and the tabs are rebuilt inside
        // TryToEnchant, before the animation starts.
        TryToEnchant(_itemEnchanting, _enchantment);
        PlayEnchantAnim();
        
    }

    /// <summary>
    /// Returns true only when B closed the confirmation, telling the caller the press was used
    /// here. False during the animation or with no dialog lets the caller handle B.
    /// </summary>
    public bool OnBButtonPressed() {
        if (_enchanting) {
            return false;
        }

        if (_shoperConfirmationPanel.IsActive()) {
            StopEnchanting();
            return true;
        }

        return false;
    }

    public void OnRightStickChanged(Vector2 dir) {
        if (_enchanting) {
            return;
        }


    }

    public void OnRightBumperPressed() {
        if (_enchanting) {
            return;
        }

        // A pending confirmation and glow are cleared before the tab changes, so they don't carry
        // over to an item in the other tab.
        if (_hasSelectedAnItem) {
            StopEnchanting();
        }

        itemSelector.SelectNextTab();
    }

    public void OnLeftBumperPressed() {
        if (_enchanting) {
            return;
        }

        if (_hasSelectedAnItem) {
            StopEnchanting();
        }

        itemSelector.SelectPreviousTab();
    }

    #endregion

    #region Animations

    private void PlayEnchantAnim() {
        _witchPanel.blockInput = true;
        // The end callback waits as long as the glow has played forward, which is exactly how long
        // playing it backwards takes. For example, if A was pressed 2 or more seconds before
        // accepting, the full 2-second fade-in has run, so the glow fades out for 2 seconds and
        // then OnEnchantAnimationEnd runs.
        DOVirtual.DelayedCall(_tweenGlow.Elapsed(true), OnEnchantAnimationEnd);
        _tweenGlow.PlayBackwards();

        var tweenTime = 0.5f;

        MasterAudio.PlaySound("witch_crafting_enchantment");
        for (int i = 0; i < animationIngredients.Count; i++) {
            // Uses the same test as SpawnRecipeAnimationItems, so only the ingredient sprites that
            // were shown slide to the centre. Each hides itself once its 0.5-second move
            // completes.
            if (_enchantment.ingredients.Count > i && _enchantment.ingredients[i].GetRequiredItem() != null) {
                var ingredient = animationIngredients[i];
                ingredient.StopAnim();
                ingredient.transform.DOLocalMove(Vector3.zero, tweenTime).OnComplete(() => { ingredient.Hide(); });
            }
        }


    // Starts the particle sprite sequence once the ingredients have arrived, using the same
    // 0.5-second delay as their move.
    var particleTween = DOVirtual.DelayedCall(tweenTime, () => {
            if (craftParticlesImage) {
                craftParticlesImage.DOSprite(craftParticlesSprites, 16).SetSpeedBased();
            }
        });
        // Set at the end. Input is already blocked at the witch panel level, and from here on this
        // panel's handlers return early too.
        _enchanting = true;
    }

    private void SpawnRecipeAnimationItems() {
        craftedItem.Show(ItemDatabase.GetSprite(_itemEnchanting.master));
        for (int i = 0; i < animationIngredients.Count; i++) {
            if (_enchantment.ingredients.Count > i && _enchantment.ingredients[i].GetRequiredItem() != null) {
                // Each shown ingredient gets a random spot within 50 units of the centre. For
                // example, with four animation slots and a two-ingredient recipe, slots 0 and 1
                // are scattered and shown, and slots 2 and 3 are hidden.
                animationIngredients[i].transform.localPosition = Random.insideUnitCircle * _ingredientRadius;
                animationIngredients[i].Show(ItemDatabase.GetSprite(_enchantment.ingredients[i].GetRequiredItem()));
            } else {
                animationIngredients[i].Hide();
            }
        }
    }

    private void HideRecipeAnimationItems() {
        for (int i = 0; i < animationIngredients.Count; i++) {
            animationIngredients[i].Hide();
        }
        craftedItem.Hide();
    }

    #endregion

    private void StopEnchanting() {
        _hasSelectedAnItem = false;
        imageItemEnchanting.overrideSprite = null;
        DisableDialog();
        // Rewind jumps the glow back to alpha 0 and leaves it paused, ready for the next
        // PlayForward.
        _tweenGlow.Rewind();
    }

    private bool TryToEnchant(ItemStack item, EnchantmentRecipe recipe) {
        Equipment eq = item.Equipment;
        // Gold is checked here, but nothing is spent unless EnchantWith also succeeds. For
        // example, a labourCost of 300 with 250 gold returns false and leaves the gold, the
        // inventory and the item's level unchanged.
        if (HeroMerchant.Instance.heroMerchantStats.gold.Value >= recipe.labourCost) {
            if (eq.EnchantWith(recipe)) {
                // The cost is deducted by passing its negative to addGold.
                HeroMerchant.Instance.addGold(-recipe.labourCost);
                MoonlighterAnalytics.WitchEnchantLogEvent(item.master.name, recipe.labourCost);

                for (int i = 0; i < recipe.ingredients.Count; i++) {
                    var recipeIngredient = recipe.ingredients[i];
                    // Removes the required quantity of each recipe ingredient from the shop
                    // inventory.
                    ShopManager.Instance.RemoveItems(recipeIngredient.GetRequiredItem(), recipeIngredient.quantity);
                }

                // Rebuilding the tabs drops any item that has just reached its cap.
                RefreshTabs();

                return true;
            }
        }
        return false;
    }

    #region Dialog methods

    private void DisableDialog() {
        HideRecipeAnimationItems();
        _shoperConfirmationPanel.Hide();

        // Only restores focus when a slot was remembered; before any dialog has opened, the
        // current selection is left as it is.
        if (_lastSlotSelected) {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_lastSlotSelected);
        }
    }

    private void EnableAdviseDialog(int cost) {

    }

    private void EnableSuccessfulCraftDialog(string name) {
        SpawnRecipeAnimationItems();

        // Remembers the selected slot before the dialog takes focus, so DisableDialog and
        // OnEnchantAnimationEnd can give it back.
        this._lastSlotSelected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        // ITEM_NAME fills the matching placeholder in the localized success text.
        _shoperConfirmationPanel.Show(I2KeySuccessful, true, new KeyValuePair<string, string>("ITEM_NAME", name));
        _shoperConfirmationPanel.SetAcceptCallback(OnAcceptCraft);
        _shoperConfirmationPanel.SetCancelCallback(OnCancelCraft);
    }

    private void OnAcceptCraft() {
        AcceptEnchantment();
        MasterAudio.PlaySound("witch_finish_enchantment");
        MasterAudio.PlaySound("shop_item_sold");
        _shoperConfirmationPanel.Hide();
        // Accept and cancel both raise the GUIManager's preventInputPropagation flag after they
        // run.
        GUIManager.Instance.preventInputPropagation = true;
    }

    private void OnCancelCraft() {
        HideRecipeAnimationItems();
        DisableDialog();
        GUIManager.Instance.preventInputPropagation = true;
        StopEnchanting();
    }

    private void EnableUnsuccessfulCraftDialog() {
        this._lastSlotSelected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        // Clears UI selection while the message shows; DisableDialog selects the remembered slot
        // again.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

        var maxLevel = !_itemEnchanting.GetComponent<Weapon>() ? Constants.GetInt("maxEnchantmentLevel") : Constants.GetInt("maxWeaponEnchantmentLevel");

        // Checked in this order: level cap first, then which resource runs short. If gold
        // suffices, the lack must be materials. If materials suffice, it must be gold. Otherwise
        // both are short.
        if (_itemEnchanting.GetComponent<Equipment>().enchantmentLevel >= maxLevel) {
            _shoperConfirmationPanel.Show(I2KeyMaxLevel, false, new KeyValuePair<string, string>("ITEM_NAME", _itemEnchanting.master.name));
        } else if (_enchantment.hasEnoughGold()) {
            List<RecipeIngredient> _ingredientsLackingList = _enchantment.GetLackingIngredients();
            // Lists the missing items' display names joined with a comma and space; for example,
            // lacking items A and B give "A, B".
            _shoperConfirmationPanel.Show(I2KeyNotEnoughMaterials, false,
                new KeyValuePair<string, string>("ITEMS_LACKING", string.Join(", ", _ingredientsLackingList.ConvertAll(x => x.GetRequiredItem().displayName).ToArray())));
        } else if (_enchantment.hasEnoughIngredients()) {
            _shoperConfirmationPanel.Show(I2KeyNotEnoughGold, false);
        } else {
            _shoperConfirmationPanel.Show(I2KeyNotEnoughMaterialsAndGold, false);
        }
    }

    private void ItemSelector_OnSelectedTabChange(int obj) {
        // Stored so that the slot handler reads its index from this tab's item list.
        _tabIndex = obj;
    }

    private void ItemSelector_OnSelectedSlotChange(int index, InventorySlotGUI slot) {
        _currentSelectedSlot = slot;
        // A slot index past the end of the tab's list, such as an empty slot, clears the current
        // item and the details panel.
        if (index < _itemsPerTab[_tabIndex].Count) {
            _itemEnchanting = _itemsPerTab[_tabIndex][index];
            // Armour without a recipe clears the details panel and is not marked as seen.
            var equipment = _itemEnchanting.GetComponent<Equipment>();
            if (_itemEnchanting) {
                _enchantment = RecipeManager.Instance.GetEnchantment(_itemEnchanting.master.name);
                if (_enchantment != null) {
                    // Viewing an item with a recipe marks that recipe as seen and removes the
                    // slot's exclamation mark.
                    _enchantment.MarkAsSeen();
                    slot.DisableExclamation();
                    itemSelector.MarkCurrentAsSeen();
                    itemDetailsPanel.DetailItem(_itemEnchanting.master, equipment.enchantmentLevel, _enchantment);
                } else {
                    itemDetailsPanel.DetailItem(null, null, 1f);
                }
            }

            // The wishlist label shows the action that X would take for this item.
            localizeWishlistButtonText.SetTerm(!HeroMerchant.Instance.wishlistManager.ContainsRecipeFor(_itemEnchanting.master) ? I2KeyAddToWishlist : I2KeyRemoveFromWishlist);

            (localizeWishlistButtonText.mTarget as Text).DOFade((_enchantment != null) ? 1f : 0.3f, 0.2f);

            foreach (var item in buttonWishlist.GetComponentsInChildren<Graphic>()) {
                item.DOFade((_enchantment != null) ? 1f : 0.3f, 0.2f);
            }
        } else {
            _itemEnchanting = null;
            itemDetailsPanel.DetailItem(null, null, 1f);
        }
    }

    #endregion
}
