/*
 * Controls a golem that wanders when far from the player, leaps at the player when near, and
 * dashes and attacks at contact range. Entering its room makes it vulnerable, restores full
 * health, and starts MoveEnemy every 0.65 seconds. Leaving the room stops that timer. During a
 * leap the golem is invincible on the FlyingEnemy layer and returns to GroundEnemy when the jump
 * tween finishes. Its contact damage hits the player unless shielded, and also other enemies.
 * SelfDestroy detaches its handlers before dying, so the explosion does not drop items.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
public class GolemKamikazeBehaviour : EnemyBehaviour
{
	[Header("Golem Kamikaze")]
	private float dashForce = 1000f;

	/// <summary>
	/// Distance that splits behaviour: beyond it MoveEnemy wanders, and within it
	/// ChooseAndApplyAction leaps toward the player.
	/// </summary>
	private float distanceToPlayerToStartChasing = 80f;

	public override void Init()
	{
		base.Init();
		if (HeroMerchant.Instance)
		{
			HeroMerchant.Instance.EnteredInCombat += this.HeroMerchantEnteredInCombat;
		}
		this.enemy.enemyRoom.OnRoomEnter += this.OnEnterRoom;
		this.enemy.enemyRoom.OnRoomExit += this.OnExitRoom;
	}

	protected override void OnDeath()
	{
		base.OnDeath();
		HeroStatistics.Instance.RegisterGolemKamikazeDeath();
		this.enemy.enemyRoom.OnRoomEnter -= this.OnEnterRoom;
		this.enemy.enemyRoom.OnRoomExit -= this.OnExitRoom;
	}

	private void OnEnterRoom()
	{
		this.enemy.enemyStats.Invencible = false;
		this.enemy.enemyStats.CurrentHealth = (float)this.enemy.enemyStats.maxHealth;
		this.canMove = true;
		this.enemyState = EnemyBehaviour.EnemyState.PursuingPlayer;
		base.gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
		base.InvokeRepeating("MoveEnemy", 0.65f, 0.65f);
	}

	private void OnExitRoom()
	{
		base.CancelInvoke("MoveEnemy");
	}

	public void HeroMerchantEnteredInCombat()
	{
		if (this.enemyAnimator != null)
		{
			this.enemyAnimator.SetTrigger("Awake");
		}
	}

	public override void ChooseAndApplyAction()
	{
		float num = Vector2.Distance(base.transform.position, this.heroMerchantTransform.position);
		// The dash check and the leap/look branch are independent, so one call can both
		// dash-attack and leap when the player is within stoppingDistance + 20.
		if (this.enemyState != EnemyBehaviour.EnemyState.Attacking && num <= this.enemy.navAgent.stoppingDistance + 20f)
		{
			this.EnemyDashTowardsThePlayer(this.dashForce);
			this.AttackPlayer();
		}
		if (this.canMove)
		{
			// JumpTowardsPlayer clears canMove, and this class sets it again only in OnEnterRoom.
			if (num <= this.distanceToPlayerToStartChasing)
			{
				this.JumpTowardsPlayer();
			}
			else
			{
				this.LookToPosition();
			}
		}
	}

	public override void MoveEnemy()
	{
		float num = Vector2.Distance(base.transform.position, this.heroMerchantTransform.position);
		if (this.canMove)
		{
			this.enemyAnimator.ResetTrigger("Attacking");
			if (num > this.distanceToPlayerToStartChasing)
			{
				// Wandering happens only while the golem is far away. Inside 80 units, MoveEnemy
				// does nothing and the leap logic in ChooseAndApplyAction takes over.
				this.MoveRandomly();
			}
		}
	}

	public void StopOnExplode()
	{
		// Kills tweens on both the component and the transform, so an in-flight jump cannot keep
		// moving the golem during the explosion.
		this.DOKill(false);
		base.transform.DOKill(false);
		base.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		this.ForbidEnemyMovement();
		this.enemy.navAgent.Stop();
	}

	private void MoveRandomly()
	{
		Vector2 vector = UnityEngine.Random.insideUnitCircle;
		// Random.Range with ints returns 60 to 89. For example, a unit-circle sample of (0.5, 0.2)
		// scaled by 75 gives an x/y offset of (37.5, 15).
		Vector3 vector2 = base.transform.position + new Vector3(vector.x, vector.y, base.transform.position.z) * (float)UnityEngine.Random.Range(60, 90);
		// Points outside the current PolyNav2D area are discarded, so the golem stays put this
		// tick rather than pathing somewhere invalid.
		if (this.CheckIfDestinationPointIsReachable(vector2))
		{
			this.enemy.navAgent.SetDestination(vector2);
		}
	}

	private void JumpTowardsPlayer()
	{
		this.canMove = false;
		this.enemy.navAgent.Stop();
		float duration = 0.3f;
		float num = 10f;
		float value = 0f;
		// position + (player - position) is just the player's position, moved by up to 10 units of
		// random scatter.
		Vector3 end = base.transform.position + (this.heroMerchantTransform.position - base.transform.position) + (Vector3)UnityEngine.Random.insideUnitCircle * num;
		this.enemyAnimator.SetTrigger("Jump");
		this.enemy.enemyStats.Invencible = true;
		// The FlyingEnemy layer is kept only for the 0.3-second linear jump; the completion
		// callback restores GroundEnemy.
		base.gameObject.layer = LayerMask.NameToLayer("FlyingEnemy");
		this.MakeJump(end, value, duration, delegate
		{
			base.gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
		}, Ease.Linear);
	}

	private void MoveTowardsPlayer()
	{
		this.enemy.navAgent.Stop();
		this.enemy.navAgent.SetDestination(this.heroMerchantTransform.position);
	}

	private bool CheckIfDestinationPointIsReachable(Vector3 point)
	{
		return PolyNav2D.current.PointIsValid(point);
	}

	public override void AttackHit(GameObject other)
	{
		// A shielded player takes neither damage nor knockback. A dead golem still pushes the
		// player but deals no damage.
		if (other.tag == "Player" && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(base.gameObject))
		{
			if (this.enemy.enemyStats && this.enemy.enemyStats.isAlive)
			{
				HeroMerchant.Instance.DealDamageToPlayer(this.enemy.enemyStats.strength, this.enemy.name, HeroMerchant.DamageType.Normal);
			}
			this.PushPlayerBackwards(this.attackPushBackwardsForce);
		}
		// The explosion also hurts other enemies and enemy damage receivers with the same strength
		// value.
		if (other.tag == "Enemy")
		{
			other.GetComponent<Enemy>().DealDamageToEnemy(this.enemy.enemyStats.strength, null, false);
		}
		else if (other.tag == "EnemyDamageReceiver")
		{
			other.GetComponent<EnemyDamageReceiver>().DealDamageToEnemy(this.enemy.enemyStats.strength);
		}
	}

	public void SelfDestroy()
	{
		base.CancelInvoke("MoveEnemy");
		this.enemy.enemyRoom.OnRoomEnter -= this.OnEnterRoom;
		this.enemy.enemyRoom.OnRoomExit -= this.OnExitRoom;
		// Removing DropItemsOnDeath before Die means the self-destruct death drops no items.
		this.enemy.enemyStats.OnDeath -= this.enemy.DropItemsOnDeath;
		this.enemy.enemyRoom.OnRoomEnter -= this.EnemyRoom_OnRoomEnter;
		this.enemy.enemyStats.Invencible = false;
		this.enemy.enemyStats.Die();
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public void VibrateOnExplosion()
	{
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultStrongEnemyVibrationIntensity"), Constants.GetFloat("defaultStrongEnemyVibrationDuration"));
	}
}
