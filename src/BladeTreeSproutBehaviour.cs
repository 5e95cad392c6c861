/*
 * Drives an enemy that keeps its distance from the hero inside its room, patrols when far enough
 * away, and shoots leaf projectiles. ChooseAndApplyAction attacks when attacklapse reaches zero.
 * Otherwise it moves and counts the timer down, but only while not attacking. AttackPlayer only
 * sets the Shoot animator trigger. SetAttackState, ShootProjectile and QuitAttackState have no
 * caller here; QuitAttackState returns to Idle with a 3 to 5 second timer. Spawned leaves report
 * hits back through AttackHit. Init builds the room floor rectangle that clamps every retreat and
 * patrol target.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class BladeTreeSproutBehaviour : EnemyBehaviour
{
  [Header("Blade Tree Sprout")]
  public GameObject projectilePrefab;

  float currentMinimumDistanceToPlayer;
  /// <summary>
  /// Distance in units the enemy tries to keep from the hero.
  /// </summary>
  float minimumDistanceToPlayer = 200;

  /// <summary>
  /// Room floor in world coordinates, with its position at the bottom-left corner.
  /// </summary>
  private Rect dungeonRoomFloor;

  /// <summary>
  /// Starts at 0, so the first action once canMove is true is an attack.
  /// </summary>
  private float attacklapse;
  /// <summary>
  /// Starts below zero, so the first patrol picks a destination at once.
  /// </summary>
  private float patrollLapse = -1;

  PlaySoundResult growSoundResult;
  PlaySoundResult attackSoundResult;

  public override void Init()
  {
    base.Init();
    attackPushBackwardsForce = 50;

    // Centre minus half size gives the corner. Example: a room at x 1000 with width 400 spans x
    // 800 to 1200.
    dungeonRoomFloor = new Rect((enemy.enemyRoom).transform.position.x - (enemy.enemyRoom.roomFloorWidth / 2.0f),
                                (enemy.enemyRoom).transform.position.y - (enemy.enemyRoom.roomFloorHeight / 2.0f),
                                enemy.enemyRoom.roomFloorWidth,
                                enemy.enemyRoom.roomFloorHeight);
  }

  public override void ChooseAndApplyAction()
  {
    if (canMove)
    {
      if (attacklapse <= 0)
      {
        // Nonzero here so the next frames do not attack again. While the state is Attacking the
        // timer is neither counted down nor reset.
        attacklapse = 1;
        AttackPlayer();
      }
      else
      {
        if (enemyState != EnemyState.Attacking)
        {
          MoveEnemy();
          attacklapse -= Time.deltaTime;
        }
      }
    }
  }

  public override void EnemyRoom_OnRoomEnter()
  {
    enemyState = EnemyState.PursuingPlayer;
    base.EnemyRoom_OnRoomEnter();
  }

  /// <summary>
  /// Method that keeps the enemy away from the player or makes it patrol the room
  /// </summary>
  public override void MoveEnemy()
  {
    enemyAnimator.SetTrigger("Walk");
    enemyState = EnemyState.PursuingPlayer;
    currentMinimumDistanceToPlayer = minimumDistanceToPlayer;

    float diffX = this.transform.position.x - heroMerchantTransform.position.x;
    float diffY = this.transform.position.y - heroMerchantTransform.position.y;

    Vector2 diff = new Vector2(diffX, diffY);
    // Remaining gap: with the hero 150 units away, 200 - 150 = 50, so the target is 50 units
    // further away along the line from the hero, clamped to the floor.
    currentMinimumDistanceToPlayer -= diff.magnitude;

    diff.Normalize();

    // Once at least 200 units away, the enemy patrols instead.
    if (currentMinimumDistanceToPlayer > 0)
    {
      Vector2 posToMove = (Vector2)transform.position + diff * currentMinimumDistanceToPlayer;
      Vector2 posToGo = new Vector2(Mathf.Clamp(posToMove.x, dungeonRoomFloor.x, dungeonRoomFloor.max.x),
                                    Mathf.Clamp(posToMove.y, dungeonRoomFloor.y, dungeonRoomFloor.max.y));
      enemy.navAgent.SetDestination(posToGo);
      return;
    }
    else if (patrollLapse > 0)
    {
      patrollLapse -= Time.deltaTime;
    }
    else
    {
      // The int overload excludes the maximum, so the wait is 2, 3, 4 or 5 seconds.
      patrollLapse = Random.Range(2, 6);
      ChooseNewDestination();
    }
  }

  private void ChooseNewDestination()
  {
    // The int overloads truncate the floor size and exclude the maximum, so the point falls inside
    // the floor and is offset by its corner.
    Vector2 pos = new Vector2(Random.Range(0, (int)dungeonRoomFloor.width), Random.Range(0, (int)dungeonRoomFloor.height)) + dungeonRoomFloor.position;

    // A point PolyNav rejects leaves the old destination until the patrol timer expires again.
    if (CheckIfDestinationPointIsReachable(pos))
    {
      enemy.navAgent.SetDestination(pos);
    }
  }

  private bool CheckIfDestinationPointIsReachable(Vector3 point)
  {
    return PolyNav2D.current.PointIsValid(point);
  }

  /// <summary>
  /// Method that Handles the attack of the enemy
  /// </summary>

  public override void AttackPlayer()
  {
    enemyState = EnemyState.Attacking;
    enemyAnimator.SetTrigger("Shoot");
  }

  /// <summary>
  /// Method that confirms when the attack hit the player
  /// </summary>
  public override void AttackHit(GameObject other)
  {
    if (other.tag == "Player")
    {
      // Damage is dealt only while this enemy is alive. The push added is a zero vector.
      if (enemy.enemyStats.isAlive) { HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal); }
      Vector2 pushBack = Vector2.zero;
      other.gameObject.GetComponent<HeroMerchantController>().AddForce(pushBack);
    }
  }

  public void SetAttackState()
  {
    enemyState = EnemyState.Attacking;
  }

  public void QuitAttackState()
  {
    enemyState = EnemyState.Idle;
    // Float overload, so any value from 3 to 5 seconds.
    attacklapse = Random.Range(3f, 5f);
  }

  public void ShootProjectile()
  {
    GameObject newProjectile = Instantiate(projectilePrefab, this.transform.position, Quaternion.identity);
    newProjectile.GetComponent<BladeTreeLeafProjectile>().projectileOwner = this.gameObject;
    // The leaf copies the enemy's scale before StartMove runs.
    newProjectile.transform.localScale = this.transform.localScale;
    newProjectile.GetComponent<BladeTreeLeafProjectile>().StartMove();
  }

  public void PlayGrowSound()
  {
    growSoundResult = MasterAudio.PlaySound("forest_dungeon_bladetreesprout_grow");
  }

  public void PlayAttackSound()
  {
    attackSoundResult = MasterAudio.PlaySound("forest_dungeon_bladetreesprout_attack");
  }

  protected override void OnDeath()
  {
    // Looping grow or attack sounds are stopped before the base death handling runs.
    if (growSoundResult != null)
      growSoundResult.ActingVariation.Stop();

    if (attackSoundResult != null)
      attackSoundResult.ActingVariation.Stop();

    base.OnDeath();
    HeroStatistics.Instance.RegisterBladeTreeSproutDeath();
  }
}
