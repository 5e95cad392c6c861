/*
 * Shows a two-choice dialog bubble: it types out its text, sizes its box to the text and an
 * optional portrait, and runs one of two callbacks when an option is submitted. Awake caches child
 * components by fixed child indices and wires each option's select, deselect and submit events.
 * Init stores the callbacks, ShowDialog builds and starts the show tweens, and HideDialog kills
 * them and fades out. The show tweens are kept in a list with auto-kill off, so
 * CompleteTextAnimation can jump them to the end and HideDialog can still kill them.
 * CheckOrientation flips the layout when the dialog sits far right or high on screen.
 */
using System.Text.RegularExpressions;
using DarkTonic.MasterAudio;
using EvsaLin.Languages.I2;
using DG.Tweening;
using EvsaLin;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;
using System;

public class OptionsDialog : MonoBehaviour
{
    /// <summary>
    /// Optional; when set, its CheckTable transforms the dialog text before display.
    /// </summary>
    public RichTextColorTable colorTable;

    /// <summary>
    /// The setter toggles only when the value differs, so assigning the current value does nothing.
    /// </summary>
    public bool IsFlippedHorizontal
    {
        get { return _flippedH; }
        set
        {
            if(_flippedH != value)
            {
                FlipHorizontally();
            }
        }
    }
    bool _flippedH;

    public bool IsFlippedVertical
    {
        get { return _flippedV; }
        set
        {
            if(_flippedV != value)
            {
                FlipVertically();
            }
        }
    }
    bool _flippedV;

    Text _dialogText;
    Text _option1Text;
    Text _option2Text;

    CanvasGroup
        _dialogTextCanvas, 
        _dialogCanvas, 
        _dialogButtonsCanvas;

    Image _dialogPortrait;

    Image _option1Base;
    Image _option2Base;

    Image _option1Selector;
    Image _option2Selector;

    RectTransform _dialogBackgroundRect;

    Selectable _option1Selectable;

    /// <summary>
    /// Set by Init and run after HideDialog when the matching option is submitted; when null,
    /// submitting only closes the dialog.
    /// </summary>
    Action _option1Callback;
    Action _option2Callback;

    Tween _selectorLeftTween;
    Tween _selectorRightTween;

	/// <summary>
	/// True from the end of typing until HideDialog. The delayed auto-select checks it, so a dialog
	/// hidden within 0.2 s does not grab focus.
	/// </summary>
	bool _waitingForInput;
    /// <summary>
    /// True while the text is being typed; option submits are ignored during that time.
    /// </summary>
    bool _animating;

    /// <summary>
    /// Tweens started by ShowDialog; auto-kill is off so Complete still works on them, and
    /// HideDialog kills and clears them.
    /// </summary>
    List<Tween> _showTweens = new List<Tween>();

    public Sprite spriteSelector;

    /// <summary>
    /// Padding added to the text's preferred size: x and z widen the box, y and w heighten it.
    /// </summary>
    public Vector4 offset;
    public float optionsSpacing;
    /// <summary>
    /// Lower bound on the box width.
    /// </summary>
    public float optionsFakeWidth;

    /// <summary>
    /// Viewport coordinates run from 0 to 1 across the screen. Beyond 0.65 on an axis the dialog is
    /// flipped on that axis, otherwise it is unflipped. For example, x at 0.8 flips it horizontally
    /// and x at 0.5 restores it.
    /// </summary>
    public void CheckOrientation()
    {
        Vector3 pos = Camera.main.WorldToViewportPoint(transform.position);
        bool h = _flippedH;
        bool v = _flippedV;
        h = pos.x > 0.65f;
        v = pos.y > 0.65f;

        if(v != _flippedV)
        {
            FlipVertically();
        }
        
        if(h != _flippedH)
        {
            FlipHorizontally();
        }
    }

    /// <summary>
    /// Mirrors this rect and the background rect on the horizontal axis, then rebuilds the first
    /// child's scale from both flags, so a flip on one axis keeps the other axis's sign.
    /// </summary>
    public void FlipHorizontally()
    {
        _flippedH = !_flippedH;
        RectTransformUtility.FlipLayoutOnAxis((transform as RectTransform), 0, false, false);
        RectTransformUtility.FlipLayoutOnAxis(_dialogBackgroundRect, 0, false, false);
        transform.GetChild(0).localScale = new Vector3(_flippedH ? -1 : 1, _flippedV ? -1 : 1);
    }


    public void FlipVertically()
    {
        _flippedV = !_flippedV;
        RectTransformUtility.FlipLayoutOnAxis((transform as RectTransform), 1, false, false);
        RectTransformUtility.FlipLayoutOnAxis(_dialogBackgroundRect, 1, false, false);
        transform.GetChild(0).localScale = new Vector3(_flippedH ? -1 : 1, _flippedV ? -1 : 1);
    }

