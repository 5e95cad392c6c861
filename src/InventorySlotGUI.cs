/*
 * Drives one inventory slot's visuals and a pick-and-swap flow shared by all slots. SetItemStack
 * turns an ItemStack into visuals by calling SetItem (sprite, count, blocked and affected
 * overlays), then SetEffect (effect icon, outline, direction arrows), then SetWeaponEffect. Select
 * and deselect events from SelectableEvents drive the selector highlight, a delayed effect tooltip
 * and a hint dialog for consumables. Static fields hold at most one pick in progress. PickOrSwap
 * and PickItem move items into swapItem and record swapOrigin, _SwapItems places or stacks that
 * held item into a target slot, and CancelSwap returns what is left. The selector and tooltip
 * objects are shared by every slot and created lazily; the picking paths call CheckReferences
 * before using them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using EvsaLin.Languages.I2;
using DarkTonic.MasterAudio;

public class InventorySlotGUI : MonoBehaviour
{
    #region Static

    /// <summary>
    /// Floating indicator that follows the picked item. CheckReferences creates it once from a
    /// Resources prefab, and MoveSelectorTo reparents it to whichever slot is current.
    /// </summary>
    public static GameObject 
        selector { get; private set; }
    /// <summary>
    /// Effect tooltip shared by all slots. It is created together with the selector, filled and
    /// shown by ShowEffectTooltip, and deactivated by HideTooltip.
    /// </summary>
    public static GameObject
        tooltip { get; private set; }

    /// <summary>
    /// Punch-scale tween on the selector. It is kept so that a repeated pick restarts it instead of
    /// stacking a new tween, and its OnKill callback sets it back to null.
    /// </summary>
    public static Tweener selectorTweener;

    // Keep here the origin of the swap
    public static InventorySlotGUI swapOrigin;
    // Contains the item taken from a origin slot to be swapped
    public static ItemStack swapItem;

    // Event invoked on slot selected (single value for all slots)
    public static Action<InventorySlotGUI> OnSlotSelected;
    // Event invoked on slot deselected (single value for all slots)
    public static Action<InventorySlotGUI> OnSlotDeselected;

    #endregion

    /// <summary>
    /// itemStack can be null while item and quantity still describe what is drawn. SetItemStack
    /// writes itemStack, and SetItem writes item and quantity.
    /// </summary>
    [Header("-Inventory Slot GUI")]
    [Header("In-Game References")]
    public ItemStack itemStack;
    /// <summary>
    /// Master last passed to SetItem. It is null when the slot shows nothing; DropItem also clears
    /// it.
    /// </summary>
    public ItemMaster item;
    /// <summary>
    /// Count last passed to SetItem. The text is blank when the count is 0 or less, and _Show hides
    /// it unless the count is above 1.
    /// </summary>
    public int quantity;
    /// <summary>
    /// Set only by SetEffect. While it is non-null, selecting the slot schedules the tooltip and
    /// AnimateAffectArrows pulses the effect icon.
    /// </summary>
    public Effect effect;

    /// <summary>
    /// Written by SetInventorySlotIndex and used as the key into the hero inventory.
    /// </summary>
    [Header("Per Panel References")]
    public int slotIndex;
    /// <summary>
    /// Backing slot in the hero inventory. While it is null, the blocked and affected visuals stay
    /// off, and UpdateItem falls back to itemStack or to the bare item and quantity.
    /// </summary>
    private InventorySlot _inventorySlot;

    /// <summary>
    /// All of these images are built or found by GetReferences under fixed child names, and most
    /// visual methods expect them to be assigned.
    /// </summary>
    [Header("Inner References")]
    public Image imageItem;
    public Text textQuantity;
    public Image imageWishlisted;
    public Image imageOutline;
    public Image imageEffect;
    public Image imageWeaponEffect;
    public Image imageSelector;
    public Image imageBlocked;
    public Image imageExclamation;

    /// <summary>
    /// Cache filled lazily by the RectTransform property.
    /// </summary>
    private RectTransform _rectTransform;
    /// <summary>
    /// Self-rescheduling one-second call that keeps AnimateAffectArrows repeating; OnDisable kills
    /// it.
    /// </summary>
    private Tween _animateArrowsTween;
    /// <summary>
    /// Delayed call that opens the effect tooltip after selection. Deselection, a null effect and
    /// HideTooltip all kill it.
    /// </summary>
    private Tween _showTooltipTween;
    /// <summary>
    /// Repeating 0.1 s call that resizes the tooltip particles. Each completion callback compares
    /// against its own tween, so an older call finishing cannot clear a newer one.
    /// </summary>
    private Tween _refreshTooltipParticlesTween;

    /// <summary>
    /// Holds eight arrow children, where child i stands for the Direction value 1 &lt;&lt; i. That
    /// index-to-flag mapping is used by GetReferences, SetEffect and AnimateAffectArrows.
    /// </summary>
    public Transform transformAffectParent;
    /// <summary>
    /// Single tween on the selector image, shared by the select punch and the wrong-move shake.
    /// Each of them sets it back to null when it ends, so only one can run at a time.
    /// </summary>
    public Tweener targetGraphicTweener;
    /// <summary>
    /// Taken from the shared tooltip every time ShowEffectTooltip runs, then moved and resized by
    /// RefreshTooltipParticles.
    /// </summary>
    private ParticleSystem tooltipParticles;

    /// <summary>
    /// Returned by CanPickItem; when false, _PickItem does nothing for this slot.
    /// </summary>
    public bool canPick = true;

    #region GenerateSlot Prefab

    /// <summary>
    /// Editor context-menu step that builds or repairs the slot's hierarchy. It removes the root
    /// Image, turns off Button transitions, finds or creates each named child with its rect and
    /// default sprite from data, and tops up the eight arrow images. It finishes by fixing the draw
    /// order. GetOrAddChild finds existing children by name, so running it again reuses them. data
    /// must be assigned first.
    /// </summary>
    [ContextMenu("GetReferences")]
    public virtual void GetReferences()
    {
        // get image, we dont need it, we going to create a image outline apart
        imageOutline = gameObject.GetComponent<Image>();

        // destroy image outline
        if (imageOutline) { DestroyImmediate(imageOutline); }

        // should be not use anymore. but need to clean
        Button b = gameObject.GetComponent<Button>();
        // The Button stays, but its transition is set to None. Only a sprite-swap target graphic
        // has its GameObject destroyed; other transitions leave the graphic in place.
        if (b)
        {
            if (b.targetGraphic && b.transition == Selectable.Transition.SpriteSwap)
            {
                DestroyImmediate(b.targetGraphic.gameObject);
            }
            b.transition = Button.Transition.None;
        }

        Transform child;
        // Anchor shorthands. doubleOne is the top-right corner, right (1,0) is the bottom-right
        // corner, bottomMid is the bottom centre and mid is the centre.
        Vector2 doubleOne = Vector2.one;
        Vector2 doubleZero = Vector2.zero;
        Vector2 right = Vector2.right;
        Vector2 bottomMid = new Vector2(0.5f, 0);
        Vector2 mid = new Vector2(0.5f, 0.5f);
        RectTransform parentRect = transform as RectTransform;

        child = GetOrAddChild("Effect");
        imageEffect = child.GetOrAddComponent<Image>();
        // Effect icon anchored at the top-right corner, pulled 5 units inward on both axes, 16x16.
        SetRect(imageEffect.rectTransform, doubleOne, doubleOne, new Vector2(-5, -5), new Vector2(16, 16));
        imageEffect.sprite = data.spriteEmpty;

        child = GetOrAddChild("WeaponEffect");
        imageWeaponEffect = child.GetOrAddComponent<Image>();
        // Weapon effect anchored at the bottom-right corner, offset (-7, 7) so it sits inside the
        // slot, 16x16.
        SetRect(imageWeaponEffect.rectTransform, right, right, new Vector2(-7, 7), new Vector2(16, 16));
        imageWeaponEffect.sprite = data.spriteEmpty;

        child = GetOrAddChild("Item");
        imageItem = child.GetOrAddComponent<Image>();
        // The item image is centred and copies the slot's own size.
        SetRect(imageItem.rectTransform, mid, mid, Vector2.zero, parentRect.sizeDelta);
        imageItem.sprite = data.spriteEmpty;

        child = GetOrAddChild("Quantity");
        textQuantity = child.GetOrAddComponent<Text>();
        // The six-argument overload also moves the pivot to the bottom centre, so the text box's
        // bottom edge sits on the slot's bottom edge.
        SetRect(textQuantity.rectTransform, bottomMid, bottomMid, bottomMid, new Vector2(-1.3f, -2), new Vector2(30, 16));
        textQuantity.font = data.fontBig;
        textQuantity.fontSize = 16;
        textQuantity.alignment = TextAnchor.MiddleRight;
        textQuantity.color = new Color32(50, 50, 50, 255);

        child = GetOrAddChild("Exclamation");
        imageExclamation = child.GetOrAddComponent<Image>();
        imageExclamation.sprite = data.spriteExcalamation;
        // SetNativeSize runs before SetRect because the four-argument overload leaves sizeDelta
        // alone, so the sprite keeps its own size.
        imageExclamation.SetNativeSize();
        SetRect(imageExclamation.rectTransform, mid, mid, new Vector2(-10, 10));
        imageExclamation.enabled = false;

        child = GetOrAddChild("Selector");
        imageSelector = child.GetOrAddComponent<Image>();
        // Selector and Outline share one centred 34x34 box, which PlaySelectedAnimation uses as
        // its reference size.
        SetRect(imageSelector.rectTransform, mid, mid, mid, doubleZero, new Vector2(34, 34));
        imageSelector.sprite = data.spriteEmpty;

        child = GetOrAddChild("Blocked");
        imageBlocked = child.GetOrAddComponent<Image>();
        SetRect(imageBlocked.rectTransform, mid, mid, mid, doubleZero, parentRect.sizeDelta);
        imageBlocked.sprite = data.spriteEmpty;

        child = GetOrAddChild("Outline");
        imageOutline = child.GetOrAddComponent<Image>();
        SetRect(imageOutline.rectTransform, mid, mid, mid, doubleZero, new Vector2(34, 34));
        imageOutline.sprite = data.spriteOutline;

        child = GetOrAddChild("Wishlishted");
        imageWishlisted = child.GetOrAddComponent<Image>();
        imageWishlisted.sprite = data.spriteIngredientOfWishlist;
        imageWishlisted.SetNativeSize();
        SetRect(imageWishlisted.rectTransform, mid, mid, new Vector2(-10, 10));
        // Stays disabled until SetItem finds that the master is a wishlist ingredient.
        imageWishlisted.enabled = false;

        // - - - - - - - - - - - - - - - - 

        // Create atleast all childs
        transformAffectParent = GetOrAddChild("Affect");
        // Only missing children are added. For example, with 5 existing children, three more are
        // created to reach eight; children past the eighth are left as they are.
        if (transformAffectParent.childCount < 8)
        {
            for (int i = transformAffectParent.childCount; i < 8; i++)
            {
                transformAffectParent.gameObject.AddRectChild("", true).AddComponent<Image>();
            }
        }

        // add all child components (if they dont)
        for (int i = 0; i < 8; i++)
        {
            // The switch names and styles child i by the flag 1 << i. Three sprites cover all
            // eight directions through negative scale: BottomLeft reuses the diagonal sprite
            // flipped on both axes, and Left flips the right sprite on x.
            RectTransform child2 = transformAffectParent.GetChild(i) as RectTransform;
            Image image = child2.GetComponent<Image>();
            switch ((InventorySlotAction.Direction)(1 << i))
            {
                case InventorySlotAction.Direction.Top: // top dir
                    child2.name = "Top";
                    image.sprite = data.spriteAffectUp;
                    break;

                case InventorySlotAction.Direction.TopRight: // top-right
                    child2.name = "TopRight";
                    image.sprite = data.spriteAffectDiagonal;
                    break;

                case InventorySlotAction.Direction.Right: // right
                    child2.name = "Right";
                    image.sprite = data.spriteAffectRight;
                    break;

                case InventorySlotAction.Direction.BottomRight: // bottom-right
                    child2.name = "BottomRight";
                    image.sprite = data.spriteAffectDiagonal;
                    child2.localScale = new Vector3(1, -1, 1);
                    break;

                case InventorySlotAction.Direction.Bottom: // bottom
                    child2.name = "Bottom";
                    image.sprite = data.spriteAffectUp;
                    child2.localScale = new Vector3(1, -1, 1);
                    break;

                case InventorySlotAction.Direction.BottomLeft: // bottom-left
                    child2.name = "BottomLeft";
                    image.sprite = data.spriteAffectDiagonal;
                    child2.localScale = new Vector3(-1, -1, 1);
                    break;

                case InventorySlotAction.Direction.Left: // left
                    child2.name = "Left";
                    image.sprite = data.spriteAffectRight;
                    child2.localScale = new Vector3(-1, 1, 1);
                    break;

                case InventorySlotAction.Direction.TopLeft: // top-left
                    child2.name = "TopLeft";
                    image.sprite = data.spriteAffectDiagonal;
                    child2.localScale = new Vector3(-1, 1, 1);
                    break;
            }

            // Every arrow ends white, at native size and inactive; SetEffect later switches on
            // only the directions an effect affects.
            image.SetNativeSize();
            image.color = Color.white;
            child2.gameObject.SetActive(false);
        }

        // Each SetAsLastSibling moves that child to the end of the list, so this sequence sets the
        // draw order: Item is drawn first, and Exclamation, listed last, is drawn on top.
        imageItem.rectTransform.SetAsLastSibling();
        if (textQuantity)
        {
            textQuantity.rectTransform.SetAsLastSibling();
        }
        imageBlocked.rectTransform.SetAsLastSibling();
        imageWeaponEffect.rectTransform.SetAsLastSibling();
        imageOutline.rectTransform.SetAsLastSibling();
        imageEffect.rectTransform.SetAsLastSibling();
        transformAffectParent.SetAsLastSibling();
        imageSelector.rectTransform.SetAsLastSibling();
        imageWishlisted.rectTransform.SetAsLastSibling();
        imageExclamation.rectTransform.SetAsLastSibling();
    }

    /// <summary>
    /// Three SetRect overloads: this one keeps both size and pivot, the next also sets sizeDelta,
    /// and the six-argument one also sets the pivot.
    /// </summary>
    protected static void SetRect(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, Vector2 anchorPos)
    {
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.anchoredPosition = anchorPos;
    }

    protected static void SetRect(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, Vector2 anchorPos, Vector2 size)
    {
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.anchoredPosition = anchorPos;
        rect.sizeDelta = size;
    }

    protected static void SetRect(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 anchorPos, Vector2 size)
    {
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.pivot = pivot;
        rect.anchoredPosition = anchorPos;
        rect.sizeDelta = size;
    }

    /// <summary>
    /// Returns the direct child with this name, or creates a new GameObject under this transform if
    /// none exists, so repeated calls never duplicate a child.
    /// </summary>
    protected Transform GetOrAddChild(string name)
    {
        Transform child = transform.Find(name);
        if (child == null)
        {
            GameObject newChild = new GameObject(name);
            child = newChild.transform;
            child.parent = transform;
            child.Reset();
        }

        return child;
    }

    #endregion

    public void DisableExclamation()
    {
        imageExclamation.enabled = false;
    }

    /// <summary>
    /// Makes sure a SelectableEvents component exists and routes its select and deselect events
    /// into this slot's handlers, which drive the selector, the tooltips and the static events.
    /// </summary>
    protected virtual void Awake()
    {
        SelectableEvents ev = GetComponent<SelectableEvents>();
        if (ev == null)
        {
            ev = gameObject.AddComponent<SelectableEvents>();
        }
        ev.OnSelectEvent += _OnSlotSelected;
        ev.OnDeselectEvent += _OnSlotDeselected;
    }

    /// <summary>
    /// The shared selector is hidden wherever it is currently parented. The tooltip is hidden, the
    /// arrow loop is killed with completion, and the outline fade is killed without completing and
    /// then cleared.
    /// </summary>
    private void OnDisable()
    {
        if (selector != null)
        {
            selector.gameObject.SetActive(false);
        }
        if (tooltip != null)
        {
            HideTooltip();
        }
        if (_animateArrowsTween != null)
        {
            _animateArrowsTween.Kill(true);
        }
        if (_outlineTween != null)
        {
            _outlineTween.Kill(false);
        }
        _outlineTween = null;
    }

    /// <summary>
    /// Set the Inventory slot with the inventory
    /// </summary>
    public virtual void SetInventorySlotIndex(int index)
    {
        // Without a HeroMerchant instance, _inventorySlot is not reassigned and keeps any earlier
        // value, which is what the refresh below then uses.
        slotIndex = index;

        if (HeroMerchant.Instance)
        {
            _inventorySlot = HeroMerchant.Instance.heroMerchantInventory.GetInventorySlot(index);
        }
        if (_inventorySlot != null)
        {
            SetItemStack(_inventorySlot.item, true);
        }
    }

    // change the slot to representate the item and the amount
    public virtual bool SetItem(ItemMaster master, int howMany = 0, bool forInitialize = false)
    {
        // The blocked overlay and the affected outline are refreshed from the backing slot before
        // the master is looked at, so they update even for an empty slot. A slot that is not
        // affected also stops its outline fade.
        if (imageBlocked)
        {
            imageBlocked.overrideSprite = _inventorySlot != null && _inventorySlot.isBlocked ? data.spriteBlocked : null;
        }

        if (imageOutline)
        {
            if (_inventorySlot != null && _inventorySlot.isAffected)
            {
                imageOutline.overrideSprite = data.spriteOutlineAffected;
                imageOutline.color = data.colorEffect;
            }
            else
            {
                imageOutline.overrideSprite = null;
                imageOutline.color = Color.white;

                if (_outlineTween != null)
                {
                    _outlineTween.Kill(true);
                }
                _outlineTween = null;
            }
        }

        // Override sprites are cleared first so that an empty slot falls back to the base sprite
        // set in GetReferences.
        imageItem.overrideSprite = null;
        if (imageEffect) { imageEffect.overrideSprite = null; }

        // A null master hides the item, count, effect icon and arrows through _Show(false), and
        // clears item, quantity and both badges.
        if (master == null)
        {
            _Show(false);
            item = null;
            quantity = 0;

            if (imageWishlisted)
            {
                imageWishlisted.enabled = false;
            }
            if (imageExclamation)
            {
                imageExclamation.enabled = false;
            }
        }
        else
        {
            item = master;
            quantity = howMany;
            // The wishlist badge is only updated when a HeroMerchant exists; otherwise it keeps
            // its previous state.
            if (HeroMerchant.Instance && imageWishlisted)
            {
                WishlistManager wl = HeroMerchant.Instance.wishlistManager;
                imageWishlisted.enabled = wl.IsIngredient(master);
            }

            if (imageItem == null)
                Debug.LogError("imageitem is null");
            if (imageItem.overrideSprite == null)
                Debug.LogError("imageitem.override is null");
            if(item == null)
                Debug.LogError("item is null");

            Sprite sprite = ItemDatabase.GetSprite(item);
            if(sprite == null)
                Debug.LogError("ItemDatabase.GetSprite(item) is null");
            imageItem.overrideSprite = sprite;

            if (textQuantity != null)
            {
                // "N0" adds group separators and no decimals, so 1234 shows as "1,234" in an
                // English culture.
                textQuantity.text = quantity <= 0 ? string.Empty : quantity.ToString("N0");
            }
            _Show(true);
        }
        // Both branches return true; SetItemStack passes this value on to its caller.
        return true;
    }

    [Header("Inventory Slot GUI Data")]
    public InventorySlotGUIData data;

    /// <summary>
    /// Fade loop on the outline of an affected slot, created by AnimateAffectArrows and killed when
    /// the slot stops being affected.
    /// </summary>
    Tween _outlineTween;

    /// <summary>
    /// Plays one pulse and then schedules itself again one second later, so it repeats until
    /// _animateArrowsTween is killed. The shared TweenParams make every move relative and run it
    /// twice as a yoyo, so each element goes out and comes back.
    /// </summary>
    public void AnimateAffectArrows()
    {
        TweenParams.Params.Clear();
        TweenParams.Params.SetRelative(true).SetLoops(2, LoopType.Yoyo);
        // Each arrow and effect move lasts 0.1 s each way. The outline fade waits 0.2 s and then
        // runs (1 - 0.2) * 0.5 = 0.4 s per loop, two loops in total, so it ends at 1.0 s, just as
        // the next pulse starts.
        float outlineDelay = 0.1f;

        //animate outline
        if (_inventorySlot != null && _inventorySlot.isAffected)
        {
            Color c = imageOutline.color;
            c.a = 0;
            imageOutline.color = c;
            if (_outlineTween != null)
            {
                _outlineTween.Kill(true);
            }
            _outlineTween = imageOutline.DOFade(1, (1 - outlineDelay * 2) * 0.5f).SetDelay(outlineDelay * 2).SetLoops(2, LoopType.Yoyo);
        }

        //animate effect
        if (effect)
        {
            imageEffect.rectTransform.DOSizeDelta(new Vector2(2f, 2f), outlineDelay, false).SetAs(TweenParams.Params).SetDelay(outlineDelay * 2);
        }

        //animate arrows
        for (int i = 0; i < transformAffectParent.childCount; i++)
        {
            RectTransform rt = transformAffectParent.GetChild(i) as RectTransform;
            // Only arrows that SetEffect activated move. Each one shifts 2 units against its named
            // direction and back; for example, Top moves -2 on y, and TopLeft moves +2 on x and -2
            // on y.
            if (rt.gameObject.activeInHierarchy)
            {
                switch ((InventorySlotAction.Direction)(1 << i))
                {
                    case InventorySlotAction.Direction.Top: // top dir
                        rt.DOAnchorPosY(-2f, outlineDelay, false).SetAs(TweenParams.Params);
                        break;
                    case InventorySlotAction.Direction.TopRight: // top-right
                        rt.DOAnchorPosX(-2f, outlineDelay, false).SetAs(TweenParams.Params);
                        rt.DOAnchorPosY(-2f, outlineDelay, false).SetAs(TweenParams.Params);
                        break;
                    case InventorySlotAction.Direction.Right: // right
                        rt.DOAnchorPosX(-2f, outlineDelay, false).SetAs(TweenParams.Params);
                        break;
                    case InventorySlotAction.Direction.BottomRight: // bottom-right
                        rt.DOAnchorPosX(-2f, outlineDelay, false).SetAs(TweenParams.Params);
                        rt.DOAnchorPosY(2f, outlineDelay, false).SetAs(TweenParams.Params);
                        break;
                    case InventorySlotAction.Direction.Bottom: // bottom
                        rt.DOAnchorPosY(2f, outlineDelay, false).SetAs(TweenParams.Params);
                        break;
                    case InventorySlotAction.Direction.BottomLeft: // bottom-left
                        rt.DOAnchorPosX(2f, outlineDelay, false).SetAs(TweenParams.Params);
                        rt.DOAnchorPosY(2f, outlineDelay, false).SetAs(TweenParams.Params);
                        break;
                    case InventorySlotAction.Direction.Left: // left
                        rt.DOAnchorPosX(2f, outlineDelay, false).SetAs(TweenParams.Params);
                        break;
                    case InventorySlotAction.Direction.TopLeft: // top-left
                        rt.DOAnchorPosX(2f, outlineDelay, false).SetAs(TweenParams.Params);
                        rt.DOAnchorPosY(-2f, outlineDelay, false).SetAs(TweenParams.Params);
                        break;
                }
            }
        }
        // TweenParams.Params is one shared static object, so it is cleared after use to keep these
        // settings out of later tweens.
        TweenParams.Params.Clear();
        if (_animateArrowsTween != null)
        {
            _animateArrowsTween.Kill(true);
        }
        // An earlier pending call is killed before a new one is stored, so only one loop per slot
        // is scheduled at a time.
        _animateArrowsTween = DOVirtual.DelayedCall(1f, AnimateAffectArrows);
    }
    /// <summary>
    /// Picks the outline sprite from two facts: whether there is an effect and whether the backing
    /// slot is affected. It also sets the effect icon, swaps in the unknown-item sprite for an
    /// UknownAction, and lights the arrows. A null effect hides every arrow and the tooltip.
    /// </summary>
    public virtual void SetEffect(Effect effect)
    {
        this.effect = effect;

        if (effect != null)
        {
            if (_inventorySlot != null && _inventorySlot.isAffected)
            {
                imageOutline.overrideSprite = data.spriteOutlineAffectedEffect;
                imageOutline.color = data.colorEffect;
            }
            else
            {
                imageOutline.overrideSprite = data.spriteOutlineEffect;
                imageOutline.color = Color.white;

                if (_outlineTween != null)
                {
                    _outlineTween.Kill(true);
                }
                _outlineTween = null;
            }

            imageEffect.overrideSprite = effect.spriteEffect;
            // This has to run after SetItem, which resets imageItem.overrideSprite; SetItemStack
            // calls them in that order.
            if (effect.GetAction() is UknownAction)
            {
                imageItem.overrideSprite = ItemDatabase.LoadFromBundle<Sprite>("UknownItem");
            }

            InventorySlotAction a = effect.GetAction() as InventorySlotAction;
            if (a)
            {
                // Single forward pass that expects directions in ascending flag order. With
                // [Top(1), Right(4)], i=0 matches and di becomes 1, i=1 (flag 2) does not match,
                // and i=2 (flag 4) matches. An entry listed out of order stays dark.
                List<InventorySlotAction.Direction> directions = a.GetAffectedDirections();
                int di = 0;
                for (int i = 0; i < transformAffectParent.childCount; i++)
                {
                    RectTransform rt = transformAffectParent.GetChild(i) as RectTransform;
                    if (di < directions.Count && 1 << i == (int)directions[di])
                    {
                        rt.gameObject.SetActive(true);
                        di++;
                    }
                    else
                    {
                        rt.gameObject.SetActive(false);
                    }
                }
            }
        }
        else
        {
            // With no effect, every arrow is turned off and any pending or visible tooltip is
            // stopped.
            for (int i = 0; i < transformAffectParent.childCount; i++)
            {
                transformAffectParent.GetChild(i).gameObject.SetActive(false);
            }

            if (_showTooltipTween != null)
            {
                _showTooltipTween.Kill(true);
            }
            HideTooltip();
        }
    }
    /// <summary>
    /// Returns SetItem's result. SetEffect and SetWeaponEffect run after SetItem, so the effect
    /// outline and the unknown-item sprite override what SetItem and _Show just drew.
    /// </summary>
    public virtual bool SetItemStack(ItemStack stack, bool forInitialize = false)
    {
        bool r = false;

        itemStack = stack;
        // Unity's object truth test treats a destroyed stack the same as null, so a destroyed
        // stack takes the empty branch.
        if (stack)
        {
            r = SetItem(stack.master, stack.Quantity, forInitialize);
            SetEffect(stack.effect);
            SetWeaponEffect(stack.Weapon);
        }
        else
        {
            // Emptying the slot also closes the consumable hint if this slot currently owns it.
            if (_slotShowingTooltip == this)
            {
                _tooltipDialog.HideDialog();
                _slotShowingTooltip = null;
            }
            r = SetItem(null, 0, forInitialize);
            SetEffect(null);
            SetWeaponEffect(null);
        }

        return r;
    }

    /// <summary>
    /// Uses the weapon's combat-effect sprite when both the weapon and its CombatEffect exist, and
    /// otherwise data.spriteEmpty.
    /// </summary>
    private void SetWeaponEffect(Weapon weapon)
    {
        if (imageWeaponEffect)
        {
            imageWeaponEffect.sprite = weapon && weapon.CombatEffect ? weapon.CombatEffect.sprite : data.spriteEmpty;
        }
    }

    /// <summary>
    /// Refreshes from the best source available: the backing inventory slot first, then the current
    /// stack, then the bare item and quantity.
    /// </summary>
    public virtual void UpdateItem()
    {
        if (_inventorySlot != null)
        {
            SetItemStack(_inventorySlot.item, true);
        }
        else if (itemStack)
        {
            SetItemStack(itemStack, true);
        }
        else
        {
            SetItem(item, quantity, true);
        }
    }

    /// <summary>
    /// Re-applies the affected outline and the blocked overlay from the backing slot, then shows or
    /// hides the item, count, effect icon and arrow parent together.
    /// </summary>
    protected virtual void _Show(bool show)
    {
        if (imageOutline)
        {
            imageOutline.overrideSprite = _inventorySlot != null && _inventorySlot.isAffected ?
                data.spriteOutlineAffected :
                null;
        }
        if (imageOutline)
        {
            imageOutline.color = _inventorySlot != null && _inventorySlot.isAffected ?
                data.colorEffect :
                Color.white;
        }
        if (imageBlocked)
        {
            imageBlocked.overrideSprite = _inventorySlot != null && _inventorySlot.isBlocked ?
                data.spriteBlocked :
                null;
        }

        if (imageItem) { imageItem.enabled = show; }
        // The count only appears above 1, so a single item shows no number even though SetItem
        // writes "1" into the text.
        if (textQuantity) { textQuantity.gameObject.SetActive(show && quantity > 1); }
        if (imageEffect) { imageEffect.enabled = show; }
        if (transformAffectParent) { transformAffectParent.gameObject.SetActive(show); }
    }

    /// <summary>
    /// Runs on select. It moves the selector here only while a pick is in progress, records this
    /// slot as current, punches the highlight, and schedules the effect tooltip. A consumable also
    /// opens the hint dialog. OnSlotSelected is raised last.
    /// </summary>
    protected virtual void _OnSlotSelected()
    {
        // adjust the selector position (if exist)
        if (selector != null && swapOrigin != null)
        {
            // MoveSelectorTo reparents the selector, so the held item visibly follows the
            // selection from slot to slot.
            selector.SetActive(true);
            MoveSelectorTo(transform);
        }
        InventoryPanel.currentSelectedSlot = gameObject;

        PlaySelectedAnimation(Constants.GetFloat("inventorySlotSelectPunchValue"));
        imageSelector.overrideSprite = data.spriteSelected;

        // if have a effect show the tooltip
        if (effect)
        {
            // The tooltip appears only after the "timeToShowTooltip" constant. OnComplete clears
            // the field once the call has fired, so HideTooltip does not kill a finished tween.
            _showTooltipTween = DOVirtual.DelayedCall(Constants.GetFloat("timeToShowTooltip"), ShowEffectTooltip)
                .OnComplete(() => { _showTooltipTween = null; });
        }

        if(itemStack && itemStack.Consumable)
        {
            // _tooltipDialog is static and created by CreateDialog, so it must exist before a
            // consumable slot is selected.
            _slotShowingTooltip = this;
            _tooltipDialog.transform.position = transform.position;
            _tooltipDialog.ShowDialog(Localization.Get("GUI/ACTION_TRIGGER_USE"), 0f, 24);
            _tooltipDialog.transform.localScale = Vector3.one;
        }

        if (OnSlotSelected != null)
        {
            OnSlotSelected(this);
        }
    }

    /// <summary>
    /// Drops the stack at the hero's position, then clears item and hides the visuals; itemStack
    /// and _inventorySlot are not changed here.
    /// </summary>
    public virtual void DropItem()
    {
        if (itemStack != null)
        {
            itemStack.Drop(HeroMerchant.Instance.transform.position, 30f);
            item = null;
            _Show(false);
        }
    }

    /// <summary>
    /// Reverses _OnSlotSelected: hides the selector, clears the current selection and the
    /// highlight, stops the pending tooltip, hides any tooltip, closes the hint if this slot owns
    /// it, and raises OnSlotDeselected.
    /// </summary>
    protected virtual void _OnSlotDeselected()
    {
        if (selector != null)
        {
            selector.SetActive(false);
        }

        InventoryPanel.currentSelectedSlot = null;
        imageSelector.overrideSprite = null;

        if (_showTooltipTween != null)
        {
            _showTooltipTween.Kill(true);
        }
        HideTooltip();
        if (_slotShowingTooltip == this)
        {
            _tooltipDialog.HideDialog();
            _slotShowingTooltip = null;
        }
        if (OnSlotDeselected != null)
        {
            OnSlotDeselected(this);
        }
    }
    protected virtual void OnItemPicked()
    {
        
    }

    /// <summary>
    /// _SwapItems calls this on the origin slot when a swap placed nothing; the default plays the
    /// error sound.
    /// </summary>
    protected virtual void OnSwapFailed()
    {
        MasterAudio.PlaySound("gui_selector_error");
    }

    protected virtual void OnItemPickedFailed()
    {

    }

    protected virtual void OnCancelSwap()
    {

    }

    /// <summary>
    /// Gate checked by _PickItem before anything is taken from this slot.
    /// </summary>
    protected virtual bool CanPickItem()
    {
        return canPick;
    }

    /// <summary>
    /// The base slot accepts no placement, so in _SwapItems it can only receive items by stacking;
    /// subclasses override this to accept items.
    /// </summary>
    protected virtual bool CanPlaceItem(ItemStack stack)
    {
        return false;
    }

    /// <summary>
    /// Null if the transform is not a RectTransform; the cast is retried on each access until it
    /// succeeds.
    /// </summary>
    public RectTransform RectTransform
    {
        get
        {
            // try to find the rect transform. use it to calculate the position on screen
            if (!_rectTransform)
            {
                _rectTransform = transform as RectTransform;
            }

            return _rectTransform;
        }
    }

    public void EnableExclamation()
    {
        imageExclamation.enabled = true;
    }

    /// <summary>
    /// Fills the shared tooltip with this slot's effect icon, arrow states and wrapped description.
    /// It mirrors the tooltip towards the screen centre, starts the particle resizing loop, then
    /// shows the tooltip, fades it in and draws it above other canvases.
    /// </summary>
    public void ShowEffectTooltip()
    {
        if (!effect) { return; }

        CheckReferences();
        MoveTooltipTo(transform); 

        // GetComponentsInChildren counts the tooltip's own Image first in depth-first order. Index
        // 1 is the effect icon, whose first eight children are the arrow images.
        Image child = tooltip.GetComponentsInChildren<Image>()[1];
        Text effectDescription = tooltip.GetComponentInChildren<Text>();
        tooltipParticles = tooltip.GetComponentInChildren<ParticleSystem>();
        child.overrideSprite = imageEffect.overrideSprite;

        InventorySlotAction a = effect.GetAction() as InventorySlotAction;
        if (a)
        {
            List<InventorySlotAction.Direction> directions = a.GetAffectedDirections();
            // Directions the action does not affect are drawn in a grey at about 60% opacity. The
            // same ascending-order matching as SetEffect applies.
            Color dull = new Color32(120, 120, 120, 150);
            int di = 0;
            for(int i = 0; i < 8; i++)
            {
                Image affectImage = child.transform.GetChild(i).GetComponent<Image>();
                if(di < directions.Count && 1 << i == (int)directions[di])
                {
                    affectImage.color = Color.white;
                    di++;
                }
                else
                {
                    affectImage.color = dull;
                }
            }
        }

        // Word wrap: from character 25 it scans forward to the next space and inserts a newline
        // before that space, then jumps 25 characters further. For example, spaces at 27 and 55 in
        // a 60-character text give breaks at 27 and 56, the second shifted by the first insert.
        string text = Localization.Get("ITEMS/" + itemStack.effect.description);
        int j;
        for (j = 25; j < text.Length; j += 25)
        {
            for (; j < text.Length && text[j] != ' '; j++) { }
            if(j < text.Length)
            {
                text = text.Insert(j, "\n");
            }
        }
        effectDescription.text = text;
        Canvas canvas = GUIManager.Instance.GetComponent<Canvas>();
        RectTransform mainCanvasRect = canvas.GetRectTransform();

        Vector3 dir = Vector3.one;

        Vector3 pos = transform.position;
        // Dividing by the canvas scale and size gives roughly the slot's fractional position on
        // the canvas, from 0 to 1 on each axis.
        pos.x /= canvas.scaleFactor * mainCanvasRect.rect.size.x;
        pos.y /= canvas.scaleFactor * mainCanvasRect.rect.size.y;

        Vector3 point = Camera.main.WorldToViewportPoint(transform.position);
        // A slot in the right half (for example x = 0.8) gives -1, so the tooltip opens leftwards,
        // and x = 0.3 gives +1. Mathf.Sign(0) is 1, so an exactly centred slot also gives -1.
        dir.x = -Mathf.Sign(pos.x - 0.5f);
        dir.y = -Mathf.Sign(pos.y - 0.5f);

        // The children get the same sign as the parent, so on a flipped axis the two flips cancel:
        // the frame is mirrored, but the text and icons still read normally.
        tooltip.transform.localScale = dir;
        foreach(Transform t in tooltip.transform)
        {
            t.localScale = dir;
        }

        // The particle resize first runs 0.1 s later, after layout has sized the tooltip, and then
        // repeats by itself.
        Tween refreshTween = DOVirtual.DelayedCall(0.1f, RefreshTooltipParticles);
        _refreshTooltipParticlesTween = refreshTween
            .OnComplete(() => { if (_refreshTooltipParticlesTween == refreshTween) { _refreshTooltipParticlesTween = null; } });

        tooltip.SetActive(true);

        // Alpha starts at 0 and fades to 1 over 0.2 s.
        CanvasGroup group = tooltip.GetComponent<CanvasGroup>();
        group.alpha = 0f;
        group.DOFade(1f, 0.2f);

        // The override sorting order of 110 draws the tooltip above canvases that use a lower
        // sorting order.
        Canvas c = tooltip.GetComponent<Canvas>();
        c.overrideSorting = true;
        c.sortingOrder = 110;
    }

    private void RefreshTooltipParticles()
    {
        // Fits the emitter to the tooltip body above the arrow and then reschedules itself. For a
        // sizeDelta of (200, 80), the height becomes 73, the emitter sits at (100, 41.5) and the
        // shape scale is (196, 71.54). The loop runs until HideTooltip kills it.
        Vector3 size = tooltip.GetRectTransform().sizeDelta;
        size.y -= 7f; // arrow pixel size
        tooltipParticles.transform.localPosition = size * 0.5f + new Vector3(0, 5, 0);

        ParticleSystem.ShapeModule shape = tooltipParticles.shape;
        shape.scale = size * 0.98f;
        Tween refreshTween = DOVirtual.DelayedCall(0.1f, RefreshTooltipParticles);
        _refreshTooltipParticlesTween = refreshTween
            .OnComplete(() => { if (_refreshTooltipParticlesTween == refreshTween) { _refreshTooltipParticlesTween = null; } });
    }

    /// <summary>
    /// Stops everything tied to the tooltip: the pending show and the particle loop as well as the
    /// visible object.
    /// </summary>
    public void HideTooltip()
    {
        if (tooltip != null)
        {
            tooltip.SetActive(false);
        }

        if (_showTooltipTween != null)
        {
            _showTooltipTween.Kill(true);
        }
        if (_refreshTooltipParticlesTween != null)
        {
            // Kill(false) skips completion, so the OnComplete that would null the field never
            // runs; the field is cleared here instead.
            _refreshTooltipParticlesTween.Kill(false);
            _refreshTooltipParticlesTween = null;
        }
    }

    /// <summary>
    /// Single hint dialog shared by all slots, plus the slot that currently owns it; the owner
    /// check keeps one slot from closing another slot's hint.
    /// </summary>
    private static DialogGUIWithButton _tooltipDialog;
    private static InventorySlotGUI _slotShowingTooltip;

    #region Static

    /// <summary>
    /// Creates the dialog only if none exists; DestroyDialog is its counterpart and resets the
    /// field so that CreateDialog can build a new one.
    /// </summary>
    public static void CreateDialog()
    {
        if(!_tooltipDialog)
        {
            _tooltipDialog = (Instantiate(Resources.Load("Dialogs/DialogGUIWithButton")) as GameObject).GetComponent<DialogGUIWithButton>();
        }
    }
    public static void DestroyDialog()
    {
        if(_tooltipDialog)
        {
            Destroy(_tooltipDialog.gameObject);
        }
        _tooltipDialog = null;
    }
    /// <summary>
    /// Handles a press. The slot's highlight punches and the shared objects are made sure to exist.
    /// The press then either takes more from the slot or tries to put the held item into it. After
    /// a swap attempt the panel receives swapOrigin as _SwapItems left it, which is null once the
    /// held item has been fully placed.
    /// </summary>
    public static void PickOrSwap(InventorySlotGUI slot)
    {
        if (slot != null)
        {
            slot.PlaySelectedAnimation(Constants.GetFloat("inventorySlotPressPunchValue"));
            CheckReferences();
            // if nothing is picked yet, or we can keep picking from the same slot
            if (!swapOrigin || (slot == swapOrigin && slot.itemStack && (!swapItem || (swapItem && slot.itemStack.CanStackWith(swapItem) && swapItem.FreeStack > 0))))
            {
                // Picking again is allowed when nothing is held, or when pressing the origin again
                // while the held stack can stack with it and has room. For example, an origin with
                // 5 potions and a held stack of 2 with FreeStack 8 takes one more.
                slot.HideTooltip();
                _PickItem(slot, false);
            }
            else
            {
                // there is a item picked, try to swap it
                _SwapItems(slot);
                if (GUIManager.Instance.currentInventory is InventoryPanel)
                    ((InventoryPanel)GUIManager.Instance.currentInventory).OnInventorySlotSwap(swapOrigin, slot);
            }
        }
    }

    /// <summary>
    /// Unlike PickOrSwap, picking from the origin again requires the held stack's free space to
    /// cover the slot's whole quantity. For example, a slot with 5 and FreeStack 3 is refused, and
    /// nothing plays.
    /// </summary>
    public static void PickItem(InventorySlotGUI slot, bool pickAll = false)
    {
        if (slot != null)
        {
            if (swapOrigin == null || (slot == swapOrigin && slot.itemStack && (!swapItem || (swapItem && slot.itemStack.CanStackWith(swapItem))) && swapItem.FreeStack >= slot.itemStack.Quantity))
            {
                slot.PlaySelectedAnimation(Constants.GetFloat("inventorySlotPressPunchValue"));
                InventorySlotGUI.CheckReferences();
                slot.HideTooltip();
                InventorySlotGUI._PickItem(slot, pickAll);
                // Call a event
                if (GUIManager.Instance.currentInventory is InventoryPanel)
                    GUIManager.Instance.CurrentInventory.OnInventorySlotPicked(slot);
            }
        }
    }

    /// <summary>
    /// Returns the held item. It first fills the origin when the masters match, then adds the rest
    /// to the hero inventory, and drops whatever the inventory does not take. The held stack object
    /// is destroyed only when its quantity reaches 0; after that, both statics are cleared and the
    /// selector is hidden.
    /// </summary>
    public static void CancelSwap()
    {
        if (swapItem)
        {
            // if the origin cannot accept the item try to send to the hero inventory
            if (swapOrigin && swapOrigin.itemStack && swapOrigin.itemStack.master == swapItem.master && swapOrigin.itemStack.FreeStack > 0)
            {
                // With FreeStack above 0, this equals the smaller of the free space and the held
                // count. For example, free 3 and held 5 move 3 into the origin and leave 2 to
                // return.
                int space = Mathf.Clamp(swapOrigin.itemStack.FreeStack, 0, swapItem.Quantity);
                if (space > 0)
                {
                    swapItem.Quantity -= space;
                    swapOrigin.itemStack.Quantity += space;
                    swapOrigin.UpdateItem();
                }
            }

            // Try to add the item back to inventory
            if (swapItem.Quantity > 0 && !HeroMerchant.Instance.heroMerchantInventory.TryAddItem(swapItem))
            {
                // if we cant add it, drop it
                swapItem.Drop(HeroMerchant.Instance.transform.position, 30f);
            }

            // if we dropped the item or added to hero inventory the quantity is 0, so remove this component
            if (swapItem.Quantity == 0)
            {
                Destroy(swapItem.gameObject);
            }
        }

        // the origin is null now
        swapOrigin = null;
        swapItem = null;
        if (selector)
        {
            selector.SetActive(false);
        }
    }

    /// <summary>
    /// Each shared object is instantiated once from Resources and starts inactive.
    /// </summary>
    private static void CheckReferences()
    {
        // if we dont have references, get
        if (selector == null)
        {
            selector = (GameObject)Instantiate(Resources.Load("Items/Selector"));
            selector.gameObject.SetActive(false);
        }
        if (tooltip == null)
        {
            tooltip = (GameObject)Instantiate(Resources.Load("Items/Effects/EffectTooltip"));
            tooltip.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reparents the selector to the slot and then overwrites its local transform: 35 units above
    /// the slot centre, unit scale, no rotation.
    /// </summary>
    private static void MoveSelectorTo(Transform t)
    {
        selector.transform.SetParent(t);
        selector.transform.localPosition = Vector3.up * 35;
        selector.transform.localScale = Vector3.one;
        selector.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// The tooltip lives under GUIManager's dynamicForeground rather than under the slot,
    /// positioned at the slot's world position plus (10, 18).
    /// </summary>
    private static void MoveTooltipTo(Transform t)
    {
        tooltip.transform.SetParent(GUIManager.Instance.dynamicForeground);
        tooltip.transform.position = t.position + new Vector3(10, 18);
    }

    /// <summary>
    /// moveSelectorHere stays true only if nothing was placed or stacked, which triggers the
    /// failure feedback; throwError true means the held item is fully placed, so the pick state is
    /// cleared. An empty slot that accepts the item takes the whole held stack.
    /// </summary>
    private static void _SwapItems(InventorySlotGUI slot)
    {
        bool throwError = false;
        bool moveSelectorHere = true;

        //if this slot has nothing
        if (slot.itemStack == null)
        {
            // try to place this item in this slot
            if (slot.CanPlaceItem(swapItem))
            {
                //place selected item
                slot.SetItemStack(swapItem);
                moveSelectorHere = false;
                throwError = true;
            }
        }
        else // if this slot has something
        {
            // When the target stacks with the held item and has room, min(space, held) moves
            // across. For example, space 4 and held 6 leave the target 4 higher and 2 still held,
            // and the selector shows 2.
            int space = slot.itemStack.FreeStack;
            if (slot.itemStack.CanStackWith(swapItem) && space > 0)
            {
                // get the max we can stack
                int div = Mathf.Clamp(space, 0, swapItem.Quantity);
                // add on this slot
                swapItem.Quantity -= div;
                slot.itemStack.Quantity += div;
                // update info
                slot.UpdateItem();

                // if the item is fully stacked, destroy this swap item reference
                if (swapItem.Quantity <= 0)
                {
                    // Fully merged: the held object is destroyed after 1 s, and swapItem is nulled
                    // further down in this method.
                    Destroy(swapItem.gameObject, 1f);
                    throwError = true;
                }
                else
                {
                    SetSelectorInfo(swapItem);
                }

                moveSelectorHere = false;
            }
            else if (slot.CanPlaceItem(swapItem))
            {
                // if the swap item is the same of slot item and this slot dont have free stack or the slot come from a inventory
                if ((swapItem.master == slot.itemStack.master && space == 0) || swapOrigin.itemStack)
                {
                    // swap items 
                    ItemStack oldItem = slot.itemStack;
                    // Exchange: the target takes the held stack, and its old stack becomes the new
                    // held item. The pick stays open with the selector showing what is now held.
                    slot.SetItemStack(swapItem);
                    swapItem = oldItem;
                    SetSelectorInfo(swapItem);
                    moveSelectorHere = false;
                }
                // otherwise move this height to the placed slot
                // but check if the swap origin cannot accept the slot item (recursive)
                else if (swapOrigin.CanPlaceItem(slot.itemStack))
                {
                    // Three-way move: the target's stack goes back to the origin slot, the held
                    // stack fills the target, and the pick finishes.
                    ItemStack oldItem = slot.itemStack;
                    slot.SetItemStack(null);
                    swapOrigin.SetItemStack(oldItem);
                    slot.SetItemStack(swapItem);
                    throwError = true;
                    moveSelectorHere = false;
                }
            }
        }

        // Failure feedback: the origin's hook runs, the origin's selector image shakes, and the
        // error sound plays.
        if (moveSelectorHere)
        {
            // Fail exeption
            swapOrigin.OnSwapFailed();
            swapOrigin.PlayWrongAnimation();
            MasterAudio.PlaySound("gui_selector_error");
        }
        // Success cleanup, which ends the pick so the next press starts a new one.
        if (throwError)
        {
            selector.gameObject.SetActive(false);
            swapItem = null;
            swapOrigin = null;
        }
    }

    /// <summary>
    /// Takes items from the slot into swapItem and makes the slot the origin; nothing happens if
    /// the slot is empty or CanPickItem is false. It then updates the selector's contents, notifies
    /// the slot and panel, and moves and punches the selector here.
    /// </summary>
    private static void _PickItem(InventorySlotGUI slot, bool pickAll)
    {
        if (slot.itemStack != null && slot.CanPickItem())
        {
            // swap origin come from the slot
            swapOrigin = slot;

            // if the itemed picked is the same already selected, just increase the amount in the selection
            // or if the amount count is 1, also increase the amount instead destroy/create components
            if (swapItem && slot.itemStack.Quantity == 1)
            {
                // For example, a held stack of 2 and a slot with 1 give a held stack of 3; the
                // slot's stack object is destroyed and the slot is emptied.
                swapItem.Quantity += 1;
                Destroy(slot.itemStack.gameObject);
                slot.SetItemStack(null);
            }
            // if we asked for pick all at once, put all to current selection
            else if (pickAll)
            {
                // Take all: the whole stack is merged into the held stack (the slot's object is
                // destroyed), or, if nothing is held, the slot's stack object itself becomes the
                // held one.
                if (swapItem)
                {
                    swapItem.Quantity += slot.itemStack.Quantity;
                    Destroy(slot.itemStack.gameObject);
                }
                else
                {
                    swapItem = slot.itemStack;
                }
                slot.SetItemStack(null);
            }
            // pick 1 at a time or create a new stack
            else
            {
                // if we dont have a selecting before, create a new selection here
                // else, increase the current selection and decrease the slot amount
                // if the slot amount is == 0, destroy the item stack as well
                bool canStack = false;
                // With nothing held and a count above 1, a clone becomes the held stack and the
                // slot loses one. With a count of 1, the slot's own stack is taken and the slot is
                // emptied.
                if (swapItem == null)
                {
                    if (slot.itemStack.Quantity > 1)
                    {
                        swapItem = slot.itemStack.Clone(null, 1, true);
                        slot.itemStack.Quantity -= 1;
                    }
                    else
                    {
                        // as its just 1 amount, use the slot as origin (recreate the reference)
                        swapItem = slot.itemStack;
                        swapOrigin = slot;
                        canStack = true;
                    }
                }
                else
                {
                    // Moves one from slot to hand. For example, slot 3 and held 2 become slot 2
                    // and held 3; at 0 the slot is emptied below.
                    swapItem.Quantity += 1;
                    slot.itemStack.Quantity -= 1;
                }

                // if canStack or amount <= 0, destroy
                if (canStack || slot.itemStack.Quantity == 0)
                {
                    slot.SetItemStack(null);
                }
                else
                {
                    // update the slot visual amount
                    slot.UpdateItem();
                }
            }

            // The selector shows the held stack's full count, even 1, unlike the slot's count
            // text.
            SetSelectorInfo(swapItem);
            slot.OnItemPicked();

            if (GUIManager.Instance.currentInventory is InventoryPanel)
                ((InventoryPanel)GUIManager.Instance.currentInventory).OnInventorySlotPicked(slot);

            // set the selection position
            selector.SetActive(true);
            MoveSelectorTo(slot.transform);
            if (selectorTweener == null)
            {
                // The punch scales by 0.1 over 0.3 s. When it is killed, the scale returns to 1
                // and the field is cleared so the next pick builds a fresh tween.
                selectorTweener = selector.transform.DOPunchScale(Vector3.one * 0.1f, 0.3f, 3, 0.5f).OnKill(() =>
               {
                   selector.transform.localScale = Vector3.one;
                   selectorTweener = null;
               });
            }
            else
            {
                // A punch that still exists is replayed instead of creating a second one on the
                // same transform.
                selectorTweener.Restart(true);
            }
        }
    }

    /// <summary>
    /// Mirrors a stack onto the selector prefab. It looks up children named Item, Quantity, Effect
    /// and Affect, so the prefab must have all four, and the Affect child must have at least eight
    /// arrow children.
    /// </summary>
    private static void SetSelectorInfo(ItemStack stack)
    {
        int qt = stack.Quantity;
        Image sprite = selector.transform.Find("Item").GetComponent<Image>();
        Text quantity = selector.transform.Find("Quantity").GetComponent<Text>();
        Image effect = selector.transform.Find("Effect").GetComponent<Image>();
        Transform arrowsParent = selector.transform.Find("Affect");
        sprite.overrideSprite = ItemDatabase.GetSprite(stack.master);

        // The count is always written, with no grouping and no hiding at 1.
        quantity.text = qt.ToString();

        if (stack.effect != null)
        {
            effect.overrideSprite = stack.effect.spriteEffect;

            InventorySlotAction a = stack.effect.GetAction() as InventorySlotAction;
            if (a)
            {
                // The unknown-item sprite is applied here only when the action is also an
                // InventorySlotAction. The arrows use the same ascending-order matching as
                // SetEffect.
                if (a as UknownAction)
                {
                    sprite.overrideSprite = ItemDatabase.LoadFromBundle<Sprite>("UknownItem");
                }

                List<InventorySlotAction.Direction> directions = a.GetAffectedDirections();
                int di = 0;
                for (int i = 0; i < 8; i++)
                {
                    if (di < directions.Count && 1 << i == (int)directions[di])
                    {
                        arrowsParent.GetChild(i).gameObject.SetActive(true);
                        di++;
                    }
                    else
                    {
                        arrowsParent.GetChild(i).gameObject.SetActive(false);
                    }
                }
            }
        }
        else
        {
            effect.overrideSprite = null;
            foreach (Transform t in arrowsParent)
            {
                t.gameObject.SetActive(false);
            }
        }
    }
    #endregion

    // init the select punch animation
    public void PlaySelectedAnimation(float punchValue)
    {
        // The first call builds a From tween: the highlight starts at its size times punchValue
        // times sizeMult and eases back over 0.3 s; killing it restores the size and clears the
        // field. While that tween still exists, a later call restarts it as built, keeping the
        // punchValue it was created with.
        if (targetGraphicTweener == null)
        {
            RectTransform rectTransform = imageSelector.transform as RectTransform;
            Vector2 initialSize = rectTransform.sizeDelta;
            // get the mult (if is 68x34, will be 2, if 34x34, will be 1)
            float sizeMult = initialSize.x / 34 / (initialSize.y / 34);

            // sizeMult is x/y of the box. For example, a 34x34 box with punch 1.2 starts at
            // 40.8x40.8, and a 68x34 box (mult 2) starts at 163.2x81.6.
            targetGraphicTweener = rectTransform.DOSizeDelta(rectTransform.sizeDelta * punchValue * sizeMult, 0.3f).From().OnKill(() =>
            {
                rectTransform.sizeDelta = initialSize;
                targetGraphicTweener = null;
            });
        }
        else
        {
            targetGraphicTweener.Restart(true);
        }
    }

    // init the wrong punch animation
    public void PlayWrongAnimation()
    {
        // Any running punch is killed with completion first, and its OnKill restores the highlight
        // size before the shake starts.
        MasterAudio.PlaySound("gui_selector_error");

        if (targetGraphicTweener != null)
        {
            // if is already playing this animation, kill
            targetGraphicTweener.Kill(true);
        }

        RectTransform rectTransform = imageSelector.transform as RectTransform;
        Vector2 initialPosition = rectTransform.anchoredPosition;
        // f sweeps from 0 to 20π in 0.5 s, which is ten full sine cycles, shifting x by sin(f)
        // times the "inventorySlotWrongPunchValue" constant. On completion the highlight returns
        // to its starting position.
        targetGraphicTweener = DOVirtual.Float(0, 2 * Mathf.PI * 10, 0.5f, f =>
        {
            rectTransform.anchoredPosition = initialPosition + new Vector2(Mathf.Sin(f) * Constants.GetFloat("inventorySlotWrongPunchValue"), 0);
        }).OnComplete(() =>
        {
            rectTransform.anchoredPosition = initialPosition;
            targetGraphicTweener = null;
        });
    }

    #region NOT USED FOR NOW
    private Tweener _tweenerSelectorWrong;

    /// <summary>
    /// Punches the selector's anchored position right by punchValue for 0.3 s with vibrato 10,
    /// killing any earlier run first.
    /// </summary>
    private void PlaySelectorWrongAnimation(float punchValue)
    {
        if (_tweenerSelectorWrong != null)
        {
            // if is already playing this animation, kill
            _tweenerSelectorWrong.Kill(true);
        }

        RectTransform wrongTweenerSelector = selector.transform as RectTransform;
        Vector2 initialAnchor = wrongTweenerSelector.sizeDelta;
        _tweenerSelectorWrong = wrongTweenerSelector.DOPunchAnchorPos(Vector2.right * punchValue, 0.3f, 10, 0.5f).OnKill(() =>
        {
            wrongTweenerSelector.rotation = Quaternion.identity;
            targetGraphicTweener = null;
        });
    }
    #endregion
}
