/*
 * Drives a golem head that alternates between facing the player and charging with a physics
 * impulse. It stays invincible except while stunned. StartLookingAtPlayer opens a facing window,
 * and after idleTime FinishLookingAtPlayer switches to Attacking and asks PolyNav2D for a path.
 * The path callback, TakeNextMove, stores the charge direction, which TryRunOverPlayer then pushes
 * along; EndRunOverAttack makes the head heavy and Idle again. Hitting a boundary, shield or rock
 * while moving into it stuns the head and leaves it open to damage until RecoverFromStun runs four
 * seconds later.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;
public class GolemHeadBehaviour : EnemyBehaviour
{
	private Rigidbody2D enemyRigidbody;

	[Header("Golem Head")]
	public Collider2D runOverCollider;

	/// <summary>
	/// Set by StartLookingAtPlayer and cleared by FinishLookingAtPlayer; while it is set,
	/// ChooseAndApplyAction keeps the facing animation tracking the player.
	/// </summary>
	private bool lookAtPlayer;

	public ParticleSystem breakParticles;

	[HideInInspector]
	public float runOverRepeatTime = 5f;

	[HideInInspector]
	public float runOverForce = 9000f;

	private bool isRandomMove;

	private float stunTime = 4f;

	private float idleTime = 1.2f;

	/// <summary>
	/// Unit vector for the current charge. TakeNextMove or TryRunOverPlayer writes it, and
	/// LookToPosition and the stun angle test read it.
	/// </summary>
	private Vector2 runOverDirection = Vector2.zero;

	/// <summary>
	/// True when the charge should head straight at the player. TakeNextMove clears it when the
	/// path needs a detour, so TryRunOverPlayer keeps the path-based direction.
	/// </summary>
	private bool isDirectAttack = true;

	public PolyNav2D polyNavInstance;

	private PlaySoundResult rollResult;

	/// <summary>
	/// The charge only stuns the head when its direction is within this many degrees of driving
	/// into the contact surface.
	/// </summary>
	private float maxAngleToReceiveDamage = 90f;

	private float defaultAttackPushBackwardsForce = 400f;

	public override void Init()
	{
		base.Init();
		this.enemyRigidbody = this.enemy.GetComponent<Rigidbody2D>();
		this.enemy.enemyStats.Invencible = true;
		this.enemyState = EnemyBehaviour.EnemyState.Idle;
		this.attackPushBackwardsForce = this.defaultAttackPushBackwardsForce;
	}

	public void StartLookingAtPlayer()
	{
		// The guard keeps repeated calls from stacking more than one pending FinishLookingAtPlayer
		// invoke.
		if (!this.lookAtPlayer)
		{
			this.lookAtPlayer = true;
			base.Invoke("FinishLookingAtPlayer", this.idleTime);
			this.enemyAnimator.ResetTrigger("Attack");
		}
	}

	public void FinishLookingAtPlayer()
	{
		this.TryTakeNextMove();
		this.enemyAnimator.SetTrigger("Attack");
		this.lookAtPlayer = false;
	}

	public override void ChooseAndApplyAction()
	{
		if (this.lookAtPlayer)
		{
			this.LookToPosition();
		}
	}

	public override void LookToPosition()
	{
		// While charging, the head faces its charge direction instead of the player, so the sprite
		// matches the roll.
		this.distanceX = ((this.enemyState != EnemyBehaviour.EnemyState.Attacking) ? (this.heroMerchantTransform.position.x + this.playerOffset.x - base.transform.position.x) : this.runOverDirection.x);
		this.distanceY = ((this.enemyState != EnemyBehaviour.EnemyState.Attacking) ? (this.heroMerchantTransform.position.y + this.playerOffset.y - base.transform.position.y) : this.runOverDirection.y);
		// Only the dominant axis is sent to the animator. For example, an offset of (30, -50) sets
		// DistanceY to -50 and DistanceX to 0.
		if (Mathf.Abs(this.distanceX) >= Mathf.Abs(this.distanceY))
		{
			this.enemyAnimator.SetFloat("DistanceX", this.distanceX);
			this.enemyAnimator.SetFloat("DistanceY", 0f);
		}
		else
		{
			this.enemyAnimator.SetFloat("DistanceY", this.distanceY);
			this.enemyAnimator.SetFloat("DistanceX", 0f);
		}
	}

	public void TryTakeNextMove()
	{
		this.SetEnemyMass(10f);
		this.enemyState = EnemyBehaviour.EnemyState.Attacking;
		this.isDirectAttack = true;
		if (this.polyNavInstance == null)
		{
			this.polyNavInstance = UnityEngine.Object.FindObjectOfType<PolyNav2D>();
		}
		// The path search is asynchronous from this code's view: runOverDirection is only set once
		// TakeNextMove receives the path.
		this.polyNavInstance.FindPath(base.transform.position, this.heroMerchantTransform.position + this.playerOffset, new Action<Vector2[]>(this.TakeNextMove));
	}

	private void TakeNextMove(Vector2[] path)
	{
		// Zeroes the nav agent's speed so the charge is driven only by the rigidbody impulse.
		this.enemy.navAgent.maxSpeed = 0f;
		Vector3 vector = this.heroMerchantTransform.position + this.playerOffset - base.transform.position;
		// Adds up to 20 units of random scatter so successive charges do not land on exactly the
		// same spot.
		vector += (Vector3)UnityEngine.Random.insideUnitCircle * 20f;
		vector.z = 0f;
		if (path != null)
		{
			// A path with more than two points means an obstacle lies between the head and the
			// player. It then aims at the first waypoint, path[1], and turns off direct attack.
			// With two or fewer points, the scattered straight-line vector is kept.
			if (path.Length > 2)
			{
				Vector2 vector2 = new Vector2(path[1].x - base.transform.position.x, path[1].y - base.transform.position.y);
				vector = vector2.normalized;
				this.isDirectAttack = false;
			}
			for (int i = 0; i < path.Length - 1; i++)
			{
				UnityEngine.Debug.DrawLine(path[i], path[i + 1], Color.red, 1f);
			}
		}
		this.runOverDirection = vector.normalized;
	}

	public void TryRunOverPlayer()
	{
		this.SetEnemyMass(10f);
		// A direct attack re-aims at the player's current position at charge time, since the
		// player may have moved since the path request.
		if (this.isDirectAttack)
		{
			UnityEngine.Debug.DrawLine(this.heroMerchantTransform.position + this.playerOffset, base.transform.position, Color.yellow, 1f);
			this.runOverDirection = this.heroMerchantTransform.position + this.playerOffset - base.transform.position;
			this.runOverDirection += UnityEngine.Random.insideUnitCircle * 20f;
			this.runOverDirection = this.runOverDirection.normalized;
		}
		this.runOverCollider.enabled = true;
		// The direction is normalized, so the impulse magnitude is 80 × runOverForce, which is
		// 720000 with the default force.
		this.enemyRigidbody.AddForce(this.runOverDirection * 80f * this.runOverForce, ForceMode2D.Impulse);
		this.isRandomMove = !this.isRandomMove;
		this.PlayBreakParticles();
	}

	public void EndRunOverAttack()
	{
		this.StopRollSound();
		// The very high mass keeps the resting head from being shoved around by other bodies
		// between charges.
		this.SetEnemyMass(9999f);
		this.runOverCollider.enabled = false;
		this.enemyState = EnemyBehaviour.EnemyState.Idle;
	}

	public override void AttackHit(GameObject other)
	{
		// The run-over collider is disabled on the first player hit, so one charge damages the
		// player once. A trapped player gets no knockback.
		if (this.enemyState == EnemyBehaviour.EnemyState.Attacking && other.tag == "Player")
		{
			this.runOverCollider.enabled = false;
			if (HeroMerchant.Instance.heroMerchantController.isTrapped)
			{
				this.attackPushBackwardsForce = 0f;
			}
			else
			{
				this.attackPushBackwardsForce = this.defaultAttackPushBackwardsForce;
			}
			base.AttackHit(other);
			this.enemyAnimator.ResetTrigger("StunEnd");
			this.enemyAnimator.ResetTrigger("AttackClash");
		}
	}

	public override void AttackHit(Collision2D other)
	{
		if (this.enemyState == EnemyBehaviour.EnemyState.Attacking && (other.collider.tag == "LevelBoundary" || other.collider.tag == "Shield" || other.collider.tag == "Rock"))
		{
			this.StopRollSound();
			MasterAudio.PlaySound("golem_dungeon_golem_crash", 1f, null, 0f, null, false, false);
			HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultStrongEnemyVibrationIntensity"), Constants.GetFloat("defaultStrongEnemyVibrationDuration"));
			// The contact normal points out of the surface, so its negation points into it. An
			// angle under 90° means the head was rolling into the obstacle, not grazing it from
			// behind.
			if (other.contacts.Length > 0 && Mathf.Abs(Vector3.Angle(this.runOverDirection, -other.contacts[0].normal)) < this.maxAngleToReceiveDamage)
			{
				this.runOverCollider.enabled = false;
				this.enemyState = EnemyBehaviour.EnemyState.Stunned;
				UnityEngine.Debug.Log("Enemy Golem Head stunned");
				this.enemy.enemyStats.Invencible = false;
				this.enemyAnimator.ResetTrigger("AttackClash");
				this.enemyAnimator.ResetTrigger("StunEnd");
				this.enemyAnimator.SetTrigger("AttackClash");
				CameraManager.Instance.Rumble(Constants.GetFloat("golemHeadCrashScreenShakeTime"), Constants.GetFloat("golemHeadCrashScreenShakeValue"), UnityEngine.Random.insideUnitSphere.normalized, Constants.GetInt("golemKingAttacksShakeVibration"));
				// Cancelling first restarts the four-second stun window if the head crashes again
				// while already stunned.
				base.CancelInvoke("RecoverFromStun");
				base.Invoke("RecoverFromStun", 4f);
			}
		}
	}

	public void RecoverFromStun()
	{
		this.enemyAnimator.ResetTrigger("StunEnd");
		this.enemyAnimator.SetTrigger("StunEnd");
		this.enemyState = EnemyBehaviour.EnemyState.Idle;
		this.enemy.enemyStats.Invencible = true;
		this.enemyAnimator.ResetTrigger("AttackClash");
	}

	public void PlayBreakParticles()
	{
		if (this.breakParticles != null)
		{
			this.breakParticles.Play();
		}
	}

	public void StopBreakParticles()
	{
		if (this.breakParticles != null)
		{
			this.breakParticles.Stop();
		}
	}

	protected override void OnDeath()
	{
		base.OnDeath();
		HeroStatistics.Instance.RegisterGolemHeadDeath();
	}

	public void OnCollisionEnter2D(Collision2D collision)
	{
		this.AttackHit(collision);
	}

	public void PlayRollSound()
	{
		// Stops any previous roll loop so only one tracked roll sound plays at a time.
		if (this.rollResult != null)
		{
			this.rollResult.ActingVariation.Stop(false, false);
		}
		this.rollResult = MasterAudio.PlaySound("golem_dungeon_golem_roll", 1f, null, 0f, null, false, false);
	}

	private void OnDestroy()
	{
		this.StopRollSound();
	}

	public void StopRollSound()
	{
		if (this.rollResult != null)
		{
			// Fades over half a second and then hard-stops the variation once the fade ends. The
			// delayed call ignores time scale, so it also fires while the game is paused.
			this.rollResult.ActingVariation.FadeOutNow(0.5f);
			DG.Tweening.DOVirtual.DelayedCall(0.5f, delegate
			{
				this.rollResult.ActingVariation.Stop(false, false);
			}, true);
		}
	}
}
