using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the options panel: a Selectable whose SelectableEvents reach the subclass's handlers.
/// </summary>
public class OptionsSelectable : MonoBehaviour
{
    protected SelectableEvents _selectableEvents;

    protected virtual void Awake()
    {
        _selectableEvents = GetComponent<SelectableEvents>();
        if (!_selectableEvents)
            _selectableEvents = gameObject.AddComponent<SelectableEvents>();

        _selectableEvents.OnSelectEvent += SelectableEvents_OnSelectEvent;
        _selectableEvents.OnDeselectEvent += SelectableEvents_OnDeselectEvent;
    }

    public void Select()
    {
        GetComponent<Selectable>().Select();
    }

    protected virtual void SelectableEvents_OnSelectEvent()
    {
    }

    protected virtual void SelectableEvents_OnDeselectEvent()
    {
    }
}
