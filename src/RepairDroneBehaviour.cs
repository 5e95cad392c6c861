/*
 * Steers a rigidbody drone that chases the hero or wanders, setting body velocity directly each
 * tick. While stolenItems is empty it chases, blending 85% of its current heading with 15% toward
 * the hero; otherwise it blends toward a random reachable point chosen every 0.5 to 1 second. A
 * hit sets wasHit and zeroes velocity, after which the next chase tick pushes it away from the
 * hero. Level boundary collisions redirect moveDirection along the wall.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class RepairDroneBehaviour : EnemyBehaviour
{
    [Header("Repair Drone")]
    ItemStack targetItem;

    List<ItemStack> stolenItems;

    Vector2 playerPos;
    Vector2 myPos;

    Vector3 moveDirection;

    float patrolLapse = -1;

    List<ItemStack> itemsDroppedInRoom;

    /// <summary>
    /// Share of the current heading kept when blending toward the hero in ChasePlayer.
    /// </summary>
    float movemmentForce = 100;
    float velocityPercent = 0.85f;
    Rigidbody2D body;    

    bool wasHit;

    public override void Init()
    {
        base.Init();
        stolenItems = new List<ItemStack>();

        body = GetComponent<Rigidbody2D>();
    }

    private void Start()
    {
    }

    public override void AttackHit(GameObject other)
    {
        if (other.tag == "Player")
        {
            // Damage and the on-attack effect apply only if the hero is not shielded against this
            // drone and is alive.
            if (!HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject))
            {
                if (!HeroMerchant.Instance.heroMerchantStats.isDead)
                {
                    if (effectOnAttack != null && HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat)
                    {
                        MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats);
                    }

                    HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal);
                }
            }
        }
    }

    /// <summary>
    /// Freezes the body and plays the Attack animation, then runs the base death 1.5 seconds later
    /// so the animation can play out.
    /// </summary>
    protected override void OnDeath()
    {
        ForbidEnemyMovement();
        body.constraints = RigidbodyConstraints2D.FreezeAll;
        enemyAnimator.SetTrigger("Attack");
        DOVirtual.DelayedCall(1.5f, ()=>base.OnDeath());
        body.velocity = Vector2.zero;

        HeroStatistics.Instance.RegisterRepairDronesDeath();
    }

    void Explode()
    {
        transform.DOScale(2, 0.5f).SetEase(Ease.OutBack).OnComplete(() => base.OnDeath());
    }

    public override void ChooseAndApplyAction()
    {
        if (canMove)
        {
            MoveEnemy();
        }
    }

    public override void MoveEnemy()
    {
        if (stolenItems.Count == 0)
        {
            if (canMove)
            {
                ChasePlayer();
            }
        }
        else
        {
            MoveRandomly();

            if (patrolLapse > 0)
            {
                patrolLapse -= Time.deltaTime;
            }
            else
            {
                patrolLapse = Random.Range(0.5f, 1);
                ChooseRandomPoint();
            }
        }
    }

    public override void EnemyWasHit(float newHealthValue)
    {
        wasHit = true;
        base.EnemyWasHit(newHealthValue);
    }

    void MoveRandomly()
    {
        float prctNewForce = 0.9f;
        // Keeps 90% of the current heading and turns 10% toward moveDirection, then sets speed to
        // ten times the stat speed.
        body.velocity = (body.velocity.normalized * prctNewForce + (1 - prctNewForce) * (Vector2)moveDirection.normalized).normalized * enemy.enemyStats.speed * 10;
    }

    void ChooseRandomPoint()
    {
        enemyState = EnemyState.RunningAway;

        int iteractions = 0;
        Vector2 circle = Random.insideUnitCircle;
        Vector3 point = transform.position + new Vector3(circle.x, circle.y, transform.position.z) * Random.Range(40, 90);

        // Up to six resamples after the first try; if none is reachable the last sample is still
        // used.
        while (!CheckIfDestinationPointIsReachable(point) && iteractions < 6)
        {
            iteractions++;
            circle = Random.insideUnitCircle;
            point = transform.position + new Vector3(circle.x, circle.y, transform.position.z) * Random.Range(40, 90);
        }

        moveDirection = point - transform.position;
    }

    bool CheckIfDestinationPointIsReachable(Vector3 point)
    {
        return PolyNav2D.current.PointIsValid(point);
    }

    void ChasePlayer()
    {
        if (wasHit)
        {
            var v = body.velocity;
            // Waits until the body has fully stopped, as HealthDecreasedWhenHit does, then sets a
            // velocity pointing away from the hero.
            if (v.magnitude == 0)
            {
                var c = UnityEngine.Random.insideUnitCircle;
                body.velocity = -(heroMerchantTransform.position - transform.position);
                wasHit = false;
            }
        }


        enemyState = EnemyState.PursuingPlayer;

        playerPos = new Vector2(heroMerchantTransform.position.x, heroMerchantTransform.position.y);
        myPos = new Vector2(transform.position.x, transform.position.y);

        moveDirection = heroMerchantTransform.position - transform.position;
        // Same blend as MoveRandomly but with 85% of the old heading and 1.6 times stat speed.
        body.velocity = (body.velocity.normalized * velocityPercent + (1 - velocityPercent) * (Vector2)moveDirection.normalized).normalized * enemy.enemyStats.speed * 1.6f;
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("LevelBoundary"))
        {
            body.velocity = Vector2.zero;
            
            if (collision.contacts.Length > 0)
            {
                // Rotates the contact normal by 90 degrees so the drone slides along the wall,
                // e.g. a normal of (0, 1) gives (-1, 0).
                moveDirection.x = -collision.contacts[0].normal.y;
                moveDirection.y = collision.contacts[0].normal.x;
            }
        }
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);

        // Zeroing velocity here lets ChasePlayer's zero-speed check fire once wasHit is set.
        body.velocity = (Vector2)Vector3.zero;
    }
}
