/*
 * Animator state behaviour that forwards each enter and exit of its state to target as the state's
 * short name hash. With no target set, the callbacks do nothing.
 */
using UnityEngine;

public class SMStateAdvisor : StateMachineBehaviour
{
	public ISMStateAdvisor target;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);
		if (target != null)
		{
			target.InternalStateEnter(stateInfo.shortNameHash);
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateExit(animator, stateInfo, layerIndex);
		if (target != null)
		{
			target.InternalStateExit(stateInfo.shortNameHash);
		}
	}
}
