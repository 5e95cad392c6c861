/*
 * Runs the blacksmith crafting screen. Enable fills one recipe list per selector tab through
 * RefreshRecipesByTab, and the selector's tab and index events turn the highlighted entry into
 * selectedRecipe, the details view, the wishlist button state and the cached _canCraft flag. The A
 * button opens a confirmation dialog that either offers the craft or explains what is lacking.
 * Accepting it runs a timed animation, and only when that ends does CraftItem take the gold and
 * ingredients, deliver the item and check achievements. While _crafting is set, every input
 * handler and Disable bail out, and DisableDialog is the shared reset that every dialog exit goes
 * through.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin;
using EvsaLin.Platforms;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EvsaLin.Languages.I2;

public class BlacksmithPanel : InventoryPanel
{
    [Header("-Blacksmith Panel")] 
    public GameObject shoperConfirmationPanelPrefab;
    /// <summary>
    /// Anchored position given to the confirmation dialog once, right after Awake creates it.
    /// </summary>
    public Vector2 shoperConfirmationPanelInitialPos;
    public GameObject gameObjectCrafting;
    /// <summary>
    /// Set from recipesByTab by the selector's index event; every dialog, wishlist and craft step
    /// reads it.
    /// </summary>
    public Recipe selectedRecipe;
    public BlacksmithSlotGUI craftingSlot;
    public TreeItemSelector itemSelector;
    public UpgradeDetailsPanel upgradeDetailsPanel;
    /// <summary>
    /// Display that shows the crafted item's sprite halfway through the craft animation.
    /// </summary>
    public CraftAnimationIngredient craftedItem;
    /// <summary>
    /// One display per recipe ingredient position; index i shows ingredient i, and extra entries
    /// stay hidden.
    /// </summary>
    public List<CraftAnimationIngredient> animationIngredients;

    /// <summary>
    /// True from accepting a craft until the crafting step finishes; blocks all button handlers and
    /// Disable in the meantime.
    /// </summary>
    private bool _crafting;
    
    public Image craftParticlesImage;
    /// <summary>
    /// Frames for the craft particle image; the last one is shown at rest, so this list must not be
    /// empty.
    /// </summary>
    public List<Sprite> craftParticlesSprites;
    public ParticleSystem craftParticles;

    [Header("I2 Keys")] 
    [TermsPopup] public string I2KeySuccessful;
    [TermsPopup] public string I2KeyNotEnoughGold;
    [TermsPopup] public string I2KeyNotEnoughMaterials;
    [TermsPopup] public string I2KeyNotEnoughMaterialsAndGold;
    [TermsPopup] public string I2KeyAddToWishlist;
    [TermsPopup] public string I2KeyRemoveFromWishlist;

    [Space] 
    public Localize localizeWishlistButtonText;

    public GameObject buttonWishlist;
    
    /// <summary>
    /// Result of selectedRecipe.CanCraft(), cached on each index change so the A button can branch
    /// without asking again.
    /// </summary>
    private bool _canCraft;

    /// <summary>
    /// Radius of the circle in which each ingredient display is placed at random before the
    /// animation pulls it to the centre.
    /// </summary>
    private float _ingredientRadius = 50f;

    /// <summary>
    /// True only while the crafting slot itself is selected or a success dialog is open.
    /// </summary>
    private bool _isCraftSlotSelected;
    private bool _isAdvising;
    private bool _onRequiredSlots;
    private bool _adviseDone;
    
    /// <summary>
    /// Selection to return to when the wishlist or required-slot flow ends.
    /// </summary>
    private Selectable _lastSelectableBeforeAdvising;

    private RequiredIngredientSlotGUI _currentRequiredSlot;
    private InventorySlotGUI _currentBlacksmithSlot;
    /// <summary>
    /// Selection captured when a dialog opens; DisableDialog restores it, and a null value there
    /// clears the selection.
    /// </summary>
    private GameObject _lastSelectableBeforeCrafting;
    
    private int _selectedTab = 0;
    private int _selectedIndex = 0;
    /// <summary>
    /// Six lists, indexed by selector tab (0 armor, 1 short sword, 2 big sword, 3 spear, 4 gloves,
    /// 5 bow), each parallel to that tab's entries in the selector.
    /// </summary>
    private List<List<Recipe>> recipesByTab;
    private ShoperConfirmationPanel _shoperConfirmationPanel;

    /// <summary>
    /// Weapon lists rebuilt on every Enable and used only by the achievement checks in CraftItem.
    /// </summary>
    private List<ItemMaster> bigSwords;
    private List<ItemMaster> shortSwords;
    private List<ItemMaster> bows;
    private List<ItemMaster> spears;
    private List<ItemMaster> gloves;

    protected override void Awake()
    {
        base.Awake();

        // Creates the dialog as a child and moves it to the last sibling, so Unity UI draws it
        // above the other panel content.
        _shoperConfirmationPanel = gameObject.AddChild(shoperConfirmationPanelPrefab).GetComponent<ShoperConfirmationPanel>();
        _shoperConfirmationPanel.transform.SetAsLastSibling();
        _shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
        _shoperConfirmationPanel.Hide();
        
        // These two handlers keep _selectedTab and selectedRecipe in step with what the selector
        // shows.
        itemSelector.OnSelectedTabChange += ItemSelector_OnSelectedTabChange;
        itemSelector.OnSelectedIndexChange += ItemSelector_OnSelectedIndexChange;

        // Exactly six lists are needed, since RefreshRecipesByTab writes indices 0 to 5 directly.
        recipesByTab = new List<List<Recipe>>();
        recipesByTab.Add(new List<Recipe>());
        recipesByTab.Add(new List<Recipe>());
        recipesByTab.Add(new List<Recipe>());
        recipesByTab.Add(new List<Recipe>());
        recipesByTab.Add(new List<Recipe>());
        recipesByTab.Add(new List<Recipe>());
    }

    /// <summary>
    /// Opens the panel. The recipe tabs must be filled before tab 0 is selected so that the
    /// selector has entries to show.
    /// </summary>
    public override void Enable()
    {
        HUDManager.Instance.HideAllHUDSExceptMoney();
        
        MasterAudio.PlaySound("blacksmith_open_gui");
        
        // Clears any dialog or animation state left over from the last time the panel was open.
        DisableDialog();
        
        base.Enable();

        // Resets the dialog-flow flags so a new session never starts halfway through a flow.
        _onRequiredSlots = false;

        _isAdvising = false;
        _adviseDone = false;

        RefreshRecipesByTab();

        itemSelector.SelectTab(0);
        
        HideRecipeAnimationItems();
        // Puts the particle image on its final frame, so it stays on its end state until a craft
        // plays the frames again.
        craftParticlesImage.sprite = craftParticlesSprites[craftParticlesSprites.Count - 1];
        
        MoonlighterAnalytics.BlacksmithOpenPanelLogEvent();

        // Each list holds all database weapons of one type; an achievement needs every item in its
        // list to be discovered.
        bigSwords = ItemDatabase.GetItems(x => x is WeaponEquipmentMaster
                                               && (x as WeaponEquipmentMaster).weaponType ==
                                               WeaponEquipmentMaster.WeaponType.BigSword);
        
        shortSwords = ItemDatabase.GetItems(x => x is WeaponEquipmentMaster
                                              && (x as WeaponEquipmentMaster).weaponType ==
                                              WeaponEquipmentMaster.WeaponType.ShortSword);
        // Takes out the short sword named "GOD Sword", so the short sword achievement can be
        // earned without it.
        shortSwords.RemoveAll(x => x is WeaponEquipmentMaster
                                   && (x as WeaponEquipmentMaster).weaponType == WeaponEquipmentMaster.WeaponType.ShortSword
                                   && (x as WeaponEquipmentMaster).name == "GOD Sword"
                                   );
        
        bows = ItemDatabase.GetItems(x => x is WeaponEquipmentMaster
                                          && (x as WeaponEquipmentMaster).weaponType ==
                                          WeaponEquipmentMaster.WeaponType.Bow);
        
        spears = ItemDatabase.GetItems(x => x is WeaponEquipmentMaster
                                            && (x as WeaponEquipmentMaster).weaponType ==
                                            WeaponEquipmentMaster.WeaponType.Spear);
        
        // "Bare Hands" is left out of the gloves list for the same reason.
        gloves = ItemDatabase.GetItems(x => x is WeaponEquipmentMaster
                                            && (x as WeaponEquipmentMaster).weaponType ==
                                            WeaponEquipmentMaster.WeaponType.Gloves
                                            && (x as WeaponEquipmentMaster).name != "Bare Hands");
    }

    /// <summary>
    /// Closing is ignored during a craft, so the panel stays up until the craft finishes and input
    /// is enabled again.
    /// </summary>
    public override void Disable()
    {
        // Crafting...
        if (_crafting)
        {
            return;
        }

        HUDManager.Instance.ShowAll();
        
        DisableDialog();
        base.Disable();
        
        // Drops the selector's slot selection so the next Enable starts without a highlighted
        // slot.
        itemSelector.DeselectSlot();
        
        MoonlighterAnalytics.BlacksmithClosePanelLogEvent();
    }

    #region Input

    /// <summary>
    /// Main action. In the crafting flow it either opens the success dialog or explains why the
    /// craft is impossible. A second press on an open success dialog is consumed so the dialog can
    /// handle it.
    /// </summary>
    public override bool OnAButtonPressed(bool repeated)
    {
        // Crafting...
        if (_crafting)
        {
            return false;
        }
        
        if (base.OnAButtonPressed(repeated))
        {
            // Held or repeated presses do nothing here, but they still count as handled once the
            // base class accepts them.
            if (!repeated)
            {
                // Advising
                if (_isAdvising)
                {
                    if (_adviseDone)
                    {
                        _isAdvising = false;
                        _adviseDone = false;
                        EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeAdvising.gameObject);
                        DisableDialog();
                        _onRequiredSlots = false;
                    }
                    else
                    {
                        _adviseDone = true;
                        
                        ItemMaster item = _currentRequiredSlot.ingredient.GetRequiredItem();
                        int bribe = (int)(item.goldValue * 0.25f);
                    
                        HeroMerchant.Instance.addGold(-bribe);
                    }
                
                }
                // Crafting
                else
                {
                    // With the success dialog up, swallowing the press keeps it from reopening the
                    // dialog or resetting the crafting slot.
                    if (_shoperConfirmationPanel.IsActive() && _isCraftSlotSelected)
                    {
                        return true;
                    }

                    // Puts the recipe into the crafting slot and opens the success dialog, whose
                    // accept callback starts PlayCraftAnim.
                    if (_canCraft)
                    {
                        craftingSlot.Init(selectedRecipe);
                        EnableSuccessfulCraftDialog(selectedRecipe.GetCraftedItem().displayName);
                    }
                    else
                    {
                        // A second press on a failure dialog just closes it.
                        if (_shoperConfirmationPanel.IsActive())
                        {
                            DisableDialog();
                        }
                        else
                        {
                            // With a recipe selected, the dialog states which of gold or materials
                            // is lacking. An empty tab entry gets no dialog.
                            if (selectedRecipe != null)
                            {
                                EnableUnsuccessfulCraftDialog();
                            }

                            craftingSlot.Init(null);
                        }
                    }
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Back button: it closes an open flow or dialog first, and only falls through to the normal
    /// close when nothing is open.
    /// </summary>
    public override bool OnBButtonPressed()
    {
        // Crafting...
        if (_crafting)
        {
            return false;
        }
        
        // Cancel adv
        if (_onRequiredSlots)
        {
            // Backing out of the required-slot flow goes back to the saved selection and leaves
            // the panel open.
            EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeAdvising.gameObject);
            DisableDialog();
            _onRequiredSlots = false;
            return true;
        }
        
        // Prevent close regular panel
        if (_shoperConfirmationPanel.IsActive())
        {
            DisableDialog();
            return true;
        }
        
        return base.OnBButtonPressed();
    }

    /// <summary>
    /// Toggles the crafted item of the selected recipe on the wishlist, and updates the button
    /// label to the action the next press will do.
    /// </summary>
    public override bool OnXButtonPressed()
    {
        // Crafting...
        if (_crafting)
        {
            return false;
        }
        
        if (base.OnXButtonPressed())
        {
            // With a dialog open, X only closes it and does not touch the wishlist.
            if (_shoperConfirmationPanel.IsActive())
            {
                DisableDialog();
                return true;
            }
            
            // A wishlist change needs a selected slot, because that slot is redrawn afterwards.
            if (_currentBlacksmithSlot != null)
            {
                _lastSelectableBeforeAdvising = _currentBlacksmithSlot.GetComponent<Selectable>();
                
                WishlistManager wishlistManager = HeroMerchant.Instance.wishlistManager;
                ItemMaster item = selectedRecipe.GetCraftedItem();

                // Remove from Wishlist
                if (wishlistManager.ContainsRecipeFor(item))
                {
                    // Removal is allowed even for locked recipes, but adding (below) needs the
                    // recipe to be unlocked; for a locked recipe that is not listed, the press
                    // changes nothing.
                    wishlistManager.Remove(item);
                    localizeWishlistButtonText.SetTerm(I2KeyAddToWishlist);
                }
                // Add to Wishlist
                else if (selectedRecipe.IsUnlocked())
                {
                    wishlistManager.AddRecipe(selectedRecipe);
                    localizeWishlistButtonText.SetTerm(I2KeyRemoveFromWishlist);
                }
                
                // Redraws the slot so it shows the new wishlist state.
                _currentBlacksmithSlot.UpdateItem();
            }
            
            return true;
        }

        return false;
    }

    /// <summary>
    /// Bumpers switch tabs. With a dialog open they only hide the dialog and use up the press, so
    /// the tab stays the same.
    /// </summary>
    public override bool OnLeftBumperButtonPressed()
    {
        if (_crafting)
        {
            return false;
        }
        
        bool changed = false;
        
        if (base.OnLeftBumperButtonPressed())
        {
            if (_shoperConfirmationPanel.IsActive())
            {
                // Unlike DisableDialog, this only hides the dialog; the crafting slot, the
                // animation items and the selection stay as they are.
                _shoperConfirmationPanel.Hide();
                return true;
            }
            
            itemSelector.SelectPreviousTab();
            changed = true;
        }

        return changed;
    }

    public override bool OnRightBumperButtonPressed()
    {
        // Crafting...
        if (_crafting)
        {
            return false;
        }
        
        bool changed = false;
        
        if (base.OnRightBumperButtonPressed())
        {
            if (_shoperConfirmationPanel.IsActive())
            {
                _shoperConfirmationPanel.Hide();
                return true;
            }
            
            itemSelector.SelectNextTab();
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// The right stick's x axis scrolls the details panel: beyond ±0.5 it steps at once and then
    /// every 0.5 s, and inside that dead zone it stops.
    /// </summary>
    public override bool OnRightStickMove(Vector2 lastValue)
    {
        if (_crafting)
        {
            return false;
        }
        
        if (base.OnRightStickMove(lastValue))
        {
            if (_shoperConfirmationPanel.IsActive())
            {
                DisableDialog();
                return true;
            }
            
            if (lastValue.x < -0.5f)
            {
                // The opposite direction's repeat is cancelled first, so the two repeats never run
                // at once.
                CancelInvoke("DetailNextItem");
                // Checking for a running repeat keeps a held stick from restarting the timer on
                // every move event, which would step again at once each time.
                if (!IsInvoking("DetailPreviousItem"))
                {
                    InvokeRepeating("DetailPreviousItem", 0f, 0.5f);
                }
            }
            else if (lastValue.x > 0.5f)
            {
                CancelInvoke("DetailPreviousItem");
                if (!IsInvoking("DetailNextItem"))
                {
                    InvokeRepeating("DetailNextItem", 0f, 0.5f);
                }
            }
            else
            {
                CancelInvoke("DetailNextItem");
                CancelInvoke("DetailPreviousItem");
            }
            
            return true;
        }

        return false;
    }

    #endregion

    /// <summary>
    /// Y closes an open dialog instead of doing the base panel's Y action.
    /// </summary>
    public override bool OnYButtonPressed()
    {
        if (_crafting)
        {
            return false;
        }
        
        // Prevent close regular panel
        if (_shoperConfirmationPanel.IsActive())
        {
            DisableDialog();
            return true;
        }

        return base.OnYButtonPressed();
    }

    /// <summary>
    /// Called by name through InvokeRepeating from OnRightStickMove; renaming it breaks that string
    /// lookup.
    /// </summary>
    private void DetailNextItem()
    {
        upgradeDetailsPanel.DetailNextItem();
    }

    private void DetailPreviousItem()
    {
        upgradeDetailsPanel.DetailPreviousItem();
    }

    /// <summary>
    /// Shared reset for every dialog exit: it hides the animation displays and the dialog, clears
    /// the crafting slot and restores the selection saved when the dialog opened.
    /// </summary>
    private void DisableDialog()
    {
        HideRecipeAnimationItems();
        _shoperConfirmationPanel.Hide();
        _isCraftSlotSelected = false;
        craftingSlot.Init(null);
        EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeCrafting);
    }
    
    private void EnableAdviseDialog(int cost)
    {
    }
    
    /// <summary>
    /// Shows the accept/cancel dialog with the item name filled into the ITEM_NAME placeholder, and
    /// spawns the ingredient displays the craft animation will pull in.
    /// </summary>
    private void EnableSuccessfulCraftDialog(string name)
    {
        SpawnRecipeAnimationItems();
        
        _isCraftSlotSelected = true;
        // Saves the focus before the dialog takes it, so DisableDialog can give it back.
        _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        _shoperConfirmationPanel.Show(I2KeySuccessful, true, new KeyValuePair<string, string>("ITEM_NAME", name));
        _shoperConfirmationPanel.SetAcceptCallback(OnAcceptCraft);
        _shoperConfirmationPanel.SetCancelCallback(OnCancelCraft);
    }

    /// <summary>
    /// Picks one of three messages. Enough gold means materials are missing, and their names are
    /// joined with ", " (for example two lacking ingredients give "A, B"). Enough materials means
    /// gold is missing. Otherwise both are missing.
    /// </summary>
    private void EnableUnsuccessfulCraftDialog()
    {
        _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        // Clearing the selection leaves no slot highlighted while the message is shown.
        EventSystem.current.SetSelectedGameObject(null);

        if (selectedRecipe.hasEnoughGold())
        {
            List<RecipeIngredient> ingredients = selectedRecipe.GetLackingIngredients();
            _shoperConfirmationPanel.Show(I2KeyNotEnoughMaterials, false,
                new KeyValuePair<string, string>("ITEMS_LACKING",
                    string.Join(", ",
                        ingredients.ConvertAll(x => x.GetRequiredItem().displayName).ToArray())
                ));
        }
        else if (selectedRecipe.hasEnoughIngredients())
        {
            _shoperConfirmationPanel.Show(I2KeyNotEnoughGold);
        }
        else
        {
            _shoperConfirmationPanel.Show(I2KeyNotEnoughMaterialsAndGold);
        }
    }

    /// <summary>
    /// Accept callback of the success dialog; it starts the animation, and the actual craft happens
    /// when the animation ends.
    /// </summary>
    private void OnAcceptCraft()
    {
        PlayCraftAnim();
    }

    private void OnCancelCraft()
    {
        HideRecipeAnimationItems();
        DisableDialog();
        // Raises the GUI manager's preventInputPropagation flag after closing, as
        // OnCraftAnimationEnd also does.
        GUIManager.Instance.preventInputPropagation = true;
    }

    /// <summary>
    /// Performs the craft: it charges the recipe's total cost, removes each ingredient's quantity,
    /// then either swaps the new item into an equipment slot or adds it to the inventory, and
    /// finally checks the weapon collection achievements.
    /// </summary>
    private void CraftItem(Recipe selectedRecipe)
    {
        // Take gold from hero
        HeroMerchant.Instance.addGold(-selectedRecipe.GetTotalCost());

        // Stays -1 unless an ingredient is equipment. It takes the equipped index found for the
        // last equipment ingredient, and that lookup may itself give -1.
        int slot = -1;
        
        // Remove ingredients from inventories
        for (int i = 0; i < selectedRecipe.ingredients.Count; i++)
        {
            RecipeIngredient ingredient = selectedRecipe.ingredients[i];
            ItemMaster item = ingredient.GetRequiredItem();
            
            if (item is EquipmentItemMaster)
            {
                // Notes where the ingredient is equipped before RemoveItems takes it, so the
                // crafted item can go into that same slot.
                slot = HeroMerchant.Instance.heroMerchantInventory.GetFirstEquippedIndexEqualTo(item);
            }
            
            ShopManager.Instance.RemoveItems(item, ingredient.quantity);
        }

        // Craft Item to create it
        ItemStack stack = ItemStack.Create(selectedRecipe.GetCraftedItem(), 1);

        // A non-negative index means the crafted item is equipped in place of the consumed one.
        // Otherwise it goes to the inventory, and if that fails it is dropped at the hero's
        // position.
        if (slot > -1)
        {
            // The equipped index is cast straight to the EquipmentSlot enum, so the two numberings
            // must agree.
            HeroMerchant.Instance.heroMerchantInventory.SetEquippedItemByType(stack, (HeroMerchantInventory.EquipmentSlot) slot);
            HeroMerchant.Instance.heroMerchantInventory.ToggleWeaponSet();
            HeroMerchant.Instance.heroMerchantInventory.ToggleWeaponSet();
        }
        else
        {
            if (!HeroMerchant.Instance.heroMerchantInventory.TryAddItem(stack))
            {
                // Drop item if not possible to craft... shouldn't happen
                stack.Drop(HeroMerchant.Instance.transform.position, Vector2.down, 60f);
            }
        }

        MoonlighterAnalytics.BlacksmithCraftItemLogEvent(stack.master.name, selectedRecipe.GetTotalCost());
        
        // List.TrueForAll returns true on an empty list, so an empty weapon category counts as
        // complete.
        bool allBigSwords = bigSwords.TrueForAll(x => CultureManager.Instance.IsItemDiscovered(x));
        if (allBigSwords)
        {
            Platform.Achievements.UnlockAchievement("CRAFT_ALL_BIG_SWORDS");
        }
        
        bool allShortSwords = shortSwords.TrueForAll(x => CultureManager.Instance.IsItemDiscovered(x));
        if (allShortSwords)
        {
            Platform.Achievements.UnlockAchievement("CRAFT_ALL_SHORT_SWORDS");
        }

        bool allBows = bows.TrueForAll(x => CultureManager.Instance.IsItemDiscovered(x));
        if (allBows)
        {
            Platform.Achievements.UnlockAchievement("CRAFT_ALL_BOWS");
        }

        bool allSpears = spears.TrueForAll(x => CultureManager.Instance.IsItemDiscovered(x));
        if (allSpears)
        {
            Platform.Achievements.UnlockAchievement("CRAFT_ALL_SPEARS");
        }
        
        bool allGloves = gloves.TrueForAll(x => CultureManager.Instance.IsItemDiscovered(x));
        if (allGloves)
        {
            Platform.Achievements.UnlockAchievement("CRAFT_ALL_GLOVES");
        }
        
        // The all-weapons achievement needs all five category checks to pass in this same craft.
        if (allBigSwords
            && allShortSwords
            && allBows
            && allSpears
            && allGloves
        )
        {
            Platform.Achievements.UnlockAchievement("CRAFT_ALL_WEAPONS");
        }
    }

    /// <summary>
    /// Tracks the highlighted slot for the wishlist and hides its exclamation mark. It also notes
    /// whether the crafting slot itself is selected, which the A button checks.
    /// </summary>
    protected override void OnInventorySlotSelected(InventorySlotGUI obj)
    {
        base.OnInventorySlotSelected(obj);
        _currentBlacksmithSlot = obj;
        _currentBlacksmithSlot.DisableExclamation();

        _isCraftSlotSelected = obj == craftingSlot;
    }

    /// <summary>
    /// Maps the selector index to recipesByTab[_selectedTab][index], which works because both were
    /// filled in the same order. It then updates the seen state, the wishlist button, the details
    /// panel and _canCraft.
    /// </summary>
    private void ItemSelector_OnSelectedIndexChange(int obj)
    {
        _selectedIndex = obj;

        // A negative index returns early and keeps the previous selectedRecipe and _canCraft.
        if (_selectedIndex < 0)
        {
            return;
        }
        
        if (_selectedIndex < recipesByTab[_selectedTab].Count)
        {
            selectedRecipe = recipesByTab[_selectedTab][_selectedIndex];

            List<ItemStack> allItems = new List<ItemStack>();
            // Fills allItems with every held copy of the recipe's equipment ingredient, for the
            // details panel.
            ItemMaster itemMaster = GetEquipmentIngredients(selectedRecipe, allItems);
            
            if (selectedRecipe.IsUnlocked())
            {
                // The first visit to an unlocked recipe marks it seen, both in the recipe and in
                // the selector's marker.
                if (!selectedRecipe.IsSeen())
                {
                    selectedRecipe.MarkAsSeen();
                    itemSelector.MarkCurrentAsSeen();
                }
            
                // The label names the action a press would do: remove when the item is already
                // listed, add otherwise.
                if (HeroMerchant.Instance.wishlistManager.ContainsRecipeFor(selectedRecipe.GetCraftedItem()))
                {
                    localizeWishlistButtonText.SetTerm(I2KeyRemoveFromWishlist);
                }
                else
                {
                    localizeWishlistButtonText.SetTerm(I2KeyAddToWishlist);
                }
                
                (localizeWishlistButtonText.mTarget as Text).DOFade(1f, 0.2f);
            }
            else
            {
                // Locked recipes always show the add label, dimmed to alpha 0.3, since adding
                // needs an unlocked recipe.
                localizeWishlistButtonText.SetTerm(I2KeyAddToWishlist);
                (localizeWishlistButtonText.mTarget as Text).DOFade(0.3f, 0.2f);
            }

            // Fades every graphic of the wishlist button to alpha 1 when the recipe is unlocked
            // and to 0.3 when locked, over 0.2 s.
            foreach (Graphic childGraphic in buttonWishlist.GetComponentsInChildren<Graphic>())
            {
                childGraphic.DOFade(
                    selectedRecipe != null
                    && selectedRecipe.IsUnlocked() 
                    ? 1f : 0.3f, 0.2f);
            }

            upgradeDetailsPanel.DetailItem(itemMaster, allItems, selectedRecipe);

            _canCraft = selectedRecipe.CanCraft();
        }
        else
        {
            // An index past the end of the tab's list, such as on an empty tab, clears the details
            // and disables crafting.
            upgradeDetailsPanel.DetailItem(null, (Recipe)null);
            _canCraft = false;
        }
    }

    /// <summary>
    /// Only stores the tab; the recipe list is picked on the next index change.
    /// </summary>
    private void ItemSelector_OnSelectedTabChange(int obj)
    {
        _selectedTab = obj;
    }

    /// <summary>
    /// Starts the 0.5 s craft animation with input off. The ingredients move to the centre and
    /// hide, and at 0.5 s OnCraftAnimationEnd runs and the crafted item appears.
    /// </summary>
    private void PlayCraftAnim()
    {
        // Input stays off until 1.5 s after the animation ends, so input is off for 2 s in all.
        GUIManager.Instance.input.Enabled = false;
        float animSpeed = 0.5f;

        _crafting = true;
        
        DOVirtual.DelayedCall(animSpeed, OnCraftAnimationEnd);
        
        MasterAudio.PlaySound("blacksmith_craft_weapon", 1f, null, 1.25f);

        for (int i = 0; i < animationIngredients.Count; i++)
        {
            // Same guard as SpawnRecipeAnimationItems, so only the displays that were shown get
            // animated.
            if (selectedRecipe.ingredients.Count > i && selectedRecipe.ingredients[i].GetRequiredItem() != null)
            {
                CraftAnimationIngredient ingredient = animationIngredients[i];
                ingredient.StopAnim();
                // SetUpdate(true) makes the tween run on unscaled time, so it is not affected by
                // Time.timeScale.
                ingredient.transform.DOLocalMove(Vector3.zero, animSpeed).SetUpdate(true).OnComplete(() =>
                    {
                        ingredient.Hide();
                    }
                );
            }
        }

        DOVirtual.DelayedCall(animSpeed,
            () =>
            {
                craftedItem.Show(ItemDatabase.GetSprite(selectedRecipe.GetCraftedItem()));
            }
        );
    }

    /// <summary>
    /// Finishes the craft: it plays the sounds and particles, calls CraftItem, and rebuilds the
    /// current tab so the unlocked and seen flags are up to date. The dialog closes and input comes
    /// back 1.5 s later.
    /// </summary>
    private void OnCraftAnimationEnd()
    {
        MasterAudio.PlaySound("blacksmith_craft_weapon");
        MasterAudio.PlaySound("shop_item_sold");
     
        // Unity's object check skips the particle frames if the image reference is missing or
        // destroyed.
        if (craftParticlesImage)
        {
            craftParticlesImage.DOSprite(craftParticlesSprites, 16).SetSpeedBased();
        }
        
        // The slot is cleared before CraftItem so that it is empty when the tab is rebuilt.
        craftingSlot.Init(null);
        CraftItem(selectedRecipe);
        RefreshRecipesByTab(_selectedTab);
        GUIManager.Instance.preventInputPropagation = true;

        // Cleared here, before the 1.5 s delay, but input stays disabled until the delayed
        // callback runs.
        _crafting = false;
        
        DOVirtual.DelayedCall(1.5f,
            () =>
            {
                DisableDialog();
                HideRecipeAnimationItems();
                GUIManager.Instance.input.Enabled = true;
            }
        );
    }

    /// <summary>
    /// Shows ingredient i at a random spot inside the 50-unit circle for every recipe ingredient
    /// with a required item, and hides the displays past the ingredient count.
    /// </summary>
    private void SpawnRecipeAnimationItems()
    {
        for (int i = 0; i < animationIngredients.Count; i++)
        {
            if (selectedRecipe.ingredients.Count > i && selectedRecipe.ingredients[i].GetRequiredItem() != null)
            {
                animationIngredients[i].transform.localPosition = UnityEngine.Random.insideUnitCircle * _ingredientRadius;
                animationIngredients[i].Show(ItemDatabase.GetSprite(selectedRecipe.ingredients[i].GetRequiredItem()));
            }
            else
            {
                animationIngredients[i].Hide();
            }
        }
    }

    /// <summary>
    /// Hides the crafted item and every ingredient display.
    /// </summary>
    private void HideRecipeAnimationItems()
    {
        craftedItem.Hide();
        
        for (int i = 0; i < animationIngredients.Count; i++)
        {
            animationIngredients[i].Hide();
        }
    }

    /// <summary>
    /// Finds the first ingredient whose item is equipment; the loop stops as soon as one is found.
    /// It then clears result and fills it with that item's stacks from the hero inventory and then
    /// from the chest. The item is returned for the details panel.
    /// </summary>
    private ItemMaster GetEquipmentIngredients(Recipe recipe, List<ItemStack> result)
    {
        ItemMaster itemMaster = null;
        for (int i = 0; i < recipe.ingredients.Count && itemMaster == null; i++)
        {
            if (recipe.ingredients[i].GetRequiredItem() is EquipmentItemMaster item)
            {
                itemMaster = recipe.ingredients[i].GetRequiredItem();
            }
        }

        HeroMerchantInventory hmInventory = HeroMerchant.Instance.heroMerchantInventory;

        result.Clear();
        hmInventory.GetAllItemsNonAlloc(itemMaster, result);
        ShopManager.Instance.GetChestItemsNonAlloc(itemMaster, result);
        
        return itemMaster;
    }

    /// <summary>
    /// Rebuilds one tab, or all six when tab is -1. Each block clears the shared lists first, so a
    /// tab only gets its own entries. The armor tab (0) merges collections 5, 6 and 7; the others
    /// map to tab 1 from 0, 2 from 1, 3 from 4, 4 from 2 and 5 from 3.
    /// </summary>
    private void RefreshRecipesByTab(int tab = -1)
    {
        List<ItemMaster> titles = new List<ItemMaster>();
        List<bool> unlocked = new List<bool>();
        List<bool> seen = new List<bool>();

        if (tab == 0 || tab == -1)
        {
            titles.Clear();
            unlocked.Clear();
            seen.Clear();
            recipesByTab[0].Clear();
            AddItemOfCollection(RecipeManager.Instance.blacksmithRecipes[5], titles, unlocked, seen, recipesByTab[0]);
            AddItemOfCollection(RecipeManager.Instance.blacksmithRecipes[6], titles, unlocked, seen, recipesByTab[0]);
            AddItemOfCollection(RecipeManager.Instance.blacksmithRecipes[7], titles, unlocked, seen, recipesByTab[0]);
            // The armor tab alone passes false as the last SetTabInfo argument.
            itemSelector.SetTabInfo(0, Localization.Get("GUI/SELECTOR_ARMOR"), titles, unlocked, seen, false);
        }

        if (tab == 1 || tab == -1)
        {
            titles.Clear();
            unlocked.Clear();
            seen.Clear();
            recipesByTab[1].Clear();
            AddItemOfCollection(RecipeManager.Instance.blacksmithRecipes[0], titles, unlocked, seen, recipesByTab[1]);
            itemSelector.SetTabInfo(1, Localization.Get("GUI/SELECTOR_SHORT_SWORD"), titles, unlocked, seen);
        }

        if (tab == 2 || tab == -1)
        {
            titles.Clear();
            unlocked.Clear();
            seen.Clear();
            recipesByTab[2].Clear();
            AddItemOfCollection(RecipeManager.Instance.blacksmithRecipes[1], titles, unlocked, seen, recipesByTab[2]);
            itemSelector.SetTabInfo(2, Localization.Get("GUI/SELECTOR_BIG_SWORD"), titles, unlocked, seen);
        }

        if (tab == 3 || tab == -1)
        {
            titles.Clear();
            unlocked.Clear();
            seen.Clear();
            recipesByTab[3].Clear();
            AddItemOfCollection(RecipeManager.Instance.blacksmithRecipes[4], titles, unlocked, seen, recipesByTab[3]);
            itemSelector.SetTabInfo(3, Localization.Get("GUI/SELECTOR_SPEAR"), titles, unlocked, seen);
        }

        if (tab == 4 || tab == -1)
        {
            titles.Clear();
            unlocked.Clear();
            seen.Clear();
            recipesByTab[4].Clear();
            AddItemOfCollection(RecipeManager.Instance.blacksmithRecipes[2], titles, unlocked, seen, recipesByTab[4]);
            itemSelector.SetTabInfo(4, Localization.Get("GUI/SELECTOR_GLOVES"), titles, unlocked, seen);
        }

        if (tab == 5 || tab == -1)
        {
            titles.Clear();
            unlocked.Clear();
            seen.Clear();
            recipesByTab[5].Clear();
            AddItemOfCollection(RecipeManager.Instance.blacksmithRecipes[3], titles, unlocked, seen, recipesByTab[5]);
            itemSelector.SetTabInfo(5, Localization.Get("GUI/SELECTOR_BOW"), titles, unlocked, seen);
        }
    }

    /// <summary>
    /// Appends each recipe of the collection to four parallel lists, so index i refers to the same
    /// recipe in all of them. Returns the number of recipes appended, which the callers do not use.
    /// </summary>
    private int AddItemOfCollection(RecipeCollection collection, List<ItemMaster> items, List<bool> unlocked, List<bool> seen, List<Recipe> recipes)
    {
        int added = 0;
        for (int i = 0; i < collection.recipes.Count; i++)
        {
            Recipe recipe = collection.recipes[i];
            items.Add(recipe.GetCraftedItem());
            unlocked.Add(recipe.IsUnlocked());
            seen.Add(recipe.IsSeen());
            recipes.Add(recipe);
            
            added++;
        }

        return added;
    }
}
