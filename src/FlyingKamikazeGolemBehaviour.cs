/*
 * Runs a flying enemy that dashes at the hero again and again. ChooseAndApplyAction starts each
 * cycle by stopping the body and firing the "Attack" animator trigger. MakeChargeAttack is public
 * and is not called in this class; it aims a fast desiredDirection at a point near the hero. After
 * 0.5 s EndCharge tweens the velocity down to zero, and after a random 2–6 s cooldown EnableCharge
 * clears isCharging, so the next call starts a new charge. The room-floor bounds rectangle keeps
 * the enemy inside the room.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using PixelArtRotation;

public class FlyingKamikazeGolemBehaviour : EnemyBehaviour
{

    // PUBLIC VARIABLES
    [Header("Flying Kamikaze Golem")]
    // Datos del kamikaze
    public HeroMerchantController.Direction enemyDirection;
    public System.Collections.Generic.List<ParticleSystem> Trails;
    public GameObject Attack;

    // PRVIATE VARIABLES CONTROL
    private bool isCharging;
    private Vector3 chargePosition;
    /// <summary>
    /// Room floor rectangle; it stays zero-sized until the first MakeChargeAttack builds it, and
    /// ChooseAndApplyAction checks its width before clamping.
    /// </summary>
    private Rect bounds;
    private Rigidbody2D _body;
    private Collider2D _collider;
    private float angle;
    /// <summary>
    /// Velocity that the next MoveEnemy applies to the body.
    /// </summary>
    private Vector2 desiredDirection;
    /// <summary>
    /// True from EndCharge until the slow-down tween completes; while it is set, MoveEnemy is
    /// skipped so the tween alone drives the velocity.
    /// </summary>
    private bool isReturning;
    // PRIVATE VARIABLES
    private float chargeDistance = 150;
    /// <summary>
    /// Margin kept inside bounds when the enemy is pushed back in.
    /// </summary>
    private float boundsBorder = 2;
    /// <summary>
    /// Share of the previous direction that MoveEnemy keeps on each call; the other 2% steers
    /// toward the hero.
    /// </summary>
    private float positionPercent = 0.98f;
    private float pursueaArea = 80f;

    public override void Init()
    {
        _body = GetComponent<Rigidbody2D>();
        _collider = GetComponent<Collider2D>();

        base.Init();
        isCharging = false;
        // Paired with the unsubscribe in OnDestroy.
        enemy.enemyRoom.OnRoomEnter += OnRoomEnter;
    }

    private void OnRoomEnter()
    {
        // Entering the room resets the cycle, so the next action starts a fresh charge.
        isCharging = false;
    }

    private void OnDestroy()
    {
        enemy.enemyRoom.OnRoomEnter -= OnRoomEnter;
    }

    protected override void OnDeath()
    {
        HeroStatistics.Instance.RegisterFlyingKamikazeDeath();
        base.OnDeath();
    }

    public override void ChooseAndApplyAction()
    {
        if (!canMove)
        {
            return;
        }

        if (!isCharging)
        {
            PrepareChargeAttack();
            return;
        }

        // During the return the tween owns the velocity.
        if (!isReturning)
        {
            MoveEnemy();
        }

        // Out of bounds: stop and clamp back inside with the margin; e.g. xMin -100, x -105
        // becomes -98.
        if (bounds.width > 0 && !bounds.Contains(transform.position))
        {
            _body.velocity = Vector2.zero;
            desiredDirection = Vector2.zero;
            angle = Extensions.GetAngleFromVector(Vector2.right, heroMerchantTransform.position - transform.position);
            transform.position = new Vector3(Mathf.Clamp(transform.position.x, bounds.xMin + boundsBorder, bounds.xMax - boundsBorder),
                Mathf.Clamp(transform.position.y, bounds.yMin + boundsBorder, bounds.yMax - boundsBorder));
        }
    }

    public override void MoveEnemy()
    {
        // Applies the direction from the previous call, so the velocity lags the blend below by
        // one call.
        _body.velocity = desiredDirection;

        var pos = (Vector2)heroMerchantTransform.position;
        // The hero's position is clamped into the room, so the steering target always lies inside
        // it.
        pos = new Vector3(Mathf.Clamp(pos.x, bounds.x, bounds.x + bounds.width), Mathf.Clamp(pos.y, bounds.y, bounds.y + bounds.height));
        // Exponential blend: with speed 50, the pull toward the hero is 50·3·0.02 = 3. A 300-unit
        // charge direction becomes 294 plus 3 toward the hero after one call.
        desiredDirection = (desiredDirection * positionPercent) + ((pos - (Vector2)transform.position).normalized * enemy.enemyStats.speed * 3 * (1 - positionPercent));
        angle += Time.deltaTime * 3;
    }

    private void PrepareChargeAttack()
    {
        _body.velocity = Vector2.zero;

        // Set at once so that later actions don't retrigger the animation while it plays.
        isCharging = true;
        enemyAnimator.SetTrigger("Attack");
    }

    public void MakeChargeAttack()
    {
        MasterAudio.PlaySound("golem_dungeon_flyingkamikazegolem_attack");

        // Built lazily around the room centre; e.g. a room at (0,0) with a 200×100 floor gives
        // Rect(-100,-50,200,100).
        if (bounds.height == 0)
        {
            var pos = enemy.enemyRoom.transform.position;
            bounds = new Rect(pos.x - enemy.enemyRoom.roomFloorWidth / 2f, pos.y - enemy.enemyRoom.roomFloorHeight / 2f, enemy.enemyRoom.roomFloorWidth, enemy.enemyRoom.roomFloorHeight);
        }

        Attack.SetActive(true);
        // Disabled again when the return tween completes.
        _collider.enabled = true;

        isCharging = true;
        var randomDirectionDifferenece = 20;
        chargePosition = transform.position;

        var d = (heroMerchantTransform.position - transform.position).normalized;
        // Integer Random.Range excludes its upper bound, so the offset is a whole number of
        // degrees from -20 to 20.
        var theta = Random.Range(-randomDirectionDifferenece, randomDirectionDifferenece + 1) * Mathf.Deg2Rad;
        var dx = d.x;
        // Standard 2D rotation by theta; dx keeps the old x because d.x is overwritten first.
        d.x = dx * Mathf.Cos(theta) - d.y * Mathf.Sin(theta);
        d.y = dx * Mathf.Sin(theta) + d.y * Mathf.Cos(theta);

        chargePosition += d * chargeDistance;
        chargePosition = new Vector3(Mathf.Clamp(chargePosition.x, bounds.x, bounds.x + bounds.width), Mathf.Clamp(chargePosition.y, bounds.y, bounds.y + bounds.height));
        LookToPosition(chargePosition - transform.position);
        EnableTrail();
        // 300 units/s toward the clamped target; MoveEnemy then bends it slowly toward the hero.
        desiredDirection = ((chargePosition - transform.position).normalized) * 300;
        Invoke("EndCharge", 0.5f);
    }

    private void EndCharge()
    {
        isReturning = true;
        DisableTrail();
        Attack.SetActive(false);

        // Eases the velocity to zero over 1.5 s on scaled time; only on completion is the collider
        // turned off and the cooldown scheduled.
        DOTween.To(() => _body.velocity, value => _body.velocity = value, Vector2.zero, 1.5f)
            .SetEase(Ease.OutQuint)
            .OnComplete(() =>
            {
                _collider.enabled = false;

                desiredDirection = Vector2.zero;
                isReturning = false;
                Invoke("EnableCharge", Random.Range(2f, 6f));
            })
            .SetUpdate(false);
    }

    private void EnableCharge()
    {
        isCharging = false;
    }

    private void EnableTrail()
    {
        foreach (ParticleSystem t in Trails)
        {
            t.Play();
        }
    }

    private void DisableTrail()
    {
        foreach (ParticleSystem t in Trails)
        {
            t.Stop();
        }
    }

    private void LookToPosition(Vector3 position)
    {
        // The dominant axis picks the facing, and ties go to the vertical. Mathf.Sign(0) is 1, so
        // a zero vector faces Back.
        bool rightEnemy = Mathf.Abs(position.x) > Mathf.Abs(position.y);
        float positive = Mathf.Sign(rightEnemy ? position.x : position.y);
        // Right
        if (rightEnemy && positive > 0)
        {
            enemyDirection = HeroMerchantController.Direction.Right;
            enemyAnimator.SetBool("DirectionRight", true);
            enemyAnimator.SetBool("DirectionLeft", false);
            enemyAnimator.SetBool("DirectionUp", false);
            enemyAnimator.SetBool("DirectionDown", false);
        }
        // Left
        else if (rightEnemy && positive <= 0)
        {
            enemyDirection = HeroMerchantController.Direction.Left;
            enemyAnimator.SetBool("DirectionRight", false);
            enemyAnimator.SetBool("DirectionLeft", true);
            enemyAnimator.SetBool("DirectionUp", false);
            enemyAnimator.SetBool("DirectionDown", false);
        }
        // Back
        else if (!rightEnemy && positive > 0)
        {
            enemyDirection = HeroMerchantController.Direction.Back;
            enemyAnimator.SetBool("DirectionRight", false);
            enemyAnimator.SetBool("DirectionLeft", false);
            enemyAnimator.SetBool("DirectionUp", true);
            enemyAnimator.SetBool("DirectionDown", false);
        }
        // Front
        else
        {
            enemyDirection = HeroMerchantController.Direction.Front;
            enemyAnimator.SetBool("DirectionRight", false);
            enemyAnimator.SetBool("DirectionLeft", false);
            enemyAnimator.SetBool("DirectionUp", false);
            enemyAnimator.SetBool("DirectionDown", true);
        }
    }
    
    public void OnCollisionEnter2D(Collision2D collision)
    {
    }
}
