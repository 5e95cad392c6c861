/*
 * Drives an iron mimic that wakes when the player comes within beginAttackRadius or it is hit.
 * From beyond slamAttackRadius it slams onto the player; nearer, it takes a short
 * pathfinding-guided bite hop. SlamAttack and BiteAttack perform the jumps, and BiteAttack reuses
 * the direction stored by the path callback, so it must run after BiteAttackCallback. The mimic
 * sits on the FlyingEnemy layer during a slam and is set back to GroundEnemy at each AttackPlayer.
 */
using UnityEngine;
using DG.Tweening;


public class IronMimic : Mimic
{
    [Header("Mimic")]
    public float beginAttackRadius = 50;
    public float beginSlamAttackRadius = 60;
    public float slamAttackRadius = 60;
    public float biteAttackRadius = 40;
    public float biteAttackRate = 0.5f;
    public float slamAttackRate = 1.5f;
    public float slamDuration = 0.8f;
    public ParticleSystem slamEffect;

    private float currentAttackRate;
    private PolyNav2D polyNavInstance;
    /// <summary>
    /// Axis-aligned bite hop vector, set in BiteAttackCallback and read by BiteAttack and
    /// LookToDirection.
    /// </summary>
    private Vector3 direction;

    public override Chest.chestType mimicType
    {
        get
        {
            return Chest.chestType.IRON;
        }
    }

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

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
        if (enemyState == EnemyState.Idle)
            WakeUp();
    }

    public override void ChooseAndApplyAction()
    {
        bool playerInside = Vector2.Distance(transform.position, heroMerchantTransform.position) < beginAttackRadius;

        if (canMove && enemyState == EnemyState.Idle && playerInside)
        {
            WakeUp();
        }
    }

    void WakeUp()
    {
        enemyAnimator.SetTrigger("WakeUp");
        AttackPlayer();
    }

    /// <summary>
    /// No retry is scheduled here; each call picks one attack by distance. With the default radius,
    /// 70 units away slams and 60 or less bites.
    /// </summary>
    public override void AttackPlayer()
    {

        gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
        enemyState = EnemyState.Attacking;
        if (Vector2.Distance(transform.position, heroMerchantTransform.position) > slamAttackRadius)
        {
            StartSlamAttack();
        }
        else
        {
            TryBiteAttack();
        }
    }

    void StartSlamAttack()
    {
        enemyAnimator.SetTrigger("Slam");
    }

    public void SlamAttack()
    {
        if (this.gameObject.activeInHierarchy)
        {
		  	gameObject.layer = LayerMask.NameToLayer("FlyingEnemy");

            // The landing point is the player's position when the jump starts. On completion the
            // camera rumbles and the slam effect plays, both only if slamEffect is assigned.
            MakeJump(heroMerchantTransform.position, 0, slamDuration, delegate 
            {
                if (slamEffect)
                {
                    CameraManager.Instance.Rumble(0.2f, 2f, Vector2.down, 0 );
                    slamEffect.Play();
                }
            }, Ease.Linear);
        }
    }

    void TryBiteAttack()
    {
        if (this.gameObject.activeInHierarchy)
        {
            // The navigation instance is looked up once and then cached.
            if (polyNavInstance == null)
            {
                polyNavInstance = FindObjectOfType<PolyNav2D>();
            }
            polyNavInstance.FindPath(transform.position, heroMerchantTransform.position + playerOffset, BiteAttackCallback);
        }
    }

    private void BiteAttackCallback(Vector2[] path)
    {
        if (!this.gameObject.activeInHierarchy)
            return;

		// path[1] is the first waypoint after path[0]; without a path of at least two points the
		// hop aims straight at the player.
		Vector3 gotoPoint = path != null && path.Length > 1 ? (Vector3)path[1] - transform.position : heroMerchantTransform.position - transform.position;

        direction = gotoPoint;
        // Snaps to the dominant axis, then scales by the distance along that axis, capped at
        // biteAttackRadius. Examples: (25, -10) becomes (25, 0); (70, 90) becomes (0, 40). A zero
        // offset gives a zero hop, shown facing up.
        direction.x = Mathf.Max(Mathf.Abs(direction.x), Mathf.Abs(direction.y)) == Mathf.Abs(direction.x) ? Mathf.Sign(gotoPoint.x) : 0;
        direction.y = direction.x != 0 ? 0 : Mathf.Sign(gotoPoint.y);
        direction *= Mathf.Min((gotoPoint.x * direction.x + gotoPoint.y * direction.y), biteAttackRadius);

		LookToDirection();
		enemyAnimator.SetTrigger("Bite");
	}

	private bool PointIsValid(Vector3 point)
    {
        return Physics2D.BoxCast(transform.position, Vector3.one, 0, Vector3.right, 0, raycastObstaclesLayer).collider == null;
    }

    public void BiteAttack()
    {

        // Half-second hop by the stored direction from the current position.
        MakeJump(direction + transform.position, 0, 0.5f, null, Ease.Linear);
    }

    /// <summary>
    /// Exactly one direction flag is set, from direction's dominant axis; a tie goes vertical and
    /// Mathf.Sign(0) counts as positive.
    /// </summary>
    void LookToDirection()
    {
        var shouldBeXPlaneDir = Mathf.Abs(direction.x) > Mathf.Abs(direction.y);
        var sign = Mathf.Sign(shouldBeXPlaneDir ? direction.x : direction.y);

        if (shouldBeXPlaneDir)
        {
            if (sign > 0)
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
            if (sign > 0)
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

    /// <summary>
    /// Damages once, and only when player and mimic are both alive and the player's shield doesn't
    /// protect against this mimic. Shield contacts do nothing here.
    /// </summary>
    public override void AttackHit(GameObject other)
    {
        if (other.tag == "Player" && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(this.gameObject))
        {
            if (!HeroMerchant.Instance.heroMerchantStats.isDead && enemy.enemyStats.isAlive)
            {
                if (effectOnAttack && HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat)
                {
                    MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats);
                }
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, "IronMimic", HeroMerchant.DamageType.Normal);
            }
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();

        HeroStatistics.Instance.RegisterIronMimicDeath();
    }

	public void MimicAttackVibration()
	{
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("woodenMimicAttackVibrationIntensity"), Constants.GetFloat("woodenMimicAttackVibrationDuration"));
	}
}
