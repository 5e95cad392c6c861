/*
 * Golem soldier AI step: attacks when the hero is within reach, otherwise moves if allowed, and
 * faces the target unless its look direction is locked.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class GolemSoldierBehaviour : EnemyBehaviour {
    [Header("Golem Soldier")]
    public bool iDirectionLocked;

    public override void ChooseAndApplyAction() {
        Vector3 position = transform.position;
        // Reach is a diamond distance of two tiles plus one; with tileSize 32 the soldier attacks
        // at 65 or less.
        bool attack = (Extensions.DiamondDistance(position, heroMerchantTransform.position + playerOffset) <= Constants.GetFloat("tileSize") * 2 + 1);
        if (attack) {
            StopEnemy();
            AttackPlayer();
        }
        else if (canMove) {
            MoveEnemy();
        }

        // LockLookDirection and UnLockLookDirection toggle this flag so facing can be frozen.
        if (!iDirectionLocked) {
            LookToPosition();
        }
    }

    /// <summary>
    /// Counts the kill in hero statistics after the base death handling.
    /// </summary>
    protected override void OnDeath() {
        base.OnDeath();
        //Analytics:
        HeroStatistics.Instance.RegisterGolemSoldierDeath();
    }

    public void LockLookDirection() {
        iDirectionLocked = true;
    }

    public void UnLockLookDirection() {
        iDirectionLocked = false;
    }

    public override void EnemyWasHit(float newHealthValue) {
        base.EnemyWasHit(newHealthValue);
        
    }

    public void PlayHitOnGroundSound()
    {
        MasterAudio.PlaySound("golem_dungeon_soldier_sword_crash");
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultEnemyVibrationIntensity"),
                                                                    Constants.GetFloat("defaultEnemyVibrationDuration"));
    }
}
