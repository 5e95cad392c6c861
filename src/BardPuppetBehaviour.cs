/*
 * An enemy that dances once the hero comes within 200 units and, after that, vanishes and
 * reappears at a random spot in its room whenever the hero gets within 100. StartTeleport sets the
 * animator's "disappear" flag, Teleport moves the body and clears it, and EndTeleport queues the
 * next StartTeleport for 10 seconds later. EnableEnemyBoostEffect picks one other enemy in the
 * room, flies a particle effect to it and adds a stat modificator under a fixed key.
 * DisableEnemyBoostEffect removes that modificator when the boosted enemy dies, the dance ends or
 * the player leaves. A non-null affectedEnemy means a boost is active and blocks a second one.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BardPuppetBehaviour : EnemyBehaviour
{
	[Header("Bard Puppet")]
	public ParticleSystem boosteffect;

	public ParticleSystem boostMyEffect;

	private bool isTeleporting;

	private bool hasStarted;

	private bool isDancing;

	private bool teleportLastMovemment;

	/// <summary>
	/// Room floor rectangle, built on first Teleport; a height of 0, the default, marks it as not
	/// built yet.
	/// </summary>
	private Rect bounds;

	private EnemyStatModificator _modificator;

	private const string BARD_PUPPET_KEY = "BARD_PUPPET_BOOST";

	private Enemy affectedEnemy;

	/// <summary>
	/// Multiplier written into the modificator; for example, maxHealth 50 becomes 60 in the
	/// modificator, and strength 10 becomes 12.
	/// </summary>
	private float healthPercent = 1.2f;

	private float strengthPercent = 1.2f;

	private float distanceToPlayerTeleport = 100f;

	private float distanceToPlayerDance = 200f;

	public override void Init()
	{
		base.Init();
		isTeleporting = false;
		hasStarted = false;
		// Leaving the room strips the boost from its target, and entering resets the flags so the
		// dance and teleport cycle starts over.
		enemy.enemyRoom.OnRoomExit += DisableEnemyBoostEffect;
		enemy.enemyRoom.OnRoomEnter += OnRoomEnter;
	}

	public void OnRoomEnter()
	{
		isDancing = false;
		isTeleporting = false;
		hasStarted = false;
	}

	public override void ChooseAndApplyAction()
	{
		// Two phases: before the dance only the 200-unit check runs, and after it only the
		// 100-unit teleport check runs, skipped while a teleport is under way.
		if (hasStarted)
		{
			if (!isTeleporting && Vector3.Distance(base.transform.position, heroMerchantTransform.position) < distanceToPlayerTeleport)
			{
				StartTeleport();
			}
		}
		else if (Vector3.Distance(base.transform.position, heroMerchantTransform.position) < distanceToPlayerDance)
		{
			StartDance();
		}
	}

	protected override void OnDeath()
	{
		base.OnDeath();
		HeroStatistics.Instance.RegisterBardPuppetsDeath();
	}

	private void StartTeleport()
	{
		// Drops any pending timed retry so a close approach doesn't leave a second teleport queued
		// behind this one.
		CancelInvoke("StartTeleport");
		// The dance and any boost end before the puppet vanishes.
		EndDance();
		isTeleporting = true;
		enemyAnimator.SetBool("disappear", true);
	}

	public void Teleport()
	{
		if (bounds.height == 0f)
		{
			Vector3 position = enemy.enemyRoom.transform.position;
			// The room transform is the floor's center; a room at (0,0) with a 320x180 floor gives
			// a rectangle from (-160,-90) to (160,90).
			bounds = new Rect(position.x - (float)enemy.enemyRoom.roomFloorWidth / 2f, position.y - (float)enemy.enemyRoom.roomFloorHeight / 2f, enemy.enemyRoom.roomFloorWidth, enemy.enemyRoom.roomFloorHeight);
		}
		// Integer Random.Range excludes its upper bound, so with the example rectangle x lands in
		// -160..159 and y in -90..89.
		base.transform.position = bounds.position + new Vector2(Random.Range(0, (int)bounds.width), Random.Range(0, (int)bounds.height));
		enemyAnimator.SetBool("disappear", false);
	}

	public void EndTeleport()
	{
		isTeleporting = false;
		teleportLastMovemment = !teleportLastMovemment;
		// Once started, a teleport repeats 10 seconds after each one ends whatever the hero's
		// distance, unless a close approach starts one sooner and cancels this.
		Invoke("StartTeleport", 10f);
	}

	private void StartDance()
	{
		isDancing = true;
		enemyAnimator.SetTrigger("dance");
		// Setting this moves ChooseAndApplyAction into its teleport phase.
		hasStarted = true;
		boostMyEffect.Play();
	}

	private void OnDestroy()
	{
		EndDance();
	}

	private void OnDisable()
	{
		EndDance();
	}

	private void EndDance()
	{
		boostMyEffect.Stop();
		isDancing = false;
		DisableEnemyBoostEffect();
	}

	public override void AttackHit(GameObject other)
	{
		// Non-player hits and shielded players get neither damage nor push.
		if (!(other.tag == "Player") || HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(base.gameObject))
		{
			return;
		}
		if (enemy.enemyStats.isAlive)
		{
			HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name);
		}
		// Runs even when this puppet is dead; the direction points from the hero toward the puppet
		// and is scaled by attackPushBackwardsForce.
		Vector2 vector = (base.transform.position - heroMerchantTransform.position).normalized * attackPushBackwardsForce;
		other.gameObject.GetComponent<HeroMerchantController>().AddForce(vector);
	}

	private void InternalOnDeath()
	{
		if (isDancing)
		{
			DisableEnemyBoostEffect();
		}
	}

	public void EnableEnemyBoostEffect()
	{
		// Only one enemy is boosted at a time.
		if (!(affectedEnemy == null))
		{
			return;
		}
		List<Enemy> list = new List<Enemy>();
		foreach (Enemy roomEnemy in enemy.enemyRoom.roomEnemies)
		{
			if (roomEnemy != enemy)
			{
				list.Add(roomEnemy);
			}
		}
		// The puppet itself is excluded, so the early return below covers the case where no other
		// enemy comes back.
		affectedEnemy = list.GetRandom();
		if (!(affectedEnemy != null))
		{
			return;
		}
		boosteffect.transform.position = base.transform.position;
		boosteffect.Play();
		boostMyEffect.Play();
		boosteffect.transform.DOMoveX(affectedEnemy.transform.position.x, 1.5f).SetUpdate(isIndependentUpdate: false);
		// Both axes tween over 1.5 s toward where the target stood at this moment; only the Y
		// tween reparents the effect on completion, and both follow scaled game time.
		boosteffect.transform.DOMoveY(affectedEnemy.transform.position.y, 1.5f).OnComplete(OnBoostEffectReachesTarget).SetUpdate(isIndependentUpdate: false);
		EnemyStats currentEnemyStats = affectedEnemy.enemyStats;
		currentEnemyStats.Invencible = false;
		_modificator.maxHealth = currentEnemyStats.maxHealth * healthPercent;
		_modificator.strength = currentEnemyStats.strength * strengthPercent;
		currentEnemyStats.AddModificator("BARD_PUPPET_BOOST", _modificator);
		currentEnemyStats.Invencible = false;
		// Clears the boost when the boosted enemy dies.
		currentEnemyStats.OnDeath += OnBoostedEnemyDead;
	}

	private void OnBoostEffectReachesTarget()
	{
		if (affectedEnemy == null)
		{
			return;
		}
		// Parenting makes the effect follow the target from now on.
		boosteffect.transform.parent = affectedEnemy.transform;
		boosteffect.transform.localPosition = Vector2.zero;
	}

	private void OnBoostedEnemyDead()
	{
		affectedEnemy = null;
		DisableEnemyBoostEffect();
	}

	private void DisableEnemyBoostEffect()
	{
		// Unity's bool check covers an effect that is already destroyed, since OnDestroy also gets
		// here through EndDance.
		if ((bool)boostMyEffect)
		{
			boostMyEffect.Stop();
		}
		if (boosteffect != null)
		{
			boosteffect.Stop();
			// Brings the effect back under the puppet so it isn't left on another enemy.
			boosteffect.transform.parent = base.transform;
			boosteffect.transform.localPosition = Vector2.zero;
		}
		if (affectedEnemy != null)
		{
			affectedEnemy.enemyStats.Invencible = true;
			affectedEnemy.enemyStats.RemoveModificator("BARD_PUPPET_BOOST");
			affectedEnemy.enemyStats.Invencible = false;
			// Unsubscribes so a later death of that enemy doesn't call back into this puppet.
			affectedEnemy.enemyStats.OnDeath -= OnBoostedEnemyDead;
		}
		affectedEnemy = null;
	}
}
