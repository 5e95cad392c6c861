/*
 * Keeps values of any type under string keys: Set adds or overwrites, Get returns default(T) for a
 * missing key, and Has<T> is true only when the key exists and holds a T.
 */
using System.Collections.Generic;
using UnityEngine;

public class Blackboard
{
    private Dictionary<string, object> _b;

    public Blackboard()
    {
        _b = new Dictionary<string, object>();
    }

    public void Set(string key, object value)
    {
        if (_b.ContainsKey(key))
        {
            _b[key] = value;
        }
        else
        {
            _b.Add(key, value);
        }
    }

    public T Get<T>(string key)
    {
        if(!_b.ContainsKey(key))
        {
            return default(T);
        }
        // The cast throws InvalidCastException when the stored value is not a T, so check with
        // Has<T> first when the type is uncertain.
        return (T)_b[key];
    }

    public bool Has<T>(string key)
    {
        return _b.ContainsKey(key) && _b[key] is T;
    }
}
