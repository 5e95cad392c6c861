/*
 * Drives a golem turret enemy that fires straight shots along one of four axes toward the player.
 * ChooseAndApplyAction counts down a short random delay. When it runs out, it re-aims through
 * LookToPosition (skipped while attacking) and queues a delayed Shoot animation trigger.
 * LookToPosition probes the four axis directions with raycasts and stores the chosen facing in
 * enemyDirection and whether a clear lane exists in canShoot. ShootProjectile reads both fields to
 * spawn a BrokenGolemTurretProjectile, which reports hits back through AttackHit and its own end
 * through ProjectileDestroyed. Spawned projectiles are kept in a list so that leaving the room or
 * destroying the turret can remove them.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine;

public class BrokenGolemTurretBehaviour : EnemyBehaviour
{

    [Header("Golem Turret")] public GameObject projectilePrefab;

    /// <summary>
    /// Distance in world units, per axis, within which AreTurretCordsAlineatedToTarget counts the
    /// turret as lined up with the player.
    /// </summary>
    float attackThreshold = 5f;
    public HeroMerchantController.Direction enemyDirection;

    /// <summary>
    /// Projectiles spawned by ShootProjectile and not yet reported through ProjectileDestroyed;
    /// DestroyProjectiles destroys what is left here.
    /// </summary>
    private List<GameObject> _projectilesShot = new List<GameObject>();

    /// <summary>
    /// Seconds between AttackPlayer and the Shoot animation trigger, passed to Invoke.
    /// </summary>
    public float shootDelay;

    /// <summary>
    /// Countdown in seconds until the next aim-and-attack cycle in ChooseAndApplyAction.
    /// </summary>
    float patrolLapse;
    /// <summary>
    /// Set by LookToPosition: true only when one of the probe rays hit nothing; ShootProjectile
    /// does nothing while it is false.
    /// </summary>
    private bool canShoot;

    /// <summary>
    /// Probe order for LookToPosition, a quarter turn counterclockwise per step; the index there
    /// wraps modulo the count of four.
    /// </summary>
    List<Vector2> checkDirections = new List<Vector2>() { Vector2.right, Vector2.up, Vector2.left, Vector2.down };

    public override void Init()
    {
        base.Init();
        // Runs after base.Init so this value replaces whatever the base set.
        attackPushBackwardsForce = 50f;
    }

    public override void ChooseAndApplyAction()
    {

        // Little debounce to prevent spamming
        if (patrolLapse <= 0)
        {
            // While attacking, the facing and canShoot are left as they were, so the queued shot
            // keeps its aim; QuitAttackState is what resets to Idle and re-aims.
            if (enemyState != EnemyState.Attacking)
            {
                LookToPosition();
            }

            AttackPlayer();

            // The next cycle comes after 0.001 to 0.1 seconds of frame time, counted down by the
            // else branch.
            patrolLapse = Random.Range(0.001f, 0.1f);
        }
        else
        {
            patrolLapse -= Time.deltaTime;
        }
    }

    public override void LookToPosition()
    {
        // Gets the two layers (just using bit shifting to be quicker)
        LayerMask levelObstaclesLayers =
            1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("LevelBoundary");
        // Direction from the turret to the offset player position, reduced by
        // NormalizeOneDimensional so its index in checkDirections can be looked up.
        Vector2 lookDir = ((Vector2)(heroMerchantTransform.position - transform.position + playerOffset))
            .NormalizeOneDimensional();

        canShoot = false;
        // Check if have objects in front of ourselves in the chosen direction
        int rotationExtraTick = checkDirections.IndexOf(lookDir);
        // Up to four rays of 2.4 tiles each, starting in the player's direction and turning
        // counterclockwise; the first ray that misses both layers wins. Example: player to the
        // left gives index 2; if left is blocked, (2 + 1) % 4 = 3 tries down, and a clear down ray
        // sets canShoot and the turret faces Front. If all four are blocked, four steps bring the
        // index back to its start and canShoot stays false.
        for (int i = 0; i < checkDirections.Count; i++)
        {
            // Every time the tick is used addan offset so the check is done four times, one in each line direction
            RaycastHit2D result = Physics2D.Raycast(transform.position, checkDirections[rotationExtraTick],
                Constants.GetFloat("tileSize") * 2.4f, levelObstaclesLayers);
            // A null collider means the ray reached full length without touching either layer.
            if (result.collider == null)
            {
                canShoot = true;
                break;
            }
            else
            {
                // Blocked rays are drawn in the Scene view for two seconds.
                Debug.DrawLine(transform.position, result.point, Color.green, 2);
            }

            rotationExtraTick = (rotationExtraTick + 1) % (checkDirections.Count);
        }

        // Reassign the result with the corrected lineof sight check
        lookDir = checkDirections[rotationExtraTick];

        // Re Evaluate with the correct direction if we can see someone
        if (Mathf.Abs(lookDir.x) >= Mathf.Abs(lookDir.y)) // the bigger number is the one that speaks
        {
            // Belongs to the X axis so chose to look left or right
            if (lookDir.x >= 0)
            {
                // Each branch sets one of the four animator direction flags and clears the other
                // three, so only one facing is on at a time.
                enemyDirection = HeroMerchantController.Direction.Right;
                enemyAnimator.SetBool("DirectionRight", true);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                enemyDirection = HeroMerchantController.Direction.Left;
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", true);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
        }
        else
        {
            // Belongs to the Y axis so choose to look up or down
            if (lookDir.y >= 0)
            {
                // Up on screen maps to Back and down to Front; the projectile uses these same
                // names to choose its travel axis.
                enemyDirection = HeroMerchantController.Direction.Back;
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", true);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                enemyDirection = HeroMerchantController.Direction.Front;
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", true);
            }
        }
    }

    public override void MoveEnemy()
    {
        if (canMove)
        {
            enemyAnimator.SetTrigger("Walk");
            enemyState = EnemyState.PursuingPlayer;
            // Moves along one axis only and keeps the turret's own coordinate on the axis where
            // the player is farther away. Example: turret at (0, 0) and player at (10, 3) give 10
            // >= 3, so the destination is (0, 3 + playerOffset.y), which puts the turret in the
            // player's row for a horizontal shot.
            if (Mathf.Abs(transform.position.x - heroMerchantTransform.position.x) >=
                Mathf.Abs(transform.position.y - heroMerchantTransform.position.y))
            {
                enemy.navAgent.SetDestination(new Vector2(transform.position.x,
                    heroMerchantTransform.position.y + playerOffset.y));
            }
            else
            {
                enemy.navAgent.SetDestination(new Vector2(heroMerchantTransform.position.x + playerOffset.x,
                    transform.position.y));
            }
        }
    }

    public override void AttackPlayer()
    {
        enemyState = EnemyState.Attacking;
        // Invoke finds the method by name, so renaming ShootAnimation breaks this call without a
        // compile error.
        Invoke("ShootAnimation", shootDelay);
    }

    public override void AttackHit(GameObject other)
    {
        // The impact sound plays for every hit except the player, and that includes shields.
        if (other.tag != "Player")
        {
            PlayShotImpactSound();
        }

        // Knockback applies to the player and to a blocking shield, but damage goes only to the
        // player and only while the turret is alive.
        if (other.tag == "Player" || other.tag == "Shield")
        {
            PushPlayerBackwards();

            if (other.tag == "Player")
            {
                print("Enemy " + gameObject + " attack hit player");
                if (enemy.enemyStats.isAlive)
                {
                    HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name,
                        HeroMerchant.DamageType.Normal);
                }
            }
        }
    }

    public bool AreTurretCordsAlineatedToTarget(float xCord, float yCord)
    {
        Vector3 target = heroMerchantTransform.position + playerOffset;

        // True when either coordinate is within attackThreshold of the offset player position, so
        // sharing a column or a row is enough. Example: xCord 2 against target x 6 gives 4 < 5, so
        // true.
        if (Mathf.Abs(xCord - target.x) < attackThreshold)
        {
            return true;
        }
        else if (Mathf.Abs(yCord - target.y) < attackThreshold)
        {
            return true;
        }

        return false;
    }

    public void SetAttackState()
    {
        enemyState = EnemyState.Attacking;
    }

    public void QuitAttackState()
    {
        // Returns to Idle and re-aims at once, because ChooseAndApplyAction skips aiming while
        // attacking.
        enemyState = EnemyState.Idle;
        LookToPosition();
    }

    private void ShootAnimation()
    {
        enemyAnimator.SetTrigger("Shoot");
    }

    public void ShootProjectile()
    {
        if (canShoot)
        {
            // Spawned at the turret with no rotation. Direction and owner must be set before
            // StartMove, which uses the direction to pick its tween and later needs the owner to
            // report back.
            GameObject proj = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
            proj.GetComponent<BrokenGolemTurretProjectile>().projectileDirection = enemyDirection;
            proj.GetComponent<BrokenGolemTurretProjectile>().projectileOwner = gameObject;
            proj.transform.localScale = transform.localScale;

            proj.GetComponent<BrokenGolemTurretProjectile>().StartMove();
            // Stays tracked until the projectile calls ProjectileDestroyed on impact or when its
            // tween ends.
            _projectilesShot.Add(proj);
        }
    }

    public void ProjectileDestroyed(BrokenGolemTurretProjectile projectile)
    {
        // List.Remove drops the first match and does nothing if the object is absent.
        _projectilesShot.Remove(projectile.gameObject);
    }

    public void PlayChargeSound()
    {
        MasterAudio.PlaySound("golem_dungeon_turret_shot_charge");
    }

    public void PlayShootSound()
    {
        MasterAudio.PlaySound("golem_dungeon_turret_shot");
    }

    public void PlayShotImpactSound()
    {
        MasterAudio.PlaySound("golem_dungeon_turret_shot_impact");
    }

    public override void PlayDeathSound()
    {
        // Don't play anything
    }

    public override void OnEnemyDestroyed()
    {
        base.OnEnemyDestroyed();

        // Projectiles are instantiated without a parent, so they are not removed with the turret
        // and are destroyed here instead.
        DestroyProjectiles();
    }

    public override void OnPlayerLeaveRoom()
    {
        base.OnPlayerLeaveRoom();

        DestroyProjectiles();
    }

    public void DestroyProjectiles()
    {
        // Unity's Destroy is deferred to the end of the frame, so the list is not changed while
        // this loop walks it.
        for (int i = 0; i < _projectilesShot.Count; i++)
        {
            Destroy(_projectilesShot[i]);
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();

        // Counts the death in the hero statistics after the base death handling.
        HeroStatistics.Instance.RegisterGolemTurretDeath();
    }
}
