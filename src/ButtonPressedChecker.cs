/*
 * Completes the tutorial check on the first click of the Button on the same object, and removes
 * the listener when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonPressedChecker : TutorialChecker
{
    private Button _button;

    private void Start()
    {
        _button = GetComponent<Button>();
        if (_button)
            _button.onClick.AddListener(OnCompleted);
    }

    private void OnDestroy()
    {
        _button.onClick.RemoveListener(OnCompleted);
    }
}
