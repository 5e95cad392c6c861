/*
 * An enemy that follows the hero between rooms. In transit it is hidden, parented to the dungeon
 * manager and flown at 50 units/s toward the current room's center. It enters once a ±24 box
 * around it sits inside the floor, and only rooms that are not boss, secret or healing rooms and
 * hold no notes qualify. Inside it targets an active chest, then a random dropped item, then the
 * hero. Within attackRadius its attack grows attackBox tenfold and back, destroying chests and
 * items it touches. Drop-list changes pick a new target, and room exit sends it back into transit.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class Wanderer : EnemyBehaviour
{
	private float checkRoomRadius = 24f;

	[HideInInspector]
	public Transform target;

	public float attackRadius;

	public BoxCollider2D attackBox;

	public Rigidbody2D body;

	public bool isMovingThoughtRooms;

	private ItemStack targetItem;

	private bool isTargetItem;

	public ParticleSystem chestDestruction;

	public ParticleSystem itemDestruction;

	public override void Init()
	{
		base.Init();
		body = GetComponent<Rigidbody2D>();
		enemy.enemyStats.Invencible = true;
	}

	private void Start()
	{
		// Puts it at a random point within a 100-unit circle around the hero, so it can still land
		// close.
		if (Vector3.Distance(base.transform.position, HeroMerchant.Instance.transform.position) < 100f)
		{
			base.transform.position = HeroMerchant.Instance.transform.position + (Vector3)Random.insideUnitCircle * 100f;
		}
	}

	private void OnEnable()
	{
		enemyState = EnemyState.Idle;
	}

	private void OnDestroy()
	{
		if ((bool)enemy.enemyRoom)
		{
			enemy.enemyRoom.OnDropListChanged -= OnItemDroppedInRoom;
		}
	}

	public override void ChooseAndApplyAction()
	{
		if (!isMovingThoughtRooms)
		{
			// Holds still while it can't move or an attack is running.
			if (!canMove || enemyState == EnemyState.Attacking)
			{
				body.velocity = Vector2.zero;
				return;
			}
			// A targeted item that was picked up or disabled forces a new choice.
			if (target == null || (isTargetItem && !targetItem.isActiveAndEnabled))
			{
				ChooseTarget();
			}
			if (target != null && Vector2.Distance(target.position, base.transform.position) < attackRadius)
			{
				LookAtTarget();
				AttackPlayer();
			}
			else
			{
				MoveEnemy();
			}
			return;
		}
		body.velocity = (DungeonManager.Instance.currentDungeonRoom.transform.position - base.transform.position).normalized * 50f;
		CrazyPeteNotes componentInChildren = DungeonManager.Instance.currentDungeonRoom.GetComponentInChildren<CrazyPeteNotes>();
		// Both corners (+24,+24) and (-24,-24) must lie inside the floor; for a room at (0,0) with
		// a 320x180 floor, the point (140,0) gives x 164 and keeps flying, while (130,0) enters.
		if (!(DungeonManager.Instance.currentDungeonRoom is DungeonBossRoom) && PointIsValid(base.transform.position + Vector3.one * checkRoomRadius) && PointIsValid(base.transform.position + Vector3.one * (0f - checkRoomRadius)) && !DungeonManager.Instance.currentDungeonRoom.isSecret && DungeonManager.Instance.currentDungeonRoom != DungeonManager.Instance.healingDungeonRoom && componentInChildren == null)
		{
			EnterCurrentRoom();
		}
	}

	private bool PointIsValid(Vector3 position)
	{
		DungeonRoom currentDungeonRoom = DungeonManager.Instance.currentDungeonRoom;
		// Strict comparisons, so a point on the floor's edge doesn't count as inside.
		return position.x > currentDungeonRoom.transform.position.x - currentDungeonRoom.roomFloorWidth * 0.5f && position.x < currentDungeonRoom.transform.position.x + currentDungeonRoom.roomFloorWidth * 0.5f && position.y > currentDungeonRoom.transform.position.y - currentDungeonRoom.roomFloorHeight * 0.5f && position.y < currentDungeonRoom.transform.position.y + currentDungeonRoom.roomFloorHeight * 0.5f;
	}

	public void EnterCurrentRoom()
	{
		base.transform.SetParent(DungeonManager.Instance.currentDungeonRoom.transform);
		EnemyRoom_OnRoomEnter();
	}

	public override void EnemyRoom_OnRoomEnter()
	{
		CrazyPeteNotes componentInChildren = DungeonManager.Instance.currentDungeonRoom.GetComponentInChildren<CrazyPeteNotes>();
		// A healing room or one holding notes leaves every field as it was.
		if (DungeonManager.Instance.currentDungeonRoom == DungeonManager.Instance.healingDungeonRoom || componentInChildren != null)
		{
			return;
		}
		if (Vector3.Distance(base.transform.position, HeroMerchant.Instance.transform.position) < 100f)
		{
			base.transform.position = HeroMerchant.Instance.transform.position + (Vector3)Random.insideUnitCircle * 100f;
		}
		target = null;
		// Faces the hero on appearing.
		base.transform.localScale = new Vector3(Mathf.Sign(heroMerchantTransform.position.x - base.transform.position.x), 1f, 1f);
		GUIManager.Instance.DisableCurrentPanel();
		enemyAnimator.SetTrigger("Appear");
		// The exit handler moves from the previous room to the new one; enemyRoom must still be
		// the old room here.
		if ((bool)enemy.enemyRoom)
		{
			enemy.enemyRoom.OnRoomExit -= OnPlayerLeaveRoom;
		}
		enemy.enemyRoom = DungeonManager.Instance.currentDungeonRoom;
		enemy.enemyRoom.OnDropListChanged += OnItemDroppedInRoom;
		enemy.enemyRoom.OnRoomExit += OnPlayerLeaveRoom;
		enemy.enemySprite.enabled = true;
		isMovingThoughtRooms = false;
		base.gameObject.layer = LayerMask.NameToLayer("FlyingEnemy");
		ChooseTarget();
	}

	public void VibrateFromWandererAwakeAnimation()
	{
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("wandererAppearVibrationIntensity"), Constants.GetFloat("wandererAppearVibrationDuration"));
	}

	public void StartVibrationFromWandererAnimation()
	{
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("wandererAppearVibrationIntensity"), 2f);
	}

	public void StopVibrationFromWandererAnimation()
	{
		HeroMerchant.Instance.heroMerchantController.StopVibration();
	}

	public override void OnEnemyDestroyed()
	{
		base.OnEnemyDestroyed();
		enemy.enemyRoom.OnRoomExit -= OnPlayerLeaveRoom;
	}

	public void OnItemDroppedInRoom(List<ItemStack> itemsInRoom)
	{
		ChooseTarget();
	}

	public override void OnPlayerLeaveRoom()
	{
		enemy.enemySprite.enabled = false;
		isMovingThoughtRooms = true;
		base.transform.SetParent(DungeonManager.Instance.transform);
		base.gameObject.layer = LayerMask.NameToLayer("TransparentFX");
		// One that appears in a room it keeps out of (Crazy Pete's notes) has entered no room yet.
		if ((bool)enemy.enemyRoom)
		{
			enemy.enemyRoom.OnDropListChanged -= OnItemDroppedInRoom;
		}
		base.OnPlayerLeaveRoom();
	}

	public void DoScreenShake()
	{
		CameraManager.Instance.Rumble(Constants.GetFloat("wandererShakeTime"), Constants.GetFloat("wandererShakeForce"), Vector3.right * base.transform.localScale.x);
	}

	public override void AttackPlayer()
	{
		body.velocity = Vector2.zero;
		enemyState = EnemyState.Attacking;
		enemyAnimator.SetTrigger("Attack");
		Vector2 originalSize = attackBox.size;
		float sizeMultiplier = 1f;
		// The multiplier goes from 1 to 10 over 0.5 s and back to 1 over another 0.5 s; a 10x10
		// box peaks at 100x100.
		DOTween.To(() => sizeMultiplier, delegate(float size)
		{
			sizeMultiplier = size;
			attackBox.size = originalSize * size;
		}, 10f, 0.5f).OnComplete(delegate
		{
			HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("wandererAttackVibrationIntensity"), Constants.GetFloat("wandererAttackVibrationDuration"));
			DOTween.To(() => sizeMultiplier, delegate(float size)
			{
				sizeMultiplier = size;
				attackBox.size = originalSize * size;
			}, 1f, 0.5f);
		});
	}

	/// <summary>
	/// Back to Idle with no target, so the next action picks a new one.
	/// </summary>
	private void FinishAttack()
	{
		enemyState = EnemyState.Idle;
		target = null;
	}

	public override void MoveEnemy()
	{
		// For example, speed 5 means 50 units per second straight at the target.
		body.velocity = (target.position - base.transform.position).normalized * enemy.enemyStats.speed * 10f;
		LookAtTarget();
	}

	private void LookAtTarget()
	{
		// With no target it faces along its current velocity, and a positive y sets "IsUp".
		Vector2 vector = body.velocity;
		if (target != null)
		{
			vector = target.position - base.transform.position;
		}
		base.transform.localScale = new Vector3(Mathf.Sign(vector.x), 1f, 1f);
		bool value = vector.normalized.y > 0f;
		enemyAnimator.SetBool("IsUp", value);
	}

	private void ChooseTarget()
	{
		target = null;
		// Every active chest overwrites target, so the last one in the list wins.
		foreach (Chest roomChest in enemy.enemyRoom.roomChests)
		{
			if (roomChest.gameObject.activeInHierarchy)
			{
				target = roomChest.transform;
				isTargetItem = false;
			}
		}
		if (target == null && enemy.enemyRoom != null)
		{
			targetItem = enemy.enemyRoom.GetDropList().GetRandom();
			if (targetItem != null)
			{
				isTargetItem = true;
				target = targetItem.transform;
			}
		}
		// With no chest and no item, it falls back to the hero.
		if (target == null)
		{
			target = heroMerchantTransform;
			isTargetItem = false;
		}
	}

	public override void AttackHit(GameObject other)
	{
		// Hits do nothing while it is in transit.
		if (!isMovingThoughtRooms)
		{
			if (targetPlayer)
			{
				base.AttackHit(other);
			}
			Chest component = other.GetComponent<Chest>();
			if (component != null)
			{
				// Taking the chest out of the room list keeps ChooseTarget from picking it again;
				// the burst is parented to the room.
				enemy.enemyRoom.roomChests.Remove(component);
				GameObject gameObject = Object.Instantiate(chestDestruction.gameObject, enemy.enemyRoom.transform);
				gameObject.transform.position = component.transform.position;
				gameObject.GetComponent<ParticleSystem>().Play();
				Object.Destroy(other.gameObject);
			}
			ItemStack component2 = other.GetComponent<ItemStack>();
			if (component2 != null)
			{
				GameObject gameObject2 = Object.Instantiate(itemDestruction.gameObject, enemy.enemyRoom.transform);
				gameObject2.transform.position = component2.transform.position;
				gameObject2.GetComponent<ParticleSystem>().Play();
				Object.Destroy(component2.gameObject);
			}
		}
	}

	public void PlayAwakeWandererSound()
	{
		MasterAudio.PlaySound("dungeon_wanderer_appears");
	}

	public void PlayAttackWandererSound()
	{
		MasterAudio.PlaySound("dungeon_wanderer_attack");
	}
}
