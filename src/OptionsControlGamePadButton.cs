/*
 * Shows its image only while the SelectableEvents it is linked to is selected, and follows at most
 * one such object at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DG.Tweening;
using InControl;
using EvsaLin;
using EvsaLin.Platforms;

public class OptionsControlGamePadButton : MonoBehaviour
{
    public string buttonName;
    public Image image;
    private SelectableEvents _selectable;

    public void SetSelectable(SelectableEvents selectable)
    {
        // Unhooking the old handlers first stops a previously linked selectable from toggling this
        // image.
        if (_selectable)
        {
            _selectable.OnSelectEvent -= OptionsControlGamePadButton_OnSelectEvent;
            _selectable.OnDeselectEvent -= OptionsControlGamePadButton_OnDeselectEvent;
        }

        _selectable = selectable;
        if (_selectable != null)
        {
            // Matches the current state at once, since the events report only later changes.
            image.enabled = _selectable.isSelected;
            _selectable.OnSelectEvent += OptionsControlGamePadButton_OnSelectEvent;
            _selectable.OnDeselectEvent += OptionsControlGamePadButton_OnDeselectEvent;
        }
        else
            image.enabled = false;
    }

    void OptionsControlGamePadButton_OnDeselectEvent()
    {
        image.enabled = false;
    }

    void OptionsControlGamePadButton_OnSelectEvent()
    {
        image.enabled = true;
    }
}
