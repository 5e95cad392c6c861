/*
 * Runs a support enemy that keeps its distance from the hero and raises dead enemies in its room.
 * Each tick when not attacking, ChooseAndApplyAction scans the room's deadEnemies and, for the
 * first one within rechargeDistance while the cooldown has expired, enters the attack state and
 * fires the Attack trigger. ShootProjectile then resurrects the stored resurrectEnemy, damages the
 * hero if a ray toward that spot first hits them, and shows a lightning arc for 0.3 seconds.
 * Between resurrections MoveEnemy, paced by the patrollLapse timer, sets PolyNav2D destinations
 * near a dead enemy, away from a nearby hero, or at random floor points.
 */
using UnityEngine;

public class RechargerBehaviour : EnemyBehaviour
{
    [Header("Recharger")]
    public float rechargeDistance = 120;
    /// <summary>
    /// Distance under which the recharger flees the hero instead of wandering.
    /// </summary>
    float minimumDistanceToPlayer = 150;
    float currentMinimumDistanceToPlayer = 0;
    Rect dungeonRoomFloor;
    float patrollLapse = -1;
    float cooldown;
    float currentCooldown;
    LayerMask proyectileMask;
    /// <summary>
    /// Set by ChooseAndApplyAction and consumed, then cleared, by ShootProjectile.
    /// </summary>
    DungeonRoomInfo.EnemySpawn resurrectEnemy;
    System.Collections.Generic.List<DungeonRoomInfo.EnemySpawn> deadEnemies;

    public ElectricArcMesh lightningAttack;

    public override void Init()
    {
        // Moves the arc up one level in the hierarchy so it no longer follows its old parent;
        // OnDeath therefore destroys it separately.
        lightningAttack.transform.SetParent(lightningAttack.transform.parent.parent);
        base.Init();
        // Mask with only the Default layer bit, used by the hit ray in ShootProjectile.
        proyectileMask = 1 << LayerMask.NameToLayer("Default");
        attackPushBackwardsForce = 50;
    }

    private void Start()
    {
        deadEnemies = new System.Collections.Generic.List<DungeonRoomInfo.EnemySpawn>(); 
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        HeroStatistics.Instance.RegisterRechargersDeath();

        Destroy(lightningAttack.gameObject);
    }

    bool runningFromPlayer;

    public override void ChooseAndApplyAction()
    {
        if (canMove)
        {
            if (enemyState != EnemyState.Attacking)
            {
                // Holds the room's own list reference, so MoveEnemy sees the same entries.
                deadEnemies = enemy.enemyRoom.deadEnemies;
                foreach (var e in deadEnemies)
                {
                    // A tile index is turned into a room-local position and offset by the room
                    // position to compare in world space.
                    if (Vector3.Distance(enemy.enemyRoom.TranslateTileToPosition(e.index) + (Vector2)enemy.enemyRoom.transform.position, transform.position) < rechargeDistance)
                    {
                        resurrectEnemy = e;
                        var recharged = TryResurrect();
                        // Stops at the first dead enemy that starts a resurrection; if the
                        // cooldown is still running every attempt fails and the cooldown ticks
                        // down below.
                        if (recharged)
                        {
                            return;
                        }
                    }
                }

                if (currentCooldown > 0)
                {
                    currentCooldown -= Time.deltaTime;
                }
            }

            MoveEnemy();
        }
    }

    public override void MoveEnemy()
    {
        // Built lazily from the room centre and floor size the first time it is needed.
        if (dungeonRoomFloor.width == 0)
        {
            dungeonRoomFloor = new Rect(
enemy.enemyRoom.transform.position.x - enemy.enemyRoom.roomFloorWidth / 2f,
enemy.enemyRoom.transform.position.y - enemy.enemyRoom.roomFloorHeight / 2f,
enemy.enemyRoom.roomFloorWidth,
enemy.enemyRoom.roomFloorHeight);
        }

        if (enemyState == EnemyState.Attacking)
        {
            if (patrollLapse > 0)
            {
                patrollLapse -= Time.deltaTime;
            }
            else
            {
                // Integer Range, so a new wait of 1 to 3 seconds.
                patrollLapse = Random.Range(1, 4);
            }
        }
        else if (patrollLapse > 0)
        {
            patrollLapse -= Time.deltaTime;
        }
        else
        {
            if (deadEnemies.Count > 0 && currentCooldown <= 0)
            {
                // Aims at a random spot on a ring around the first dead enemy; with
                // rechargeDistance 120 the ring spans 84 to 120 units.
                var deadEnemyPosition = (Vector2)((Vector3)enemy.enemyRoom.TranslateTileToPosition(deadEnemies[0].index) + enemy.enemyRoom.transform.position +
                    GetRandomCirclePoint(rechargeDistance));

                if (CheckIfDestinationPointIsReachable(deadEnemyPosition))
                {
                    enemy.navAgent.SetDestination(deadEnemyPosition);
                }
                else
                {
                    // The integer overload returns 0, so another point is tried on the next tick.
                    patrollLapse = Random.Range(0, 1);
                }
            }
            else
            {
                currentMinimumDistanceToPlayer = minimumDistanceToPlayer;

                Vector2 dirToPlayer = transform.position - heroMerchantTransform.position;
                // Remaining distance to flee. Example: hero 100 away gives 150-100 = 50; at 150 or
                // more it is zero or negative and the recharger wanders instead.
                currentMinimumDistanceToPlayer -= dirToPlayer.magnitude;
                dirToPlayer.Normalize();


                if (currentMinimumDistanceToPlayer > 0)
                {

                    // Flees at least 50 units: a hero 130 away leaves only 20, raised to 50, then
                    // the point is clamped to the floor.
                    Vector2 playerPosFlee = (Vector2)transform.position + dirToPlayer * Mathf.Max(currentMinimumDistanceToPlayer, 50);
                    Vector2 fleeingPoint = new Vector2(Mathf.Clamp(playerPosFlee.x, dungeonRoomFloor.xMin, dungeonRoomFloor.xMax),
                        Mathf.Clamp(playerPosFlee.y, dungeonRoomFloor.yMin, dungeonRoomFloor.yMax));

                    if (CheckIfDestinationPointIsReachable(fleeingPoint))
                    {
                        enemy.navAgent.SetDestination(fleeingPoint);
                    }
                    else
                    {
                        patrollLapse = Random.Range(0, 1);
                    }
                    runningFromPlayer = true;
                }
                else
                {
                    if (runningFromPlayer)
                    {
                        patrollLapse = 0;
                    }
                    
                    // Wander for 2 to 5 seconds before the next decision.
                    patrollLapse = Random.Range(2, 6);
                    ChooseNewDestination();

                    runningFromPlayer = false;
                }
            }
        }
    }

