/*
 * Runs a segmented boss made of a head rigidbody and a chain of body pieces, each piece tied to
 * one attack. After the start animation, OnEndedBossStartAnimation unfreezes the bodies and hands
 * control to StartAttackingPlayer. OnMovemmentEnded then repeatedly draws a move index from the
 * attacks pool and StartMovemment sets it going. Each ChooseAndApplyAction call steers the head by
 * blending its velocity toward a wander waypoint, the player, or a charge heading. Waypoints come
 * from OnPositionReached, which keeps rescheduling itself. Destroying pieces shrinks the attack
 * pool and enrages the head for a while, and the head can only be damaged once no pieces remain.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DG.Tweening;
using EvsaLin.Platforms;
using DarkTonic.MasterAudio;
using UnityEngine;

public class DesertBossBehaviour : BossBehaviour
{
	/// <summary>
	/// Pool of move indices matching the DesertBossAttacks values; OnPieceDestroyed removes a
	/// destroyed piece's index, and 5 is removed once no pieces remain.
	/// </summary>
	private List<int> attacks;

	public Transform cameraTarget;

	public Transform engage;

	public GameObject head;

	public List<DesertBossBodyPiece> pieces;

	public float pieceOffset;

	public float speed;

	private Vector3 target;

	private Rect bossRect;

	/// <summary>
	/// Fraction of the previous velocity kept on each steering step; 0.8 means each step moves 20%
	/// of the way toward the desired velocity.
	/// </summary>
	private float velocityPercent;

	/// <summary>
	/// Same blend factor used while charging, so velocity moves only 5% toward the charge velocity
	/// per step.
	/// </summary>
	private float chargeVelocityPercent;

	/// <summary>
	/// Heading in degrees used by the wander, charge-aim and charge steering; it is only wrapped
	/// into [0,360) while aiming a charge.
	/// </summary>
	private float angle;

	private float angleIncrement;

	/// <summary>
	/// Inset applied to each side of the room when GetRoomRect builds bossRect.
	/// </summary>
	private float roomOffset;

	/// <summary>
	/// Index of the running move; -1 until the first pick, so the first call to OnMovemmentEnded
	/// removes nothing from the pool.
	/// </summary>
	private int currentMovemment;

	private int currentBeamSetIndex;

	/// <summary>
	/// Built in Init from each piece's attack value; the piece explode handlers look pieces up here
	/// rather than in the pieces list.
	/// </summary>
	private Dictionary<int, DesertBossBodyPiece> indexToPiece;

	[Header("ChestParticles")]
	public GameObject mainChestCollider;

	public ParticleSystem mainChestParticles;

	public ParticleSystem secondaryChestParticles;

	[Header("Charge")]
	public Collider2D headBodyCollider;

	public Rigidbody2D headBody;

	[Header("Pieces Out")]
	public ParticleSystem piecesOutEffect;

	[Header("Lava Beam")]
	public List<BeamSet> beams;

	public Transform LavaAttackPosition;

	public int lavaNumberOfRows;

	[Header("Fire attack")]
	public Transform FireAttackPosition;

	public GameObject desertBossProjectile;

	public int fireAttackNumberOfRows;

	public float fireAttackAngleIncreaseByShot;

	private float fireSpreadAngle;

	[Header("Elemental attack")]
	public Transform ElementalAttackPosition;

	public GameObject elementalPrefab;

	private int enemiesToSpawn;

	private int maxEnemiesToSpawn;

	private List<DesertBossElementalBehaviour> elementals;

	[Header("Lava canon")]
	public Transform LavaCanonPosition;

	public GameObject areaEffect;

	public int clusterNumber;

	public float dispersionArea;

	[Header("Movemment")]
	public int Yoffset;

	public List<DesertBossRefPoint> refPoints;

	/// <summary>
	/// Set once the aimed heading lines up with the player; a charge needs both this flag and
	/// chargePreparedAnimation.
	/// </summary>
	private bool chargePrepared;

	private bool chargePreparedAnimation;

	private bool isAlive;

	private bool isPreparingCharge;

	/// <summary>
	/// Enraged state entered when a piece is destroyed: the head chases the player directly until
	/// it hits the player or EndModdyEffect runs.
	/// </summary>
	private bool moody;

	private Vector2 direction;

	public ParticleSystem moodyEffect;

	/// <summary>
	/// Number of lava beam volleys still to fire.
	/// </summary>
	private int fireBeams;

	/// <summary>
	/// Real-time stamp taken when the charge starts; ChargeMovemment ends the charge 4 seconds
	/// after it.
	/// </summary>
	private float timeSinceStartCharging;

	public Transform TrailParticles;

	/// <summary>
	/// Last result of GetClosestRefPoint, kept for the gizmo drawing.
	/// </summary>
	private DesertBossRefPoint closestPoint;

	// Constructor (Initial declarations)
	public DesertBossBehaviour()
	{
		// Public fields assigned here are only defaults that serialized inspector values replace;
		// the private ones keep these values.
		List<int> list = new List<int>();
		list.Add(0);
		list.Add(1);
		list.Add(2);
		list.Add(3);
		list.Add(4);
		list.Add(5);
		attacks = list;
		pieceOffset = 0.1f;
		speed = 240f;
		velocityPercent = 0.8f;
		chargeVelocityPercent = 0.95f;
		angle = 270f;
		angleIncrement = 2.5f;
		roomOffset = 40f;
		currentMovemment = -1;
		lavaNumberOfRows = 4;
		fireAttackNumberOfRows = 4;
		fireAttackAngleIncreaseByShot = 6f;
		enemiesToSpawn = 5;
		maxEnemiesToSpawn = 6;
		clusterNumber = 6;
		dispersionArea = 400f;
		Yoffset = 209;
		isAlive = true;
	}

	/// <summary>
	/// Freezes the head and every piece and makes them all invincible until the start animation
	/// finishes.
	/// </summary>
	public override void Init()
	{
		base.Init();
		enemy.enemyStats.Invencible = true;
		headBody = head.GetComponent<Rigidbody2D>();
		headBody.constraints = RigidbodyConstraints2D.FreezeAll;
		indexToPiece = new Dictionary<int, DesertBossBodyPiece>();
		for (int i = 0; i < pieces.Count; i++)
		{
			// Keyed by the piece's attack enum value; if two pieces share a value, the later one
			// replaces the earlier.
			indexToPiece[(int)pieces[i].attack] = pieces[i];
			pieces[i].GetComponent<Enemy>().Init(string.Empty);
			pieces[i].GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
			pieces[i].enemy.enemyStats.Invencible = true;
		}
		canMove = false;
	}

	public override void OnPlayerLeaveRoom()
	{
		base.OnPlayerLeaveRoom();
		CancelInvoke("EndCharge");
	}

	public override bool CanGetConfused()
	{
		return false;
	}

	public override void OnAppliedConfusedEffect()
	{
	}

	public override void OnCancelConfusedEffect()
	{
	}

	/// <summary>
	/// Chooses the next move. For example, with the full pool {0..5}, no pieces left and a current
	/// move of 2, 5 is dropped and then 2 is dropped, so the pick comes from {0,1,3,4}. The current
	/// move is only excluded when another option remains.
	/// </summary>
	public void OnMovemmentEnded()
	{
		if (!canMove || !isAlive)
		{
			return;
		}
		Debug.Log("DESBOSS______ OnMovemmentEnded");
		enemyState = EnemyBehaviour.EnemyState.PursuingPlayer;
		enemyAnimator.ResetTrigger("endAttack");
		List<int> list = new List<int>(attacks);
		if (pieces.Count == 0)
		{
			list.Remove(5);
		}
		if (list.Count > 1)
		{
			list.Remove(currentMovemment);
		}
		if (list.Count > 0)
		{
			currentMovemment = Extensions.GetRandom<int>(list, null);
		}
		enemyAnimator.SetInteger("curentMovemment", currentMovemment);
		if (pieces.Count > 0)
		{
			StartMovemment();
		}
		else
		{
			// With no pieces left, the next move starts after a 6 second pause instead of at once.
			DOVirtual.DelayedCall(6f, StartMovemment).SetUpdate(false);
		}
	}

	/// <summary>
	/// Move 0 aims a charge. Move 5 halts the pieces and the wander schedule and plays the attack
	/// after 0.2 s. Any other move plays the attack after a random 0 to 3 s delay.
	/// </summary>
	private void StartMovemment()
	{
		if (!canMove)
		{
			return;
		}
		Debug.Log("DESBOSS______ StartMovemment " + currentMovemment);
		if (currentMovemment != 0 && currentMovemment != 5)
		{
			DOVirtual.DelayedCall(Random.Range(0f, 3f), StartAttack).SetUpdate(false);
			if (currentMovemment == 1)
			{
				// Move 1 also picks a random beam set and passes its index to the animator.
				BeamSet random = Extensions.GetRandom<BeamSet>(beams, null);
				currentBeamSetIndex = beams.IndexOf(random);
				enemyAnimator.SetInteger("currentBeamSetIndex", currentBeamSetIndex);
			}
		}
		else if (currentMovemment == 0)
		{
			PrepareChargeState();
		}
		else
		{
			foreach (DesertBossBodyPiece piece in pieces)
			{
				piece.StopMovemment();
			}
			CancelInvoke("OnPositionReached");
			headBody.velocity = Vector3.zero;
			// A very large mass keeps the head from being shoved during this move; PiecesOutEnd
			// restores 20.
			headBody.mass = 10000f;
			enemyAnimator.SetTrigger("PrepareAttack");
			DOVirtual.DelayedCall(0.2f, StartAttack).SetUpdate(false);
		}
	}

	private void StartAttack()
	{
		enemyAnimator.SetTrigger("attack");
		Debug.Log("DESBOSS______ StartAttackAnimation ");
	}

	public override void StartWakeAnimation()
	{
		enemyAnimator.SetTrigger("StartWakeAnimation");
		base.transform.parent = DungeonManager.Instance.transform;
		SetBossHealthBar();
	}

	/// <summary>
	/// Starts the fight. Each piece moves 1.5 times as fast as the head, and its blend factor drops
	/// along the chain: with 4 pieces the values are 0.8, 0.675, 0.55 and 0.425, so later pieces
	/// react faster.
	/// </summary>
	private void StartAttackingPlayer()
	{
		elementals = new List<DesertBossElementalBehaviour>();
		enemyState = EnemyBehaviour.EnemyState.PursuingPlayer;
		GetRoomRect();
		AllowEnemyMovement();
		StartEnemyMovemment();
		headBody = head.GetComponent<Rigidbody2D>();
		int num = 0;
		foreach (DesertBossBodyPiece piece in pieces)
		{
			piece.isActive = true;
			piece.speed = speed * 1.5f;
			piece.velocityPercent = velocityPercent - (float)num / (float)(pieces.Count * 2);
			piece.StartEmberEffect();
			num++;
		}
		OnMovemmentEnded();
	}

	/// <summary>
	/// Pins the head in place, sets every piece bouncing, clears the camera's secondary target, and
	/// schedules PiecesOutEnd 10 seconds later.
	/// </summary>
	private void PiecesOutAttack()
	{
		piecesOutEffect.Play();
		headBody.constraints = RigidbodyConstraints2D.FreezePosition;
		foreach (DesertBossBodyPiece piece in pieces)
		{
			piece.canMove = true;
			piece.StartRandomBounce();
		}
		CameraManager.Instance.SetSecondaryFollowTarget(null, 0.5f, 0f);
		Invoke("PiecesOutEnd", 10f);
	}

	/// <summary>
	/// Undoes PiecesOutAttack: the head can move again with mass 20, the pieces stop bouncing, the
	/// camera follows the head again, and the animator gets endAttack.
	/// </summary>
	private void PiecesOutEnd()
	{
		headBody.constraints = RigidbodyConstraints2D.FreezeRotation;
		headBody.mass = 20f;
		foreach (DesertBossBodyPiece piece in pieces)
		{
			piece.EndRandomBounce();
		}
		CameraManager.Instance.SetSecondaryFollowTarget(head.transform, 0.5f, 600f);
		enemyAnimator.SetTrigger("endAttack");
	}

	/// <summary>
	/// Six volleys; ThrowFireBeam counts them down.
	/// </summary>
	public void StartLavaBeamAttack()
	{
		fireBeams = 6;
		ThrowFireBeam();
	}

	/// <summary>
	/// Fires lavaNumberOfRows projectiles evenly spaced from 0 degrees, each 30 units out; 4 rows
	/// fire at 0, 90, 180 and 270. After the count drops, an odd remainder waits 0.6 s and an even
	/// one waits 1.5 s. Starting from 6, this gives the gaps 0.6, 1.5, 0.6, 1.5, 0.6, so volleys
	/// come in close pairs.
	/// </summary>
	private void ThrowFireBeam()
	{
		// Drops any pending call so two schedules never run at once.
		CancelInvoke("ThrowFireBeam");
		if (LavaAttackPosition != null)
		{
			Vector2 vector = Vector2.right;
			float num = 0f;
			float num2 = 360f / (float)lavaNumberOfRows;
			for (int i = 0; i < lavaNumberOfRows; i++)
			{
				GameObject gameObject = Object.Instantiate(desertBossProjectile, LavaAttackPosition.position + (Vector3)vector.normalized * 30f, Quaternion.identity);
				DesertBossFireProyectile component = gameObject.GetComponent<DesertBossFireProyectile>();
				component.projectileDirection = vector;
				component.projectileOwner = base.gameObject;
				component.transform.parent = base.transform;
				component.StartMove();
				num += num2;
				vector = Extensions.GetVectorFromAngle(num, false);
			}
		}
		fireBeams--;
		if (fireBeams <= 0)
		{
			EndLavaBeamAttack();
		}
		else if (fireBeams % 2 != 1)
		{
			Invoke("ThrowFireBeam", 1.5f);
		}
		else
		{
			Invoke("ThrowFireBeam", 0.6f);
		}
	}

	private void EndLavaBeamAttack()
	{
		CancelInvoke("ThrowFireBeam");
		enemyAnimator.SetTrigger("endAttack");
	}

	/// <summary>
	/// Fires a volley every 0.1 s for 5 seconds; each volley is rotated
	/// fireAttackAngleIncreaseByShot degrees from the previous one, which makes a spiral.
	/// </summary>
	public void StartSpiralFireAttack()
	{
		InvokeRepeating("ThrowFire", 0f, 0.1f);
		Invoke("EndSpiralFireAttack", 5f);
		fireSpreadAngle = 0f;
	}

	private void ThrowFire()
	{
		if (FireAttackPosition != null)
		{
			Vector2 vector = Extensions.GetVectorFromAngle(fireSpreadAngle, false);
			float num = fireSpreadAngle;
			float num2 = 360f / (float)fireAttackNumberOfRows;
			for (int i = 0; i < fireAttackNumberOfRows; i++)
			{
				GameObject gameObject = Object.Instantiate(desertBossProjectile, FireAttackPosition.position + (Vector3)vector.normalized * 30f, Quaternion.identity);
				DesertBossFireProyectile component = gameObject.GetComponent<DesertBossFireProyectile>();
				component.projectileDirection = vector;
				component.projectileOwner = base.gameObject;
				component.transform.parent = base.transform;
				component.StartMove();
				num += num2;
				vector = Extensions.GetVectorFromAngle(num, false);
			}
			// Keeps the offset below 360; for example, 354 + 6 wraps to 0.
			fireSpreadAngle = (fireSpreadAngle + fireAttackAngleIncreaseByShot) % 360f;
		}
	}

	private void EndSpiralFireAttack()
	{
		CancelInvoke("ThrowFire");
		enemyAnimator.SetTrigger("endAttack");
	}

	/// <summary>
	/// Spawns clusterNumber area effects at the cannon. Each one aims at a random point up to
	/// dispersionArea from the player and starts after a random delay of up to 0.2 s.
	/// </summary>
	public void StartLavaCanonAttack()
	{
		if (LavaCanonPosition != null)
		{
			for (int i = 0; i < clusterNumber; i++)
			{
				GameObject gameObject = Object.Instantiate(areaEffect, LavaCanonPosition.position, Quaternion.identity);
				AreaEffect component = gameObject.GetComponent<AreaEffect>();
				component.enemyToAdvise = this;
				component.transform.parent = base.transform;
				component.target = (Vector3)heroMerchantTransform.position + GetRandomCirclePoint(dispersionArea);
				component.SpawnAfterTime(Random.Range(0f, 0.2f));
				Invoke("EndLavaCanonAttack", 5f);
			}
		}
	}

	private void EndLavaCanonAttack()
	{
	}

	/// <summary>
	/// Spawns at most enemiesToSpawn and never more than maxEnemiesToSpawn alive: with 3 alive,
	/// min(5, 3) = 3 spawn; with 6 or more alive, nothing spawns.
	/// </summary>
	public void StartLavaElementalsAttack()
	{
		int num = Mathf.Min(enemiesToSpawn, maxEnemiesToSpawn - elementals.Count);
		for (int i = 0; i < num; i++)
		{
			SpawnElemental();
		}
	}

	private void DeleteAllSpawnedEnemies()
	{
		foreach (DesertBossElementalBehaviour elemental in elementals)
		{
			elemental.Die();
		}
		elementals.Clear();
	}

	/// <summary>
	/// The elemental is parented to the boss room rather than the boss, and is given this boss
	/// through SetParent.
	/// </summary>
	private void SpawnElemental()
	{
		if (ElementalAttackPosition != null)
		{
			GameObject gameObject = Object.Instantiate(elementalPrefab, ElementalAttackPosition.position, Quaternion.identity);
			gameObject.transform.parent = DungeonManager.Instance.bossRoom.transform;
			gameObject.GetComponent<Enemy>().Init(elementalPrefab.name);
			DesertBossElementalBehaviour component = gameObject.GetComponent<DesertBossElementalBehaviour>();
			component.StartTargetingPlayer();
			elementals.Add(component);
			elementals[elementals.Count - 1].SetParent(this);
		}
	}

	/// <summary>
	/// Frees a slot for the next StartLavaElementalsAttack.
	/// </summary>
	public void OnSpawnedElementalDeath(DesertBossElementalBehaviour elemental)
	{
		elementals.Remove(elemental);
	}

	private void EndLavaElementalsAttack()
	{
	}

	/// <summary>
	/// Picks the steering for this step in priority order: charge aim or charge, then a hold during
	/// move 5 (velocity left untouched), then the enraged chase, then wandering. When the boss
	/// cannot move, is dead, or is not pursuing, the head's velocity is zeroed.
	/// </summary>
	public override void ChooseAndApplyAction()
	{
		if (canMove && isAlive && enemyState == EnemyBehaviour.EnemyState.PursuingPlayer)
		{
			if (currentMovemment == 0 && isPreparingCharge)
			{
				if (chargePrepared && chargePreparedAnimation)
				{
					ChargeMovemment();
				}
				else
				{
					ChargePrepareMovement();
				}
			}
			else
			{
				if (currentMovemment == 5)
				{
					return;
				}
				if (moody)
				{
					MoodyMovemment();
				}
				else
				{
					RandomMovemment();
				}
			}
		}
		else
		{
			headBody.velocity = Vector2.zero;
		}
	}

	/// <summary>
	/// Blends toward full speed straight at the player; from rest, the first step gives 0.2 × 240 =
	/// 48 units/s.
	/// </summary>
	private void MoodyMovemment()
	{
		Vector2 vector = (heroMerchantTransform.position - head.transform.position).normalized;
		LookToVelocity();
		headBody.velocity = headBody.velocity * velocityPercent + (1f - velocityPercent) * (vector * speed);
	}

	/// <summary>
	/// Turns the heading 2.5 degrees per step toward the target: it turns negatively when the angle
	/// from the heading to the target exceeds 180 degrees, and positively otherwise. Getting within
	/// 40 units picks a new waypoint at once.
	/// </summary>
	private void RandomMovemment()
	{
		LookToVelocity();
		angle += angleIncrement * (float)((!(Extensions.GetAngleFromVector(Extensions.GetVectorFromAngle(angle, false), target - head.transform.position) > 180f)) ? 1 : (-1));
		headBody.velocity = headBody.velocity * velocityPercent + (1f - velocityPercent) * (Vector2)(Extensions.GetVectorFromAngle(angle, false).normalized * speed);
		if (Vector2.Distance(head.transform.position, target) <= 40f)
		{
			OnPositionReached();
		}
	}

	/// <summary>
	/// Aims the charge. It turns the heading toward the player 2.5 degrees per step (3.75 with no
	/// pieces left) at 65% speed, and stops dead if a level boundary is within 200 units ahead. The
	/// charge triggers once the heading is within 10 degrees of the player's bearing.
	/// </summary>
	private void ChargePrepareMovement()
	{
		LookToDirection(Extensions.GetVectorFromAngle(angle, false));
		float angleFromVector = Extensions.GetAngleFromVector(Vector3.right, HeroMerchant.Instance.transform.position - head.transform.position);
		// Turns negative when the heading is past the bearing, with handling across the 0/360
		// seam: heading 10 with bearing 350 turns negative, and heading 350 with bearing 20 turns
		// positive.
		float num = ((angle >= angleFromVector || (angle < 90f && angleFromVector > 270f)) && !(angle > 270f && angleFromVector < 90f)) ? (-1) : 1;
		Debug.Log("incremmentAngle: " + num);
		angle += angleIncrement * ((pieces.Count != 0) ? 1f : 1.5f) * num;
		// Keeps the heading in [0,360); for example, -2.5 becomes 357.5.
		if (angle < 0f)
		{
			angle += 360f;
		}
		angle %= 360f;
		headBody.velocity = headBody.velocity * velocityPercent + (1f - velocityPercent) * (Vector2)(Extensions.GetVectorFromAngle(angle, false).normalized * speed * 0.65f);
		if ((bool)Physics2D.Raycast(headBody.transform.position, Extensions.GetVectorFromAngle(angle, false), 200f, 1 << LayerMask.NameToLayer("LevelBoundary")).collider)
		{
			headBody.velocity = Vector3.zero;
		}
		Debug.DrawLine(head.transform.position, head.transform.position + Extensions.GetVectorFromAngle(angle, false).normalized * speed, Color.yellow);
		Debug.DrawLine(head.transform.position, head.transform.position + (HeroMerchant.Instance.transform.position - head.transform.position), Color.cyan);
		// The difference is taken without wrapping, so a heading of 358 against a bearing of 2
		// does not count as aligned.
		if (Mathf.Abs(angleFromVector - angle) < 10f)
		{
			timeSinceStartCharging = Time.realtimeSinceStartup;
			enemyAnimator.SetTrigger("charge");
			chargePrepared = true;
			ParticleSystem[] componentsInChildren = TrailParticles.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem particleSystem in componentsInChildren)
			{
				particleSystem.Play();
			}
		}
	}

	/// <summary>
	/// Set by the charge animation; ChargeMovemment runs only after both this flag and
	/// chargePrepared are set.
	/// </summary>
	public void ChargePrepared()
	{
		chargePreparedAnimation = true;
	}

	/// <summary>
	/// Drives the head along the fixed heading toward 5 times speed (1200 units/s), clamped inside
	/// bossRect. The charge ends when a boundary lies within 160 units along the velocity, or after
	/// 4 real seconds.
	/// </summary>
	private void ChargeMovemment()
	{
		headBodyCollider.enabled = true;
		Vector3 vectorFromAngle = Extensions.GetVectorFromAngle(angle, false);
		Vector2 vector = vectorFromAngle.normalized;
		headBody.velocity = headBody.velocity * chargeVelocityPercent + (1f - chargeVelocityPercent) * (vector * speed * 5f);
		TrailParticles.eulerAngles = Vector3.forward * angle;
		foreach (DesertBossBodyPiece piece in pieces)
		{
			piece.StartChargeAttack();
		}
		headBody.position = new Vector3(Mathf.Clamp(headBody.position.x, bossRect.xMin, bossRect.xMax), Mathf.Clamp(headBody.position.y, bossRect.yMin, bossRect.yMax), 0f);
		LayerMask layerMask = 1 << LayerMask.NameToLayer("LevelBoundary");
		RaycastHit2D raycastHit2D = Physics2D.Raycast(head.transform.position, headBody.velocity.normalized, 160f, layerMask);
		if ((bool)raycastHit2D.collider || Time.realtimeSinceStartup - timeSinceStartCharging > 4f)
		{
			EndChargeMovement();
		}
	}

	public void EndChargeMovement()
	{
		// Acts only during a prepared charge; because the flags are reset below, any later calls
		// do nothing.
		if (!(currentMovemment != 0) && chargePrepared && chargePreparedAnimation)
		{
			RumbleCamera();
			GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("najaAttackVibrationIntensity"), Constants.GetFloat("najaAttackVibrationDuration"), false);
			foreach (DesertBossBodyPiece piece in pieces)
			{
				piece.EndChargeAttack();
			}
			enemyAnimator.SetTrigger("endCharge");
			// Idle makes ChooseAndApplyAction hold the head still until something sets pursuit
			// again.
			enemyState = EnemyBehaviour.EnemyState.Idle;
			chargePrepared = false;
			isPreparingCharge = false;
			chargePreparedAnimation = false;
			headBodyCollider.enabled = false;
			ParticleSystem[] componentsInChildren = TrailParticles.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem particleSystem in componentsInChildren)
			{
				particleSystem.Stop();
			}
			OnPositionReached();
		}
	}

	/// <summary>
	/// Stops the head and arms the collider; the target is set to the player's position at this
	/// moment.
	/// </summary>
	private void PrepareChargeState()
	{
		headBody.velocity = Vector3.zero;
		isPreparingCharge = true;
		headBodyCollider.enabled = true;
		enemyAnimator.SetTrigger("prepareCharge");
		CancelInvoke("OnPositionReached");
		target = heroMerchantTransform.position;
	}

	/// <summary>
	/// Picks the next wander waypoint. The body direction (head minus first piece, or velocity with
	/// no pieces) is jittered by up to the nearest ref point's angle, then snapped to the closest
	/// of that point's allowed directions. If the point lists no directions, the heading becomes 0.
	/// The method reschedules itself after 1 to 4 seconds, since the integer Random.Range excludes
	/// its maximum.
	/// </summary>
	private void OnPositionReached()
	{
		if (!canMove || !isAlive)
		{
			return;
		}
		CancelInvoke("OnPositionReached");
		DesertBossRefPoint closestRefPoint = GetClosestRefPoint();
		Vector3 vector = ((pieces.Count <= 0) ? ((Vector3)headBody.velocity) : (head.transform.position - pieces[0].transform.position));
		vector = Extensions.GetVectorFromAngle(Extensions.GetAngleFromVector(Vector3.right, vector) + Random.Range(0f - closestRefPoint.angle, closestRefPoint.angle), false);
		float num = 0f;
		float num2 = float.MaxValue;
		foreach (float availableDirection in closestRefPoint.availableDirections)
		{
			float num3 = availableDirection;
			Vector3 vectorFromAngle = Extensions.GetVectorFromAngle(num3, false);
			float num4 = Extensions.GetAngleFromVector(vectorFromAngle, vector);
			// Folds the difference into 0 to 180 degrees, so 270 counts as 90.
			if (num4 > 180f)
			{
				num4 = 360f - num4;
			}
			if (num4 < num2)
			{
				num2 = num4;
				num = num3;
			}
		}
		angle = num;
		Vector3 vector2 = Extensions.GetVectorFromAngle(angle, false) * 100f + (Vector3)Random.insideUnitCircle * 20f;
		Transform transform = DungeonManager.Instance.bossRoom.transform;
		// Waypoint: halfway between the ref point's world position and the head, plus 100 units
		// along the chosen heading and up to 20 units of random offset.
		target = ((float)Yoffset * Vector3.up + transform.position + closestRefPoint.position) * 0.5f + head.transform.position * 0.5f + vector2;
		RaycastHit2D raycastHit2D = Physics2D.Raycast(base.transform.position, target - base.transform.position, Vector3.Distance(target, base.transform.position), 1 << LayerMask.NameToLayer("LevelBoundary"));
		if ((bool)raycastHit2D.collider)
		{
			// When a boundary lies in the way, the waypoint is pulled back to 30 units short of
			// the hit point.
			target = (Vector3)raycastHit2D.point - base.transform.position;
			target = base.transform.position + target.normalized * (target.magnitude - 30f);
		}
		Invoke("OnPositionReached", Random.Range(1, 5));
	}

	/// <summary>
	/// Linear scan over the ref points, placed in world space as room position plus Yoffset up plus
	/// their own position. Ties keep the first point found.
	/// </summary>
	private DesertBossRefPoint GetClosestRefPoint()
	{
		float num = float.MaxValue;
		DesertBossRefPoint result = null;
		Transform transform = DungeonManager.Instance.bossRoom.transform;
		foreach (DesertBossRefPoint refPoint in refPoints)
		{
			Vector3 vector = (float)Yoffset * Vector3.up + transform.position + refPoint.position;
			float num2 = Vector3.Distance(head.transform.position, vector);
			if (num2 < num)
			{
				num = num2;
				result = refPoint;
			}
		}
		closestPoint = result;
		return result;
	}

	/// <summary>
	/// Enters pursuit and requests the first waypoint, which starts the self-rescheduling wander.
	/// </summary>
	public void StartEnemyMovemment()
	{
		enemyState = EnemyBehaviour.EnemyState.PursuingPlayer;
		StartTargetingPlayer();
		OnPositionReached();
	}

	/// <summary>
	/// Cancels the wander schedule, goes idle and halts the head.
	/// </summary>
	public void StopEnemyMovemmen()
	{
		CancelInvoke("OnPositionReached");
		enemyState = EnemyBehaviour.EnemyState.Idle;
		headBody.velocity = Vector2.zero;
	}

	/// <summary>
	/// Tweens the head's z rotation toward the direction over 1 s, and pushes the current facing to
	/// the animator on every tween update.
	/// </summary>
	private void LookToDirection(Vector3 _direction)
	{
		head.transform.DORotate(Vector3.forward * Extensions.GetAngleFromVector(Vector3.right, _direction), 1f).OnUpdate(delegate
		{
			direction = Extensions.GetVectorFromAngle(head.transform.eulerAngles.z, false);
			enemyAnimator.SetFloat("DirectionX", direction.x);
			enemyAnimator.SetFloat("DirectionY", direction.y);
		});
	}

	private void LookToVelocity()
	{
		head.transform.DORotate(Vector3.forward * Extensions.GetAngleFromVector(Vector3.right, headBody.velocity), 1f).OnUpdate(delegate
		{
			direction = Extensions.GetVectorFromAngle(head.transform.eulerAngles.z, false);
			enemyAnimator.SetFloat("DirectionX", direction.x);
			enemyAnimator.SetFloat("DirectionY", direction.y);
		});
	}

	/// <summary>
	/// The isAlive guard lets this run only once. Besides effects and UI locks, it stops movement,
	/// makes the head kinematic and releases the camera.
	/// </summary>
	protected override void OnDeath()
	{
		if (!isAlive)
		{
			return;
		}
		VibrateOnNajaDeath();
		GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("bossKilledEffectTimeScale"), Constants.GetFloat("bossKilledEffectDuration"), true);
		MasterAudio.PlaySound("boss_kill_stinger");
		GUIManager.Instance.Flash(Color.white, 0.25f);
		GUIManager.Instance.PreventPanelChange();
		GUIManager.Instance.canOpenPause = false;
		enemyAnimator.speed = 1f;
		isAlive = false;
		StopEnemyMovemmen();
		headBody.isKinematic = true;
		enemyAnimator.SetTrigger("Death");
		HeroMerchant.Instance.canUsePendant = false;
		PlaylistManager.Instance.FadeOutAllMusic(0.5f);
		head.transform.DOKill(false);
		head.transform.eulerAngles = Vector3.zero;
		CameraManager.Instance.StopFollowingTarget();
		CameraManager.Instance.SetFollowTarget(null);
		float num = 0.25f;
		FadeWhite(0.6f);
		// After 0.125 s, if the head is within 100 units of the room centre, the boss root is
		// moved 100 units past the centre on the far side from the head. For example, with the
		// centre at (0,0) and the head at (30,0), the root moves to (-100,0). Items drop at the
		// head afterwards.
		DOVirtual.DelayedCall(num * 0.5f, delegate
		{
			Vector3 vector = DungeonManager.Instance.bossRoom.transform.position + (float)DungeonManager.Instance.bossRoom.YOffset * Vector3.up;
			Debug.DrawLine(vector, vector + Vector3.right * 40f, Color.green, 20f);
			Vector3 vector2 = head.transform.position;
			if (Vector2.Distance(vector, vector2) < 100f)
			{
				base.transform.position = (vector - vector2).normalized * 100f + vector;
			}
			DropDesertBossItemsOnDeath();
		}).SetUpdate(false);
		HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
		HeroMerchant.Instance.heroMerchantController.ForbidMovement();
		GUIManager.Instance.PreventPanelChange();
		HeroStatistics.Instance.RegisterNajaDeath();
		Platform.Achievements.UnlockAchievement("DEFEAT_DESERT_BOSS");
		// The stat is only increased when its value is exactly 2.
		if (HeroMerchant.Instance.heroMerchantInventory.GetWeaponSetWeapon(HeroMerchant.Instance.heroMerchantInventory.GetEquippedWeaponSet()).weaponMaster.name == "Broom Spear" && Platform.Achievements.GetStatValue("BOSSES_KILLED_BROOM") == 2f)
		{
			Platform.Achievements.AddToStatValue("BOSSES_KILLED_BROOM", 1f);
		}
	}

	/// <summary>
	/// Drops each configured item drop at the head and registers the drops with the room when there
	/// is one. A quest item is added if an active quest targets this object's name.
	/// </summary>
	public void DropDesertBossItemsOnDeath()
	{
		foreach (ItemDrop itemDrop in enemy.itemDrops)
		{
			List<ItemStack> list = itemDrop.DropItem(head.transform.position, enemy.dropRadius, itemDrop.minDropRate, null);
			if ((bool)enemy.enemyRoom)
			{
				enemy.enemyRoom.AddDropItems(list);
			}
		}
		ActiveQuest activeQuest = HeroMerchant.Instance.activeQuests.Find((ActiveQuest x) => x.quest.target == base.name);
		if (activeQuest != null)
		{
			ItemMaster itemByName = ItemDatabase.GetItemByName(activeQuest.quest.killQuestTarget);
			ItemStack itemStack = ItemStack.Create(itemByName, 1);
			itemStack.Drop(head.transform.position, 30f, null);
		}
	}

	/// <summary>
	/// Hands the camera to the player with the head as a secondary target and starts the fight. The
	/// pieces become damageable while the head stays invincible.
	/// </summary>
	public void OnEndedBossStartAnimation()
	{
		CameraManager.Instance.followTarget = HeroMerchant.Instance.gameObject;
		CameraManager.Instance.SetSecondaryFollowTarget(head.transform, 0.5f, 600f);
		GUIManager.Instance.canOpenPause = true;
		EndedBossStartAnimation();
		headBody.constraints = RigidbodyConstraints2D.FreezeRotation;
		StartAttackingPlayer();
		foreach (DesertBossBodyPiece piece in pieces)
		{
			piece.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
			piece.Initialize();
			piece.enemy.enemyStats.Invencible = false;
		}
		enemy.enemyStats.Invencible = true;
		GUIManager.Instance.AllowPanelChange();
	}

	public void OnEndedBossDieAnimation()
	{
		GUIManager.Instance.canOpenPause = true;
		EndedBossDieAnimation();
	}

	/// <summary>
	/// The rect is centred on the room in x and shifted 180 units up in y, then inset by roomOffset
	/// on every side. For a room at (0,0) sized 800×600, x spans -360..360 and y spans -80..440.
	/// </summary>
	private void GetRoomRect()
	{
		bossRect = new Rect(DungeonManager.Instance.bossRoom.transform.position.x - DungeonManager.Instance.bossRoom.size.x / 2f, DungeonManager.Instance.bossRoom.transform.position.y + 180f - DungeonManager.Instance.bossRoom.size.y / 2f, DungeonManager.Instance.bossRoom.size.x, DungeonManager.Instance.bossRoom.size.y);
		bossRect.position += new Vector2(roomOffset, roomOffset);
		bossRect.size += -new Vector2(roomOffset * 2f, roomOffset * 2f);
	}

	private Vector3 GetRandomCirclePoint(float radius)
	{
		Vector3 result = Vector3.zero;
		float num = Random.Range(0, 360);
		result = new Vector3(Mathf.Cos(num), Mathf.Sin(num)) * Random.Range(0f, radius);
		return result;
	}

	/// <summary>
	/// Sums the health across the head and all pieces. A value of -1 means "use the stored health";
	/// otherwise the passed value, clamped at 0, replaces the stored one. For example, with the
	/// head at 100 and pieces at 50 and 40, a report of 30 from the second piece shows 100 + 30 +
	/// 50 = 180.
	/// </summary>
	public void OnPieceValueChanged(float _currentHealth = -1f, float currentPieceHealth = -1f, DesertBossBodyPiece desertBossBodyPiece = null)
	{
		float num = 0f;
		num = ((!(_currentHealth != -1f)) ? enemy.enemyStats.CurrentHealth : Mathf.Max(0f, _currentHealth));
		if (currentPieceHealth != -1f)
		{
			num += Mathf.Max(0f, currentPieceHealth);
		}
		foreach (DesertBossBodyPiece piece in pieces)
		{
			if (piece != desertBossBodyPiece)
			{
				num += piece.enemy.enemyStats.CurrentHealth;
			}
		}
		HUDManager.Instance.SetBossHealth(num);
	}

	/// <summary>
	/// The maximum is the head's maximum plus every piece's maximum, and the bar starts full.
	/// </summary>
	public override void SetBossHealthBar()
	{
		float num = enemy.enemyStats.maxHealth;
		foreach (DesertBossBodyPiece piece in pieces)
		{
			num += piece.enemy.enemyStats.maxHealth;
		}
		HUDManager.Instance.SetMaxBossHealth(num);
		HUDManager.Instance.SetBossHealth(num);
	}

	public override void UpdateBossHealtBar(float _currentHealth)
	{
		OnPieceValueChanged(_currentHealth);
	}

	/// <summary>
	/// Ignores pieces no longer in the list. It relinks the chain so the next piece follows
	/// whatever the removed piece followed: a new first piece takes the transform target and drops
	/// its piece target. It also removes the piece's attack from the pool.
	/// </summary>
	public void OnPieceDestroyed(DesertBossBodyPiece piece)
	{
		int num = pieces.IndexOf(piece);
		if (num == -1)
		{
			return;
		}
		piece.enemy.enemyStats.OnHealthChanged -= UpdateBossHealtBar;
		if (num + 1 <= pieces.Count - 1)
		{
			if (num == 0)
			{
				pieces[num + 1].targetTransform = piece.targetTransform;
				pieces[num + 1].target = null;
			}
			else
			{
				pieces[num + 1].target = piece.target;
			}
		}
		if (attacks.Count > 0)
		{
			attacks.Remove((int)piece.attack);
		}
		pieces.RemoveAt(num);
		switch (piece.attack)
		{
		case DesertBossAttacks.Circle:
			enemyAnimator.SetTrigger("CirclePieceDeath");
			break;
		case DesertBossAttacks.Rombus:
			enemyAnimator.SetTrigger("RombusPieceDeath");
			break;
		case DesertBossAttacks.Square:
			enemyAnimator.SetTrigger("SquarePieceDeath");
			break;
		case DesertBossAttacks.Triangle:
			enemyAnimator.SetTrigger("TrianglePieceDeath");
			break;
		}
		GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("najaAttackVibrationIntensity"), Constants.GetFloat("najaAttackVibrationDuration"), false);
		// If the destroyed piece's attack was running, the move is reset and a new one is picked
		// after 1.5 s.
		if (currentMovemment == (int)piece.attack)
		{
			enemyAnimator.SetTrigger("ResetPieces");
			Invoke("OnMovemmentEnded", 1.5f);
		}
		// Only the last piece's loss makes the head damageable and removes move 5.
		if (pieces.Count == 0)
		{
			enemy.enemyStats.Invencible = false;
			attacks.Remove(5);
		}
		else
		{
			enemy.enemyStats.Invencible = true;
		}
		headBodyCollider.enabled = true;
		// Starts a 6 second enrage; EndModdyEffect or a hit on the player ends it.
		moody = true;
		moodyEffect.Play();
		Invoke("EndModdyEffect", 6f);
	}

	/// <summary>
	/// Ignores anything but an unshielded, living player. An enraged head knocks the player back
	/// and leaves its enrage on contact, even before the check on its own life.
	/// </summary>
	public override void AttackHit(GameObject other)
	{
		if (!(other.tag == "Player") || HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(base.gameObject) || HeroMerchant.Instance.heroMerchantStats.isDead)
		{
			return;
		}
		if (moody)
		{
			PushPlayerBackwards(500f);
			moody = false;
			headBodyCollider.enabled = false;
			moodyEffect.Stop();
		}
		if (!enemy.enemyStats.isAlive)
		{
			return;
		}
		if ((bool)effectOnAttack && (bool)HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat)
		{
			MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats);
		}
		HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, "Naja", HeroMerchant.DamageType.Normal);
	}

	public void OnCirclePieceExplode()
	{
		OnPieceExplode(4);
	}

	public void OnRombusPieceExplode()
	{
		OnPieceExplode(1);
	}

	public void OnSquarePieceExplode()
	{
		OnPieceExplode(2);
	}

	public void OnTrianglePieceExplode()
	{
		OnPieceExplode(3);
	}

	/// <summary>
	/// Keys are the DesertBossAttacks values, so Circle is 4 and Rombus is 1; this fires that
	/// piece's death event.
	/// </summary>
	private void OnPieceExplode(int index)
	{
		if (indexToPiece[index] != null)
		{
			indexToPiece[index].enemy.enemyStats.OnDeath.Invoke();
		}
	}

	private void EndModdyEffect()
	{
		// Clears any other pending calls, such as those stacked by several pieces dying within 6
		// seconds.
		CancelInvoke("EndModdyEffect");
		moodyEffect.Stop();
		headBodyCollider.enabled = false;
		moody = false;
	}

	public void VibrateOnNajaAwake()
	{
		// Intensity and duration are read from Constants by key; the other vibrate methods follow
		// the same pattern.
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("najaAppearVibrationIntensity"), Constants.GetFloat("najaAppearVibrationDuration"));
	}

	public void VibrateOnNajaDeath()
	{
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("najaDeathVibrationIntensity"), Constants.GetFloat("najaDeathVibrationDuration"));
	}

	public void VibrateOnNajaDeathHit()
	{
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("najaDeathHitVibrationIntensity"), Constants.GetFloat("najaDeathHitVibrationDuration"));
	}

	public void VibrateOnNajaAttack()
	{
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("najaAttackVibrationIntensity"), Constants.GetFloat("najaAttackVibrationDuration"));
	}

	/// <summary>
	/// Editor view: the waypoint in red, each ref point in cyan except the closest, and each
	/// allowed direction as a green 15 unit line. It falls back to the parent transform when there
	/// is no DungeonManager.
	/// </summary>
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(target, 5f);
		Transform obj = ((bool)DungeonManager.Instance ? DungeonManager.Instance.bossRoom.transform : base.transform.parent);
		foreach (DesertBossRefPoint refPoint in refPoints)
		{
			Vector3 vector = (float)Yoffset * Vector3.up + obj.position + refPoint.position;
			Gizmos.color = Color.cyan;
			if (closestPoint != refPoint)
			{
				Gizmos.DrawSphere(vector, 5f);
			}
			Gizmos.color = Color.green;
			foreach (float availableDirection in refPoint.availableDirections)
			{
				float num = availableDirection;
				Gizmos.DrawLine(vector, vector + new Vector3(Mathf.Cos(Mathf.Deg2Rad * num), Mathf.Sin(Mathf.Deg2Rad * num)) * 15f);
			}
		}
	}

	/// <summary>
	/// These values double as the indices in the attacks pool and the animator's move integer.
	/// </summary>
	public enum DesertBossAttacks
	{
		Head = 0,
		Rombus = 1,
		Square = 2,
		Triangle = 3,
		Circle = 4,
		All = 5
	}
}
