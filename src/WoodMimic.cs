/*
 * Runs a wooden chest mimic that sleeps until the hero comes within beginAttackRadius or it takes
 * damage, then plays a wake-up animation. When that ends, AttackPlayer chooses a slam jump or a
 * short bite lunge. The Finished methods for both attacks call AttackPlayer again, so once awake
 * it attacks without pause. During a jump the layer is switched to FlyingEnemy, and GroundEnemy is
 * restored when the next attack is chosen or the slam ends.
 */
using DG.Tweening;
using UnityEngine;

public class WoodMimic : Mimic
{
    #region ATTRIBUTES

    [Header("Mimic")]
    public float beginAttackRadius = 50f;
    public float slamAttackRadius = 50f;
    public float longSlamAttackRadius = 120f;
    public float biteAttackRadius = 40f;
    public float biteAttackRate = 1.5f;
    public float slamAttackRate = 2f;
    public ParticleSystem slamEffect;
    /// <summary>
    /// Set for the duration of a slam so AttackHit reports slam damage instead of bite damage.
    /// </summary>
    private bool isSlamAttack = false;
    private float currentAttackRate = 0f;
    /// <summary>
    /// Cached the first time a bite needs a path.
    /// </summary>
    private PolyNav2D polyNavInstance;

    #endregion

    public override Chest.chestType mimicType
    {
        get
        {
            return Chest.chestType.WOOD;
        }
    }

    #region INIT

    public override void Init()
    {
        base.Init();
        enemyState = EnemyState.Idle;
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        base.EnemyRoom_OnRoomEnter();
        enemyState = EnemyState.Idle;
    }

    #endregion

