/*
 * Each Move adopts the hero's transform as the target when none is set, then snaps to the target's
 * position plus offset.
 */
using UnityEngine;
using UnityStandardAssets.Utility;


public class FollowPlayer : FollowTarget
{
    public override void Move()
    {
        if (target == null && HeroMerchant.Instance != null) {
            target = HeroMerchant.Instance.transform;
        }

        if (target != null) {
            transform.position = target.position + offset;
        }
    }
}
