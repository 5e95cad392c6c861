/*
 * Pairs an EffectAction with an optional EffectTrigger on the same GameObject; Init must run first
 * to find them and wire the trigger's events. Without a trigger, SetActive applies or undoes the
 * action directly. With one, SetActive only enables or disables the trigger, whose apply, undo and
 * end events drive the action, and _applied records an apply awaiting undo.
 */
using UnityEngine;
using UnityEngine.UI;

public class Effect : MonoBehaviour
{
    bool _init;
    bool _active;
    EffectAction _action;
    EffectTrigger _trigger;
    [Header("Effect")]
    public Sprite spriteEffect;
    public bool recycable;
    public string name;
    [Multiline()]
    public string description;
    bool _destroyed;
    bool _applied;

    public virtual void SetActive(bool active)
    {
        // Repeating the current state returns here, so SetActive never applies or undoes twice in
        // a row.
        if(_active == active)
        {
            return;
        }
        if(_trigger)
        {
            if (active)
                _trigger.Enable();
            else
                _trigger.Disable();
        }
        else
        {
            if (active)
                _action.Apply();
            else
                _action.Undo();
        }
        _active = active;
    }

    public virtual bool IsEqualTo(Effect effect)
    {
        // One effect with a trigger and one without never match.
        return name == effect.name
            && _action.IsEqualTo(effect._action)
            && ((_trigger && effect._trigger && _trigger.IsEqualTo(effect._trigger))
                    ||
                (_trigger == null && effect._trigger == null)
                );
    }

    public virtual Effect Clone(ItemStack item)
    {
        // Instantiate copies the whole GameObject, and the clone's own Init hooks its trigger
        // before action and trigger settings are copied over.
        var clone = Instantiate(gameObject).GetComponent<Effect>();
        clone.transform.parent = item.transform;
        clone.Init();
        clone._action.CopyFrom(_action, item);
        if (_trigger)
        {
            clone._trigger.CopyFrom(_trigger);
        }
        return clone;
    }

    public EffectAction GetAction()
    {
        if(!_init)
        {
            Debug.LogError("Called GetAction but Init has not been called");
            return null;
        }
        return _action;
    }

    public EffectTrigger GetTrigger()
    {
        if (!_init)
        {
            Debug.LogError("Called GetTrigger but Init has not been called");
            return null;
        }
        return _trigger;
    }

    [ContextMenu("Init")]
    public void Init()
    {
        _trigger = GetComponent<EffectTrigger>();
        _action = GetComponent<EffectAction>();
        // The object is destroyed, yet _init is still set below, so GetAction then returns null
        // without logging.
        if (!_action)
        {
            Debug.LogError("Created effect without action - " + name);
            Destroy(gameObject);
        }
        else
        {
            if (_trigger)
            {
                _trigger.OnTriggerApply += Trigger_OnTriggerApply;
                _trigger.OnTriggerUndo += Trigger_OnTriggerUndo;
                _trigger.OnEnded += Trigger_OnEnded;
            }
            _action.OnCreate();
        }
        _init = true;
    }

    public void Destroy()
    {
        if (_destroyed)
            return;
        _destroyed = true;
        if (_active)
        {
            if (_trigger)
            {
                if (_active)
                {
                    // By the time TriggerFinish runs, _destroyed is already true, so
                    // Trigger_OnEnded only clears _active and does not call Destroy again.
                    _trigger.TriggerUndo();
                }
                _trigger.TriggerFinish();
                _trigger.Disable();
            }
            else
            {
                _action.Undo();
            }
        }
        _action.OnRelease();
        Destroy(gameObject);
    }

    private void Trigger_OnEnded()
    {
        // Destroy itself calls TriggerFinish, re-entering this handler; the _destroyed guard ends
        // that nested call. Recyclable effects stay and are only marked inactive.
        if(!recycable && !_destroyed)
        {
            Destroy();
        }
        if(_active)
        {
            _active = false;
            if (_applied)
            {
                _applied = false;
                _action.Undo();
            }
        }
    }

    private void Trigger_OnTriggerApply()
    {
        if(!_destroyed)
        {
            // Does not set _active; records the apply so that a later OnTriggerUndo undoes it.
            _applied = true;
            _action.Apply();
        }
    }

    private void Trigger_OnTriggerUndo()
    {
        if(_applied)
        {
            _applied = false;
            _action.Undo();
        }
    }
}
