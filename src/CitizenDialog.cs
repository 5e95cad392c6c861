/*
 * Shows a citizen's speech bubble on the GUI canvas and types its text out. ShowDialog fills the
 * parameters, wraps and colours the text, sizes the background around the text and an optional
 * portrait, then reveals the text with a speed-based tween while the dialogue sound plays.
 * HideDialog fades the bubble out under a shared tween id, and the next ShowDialog completes those
 * fades first. A static field holds the dialog that is open; ShowDialog sets it and the hide fade
 * clears it when it ends. CheckOrientation mirrors the layout when the bubble's viewport position
 * passes 0.55 on either axis.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CitizenDialog : MonoBehaviour
{
    public RichTextColorTable colorTable;
    /// <summary>
    /// Set by ShowDialog and cleared only in the hide fade's OnComplete, so it stays set until a
    /// hide has fully faded.
    /// </summary>
    public static CitizenDialog conversationOpened;

    private Tween _dialogTextTween;
    private Tween _dialogCanvasTween;

    private Text _dialogText;
    private CanvasGroup _dialogTextCanvas;
    private CanvasGroup _dialogCanvas;
    private Image _dialogPortrait;
    private Image _dialogNextButton;
    private RectTransform _dialogBackgroundRect;

    public bool stayFlippedH;
    public bool stayFlippedV;

    bool _flippedH;
    bool _flippedV;

    /// <summary>
    /// Both hide fades carry this id, so ShowDialog can complete them together with one call.
    /// </summary>
    const string HIDE_TWEEN_ID = "HIDE_TWEEN_ID";

    public bool IsFlippedHorizontal
    {
        // The setter flips only when the value changes, because the flip methods toggle rather
        // than set.
        get => _flippedH;
        set
        {
            if (_flippedH != value)
                FlipHorizontally();
        }
    }

    public bool IsFlippedVertical
    {
        get => _flippedV;
        set
        {
            if (_flippedV != value)
                FlipVertically();
        }
    }

    public bool Active { get; internal set; }

    private void Awake()
    {
        GameManager.Instance.OnExitToMainMenu += OnExitToMainMenu;

        // Awake expects this hierarchy: child 1 is the background, whose child 0 is the portrait
        // and child 2 the next button; child 0 of the root is the part mirrored by scale on flips.
        transform.SetParent(GameObject.Find("Canvas - GUI").transform);
        transform.Reset();

        _dialogCanvas = GetComponent<CanvasGroup>();
        _dialogText = GetComponentInChildren<Text>();
        _dialogTextCanvas = _dialogText.GetComponent<CanvasGroup>();
        _dialogBackgroundRect = transform.GetChild(1).gameObject.GetRectTransform();
        _dialogPortrait = _dialogBackgroundRect.GetChild(0).GetComponent<Image>();
        _dialogNextButton = _dialogBackgroundRect.GetChild(2).GetComponent<Image>();
    }

    private void OnExitToMainMenu()
    {
        if (Active)
        {
            HideDialog();
            // The object is destroyed 0.2 s after the hide starts.
            Destroy(gameObject, 0.2f);
        }
    }

    private void OnDestroy()
    {
        // A destroyed GameManager tests false, so the unsubscribe is skipped when it is already
        // gone.
        if (GameManager.Instance)
            GameManager.Instance.OnExitToMainMenu -= OnExitToMainMenu;
    }

    public void ShowDialog(string text, Sprite portrait = null, Material portraitMaterial = null, params KeyValuePair<string, string>[] textParams)
    {
        Active = true;
        // Completing rather than just killing the hide tweens makes their fade-outs and OnComplete
        // run now, so a pending close cannot finish later over this new dialog; the conversation
        // is marked as this one after that OnComplete has cleared it.
        DOTween.Kill(HIDE_TWEEN_ID, true);
        conversationOpened = this;
        // Starting from alpha 0 makes a newly activated bubble fade in instead of showing at its
        // last alpha.
        if (gameObject.activeInHierarchy == false) _dialogCanvas.alpha = 0;
        gameObject.SetActive(true);
        _dialogCanvasTween?.Kill(true);
        HeroMerchant.Instance.heroMerchantController.StopVibration();
        // Placeholders take the form {[key]}; with key "gold" and value "5", "{[gold]}" becomes
        // "5".
        if (textParams.Length > 0)
            for (int i = 0; i < textParams.Length; i++)
                text = text.Replace("{[" + textParams[i].Key + "]}", textParams[i].Value);
        
        // Unescaping comes before wrapping, so escaped line breaks count when lines are split.
        text = Regex.Unescape(text);
        
        // Wordwrap
        text = string.Join("\n", text.SplitLines(20));

        if (colorTable)
            text = colorTable.CheckTable(text);

        // The full text is set first so the preferred sizes measure the final string; it is
        // cleared later for typing.
        _dialogText.text = text;
        _dialogText.fontSize = 10;
        LayoutRebuilder.ForceRebuildLayoutImmediate(_dialogText.rectTransform);
        Vector2 backgroundSize = new Vector2();
        // For a 100 by 40 text this gives 100+13+15+25 = 153 by 66; a portrait 48 wide adds 56 to
        // make 209, raises the height to 86 and moves the text to x 62.5.
        backgroundSize.x = _dialogText.preferredWidth + 13 + 15;
        backgroundSize.y = _dialogText.preferredHeight + 13 + 13;
        backgroundSize.x += 25;

        if (portrait)
        {
            if (portraitMaterial)
            {
                _dialogPortrait.material = portraitMaterial;
            }
            _dialogPortrait.sprite = portrait;
            _dialogPortrait.DOFade(1, 0.2f).SetDelay(0.2f).SetUpdate(false);
            _dialogPortrait.SetNativeSize();
            float offset = portrait.rect.size.x + 8f;
            backgroundSize.x += offset;
            backgroundSize.y = Mathf.Max(86, backgroundSize.y);
            _dialogText.rectTransform.anchoredPosition = new Vector2(6.5f + offset, -13);
        }
        else
        {
            _dialogPortrait.sprite = null;
            _dialogPortrait.DOFade(0, 0);
            _dialogText.rectTransform.anchoredPosition = new Vector2(13, -13);
        }

        _dialogBackgroundRect.DOSizeDelta(backgroundSize, 0.2f).OnComplete(() => { _dialogText.enabled = true; }).SetUpdate(false);
        _dialogTextCanvas.DOFade(1, 0.1f).SetDelay(0.2f).SetUpdate(false);
        _dialogCanvas.DOFade(1, 0.1f);

        // Start scrolling text
        _dialogText.text = string.Empty;
        _dialogNextButton.DOKill(true);
        _dialogNextButton.overrideSprite = null;
        PlayDialogInProgressSound();
        // The TextSpeed option, 1 by default, indexes these; being speed-based, 24 means 24
        // characters per second.
        float[] speeds = { 12, 24, 50 };
        float textSpeed = speeds[OptionsManager.Get("GAME", "TextSpeed", 1)];
        // Clearing the tween here is what makes IsAnimatingText report false once typing ends.
        _dialogTextTween = _dialogText.DOText(text, textSpeed).SetSpeedBased().SetEase(Ease.Linear).OnComplete(() =>
        {
            StopDialogInProgressSound();
            _dialogTextTween = null;
        }).SetUpdate(false);
    }

    public void CheckOrientation()
    {
        Vector3 position = Camera.main.WorldToViewportPoint(transform.position);
        bool setH = _flippedH;
        bool setV = _flippedV;
        // Past 0.55 of the viewport the bubble flips; for example x 0.7 gives true, and
        // stayFlippedH turns that back to false.
        setH = position.x > 0.55f;
        if (stayFlippedH) setH = !setH;
        setV = position.y > 0.55f;
        if (stayFlippedV) setV = !setV;
        if (setV != _flippedV) FlipVertically();
        if (setH != _flippedH) FlipHorizontally();
    }

    public void FlipHorizontally()
    {
        _flippedH = !_flippedH;
        // Axis 0 mirrors the pivot and anchors horizontally without recursing; the scale on child
        // 0 then mirrors the graphic to match both flip states.
        RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, 0, false, false);
        RectTransformUtility.FlipLayoutOnAxis(_dialogBackgroundRect, 0, false, false);
        transform.GetChild(0).localScale = new Vector3(_flippedH ? -1 : 1, _flippedV ? -1 : 1);
    }

    public void FlipVertically()
    {
        _flippedV = !_flippedV;
        RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, 1, false, false);
        RectTransformUtility.FlipLayoutOnAxis(_dialogBackgroundRect, 1, false, false);
        transform.GetChild(0).localScale = new Vector3(_flippedH ? -1 : 1, _flippedV ? -1 : 1);
    }

    public bool IsAnimatingText()
    {
        return _dialogTextTween != null;
    }

    /// <summary>
    /// Needs a running text tween, as IsAnimatingText reports; completing it jumps to the full text
    /// and runs its OnComplete, which stops the looping sound.
    /// </summary>
    public void CompleteTextAnimation()
    {
        _dialogTextTween.Complete();
        _dialogTextTween = null;
        PlayCompleteDialogSound();
    }

    /// <summary>
    /// Active turns false at once while the fades still run; the final OnComplete also shrinks the
    /// background to 32 by 32, so the next ShowDialog grows it from that size.
    /// </summary>
    public void HideDialog(Action callback = null)
    {
        _dialogTextCanvas.DOFade(0, 0.1f).SetUpdate(false).SetId(HIDE_TWEEN_ID);
        _dialogNextButton.DOKill(true);
        _dialogNextButton.overrideSprite = null;
        Citizen.canTalk = true;
        _dialogCanvasTween?.Kill(true);
        _dialogCanvasTween = _dialogCanvas.DOFade(0, 0.2f).SetId(HIDE_TWEEN_ID).OnComplete(() =>
        {
            conversationOpened = null;
            callback?.Invoke();
            _dialogBackgroundRect.sizeDelta = Vector2.one * 32;
        }).SetDelay(0.1f);
        Active = false;
    }

    public void PlayCompleteDialogSound()
    {
        MasterAudio.PlaySound("gui_citizen_dialogue");
        MasterAudio.StopAllOfSound("gui_citizen_dialogue");
    }

    public void PlayDialogInProgressSound() => MasterAudio.PlaySound("gui_citizen_dialogue");
    public void StopDialogInProgressSound() => MasterAudio.StopAllOfSound("gui_citizen_dialogue");
}
