/*
 * Animator state behaviour holding only an empty constructor, so it overrides no state callbacks.
 */
using UnityEngine;

public class GolemKingRockAttackBehaviour : StateMachineBehaviour
{


    public GolemKingRockAttackBehaviour()
    {
    }
}
