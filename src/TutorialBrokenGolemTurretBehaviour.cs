/*
 * Drives the tutorial golem turret with the same four-way aiming, lane probing and projectile
 * tracking as the regular turret, paired with TutorialBrokenGolemTurretProjectile.
 * ChooseAndApplyAction re-aims on every cycle, even while attacking, and AttackPlayer fires the
 * Shoot trigger at once with no delay. LookToPosition stores the facing in enemyDirection and a
 * clear-lane flag in canShoot. ShootProjectile reads both to spawn a tracked projectile, which
 * reports hits through AttackHit and its end through ProjectileDestroyed. The probe rays reach
 * three tiles instead of 2.4.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine;

public class TutorialBrokenGolemTurretBehaviour : EnemyBehaviour
{

    [Header("Golem Turret")] public GameObject projectilePrefab;

    /// <summary>
    /// Per-axis distance in world units for AreTurretCordsAlineatedToTarget.
    /// </summary>
    float attackThreshold = 5f;

    public HeroMerchantController.Direction enemyDirection;

    /// <summary>
    /// Live projectiles from ShootProjectile; entries leave through ProjectileDestroyed, and
    /// DestroyProjectiles destroys the rest.
    /// </summary>
    private List<GameObject> _projectilesShot = new List<GameObject>();

    /// <summary>
    /// Countdown in seconds until the next aim-and-attack cycle.
    /// </summary>
    float patrolLapse;
    /// <summary>
    /// True only when a probe ray in LookToPosition found a free lane; it gates ShootProjectile.
    /// </summary>
    private bool canShoot;

    /// <summary>
    /// Counterclockwise probe order; the index wraps modulo four.
    /// </summary>
    List<Vector2> checkDirections = new List<Vector2>() { Vector2.right, Vector2.up, Vector2.left, Vector2.down };

    public override void Init()
    {
        base.Init();
        // Runs after base.Init so this value replaces the base's.
        attackPushBackwardsForce = 50f;
    }

    public override void ChooseAndApplyAction()
    {

        // Little debounce to prevent spamming
        if (patrolLapse <= 0)
        {
            // Aiming is not skipped while attacking, so the facing and canShoot follow the player
            // on every cycle.
            LookToPosition();

            AttackPlayer();

            // The next cycle comes after 0.001 to 0.1 seconds, counted down by the else branch.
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
        // Direction to the offset player position, reduced by NormalizeOneDimensional so it can be
        // found in checkDirections.
        Vector2 lookDir = ((Vector2)(heroMerchantTransform.position - transform.position + playerOffset))
            .NormalizeOneDimensional();

        canShoot = false;
        // Check if have objects in front of ourselves in the chosen direction
        int rotationExtraTick = checkDirections.IndexOf(lookDir);
        // Up to four rays of three tiles each, starting toward the player and turning
        // counterclockwise until one hits neither layer. Example: player below gives index 3; if
        // down is blocked, (3 + 1) % 4 = 0 tries right. If all four are blocked, the index returns
        // to its start and canShoot stays false.
        for (int i = 0; i < checkDirections.Count; i++)
        {
            // Every time the tick is used addan offset so the check is done four times, one in each line direction
            RaycastHit2D result = Physics2D.Raycast(transform.position, checkDirections[rotationExtraTick],
                Constants.GetFloat("tileSize") * 3f, levelObstaclesLayers);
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
                // Exactly one direction flag is set and the other three are cleared.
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
                // Up maps to Back and down to Front, the names the projectile uses to choose its
                // axis.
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
            // Keeps the turret's coordinate on the axis where the player is farther away. Example:
            // turret (0, 0) and player (2, 8) give 2 < 8, so the destination is (2 +
            // playerOffset.x, 0), which puts the turret in the player's column.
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
        // Triggers the shoot animation straight away; this turret has no shot delay.
        enemyAnimator.SetTrigger("Shoot");
    }

    public override void AttackHit(GameObject other)
    {
        // Impact sound for every hit except the player, shields included.
        if (other.tag != "Player")
        {
            PlayShotImpactSound();
        }

        // Knockback for the player or a shield; damage only to the player and only while the
        // turret is alive.
        if (other.tag == "Player" || other.tag == "Shield")
        {
            PushPlayerBackwards();

            if (other.tag == "Player")
            {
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

        // Sharing either a column or a row within attackThreshold is enough. Example: yCord 1
        // against target y 4 gives 3 < 5, so true.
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
        // Returns to Idle and then re-aims.
        enemyState = EnemyState.Idle;
        LookToPosition();
    }

    public void ShootProjectile()
    {
        if (canShoot)
        {
            // Direction and owner are set before StartMove, which reads the direction and later
            // reports back to the owner.
            GameObject proj = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
            proj.GetComponent<TutorialBrokenGolemTurretProjectile>().projectileDirection = enemyDirection;
            proj.GetComponent<TutorialBrokenGolemTurretProjectile>().projectileOwner = gameObject;
            proj.transform.localScale = transform.localScale;

            proj.GetComponent<TutorialBrokenGolemTurretProjectile>().StartMove();
            // Tracked until the projectile reports itself through ProjectileDestroyed.
            _projectilesShot.Add(proj);
        }
    }

    public void ProjectileDestroyed(TutorialBrokenGolemTurretProjectile projectile)
    {
        // Removes the first match and does nothing if the object is absent.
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

        // Unparented projectiles are not removed with the turret, so they are destroyed here.
        DestroyProjectiles();
    }

    public override void OnPlayerLeaveRoom()
    {
        base.OnPlayerLeaveRoom();

        DestroyProjectiles();
    }

    public void DestroyProjectiles()
    {
        // Destroy is deferred to the end of the frame, so the loop walks an unchanged list.
        for (int i = 0; i < _projectilesShot.Count; i++)
        {
            Destroy(_projectilesShot[i]);
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();

        // Counts the death in the hero statistics after the base handling.
        HeroStatistics.Instance.RegisterGolemTurretDeath();
    }
}
