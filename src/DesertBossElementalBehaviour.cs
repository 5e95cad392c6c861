/*
 * Runs a fire elemental spawned by the desert boss. It jumps to a random spot near the hero,
 * charges at the hero when close, and self-destructs after 15 seconds by firing five projectiles
 * in a ring. SetParent has to be called first, because both the crash path and the self-destruct
 * path report to the parent boss through OnSpawnedElementalDeath. ChooseAndApplyAction decides
 * when to charge, StartChargeAttack prepares the room bounds and animation, MakeChargeAttack
 * performs the dash, and EndCharge starts a random cooldown. MoveEnemy is empty, so the elemental
 * moves only through its jump and charge tweens.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class DesertBossElementalBehaviour : EnemyBehaviour
{
    [Header("Desert Boss Elemental")]
    public HeroMerchantController.Direction enemyDirection;

    public GameObject desertBossElementalProjectile;

    private bool isCharging;

    private Vector3 chargePosition;
    private float chargeDistance = 200f;

    private DesertBossBehaviour parent;

    private Rect bounds;

    private Rigidbody2D body;
    
    private Collider2D enemyCollider;

    private Vector3 lastPos;


    public void SetParent(DesertBossBehaviour _parent)
    {
        parent = _parent;
        transform.parent = _parent.transform;
    }

    public override void Init()
    {
        body = GetComponent<Rigidbody2D>();
        enemyCollider = gameObject.GetComponent<Collider2D>();
        
        base.Init();

        isCharging = false;
        canMove = false;

        // Random.insideUnitSphere scaled by 200 gives a point within 200 units of the hero; the
        // cast to Vector2 drops its z part.
        Vector2 spawPoint = heroMerchantTransform.position + Random.insideUnitSphere * 200;

        MakeJump(spawPoint, 50, 1.5f, OnWakeUpFinished, Ease.Linear);
        // Self-destruct timer: Inmolate runs 15 seconds after Init unless the object is destroyed
        // first.
        Invoke("Inmolate", 15);
    }

    private void OnWakeUpFinished()
    {
        enemyAnimator.SetTrigger("Born");
    }


    public void EnableMovemment()
    {
        // A random delay of 0 to 1.5 seconds staggers when several elementals begin acting.
        Invoke("InternalEnablemovemment", Random.Range(0f, 1.5f));
    }

    private void InternalEnablemovemment()
    {
        canMove = true;
        isCharging = false;

        StartTargetingPlayer();

        enemyCollider.enabled = true;
    }

    public override void ChooseAndApplyAction()
    {
        if (canMove)
        {
            // lastPos is nonzero only after ticks without movement control, so the rotation left
            // over from the jump is tweened back to upright once.
            if (lastPos != Vector3.zero)
            {
                lastPos = Vector3.zero;
                transform.DORotate(Vector3.zero, .2f);
            }
            // A charge starts only within 150 units of the hero, and not while a charge or its
            // cooldown is still running.
            if (!isCharging && Vector2.Distance(transform.position, heroMerchantTransform.position) < 150)
            {
                StartChargeAttack();
            }
            else
            {
                MoveEnemy();
            }
        }
        else
        {
            if (lastPos != Vector3.zero)
            {
                // While moving without control, the sprite is turned along its displacement since
                // the previous tick, offset by -90 degrees.
                transform.eulerAngles = Vector3.forward *
                                        (Extensions.GetAngleFromVector(Vector3.right, transform.position - lastPos) - 90);
            }

            lastPos = transform.position;
        }
    }

    public override void MoveEnemy()
    {
        //Don't move anywhere else!
    }

    private void Inmolate()
    {
        Vector2 pos = Vector2.right;


        // Five shots 72 degrees apart cover the full circle, at 0, 72, 144, 216 and 288 degrees,
        // each spawned 8 units out from the centre.
        float accAngle = 0;
        float angle = 72;

        for (int i = 0; i < 5; i++)
        {
            GameObject projectile = Instantiate(desertBossElementalProjectile,
                transform.position + (Vector3) pos.normalized * 8f, Quaternion.identity);
            DesertBossElementalFireProyectile proyectileBehaviour =
                projectile.GetComponent<DesertBossElementalFireProyectile>();

            proyectileBehaviour.projectileDirection = pos;
            proyectileBehaviour.projectileOwner = gameObject;
            proyectileBehaviour.transform.parent = transform.parent;
            proyectileBehaviour.StartMove();
            accAngle += angle;
            pos = accAngle.GetVectorFromAngle();
        }

        if (parent.GetComponent<DesertBossBehaviour>())
        {
            parent.GetComponent<DesertBossBehaviour>().VibrateOnNajaAttack();
        }


        // Ends the same way as a contact crash, but with a shorter 0.5 second delay before Die.
        parent.OnSpawnedElementalDeath(this);
        enemyAnimator.SetTrigger("Crash");
        canMove = false;
        body.velocity = Vector2.zero;
        Invoke("Die", .5f);
    }

    public void BornAnimation()
    {
        enemyCollider.enabled = false;
    }

    public override void AttackHit(GameObject other)
    {
        base.AttackHit(other);

        // && binds tighter than ||, so touching the Player always ends the elemental, while walls,
        // shields and rocks end it only during a charge. Damage uses the parent boss's strength.
        // Damage and pushback are skipped when the player is shield protected, but the crash still
        // happens.
        if (isCharging && (other.tag == "LevelBoundary" || other.tag == "Shield" || other.tag == "Rock") || other.tag == "Player")
        {
            if (other.tag == "Player" && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject))
            {
                if (enemy.enemyStats.isAlive)
                    HeroMerchant.Instance.DealDamageToPlayer(parent.enemy.enemyStats.strength, enemy.name);
                PushPlayerBackwards(attackPushBackwardsForce);
            }

            parent.OnSpawnedElementalDeath(this);
            enemyAnimator.SetTrigger("Crash");
            canMove = false;
            body.velocity = Vector2.zero;
            Invoke("Die", 1f);
        }
    }

    public void Die()
    {
        if (enemy != null)
        {
            Destroy(gameObject);
        }
    }

    private void StartChargeAttack()
    {
        isCharging = true;

        // A zero height marks the bounds as unset, so the boss room rectangle, centred on the room
        // position, is built once and then reused.
        if (bounds.height == 0)
        {
            Vector3 roomPos = DungeonManager.Instance.bossRoom.transform.position;
            bounds = new Rect(
                roomPos.x - DungeonManager.Instance.bossRoom.size.x / 2,
                roomPos.y - DungeonManager.Instance.bossRoom.size.y / 2,
                DungeonManager.Instance.bossRoom.size.x,
                DungeonManager.Instance.bossRoom.size.y);
        }

        enemyAnimator.SetTrigger("Attack");
    }


    /// <summary>
    /// Runs separately from StartChargeAttack and depends on the bounds that method computed.
    /// </summary>
    public void MakeChargeAttack()
    {
        enemyCollider.enabled = false;

        body.velocity = Vector3.zero;

        int range = 20;

        chargePosition = transform.position;

        Vector3 direction = (heroMerchantTransform.position - transform.position).normalized;
        // Random.Range with ints excludes the maximum, so the aim is skewed by a whole number of
        // degrees from -20 to 20. The skew is applied with the standard 2D rotation formula.
        float angle = Random.Range(-range, range + 1) * Mathf.Deg2Rad;
        float directionX = direction.x;
        direction.x = directionX * Mathf.Cos(angle) - direction.y * Mathf.Sin(angle);
        direction.y = directionX * Mathf.Sin(angle) + direction.y * Mathf.Cos(angle);
        chargePosition += direction * chargeDistance;


        // The 200-unit destination is clamped into the room rectangle, so a dash near a wall is
        // shorter.
        chargePosition = new Vector3(Mathf.Clamp(chargePosition.x, bounds.x, bounds.x + bounds.width),
            Mathf.Clamp(chargePosition.y, bounds.y, bounds.y + bounds.height));

        transform.eulerAngles = (int) (Extensions.GetAngleFromVector(Vector3.right, chargePosition - transform.position)) *
                                Vector3.forward;

        // Duration is 0.005 seconds per unit, so a full 200-unit dash takes 1 second; snapping
        // moves the elemental in whole units.
        var tween = transform.DOMove(chargePosition, (chargePosition - transform.position).magnitude * .005f, true).OnComplete(
            () => transform.eulerAngles = Vector3.zero).SetUpdate(false);
        tween.SetEase(Ease.InOutQuad);
        tween.OnComplete(EndCharge);
        
        MasterAudio.PlaySound("desert_dungeon_magician_puppet_move");
    }

    private void EndCharge()
    {
        transform.eulerAngles = Vector3.zero;
        enemyCollider.enabled = true;
        // isCharging stays true through a 1 to 5 second cooldown, which blocks a new charge in
        // ChooseAndApplyAction.
        Invoke("EnableCharge", Random.Range(1f, 5f));
        
        enemyAnimator.SetTrigger("EndAttack");
    }

    private void EnableCharge()
    {
        isCharging = false;
    }
}
