/*
 * Reports the object's activation changes to the callback set through Init, passing true on enable
 * and false on disable, until Destroy completes the tutorial check.
 */
using System;

using UnityEngine;

public class ActivationChecker : TutorialChecker
{
    private bool _awaked;
    private bool _destroyed;
    private Action<bool> _callback;

    private void Awake()
    {
        _awaked = true;
    }

    private void OnDestroy()
    {
        _destroyed = true;
    }

    private void OnEnable()
    {
        if (_awaked && !_destroyed && _callback != null)
            _callback(true);
    }

    private void OnDisable()
    {
        if (_awaked && !_destroyed && _callback != null)
            _callback(false);
    }

    public void Init(Action<bool> callback)
    {
        _callback = callback;
    }

    /// <summary>
    /// _destroyed is set before the component is removed, so the disable that removal triggers does
    /// not report false.
    /// </summary>
    public void Destroy()
    {
        _destroyed = true;
        OnCompleted();
    }
}
