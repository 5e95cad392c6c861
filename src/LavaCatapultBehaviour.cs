/*
 * A lava catapult loops between a lobbed lava attack and a rolling charge at the hero. From Idle,
 * ChooseAndApplyAction triggers the attack animation after 0 to 0.5 s. SpawnLavaAttack launches an
 * AreaEffect near the hero, and EndLavaAttack schedules TryTakeNextMove. That asks PolyNav2D for a
 * path, TakeNextMove turns the result into runOverDirection, and TryRunOverPlayer pushes the body
 * with an impulse. EndRunOverAttack, after 5 s or on any collision while charging, returns the
 * enemy to Idle.
 */
using UnityEngine;

/*
    Turns into a ball and runs around colliding with the player
*/
public class LavaCatapultBehaviour : EnemyBehaviour
{
    public GameObject proyectilePrefab;

    public ParticleSystem trailParticles;

    [Header("Lava Catapult")]
    public float speed = 500;
    public float colliderDistace = 20;


    Rigidbody2D enemyRigidbody;

    Vector2 projectileDirection = Vector2.zero;

    /// <summary>
    /// Impulse scale: the applied impulse is runOverDirection * 80 * runOverForce, 720000 at the
    /// default.
    /// </summary>
    public float runOverForce = 9000;

    /// <summary>
    /// Set when a charge is prepared and cleared only by StopDamagingPlayer; touching the hero
    /// deals damage only while it is set.
    /// </summary>
    bool canDamagePlayer;

    /// <summary>
    /// True unless the last path needed a detour; then TryRunOverPlayer keeps the path-based
    /// direction instead of aiming at the hero.
    /// </summary>
    bool isDirectAttack;

    PolyNav2D polyNavInstance;
    Vector2 runOverDirection;

    public override void Init()
    {
        base.Init();
        enemyRigidbody = enemy.GetComponent<Rigidbody2D>();
    }

    void OnEnable()
    {
        enemyState = EnemyState.Idle;
    }

    public override void ChooseAndApplyAction()
    {
        if (enemyState == EnemyState.PursuingPlayer)
        {
        }
        else if (enemyState == EnemyState.Idle)
        {
            // Leaving Idle at once stops later frames from scheduling LavaAttack again.
            enemyState = EnemyState.Attacking;
            Invoke("LavaAttack", Random.Range(0f, 0.5f));
        }
    }

    public void TryTakeNextMove()
    {
        enemyAnimator.SetTrigger("spin");
        SetEnemyMass(10f);
        enemyState = EnemyState.Attacking;

        // If player is in line of sight, run over it
        isDirectAttack = true;

        if (polyNavInstance == null)
        {
            polyNavInstance = FindObjectOfType<PolyNav2D>();
        }
        // The path result arrives in TakeNextMove, which sets runOverDirection.
        polyNavInstance.FindPath(this.transform.position, this.heroMerchantTransform.position + playerOffset, TakeNextMove);

        SetEnemyMass(1f);
        canDamagePlayer = true;
        enemyState = EnemyState.PursuingPlayer;
    }

    void TakeNextMove(Vector2[] path)
    {
        enemy.navAgent.maxSpeed = 0;

        Vector3 heroMerchantDirection = heroMerchantTransform.position + playerOffset - transform.position;
        // Default aim: toward the hero, plus up to 20 units of random offset.
        heroMerchantDirection += (Vector3)Random.insideUnitCircle * 20f;
        heroMerchantDirection.z = 0f;

        if (path != null)
        {
            // A path of more than two points means the straight line is blocked, so the enemy
            // heads for the path's second point and no longer aims directly.
            if (path.Length > 2)
            {
                Vector2 pathNextWaypoint = new Vector2(path[1].x - transform.position.x, path[1].y - transform.position.y);
                heroMerchantDirection = pathNextWaypoint.normalized;
                isDirectAttack = false;
            }

            // Draw debug lines
            for (int i = 0; i < path.Length - 1; i++)
            {
                Debug.DrawLine(path[i], path[i + 1], Color.red, 1f);
            }
        }

        runOverDirection = heroMerchantDirection.normalized;
    }

    public void TryRunOverPlayer()
    {
        SetEnemyMass(10f);

        // if the attack is direct (the route is not blocked by an object) calculate the positions. 
        // If not, use the information from the cached path information
        if (isDirectAttack)
        {
            Debug.DrawLine(heroMerchantTransform.position + playerOffset, transform.position, Color.yellow, 1f);
            runOverDirection = heroMerchantTransform.position + playerOffset - transform.position;
            runOverDirection += (Vector2)Random.insideUnitCircle * 20f;
            runOverDirection = runOverDirection.normalized;
        }
        trailParticles.Play();
        // The charge ends after 5 s unless a collision ends it sooner.
        enemyRigidbody.AddForce(runOverDirection * 80 * runOverForce, ForceMode2D.Impulse);
        Invoke("EndRunOverAttack", 5f);
    }

    public void EndRunOverAttack()
    {
        // Cancels the pending 5 s call when a collision ends the charge first, so the end doesn't
        // run twice.
        CancelInvoke("EndRunOverAttack");
        SetEnemyMass(9999f);
        enemyAnimator.SetTrigger("endSpin");
        trailParticles.Stop();
        SetEnemyMass(enemy.enemyStats.weight);
        enemyRigidbody.velocity = Vector2.zero;
        // Back in Idle, the next ChooseAndApplyAction starts another lava attack.
        enemyState = EnemyState.Idle;
        trailParticles.Stop();
    }

    public void StopDamagingPlayer()
    {
        canDamagePlayer = false;
    }

    void LavaAttack()
    {
        enemyState = EnemyState.Attacking;
        enemyAnimator.SetTrigger("attack");
    }

    public void SpawnLavaAttack()
    {
        GameObject projectileInstance = Instantiate(proyectilePrefab, (Vector3)GetProyectileSpawnPosition(), Quaternion.identity);

        AreaEffect areaInstance = projectileInstance.GetComponent<AreaEffect>();
        areaInstance.transform.parent = transform.parent;
        // Lands at a random point within 10 units of the hero; enemyToAdvise gives the effect a
        // reference back to this enemy.
        areaInstance.target = heroMerchantTransform.position + (Vector3)Random.insideUnitCircle * 10f;
        areaInstance.enemyToAdvise = this;
        areaInstance.Spawn();
    }

    public void EndLavaAttack()
    {
        Invoke("TryTakeNextMove", Random.Range(0f, 2f));
    }

    public override void AttackHit(GameObject other)
    {
        if (other.tag == "Player")
        {
            if (enemy.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name);
            }

            // The push is applied whether or not the enemy is alive; only the damage requires it
            // alive.
            PushPlayerBackwards(attackPushBackwardsForce);
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        HeroStatistics.Instance.RegisterLavaCatapultsDeath();
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        // A collision while charging ends the charge before damage is checked.
        if (enemyState == EnemyState.PursuingPlayer)
            EndRunOverAttack();
        // When collides against player, applies damage to player and tries to take another move
        if (other.gameObject.tag == "Player")
        {
            if (canDamagePlayer)
                AttackHit(other.gameObject);
        }
    }
}
