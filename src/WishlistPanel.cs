/*
 * Shows the hero's wishlist in a fixed set of notebook slots, with minItemIndex as the wishlist
 * index under the first slot and itemIndex as the selected entry. Selecting a slot fills the
 * ingredient rows with required and owned counts, and localizes the title with the selected item's
 * name through GetParameterValue. Moving past the first or last slot scrolls the window by one,
 * while the right stick repeats whole-page jumps. X removes the selected entry and redraws the
 * slots. Enable sets _wishlistManager and pauses the game, and Disable undoes both, so the other
 * methods assume Enable has run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.EventSystems;
using System;
using DG.Tweening;
using I2.Loc;

public class WishlistPanel : SideInventoryPanelContainer, ILocalizationParamsManager
{
    [Header("Wishlist")]
    [Header("  -References")]
    public List<NotebookSlotGUI> wishlistSlots;

    [Space]
    public List<IngredientDetail> ingredientDetails;

    [Space]
    public Text labelPage;

    public Localize localizeIngredientTitle;
    public Image imageItemDescription;

    [Space]
    public RichTextColorTable colorTable;

    public SpriteAnimation upStick;
    public SpriteAnimation downStick;
    public Sprite spriteTick;
    public Sprite spriteCross;

    [Space]
    public Graphic buttonWishlist;
    public Graphic textWishlist;

    /// <summary>
    /// Wishlist index shown in the first slot; every slot shows minItemIndex plus its own slot
    /// index.
    /// </summary>
    int minItemIndex = 0;
    /// <summary>
    /// Absolute wishlist index of the selected entry, shared by the details, ITEM_NAME, removal and
    /// paging.
    /// </summary>
    int itemIndex = 0;

    int maxPages = 0;

    /// <summary>
    /// One row of the ingredient panel, filled by DetailItem from one recipe ingredient.
    /// </summary>
    [System.Serializable]
    public class IngredientDetail
    {
        public GameObject gameObjectIngredient;
        public Image imageItem;
        public Text textRequired;
        public Text textOwned;
        public Image imageStatus;
    }

    WishlistManager _wishlistManager;
    protected override void Awake()
    {
        base.Awake();

        // Moving up from the top slot scrolls the window back by one entry.
        SelectableEvents selectableEvents = wishlistSlots[0].GetOrAddComponent<SelectableEvents>();
        selectableEvents.OnMoveEvent += (dir) =>
        {
            if (dir.y > 0f)
                MoveIndexUp();
        };

        // Moving down from the bottom slot scrolls forward only while that slot holds an item.
        selectableEvents = wishlistSlots.Last().GetOrAddComponent<SelectableEvents>();
        selectableEvents.OnMoveEvent += (dir) =>
        {
            if (dir.y < 0f)
            {
                if (wishlistSlots.Last().item != null)
                    MoveIndexDown();
            }
        };

        // The title's localize callback calls ApplyColorTable by name after each translation,
        // rewriting the text through colorTable.
        localizeIngredientTitle.LocalizeCallBack.Target = this;
        localizeIngredientTitle.LocalizeCallBack.MethodName = "ApplyColorTable";

    }

    void ApplyColorTable()
    {
        Localize.MainTranslation = colorTable.CheckTable(Localize.MainTranslation);
    }

    public override void Enable()
    {
        _wishlistManager = HeroMerchant.Instance.wishlistManager;

        // Ceiling division: 7 entries in 5 slots gives 1 + 1 = 2 pages.
        maxPages = (_wishlistManager.Count / wishlistSlots.Count) + (_wishlistManager.Count % wishlistSlots.Count == 0 ? 0 : 1);

        minItemIndex = 0;
        InitSlots(0);
        // Registering makes GetParameterValue supply the title's parameters; Disable removes it
        // again.
        LocalizationManager.ParamManagers.Add(this);
        base.Enable();
        GameManager.Instance.PauseGame(0f);
    }

    public override void Disable()
    {
        LocalizationManager.ParamManagers.Remove(this);
        base.Disable();

        // Unpauses only when the game is still paused.
        if (GameManager.Instance.isGamePaused)
            GameManager.Instance.UnpauseGame();
    }

    /// <summary>
    /// Fills slot i with wishlist entry minIndex + i; slots past the end get a null item but keep
    /// their 1-based number. It then chains the slots vertically with no wrap, so moving past
    /// either end is left to the handlers set in Awake.
    /// </summary>
    void InitSlots(int minIndex)
    {
        for (int i = 0; i < wishlistSlots.Count; i++)
        {
            wishlistSlots[i].slotIndex = i;
            int currentItemIndex = i + minIndex;

            ItemMaster itemMaster = null;
            if (_wishlistManager.Count > currentItemIndex)
            {
                var kvp = _wishlistManager[currentItemIndex];
                itemMaster = kvp.Key;
                CultureManager.CultureInfo info = CultureManager.Instance.GetCultureInfo(itemMaster.culture);
                wishlistSlots[i].unlocked = true;
                // The shown number is 1-based: entry 0 is labelled 1.
                wishlistSlots[i].SetItem(itemMaster, currentItemIndex + 1);
            }
            else
            {
                wishlistSlots[i].SetItem(null, currentItemIndex+1);
            }

            Navigation selectableNav = wishlistSlots[i].GetComponent<Selectable>().navigation;
            if (i == 0)
            {
                selectableNav.selectOnUp = null;
            }
            else
            {
                selectableNav.selectOnUp = wishlistSlots[i - 1].GetComponent<Selectable>();
            }

            if (i + 1 == wishlistSlots.Count)
            {
                selectableNav.selectOnDown = null;
            }
            else
            {
                selectableNav.selectOnDown = wishlistSlots[i + 1].GetComponent<Selectable>();
            }
            // Navigation is a struct, so the edited copy must be assigned back to take effect.
            wishlistSlots[i].GetComponent<Selectable>().navigation = selectableNav;

        }
        UpdatePage();
    }

    void UpdatePage()
    {
        // The page follows itemIndex, not minItemIndex: with 5 slots, itemIndex 7 gives 7 / 5 = 1,
        // shown as "2/…". With an empty wishlist maxPages is 0, Clamp yields -1 and the label
        // reads "0/0".
        maxPages = (_wishlistManager.Count / wishlistSlots.Count) + (_wishlistManager.Count % wishlistSlots.Count > 0 ? 1 : 0);
        int page = Mathf.Clamp(Mathf.FloorToInt(itemIndex / wishlistSlots.Count), 0, maxPages - 1);
        labelPage.text = (page + 1) + "/" + maxPages;
    }

    protected override void OnInventorySlotSelected(InventorySlotGUI obj)
    {
        base.OnInventorySlotSelected(obj);

        NotebookSlotGUI craftingSlot = obj as NotebookSlotGUI;
        if (craftingSlot)
        {
            // Turns the slot position into an absolute wishlist index by adding the window offset.
            this.itemIndex = craftingSlot.slotIndex + minItemIndex;
            // Relocalizes the title so ITEM_NAME reflects the newly selected entry.
            localizeIngredientTitle.OnLocalize(false);
            DetailItem(this.itemIndex);
        }
    }
    /// <summary>
    /// Deselection does nothing, so the last selected entry's details stay shown.
    /// </summary>
    protected override void OnInventorySlotDeselected(InventorySlotGUI obj)
    {
    }

    public void DetailItem(int itemIndex)
    {
        // Clears and hides every row first, so an out-of-range index leaves the panel empty and
        // rows beyond the recipe's ingredient count stay hidden.
        imageItemDescription.overrideSprite = null;

        //disable all
        for (int i = 0; i < ingredientDetails.Count; i++)
        {
            var detail = ingredientDetails[i];
            detail.imageItem.overrideSprite = null;
            detail.textRequired.text = "-";
            detail.textOwned.text = "-";
            detail.imageStatus.overrideSprite = null;
            detail.gameObjectIngredient.SetActive(false);

        }

        // The wishlist button dims to half and returns to full only once a valid entry has been
        // detailed.
        buttonWishlist.DOFade(.5f, 0.2f);
        textWishlist.DOFade(.5f, 0.2f);

        if (itemIndex < 0 || itemIndex >= _wishlistManager.Count)
            return;
        
        var kvp = _wishlistManager[itemIndex];
        ItemMaster itemMaster = kvp.Key;
        imageItemDescription.overrideSprite = ItemDatabase.GetSprite(itemMaster);

        // Ingredients beyond the number of ingredientDetails rows are not shown.
        List<RecipeIngredient> ingredients = _wishlistManager[itemIndex].Value;
    
        for (int i = 0; i < ingredientDetails.Count; i++)
        {
            var detail = ingredientDetails[i];
            bool hasValue = i < ingredients.Count;
            if (hasValue)
            {
                detail.gameObjectIngredient.SetActive(true);
                var ingredient = ingredients[i];
                ItemMaster input = ingredient.GetRequiredItem();
                detail.imageItem.overrideSprite = ItemDatabase.GetSprite(input);
                
                bool isDiscovered = CultureManager.Instance.IsItemDiscovered(input);
                // Undiscovered ingredients draw as a faint silhouette, since black times 0.2 gives
                // colour (0, 0, 0, 0.2).
                detail.imageItem.color = isDiscovered ? Color.white : Color.black *0.2f;
                
                int required = ingredient.quantity;

                // Owned counts come from the save; 3 owned against 2 required shows the tick, 1
                // owned shows the cross.
                int owned = ShopManager.GetItemCountFromSave(input);
                detail.textRequired.text = required.ToString("N0");
                detail.textOwned.text = owned.ToString("N0");
                detail.imageStatus.overrideSprite = owned >= required ? spriteTick : spriteCross;
            }
        }

        localizeIngredientTitle.OnLocalize(false);
        buttonWishlist.DOFade(1f, 0.2f);
        textWishlist.DOFade(1f, 0.2f);

    }

    /// <summary>
    /// ITEM_NAME yields the selected entry's display name, or "-" once itemIndex is past the end;
    /// any other parameter yields an empty string.
    /// </summary>
    public string GetParameterValue(string Param)
    {

        if (Param == "ITEM_NAME")
        {
            if (itemIndex < _wishlistManager.Count)
            {
                var kvp = _wishlistManager[itemIndex];
                return kvp.Key.displayName;
            }
            else
            {
                return "-";
            }
        }
        return string.Empty;

    }

    /// <summary>
    /// Returns true whenever the base handles the press, even if nothing was removed.
    /// </summary>
    public override bool OnXButtonPressed()
    {
        if (base.OnXButtonPressed())
        {
            if (itemIndex < _wishlistManager.Count)
            {

                _wishlistManager.Remove(itemIndex);
                // If the removed entry sat in the top slot, the window and selection both step
                // back one: minItemIndex 5 and itemIndex 5 become 4. Otherwise itemIndex keeps its
                // value and points at whatever the manager now holds there.
                if (itemIndex == minItemIndex)
                {
                    minItemIndex = Mathf.Max(0, minItemIndex - 1);
                    itemIndex = minItemIndex;
                }

                InitSlots(minItemIndex);
                DetailItem(itemIndex);
                UpdatePage();
            }

            return true;
        }
        return false;
    }


    /// <summary>
    /// Beyond ±0.5 on y the stick repeats a page move at once and then every 0.5 s. The opposite
    /// repeat is cancelled first, and the IsInvoking check keeps a held stick from restarting the
    /// timer on each call. Inside the dead zone both stop.
    /// </summary>
    public override bool OnRightStickMove(Vector2 lastValue)
    {
        if (base.OnRightStickMove(lastValue))
        {
            if (lastValue.y < -.5f)
            {
                CancelInvoke(nameof(MovePageUp));
                if (!IsInvoking(nameof(MovePageDown)))
                    InvokeRepeating(nameof(MovePageDown), 0f, 0.5f);
            }
            else if (lastValue.y > .5f)
            {
                CancelInvoke(nameof(MovePageDown));
                if (!IsInvoking(nameof(MovePageUp)))
                    InvokeRepeating(nameof(MovePageUp), 0f, 0.5f);
            }
            else
            {
                CancelInvoke(nameof(MovePageUp));
                CancelInvoke(nameof(MovePageDown));
            }
            return true;
        }
        return false;
    }

    void MoveIndexDown()
    {
        int totalItems = _wishlistManager.Count;
        // Caps the window so the last slot shows the last entry: 12 entries in 5 slots allow at
        // most minItemIndex 7.
        minItemIndex = Mathf.Min(minItemIndex + 1, totalItems - wishlistSlots.Count);
        InitSlots(minItemIndex);
        // Clearing first makes the reselection of the same slot register as a new selection, so
        // the slot's selection handling runs for the item now under it.
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(wishlistSlots.Last().gameObject);
        UpdatePage();
    }
    void MoveIndexUp()
    {
        minItemIndex = Mathf.Max(minItemIndex - 1, 0);
        InitSlots(minItemIndex);
        EventSystem.current.SetSelectedGameObject(null);

        EventSystem.current.SetSelectedGameObject(wishlistSlots[0].gameObject);
        UpdatePage();
    }

    void MovePageUp()
    {
        // The current page comes from itemIndex: with 5 slots, itemIndex 7 is page 1, so paging up
        // moves to page 0 and minItemIndex 0.
        int page = Mathf.FloorToInt(itemIndex / wishlistSlots.Count);

        if (page - 1 > -1)
            page -= 1;

        minItemIndex = (page) * wishlistSlots.Count;

        InitSlots(minItemIndex);
        EventSystem.current.SetSelectedGameObject(null);

        EventSystem.current.SetSelectedGameObject(wishlistSlots[0].gameObject);
        UpdatePage();
    }
    void MovePageDown()
    {
        int page = Mathf.FloorToInt(itemIndex / wishlistSlots.Count);

        // Stays on the last page instead of moving past it.
        if (page+1 < maxPages)
            page += 1;

        minItemIndex = (page) * wishlistSlots.Count;
        InitSlots(minItemIndex);
        EventSystem.current.SetSelectedGameObject(null);

        EventSystem.current.SetSelectedGameObject(wishlistSlots[0].gameObject);
        UpdatePage();
    }

}