    /// <summary>
    /// Reparents the dialog under the object named Canvas - GUI. Every lookup below depends on a
    /// fixed child order: child 1 is the background holding portrait, text and buttons, and each
    /// button keeps its text at child 0 and its selector at child 1.
    /// </summary>
    void Awake()
    {
        /// Referencing children

        // Dialog parent
        transform.SetParent(GameObject.Find("Canvas - GUI").transform);
        transform.Reset();

        _dialogCanvas = GetComponent<CanvasGroup>();

        // Dialog box
        _dialogBackgroundRect = transform.GetChild(1).gameObject.GetRectTransform();
        _dialogPortrait = _dialogBackgroundRect.GetChild(0).GetComponent<Image>();
        _dialogText = _dialogBackgroundRect.GetChild(1).GetComponent<Text>();
        _dialogTextCanvas = _dialogText.GetComponent<CanvasGroup>();

        // Dialog buttons
        _dialogButtonsCanvas = _dialogBackgroundRect.GetChild(2).GetComponent<CanvasGroup>();

        _option1Base = _dialogButtonsCanvas.transform.GetChild(0).GetComponent<Image>();
        _option1Text = _option1Base.transform.GetChild(0).GetComponent<Text>();
        _option1Selector = _option1Base.transform.GetChild(1).GetComponent<Image>();
        _option1Selectable = _option1Text.GetComponent<Selectable>();

        _option2Base = _dialogButtonsCanvas.transform.GetChild(1).GetComponent<Image>();
        _option2Text = _option2Base.transform.GetChild(0).GetComponent<Text>();
        _option2Selector = _option2Base.transform.GetChild(1).GetComponent<Image>();
        

        /// Setting button events

        // Option 1
        _option1Text.GetComponent<SelectableEvents>().Init(
            () =>
            {
                _option1Selector.overrideSprite = spriteSelector;
                this.PlaySelectedAnimation(_option1Selector.rectTransform);
            },
            () =>
            {
                _option1Selector.overrideSprite = null;
            },
            () =>
            {
                if(_animating) return;

                HideDialog();

                if(_option1Callback != null)
                    _option1Callback();
            });

        // Option 2
        _option2Text.GetComponent<SelectableEvents>().Init(
            () =>
            {
                _option2Selector.overrideSprite = spriteSelector;
                this.PlaySelectedAnimation(_option2Selector.rectTransform);
            },
            () =>
            {
                _option2Selector.overrideSprite = null;
            },
            () =>
            {
                if (_animating) return;

                HideDialog();

                if (_option2Callback != null)
                    _option2Callback();
            });       
    }

    public void ShowDialog(string text, string option1Text, string option2Text, Sprite portrait = null, Material portraitMaterial = null)
    {
        gameObject.SetActive(true);

        // Completing, rather than only stopping, any running fade means a fade from an earlier
        // hide cannot act on the new show.
        _dialogCanvas.DOKill(true);
        
        // Escape sequences such as \n become real characters, and the pieces returned by
        // SplitLines(20) are rejoined with newlines.
        text = Regex.Unescape(text);
        text = string.Join("\n", text.SplitLines(20));

        if(colorTable)
            text = colorTable.CheckTable(text);
        
        _option1Text.text = option1Text;
        _option2Text.text = option2Text;
        
        _dialogText.text = text;

        // The full text is laid out first so its preferred size is correct for GetSize; the text
        // is cleared again before typing starts.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_dialogText.rectTransform);

        // Box resize
        Vector2 sizeDelta = GetSize();

        // A portrait widens the box by the sprite width plus 8, makes it at least 86 tall and
        // shifts the text right by the same amount. For example, a 40-wide sprite adds 48 and sets
        // the text's x to 54.5.
        if(portrait)
        {
            if(portraitMaterial)
                _dialogPortrait.material = portraitMaterial;

            _dialogPortrait.sprite = portrait;
            _dialogPortrait.DOFade(1, 0.2f).SetDelay(0.2f).SetUpdate(false);
            _dialogPortrait.SetNativeSize();
            
            Rect rect = portrait.rect;

            float x = rect.size.x + 8;

            sizeDelta.x += x;
            sizeDelta.y = Mathf.Max(86, sizeDelta.y);

            _dialogText.rectTransform.anchoredPosition = new Vector2(6.5f + x, -13);
        }
        else
        {
            _dialogPortrait.sprite = null;
            _dialogPortrait.DOFade(0, 0);

            _dialogText.rectTransform.anchoredPosition = new Vector2(13, -13);
        }

        sizeDelta.x = Mathf.Max(sizeDelta.x, optionsFakeWidth);

        _showTweens.Add(_dialogBackgroundRect.DOSizeDelta(sizeDelta, 0.2f).SetUpdate(false).OnComplete(() => {

            _dialogText.enabled = true;

        }));

        // Alpha starts at 0 so the fade always begins from invisible.
        _dialogCanvas.alpha = 0;
        _showTweens.Add(_dialogCanvas.DOFade(1, 0.1f));

        _showTweens.Add(_dialogTextCanvas.DOFade(1, 0.3f).SetDelay(0.2f));
        
        _dialogText.text = string.Empty;


        PlayDialogInProgressSound();

        // The TextSpeed option indexes these characters-per-second rates; when unset it defaults
        // to index 1, giving 24.
        float[] speeds = { 12, 24, 50 };

        // Text animation
        float textSpeed = speeds[OptionsManager.Get("GAME", "TextSpeed", 1)];
       
        // Buttons appear after the estimated typing time, the full text length divided by the
        // speed; 120 characters at 24 gives a 5 s delay.
        _showTweens.Add(_dialogButtonsCanvas.DOFade(1, 0.1f).SetDelay(text.Length / textSpeed));

        _animating = true;
        // With SetSpeedBased, DOText reads textSpeed as characters per second instead of a
        // duration.
        _showTweens.Add(
            _dialogText.DOText(text, textSpeed).SetEase(Ease.Linear).SetSpeedBased(true).SetUpdate(false).OnComplete(() => {

                _waitingForInput = true;

                StopDialogInProgressSound();

                // The final true lets the delay run while time is scaled or paused.
                DOVirtual.DelayedCall(0.2f, () => {
                    if (_waitingForInput)
                        _option1Selectable.Select();
                }, true);
                
                _animating = false;
        }));

        _showTweens.ForEach(x => {

            x.SetAutoKill(false);

        });


        // Reselects option 1 after unpausing; HideDialog removes this subscription.
        GameManager.OnGamePaused += OnGamePaused;

        Debug.Log("Show");

    }

