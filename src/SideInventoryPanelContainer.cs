/*
 * Notebook inventory pages linked as a chain through left and right, swiped with the triggers. The
 * animator integer "From" records how a page was reached: 0 means opened directly, 1 and -1 mean
 * reached by a swipe. A direct Enable makes the neighbour links mutual, marks itself as the shared
 * Initial page, numbers every page from the leftmost and sets up SidePanelCarousel. Half-book
 * animators show whether neighbours exist and the selected item's sprite. Enable subscribes to
 * GUIManager.OnPanelChange, and the handler resets "From" and unsubscribes once another panel
 * takes over.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SideInventoryPanelContainer : InventoryPanel
{
    [Header("Side Inventory Panel Conatiner")]
    public SideInventoryPanelContainer left;
    public Animator animatorLeftHalfBook;
    public Image imageLeftHalfBookItem;
    [Space()]
    public SideInventoryPanelContainer right;
    public Animator animatorRightHalfBook;
    public Image imageRightHalfBookItem;
    [Space()]
    public Sprite spriteCarouselOn;
    public Sprite spriteCarouselOff;
    [TermsPopup]
    public string panelName;

    /// <summary>
    /// Static, so every page shares it. B presses on other pages move back toward this page.
    /// </summary>
    private static SideInventoryPanelContainer _initial;
    public static SideInventoryPanelContainer Initial { get { return _initial; } set { _initial = value; } }

    /// <summary>
    /// Selection saved when a swipe leaves this page and restored once by Show on return.
    /// </summary>
    protected GameObject _selectedGameObject;

    protected bool IsOpeningFromSide { get { return animator.GetInteger("From") != 0; } }

    protected int _carouselIndex;

    /// <summary>
    /// "From" starts at 0, so the first Enable counts as a direct open.
    /// </summary>
    protected override void Awake()
    {
        animator.SetInteger("From", 0);
    }

    public virtual void Show()
    {
        Enable();

        if (_selectedGameObject)
        {
            // Restores the control that was selected when this page was swiped away, then clears
            // it so it is used once.
            EventSystem.current.SetSelectedGameObject(_selectedGameObject);
            _selectedGameObject = null;
        }
    }

    public virtual void Hide()
    {
        Disable();
    }

    public override void Enable()
    {
        base.Enable();

        bool enableSidePanelList = false;

        if (!IsOpeningFromSide)
        {
            // Makes the links mutual. If this.left is A, A.right becomes this.
            if (left)
                left.right = this;

            if (right)
                right.left = this;

            List<Sprite> carouselOns = new List<Sprite>();
            List<Sprite> carouselOffs = new List<Sprite>();
            List<string> panelNames = new List<string>();

            _initial = this;
            SideInventoryPanelContainer current = this;
            while (current.left)
            {
                current = current.left;
            }


            int i = 0;

            while (current)
            {
                // A page adds carousel sprites only if it and this page both have on and off
                // sprites. Its name is added at the same time, so the three lists stay the same
                // length.
                if(current.spriteCarouselOn && current.spriteCarouselOff && spriteCarouselOn && spriteCarouselOff)
                {
                    carouselOns.Add(current.spriteCarouselOn);
                    carouselOffs.Add(current.spriteCarouselOff);
                    panelNames.Add(current.panelName);
                }

                // Every page in the chain gets an index, even one that adds no sprites. For pages
                // A-B-C the indices are 0, 1 and 2.
                current._carouselIndex = i;
                current = current.right;
                i++;
            }

            // The carousel list is enabled only when at least one page added sprites. Otherwise
            // the carousel is set up empty.
            if(carouselOns.Count == carouselOffs.Count && carouselOns.Count > 0)
            {
                SidePanelCarousel.Init(carouselOns.ToArray(), carouselOffs.ToArray(), panelNames.ToArray());
                enableSidePanelList = true;
            }
            else
            {
                SidePanelCarousel.Init(null, null, null);
            }
        }

        // A page reached by a swipe skips the block above and uses the index and carousel set when
        // the chain was opened directly.
        SidePanelCarousel.Show(_carouselIndex, enableSidePanelList);

        if (animatorLeftHalfBook)
            animatorLeftHalfBook.SetBool("Show", left);
        if (animatorRightHalfBook)
            animatorRightHalfBook.SetBool("Show", right);


        GUIManager.Instance.currentInventory = this;
        GUIManager.OnPanelChange += GUIManager_OnPanelChange;
    }

    
    public void ScrollFromLeft()
    {
        animator.SetInteger("From", 1);
    }

    public void ScrollFromRight()
    {
        animator.SetInteger("From", -1);
    }

    public override void Disable()
    {
        base.Disable();

        if(animatorLeftHalfBook)
            animatorLeftHalfBook.SetBool("Show", false);
        if (animatorRightHalfBook)
            animatorRightHalfBook.SetBool("Show", false);

        
    }

    private void GUIManager_OnPanelChange(Panel obj)
    {
        if (obj == null)
        {
            SidePanelCarousel.Hide();
        }

        if(obj != this)
        {
            // After 0.1 s, "From" goes back to 0, so the next open of this page counts as direct.
            DOVirtual.DelayedCall(0.1f, () =>
            {
                animator.SetInteger("From", 0);
            });
            GUIManager.OnPanelChange -= GUIManager_OnPanelChange;
        }
    }

    #region Swipe Methods

    public override bool OnLeftTriggerChange(float lastValue)
    {
        if(base.OnLeftTriggerChange(lastValue))
        {
            if (lastValue == 0 && left)
            {
                // TrueForAll on an empty list returns true, so no utility slots means no blocking.
                if(utilitySlots.TrueForAll(x => !x.IsPlayingAnimation))
                {
                    SwipeToLeftPanel();
                    return true;
                }
            }
        }

        return false;
    }

    private void SwipeToLeftPanel()
    {
        // Saved on the outgoing page, so returning to it restores the same selection.
        _selectedGameObject = EventSystem.current.currentSelectedGameObject;

        PlayNotebookPageSound();
        ScrollFromLeft();
        Hide();
        left.ScrollFromRight();
        left.Show();

        // A pending swap is cancelled when the page changes.
        if (InventorySlotGUI.swapItem)
        {

            InventorySlotGUI.CancelSwap();
        }
    }

    public override bool OnRightTriggerChange(float lastValue)
    {
        if (base.OnLeftTriggerChange(lastValue))
        {
            // Same checks as the left-trigger path, for the right neighbour.
            if (lastValue == 0 && right)
            {
                if (utilitySlots.TrueForAll(x => !x.IsPlayingAnimation))
                {
                    SwipeToRightPanel();
                    return true;
                }
            }
        }

        return false;
    }

    private void SwipeToRightPanel()
    {
        _selectedGameObject = EventSystem.current.currentSelectedGameObject;

        PlayNotebookPageSound();
        ScrollFromRight();
        Hide();
        right.ScrollFromLeft();
        right.Show();

        if (InventorySlotGUI.swapItem)
        {

            InventorySlotGUI.CancelSwap();
        }
    }

    public override bool OnBButtonPressed()
    {
        // On a page other than Initial, B steps one page toward Initial by comparing carousel
        // indices. With Initial at 1 and this page at 3, B swipes to 2, and a second B reaches 1.
        // On Initial itself, base handling applies.
        if (this != _initial)
        {
            if (_isActive && receiveInput && !blockInput)
            {
                if (left && _initial._carouselIndex < _carouselIndex)
                {
                    SwipeToLeftPanel();
                    return true;
                }
                else if (right && _initial._carouselIndex > _carouselIndex)
                {
                    SwipeToRightPanel();
                    return true;
                }
            }
            // Returns false when input is off or no neighbour lies toward Initial.
            return false;
        }
        else
        {
            return base.OnBButtonPressed();
        }
        
    }

    protected override void OnInventorySlotSelected(InventorySlotGUI obj)
    {
        base.OnInventorySlotSelected(obj);

        // The item shows on the half books when the slot has a stack with no effect, or an effect
        // whose action is not UknownAction.
        bool showOnHalfBook = obj.itemStack != null && (!obj.itemStack.effect || (obj.itemStack.effect && !(obj.itemStack.effect.GetAction() is UknownAction)));

        if (showOnHalfBook)
        {
            ShowSpriteOnHalfBooks(ItemDatabase.GetSprite(obj.item));
        }
        else
        {
            HideSpriteOnHalfBooks();
        }
    }

    protected void ShowSpriteOnHalfBooks(Sprite sprite)
    {
        if (imageLeftHalfBookItem)
            imageLeftHalfBookItem.sprite = sprite;
        if (imageRightHalfBookItem)
            imageRightHalfBookItem.sprite = sprite;

        // HasItem is set only when both the animator and its image exist, matching the checks in
        // HideSpriteOnHalfBooks.
        if (animatorLeftHalfBook && imageLeftHalfBookItem)
            animatorLeftHalfBook.SetBool(Animator.StringToHash("HasItem"), true);
        if (animatorRightHalfBook && imageRightHalfBookItem)
            animatorRightHalfBook.SetBool(Animator.StringToHash("HasItem"), true);
    }

    protected void HideSpriteOnHalfBooks()
    {
        if (animatorLeftHalfBook && imageLeftHalfBookItem)
            animatorLeftHalfBook.SetBool(Animator.StringToHash("HasItem"), false);
        if (animatorRightHalfBook && imageRightHalfBookItem)
            animatorRightHalfBook.SetBool(Animator.StringToHash("HasItem"), false);
    }

    public override void OnInventorySlotPicked(InventorySlotGUI slot)
    {
        base.OnInventorySlotPicked(slot);

        // Picking up a slot's item clears the half-book display.
        if(animatorLeftHalfBook && imageLeftHalfBookItem)
          animatorLeftHalfBook.SetBool(Animator.StringToHash("HasItem"), false);
        if (animatorRightHalfBook && imageRightHalfBookItem)
            animatorRightHalfBook.SetBool(Animator.StringToHash("HasItem"), false);
    }

    public override void OnInventorySlotSwap(InventorySlotGUI origin, InventorySlotGUI destination)
    {
        base.OnInventorySlotSwap(origin, destination);

        // Uses the same rule as OnInventorySlotSelected, applied to the destination slot after the
        // swap.
        bool showOnHalfBook = destination.itemStack != null && (!destination.itemStack.effect || (destination.itemStack.effect && !(destination.itemStack.effect.GetAction() is UknownAction)));

        if (animatorLeftHalfBook && imageLeftHalfBookItem)
            animatorLeftHalfBook.SetBool(Animator.StringToHash("HasItem"), showOnHalfBook);
        if (animatorRightHalfBook && imageRightHalfBookItem)
            animatorRightHalfBook.SetBool(Animator.StringToHash("HasItem"), showOnHalfBook);
    }

    #endregion


    #region Audio Methods

    public void PlayNotebookPageSound()
    {
        // Plays the named page-turn sound without keeping a handle to it.
        MasterAudio.PlaySoundAndForget("gui_inventory_notebook_section");
    }

    #endregion

}
