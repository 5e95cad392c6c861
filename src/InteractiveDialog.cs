using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Accept/cancel bubble. ShowDialog fades it in; once shown it waits for the player to press one of
/// its two buttons (child 0 accepts, child 1 cancels), which runs the callback given to Init. The
/// callbacks decide when to hide it.
/// </summary>
public class InteractiveDialog : MonoBehaviour
{
    private Button _buttonAccept;
    private Button _buttonCancel;
    private CanvasGroup _canvasGroup;
    private Action _onCancel;
    private Action _onAccept;
    private Tween _tween;
    private bool _waitingForResponse;

    public bool IsWaitingForResponse
    {
        get { return _waitingForResponse; }
    }

    private void Awake()
    {
        _canvasGroup = this.GetOrAddComponent<CanvasGroup>();
        _buttonAccept = transform.GetChild(0).GetComponent<Button>();
        _buttonCancel = transform.GetChild(1).GetComponent<Button>();
        _buttonAccept.onClick.AddListener(() => Answer(_onAccept));
        _buttonCancel.onClick.AddListener(() => Answer(_onCancel));

        _canvasGroup.alpha = 0;
        gameObject.SetActive(false);
    }

    public void Init(Action onCancel, Action onAccept)
    {
        _onCancel = onCancel;
        _onAccept = onAccept;
    }

    public void ShowDialog()
    {
        gameObject.SetActive(true);
        _waitingForResponse = false;
        _tween.Kill();
        _tween = _canvasGroup.DOFade(1, 0.2f).SetUpdate(true).OnComplete(() =>
        {
            _tween = null;
            _waitingForResponse = true;
            if (EventSystem.current)
            {
                EventSystem.current.SetSelectedGameObject(_buttonAccept.gameObject);
            }
        });
    }

    /// <summary>
    /// Stops waiting at once; the object is switched off when the fade-out ends, then the callback
    /// runs.
    /// </summary>
    public void HideDialog(Action callback = null)
    {
        _waitingForResponse = false;
        _tween.Kill();
        _tween = _canvasGroup.DOFade(0, 0.2f).SetUpdate(true).OnComplete(() =>
        {
            _tween = null;
            gameObject.SetActive(false);
            if (callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>
    /// True while fading in or out.
    /// </summary>
    public bool IsAnimating()
    {
        return _tween.IsActive();
    }

    public void CompleteAnimation()
    {
        if (_tween.IsActive())
        {
            _tween.Complete();
        }
    }

    private void Answer(Action callback)
    {
        // Presses during the fades, or after an answer, are ignored.
        if (!_waitingForResponse)
        {
            return;
        }
        _waitingForResponse = false;
        if (callback != null)
        {
            callback();
        }
    }
}
