/*
 * Runs one utility slot for Mirror, Pendant or Emblem, chosen by the utility field. For the
 * Mirror, a dropped stack sets the animator's "Consume" trigger. Entering the "Mirror_Absorb"
 * state consumes the item through HeroMerchant after mirrorAbsorbItemTime, and entering
 * "Mirror_Deactivated" ends the animation. Pendant and Emblem show their cost, dim their icon when
 * unusable, check again after gold changes, and ask for confirmation in an InteractiveDialog
 * before use. The tooltip dialog, the interactive dialog and the record of which slot shows the
 * tooltip are static and shared by every utility slot. _playingAnimation blocks new Mirror drops
 * while an absorb runs or a dialog is open.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

using UnityEngine.Serialization;
using UnityEngine.EventSystems;
using EvsaLin.Languages.I2;

public class UtilityInventorySlot : InventorySlotGUI
{
    [Header("-Utility Slot")]
    [FormerlySerializedAs("name")]
    public string nameKey;
    public UtilityItem utility;
    [Multiline]
    public string description;

    public Text textCost;
    public Image imageUtility;

    [Space]
    public bool tooltipFlip;
    public Vector2 tooltipOffset;

    public string I2TooltipKey;

    /// <summary>
    /// Holds the dropped stack from the drop until ConsumeItem runs, then is cleared.
    /// </summary>
    private ItemStack _consumeStack;
    /// <summary>
    /// Set from a Mirror drop until the deactivated state, and while a Pendant or Emblem dialog is
    /// shown. While set, CanPlaceItem and SetItemStack refuse new items.
    /// </summary>
    private bool _playingAnimation;
    public bool IsPlayingAnimation { get { return _playingAnimation; } }

    /// <summary>
    /// Seconds between entering the absorb state and consuming the item.
    /// </summary>
    public const float mirrorAbsorbItemTime = 0.5f; 

    /// <summary>
    /// Shared by all slots and created by the first slot to awake.
    /// </summary>
    private static InteractiveDialog _interactiveDialog;

    private static TutorialDialog _internalTooltipDialog;
    private static TutorialDialog _tooltipDialog
    {
        get
        {
            // Unity's null check also catches a destroyed dialog, so a fresh one is instantiated
            // from Resources whenever the cached one is gone.
            if (!_internalTooltipDialog || !_internalTooltipDialog.gameObject)
            {
                _internalTooltipDialog = ((GameObject)Instantiate(Resources.Load("Tutorial/TutorialDialog"))).GetComponent<TutorialDialog>();
            }
            return _internalTooltipDialog;
        }
    }

    /// <summary>
    /// Records which slot's tooltip is showing, so that deselecting a different slot does not hide
    /// it.
    /// </summary>
    private static UtilityInventorySlot _utilitySlotShowingTooltip;

    /// <summary>
    /// A pending delayed call that shows the tooltip. It is killed on deselect and when the absorb
    /// starts.
    /// </summary>
    private Tween _tweenTooltip;

    private bool _selected;

    public override void GetReferences()
    {
        base.GetReferences();

        // Moving the icon to the last sibling draws it above the other children of the slot.
        imageUtility.rectTransform.SetAsLastSibling();
    }

    protected override void Awake()
    {
        base.Awake();
        if (utility == UtilityItem.Mirror)
        {
            // Only the Mirror listens for animator state changes.
            GetComponent<SMAnimatorHandler>().OnStateEnter += UtilityInventorySlot_OnStateEnter;
        }
        if (!_interactiveDialog)
        {
            _interactiveDialog = ((GameObject)Instantiate(Resources.Load("Dialogs/InteractiveDialog"))).GetComponent<InteractiveDialog>();
        }
    }

    private void UtilityInventorySlot_OnStateEnter(string stateName)
    {
        // These state names must match the animator's states exactly.
        if (stateName == "Mirror_Absorb")
        {
            OnAbsorbAnimationStart();
        }

        if (stateName == "Mirror_Deactivated")
        {
            OnEndAnimation();
        }
    }


    public void Enable()
    {
        // Defaults are a "-" cost, used by the Mirror, and an icon dimmed to alpha 0.3 unless the
        // tool is usable.
        string cost = "-";
        TextAnchor alignment = TextAnchor.MiddleCenter;

        float imageAlpha = 0.3f;
        switch (utility)
        {
            case UtilityItem.Mirror:
                if (HeroMerchant.Instance.CanUseMirror && GameManager.Instance.IsWillInDungeon())
                {
                    imageAlpha = 1f;
                }

                MirrorSounds mirrorSounds = this.GetOrAddComponent<MirrorSounds>();
                mirrorSounds.StopMirrorCycleSound();
                break;
            case UtilityItem.Pendant:
                // Pendant and Emblem subscribe to gold changes here and unsubscribe in Disable.
                // The Mirror never subscribes.
                HeroMerchant.Instance.heroMerchantStats.gold.OnStateUpdated += Gold_OnStateUpdated;
                if (GameManager.Instance.IsWillInDungeon())
                {
                    if (HeroMerchant.Instance.CanUsePendant)
                    {
                        imageAlpha = 1f;
                    }

                    int pendantCost = HeroMerchant.GetPendantCost();
                    // "N0" prints thousands separators and no decimals.
                    cost = pendantCost.ToString("N0");
                }
                else
                {
                    cost = string.Empty;
                }


                break;
            case UtilityItem.Emblem:
                HeroMerchant.Instance.heroMerchantStats.gold.OnStateUpdated += Gold_OnStateUpdated;
                // The Emblem shows a cost only in the dungeon while _dungeonPortal is unset.
                // Otherwise the cost text is blank.
                if (GameManager.Instance.IsWillInDungeon() &&
                    !GameManager.Instance._dungeonPortal)
                {
                    if (HeroMerchant.Instance.CanUseEmblem)
                    {
                        imageAlpha = 1f;
                    }

                    cost = HeroMerchant.GetEmblemCost().ToString("N0");
                }
                else
                {
                    cost = string.Empty;
                }


                break;
        }
        // A zero duration applies the alpha at once.
        imageUtility.DOFade(imageAlpha, 0);

        if (textCost)
        {
            textCost.text = cost;
            textCost.alignment = alignment;
        }
    }

    private void Gold_OnStateUpdated(float gold)
    {
        // The usability check is deferred by 0.3 seconds.
        DOVirtual.DelayedCall(0.3f, CheckCanUsePendant);
    }

    /// <summary>
    /// Handles all three tools and, unlike Enable, does not check whether the player is in the
    /// dungeon.
    /// </summary>
    private void CheckCanUsePendant()
    {
        float imageAlpha = 0.3f;
        switch (utility)
        {
            case UtilityItem.Mirror:
                if (HeroMerchant.Instance.CanUseMirror)
                {
                    imageAlpha = 1f;
                }
                break;
            case UtilityItem.Pendant:

                if (HeroMerchant.Instance.CanUsePendant)
                {
                    imageAlpha = 1f;
                }

                break;
            case UtilityItem.Emblem:

                if (HeroMerchant.Instance.CanUseEmblem)
                {
                    imageAlpha = 1f;
                }
                break;
        }
        imageUtility.DOFade(imageAlpha, 0.3f);
    }

    public void Disable()
    {
        switch (utility)
        {
            case UtilityItem.Mirror:
                DarkTonic.MasterAudio.MasterAudio.FadeOutAllOfSound("gui_inventory_mirror_cycle", 0.2f);
                break;
            case UtilityItem.Pendant:
                HeroMerchant.Instance.heroMerchantStats.gold.OnStateUpdated -= Gold_OnStateUpdated;
                break;
            case UtilityItem.Emblem:
                HeroMerchant.Instance.heroMerchantStats.gold.OnStateUpdated -= Gold_OnStateUpdated;
                break;
        }
        // Restores interactivity and the selector sprite that ShowInteractiveDialog changed, then
        // finishes or closes any open dialog.
        GetComponent<Selectable>().interactable = true;
        imageSelector.sprite = data.spriteEmpty;

        if (_interactiveDialog.IsAnimating())
        {
            _interactiveDialog.CompleteAnimation();
        }
        if (_interactiveDialog.IsWaitingForResponse)
        {
            _interactiveDialog.HideDialog(null);
        }
    }

    public override bool SetItemStack(ItemStack stack, bool forInitialize = false)
    {
        // Only a Mirror that can pick and is not animating accepts a stack. Every other case
        // returns false.
        if (canPick)
        {
            bool success = false;
            if (utility == UtilityItem.Mirror && stack != null && !_playingAnimation)
            {
                // The stack is kept until the absorb animation, and the icon shows it meanwhile.
                GetComponent<Animator>().SetTrigger("Consume");
                _playingAnimation = true;
                _consumeStack = stack;
                SetItem(stack.master, stack.Quantity, forInitialize);

                // An item whose effect action is unknown shows a placeholder sprite.
                if (stack.effect != null && stack.effect.GetAction() is UknownAction)
                {
                    imageItem.overrideSprite = ItemDatabase.LoadFromBundle<Sprite>("UknownItem");
                }

                success = true;
            }
            return success;
        }

        return false;
    }

    private void OnAbsorbAnimationStart()
    {
        // Consumption is delayed so it lines up with the absorb animation. A pending tooltip is
        // cancelled.
        DOVirtual.DelayedCall(mirrorAbsorbItemTime, ConsumeItem);
        GetComponent<Animator>().SetBool("HasItem", false);

        if (_tweenTooltip != null)
        {
            _tweenTooltip.Kill();
        }
        _tweenTooltip = null;
    }

    private void OnEndAnimation()
    {
        _playingAnimation = false;

        if (_selected)
        {
            // The absorb killed any pending tooltip, so it is scheduled again if the slot is still
            // selected.
            _tweenTooltip = DOVirtual.DelayedCall(Constants.GetFloat("timeToShowTooltip"), ShowUtilityTooltip);
        }
    }

    private void ConsumeItem()
    {
        HeroMerchant.Instance.UseMerchantMirror(_consumeStack);
        // The stack's GameObject is destroyed after one second and the reference is cleared right
        // away.
        Destroy(_consumeStack.gameObject, 1f);
        _consumeStack = null;
        SetItem(null, 0, false);

        MirrorSounds mirrorSounds = this.GetOrAddComponent<MirrorSounds>();
        mirrorSounds.PlayMirrorAbsorbSound();
        mirrorSounds.StopMirrorCycleSound();
    }

    protected override void _OnSlotSelected()
    {
        base._OnSlotSelected();

        if (utility == UtilityItem.Mirror && GameManager.Instance.IsWillInDungeon())
        {
            // The animator's HasItem follows whether an item is being carried, which plays the
            // cycle sound.
            GetComponent<Animator>().SetBool("HasItem", InventorySlotGUI.swapItem);

            if (InventorySlotGUI.swapItem)
            {
                MirrorSounds mirrorSounds = this.GetOrAddComponent<MirrorSounds>();
                mirrorSounds.PlayMirrorCycleSound();
            }
        }

        imageSelector.sprite = data.spriteSelected;

        // The tooltip appears after the configured delay unless deselection kills this tween
        // first.
        _tweenTooltip = DOVirtual.DelayedCall(Constants.GetFloat("timeToShowTooltip"), ShowUtilityTooltip);


        _selected = true;
    }

    private void ShowUtilityTooltip()
    {
        _utilitySlotShowingTooltip = this;
        RectTransform rectTransformTooltip = _tooltipDialog.gameObject.GetRectTransform();
        // The tooltip is reparented beside the slot and reset, then its flip and offset are
        // applied.
        rectTransformTooltip.SetParent(transform.parent, false);
        rectTransformTooltip.Reset();

        _tooltipDialog.IsFlippedHorizontal = tooltipFlip;

        rectTransformTooltip.anchoredPosition = tooltipOffset;

        // The tooltip is shown only when no item is being carried.
        if (InventorySlotGUI.swapOrigin == null)
        {
            _tooltipDialog.ShowDialog(Localization.Get(I2TooltipKey), Constants.GetFloat("timeToShowTooltip"), 24);
        }
    }

    protected override void _OnSlotDeselected()
    {
        if (_tweenTooltip != null)
        {
            _tweenTooltip.Kill();
        }
        _tweenTooltip = null;
        if (_utilitySlotShowingTooltip == this)
        {
            _tooltipDialog.HideDialog(null);
            _utilitySlotShowingTooltip = null;
        }

        base._OnSlotDeselected();

        if (utility == UtilityItem.Mirror && GameManager.Instance.IsWillInDungeon())
        {
            GetComponent<Animator>().SetBool("HasItem", false);
            // SetUpdate(true) makes this delayed stop ignore Unity's time scale.
            DOVirtual.DelayedCall(0.25f, this.GetOrAddComponent<MirrorSounds>().StopMirrorCycleSound).SetUpdate(true);
        }

        imageSelector.sprite = data.spriteEmpty;

        _selected = false;
    }

    protected override bool CanPlaceItem(ItemStack stack)
    {
        // Drops are accepted only by a Mirror in the dungeon that is not mid-animation.
        return GameManager.Instance.IsWillInDungeon() && utility == UtilityItem.Mirror && !_playingAnimation;
    }

    public void UseUtilityItem()
    {
        // While a dialog is open the slot is not interactable, so a second use is ignored.
        if (!GetComponent<Selectable>().interactable)
        {
            return;
        }
        switch (utility)
        {
            case UtilityItem.Mirror:
                // Here the Mirror only plays sounds. Its item is consumed through the drop path.
                if (HeroMerchant.Instance.CanUseMirror)
                {
                    MirrorSounds mirrorSounds = this.GetOrAddComponent<MirrorSounds>();
                    mirrorSounds.PlayMirrorAbsorbSound();
                    mirrorSounds.StopMirrorCycleSound();
                }
                break;
            case UtilityItem.Pendant:
                if (HeroMerchant.Instance.CanUsePendant)
                {
                    // The dialog is given DisableDialog for cancelling and OnPendantAccept for
                    // accepting.
                    _interactiveDialog.Init(DisableDialog, OnPendantAccept);

                    ShowInteractiveDialog();
                }
                break;
            case UtilityItem.Emblem:
                if (HeroMerchant.Instance.CanUseEmblem)
                {
                    _interactiveDialog.Init(DisableDialog, OnEmblemAccept);

                    ShowInteractiveDialog();
                }
                break;
        }
    }

    private void OnPendantAccept()
    {
        HeroMerchant.Instance.UseMerchantPendant();
        _interactiveDialog.HideDialog(null);
        // Clearing the flag lets the slot accept input again after the dialog closes.
        _playingAnimation = false;
    }

    private void OnEmblemAccept()
    {
        HeroMerchant.Instance.UseMerchantEmblem();
        _interactiveDialog.HideDialog(null);
        _playingAnimation = false;
    }

    public void DisableDialog()
    {
        // Interactivity and selection come back only after the hide finishes, so input does not
        // reach the slot mid-animation.
        _interactiveDialog.HideDialog(() =>
        {
            GetComponent<Selectable>().interactable = true;

            EventSystem.current.SetSelectedGameObject(gameObject);
        });
        _playingAnimation = false;
    }

    private void ShowInteractiveDialog()
    {
        _playingAnimation = true;
        // The slot is disabled and the selection cleared so input goes to the dialog. The dialog
        // is then placed over the slot, 18 units higher.
        GetComponent<Selectable>().interactable = false;
        imageSelector.sprite = data.spriteSelectedOff;

        EventSystem.current.SetSelectedGameObject(null);


        _interactiveDialog.transform.position = transform.position;
        _interactiveDialog.GetRectTransform().anchoredPosition += new Vector2(0, 18);

        _interactiveDialog.ShowDialog();
    }

    private void OnApplicationFocus(bool focus)
    {
        // Losing focus restores the slot and closes the dialog without calling its accept
        // callback.
        if (!focus)
        {
            GetComponent<Selectable>().interactable = true;
            imageSelector.sprite = data.spriteEmpty;

            if (_interactiveDialog.IsAnimating()) //If the dialog is animating (it is appearing or disappearing), complete it
            {
                _interactiveDialog.CompleteAnimation();
            }

            if (_interactiveDialog.IsWaitingForResponse) //If dialog still waiting (the user has pressed nothing) hide dialog
            {
                _interactiveDialog.HideDialog(null);
            }
        }
    }
}
