/*
 * Lets the hero sleep through a long-press action while the shop is closed, which advances the
 * time of day. SleepInBed locks input and fades out. The fade callback,
 * ChangeDayTimeEffectFromBed, saves and swaps the day time. Two seconds later ReturnToGame fades
 * back in, and from the fade-in callback the action trigger is turned back on after 3.5 seconds.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin;
using System;
using UnityEngine;

public class Bed : MonoBehaviour, IActionable
{
    public bool blocked;

    private ActionTrigger trigger;

    private void Start()
    {
        trigger = GetComponentInChildren<ActionTrigger>();
    }

    public string GetInstantActionText()
    {
        return string.Empty;
    }

    /// <summary>
    /// Only the long-press sleep action is offered, so the instant action is reported as blocked.
    /// </summary>
    public bool IsInstantActionBlocked()
    {
        return true;
    }

    public string GetLongPressedActionText()
    {
        return EvsaLin.Languages.I2.Localization.Get("GUI/ACTION_TRIGGER_SLEEP");
    }

    /// <summary>
    /// Requires a closed shop and a hero that can move. Panels, pause and movement are locked, and
    /// the trigger collider is switched off, so the sleep cannot start again while the transition
    /// runs.
    /// </summary>
    public void SleepInBed()
    {
        if (ShopManager.Instance.IsShopClosed && HeroMerchant.Instance.heroMerchantController.canMove)
        {
            GUIManager.Instance.canOpenPanels = false;
            GUIManager.Instance.canOpenPause = false;
            MasterAudio.PlaySound("shop_bed_sleep");
            GUIManager.Instance.FadeOut(new Action(ChangeDayTimeEffectFromBed), 0.5f);
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
            trigger.DeactivateWithCollider();
        }
    }

    private void ChangeDayTimeEffectFromBed()
    {
        // Prices and culture info are saved before the day time is swapped. The slot save and the
        // dungeon save hook run after the swap.
        GameManager.Instance.SaveLastPrizePerItem();
        GameManager.Instance.SaveCultureInfo();
        TimeManagerV2.Instance.SwapDayTime();
        GameManager.Instance.SaveSlotOnGoToDungeon(true);
        ShopManager.Instance.GameSlot_OnSaveToDungeon(GameManager.Instance.currentGameSlot);
        DOVirtual.DelayedCall(2f, new TweenCallback(ReturnToGame));
        // Any ShopHelper object in the scene is destroyed when the day changes.
        ShopHelper shopHelper = FindObjectOfType<ShopHelper>();
        if (shopHelper)
        {
            Destroy(shopHelper.gameObject);
        }
    }

    private void ReturnToGame()
    {
        HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
        ShopManager.Instance.PlayWillBedAnimation();
        GUIManager.Instance.FadeIn(delegate
        {
            // Invoke calls the method by name, so renaming ActivateAction breaks this re-enable
            // without any compile error.
            Invoke("ActivateAction", 3.5f);
            GUIManager.Instance.DisableCurrentPanel();
            GUIManager.Instance.dayAfternoonPanel.SetAngle(TimeManagerV2.Instance.CurrrentDayTime);
            GUIManager.Instance.dayAfternoonPanel.PlayWheelBounceAnimation();
        }, 0.5f, true);
    }

    private void ActivateAction()
    {
        trigger.ActivateWithCollider();
    }

    public bool IsLongPressedActionBlocked()
    {
        // Blocked when flagged, when the shop is not closed, or while the shop is waiting both to
        // close and for a result.
        return (blocked || !ShopManager.Instance.IsShopClosed) || (ShopManager.Instance.IsWaitingToCloseShop && ShopManager.Instance.IsShopWaitingForResult);
    }

    public void PlayPavementStepSounds()
    {
        MasterAudio.PlaySound("will_step_town_pavement");
    }
}
