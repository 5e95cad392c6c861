/*
 * Drives a gold mimic that sleeps until the player comes within beginAttackRadius or it takes
 * damage, then picks an attack by distance: a spin charge when close, a fan of projectiles when
 * far, and a one-second retry in between. Animator triggers start each attack, while the public
 * SpinAttack and ShootProjectile do the movement and spawning. Projectiles report their hits back
 * through AttackHit, which also handles contact hits and shield pushback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;

public class GoldMimic : Mimic
{
    [Header("Mimic")]
    public BoxCollider2D pushCollider;
    public GameObject goldMimicProjectile;
    public float beginAttackRadius = 50;
    public float beginSlamAttackRadius = 50;
    public float proyectileAttackRadius = 50;
    public float spinAttackRadius = 40;
    public float biteAttackRate = 1.5f;
    public float projectileAttackRate = 2f;
    private int numberOfShots = 6;

    private bool isSlamAttack;
    private float currentAttackRate;
    private PolyNav2D polyNavInstance;
	private ParticleSystem rollEffect;
	private Vector2 shootDirection;
	private bool isAttackSpinning;
	private Rect bounds;

	/// <summary>
	/// Order matters: SpinAttack steps an index through this list modulo its count, so right, up,
	/// left, down must stay in this sequence.
	/// </summary>
	private List<Vector3> posibleMoves = new List<Vector3>() { Vector3.right, Vector3.up, -Vector3.right, -Vector3.up };

	public override Chest.chestType mimicType
    {
        get
        {
            return Chest.chestType.GOLD;
        }
    }

    public override void Init()
    {
        base.Init();
        enemyState = EnemyState.Idle;
		rollEffect = GetComponent<ParticleSystem>();
		rollEffect.Stop();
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
    /// Cancelling any pending retry first means waking or repeated calls never leave two retries
    /// queued.
    /// </summary>
    public override void AttackPlayer()
    {
        CancelInvoke("AttackPlayer");
        enemyState = EnemyState.Attacking;

		Vector2 dir = transform.position - heroMerchantTransform.position;
		float angle = Mathf.Atan2(dir.y, dir.x);

		// Distance bands with the default radii: under 40 spins, over 50 shoots, and anything from
		// 40 to 50 (say 45) checks again one second later.
		if (Vector2.Distance(transform.position, heroMerchantTransform.position) < spinAttackRadius)
		{
			StartSpinAttack();
		}
		else if (Vector2.Distance(transform.position, heroMerchantTransform.position) > proyectileAttackRadius)
		{
			ProyectileAttack();
		}
		else
		{
			Invoke("AttackPlayer", 1f);
		}
	}

    void ProyectileAttack()
    {
        enemyAnimator.SetTrigger("Shoot");

        if (this.gameObject.activeInHierarchy)
        {
            shootDirection = heroMerchantTransform.position - transform.position;
            LookToDirection();
        }
	}

    /// <summary>
    /// Each shot re-aims at the player's current position and is spread by AlterDirection within
    /// the 30 degree aperture. Projectiles copy the mimic's scale and get it as owner, so their
    /// collisions call back into AttackHit.
    /// </summary>
    public void ShootProjectile()
    {
		for (int i = 0; i < numberOfShots; i++)
		{
			shootDirection = heroMerchantTransform.position - transform.position;
			float projectileAperture = 30;

			GameObject goldMimicFirstProjectile = Instantiate(goldMimicProjectile, GetProyectileSpawnPosition(), Quaternion.identity);
			GoldMimicProjectile goldMimicProjectileInstance = goldMimicFirstProjectile.GetComponent<GoldMimicProjectile>();
			goldMimicProjectileInstance.projectileDirection = AlterDirection(shootDirection, projectileAperture);
			goldMimicProjectileInstance.projectileOwner = this.gameObject;
			goldMimicFirstProjectile.transform.localScale = transform.localScale;
			goldMimicProjectileInstance.StartMove();

		}


	}

	/// <summary>
	/// Adds a random offset from -aperture/2 to +aperture/2 degrees to the angle of direction
	/// measured from Vector2.right. The factor 0.017453292 converts degrees to radians, and the
	/// result is a unit vector. Example: a direction at 90 degrees with a random draw of 20 and
	/// aperture 30 gives 90 + 5 = 95 degrees.
	/// </summary>
	private Vector2 AlterDirection(Vector2 direction, float apertureRadius)
	{
		float angle = 0.017453292f * ((UnityEngine.Random.Range(0, apertureRadius)) - (apertureRadius / 2))
							+ 0.017453292f * (Extensions.GetAngleFromVector(Vector2.right, direction));
		Vector2 newDirection = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

		return newDirection;
	}

	/// <summary>
	/// Clears a pending Shoot trigger so a queued shot doesn't play after the spin, then starts the
	/// spin animation and rolling particles.
	/// </summary>
	void StartSpinAttack()
    {
        enemyAnimator.ResetTrigger("Shoot");
        enemyAnimator.SetTrigger("Spin");
		rollEffect.Play();
	}

    public void SpinAttack()
    {
		if (this.gameObject.activeInHierarchy)
		{
			if (bounds.height == 0)
			{
				Vector3 roomCenter = enemy.enemyRoom.transform.position;
				bounds = new Rect(roomCenter.x - enemy.enemyRoom.roomFloorWidth / 2, roomCenter.y - enemy.enemyRoom.roomFloorHeight / 2, enemy.enemyRoom.roomFloorWidth, enemy.enemyRoom.roomFloorHeight);
			}

			float jumpDuration = 0.6f;
			isAttackSpinning = true;

			Vector2 collider = pushCollider.size;

			Vector3 direction = heroMerchantTransform.position - transform.position;
			Vector3 gotoPoint = direction;
			// Snaps the offset to the player to a unit step along its dominant axis; when |x|
			// equals |y| the x axis wins.
			gotoPoint.x = Mathf.Max(Mathf.Abs(gotoPoint.x), Mathf.Abs(gotoPoint.y)) == Mathf.Abs(gotoPoint.x) ? Mathf.Sign(direction.x) : 0;
			gotoPoint.y = gotoPoint.x != 0 ? 0 : Mathf.Sign(direction.y);

			LayerMask lm = (1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("SunkenObstacle") | 1 << LayerMask.NameToLayer("EnemyBoundary"));
			// Starts from the direction pointing away from the player and advances the index by i
			// + 1 after each box cast, stopping at the first blocked direction. Casts run in list
			// order, so: right blocked first gives start + 1, up blocked first gives start + 3,
			// otherwise start + 2. With the player to the right, start is left (2): an open room
			// yields 0 (right, toward the player), a blocked right yields 3 (down).
			int indexOfFirstBestDirection = posibleMoves.IndexOf(-gotoPoint);
			for (var i = 0; i < posibleMoves.Count; i++)
			{
				var thisHit = Physics2D.BoxCast(transform.position, Vector2.one * 8, 0, posibleMoves[i], (spinAttackRadius * 2), lm);
				if (thisHit.collider != null)
				{
					indexOfFirstBestDirection = (i + 1 + indexOfFirstBestDirection) % posibleMoves.Count;
					break;
				}
				indexOfFirstBestDirection = (i + 1 + indexOfFirstBestDirection) % posibleMoves.Count;
			}

			RaycastHit2D hit = Physics2D.Raycast(transform.position, posibleMoves[indexOfFirstBestDirection], spinAttackRadius, lm);
			// Charge length is capped 24 units short of an obstacle along the chosen direction, or
			// at spinAttackRadius when the ray hits nothing.
			float raycastRadious = hit.collider != null ? Vector2.Distance(hit.point, transform.position) - 24 : spinAttackRadius;

			// The jump is the smaller of that cap and the larger player-offset component plus 10.
			// Example: player 30 units right, nothing in the way: min(40, 40) = 40 units right.
			// With a wall at 30 units: 30 - 24 = 6 units.
			float absDirection = Mathf.Max(Mathf.Abs(direction.x), Mathf.Abs(direction.y)) + 10;
			gotoPoint = posibleMoves[indexOfFirstBestDirection] * Mathf.Min(absDirection, raycastRadious);
			MakeJump(gotoPoint + transform.position, 0, jumpDuration, () => { rollEffect.Stop(); }, Ease.Linear);
		}
	}

	/// <summary>
	/// Projectile hits arrive here too. A Player hit does nothing while the shield protects against
	/// this mimic; a Shield hit only pushes the player back.
	/// </summary>
	public override void AttackHit(GameObject other)
    {
        if (other.tag == "Player" && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(this.gameObject))
        {
            if (!HeroMerchant.Instance.heroMerchantStats.isDead)
            {
                if (effectOnAttack && HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat)
                {
                    MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats);
                }

                if (enemy.enemyStats.isAlive)
                    HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, "GoldMimic", HeroMerchant.DamageType.Normal);


                if (isAttackSpinning)
                {
                    PushPlayerBackwards(attackPushBackwardsForce);
                }
                else
                {
                    if (enemy.enemyStats.isAlive)
                        HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, "GoldMimic", HeroMerchant.DamageType.Normal);

                }
            }
        }
        else if (other.tag == "Shield")
        {
            PushPlayerBackwards(attackPushBackwardsForce);
        }
    }

    /// <summary>
    /// Sets exactly one of the four direction flags from shootDirection's dominant axis. A tie goes
    /// to the vertical axis because the comparison is strict, and a zero component counts as
    /// positive since Mathf.Sign(0) is 1.
    /// </summary>
    void LookToDirection()
    {
        var shouldBeXPlaneDir = Mathf.Abs(shootDirection.x) > Mathf.Abs(shootDirection.y);
        var sign = Mathf.Sign(shouldBeXPlaneDir ? shootDirection.x : shootDirection.y);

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

    protected override void OnDeath()
    {
        base.OnDeath();

        HeroStatistics.Instance.RegisterGoldMimicDeath();
    }

	public void MimicAttackVibration()
	{
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("woodenMimicAttackVibrationIntensity"), Constants.GetFloat("woodenMimicAttackVibrationDuration"));
	}
}
