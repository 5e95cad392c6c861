/*
 * Runs a stationary shielded guard. Start forbids movement and re-aims at the hero every 2.5 s.
 * Within 150 units it calls MoveEnemy while the hero is in its vision cone. Otherwise it stops and
 * postpones the next re-aim by 2.5 s. Beyond that range it fires through the "ShootAttack"
 * trigger, at most once per 1.6 s. Facing is read from animator state names, and the guard is
 * vulnerable only while the hero is behind it. DisarmEnemy stuns it until the hero comes within 80
 * units, which rearms it.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class GolemButlerBehaviour : EnemyBehaviour
{

    // PUBLIC VARIABLES
    [Header("Golem Butler")]
    public GameObject projectilePrefab;

    // PRIVATE VARIABLES
    private float previousEnemyHealth;
    /// <summary>
    /// True while a re-aim is postponed because the hero left the cone; it keeps the delay from
    /// being scheduled again on every call.
    /// </summary>
    private bool isWaiting;
    /// <summary>
    /// Half-angle, so the whole cone spans 120°.
    /// </summary>
    private float fieldOfVisionAngle = 60f;
    private float distanceToRearm = 80f;
    private float waitWhileWillIsNearTime = 2.5f;
    private bool shotEnabled = true;

    /// <summary>
    /// Inside this distance the guard turns to face; beyond it, it shoots.
    /// </summary>
    private float rangeAttackMinDistance = 150f;
    private float shootAttackRecoverTime = 1.6f;

    public void Start()
    {
        // The guard never walks on its own; facing changes come from LookToPosition, repeated.
        ForbidEnemyMovement();
        LookToPosition();
        InvokeRepeating("LookToPosition", 0.1f, 2.5f);
    }

    public override void Init()
    {
        base.Init();
        previousEnemyHealth = enemy.enemyStats.CurrentHealth;
    }

    public override void ChooseAndApplyAction()
    {
        if (enemy.enemyBehaviour.enemyState != EnemyBehaviour.EnemyState.Stunned)
        {
            if (Vector2.Distance(transform.position, heroMerchantTransform.position) < rangeAttackMinDistance)
            {
                if (IsPlayerInFieldOfVision())
                {
                    MoveEnemy();
                    if (isWaiting)
                    {
                        isWaiting = false;
                    }
                }
                else
                {
                    if (!isWaiting)
                    {
                        isWaiting = true;
                        // This also cancels the 2.5 s repeat started in Start, and nothing here
                        // restarts it.
                        CancelInvoke("LookToPosition");
                        Invoke("LookToPosition", waitWhileWillIsNearTime);
                    }
                    StopEnemy();

                }
            }
            else
            {
                TryShootAttack();
            }

            // Invincibility is recomputed on every non-stunned action from the hero's angle behind
            // the guard.
            if (IsPlayerInBack())
            {
                enemy.enemyStats.Invencible = false;
            }
            else
            {
                enemy.enemyStats.Invencible = true;
            }
        }
        else
        {
            // While stunned, the hero coming within 80 units rearms the guard.
            if (Vector3.Distance(transform.position, heroMerchantTransform.position) < distanceToRearm)
            {
                RearmEnemy();
            }
        }
    }

    private void TryShootAttack()
    {
        if (shotEnabled)
        {
            // Cleared before the trigger, and RecoverShot sets it again after 1.6 s.
            shotEnabled = false;
            LookToPosition();
            enemyAnimator.SetTrigger("ShootAttack");
            Invoke("RecoverShot", shootAttackRecoverTime);
        }
    }

    private void ShootAttack()
    {
        GameObject proyectile = Instantiate(projectilePrefab, GetProyectileSpawnPosition(), Quaternion.identity);
        GolemButlerProjectile golemButlerProyectile = proyectile.GetComponent<GolemButlerProjectile>();
        // Aimed at the hero's position at spawn time, not when the trigger fired; the owner lets
        // the projectile report hits back to AttackHit.
        golemButlerProyectile.projectileDirection = heroMerchantTransform.position - (Vector3)GetProyectileSpawnPosition();
        golemButlerProyectile.projectileOwner = this.gameObject;
        golemButlerProyectile.StartMove();
    }

    private void RecoverShot()
    {
        // Drops any duplicate pending recovery.
        CancelInvoke("RecoverShot");
        shotEnabled = true;
    }

    public override void EnemyWasHit(float newHealthValue)
    {
        base.EnemyWasHit(newHealthValue);
        MoveEnemy();
    }

    public override void HealthNotChangedWhenHit(float newHealth)
    {
        base.HealthNotChangedWhenHit(newHealth);
        // A hit that does no damage plays the shield sound and knocks the player back.
        PlayNoDamagedSound();
        PushPlayerBackwards(attackPushBackwardsForce);
    }

    public void PlayDamagedSound()
    {
    }

    public void PlayNoDamagedSound()
    {
        MasterAudio.PlaySound("golem_dungeon_butler_shield_hit");
    }

    public void PlayShootSound()
    {
        MasterAudio.PlaySound("golem_dungeon_golembutler_shot");
    }

    public bool IsPlayerInFieldOfVision()
    {

        Vector3 fieldOfVisionDirection = Vector3.zero;

        // Facing is read from the animator state name; any other state leaves the direction zero.
        // Vector3.Angle with a zero vector returns 0, so the vision test then passes; the back test
        // returns false.
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkUp") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackUp") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseUp"))
        {
            fieldOfVisionDirection = Vector3.up;
        }
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkDown") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDown") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseDown"))
        {
            fieldOfVisionDirection = -1 * Vector3.up;
        }
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkRight") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackRight") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseRight"))
        {
            fieldOfVisionDirection = Vector3.right;
        }
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkLeft") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackLeft") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseLeft"))
        {
            fieldOfVisionDirection = -1 * Vector3.right;
        }

        // Example: facing right with the hero at (+10,+10) relative gives 45°, which is inside the
        // cone.
        if (Mathf.Abs(Vector3.Angle(fieldOfVisionDirection, heroMerchantTransform.position - transform.position)) < fieldOfVisionAngle)
        { //Vector3.Angle returns the smallest angle 
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool IsPlayerInBack()
    {

        Vector3 fieldOfVisionDirection = Vector3.zero;

        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkUp") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackUp") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseUp"))
        {
            fieldOfVisionDirection = Vector3.up;
        }
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkDown") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDown") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseDown"))
        {
            fieldOfVisionDirection = -1 * Vector3.up;
        }
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkRight") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackRight") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseRight"))
        {
            fieldOfVisionDirection = Vector3.right;
        }
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkLeft") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackLeft") || enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseLeft"))
        {
            fieldOfVisionDirection = -1 * Vector3.right;
        }

        if (fieldOfVisionDirection == Vector3.zero)
        {
            return false;
        }

        // Uses the vector from the hero to the guard, so it lines up with the facing when the hero
        // is behind. Facing up with the hero straight below gives 0°.
        if (Vector3.Angle(fieldOfVisionDirection, transform.position - heroMerchantTransform.position) < 55)
        { //Vector3.Angle returns the smallest angle 
            return true;
        }
        else
        {
            return false;
        }
    }

    public void DisarmEnemy()
    {
        enemy.enemyStats.Invencible = true;
        enemyState = EnemyState.Stunned;
        enemyAnimator.SetTrigger("Deactivation");
        // Mass is raised to 100 while stunned; RearmEnemy restores the stats weight.
        SetEnemyMass(100f);
        ForbidEnemyMovement();
    }

    public void RearmEnemy()
    {
        enemy.enemyStats.Invencible = false;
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
        // The impact sound plays only when something other than the player is hit.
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
