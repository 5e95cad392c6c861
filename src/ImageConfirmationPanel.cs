/*
 * Shows a sprite or a spawned prefab over a dimmed backdrop and, after a delay, reveals a
 * confirmation button that the A button accepts. Enable fades the panel in, hides the HUD and
 * blocks pause and other panels. ShowImage or ShowPrefab has to come after Enable, because Enable
 * kills any pending confirmation tween. Input stays off until the delayed ShowConfirmation turns
 * it on. Confirming plays a sound, raises OnImageConfirmed, hides the popup and calls Disable,
 * which restores the saved GUI and HUD state and destroys the prefab instance.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class ImageConfirmationPanel : Panel
{
    public static Action OnImageConfirmed;
    public CanvasGroup canvasGroup;
    public Image image;
    public Image fade;
    public CanvasGroup coonfirmationButton;

    /// <summary>
    /// Set only by ShowConfirmation and cleared by Enable; while it is false, the A button gets
    /// only the base handling.
    /// </summary>
    bool _awaitingConfirmation;
    Tween _confirmationTween;
    bool isHUDEnabled;
    private GameObject prefabInstance;
    bool canOpenPause;
    bool canOpenPanels;

    public override void Enable()
    {
        if (_confirmationTween != null)
            _confirmationTween.Kill();

        var duration = 0.5f;
        canvasGroup.alpha = 0;
        image.DOFade(0, 0);
        coonfirmationButton.DOFade(0, 0);
        canvasGroup.DOFade(1, duration);

        // Captured before HideAll, so Disable calls ShowAll only when the HUD was visible on
        // entry.
        isHUDEnabled = !HUDManager.Instance.isHidden;
        HUDManager.Instance.HideAll();

        // Both flags are written back in Disable, so an Enable followed by a Disable leaves them
        // as they were.
        canOpenPause = GUIManager.Instance.canOpenPause;
        GUIManager.Instance.canOpenPause = false;

        canOpenPanels = GUIManager.Instance.canOpenPanels;
        GUIManager.Instance.canOpenPanels = false;

        _awaitingConfirmation = false;

        base.Enable();
    }

    public void ShowPrefab(GameObject prefab, float durationUntilConfirmation = 5f, float fadeAmount = 0.785f)
    {
        receiveInput = false;

        fade.DOFade(fadeAmount, 1f);
        prefabInstance = Instantiate(prefab, transform);
        prefabInstance.transform.Reset();

        // Stored so that a later Enable can kill it before it fires.
        _confirmationTween = DOVirtual.DelayedCall(durationUntilConfirmation, ShowConfirmation);
    }

    public void ShowImage(Sprite sprite, float durationUntilConfirmation = 5f, float fadeAmount = 0.785f)
    {
        receiveInput = false;

        fade.DOFade(fadeAmount, 1f);
        image.sprite = sprite;
        image.SetNativeSize();
        image.DOFade(1, 1);

        _confirmationTween = DOVirtual.DelayedCall(durationUntilConfirmation, ShowConfirmation);
    }

    void ShowConfirmation()
    {
        coonfirmationButton.DOFade(1, 0.5f);
        _awaitingConfirmation = true;
        receiveInput = true;
    }

    public override void Disable()
    {
        receiveInput = false;

        var duration = 0.5f;
        canvasGroup.DOFade(0, duration);
        image.DOFade(0, duration);

        GUIManager.Instance.canOpenPause = canOpenPause;
        GUIManager.Instance.canOpenPanels = canOpenPanels;

        if (prefabInstance)
        {
            Destroy(prefabInstance);
            prefabInstance = null;
        }

        if (isHUDEnabled)
            HUDManager.Instance.ShowAll();

        base.Disable();
    }

    public override bool OnAButtonPressed(bool repeated = false)
    {
        if (_awaitingConfirmation)
        {
            MasterAudio.PlaySound("gui_press_button");
            OnImageConfirmed?.Invoke();
            GUIManager.Instance.HidePopUp();
            Disable();
        }

        return base.OnAButtonPressed(repeated);
    }
}
