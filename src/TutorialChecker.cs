/*
 * Base class for tutorial checks, added to a game object through Create, which stores a completed
 * callback, a failed callback and a delay. A subclass calls OnCompleted or OnFailed when its
 * condition resolves. Either one runs its callback at once or after the delay, then removes the
 * checker component.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class TutorialChecker : MonoBehaviour
{
    private Action m_CompletedCallback;
    private Action m_FailedCallback;
    private float m_Time;

    public static T Create<T>(GameObject target, Action completedCallback = null, Action failedCallback = null, float delay = 0f) where T : TutorialChecker
    {
        T checker = target.AddComponent<T>();
        checker.m_CompletedCallback = completedCallback;
        checker.m_FailedCallback = failedCallback;
        checker.m_Time = delay;
        return checker;
    }

    protected void OnCompleted()
    {
        if (m_CompletedCallback != null)
        {
            if (m_Time > 0f)
            {
                // Passing false makes the delay follow time scale; the callback still runs after
                // the checker has been destroyed.
                DOVirtual.DelayedCall(m_Time, () => m_CompletedCallback(), false);
            }
            else
                m_CompletedCallback();
        }

        Destroy(this);
    }

    protected void OnFailed()
    {
        if (m_FailedCallback != null)
        {
            if (m_Time > 0f)
            {
                DOVirtual.DelayedCall(m_Time, () => m_FailedCallback(), false);
            }
            else
                m_FailedCallback();
        }

        Destroy(this);
    }
}
