/*
 * Drives an enemy that strikes the hero with lightning from above. While idle, a random
 * one-to-two-second countdown triggers the attack animation. While the strike is not yet live, its
 * target follows a random point near the hero. SpawnLightning then enables the strike and times
 * the collider window and the end of the attack with Invokes; LightningAttackFinished returns it
 * to idle.
 */
using UnityEngine;

public class ElectricPostBehaviour : EnemyBehaviour
{
    #region ATTRIBUTES
    [Header("Electric Post")]
    public LightningMesh lightningAttack;
    public Collider2D lightningCollider;
    public int attackArea;
    public Transform ElectrifiedEffect;

    public float currentAttackLapse;

    Vector2 attackPosition;
    #endregion

    #region INIT
    public override void Init()
    {
        base.Init();
    }

    public new void OnEnable()
    {
        enemyState = EnemyState.Idle;
    }
    #endregion

    #region BEHAVIOUR
    public override void ChooseAndApplyAction()
    {
        if (enemyState != EnemyState.Attacking)
        {
            if (currentAttackLapse <= 0)
            {
                AttackPlayer();
                // The integer overload of Random.Range excludes the upper bound, so the delay is 1
                // or 2 seconds.
                currentAttackLapse = Random.Range(1, 3);
            }
            else
            {
                currentAttackLapse -= Time.deltaTime;
            }
        }
        else if (!lightningAttack.isEnabled)
        {
            // A new random point is chosen every frame until the lightning is enabled, so the
            // strike lands wherever the last frame placed it.
            attackPosition = (Vector2)heroMerchantTransform.position + Random.insideUnitCircle * attackArea;
            MoveLightning();
        }
    }

    public override void AttackPlayer()
    {
        enemyState = EnemyState.Attacking;
        enemyAnimator.SetTrigger("StartAttack");
    }

    public void SpawnLightning()
    {
        attackPosition = heroMerchantTransform.position;
        lightningAttack.isEnabled = true;
        // Timeline after the strike starts: hitbox on at 0.2 s with a vibration, off at 1 s,
        // attack over at 2 s.
        Invoke("EnableCollider", 0.2f);
        Invoke("DisableCollider", 1);
        Invoke("LightningAttackFinished", 2);
    }
    private void EnableCollider()
    {
        if (lightningCollider)
            lightningCollider.enabled = true;
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultEnemyVibrationIntensity"), Constants.GetFloat("defaultEnemyVibrationDuration"));

    }
    private void DisableCollider()
    {
        if (lightningCollider)
            lightningCollider.enabled = false;
    }

    void MoveLightning()
    {
        lightningAttack.End.position = attackPosition;
        ElectrifiedEffect.position = attackPosition;
        // The beam's top shares the target's x but sits at 80 percent of the floor height above
        // the room centre, so the bolt falls vertically.
        attackPosition.y = enemy.enemyRoom.transform.position.y + enemy.enemyRoom.roomFloorHeight * 0.8f;
        lightningAttack.Begin.position = attackPosition;
    }

    void CheckLightningDamage()
    {
        // Hits every Player-tagged collider within attackArea of the strike point.
        Collider2D[] colliders = Physics2D.OverlapCircleAll(lightningAttack.End.position, attackArea);
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].tag == "Player")
            {
                AttackHit(colliders[i].gameObject);
            }
        }
    }

    void LightningAttackFinished()
    {
        CancelInvoke("LightningAttackFinished");
        enemyAnimator.SetTrigger("EndAttack");
        lightningAttack.isEnabled = false;
        if (lightningCollider)
            lightningCollider.enabled = false;
        enemyState = EnemyState.Idle;
    }

    #endregion

    protected override void OnDeath()
    {
        HeroStatistics.Instance.RegisterElectricPostsDeath();
        base.OnDeath();
    }
}
