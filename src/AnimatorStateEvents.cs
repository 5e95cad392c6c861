/*
 * Exposes an animator state's enter, exit and update callbacks as UnityEvents so responses can be
 * wired in the inspector; the animator, state info and layer arguments are dropped.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimatorStateEvents : StateMachineBehaviour
{
    public UnityEvent onStateEnter;
    public UnityEvent onStateExit;
    public UnityEvent onStateUpdate;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (onStateEnter != null)
        {
            this.onStateEnter.Invoke();
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (onStateExit != null)
        {
            this.onStateExit.Invoke();
        }
    }

    /// <summary>
    /// Called on every frame while the state is active, so these listeners fire repeatedly.
    /// </summary>
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (onStateUpdate != null)
        {
            this.onStateUpdate.Invoke();
        }
    }
}
