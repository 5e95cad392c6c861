/*
 * Relays Unity EventSystem move, select, deselect, pointer-click and submit callbacks to delegates
 * that other components subscribe to. It also keeps an `isSelected` flag. Pointer clicks and
 * submits both raise OnClickEvent. Select and submit also play a UI sound, but only when the
 * attached Selectable is interactable.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectableEvents : MonoBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler, IPointerClickHandler, ISubmitHandler
{
    public event Action<Vector2> OnMoveEvent;
    /// <summary>
    /// Unlike OnMoveEvent, these are plain delegate fields, so outside code may also assign or
    /// invoke them directly.
    /// </summary>
    public Action OnSelectEvent;
    public Action OnDeselectEvent;
    public Action OnClickEvent;
    public bool isSelected;
    private Selectable _selectable;

    public void ClearOnMoveEvent()
    {
        // A C# event can be reset only inside its declaring class, hence this method.
        OnMoveEvent = null;
    }

    public void Awake()
    {
        _selectable = GetComponent<Selectable>();
    }

    public void OnMove(AxisEventData eventData)
    {
        if (OnMoveEvent != null)
            OnMoveEvent(eventData.moveVector);
    }

    void OnDisable()
    {
        // Clearing here keeps a disabled object from reporting itself as selected.
        isSelected = false;
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (_selectable && _selectable.interactable)
        {
            SoundManager.Instance.PlayUIMovement();
        }

        isSelected = true;
        if (OnSelectEvent != null)
            OnSelectEvent();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;
        if (OnDeselectEvent != null)
            OnDeselectEvent();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (OnClickEvent != null)
            OnClickEvent();
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (_selectable && _selectable.interactable)
        {
            SoundManager.Instance.PlayUIMovement();
        }

        if (OnClickEvent != null)
            OnClickEvent();
    }

    /// <summary>
    /// Handlers are added with +=, so calling Init twice with the same delegates makes each fire
    /// twice.
    /// </summary>
    public void Init(Action onSelect = null, Action onDeselect = null, Action onClickEvent = null, Action<Vector2> onMove = null)
    {
        if (onSelect != null)
            OnSelectEvent += onSelect;

        if (onDeselect != null)
            OnDeselectEvent += onDeselect;

        if (onClickEvent != null)
            OnClickEvent += onClickEvent;

        if (onMove != null)
            OnMoveEvent += onMove;
    }
}
