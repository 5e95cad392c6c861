/*
 * Raises apply, undo and end events for an Effect to act on; the base Enable and Disable do
 * nothing, and IsEqualTo treats any two triggers as equal.
 */
using UnityEngine;

public class EffectTrigger : MonoBehaviour
{
    public event System.Action OnTriggerApply;
    public event System.Action OnTriggerUndo;
    public event System.Action OnEnded;

    public bool oneshot;
    bool _triggered;
    bool _ended;

    public virtual void Enable()
    {

    }

    public virtual void Disable()
    {

    }

    [ContextMenu("Trigger Apply")]
    public void TriggerApply()
    {
        if(OnTriggerApply != null)
        {
            OnTriggerApply();
        }
        // A oneshot trigger raises OnEnded right after each apply, so a non-recyclable Effect
        // destroys itself then.
        if(oneshot)
        {
            TriggerFinish();
        }
    }

    [ContextMenu("Trigger Undo")]
    public void TriggerUndo()
    {
        if (OnTriggerUndo != null)
        {
            OnTriggerUndo();
        }
    }

    [ContextMenu("Finish")]
    public void TriggerFinish()
    {
        if (OnEnded != null)
        {
            OnEnded();
        }
    }

    public virtual bool IsEqualTo(EffectTrigger other)
    {
        return true;
    }

    public virtual void CopyFrom(EffectTrigger other)
    {
    }
}