    /// <summary>
    /// Picks a random integer from 0 to 359 as the angle passed to Cos and Sin, and a length
    /// between 70% and 100% of radius.
    /// </summary>
    Vector3 GetRandomCirclePoint(float radius)
    {
        Vector3 point = Vector3.zero;
        var degree = Random.Range(0, 360);
        point = new Vector3(Mathf.Cos(degree), Mathf.Sin(degree), 0) * Random.Range(radius * 0.7f, radius);
        return point;
    }

    void ChooseNewDestination()
    {
        // Integer offsets inside the floor size added to its lower-left corner; an unreachable
        // pick is dropped and the next try waits for patrollLapse.
        Vector2 posibleMoveLocation = new Vector2(Random.Range(0, (int)dungeonRoomFloor.width), Random.Range(0, (int)dungeonRoomFloor.height))
            + dungeonRoomFloor.position;

        if (CheckIfDestinationPointIsReachable(posibleMoveLocation))
        {
            enemy.navAgent.SetDestination(posibleMoveLocation);
        }
    }

    bool CheckIfDestinationPointIsReachable(Vector3 point)
    {
        return PolyNav2D.current.PointIsValid(point);        
    }

    /// <summary>
    /// Only starts a resurrection when the cooldown has run out; it also zeroes patrollLapse and
    /// restarts the cooldown.
    /// </summary>
    bool TryResurrect()
    {
         if (currentCooldown <= 0)
        {
            SetAttackState();
            enemyAnimator.SetTrigger("Attack");
            patrollLapse = 0;
            currentCooldown = cooldown;
            return true;
        }
        else
        {
            return false;
        }
    }

    public override void AttackPlayer()
    {
        enemyState = EnemyState.Attacking;
        enemyAnimator.SetTrigger("Shoot");
    }

    public void SetAttackState()
    {
        enemyState = EnemyState.Attacking;
    }

    public void QuitAttackState()
    {
        enemyState = EnemyState.Idle;
    }

    /// <summary>
    /// Needs resurrectEnemy set by ChooseAndApplyAction; the ray runs from the projectile spawn
    /// toward the dead enemy for up to rechargeDistance, and only a first hit tagged Player takes
    /// damage.
    /// </summary>
    public void ShootProjectile()
    {
        var deadEnemyPosition = enemy.enemyRoom.TranslateTileToPosition(resurrectEnemy.index) + (Vector2)enemy.enemyRoom.transform.position;
        var rayDir = deadEnemyPosition -  GetProyectileSpawnPosition();
        RaycastHit2D hit = Physics2D.Raycast(GetProyectileSpawnPosition(), rayDir, rechargeDistance, proyectileMask);
         if(hit.collider != null)
         {
            if (hit.collider.tag == "Player")
            {
                AttackHit(hit.collider.gameObject);
            }
        }

        ArcAttack(deadEnemyPosition);

        enemy.enemyRoom.ResurrectEnemy(resurrectEnemy);
        resurrectEnemy = null;
        QuitAttackState();

        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultEnemyVibrationIntensity"), Constants.GetFloat("defaultEnemyVibrationDuration"));
        DoScreenShakeFromEnemyAnimation();
    }

    void ArcAttack(Vector2 position)
    {
        lightningAttack.Begin.position = GetProyectileSpawnPosition();
        lightningAttack.End.position = position;
        lightningAttack.isEnabled = true;

        // CancelInvoke in EndArcAttack clears every pending call, so a second arc within 0.3
        // seconds is turned off by the first timer's call.
        Invoke("EndArcAttack", 0.3f);
    }

    void EndArcAttack()
    {
        CancelInvoke("EndArcAttack");
        lightningAttack.isEnabled = false;
    }

    public override void AttackHit(GameObject other)
    {
        if (other.tag == "Player")
        {
            // A hit landing after death deals no damage.
            if(enemy.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal);
            }
        }
    }

    public void PlayShootSound()
    {

    }

    public void StopShootSound()
    {

    }

    public override void PlayDeathSound()
    {

    }
}
