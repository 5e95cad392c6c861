/*
 * Shows a progress diagram that marks crosses and paths up to the furthest culture defeated, while
 * the player cannot move. Enable fades the panel in, locks movement, works out the culture from
 * the save slot's defeat bits and the boss culture, and two seconds later fades in the confirm
 * button and accepts input. A press of A that is not a repeat fades everything out, and only after
 * the button fade finishes does the base Disable run and movement return.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DiagramPanel : Panel {
    public List<Image> crosses;
    public List<Image> paths;

    public CanvasGroup canvasGroup;
    public CanvasGroup buttonGroup;

    public Color disabledPathColor;
    public Color enabledPathColor;

    bool _awaitingConfirmation;

    public override void Enable() {
        base.Enable();
        
        // Input stays off until ShowConfirmation runs two seconds later.
        receiveInput = false;

        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();

        _awaitingConfirmation = false;
        var duration = 0.5f;
        canvasGroup.alpha = 0f;
        canvasGroup.DOFade(1f, duration);

        buttonGroup.alpha = 0f;
        DOVirtual.DelayedCall(2f, ShowConfirmation);

        var discoveredCulture = -1;
        var gameSlot = GameManager.Instance.currentGameSlot;
        var cultureDefeated = ItemMaster.Culture.Merchant;
        var bowDefeatedCulture = GameManager.Instance.bossDefeatedCulture;
        // Bits 0 to 4 of culturesDefeated each mark a culture, and later bits overwrite earlier
        // ones, so the highest set bit wins. A value of 5 (bits 0 and 2) gives culture 2.
        for (int i = 0; i < 5; ++i) {
            if (((int) Mathf.Pow(2, i) & gameSlot.culturesDefeated) > 0)
                cultureDefeated = (ItemMaster.Culture) i;
        }

        // The boss culture is used when it is higher than that result, except for the Developer
        // culture.
        if (bowDefeatedCulture != ItemMaster.Culture.Developer && (int) bowDefeatedCulture > (int) cultureDefeated)
            cultureDefeated = bowDefeatedCulture;

        discoveredCulture = (int) cultureDefeated;

        var colorInactive = new Color(1f, 1f, 1f, 0f);
        var colorActive = new Color(1f, 1f, 1f, 1f);

        for (int i = 0; i < crosses.Count; ++i) {
            // Culture n lights entries 0 to n−1. A culture of 3 lights crosses and paths 0, 1 and
            // 2 and leaves the rest dimmed.
            if (discoveredCulture - 1 >= i) {
                crosses[i].color = colorActive;
                paths[i].color = enabledPathColor;
            } else {
                crosses[i].color = colorInactive;
                paths[i].color = disabledPathColor;
            }
        }
    }

    void ShowConfirmation() {
        buttonGroup.DOFade(1f, 0.5f);
        receiveInput = true;
    }

    public override void Disable() {
        receiveInput = false;

        var duration = 0.5f;
        canvasGroup.alpha = 1f;
        canvasGroup.DOFade(0f, duration);
        buttonGroup.DOFade(0f, duration)
            .OnComplete(() => {
                // The base Disable is deferred to the end of the button fade, so the panel stays
                // up while it fades out.
                base.Disable();
                HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
                HeroMerchant.Instance.heroMerchantController.AllowMovement();
            });
    }

    public override bool OnAButtonPressed(bool repeated = false) {
        // Held-button repeats are ignored, so one press closes the panel once.
        if (base.OnAButtonPressed(repeated) && !repeated) {
            _awaitingConfirmation = false;
            Disable();
            return true;
        }

        return false;
    }
}
