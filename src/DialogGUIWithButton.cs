/*
 * Shows a speech bubble on the GUI's dynamic foreground. ShowDialog stores the text and speed and,
 * after an optional delay, wraps the text, applies color tags and escapes, fits and grows the
 * background, then types the text in. HideDialog fades the bubble and resets the background. The
 * flip properties mirror the layout. Show and hide tweens use unscaled time.
 */
using EvsaLin;
using DG.Tweening;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DialogGUIWithButton : MonoBehaviour
{
    public RichTextColorTable colorTable;

    private Text _dialogText;
    private CanvasGroup _dialogTextCanvas;
    private RectTransform _dialogBackgroundRect;

    private Tween _tweenShow;

    private string _textToShow;
    private float _speed;

    private bool _flippedH;
    private bool _flippedV;

    public bool IsFlippedHorizontal
    {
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

    #region MonoBehaviour

    private void Awake()
    {
        transform.SetParent(GUIManager.Instance.dynamicForeground);
        // Index 1 is the second Text in hierarchy order; the object's own Text counts if it has
        // one.
        _dialogText = GetComponentsInChildren<Text>()[1];
        _dialogTextCanvas = _dialogText.GetComponent<CanvasGroup>();
        // Child 1 is the background that the show and hide code resizes; child 0 is the one the
        // flips mirror by scale.
        _dialogBackgroundRect = transform.GetChild(1).gameObject.GetRectTransform();
    }    

    #endregion

    #region Public Methods    

    public void ShowDialog(string text, float delay, float speed = 24f)
    {
        // Killing the pending delayed call stops an earlier ShowDialog from later showing stale
        // text.
        _tweenShow?.Kill();
        _tweenShow = null;
        _textToShow = text;        
        _speed = speed;

        if (delay > 0f)
            _tweenShow = DOVirtual.DelayedCall(delay, InternalShowDialog);
        else
            InternalShowDialog();
    }

    public void FlipHorizontally()
    {
        _flippedH = !_flippedH;
        RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, 0, false, false);
        RectTransformUtility.FlipLayoutOnAxis(_dialogBackgroundRect, 0, false, false);
        // Scale is rebuilt from both flags, so it stays correct whichever flip ran last.
        transform.GetChild(0).localScale = new Vector3(_flippedH ? -1 : 1, _flippedV ? -1 : 1);
    }

    public void FlipVertically()
    {
        _flippedV = !_flippedV;
        RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, 1, false, false);
        RectTransformUtility.FlipLayoutOnAxis(_dialogBackgroundRect, 1, false, false);
        transform.GetChild(0).localScale = new Vector3(_flippedH ? -1 : 1, _flippedV ? -1 : 1);
    }

    #endregion

    #region Private Methods    

    private void InternalShowDialog()
    {
        gameObject.SetActive(true);
        gameObject.GetComponent<CanvasGroup>().alpha = 1f;

        // Force breakline every 25 characters
        _textToShow = string.Join("\n", _textToShow.SplitLines(25));

        // Replace colors words        
        if (colorTable)
        {
            _textToShow = colorTable.CheckTable(_textToShow);
        }

        // Exchange \n adding one more \
        _textToShow = Regex.Unescape(_textToShow);
        
        _dialogText.text = _textToShow;
        LayoutRebuilder.ForceRebuildLayoutImmediate(_dialogText.rectTransform);
        Vector2 size = new Vector2();
        // Width is the preferred width plus 45 units of padding; height stays at 40 whatever the
        // line count.
        size.x = 35 + _dialogText.preferredWidth + 10.0f;
        size.y = 40;
        _dialogBackgroundRect.sizeDelta = size;
        // From() starts the tween at 36 by 40 and grows the background to the fitted size just
        // set.
        _dialogBackgroundRect.DOSizeDelta(new Vector2(36, 40), 0.2f).From().OnComplete(() => 
        {
            _dialogText.enabled = true;
        }).SetUpdate(true);
        _dialogTextCanvas.DOFade(1, 0.1f).SetDelay(0.2f).SetUpdate(true);

        // The text is cleared only after measuring, so DOText types it in from empty.
        _dialogText.text = string.Empty;
        _dialogText.DOKill(false);
        // Because the tween is speed based, _speed is in characters per second: 48 characters at
        // the default 24 take two seconds.
        _dialogText.DOText(_textToShow, _speed, true).SetEase(Ease.Linear).SetSpeedBased().SetUpdate(true);
    }

    public void HideDialog(Action callback = null)
    {
        _tweenShow?.Kill();
        _tweenShow = null;
        _dialogTextCanvas.DOFade(0f, 0.1f);
        _dialogText.DOKill(false);
        // The hide tween is stored in _tweenShow, so a following ShowDialog kills it before the
        // callback runs or the background resets.
        _tweenShow = gameObject.GetComponent<CanvasGroup>().DOFade(0f, 0.2f).SetDelay(0.1f).OnComplete(() => 
        {
            callback?.Invoke();
            _dialogBackgroundRect.sizeDelta = Vector2.one * 32;            
        }).SetUpdate(true);
    }

    #endregion
}
