/*
 * Handles talking to the shop helper and the contract that lets it sell stock while the shop is
 * closed. On interaction with the shop closed, it first pays out any sales recorded in the save
 * slot. Otherwise it runs a coroutine conversation that shows localized pages and, for a contract,
 * waits on a yes/no dialog whose callbacks set _accepted or _cancel. Accepting the selling
 * contract switches the helper mind to sell mode and watches the time of day. The shop opening
 * switches it to guard mode and empties the helper chest.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ActionTrigger))]
public class ShopHelperEmployer : MonoBehaviour, IActionable
{
    private ActionTrigger _actionTrigger;
    private CitizenDialog _dialog;
    private InteractiveDialog _interactiveDialog;

    private Agent _agent;
    private ShopHelperMind _helperMind;

    private bool _shopClosed;
    private bool _shopHelperPurchased;

    public Sprite portrait;

    [Space]
    public GameObject gameObjectWarningSignal;

    /// <summary>
    /// Set by the accept and cancel callbacks while the yes/no dialog waits, and reset after the
    /// contract dialogs read them.
    /// </summary>
    private bool _accepted;
    private bool _cancel;
    
    private void Start()
    {
        _actionTrigger = GetComponent<ActionTrigger>();

        var dialogResource = Resources.Load("Citizen/CitizenDialog") as GameObject;

        _dialog = Instantiate(dialogResource).GetComponent<CitizenDialog>();
        
        // The yes/no dialog is parented under the GUI canvas at unit scale, and accept and cancel
        // are wired to it once here.
        _interactiveDialog = (Instantiate(Resources.Load("Dialogs/InteractiveDialog")) as GameObject).GetComponent<InteractiveDialog>();
        var canvas = GameObject.Find("Canvas - GUI");
        _interactiveDialog.transform.parent = canvas.transform;
        _interactiveDialog.GetRectTransform().localScale = Vector3.one;
        _interactiveDialog.Init( OnCancelContract, OnAcceptContract);

        _helperMind = gameObject.GetComponentInParent<ShopHelperMind>();
        _agent = gameObject.GetComponentInParent<Agent>();

        // listen for when the shop opens
        ShopManager.OnShopOpen += ShopManager_OnShopOpen;


        var sl = GameManager.Instance.currentGameSlot;
        // The warning shows only when the slot records helper sales and its chest has at least one
        // entry with a name.
        gameObjectWarningSignal.SetActive(sl.shopSaveInfo.helperSoldItems && sl.shopSaveInfo.helperChest.items.Find(x=> !string.IsNullOrEmpty(x.name)) != null);

        transform.Reset();
    }

    private void ShopManager_OnShopOpen()
    {
        // Each shop opening puts the helper on guard, blocks talking and empties the helper chest.
        _helperMind.ChangeToGuardMode();
        _actionTrigger.BlockInteraction();

        //reset his chest
        var sl = GameManager.Instance.currentGameSlot;
        ShopManager.Instance.references.shopHelperChest.Empty();
        gameObjectWarningSignal.SetActive(false);
    }


    private void OnDestroy()
    {
        // Removes the static handler so the shop opening no longer calls a destroyed component.
        ShopManager.OnShopOpen -= ShopManager_OnShopOpen;
    }

    /// <summary>
    /// On the first enable this runs before Start sets _helperMind; the mind is touched only once a
    /// contract is purchased, which cannot be true yet.
    /// </summary>
    private void OnEnable()
    {
        _shopClosed = ShopManager.Instance.IsShopClosed;
        if ( _shopClosed && _shopHelperPurchased ) {
            _helperMind.ChangeToSellMode();
        }
    }

    public void OnWillInteract()
    {
        _shopClosed = ShopManager.Instance.IsShopClosed;
        if ( _shopClosed )
        {
            var sl = GameManager.Instance.currentGameSlot;
            // Same test as the warning signal, so pending sales are paid before any dialog can
            // start.
            if ( sl.shopSaveInfo.helperSoldItems && sl.shopSaveInfo.helperChest.items.Find(x=> !string.IsNullOrEmpty(x.name)) != null )
            {
                // pay what the helper sold while we were away
                int gold = 0;
                var soldItems = new List<ItemMaster>();
                for ( int i = 0; i < sl.shopSaveInfo.helperChest.items.Count; i++ ) {
                    var itemInfo = sl.shopSaveInfo.helperChest.items[i];
                    if ( !string.IsNullOrEmpty(itemInfo.name) ) {
                        var master = ItemDatabase.GetItemByName(itemInfo.name);
                        int price = ItemPriceManager.Instance.GetCorrectPrice(master);
                        gold += price * itemInfo.quantity;
                        soldItems.Add(master);
                    }
                }
                // Keeps 1 minus the helper's share, truncated: entries 10×3 and 11×1 total 41, and
                // with a share of 0.25 that is 30.75, paid as 30.
                gold = (int)(gold * (1f - Constants.GetFloat("shopHelperSellPercentage")));

                HeroStatistics.Instance.RegisterHelperSell(soldItems, gold);
                HeroMerchant.Instance.addGold(gold);

                // Clears both the saved chest and the scene chest so the same sales cannot be paid
                // twice.
                sl.shopSaveInfo.helperChest.items.Clear();
                sl.shopSaveInfo.helperSoldItems = false;
                ShopManager.Instance.references.shopHelperChest.Empty();
                gameObjectWarningSignal.SetActive(false);

                GUIManager.Instance.GoToShopResultsPanel(true);
                // Waits for the results panel to close before deciding whether the helper leaves.
                GUIManager.OnPanelChange += GUIManager_OnPanelChange;
                return;
            }

            StartCoroutine(_shopHelperPurchased ? SellReminderDialog() : SellDialog());
        }
    }

    /// <summary>
    /// A null panel means the panel closed. The handler removes itself so it runs once, and in the
    /// afternoon it deactivates the trigger and destroys the helper.
    /// </summary>
    private void GUIManager_OnPanelChange( Panel obj )
    {
        if ( obj == null ) {
            GUIManager.OnPanelChange -= GUIManager_OnPanelChange;
            if ( TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon ) {
                _actionTrigger.DeactivateWithCollider();
                Destroy(_helperMind.gameObject);
            }
        }
    }

    /// <summary>
    /// Freezes the hero and panels and blocks the trigger for the conversation; EndConversation
    /// lifts the first two, and the sell dialogs unblock the trigger themselves.
    /// </summary>
    void StartConversation() 
    {
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        GUIManager.Instance.canOpenPanels = false;

        _actionTrigger.BlockInteraction();
    }

    void EndConversation()
    {
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        GUIManager.Instance.canOpenPanels = true;
    }

    /// <summary>
    /// Shows each token as one page. A press during the text animation completes it, a further
    /// press moves on, and the dialog is hidden after the last page.
    /// </summary>
    IEnumerator ShowDialogInteraction(string[] tokens)
    {
        foreach ( var s in tokens )
        {
            _dialog.ShowDialog(s, portrait);
            
            // put pause between that way is not possible to listen an input action once shows a dialog.
            yield return null;
		
	        while ( _dialog.IsAnimatingText() )
	        {
		        if ( InputActionsManager.Instance.actions.Action1.WasPressed ||
		             InputActionsManager.Instance.actions.Action2.WasPressed )
		        {
			        _dialog.CompleteTextAnimation();
		        }
		        yield return null;
	        }

            while ( !InputActionsManager.Instance.actions.Action1.WasPressed && !InputActionsManager.Instance.actions.Action2.WasPressed  )
            {
                yield return null;
            }
        }

        _dialog.HideDialog();
    }

    IEnumerator SellReminderDialog()
    {
        StartConversation();

        // Pages split on "(n)" keeping empty pieces, so "A(n)B" gives pages "A" and "B", and a
        // trailing "(n)" adds an empty page.
        var enumerator = ShowDialogInteraction(EvsaLin.Languages.I2.Localization.Get("GUI/SHOP_HELPER_SHOPER_REMINDER").Split(new string[] { "(n)" }, StringSplitOptions.None));
        // Yielding the nested enumerator makes Unity run it to completion before continuing.
        yield return enumerator;

        // Interaction is re-enabled 0.2 s after the conversation ends rather than at once.
        DOVirtual.DelayedCall(.2f, _actionTrigger.UnblockInteraction);
        
        EndConversation();
    }

    IEnumerator SellDialog()
    {
        StartConversation();
        
        var enumerator = ShowDialogInteraction(EvsaLin.Languages.I2.Localization.Get("GUI/SHOP_HELPER_SHOPER_CONTRACT")
            .Replace("{[CONTRACT_SELL_PRICE]}", (Constants.GetFloat("shopHelperSellPercentage")*100f ).ToString("#0.") )
            .Split(new string[]{ "(n)" }, StringSplitOptions.None));
        yield return enumerator;

        _interactiveDialog.ShowDialog();

        // Waits both for the open animation and for a button press; the callbacks hide the dialog
        // and end the wait.
        while ( _interactiveDialog.IsAnimating() || _interactiveDialog.IsWaitingForResponse ) {
            yield return null;
        }
        _interactiveDialog.HideDialog();

        if ( _accepted ) {
            _accepted = false;
            // Accepting keeps the shop from being opened, hooks time-of-day changes and switches
            // the helper to selling.
            ShopManager.Instance.canOpenShop = false;

            //listen for when we can sell items
            TimeManagerV2.Instance.OnDayTimeChange += TimeManagerV2_OnDayTimeChange;
            _shopHelperPurchased = true;

            _helperMind.ChangeToSellMode();
        }

        _cancel = false;

        DOVirtual.DelayedCall(.2f, _actionTrigger.UnblockInteraction);
        EndConversation();
    }

    private void WorldDungeonDoor_OnDungeonPortalActivate( ItemMaster.Culture arg1, bool arg2 )
    {
        SellItems();
    }

    /// <summary>
    /// In the afternoon the chest despawns and stops taking clicks only if the hero is in the shop;
    /// any other time change just disables its collider.
    /// </summary>
    private void TimeManagerV2_OnDayTimeChange( DayTime obj )
    {
        if ( obj == DayTime.Afternoon ) {
            if ( ShopManager.Instance.isWillInShop ) {
                ShopManager.Instance.references.shopHelperChest.GetComponent<Animator>().SetTrigger("DeSpawn");
                ShopManager.Instance.references.shopHelperChest.GetComponent<Collider2D>().enabled = false;
            }
        }
        else {
            ShopManager.Instance.references.shopHelperChest.GetComponent<Collider2D>().enabled = false;
        }

    }

    /// <summary>
    /// Pays each occupied chest slot quantity × price × (1 − share), truncated per item, so 3 items
    /// at 10 with a share of 0.25 pay 22. Each slot is emptied and its object destroyed, and the
    /// purchase flag is cleared whenever a chest exists, even an empty one.
    /// </summary>
    void SellItems()
    {
        // sell every thing on the helper's seller chest.
        var chest = ShopManager.Instance.references.shopHelperChest;
        if ( chest )
        {
            var itemIndexes = chest.GetItemIndexes();
            float sellPercentage = Constants.GetFloat("shopHelperSellPercentage");
            for ( int i = 0; i < itemIndexes.Count; i++ ) {

                var index = itemIndexes[i];
                var item = chest.ChestContent[index];

                if ( item ) {

                    HeroMerchant.Instance.addGold( (int)(item.Quantity * ItemPriceManager.Instance.GetCorrectPrice(item.master) * (1f - sellPercentage)));

                    chest.SetItem(null, index);
                    Destroy(item.gameObject);
                }
            }

            _shopHelperPurchased = false;
        }
    }
    
    /// <summary>
    /// The guard cost is charged only when the player accepts and the hero holds at least that much
    /// gold; otherwise the refusal page is shown and nothing changes. Both flags are reset on every
    /// path.
    /// </summary>
    IEnumerator GuardDialog()
    {
        StartConversation();
        
        int cost = Constants.GetInt("shopHelperGuardCost");
        var enumerator = ShowDialogInteraction(EvsaLin.Languages.I2.Localization.Get("GUI/SHOP_HELPER_GUARD_CONTRACT")
            .Replace("{[CONTRACT_GUARD_PRICE]}", cost.ToString())
            .Split(new string[] { "(n)" }, StringSplitOptions.None));
        yield return enumerator;

        _interactiveDialog.ShowDialog();

        while ( _interactiveDialog.IsAnimating() || _interactiveDialog.IsWaitingForResponse ) {
            yield return null;
        }
        _interactiveDialog.HideDialog();

        if ( _accepted ) {
            if ( HeroMerchant.Instance.heroMerchantStats.gold.Value >= cost ) {

                HeroMerchant.Instance.addGold(-cost);

                enumerator = ShowDialogInteraction(EvsaLin.Languages.I2.Localization.Get("GUI/SHOP_HELPER_GUARD_CONTRACT_SIGNED").ToString().Split(new string[] { "(n)" }, StringSplitOptions.None));
                yield return enumerator;

                _helperMind.ChangeToGuardMode();
                _shopHelperPurchased = true;
            }
            else {

                enumerator = ShowDialogInteraction(EvsaLin.Languages.I2.Localization.Get("GUI/SHOP_HELPER_GUARD_NOT_ENOUGH_GOLD").ToString().Split(new string[]{ "(n)"}, StringSplitOptions.None));
                yield return enumerator;
            }
        }
        _accepted = false;
        _cancel = false;

        EndConversation();
    }

    public string GetInstantActionText()
    {
        return EvsaLin.Languages.I2.Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsInstantActionBlocked()
    {
        return false;
    }

    /// <summary>
    /// Only the instant talk action is offered; the long-press action is always blocked.
    /// </summary>
    public bool IsLongPressedActionBlocked()
    {
        return true;
    }

    public void Update()
    {

        // Keeps open dialogs on the helper. With none open, the helper turns to the hero within 20
        // units and otherwise faces down and stops overriding its facing.
        if ( _dialog.isActiveAndEnabled ) {
            _dialog.transform.position = transform.position;
        }
        else {

            if ( Vector3.Distance(transform.position, HeroMerchant.Instance.transform.position) < 20f ) {
                _agent.GetComponent<VisitorAnimations>().LookTo(HeroMerchant.Instance.transform.position);
            }
            else {
                _agent.GetComponent<VisitorAnimations>().LookTo(transform.position + Vector3.down, false);
                _agent.GetComponent<VisitorAnimations>().StopOverridingFacing();

            }
        }

        if ( _interactiveDialog.isActiveAndEnabled ) {
            _interactiveDialog.transform.position = transform.position;
        }
    }

    private void OnCancelContract()
    {
        _cancel = true;
        _interactiveDialog.HideDialog();
    }

    /// <summary>
    /// Both callbacks hide the dialog, which ends the wait loop in the contract coroutines.
    /// </summary>
    private void OnAcceptContract()
    {
        _accepted = true;
        _interactiveDialog.HideDialog();
    }
}
