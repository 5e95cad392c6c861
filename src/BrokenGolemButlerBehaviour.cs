/*
 * Enemy behaviour for a golem butler that stays in place, turns toward the hero and can only be
 * hurt from behind. Start forbids movement, and each ChooseAndApplyAction pass either delays
 * turning while the hero is within 150 units or turns at once, then sets invincibility from
 * IsPlayerInBack. Both direction tests read the facing from the name of the current Animator state
 * on layer 0. Hits that deal no damage play a shield sound and push the hero back. DisarmEnemy and
 * RearmEnemy switch between a stunned, heavy, invulnerable state and the pursuing state.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class BrokenGolemButlerBehaviour : EnemyBehaviour
{
    [Header("Golem Butler")]

    public GameObject projectilePrefab;

    private float fieldOfVisionAngle = 60f, distanceToRearm = 80f;
    private float waitWhileWillIsNearTime = 4f;

    private bool shotEnabled = true;
    private float rangeAttackMinDistance = 150f, shootAttackRecoverTime = 1.6f;

    private float previousEnemyHealth;
    private bool isWaiting;

    public void Start()
    {
        ForbidEnemyMovement();
    }

    private void OnEnable()
    {
        // LookToPlayer is called by name every 2.5 seconds while the component is enabled, first
        // 2.5 seconds after enabling; OnDisable cancels it so repeats do not stack when the object
        // is enabled again.
        InvokeRepeating("LookToPlayer", 2.5f, 2.5f);
    }

    private void OnDisable()
    {
        CancelInvoke("LookToPlayer");
    }

    public override void Init()
    {
        base.Init();

        previousEnemyHealth = enemy.enemyStats.CurrentHealth;
    }

    public override void ChooseAndApplyAction()
    {
        if (Vector2.Distance(transform.position, heroMerchantTransform.position) < rangeAttackMinDistance)
        {
            // A delayed turn is scheduled when the hero has just come close or the previous one
            // already fired, so while the hero stays near, the butler re-aims about every 4
            // seconds rather than on each pass.
            if (!isWaiting || !IsInvoking("LookToPosition"))
            {
                isWaiting = true;
                CancelInvoke("LookToPosition");
                Invoke("LookToPosition", waitWhileWillIsNearTime);
            }
            StopEnemy();
        }
        else
        {
            isWaiting = false;
            LookToPosition();
        }

        // Damage is only possible while the hero is behind; in every other case, including an
        // unrecognised animation state, the butler is invincible.
        if (IsPlayerInBack())
        {
            enemy.enemyStats.Invencible = false;
        }
        else
        {
            enemy.enemyStats.Invencible = true;
        }
    }

    public override void EnemyWasHit(float newHealthValue)
    {
        base.EnemyWasHit(newHealthValue);

        // A hit turns the butler toward the hero and lets the inherited movement logic run.
        LookToPosition();
        MoveEnemy();
    }

    public override void HealthNotChangedWhenHit(float newHealth)
    {
        base.HealthNotChangedWhenHit(newHealth);
        PlayNoDamagedSound();
        // Hits absorbed by the shield knock the hero back with the inherited push force.
        PushPlayerBackwards(attackPushBackwardsForce);
    }

    public void PlayDamagedSound()
    {
    }

    public void PlayNoDamagedSound()
    {
        MasterAudio.PlaySound("golem_dungeon_butler_shield_hit");
    }

    public bool IsPlayerInFieldOfVision()
    {
        Vector3 enemyFront = Vector3.zero;

        // Each group of state names maps to one facing; a state outside these names leaves the
        // front as zero.
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkUp") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackUp") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseUp"))
        {
            enemyFront = Vector3.up;
        }
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkDown") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDown") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseDown"))
        {
            enemyFront = -1f * Vector3.up;
        }
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkRight") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackRight") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseRight"))
        {
            enemyFront = Vector3.right;
        }
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkLeft") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackLeft") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseLeft"))
        {
            enemyFront = -1f * Vector3.right;
        }

        // True when the direction from the butler to the hero is within 60 degrees of the facing,
        // a 120 degree cone.
        if (Mathf.Abs(Vector3.Angle(enemyFront, (heroMerchantTransform.position - transform.position))) < fieldOfVisionAngle)
        {
            return true;
        }

        return false;
    }

    public bool IsPlayerInBack()
    {
        Vector3 enemyFront = Vector3.zero;

        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkUp") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackUp") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseUp"))
        {
            enemyFront = Vector3.up;
        }
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkDown") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDown") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseDown"))
        {
            enemyFront = -1f * Vector3.up;
        }
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkRight") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackRight") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseRight"))
        {
            enemyFront = Vector3.right;
        }
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkLeft") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackLeft") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseLeft"))
        {
            enemyFront = -1f * Vector3.right;
        }

        if (enemyFront == Vector3.zero)
        {
            return false;
        }

        // The vector runs from the hero to the butler, so it lines up with the facing when the
        // hero stands behind. Example: facing right with the hero 50 units to the left gives
        // (50,0,0), angle 0, so true.
        if (Vector3.Angle(enemyFront, (transform.position - heroMerchantTransform.position)) < 55f)
        {
            return true;
        }

        return false;
    }

    public void DisarmEnemy()
    {
        //makes immune to damage
        enemy.enemyStats.Invencible = true;
        //changes state
        enemyState = EnemyState.Stunned;

        enemyAnimator.SetTrigger("Deactivation");

        // A mass of 100 makes the stunned butler hard to push; RearmEnemy restores the mass from
        // the weight stat.
        SetEnemyMass(100f);
        ForbidEnemyMovement();
    }

    public void RearmEnemy()
    {
        //makes it susceptible to damage
        enemy.enemyStats.Invencible = false;
        //changes state
        enemyState = EnemyState.PursuingPlayer;

        SetEnemyMass(enemy.enemyStats.weight);

        enemyAnimator.SetTrigger("Reactivation");
    }

    public override void PlayDeathSound()
    {
    }

    public void PlayShotImpactSound()
    {
        MasterAudio.PlaySound("golem_dungeon_golembutler_shot_impact");
    }

    public override void AttackHit(GameObject other)
    {
        base.AttackHit(other);
        // The impact sound is only played for targets other than the player.
        if (other.tag != "Player")
        {
            PlayShotImpactSound();
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();

        HeroStatistics.Instance.RegisterGolemButlerDeath();
    }
}
