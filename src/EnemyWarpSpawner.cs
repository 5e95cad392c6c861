/*
 * Spawns enemies one at a time from a warp point while the player is in its room, and caps both
 * how many are alive at once and how many it spawns in total. The room's culture picks which name
 * list supplies the random enemy names. Update counts a cooldown down and spawns once it has
 * expired and fewer than maxConcurrentEnemies tracked enemies remain. Each spawned enemy's death
 * event prunes the tracked list. When the budget reaches zero or no name list exists, the spawner
 * disappears and stops the room's particle systems; Enable brings it back with a full budget.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class EnemyWarpSpawner : MonoBehaviour {

    public List<string> golemSpawnNamesPack;
    public List<string> forestSpawnNamesPack;
    public List<string> desertSpawnNamesPack;
    public List<string> techSpawnNamesPack;
    public List<string> unknownSpawnNamesPack;

	private List<Enemy> spawnPack;
	private List<string> spawnNamesPack;

	public bool isActive = true;
	public int enemiesToSpawn;
	/// <summary>
	/// A value of -1 means not yet set, and Start then copies enemiesToSpawn into it. Only positive
	/// counts are decremented, so a negative enemiesToSpawn gives an unlimited budget.
	/// </summary>
	[HideInInspector]public int currentEnemiesToSpawn = -1;
	public int maxConcurrentEnemies = 2;
	public ParticleSystem spawnEffect;
	public float cooldown = 3f;
	public float offset;

	private List<Enemy> currentEnemies = new List<Enemy>();
    private float spawnPush = 100f;
	private float _cooldown;
	private DungeonRoom _room;
	private Vector3 position;
	public Animator animator;


	[HideInInspector]
	public DungeonRoom room {
		get {
			// Falls back to the dungeon's current room when no room was assigned.
			if(!_room) {
				_room = DungeonManager.Instance.currentDungeonRoom;
			}

			return _room;
		}

		set {
			_room = value;
		}
	}


	void Start() {

		if(currentEnemiesToSpawn == -1) {
			currentEnemiesToSpawn = enemiesToSpawn;
		}
		
		animator = GetComponent<Animator>();
		UpdateEnemiesPack();

	}

	private void UpdateEnemiesPack() {
		// A culture with no case leaves spawnNamesPack unchanged, which is null at first, and
		// SpawnEnemy then treats that as nothing to spawn.
		switch(room.roomInfo.culture) {
			case ItemMaster.Culture.Golem:
			spawnNamesPack = golemSpawnNamesPack;
			break;
			case ItemMaster.Culture.Forest:
			spawnNamesPack = forestSpawnNamesPack;
			break;
			case ItemMaster.Culture.Desert:
			spawnNamesPack = desertSpawnNamesPack;
			break;
			case ItemMaster.Culture.Tech:
			spawnNamesPack = techSpawnNamesPack;
			break;
			case ItemMaster.Culture.Unknown:
			spawnNamesPack = unknownSpawnNamesPack;
			break;
		}
	}

	void Update() {
		if(isActive && room != null && DungeonManager.Instance.currentDungeonRoom == room) {
			// At the cap with an expired cooldown, nothing happens until a death frees a slot.
			if(currentEnemies.Count < maxConcurrentEnemies && _cooldown <= 0) {
				_cooldown = cooldown;
                SpawnEnemy();
            } else if(_cooldown > 0) {
				_cooldown -= Time.deltaTime;
			}
		}
	}

	public void Disable() {
		if(isActive) {
			isActive = false;
			animator.ResetTrigger("Appear");
			animator.SetTrigger("Disappear");
		}
	}

	public void Enable() {
		if(!isActive) {
			// ResetSpawn reactivates the spawner two seconds later and spawns one enemy
			// immediately.
			Invoke("ResetSpawn", 2f);
			animator.ResetTrigger("Disappear");
			animator.SetTrigger("Appear");
		}
	}

	public void ResetSpawn() {
		isActive = true;
		currentEnemiesToSpawn = enemiesToSpawn;
		_cooldown = cooldown;
        SpawnEnemy();
	}
		

	private void SpawnEnemy() {
		if(spawnNamesPack == null) {
			UpdateEnemiesPack();
		}
		if(currentEnemiesToSpawn != 0 && isActive && spawnNamesPack != null) {
			position = transform.position + -transform.up * offset;
			string enemyName = spawnNamesPack.GetRandom();
            
			DungeonRoomInfo.EnemySpawn spawnInfo = new DungeonRoomInfo.EnemySpawn();
			spawnInfo.enemy = new PrefabSpawnInfo();
			spawnInfo.enemy.name = enemyName;
			spawnInfo.enemy.quantity = 1;
			int x = 0;
			int y = 0;
			room.TranslatePositionToTile(position - room.transform.position, ref x, ref y);
			Enemy enemy = room.SpawnEnemy(spawnInfo, x + y + (int)Constants.GetFloat("roomTileCountX"));
			enemy.transform.position = position;
			enemy.enemyBehaviour.StartTargetingPlayer();
			currentEnemies.Add(enemy);
			enemy.enemyStats.OnDeath += OnEnemyDeath;

			if(spawnEffect) {
				spawnEffect.Play();
			}
            
			if(currentEnemiesToSpawn > 0) {
				currentEnemiesToSpawn--;
			}
		} else {
			OnNoEnemiesToSpawn();
		}
	}

	private void OnNoEnemiesToSpawn() {
		Disable();
		ParticleSystem[] particles = room.GetComponentsInChildren<ParticleSystem>();

		foreach (ParticleSystem ps in particles) {
			ps.Stop();
		}
	}

	private void OnEnemyDeath() {
		// The list is copied because removing items from it while enumerating it would throw.
		// Every dead enemy is removed and unsubscribed, not only the one that raised the event.
		List<Enemy> auxiliaryList = new List <Enemy>(currentEnemies);
		foreach(Enemy enemy in auxiliaryList) {
			if(!enemy.enemyStats.isAlive) {
				enemy.enemyStats.OnDeath -= OnEnemyDeath;
				currentEnemies.Remove(enemy);
			}
		}
    }
}