    /// <summary>
    /// Width is the text's preferred width plus horizontal padding. Height adds vertical padding,
    /// two option heights and 1.2 times the spacing: text 40, padding 10 + 10, options 20 and
    /// spacing 10 give 40 + 20 + 40 + 12 = 112.
    /// </summary>
    Vector2 GetSize()
    {
        Vector2 v;
        v.x = Mathf.Max(
            _dialogText.preferredWidth + offset.x + offset.z);

        v.y = Mathf.Max(
            _dialogText.preferredHeight + offset.y + offset.w + (_option1Base.rectTransform.sizeDelta.y * 2) + optionsSpacing * 1.2f);

        return v;
    }

    public bool IsWaitingForInput()
    {
        return _waitingForInput;
    }

    public void Init(Action option1Callback = null, Action option2Callback = null)
    {
        _option1Callback = option1Callback;
        _option2Callback = option2Callback;
    }

    public bool IsAnimatingText()
    {
        return _animating;
    }

    /// <summary>
    /// Completing each show tween also fires its OnComplete, so typing ends, input is awaited and
    /// the buttons show at once.
    /// </summary>
    public void CompleteTextAnimation()
    {
        _showTweens.ForEach(x =>
        {
            x.Complete();
        });

        PlayCompleteDialogSound();
    }

    /// <summary>
    /// The callback runs after the 0.1 s delay plus the 0.2 s fade; the box is then shrunk to 32 by
    /// 32 so the next show grows from that size.
    /// </summary>
    public void HideDialog(Action callback = null)
    {

        _showTweens.ForEach(x =>
        {
            x.Kill();
        });

        _waitingForInput = false;
        _animating = false;
        StopDialogInProgressSound();
        _showTweens.Clear();

        _dialogTextCanvas.DOFade(0, 0.1f);
        _dialogButtonsCanvas.DOFade(0, 0.1f);
        
        _dialogCanvas.DOFade(0, 0.2f).SetDelay(0.1f).OnComplete(() => {
            
            if (callback != null)
                callback();

            _dialogBackgroundRect.sizeDelta = Vector2.one * 32;
        });
        
        // Clears UI selection so no option keeps focus once hidden.
        EventSystem.current.SetSelectedGameObject(null);

        GameManager.OnGamePaused -= OnGamePaused;
        Debug.Log("Hide");
    }

    // Sounds
    public void PlayCompleteDialogSound()
    {
        MasterAudio.PlaySound("gui_citizen_dialogue");
        MasterAudio.StopAllOfSound("gui_citizen_dialogue");
    }

    public void PlayDialogInProgressSound()
    {
        MasterAudio.PlaySound("gui_citizen_dialogue");
    }

    public void StopDialogInProgressSound()
    {
        MasterAudio.StopAllOfSound("gui_citizen_dialogue");
    }

    /// <summary>
    /// DOTween.Restart returns how many tweens on rect it restarted. Only when none exist is a new
    /// From tween made, growing from sizeDelta times the punch constant back to the current size;
    /// OnKill puts the original size back.
    /// </summary>
    protected void PlaySelectedAnimation(RectTransform rect)
    {
        int id = DOTween.Restart(rect);

        if (id == 0)
        {
            Vector2 initialSize = rect.sizeDelta;

            rect.DOSizeDelta(rect.sizeDelta * Constants.GetFloat("inventorySlotSelectPunchValue"), 0.3f).From().OnKill(() => {

                rect.sizeDelta = initialSize;
            });
        }
    }

    /// <summary>
    /// Reselects option 1 when the game unpauses, so focus returns to the dialog.
    /// </summary>
    public void OnGamePaused(bool isGamePaused)
    {
        if(!isGamePaused)
            _option1Selectable.Select();
    }
}
