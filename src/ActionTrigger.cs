/*
 * Shows a floating on-screen prompt while an object tagged "Player" or "ActionArea" overlaps this
 * 2D trigger, and raises onExecuteAction when executeAction passes its checks. Awake loads three
 * shared prefabs from Resources. If actionableHolder yields an IActionable, it then instantiates
 * the instant or charged prompt under the "Canvas - GUI" object. Overlap, activation and blocking
 * changes only set flags and schedule CheckState after a short DOTween delay; CheckState compares
 * those flags with _isShown and _isAnimating to show or hide the prompt and raise the
 * selected/deselected events. Long-press triggers also tween a fill image while charging, and
 * every ActionTrigger on the same GameObject shares the charging flag.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ActionTrigger : MonoBehaviour
{
    /// <summary>
    /// Picks the prompt prefab in SetActionable, and picks which IActionable blocked check and text
    /// getter the show, poll and execute paths use.
    /// </summary>
    public enum ActionTriggerType
    {
        instantActionTrigger,
        longPressedActionTrigger
    }

    /// <summary>
    /// SetActionable reads this during Awake to choose which prefab to instantiate; the other
    /// methods read it on every call.
    /// </summary>
    public ActionTriggerType type;

    /// <summary>
    /// Searched for an IActionable in Awake; if it is empty or has none, no prompt is created and
    /// the trigger callbacks ignore every overlap.
    /// </summary>
    public GameObject actionableHolder;

    public UnityEvent onExecuteAction;

    /// <summary>
    /// Raised by CheckState when the prompt starts showing; the show branch needs !_isAnimating, so
    /// it fires once per show until a hide resets the flags.
    /// </summary>
    public event Action OnTriggerSelected;

    public event Action OnTriggerDeselected;

    public bool IsActive
    {
        get { return _isActive; }
    }

    public bool IsInside
    {
        get { return _isInside; }
    }

    public bool IsBlocked
    {
        get { return _isBlocked; }
    }

    public bool IsCharging
    {
        get { return _isCharging; }
    }

    /// <summary>
    /// Per-instance tween id, e.g. instance ID 5 gives "Actionable_5"; PlayHideActionAnimation
    /// kills tweens by this id.
    /// </summary>
    private string ACTIONABLE_TWEEN_ID
    {
        get { return ACTIONABLE_TWEEN_ID_PREFIX + GetInstanceID(); }
    }

    /// <summary>
    /// CheckResources must run before CheckActionable, because SetActionable instantiates the
    /// cached prefabs. The collider lookup replaces any inspector value of triggerCollider.
    /// </summary>
    private void Awake()
    {
        CheckResources();
        CheckActionable();
        _isActive = false;
        triggerCollider = GetComponent<Collider2D>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (_actionable != null)
        {
            if (other.tag == "Player" || other.tag == "ActionArea")
            {
                SetInside(true);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (_actionable != null)
        {
            if (other.tag == "Player" || other.tag == "ActionArea")
            {
                SetInside(false);
            }
        }
    }

    /// <summary>
    /// Exit from one tagged collider clears _isInside even if another tagged collider still
    /// overlaps, e.g. the player and an action area; Stay sets it back on the next physics step.
    /// </summary>
    private void OnTriggerStay2D(Collider2D other)
    {
        if (_actionable != null)
        {
            if (other.tag == "Player" || other.tag == "ActionArea")
            {
                if (!_isInside)
                {
                    SetInside(true);
                }
            }
        }
    }

    /// <summary>
    /// The prompt objects are reparented under the canvas, so they are not children of this object
    /// and are destroyed here explicitly.
    /// </summary>
    private void OnDestroy()
    {
        if (_actionInstance)
        {
            Destroy(_actionInstance);
        }

        if (_chargeActionInstance)
        {
            Destroy(_chargeActionInstance);
        }
    }

    /// <summary>
    /// The prefabs are static, so only the first instance to wake loads them and all later ones
    /// share them; a failed load leaves null, and the next Awake tries again.
    /// </summary>
    private void CheckResources()
    {
        if (!_instantActionPrefab)
        {
            _instantActionPrefab = Resources.Load(ACTIONABLE_FOLDER + "InstantAction") as GameObject;
        }

        if (!_chargedActionPrefab)
        {
            _chargedActionPrefab = Resources.Load(ACTIONABLE_FOLDER + "ChargedAction") as GameObject;
        }

        if (!_chargeActionPrefab)
        {
            _chargeActionPrefab = Resources.Load(ACTIONABLE_FOLDER + "ChargeAction") as GameObject;
        }
    }

    private void CheckActionable()
    {
        if (actionableHolder)
        {
            var actionable = actionableHolder.GetInterface<IActionable>();
            if (actionable != null)
            {
                SetActionable(actionable);
            }
        }
    }

    /// <summary>
    /// Charging takes precedence and keeps the prompt hidden without raising deselected. Otherwise
    /// the prompt shows only when it is neither shown nor animating and all conditions hold, and it
    /// hides when it is shown or animating and any condition fails. While charging, each hide
    /// reschedules this method via OnHideActionButtonCompleted, so it reruns every 0.2 s until
    /// charging ends.
    /// </summary>
    private void CheckState()
    {
        if (_isCharging)
        {
            PlayHideActionAnimation();
        }
        else if (!_isShown && !_isAnimating && _isInside && _isActive && !_isBlocked)
        {
            PlayShowActionAnimation();
            if (OnTriggerSelected != null) OnTriggerSelected();
        }
        else if ((_isAnimating || _isShown) && (!_isInside || !_isActive || _isBlocked))
        {
            PlayHideActionAnimation();
            if (OnTriggerDeselected != null) OnTriggerDeselected();
        }

        if (type == ActionTriggerType.longPressedActionTrigger)
        {
            // E.g. charging when the player leaves: value is false, the fill hides, and
            // _isCharging is cleared so a later pass can show the prompt again.
            bool value = _isCharging && _isInside && _isActive && !_isBlocked;
            _chargeActionInstance.SetActive(value);
            if (_isCharging && !value) _isCharging = false;
        }
    }

    /// <summary>
    /// Each call schedules its own delayed call, so rapid flag changes lead to several CheckState
    /// runs; the guards in CheckState keep repeated runs with unchanged flags from toggling the
    /// prompt.
    /// </summary>
    private void DelayedCheckState(float time)
    {
        DOVirtual.DelayedCall(time, CheckState);
    }

    /// <summary>
    /// Creates a new prompt on each call. It reads children by index: the instant prefab needs a
    /// layout at child 1 and an image at child 2; the charged prefab needs a layout at 0 and an
    /// image at 1; the charge prefab needs its fill image at child 2.
    /// </summary>
    public void SetActionable(IActionable actionable)
    {
        _actionable = actionable;
        if (type == ActionTriggerType.instantActionTrigger)
        {
            _actionInstance = Instantiate(_instantActionPrefab) as GameObject;
            if (_actionInstance)
            {
                _instantActionLayout =
                    _actionInstance.transform.GetChild(1).GetComponent<HorizontalLayoutGroup>();
                _instantActionTyper = _actionInstance.GetComponentInChildren<AutomaticTyper>();
                _instantActionButtonImage = _actionInstance.transform.GetChild(2).GetComponent<Image>();
                // Starts hidden; this also schedules a first CheckState 0.2 s later through
                // OnHideActionButtonCompleted.
                HideActionButton();
            }
        }
        else
        {
            _actionInstance = Instantiate(_chargedActionPrefab) as GameObject;
            if (_actionInstance)
            {
                _chargedActionLayout =
                    _actionInstance.transform.GetChild(0).GetComponent<HorizontalLayoutGroup>();
                _chargedActionTyper = _actionInstance.GetComponentInChildren<AutomaticTyper>();
                _chargedActionButtonImage = _actionInstance.transform.GetChild(1).GetComponent<Image>();
                _chargeActionInstance = Instantiate(_chargeActionPrefab) as GameObject;
                if (_chargeActionInstance)
                {
                    _chargeActionFillImage = _chargeActionInstance.transform.GetChild(2).GetComponent<Image>();
                    _chargeActionInstance.transform.SetParent(GameObject.Find("Canvas - GUI").transform, false);
                    _chargeActionInstance.GetRectTransform().SetAsFirstSibling();
                }

                HideChargedAction();
            }
        }

        // Reparented with worldPositionStays false and made the first sibling, so it draws beneath
        // the canvas's other children.
        _actionInstance.transform.SetParent(GameObject.Find("Canvas - GUI").transform, false);
        _actionInstance.GetRectTransform().SetAsFirstSibling();
    }

    /// <summary>
    /// Only replaces the interface reference; it creates and reparents no prompt objects.
    /// </summary>
    public void SetActionable(GameObject actionable)
    {
        _actionable = actionable.GetInterface<IActionable>();
    }

    /// <summary>
    /// This and the other flag setters below defer CheckState by 0.1 s, so the prompt reacts after
    /// that delay, not inline.
    /// </summary>
    public void BlockInteraction()
    {
        _isBlocked = true;
        DelayedCheckState(0.1f);
    }

    public void UnblockInteraction()
    {
        _isBlocked = false;
        DelayedCheckState(0.1f);
    }

    public void SetBlocked(bool blocked)
    {
        _isBlocked = blocked;
        DelayedCheckState(0.1f);
    }

    public void ActivateWithCollider()
    {
        if (triggerCollider) triggerCollider.enabled = true;
        _isActive = true;
        DelayedCheckState(0.1f);
    }

    public void DeactivateWithCollider()
    {
        if (triggerCollider) triggerCollider.enabled = false;
        _isActive = false;
        DelayedCheckState(0.1f);
    }

    public void Activate()
    {
        _isActive = true;
        DelayedCheckState(0.1f);
    }

    public void Deactivate()
    {
        _isActive = false;
        DelayedCheckState(0.1f);
    }

    public void SetActive(bool active)
    {
        _isActive = active;
        DelayedCheckState(0.1f);
    }

    private void SetInside(bool inside)
    {
        _isInside = inside;
        DelayedCheckState(0.1f);
    }


    /// <summary>
    /// Requires that no inventory is open and that the trigger is active, inside and unblocked.
    /// With no actionable the event fires without the blocked check. With an actionable, the check
    /// that matches type applies.
    /// </summary>
    public void executeAction()
    {
        if (GUIManager.Instance.CurrentInventory == null && _isActive && _isInside && !_isBlocked)
        {
            if (_actionable == null || (_actionable != null &&
                                        ((type == ActionTriggerType.instantActionTrigger &&
                                          !_actionable.IsInstantActionBlocked()) ||
                                         (type == ActionTriggerType.longPressedActionTrigger &&
                                          !_actionable.IsLongPressedActionBlocked()))))
            {
                onExecuteAction.Invoke();
                // Rechecked because a listener may have blocked the trigger; in that case no
                // automatic unblock is queued. Otherwise this gives a 1 s cooldown: press at t=0,
                // hide at 0.1, unblock at 1, show again at 1.1.
                if (!_isBlocked)
                {
                    BlockInteraction();
                    Invoke("UnblockInteraction", 1f);
                }
            }
        }
    }

    /// <summary>
    /// Two methods per type alternate as one repeating 0.1 s poll: this one waits for the blocked
    /// action to become free, redraws the button at full alpha, and swaps to the watch for the next
    /// block. Each redraw retypes the label once the previous typing has finished.
    /// </summary>
    private void CheckIfInstantActionIsStillBlocked()
    {
        if (!_actionable.IsInstantActionBlocked())
        {
            ShowActionButton(_actionable.GetInstantActionText(), _actionable.IsInstantActionBlocked());
            CancelInvoke("CheckIfInstantActionIsStillBlocked");
            InvokeRepeating("CheckIfInstantActionIsBlocked", 0.1f, 0.1f);
        }
    }

    private void CheckIfLongPressedActionIsStillBlocked()
    {
        if (!_actionable.IsLongPressedActionBlocked())
        {
            ShowChargedAction(_actionable.GetLongPressedActionText(), _actionable.IsLongPressedActionBlocked());
            CancelInvoke("CheckIfLongPressedActionIsStillBlocked");
            InvokeRepeating("CheckIfLongPressedActionIsBlocked", 0.1f, 0.1f);
        }
    }

    /// <summary>
    /// Counterpart that waits for the action to become blocked, redraws at the blocked alpha, and
    /// swaps back to the poll above.
    /// </summary>
    private void CheckIfInstantActionIsBlocked()
    {
        if (_actionable.IsInstantActionBlocked())
        {
            ShowActionButton(_actionable.GetInstantActionText(), _actionable.IsInstantActionBlocked());
            CancelInvoke("CheckIfInstantActionIsBlocked");
            InvokeRepeating("CheckIfInstantActionIsStillBlocked", 0.1f, 0.1f);
        }
    }

    private void CheckIfLongPressedActionIsBlocked()
    {
        if (_actionable.IsLongPressedActionBlocked())
        {
            ShowChargedAction(_actionable.GetLongPressedActionText(), _actionable.IsLongPressedActionBlocked());
            CancelInvoke("CheckIfLongPressedActionIsBlocked");
            InvokeRepeating("CheckIfLongPressedActionIsStillBlocked", 0.1f, 0.1f);
        }
    }

    /// <summary>
    /// While charging nothing is shown. Polling starts here only if the action is already blocked;
    /// the unblocked-to-blocked watch begins after the first swap.
    /// </summary>
    private void PlayShowActionAnimation()
    {
        if (_isCharging)
        {
            return;
        }

        switch (type)
        {
            case ActionTriggerType.instantActionTrigger:
                if (_actionable.IsInstantActionBlocked() && !IsInvoking("CheckIfInstantActionIsStillBlocked"))
                {
                    InvokeRepeating("CheckIfInstantActionIsStillBlocked", 0.1f, 0.1f);
                }

                ShowActionButton(_actionable.GetInstantActionText(), _actionable.IsInstantActionBlocked());
                break;
            case ActionTriggerType.longPressedActionTrigger:
                if (_actionable.IsLongPressedActionBlocked() &&
                    !IsInvoking("CheckIfLongPressedActionIsStillBlocked"))
                {
                    InvokeRepeating("CheckIfLongPressedActionIsStillBlocked", 0.1f, 0.1f);
                }

                ShowChargedAction(_actionable.GetLongPressedActionText(), _actionable.IsLongPressedActionBlocked());
                break;
        }
    }

    /// <summary>
    /// Cancels both polls for the current type, so neither keeps redrawing a hidden prompt.
    /// </summary>
    private void PlayHideActionAnimation()
    {
        DOTween.Kill(ACTIONABLE_TWEEN_ID);
        switch (type)
        {
            case ActionTriggerType.instantActionTrigger:
                HideActionButton();
                CancelInvoke("CheckIfInstantActionIsBlocked");
                CancelInvoke("CheckIfInstantActionIsStillBlocked");
                break;
            case ActionTriggerType.longPressedActionTrigger:
                HideChargedAction();
                CancelInvoke("CheckIfLongPressedActionIsBlocked");
                CancelInvoke("CheckIfLongPressedActionIsStillBlocked");
                break;
        }
    }

    /// <summary>
    /// Places the prompt at the trigger plus _worldOffset with z at 0. The ratio is fixed at 1, so
    /// a trigger at (100, 40, 5) puts it at (100, 55, 0). The fill follows, but only while the
    /// prompt is active.
    /// </summary>
    private void Update()
    {
        if (_actionInstance && _actionInstance.activeInHierarchy)
        {
            var position = transform.position;
            var cameraZoomRatio = 1f;
            position += _worldOffset * cameraZoomRatio;
            position.z = 0f;
            _actionInstance.transform.position = position;
            if (_chargeActionInstance)
            {
                _chargeActionInstance.transform.position = position;
            }
        }
    }

    /// <summary>
    /// Clears charging on every ActionTrigger on this GameObject, so a sibling instant trigger
    /// hidden during the charge can show again. Killing the fill tween without completing it means
    /// its OnComplete never runs.
    /// </summary>
    public void StopChargedAction()
    {
        if (type == ActionTriggerType.longPressedActionTrigger)
        {
            ActionTrigger[] triggers = gameObject.GetComponents<ActionTrigger>();
            foreach (ActionTrigger t in triggers)
            {
                t._isCharging = false;
                t.CheckState();
            }

            _chargeActionFillImage.fillAmount = 0f;
            DOTween.Kill(_chargeActionFillImage);
        }
    }

    /// <summary>
    /// Does nothing unless this is a long-press trigger that is active and unblocked. Siblings'
    /// CheckState hides their prompts, and this trigger's fill appears if it is inside. The fill
    /// rises linearly, e.g. chargeTime 2 gives 0.5 after 1 s, and completion clears charging on all
    /// siblings.
    /// </summary>
    public void StartChargedAction(float chargeTime)
    {
        if (type != ActionTriggerType.longPressedActionTrigger || !_isActive ||
            _actionable.IsLongPressedActionBlocked())
        {
            return;
        }

        ActionTrigger[] triggers = gameObject.GetComponents<ActionTrigger>();
        foreach (ActionTrigger t in triggers)
        {
            t._isCharging = true;
            t.CheckState();
        }

        _chargeActionFillImage.fillAmount = 0f;
        _chargeActionFillImage.DOFillAmount(1f, chargeTime).SetEase(Ease.Linear).OnComplete(() =>
        {
            triggers = gameObject.GetComponents<ActionTrigger>();
            foreach (ActionTrigger t in triggers)
            {
                t._isCharging = false;
                t.CheckState();
            }
        });
    }

    #region Instant action

    private void ShowActionButton(string instantText, bool isBlocked)
    {
        _actionInstance.SetActive(true);
        _instantActionLayout.enabled = true;
        // AutomaticTyper spreads speed over the whole text, so the label finishes in about 0.2 s;
        // a 4-character text waits 0.05 s per character.
        _instantActionTyper.speed = 0.2f;
        _isAnimating = true;
        if (!_instantActionTyper.IsWriting)
        {
            _instantActionTyper.Write(instantText, 0f, OnShowActionButtonCompleted);
        }

        var color = _instantActionButtonImage.color;
        color.a = !isBlocked ? 1f : _instantActionBlockedAlpha;
        _instantActionButtonImage.color = color;
    }

    #endregion

    #region Charged action

    /// <summary>
    /// Unlike the instant button, the alpha is applied after 0.05 s, ignoring time scale, using the
    /// colour captured at call time.
    /// </summary>
    private void ShowChargedAction(string chargedText, bool isBlocked)
    {
        _actionInstance.SetActive(true);
        _chargedActionLayout.enabled = true;
        _chargedActionTyper.speed = 0.2f;
        _isAnimating = true;
        if (!_chargedActionTyper.IsWriting)
        {
            _chargedActionTyper.Write(chargedText, 0f, OnShowActionButtonCompleted);
        }

        var buttonImageColor = _chargedActionButtonImage.color;
        buttonImageColor.a = !isBlocked ? 1f : _instantActionBlockedAlpha;
        DOVirtual.DelayedCall(0.05f, () => { _chargedActionButtonImage.color = buttonImageColor; }, true);
    }

    /// <summary>
    /// Clearing the typer stops an unfinished show, so its completion callback never runs; the
    /// unconditional OnHideActionButtonCompleted resets _isAnimating in its place.
    /// </summary>
    private void HideChargedAction()
    {
        if (_actionInstance)
        {
            _actionInstance.SetActive(false);
            _chargedActionLayout.enabled = false;
            _chargedActionTyper.Clear();
        }

        OnHideActionButtonCompleted();
    }

    #endregion

    private void HideActionButton()
    {
        if (_actionInstance)
        {
            _actionInstance.SetActive(false);
            _instantActionLayout.enabled = false;
            _instantActionTyper.Clear();
        }

        OnHideActionButtonCompleted();
    }

    /// <summary>
    /// Rechecks 0.2 s later, so a condition that changed during the hide still takes effect.
    /// </summary>
    private void OnHideActionButtonCompleted()
    {
        _isShown = false;
        _isAnimating = false;
        DelayedCheckState(0.2f);
    }

    /// <summary>
    /// Passed to the typer as its callback; it runs only when typing finishes uninterrupted.
    /// </summary>
    private void OnShowActionButtonCompleted()
    {
        _isShown = true;
        _isAnimating = false;
        DelayedCheckState(0.2f);
    }

    #region Instant action

    /// <summary>
    /// Static prefab cache shared by every ActionTrigger.
    /// </summary>
    private static GameObject _instantActionPrefab;
    private GameObject _actionInstance;
    private HorizontalLayoutGroup _instantActionLayout;
    private AutomaticTyper _instantActionTyper;
    private Image _instantActionButtonImage;

    #endregion

    #region Charged action

    private static GameObject _chargedActionPrefab;
    private HorizontalLayoutGroup _chargedActionLayout;
    private AutomaticTyper _chargedActionTyper;
    private Image _chargedActionButtonImage;
    private Image _chargeActionFillImage;
    private bool _isCharging;

    private static GameObject _chargeActionPrefab;
    private GameObject _chargeActionInstance;

    #endregion

    private IActionable _actionable;

    /// <summary>
    /// _isActive, _isInside and _isBlocked are inputs from the public methods and physics
    /// callbacks; _isAnimating and _isShown track the prompt and change only in the show and hide
    /// helpers.
    /// </summary>
    private bool _isActive;
    private bool _isInside;
    private bool _isBlocked;
    private bool _isAnimating;
    private bool _isShown;

    private float _showDelay = 0.2f;
    private const string ACTIONABLE_FOLDER = "Actionable/";

    private const string ACTIONABLE_TWEEN_ID_PREFIX = "Actionable_";

    /// <summary>
    /// Public, but Awake overwrites it with this object's Collider2D.
    /// </summary>
    public Collider2D triggerCollider;

    public Vector3 _worldOffset = new Vector3(0, 15);

    /// <summary>
    /// Also used for the charged button when its action is blocked.
    /// </summary>
    private const float _instantActionBlockedAlpha = 0.35f;
}
