/*
 * Base for UI panels. It shows and hides a child named "Content" with a dark overlay that fades
 * over 0.25 s. Init must run first, because it finds the content, sets the overlay alpha to 0 and
 * hides the content. Enable and Disable change the active flag, fade the overlay and show or
 * delay-hide the content, and Enable cancels a pending delayed hide by its tween id. Every input
 * handler returns true only while the panel is active, receiving input and not blocked, so
 * overrides can call base and act only on true.
 */
using UnityEngine;
using DG.Tweening;

public class Panel : MonoBehaviour
{

    #region Unity Methods


    #endregion
    #region Public Methods
    public GameObject darkLayer;

    private GameObject _content;
    public GameObject Content
    {
        get
        {
            return _content;
        }
    }
    protected bool _isActive;



    /// <summary>
    /// Set by EnableInput, RegainFocus or outside code. Cleared by Disable, DisableInput and
    /// LostFocus.
    /// </summary>
    public bool receiveInput;

    /// <summary>
    /// Separate from receiveInput: when this is set, handlers return false even if receiveInput is
    /// true.
    /// </summary>
    public bool blockInput;

    private string _disableId { get { return "ContentDisable-" + this.name; } }

    public virtual void Init()
    {
        Transform contentTransform = transform.Find("Content");
        // Null when there is no direct child named "Content". Enable and DisableContent then skip
        // the content, and Enable skips the overlay fade too.
        _content = contentTransform ? contentTransform.gameObject : null;

        if (darkLayer)
        {
            // The overlay stays active and is hidden only by alpha 0, so fades need no SetActive
            // calls.
            CanvasGroup canvasGroup = darkLayer.GetOrAddComponent<CanvasGroup>();
            canvasGroup.alpha = 0;

            darkLayer.SetActive(true);
        }

        DisableContent();
    }

    public virtual void Enable()
    {
        _isActive = true;
        if (_content)
        {
            _content.SetActive(true);

            if (darkLayer)
            {
                CanvasGroup canvasGroup = darkLayer.GetOrAddComponent<CanvasGroup>();
                // Stops a running fade-out, so the fade-in starts from the current alpha.
                canvasGroup.DOKill();
                canvasGroup.DOFade(1, 0.25f);
            }

            // Cancels the DisableContent call Disable scheduled. Without this, a Disable followed
            // by an Enable within 0.25 s would hide the content right after it reopened.
            DG.Tweening.DOTween.Kill(_disableId);
        }
    }

    public virtual void Disable()
    {
        _isActive = false;
        // Clearing input here makes every handler return false during the fade-out.
        receiveInput = false;

        if (darkLayer)
        {
            CanvasGroup canvasGroup = darkLayer.GetOrAddComponent<CanvasGroup>();
            // DOKill(true) finishes a running tween first, so a half-done fade-in jumps to alpha 1
            // and then fades to 0.
            canvasGroup.DOKill(true);
            canvasGroup.DOFade(0, 0.25f);
        }

        // Content goes inactive when the 0.25 s overlay fade ends. The id lets Enable cancel this
        // call.
        DOVirtual.DelayedCall(0.25f, DisableContent).SetId(_disableId);
    }

    protected void DisableContent()
    {
        if (_content)
        {
            _content.SetActive(false);
        }
    }




    public void EnableInput()
    {
        receiveInput = true;
    }

    public void DisableInput()
    {
        receiveInput = false;
    }

    public void ToggleVisibility()
    {
        if (IsActive())
            Disable();
        else
            Enable();
    }

    public virtual bool IsActive()
    {
        return _isActive;
    }

    /// <summary>
    /// All handlers share one rule. Active, receiving input and not blocked returns true. Any
    /// failed condition, for example blockInput set, returns false.
    /// </summary>
    public virtual bool OnBButtonPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnXButtonPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnAButtonPressed(bool repeated = false)
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnAButtonReleased(bool repeated = false)
    {
        return IsActive() && receiveInput && !blockInput;
    }

    /// <summary>
    /// A call with no arguments binds to this overload, not the one with an optional parameter,
    /// because C# prefers the candidate that needs no default arguments.
    /// </summary>
    public virtual bool OnAButtonReleased()
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnYButtonPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnRightBumperButtonPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnLeftBumperButtonPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnLeftStickMove(Vector2 direction)
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnRightStickMove(Vector2 lastValue)
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnRightStickPressed(Vector2 lastValue)
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnDPadChange(Vector2 lastValue)
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnAnyKeyPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnRightTriggerChange(float lastValue)
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnLeftTriggerChange(float lastValue)
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnStartButtonPressed()
    {
        return IsActive() && receiveInput && !blockInput;
    }

    public virtual bool OnStartButtonReleased()
    {
        return IsActive() && receiveInput && !blockInput;
    }


    /// <summary>
    /// Changes input only on an active panel, so an inactive panel's flag is left as it is.
    /// </summary>
    public virtual void LostFocus()
    {
        if (IsActive())
        {
            receiveInput = false;
        }
    }

    /// <summary>
    /// Turns input back on only if the panel is still active.
    /// </summary>
    public virtual void RegainFocus()
    {
        if (IsActive())
        {
            receiveInput = true;
        }
    }
    #endregion
}
