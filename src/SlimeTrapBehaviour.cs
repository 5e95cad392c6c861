/*
 * Spawner paired with one scissors object. At Init it claims the first unpaired
 * SlimeTrapScissorsBehaviour found on a HardEnemy-tagged object and subscribes to its room's exit
 * event. While it is not attacking and the hero is away from both the scissors and the trap, it
 * counts down a random lapse and fires the SpawnSlime trigger. SpawnSlime creates up to 5 slimes
 * parented to the room, and all of them are destroyed on room exit. Its attack damages other
 * enemies it hits, and on destruction it unpairs its scissors.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlimeTrapBehaviour : EnemyBehaviour {
	/////////////////////////////////////////////////////////////////////
	/*VARIABLES*/
	/////////////////////////////////////////////////////////////////////
	
    [HideInInspector]
    public SlimeTrapScissorsBehaviour pairedScissors;

    [Header("Slime Trap")]
    public GameObject spawnPrefab;
    /// <summary>
    /// Starts at -1, so the first eligible tick fires a spawn at once.
    /// </summary>
    private float attackLapse = -1f;
    /// <summary>
    /// The next lapse is drawn from 2 to 10 seconds.
    /// </summary>
    private float minLapse = 2f;
    private float maxLapse = 10f;
    private bool isAttacking;
    /// <summary>
    /// Spawning needs the hero farther than 32 units from the scissors and farther than 50 from the
    /// trap.
    /// </summary>
    private float scissorsAttackRadius = 32;
    private float slimeAboidSpawnInRadius = 50;

    /// <summary>
    /// Entries are removed only by OnRoomExit.
    /// </summary>
    private List<GameObject> spawnedSlimes;
    private float maxNumberOfSlimes = 5;

	/////////////////////////////////////////////////////////////////////
	/*METHODS*/
	/////////////////////////////////////////////////////////////////////
	
	public override void Init () {
        base.Init();
        // Pairing runs once at Init with scissors found anywhere by tag; the first free one found
        // wins.
        LookForFreeSlimeTrapScissorsAndPairWithIt();
        spawnedSlimes = new List<GameObject>();
        // Lets spawned slimes be cleaned up when the hero leaves the room.
        enemy.enemyRoom.OnRoomExit += OnRoomExit;
    }

    private void OnRoomExit() {
        for (int i = 0; i < spawnedSlimes.Count; i++) {
            Destroy(spawnedSlimes[i]);
        }
        spawnedSlimes.Clear();
    }

    public override void ChooseAndApplyAction () {
        // Without paired scissors the trap never spawns.
        if (pairedScissors != null && enemyState != EnemyState.Attacking
                && Vector2.Distance(pairedScissors.transform.position, heroMerchantTransform.position) > scissorsAttackRadius
                && Vector2.Distance(transform.position, heroMerchantTransform.position) > slimeAboidSpawnInRadius) {
            // The countdown pauses whenever the hero is too close or the trap is attacking.
            if (attackLapse > 0) {
                attackLapse -= Time.deltaTime;
            } else {
                attackLapse = Random.Range(minLapse, maxLapse);
                enemyAnimator.SetTrigger("SpawnSlime");
            }
        }
    }

    public void SpawnSlime() {
        // At 5 spawned slimes the call does nothing, though the trigger and lapse still run.
        if (spawnedSlimes.Count < maxNumberOfSlimes) {
            var spawnedEnemy = Instantiate(spawnPrefab, transform.position, Quaternion.identity) as GameObject;
            Enemy enemy = spawnedEnemy.GetComponent<Enemy>();
            enemy.Init(spawnPrefab.name);
            enemy.enemyBehaviour.StartTargetingPlayer();
            // Parenting to the room keeps spawned slimes with the room's objects.
            enemy.transform.parent = this.enemy.enemyRoom.transform;
            spawnedSlimes.Add(spawnedEnemy);
            DarkTonic.MasterAudio.MasterAudio.PlaySound("golem_dungeon_slimetrap_slime");
        }
    }

    public void SetAttackingState() {
        enemyState = EnemyState.Attacking;
    }

    public void SetIdleState() {
        enemyState = EnemyState.Idle;
    }

    public void LookForFreeSlimeTrapScissorsAndPairWithIt() {
        // Searches the whole scene, not just this room, and takes the first scissors whose
        // pairedSlimeTrapSlime is null. If none is free, pairedScissors stays null.
        List<GameObject> enemiesInRoom = new List<GameObject>(GameObject.FindGameObjectsWithTag("HardEnemy"));
        foreach (var enemy in enemiesInRoom) {
            SlimeTrapScissorsBehaviour scissors = enemy.GetComponent<SlimeTrapScissorsBehaviour>();
            if (scissors != null && scissors.pairedSlimeTrapSlime == null) {
                pairedScissors = scissors;
                scissors.pairedSlimeTrapSlime = this;
                break;
            }
        }
    }

    public override void OnEnemyDestroyed () {
        base.OnEnemyDestroyed();
        // Frees the scissors for another trap and tells them this trap is gone.
        if(pairedScissors) {
            pairedScissors.pairedSlimeTrapSlime = null;
            pairedScissors.OnEnemydead();
            pairedScissors = null;
        }
    }

    public override void OnPlayerLeaveRoom () {
        base.OnPlayerLeaveRoom();
        // Back to Idle, so spawning can resume when the hero returns.
        SetIdleState();
    }

    protected override void OnDeath() {
        base.OnDeath();
        HeroStatistics.Instance.RegisterGolemSlimeTrapDeath();
    }

    public override void EnemyWasHit(float newHealthValue) {
        base.EnemyWasHit(newHealthValue);
        DarkTonic.MasterAudio.MasterAudio.PlaySound("golem_dungeon_slime_hit");
    }

    public override void AttackHit(GameObject other) {
        base.AttackHit(other);
        // Enemies it hits take damage equal to this trap's strength.
        if (other.tag == "HardEnemy" || other.tag == "SoftEnemy") {
            Enemy enemy = other.GetComponent<Enemy>();
            enemy.DealDamageToEnemy(this.enemy.enemyStats.strength, null, false);
        } else if (other.tag == "EnemyDamageReceiver") {
            other.GetComponent<EnemyDamageReceiver>().DealDamageToEnemy(enemy.enemyStats.strength);
        }
    }
}
