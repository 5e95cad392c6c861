/*
 * Lists the witch's potion recipes in an ItemSelector and shows the chosen recipe's details. It
 * crafts the potion after the player confirms, and toggles wishlist entries. Enable loads the
 * first witch recipe collection and subscribes to selector events, and each selection change sets
 * selectedRecipe and _canCraft. The A button opens either a success or a failure dialog. Accepting
 * plays a half-second ingredient animation, and when it ends OnCraftAnimEnd charges gold, consumes
 * ingredients and delivers the item. While _crafting is set, input, Disable and the parent panel's
 * input are all blocked. In the afternoon, gold costs are scaled by the constant
 * "witchAfternoonGoldModifier".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;
using I2.Loc;

public class WitchPotionsPanel : MonoBehaviour
{

    [Header("-Witch Potions")]
    public GameObject gameObjectCrafting;
    public Recipe selectedRecipe;
    public GameObject shoperConfirmationPanelPrefab;
    public Vector2 shoperConfirmationPanelInitialPos;

    public WitchSlotGUI craftingSlot;
    public ItemSelector itemSelector;
    public BuyDetailsPanel buyDetailsPanel;
    public CraftAnimationIngredient craftedItem;
    public List<CraftAnimationIngredient> animationIngredients;
    /// <summary>
    /// Set from PlayCraftAnim until OnCraftAnimEnd. Every input handler and Disable return early
    /// while it is true.
    /// </summary>
    private bool _crafting;
    public ParticleSystem craftParticles;
    public Image craftParticlesImage;
    public List<Sprite> craftParticlesSprites;

    [Header("I2 Keys")]
    [TermsPopup()]
    public string I2KeySuccessful;
    [TermsPopup()]
    public string I2KeyNotEnoughGold;
    [TermsPopup()]
    public string I2KeyNotEnoughMaterials;
    [TermsPopup()]
    public string I2KeyNotEnoughMaterialsAndGold;
    [TermsPopup()]
    public string I2KeyAddToWishlist;
    [TermsPopup()]
    public string I2KeyRemoveFromWishlist;
    [Space]
    public Localize localizeWishlistButtonText;
    public Image buttonWishlist;

    bool _canCraft;
    bool _isCraftSlotSelected;
    /// <summary>
    /// Radius, in local units, of the circle in which ingredient icons are placed around the
    /// crafting centre.
    /// </summary>
    float _ingredientRadius = 50f;
    Selectable _lastSelectable;
    int _currentSlot;
    int _minSlot;
    int _currentPage;
    int _maxPage;
    int _recipeCollectionIndex = 0;
    RecipeCollection _currentRecipeCollection;
    /// <summary>
    /// The UI selection saved when a dialog opens; DisableDialog restores it.
    /// </summary>
    GameObject _lastSelectableBeforeCrafting;
    InventorySlotGUI _currentSelectedSlot;

    ShoperConfirmationPanel _shoperConfirmationPanel;
    WitchPanel _witchPanel;

    void Awake () {
        // The confirmation panel is created once as a child, moved to the last sibling so it draws
        // above the other children, and left hidden until a craft dialog needs it.
        this._shoperConfirmationPanel = this.gameObject.AddChild(this.shoperConfirmationPanelPrefab).GetComponent<ShoperConfirmationPanel>();
        this._shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
        this._shoperConfirmationPanel.transform.SetAsLastSibling();
        this._shoperConfirmationPanel.Hide();
    }

    public void Enable(WitchPanel witchPanel) {
        _witchPanel = witchPanel;
        // Always the first witch collection; RefreshRecipes and the index handler read recipes
        // from it.
        _currentRecipeCollection = RecipeManager.Instance.witchRecipes[0];
        itemSelector.OnSelectedSlotChange += ItemSelector_OnSelectedSlotChange;
        itemSelector.OnSelectedIndexChange += ItemSelector_OnSelectedIndexChange;

        // Resets the particle image to the last sprite in the list. OnCraftAnimEnd animates
        // through the list again on each craft.
        this.craftParticlesImage.sprite = this.craftParticlesSprites[this.craftParticlesSprites.Count - 1];

        RefreshRecipes();
        
        this._shoperConfirmationPanel.Hide();
        this.HideRecipeAnimationItems();

        // Selection starts on the first recipe each time the panel opens.
        itemSelector.SelectIndex(0);
    }

    public void Disable() {
        // While crafting, the selection and dialog are kept so the running animation can finish
        // and clean up.
        if (_crafting)
            return;

        itemSelector.DeselectSlot();
        DisableDialog();
    }

    public void OnAButtonPressed () {
        if (this._crafting)
            return;

        // Does nothing while the dialog is visible. _canCraft was worked out when the recipe was
        // selected, including the afternoon gold modifier.
        if (!this._shoperConfirmationPanel.IsActive()) {
            if (this._canCraft) {
                this.craftingSlot.Init(this.selectedRecipe);
                this.EnableSuccessfulCraftDialog(this.selectedRecipe.craftedItemNameDisplay);
            }
            else {
                this.EnableUnsuccessfulCraftDialog();
            }
        }
    }

    public void OnXButtonPressed() {
        if (this._crafting)
            return;

        // X closes an open dialog; otherwise it toggles the selected recipe on the wishlist.
        // Recipes without ingredients cannot be wishlisted. The button text is set to the opposite
        // action and the selector is refreshed.
        if (this._shoperConfirmationPanel.IsActive()) {
            this.DisableDialog();
        }
        else {
            if (this.selectedRecipe.ingredients.Count == 0) return;
            WishlistManager wlm = HeroMerchant.Instance.wishlistManager;
            ItemMaster craftedItem = this.selectedRecipe.GetCraftedItem();
            if (wlm.ContainsRecipeFor(craftedItem)) {
                wlm.Remove(craftedItem);
                this.localizeWishlistButtonText.SetTerm(I2KeyAddToWishlist);
            }
            else {
                wlm.AddRecipe(this.selectedRecipe);
                this.localizeWishlistButtonText.SetTerm(I2KeyRemoveFromWishlist);
            }
            this.itemSelector.Refresh();
        }
    }

    /// <summary>
    /// Returns true only when it cancelled an open dialog, which tells WitchPanel the B press was
    /// used.
    /// </summary>
    public bool OnBButtonPressed() {
        if (this._crafting)
            return false;

        if (this._shoperConfirmationPanel.IsActive())
        {
            this.OnCancelCraft();
            return true;
        }

        return false;
    }

    void PlayCraftAnim()
    {
        // Input is blocked on the parent panel and here. The 0.5 s delayed call matches the tween
        // length, so OnCraftAnimEnd runs when the ingredients reach the centre.
        _witchPanel.blockInput = true;
        float timer = 0.5f;

        this._crafting = true;
        DOVirtual.DelayedCall(timer, () => this.OnCraftAnimEnd());
        MasterAudio.PlaySound("witch_crafting_enchantment");

        for (int i = 0; i < animationIngredients.Count; i++)
        {
            // Only slots that have a matching ingredient with a required item move.
            // SetUpdate(true) lets the tween ignore Unity's time scale.
            if(selectedRecipe.ingredients.Count > i && selectedRecipe.ingredients[i].GetRequiredItem() != null)
            {
                CraftAnimationIngredient ingredient = animationIngredients[i];
                ingredient.StopAnim();
                ingredient.transform.DOLocalMove(Vector3.zero, timer).SetUpdate(true).OnComplete(()=> ingredient.Hide());
            }
        }
    }

    void OnCraftAnimEnd()
    {
        // Clears the crafting slot, then crafts. The recipe list is refreshed so stock and unlock
        // changes show before the dialog closes.
        this.craftingSlot.Init(null);
        CraftItem(this.selectedRecipe);
        RefreshRecipes();
        DisableDialog();
        if(craftParticlesImage)
            craftParticlesImage.DOSprite(craftParticlesSprites, 16).SetSpeedBased();

        MasterAudio.PlaySound("witch_craft_potion");
        MasterAudio.PlaySound("shop_item_sold");

        if(selectedRecipe != null)
            craftedItem.Show(ItemDatabase.GetSprite(selectedRecipe.GetCraftedItem()));

        GUIManager.Instance.preventInputPropagation = true;
        this._crafting = false;
        _witchPanel.blockInput = false;
        // The crafted item icon and the ingredients stay visible for 1.5 s after input is
        // restored.
        DOVirtual.DelayedCall(1.5f, () => this.HideRecipeAnimationItems());
    }

    void SpawnRecipeAnimationItems()
    {
        for (int i = 0; i < animationIngredients.Count; i++)
        {
            if(selectedRecipe.ingredients.Count > i && selectedRecipe.ingredients[i].GetRequiredItem() != null)
            {
                // The icon is placed at a random point inside a circle of radius
                // _ingredientRadius; for example, a unit-circle point of (0.4, -0.2) becomes (20,
                // -10).
                animationIngredients[i].transform.localPosition = UnityEngine.Random.insideUnitCircle * _ingredientRadius;
                animationIngredients[i].Show(ItemDatabase.GetSprite(selectedRecipe.ingredients[i].GetRequiredItem()));
            }
            else
            {
                animationIngredients[i].Hide();
            }
        }
    }

    void HideRecipeAnimationItems()
    {
        this.craftedItem.Hide();

        for (int i = 0; i < animationIngredients.Count; i++)
        {
            animationIngredients[i].Hide();
        }
    }

    void DisableDialog() {
        // The panel hides after 0.1 s, while the icons, slot and selection reset at once.
        DOVirtual.DelayedCall(0.1f, this._shoperConfirmationPanel.Hide);
        HideRecipeAnimationItems();
        this._isCraftSlotSelected = false;
        this.craftingSlot.Init(null);

        if (this._lastSelectableBeforeCrafting != null)
        {
            EventSystem.current.SetSelectedGameObject(this._lastSelectableBeforeCrafting);
        }
    }

    void EnableAdviseDialog(int cost) { }

    void EnableSuccessfulCraftDialog(string name) {
        SpawnRecipeAnimationItems();
        this._isCraftSlotSelected = true;
        // Saves the current selection so DisableDialog can restore it when the dialog closes.
        this._lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        this._shoperConfirmationPanel.Show(this.I2KeySuccessful, true, new KeyValuePair<string, string>("ITEM_NAME", name));
        this._shoperConfirmationPanel.SetAcceptCallback(this.OnAcceptCraft);
        this._shoperConfirmationPanel.SetCancelCallback(this.OnCancelCraft);
    }

    void EnableUnsuccessfulCraftDialog () {
        if (this.selectedRecipe == null)
            return;

        this._lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        // Clears the UI selection while the failure message is showing; DisableDialog restores it.
        EventSystem.current.SetSelectedGameObject(null);

        float afternoonModifier = TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon ? Constants.GetFloat("witchAfternoonGoldModifier") : 1;
        // Picks the message in this order: with enough gold, it lists the missing ingredients'
        // display names joined by ", ". With enough ingredients but too little gold, it shows the
        // gold message. Otherwise it shows the combined message.
        if (this.selectedRecipe.hasEnoughGold(afternoonModifier)) {
            List<RecipeIngredient> ingredientsMissing = this.selectedRecipe.GetLackingIngredients();
            this._shoperConfirmationPanel.Show(I2KeyNotEnoughMaterials, false, new KeyValuePair<string, string>("ITEMS_LACKING", string.Join(", ", ingredientsMissing.ConvertAll<string>(x => x.GetRequiredItem().displayName).ToArray())) );
        }
        else if(selectedRecipe.hasEnoughIngredients())
        {
            this._shoperConfirmationPanel.Show(I2KeyNotEnoughGold, false);
        }
        else
        {
            this._shoperConfirmationPanel.Show(I2KeyNotEnoughMaterialsAndGold, false);
        }
    }

    /// <summary>
    /// Builds three parallel lists from the current collection, where the same index means the same
    /// recipe. The selector index is saved and reapplied so refreshing does not move the cursor.
    /// </summary>
    void RefreshRecipes()
    {
        List<ItemMaster> items = new List<ItemMaster>();
        List<bool> unlockedItems = new List<bool>();
        List<bool> seenItems = new List<bool>();
        for (int i = 0; i < _currentRecipeCollection.recipes.Count; i++)
        {
            Recipe r = _currentRecipeCollection.recipes[i];
            items.Add(r.GetCraftedItem());
            unlockedItems.Add(r.IsUnlocked());
            seenItems.Add(r.IsSeen());
        }

        int lastIndex = itemSelector.GetIndex();
        itemSelector.SetItems(items, unlockedItems, seenItems);
        itemSelector.SelectIndex(lastIndex);
    }

    void OnAcceptCraft()
    {
        this.PlayCraftAnim();
    }

    void OnCancelCraft()
    {
        this.HideRecipeAnimationItems();
        this.DisableDialog();
        GUIManager.Instance.preventInputPropagation = true;
    }

    void CraftItem(Recipe selectedRecipe)
    {
        float afternoonModifier = TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon ? Constants.GetFloat("witchAfternoonGoldModifier") : 1;
        // The cost is negated so addGold subtracts it. For example, a total cost of 200 with a
        // modifier of 1.5 gives -300, and the cast truncates any fraction toward zero. Analytics
        // receives the positive amount.
        int cost = (int)(-selectedRecipe.GetTotalCost() * afternoonModifier);        

        HeroMerchant.Instance.addGold(cost);

        for (int i = 0; i < selectedRecipe.ingredients.Count; i++)
        {
            RecipeIngredient recipeIngredient = selectedRecipe.ingredients[i];
            ShopManager.Instance.RemoveItems(recipeIngredient.GetRequiredItem(), recipeIngredient.quantity);
        }

        ItemStack stack = ItemStack.Create(selectedRecipe.GetCraftedItem(), 1);
        // If the inventory cannot take the stack, it is dropped at the hero's position instead.
        if (!HeroMerchant.Instance.heroMerchantInventory.TryAddItem(stack))
        {
            stack.Drop(HeroMerchant.Instance.transform.position, Vector3.down, 30f);
        }

        // A stack left with a quantity of 0 after being added is destroyed, since its contents now
        // live in the inventory.
        if (stack.Quantity == 0)
        {
            Destroy(stack.gameObject);
        }

        MoonlighterAnalytics.WitchCraftItemLogEvent(stack.master.name, -cost);
    }

    void ItemSelector_OnSelectedSlotChange(int index, InventorySlotGUI slot)
    {
        _currentSelectedSlot = slot;
        // Selecting a slot clears its exclamation marker.
        slot.DisableExclamation();
    }

    void ItemSelector_OnSelectedIndexChange(int recipeIndex)
    {
        float afternoonModifier = TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon ? Constants.GetFloat("witchAfternoonGoldModifier") : 1;
        // An index past the end of the recipe list leaves no recipe selected and crafting
        // disabled. An unlocked recipe is marked as seen both in its data and in the selector.
        if (recipeIndex < _currentRecipeCollection.recipes.Count)
        {
            _recipeCollectionIndex = recipeIndex;
            selectedRecipe = _currentRecipeCollection.recipes[recipeIndex];
            if (selectedRecipe.IsUnlocked())
            {
                selectedRecipe.MarkAsSeen();
                itemSelector.MarkCurrentAsSeen();
            }
            _canCraft = selectedRecipe.CanCraft(afternoonModifier);
        }
        else
        {
            selectedRecipe = null;
            _canCraft = false;
        }
        {
            // The details panel also receives a null recipe when the index is past the list.
            this.buyDetailsPanel.DetailRecipe(selectedRecipe, afternoonModifier);
        }
        if (selectedRecipe != null) {
            // The wishlist button and its text fade to half opacity for locked recipes and recipes
            // without ingredients, matching the cases X refuses. The label offers removal when the
            // crafted item is already wishlisted.
            this.buttonWishlist.DOFade((this.selectedRecipe.IsUnlocked() && this.selectedRecipe.ingredients.Count != 0) ? 1 : 0.5f, 0.3f);
            (this.localizeWishlistButtonText.mTarget as Text).DOFade((this.selectedRecipe.IsUnlocked() && this.selectedRecipe.ingredients.Count != 0) ? 1 : 0.5f, 0.3f);
            this.localizeWishlistButtonText.SetTerm(HeroMerchant.Instance.wishlistManager.ContainsRecipeFor(selectedRecipe.GetCraftedItem()) 
                ? I2KeyRemoveFromWishlist 
                : I2KeyAddToWishlist);
        }
    }
}
