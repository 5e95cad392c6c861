/*
 * Checks the object's position against the rectangle given to Init each frame, and calls the
 * callback only on a change: true on entering and false on leaving. Destroy completes the tutorial
 * check.
 */
using System;

using UnityEngine;


public class ContinuosPositionChecker : TutorialChecker
{
    private Rect _rect;
    private Action<bool> _callback;
    private bool _isInside;
    private Vector2 _bl;
    private Vector2 _tr;
    private Vector2 _br;
    private Vector2 _tl;

    public void Init(Rect rect, Action<bool> callback)
    {
        _rect = rect;
        _callback = callback;
        _bl = _rect.center - _rect.size * 0.5f;
        _tr = _rect.center + _rect.size * 0.5f;
        _br = _bl + new Vector2(_rect.width, 0.0f);
        _tl = _tr - new Vector2(_rect.width, 0.0f);
    }

    public void Destroy()
    {
        OnCompleted();
    }

    void Update()
    {
        // Rect.Contains uses x and y only. _isInside starts false, so an object that is already
        // inside reports true on the first frame; Init must run first, because _callback is called
        // without a null check.
        var isInside = _rect.Contains(transform.position);
        if (isInside && !_isInside)
        {
            _isInside = true;
            _callback(true);
        }
        else if (!isInside && _isInside)
        {
            _isInside = false;
            _callback(false);
        }
    }
}
