/*
 * Drives a flying enemy that hovers beside the hero and then charges through them. Each tick,
 * ChooseAndApplyAction first builds the room rectangle in bounds, then steers through MoveEnemy
 * and snaps the enemy back inside bounds whenever it leaves it. MoveEnemy blends desiredDirection
 * toward a point on the side the hero faces, and when the enemy is in place it fires the Attack
 * trigger and sets isCharging. MakeChargeAttack, StopMoving and EndCharge then carry the dash and
 * the slow-down through the shared desiredDirection, isCharging and isReturning flags.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class GraafGeneratorBehaviour : EnemyBehaviour
{
    [Header("Flying Kamikaze Golem")]
    public HeroMerchantController.Direction enemyDirection;
    public List<ParticleSystem> Trails;
    public GameObject Attack;

    /// <summary>
    /// Length of a dash before it is clamped to the room, so a target 150 units from the start
    /// point.
    /// </summary>
    private float chargeDistance = 150;

    private bool isCharging;
    public int numberOfCharges = 2;
    private Vector3 chargePosition;
    private int currentCharges;

    private Rect bounds;
    private Rigidbody2D _body;
    private Collider2D _collider;

    private Vector3 heroDirection;
    /// <summary>
    /// Margin kept from each room edge when the enemy is pushed back inside bounds.
    /// </summary>
    private float boundsBorder = 2;

    private float angle;
    private Vector2 desiredDirection;
    private bool isReturning;

    /// <summary>
    /// Share of last tick's desiredDirection kept by the steering blend in MoveEnemy; EndCharge
    /// restores currentPositionPercent to this value.
    /// </summary>
    private float positionPercent = 0.88f;
    private float currentPositionPercent = 0.88f;

    /// <summary>
    /// Hover offset from the hero, also used as the range that triggers a charge.
    /// </summary>
    private float pursueaArea = 40f;

    public override void Init()
    {
        _body = GetComponent<Rigidbody2D>();
        _collider = GetComponent<Collider2D>();

        base.Init();
        
        isCharging = false;
        isReturning = false;
    }

    protected override void OnDeath()
    {
        HeroStatistics.Instance.RegisterGraafGeneratorDeath();

        base.OnDeath();
    }

    public override void ChooseAndApplyAction()
    {
        if (canMove)
        {
            // bounds stays zero-sized until the first tick with canMove builds it from the room
            // floor, so that tick moves nothing.
            if (bounds.width > 0)
            {
                if (!isReturning)
                {
                    MoveEnemy();
                }

                // Leaving the room stops all motion, clears the steering and clamps the position
                // boundsBorder inside each edge.
                if (!bounds.Contains(transform.position))
                {
                    _body.velocity = Vector2.zero;
                    desiredDirection = Vector2.zero;
                    angle = new Vector2(1, 0).GetAngleFromVector(heroMerchantTransform.position - transform.position);
                    transform.position = new Vector3(Mathf.Clamp(transform.position.x, bounds.xMin + boundsBorder, bounds.xMax - boundsBorder),
                        Mathf.Clamp(transform.position.y, bounds.yMin + boundsBorder, bounds.yMax - boundsBorder));
                }
            }
            else
            {
                var pos = enemy.enemyRoom.transform.position;
                bounds = new Rect(pos.x - enemy.enemyRoom.roomFloorWidth / 2f, pos.y - enemy.enemyRoom.roomFloorHeight / 2f,
                    enemy.enemyRoom.roomFloorWidth, enemy.enemyRoom.roomFloorHeight);
            }


        }
    }

    public override void MoveEnemy()
    {
        // The body takes the direction computed on the previous tick, so steering changes show one
        // frame later, and a charge velocity set by MakeChargeAttack lands here.
        _body.velocity = desiredDirection;
        bool canSetUpForAttack = false;

        switch (HeroMerchant.Instance.heroMerchantController.heroDirection)
        {
            case HeroMerchantController.Direction.Left:
                heroDirection = Vector2.left;
                canSetUpForAttack = transform.position.x < heroMerchantTransform.position.x - pursueaArea;
                break;
            case HeroMerchantController.Direction.Right:
                heroDirection = Vector2.right;
                canSetUpForAttack = transform.position.x > heroMerchantTransform.position.x + pursueaArea;
                break;
            case HeroMerchantController.Direction.Front:
                heroDirection = Vector2.down;
                canSetUpForAttack = transform.position.y < heroMerchantTransform.position.y - pursueaArea;
                break;
            case HeroMerchantController.Direction.Back:
                heroDirection = Vector2.up;
                canSetUpForAttack = transform.position.y > heroMerchantTransform.position.y + pursueaArea;
                break;
        }

        // Example: hero facing Right at x=100, enemy at x=150 passes the side test (150 > 140) but
        // must also be within 80 units; any position closer than 40 units qualifies on its own.
        canSetUpForAttack = canSetUpForAttack && Vector2.Distance(heroMerchantTransform.position, transform.position) < pursueaArea * 2;
        canSetUpForAttack = canSetUpForAttack || Vector2.Distance(heroMerchantTransform.position, transform.position) < pursueaArea;

        if (canSetUpForAttack && !isCharging)
        {
            PrepareChargeAttack();
        }

        if (!isCharging)
        {
            var goToPosition = (Vector2)(heroMerchantTransform.position + heroDirection * pursueaArea);
            goToPosition = new Vector3(Mathf.Clamp(goToPosition.x, bounds.x, bounds.x + bounds.width),
                Mathf.Clamp(goToPosition.y, bounds.y, bounds.y + bounds.height));

            // Exponential blend: with 0.88, each tick keeps 88% of the old vector and adds 12% of
            // a unit vector toward the goal times speed*3, so the velocity settles near speed*3
            // toward the goal.
            desiredDirection = desiredDirection * currentPositionPercent + ((Vector2)goToPosition - (Vector2)transform.position).normalized * 
                enemy.enemyStats.speed * 3f * (1 - currentPositionPercent);

            angle += Time.deltaTime * 3f;
            angle %= 360;
        }
    }

    /// <summary>
    /// Stops the body and sets isCharging, so the steering block in MoveEnemy is skipped until
    /// EndCharge's tween finishes.
    /// </summary>
    private void PrepareChargeAttack()
    {
        _body.velocity = Vector2.zero;
        isCharging = true;
        enemyAnimator.SetTrigger("Attack");
    }
    
    public void MakeChargeAttack()
    {
        currentPositionPercent = 0.99f;
        // Rebuilds bounds if this runs before ChooseAndApplyAction has created it.
        if (bounds.height == 0)
        {
            var pos = enemy.enemyRoom.transform.position;
            bounds = new Rect(pos.x - enemy.enemyRoom.roomFloorWidth / 2f, pos.y - enemy.enemyRoom.roomFloorHeight / 2f,
                enemy.enemyRoom.roomFloorWidth, enemy.enemyRoom.roomFloorHeight);
        }

        Attack.SetActive(true);
        _collider.enabled = true;
        
        isCharging = true;

        var randomOffsetDegrees = 20;

        chargePosition = transform.position;

        var chargeDir = (heroMerchantTransform.position - transform.position).normalized;
        // Integer Range excludes its max, hence the +1 to include 20; the result is a whole-degree
        // tilt from -20 to 20 converted to radians.
        var randomAngle = UnityEngine.Random.Range(-randomOffsetDegrees, randomOffsetDegrees + 1) * Mathf.Deg2Rad;
        // Standard 2D rotation of chargeDir. Example: hero due right, 10 degrees gives about
        // (0.985, 0.174), so the target sits about (147.7, 26.0) away before clamping.
        var rotatedX = chargeDir.x * Mathf.Cos(randomAngle) - chargeDir.y * Mathf.Sin(randomAngle);
        chargeDir.y = chargeDir.x * Mathf.Sin(randomAngle) + chargeDir.y * Mathf.Cos(randomAngle);
        chargeDir.x = rotatedX;
        chargePosition += chargeDir * chargeDistance;
        chargePosition = new Vector3(Mathf.Clamp(chargePosition.x, bounds.x, bounds.x + bounds.width),
            Mathf.Clamp(chargePosition.y, bounds.y, bounds.y + bounds.height));

        LookToPosition(chargePosition - transform.position);
        EnableTrail();

        // Dash speed of 300 toward the clamped target; MoveEnemy applies it each tick since
        // isReturning is still false.
        desiredDirection = (chargePosition - transform.position).normalized * 300;
    }

    public void StopMoving()
    {
        // Keeps a fifth of the dash speed, e.g. 300 becomes 60.
        desiredDirection *= 0.2f;
        _body.velocity = desiredDirection;
    }

    public void EndCharge()
    {
        // Setting isReturning stops MoveEnemy from overwriting the body velocity while the tween
        // below runs.
        isReturning = true;

        DisableTrail();
        Attack.SetActive(false);

        currentPositionPercent = positionPercent;
        // Eases velocity to zero over 1.5 seconds under scaled time; only on completion are the
        // flags cleared so pursuit and new charges resume.
        DOTween.To(() => _body.velocity, value => _body.velocity = value, Vector2.zero, 1.5f)
            .SetEase(Ease.OutQuint).OnComplete(() =>
            {
                desiredDirection = Vector2.zero;
            isReturning = false;
            isCharging = false;
            }).SetUpdate(false);
    }

    private void EnableTrail()
    {
        foreach (var p in Trails)
        {
            p.Play();
        }
    }

    private void DisableTrail()
    {
        foreach (var p in Trails)
        {
            p.Stop();
        }
    }

    private void LookToPosition(Vector3 position)
    {
        // The larger axis picks the facing; an exact tie counts as vertical, and Mathf.Sign
        // returns 1 for zero, so a zero vector faces Back.
        bool LookHorizontal = Mathf.Abs(position.x) > Mathf.Abs(position.y);
        var direction = Mathf.Sign(LookHorizontal ? position.x : position.y);

        if (LookHorizontal)
        {
            if (direction > 0)
            {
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
            if (direction > 0)
            {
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

    public void OnCollisionEnter2D(Collision2D collision)
    {
     
    }
}