    #region BASIC

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
        if (enemyState == EnemyState.Idle)
        {
            enemyAnimator.SetTrigger("WakeUp");
            enemyState = EnemyState.PursuingPlayer;
        }
    }

    #endregion

    #region MOVEMENT

    public override void ChooseAndApplyAction()
    {
        // Waking only starts the animation; the attack begins in OnWakeUpAnimationFinished.
        if (canMove && enemyState == EnemyState.Idle && Vector2.Distance(transform.position, heroMerchantTransform.position) < beginAttackRadius)
        {
            enemyAnimator.SetTrigger("WakeUp");
            enemyState = EnemyState.PursuingPlayer;
        }
    }

    public void OnWakeUpAnimationFinished()
    {
        AttackPlayer();
    }

    public override void AttackPlayer()
    {
        gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
        enemyState = EnemyState.Attacking;
        // The vector points from the hero to the mimic. Its angle modulo 90 tells how close it
        // lies to a horizontal or vertical axis.
        Vector2 forward = transform.position - heroMerchantTransform.position;
        float enemyAngle = Extensions.GetAngleFromVector(Vector2.right, forward);
        float slamStepAngle = enemyAngle % 90f;
        // Within 22.5 degrees of an axis counts as aligned. If the angle is negative, C# % keeps
        // the sign, so the remainder is below 22.5 and also counts as aligned.
        bool triggerLongSlam = slamStepAngle < 22.5f || slamStepAngle > 67.5f;
        // Slam when close and diagonal, or when beyond longSlamAttackRadius; otherwise bite.
        // Example: hero 30 away at 45 degrees gives a slam, at 10 degrees a bite, and at 150 away
        // always a slam.
        if (((Vector2.Distance(transform.position, heroMerchantTransform.position) < slamAttackRadius) && !triggerLongSlam) || (Vector2.Distance(transform.position, heroMerchantTransform.position) > longSlamAttackRadius))
        {
            enemyAnimator.SetBool("IsBiteAttacking", false);
            SlamAttack();
        }
        else
        {
            TryBiteAttack();
        }
    }

    private void SlamAttack()
    {
        Vector3 Destination = new Vector3();
        // The expression reduces to the hero position plus a random offset up to 50 units.
        Destination = heroMerchantTransform.position - transform.position + transform.position + (Vector3)Random.insideUnitCircle * 50;
        // A blocked point is drawn again, up to ten points in all, before the slam gives way to a bite.
        for (int tries = 1; tries < 10 && gameObject.activeInHierarchy && !PointIsValid(Destination); tries++)
            Destination = heroMerchantTransform.position + (Vector3)Random.insideUnitCircle * 50;
        if (gameObject.activeInHierarchy && PointIsValid(Destination))
        {
            enemyAnimator.SetTrigger("Slam");
            isSlamAttack = true;
            // The 0.2-second delay lets the Slam animation start before the jump and the switch to
            // the flying layer.
            DOVirtual.DelayedCall(0.2f, () =>
            {
                gameObject.layer = LayerMask.NameToLayer("FlyingEnemy");
                MakeJump(Destination, 20f, 0.4f, () =>
                {
                    if (slamEffect)
                    {
                        // The rumble and particles play on landing, only when a slam effect is
                        // assigned.
                        CameraManager.Instance.Rumble(0.2f, 2, Vector2.down, rumbleParameters: CameraManager.RumblerType.MainCamera);
                        slamEffect.Play();
                    }
                });
            });
        }
        else
        {
            enemyState = EnemyState.Idle;
            if (gameObject.activeInHierarchy)
            {
                // No clear landing point in ten draws near the hero, so bite toward the hero instead.
                enemyState = EnemyState.Attacking;
                TryBiteAttack();
            }
        }
    }

    bool PointIsValid(Vector3 point)
    {
        // A point is free when a 30-unit box swept 1 unit to the right hits nothing on the
        // obstacle layer.
        return Physics2D.BoxCast(point, Vector3.one * 30f, 0f, Vector3.right, 1f, raycastObstaclesLayer).collider == null;
    }

    public void SlamAttackFinished()
    {
        gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
        isSlamAttack = false;
        AttackPlayer();
    }

    void TryBiteAttack()
    {
        if (gameObject.activeInHierarchy)
        {
            if (polyNavInstance == null)
            {
                polyNavInstance = FindObjectOfType<PolyNav2D>();
            }
            // The path is found asynchronously; BiteAttack runs as the callback, which is why it
            // rechecks that the object is still active.
            polyNavInstance.FindPath(transform.position, heroMerchantTransform.position + playerOffset, BiteAttack);
        }
    }

    void BiteAttack(Vector2[] path)
    {
        if (gameObject.activeInHierarchy)
        {
            gameObject.layer = LayerMask.NameToLayer("FlyingEnemy");

            // Aims at the first waypoint after the start, or straight at the hero when no path
            // came back.
            Vector3 forward = path == null || path.Length <= 1 ?
                heroMerchantTransform.position - transform.position :
                (Vector3)path[1] - transform.position;
            Vector3 direction = forward;
            // Snaps the lunge to the dominant axis, with ties going horizontal. Example: forward
            // (30, -10) becomes (1, 0); forward (10, -30) becomes (0, -1).
            direction.x = Mathf.Max(Mathf.Abs(direction.x), Mathf.Abs(direction.y)) == Mathf.Abs(direction.x) ? Mathf.Sign(forward.x) : 0f;
            direction.y = direction.x == 0f ? Mathf.Sign(forward.y) : 0f;
            // The length is the distance along that axis capped at biteAttackRadius: (30, -10)
            // gives 30, while (60, 20) gives 40.
            direction *= Mathf.Min(forward.x * direction.x + forward.y * direction.y, biteAttackRadius);
            RaycastHit2D hit = Physics2D.Raycast(transform.position, direction, direction.magnitude, raycastObstaclesLayer);
            if (hit.collider != null)
            {
                // Shortens the lunge so it ends at the first obstacle.
                direction = direction.normalized * Vector3.Distance(hit.point, transform.position);
            }

            LookToDirection(direction);
            enemyAnimator.SetBool("IsBiteAttacking", true);
            // Height 0 makes the bite a flat lunge rather than an arc.
            MakeJump(direction + transform.position, 0f, 0.5f);
        }
    }

    private void LookToDirection(Vector3 position)
    {
        bool horizontal = Mathf.Abs(position.x) > Mathf.Abs(position.y);
        float axis = Mathf.Sign(horizontal ? position.x : position.y);
        if (horizontal)
        {
            if (axis > 0)
            {
                enemyAnimator.SetBool("DirectionRight", true);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", true);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
        }
        else
        {
            if (axis > 0)
            {
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", true);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", true);
            }
        }
    }

    public void BiteAttackFinished()
    {
        AttackPlayer();
    }

    #endregion

    #region HEALTH

    public override void EnemyWasHit(float newHealthValue)
    {
        base.EnemyWasHit(newHealthValue);
        // Wakes only if the hit actually lowers health; DOKill then stops any tween in progress,
        // including a running jump.
        if (enemyState == EnemyState.Idle && enemy.enemyStats.CurrentHealth > newHealthValue)
        {
            enemyAnimator.SetTrigger("WakeUp");
            enemyState = EnemyState.PursuingPlayer;
        }
        transform.DOKill();
    }
    #endregion

    #region COLLISION

    public override void AttackHit(GameObject other)
    {
        if (other.tag == "Player" && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject))
        {
            if (!HeroMerchant.Instance.heroMerchantStats.isDead)
            {
                if (enemy.enemyStats.isAlive)
                {
                    // Damage uses the mimic's strength only while it is alive, but the attack
                    // effect is still applied after its death.
                    HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, "WoodMimic", isSlamAttack ? HeroMerchant.DamageType.Slam : HeroMerchant.DamageType.Bite);
                }
                if (effectOnAttack && HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat)
                {
                    MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats);
                }
            }
        }
        else if (other.tag == "Shield")
        {
            // A hit on the shield pushes the hero back instead of dealing damage.
            PushPlayerBackwards(attackPushBackwardsForce);
        }
    }

    #endregion

    #region DEATH

    protected override void OnDeath()
    {
        base.OnDeath();
        HeroStatistics.Instance.RegisterWoodMimicDeath();
    }
    #endregion

    #region VIBRATION
    public void MimicAttackVibration()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("woodenMimicAttackVibrationIntensity"), Constants.GetFloat("woodenMimicAttackVibrationDuration"));
    }
    #endregion
}
