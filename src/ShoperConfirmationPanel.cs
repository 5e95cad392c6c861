/*
 * Drives a popup that shows either a plain message or a yes/no question. Show sets a localized
 * term with parameters, shows or hides the two buttons, and enables the panel's Canvas after a
 * short unscaled delay. Selecting a button swaps which icon loops its sprite animation, which
 * label shows and which button is tinted, and it pulses the button's size. OnAccept and OnCancel
 * hide the panel and then call the callbacks registered through the setters. Visibility is simply
 * the Canvas's enabled state, which IsActive reads.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using System.Collections.Generic;
using I2.Loc;
using EvsaLin;
using EvsaLin.Languages;

public class ShoperConfirmationPanel : MonoBehaviour
{
    [Header("Shoper Confirmation")]
    public Text text;
    public Text textYes;
    public Text textNo;
    public Image imageAccept;
    public Image imageCancel;
    public Button buttonAccept;
    public Button buttonCancel;
    public SpriteAnimationData animationYes;
    public SpriteAnimationData animationNo;
    public Color colorSelected;
    public Color colorNormal;

    private Action _acceptCallback;
    private Action _cancelCallback;

    private Localize _localization;
    private LocalizationParamsManager _localizationParams;

    private bool _waitingForUserInput;

    void Awake()
    {
        // Both icons start on their first frame with labels hidden, so neither button looks
        // selected.
        imageAccept.sprite = animationYes.sprites[0];
        imageCancel.sprite = animationNo.sprites[0];
        textYes.enabled = false;
        textNo.enabled = false;

        buttonAccept.GetOrAddComponent<SelectableEvents>().OnSelectEvent += OnAcceptSelected;
        buttonCancel.GetOrAddComponent<SelectableEvents>().OnSelectEvent += OnCancelSelected;

        // The Localize and LocalizationParamsManager components must sit on the same object as the
        // text, since Show uses them directly.
        _localization = text.GetComponent<Localize>();
        _localizationParams = text.GetComponent<LocalizationParamsManager>();
    }

    void OnCancelSelected()
    {
        // The accept animation is stopped and reset first, so only one button animates at a time.
        imageAccept.DOKill();
        imageAccept.sprite = animationYes.sprites[0];
        textYes.enabled = false;

        // SetLoops(-1) loops forever, and SetUpdate(true) ignores Time.timeScale, so it keeps
        // playing while the game is paused.
        animationNo.PlayOnImage(imageCancel, false).SetLoops(-1).SetUpdate(true); //FORCE UPDATE
        textNo.enabled = true;

        buttonAccept.GetComponent<Image>().color = colorNormal;
        buttonCancel.GetComponent<Image>().color = colorSelected;

        PlaySelectedAnimation(buttonCancel.targetGraphic.transform as RectTransform);
    }

    void OnAcceptSelected()
    {
        imageCancel.DOKill();
        imageCancel.sprite = animationNo.sprites[0];
        textNo.enabled = false;

        animationYes.PlayOnImage(imageAccept, false).SetLoops(-1).SetUpdate(true); //FORCE UPDATE
        textYes.enabled = true;

        buttonAccept.GetComponent<Image>().color = colorSelected;
        buttonCancel.GetComponent<Image>().color = colorNormal;

        PlaySelectedAnimation(buttonAccept.targetGraphic.transform as RectTransform);
    }

    protected void PlaySelectedAnimation(RectTransform rect)
    {
        // Restart returns how many tweens on this rect were restarted; 0 means none exists yet, so
        // a new one is built. From() animates from the enlarged size back to the current size over
        // 0.3 s. Example: with the constant at 0.6, it starts at 1.2 times the size. OnKill puts
        // the original size back.
        int restart = DOTween.Restart(rect);
        if (restart == 0) //the tween doesn't exist, we played the animation for the firts time or it has been killed
        {
            Vector2 initialSize = rect.sizeDelta;
            rect.DOSizeDelta(rect.sizeDelta * Constants.GetFloat("inventorySlotSelectPunchValue") * 2.0f, 0.3f).SetUpdate(true).From().OnKill(() =>
            {
                rect.sizeDelta = initialSize;
            });
        }
    }

    public void Show(string I2key, bool showAcceptButtons = false, params KeyValuePair<string,string>[] I2params)
    {
        // Only question popups wait for input; message-only popups never report waiting.
        _waitingForUserInput = showAcceptButtons;

        // Old parameters are cleared, so values from a previous Show do not carry into this text.
        _localizationParams._Params.Clear();
        for (int i = 0; i < I2params.Length; ++i)
        {
            _localizationParams.SetParameterValue(I2params[i].Key, I2params[i].Value);
        }
        _localization.SetTerm(I2key);

        //Show after a delay because of the Localization.Get() delay 
        DOVirtual.DelayedCall(0.1f, () =>
        {
            // The Canvas is added if it is missing. Enabling it makes the panel visible, and
            // cancel is preselected only when the buttons are active.
            this.gameObject.GetOrAddComponent<Canvas>().enabled = true;

            if (buttonCancel.isActiveAndEnabled)
            {
                this.buttonCancel.Select();
            }
        }, true);

        // Buttons switch immediately, ahead of the delayed Canvas enable.
        this.buttonAccept.gameObject.SetActive(showAcceptButtons);
        this.buttonCancel.gameObject.SetActive(showAcceptButtons);

        textYes.enabled = false;
        textNo.enabled = showAcceptButtons;

        if (!showAcceptButtons)
        {
            // Without buttons the text box widens from 125 to 210 so it fills the space they would
            // take.
            this.text.rectTransform.sizeDelta = new Vector2(210, 55);
        }
        else
        {
            this.text.rectTransform.sizeDelta = new Vector2(125, 55);
        }
    }

    public void Hide()
    {
        this.gameObject.GetOrAddComponent<Canvas>().enabled = false;
        // Passing true completes the sprite tweens as they are killed.
        imageAccept.DOKill(true);
        imageCancel.DOKill(true);
    }

    public void SetAcceptCallback(Action callback)
    {
        _acceptCallback = callback;
    }

    public void SetCancelCallback(Action callback)
    {
        _cancelCallback = callback;
    }

    public bool IsActive()
    {
        return this.gameObject.GetOrAddComponent<Canvas>().enabled;
    }

    public bool IsWaitingForUserInput()
    {
        // True only while the panel is visible and it was shown with buttons.
        return IsActive() && _waitingForUserInput;
    }

    public void OnAccept()
    {
        // State is reset and the panel hidden before the callback runs, so a callback that calls
        // Show again is not undone.
        _waitingForUserInput = false;
        textYes.enabled = false;
        Hide();
        if (_acceptCallback != null)
        {
            _acceptCallback();
        }
    }

    public void OnCancel()
    {
        _waitingForUserInput = false;
        textNo.enabled = false;
        Hide();
        // Cancel follows the same order as accept: reset, hide, then the optional callback.
        if(_cancelCallback != null)
        {
            _cancelCallback();
        }
    }
}
