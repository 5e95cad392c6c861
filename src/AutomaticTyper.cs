/*
 * Reveals a string on a sibling UI Text one character at a time in a coroutine, then marks the
 * layout for rebuild and runs an optional callback. Write calls Clear first, and Clear stops any
 * running coroutine, so an interrupted run never reaches its callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AutomaticTyper : MonoBehaviour
{

    public bool IsWriting
    {
        get { return _isWriting; }
    }
    
    [Tooltip("In letters per second")]
    public float speed = 1f;

    private void Awake()
    {
        _text = GetComponent<Text>();
    }

    public void Write(string text, float startDelay = 0f, Action callback = null)
    {
        _callback = callback;
        _startDelay = startDelay;
        _textToType = text;
        Clear();
        _writeCoroutine = StartCoroutine("WriteCoroutine");
    }

    private IEnumerator WriteCoroutine()
    {
        if (_startDelay > 0)
        {
            yield return new WaitForSeconds(_startDelay);
        }

        // IsWriting stays false during the start delay.
        _isWriting = true;
        // speed is divided across the whole string, so it acts as the total duration: speed 1 with
        // 10 characters waits 0.1 s each. An empty string skips the loop and goes straight to the
        // callback.
        var wait = new WaitForSeconds(speed / _textToType.Length);
        for (var i = 0; i < _textToType.Length; i++)
        {
            _text.text += _textToType[i];
            yield return wait;
        }
        _isWriting = false;
        LayoutRebuilder.MarkLayoutForRebuild(_text.rectTransform);
        if (_callback != null) _callback();
    }

    public void Clear()
    {
        _text.text = string.Empty;
        if (_writeCoroutine != null)
        {
            StopCoroutine(_writeCoroutine);
        }
        _writeCoroutine = null;
        _isWriting = false;
    }

    private bool _isWriting;
    private Text _text;
    private string _textToType;
    private float _startDelay;
    private Action _callback;
    private Coroutine _writeCoroutine;
}
