/*
 * Drives a stationary turret enemy tied to a boss. It turns its head toward the hero while aiming
 * is enabled and fires projectiles toward the hero's position at fire time. ChooseAndApplyAction
 * counts attackLapse down and, when it expires, draws a new 2 to 5 second wait and sets the Shoot
 * trigger. The shot itself comes from ShootProjectile, which has no caller here. Init subscribes
 * to the stats death event so the boss's OnEnemyDead receives this turret when it dies.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class CuttingBehaviour : EnemyBehaviour
{
  [Header("Cutting")]
  public CarnivorousMutaeBossBehaviour boss;
  public GameObject projectilePrefab;
  public HeroMerchantController.Direction enemyDirection;

  /// <summary>
  /// Read-only view of enemyState.
  /// </summary>
  public EnemyState debugState { get { return enemyState; } }

  float attackLapse;
  bool isAiming = false;
  /// <summary>
  /// Units within which the hero counts as lined up on an axis.
  /// </summary>
  float attackThreshold = 5;

  public Transform head;


  public override void Init()
  {
    // The animator is assigned before base.Init and StartTargetingPlayer run.
    enemyAnimator = GetComponent<Animator>();
    base.Init();
    if (enemy.initAtStart) { StartTargetingPlayer(); }
    attackPushBackwardsForce = 50;

    // Because the handler is on the stats death event, the boss is told whenever health reaches
    // zero.
    enemy.enemyStats.OnDeath += OnInternalDeath;

  }
  void OnInternalDeath()
  {
    boss.OnEnemyDead(this);
  }

  public override void ChooseAndApplyAction()
  {
    if (canMove)
    {
      LookToPosition();

      if (attackLapse > 0)
      {
        attackLapse -= Time.deltaTime;
      }
      else
      {
        // The int overload gives whole seconds from 2 to 5.
        attackLapse = Random.Range(2, 6);
        AttackPlayer();
      }
    }
  }

  public override void LookToPosition()
  {
    if (isAiming)
      head.eulerAngles = Vector3.forward * ((int)Extensions.GetAngleFromVector(Vector3.right, (heroMerchantTransform.position - this.transform.position).normalized));
  }

  public override void MoveEnemy()
  {
  }

  public override void AttackPlayer()
  {
    enemyAnimator.SetTrigger("Shoot");
  }

  public override void AttackHit(GameObject other)
  {
    if (other.tag == "Player")
    {
      if (enemy.enemyStats.isAlive) { HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal); }
      Vector2 pushBack = Vector2.zero;

      // Back maps to +y, Front to -y, Left to -x and Right to +x, each scaled by
      // attackPushBackwardsForce, which Init sets to 50.
      switch (enemyDirection)
      {
        case HeroMerchantController.Direction.Back:
          pushBack = new Vector2(0, 1) * attackPushBackwardsForce;
          break;

        case HeroMerchantController.Direction.Front:
          pushBack = new Vector2(0, -1) * attackPushBackwardsForce;
          break;

        case HeroMerchantController.Direction.Left:
          pushBack = new Vector2(-1, 0) * attackPushBackwardsForce;
          break;

        case HeroMerchantController.Direction.Right:
          pushBack = new Vector2(1, 0) * attackPushBackwardsForce;
          break;

        default:
          break;

      }
    }
  }

  public bool AreTurretCordsAlineatedToTarget(float xCord, float yCord)
  {
    // Either axis is enough. Example: turret x 100, hero x 103, so the distance 3 is under 5 and
    // the result is true whatever the y values are.
    if (Mathf.Abs(xCord - heroMerchantTransform.position.x) < attackThreshold || Mathf.Abs(yCord - heroMerchantTransform.position.y) < attackThreshold)
    {
      return true;
    }
    return false;
  }

  public void StartAiming()
  {
    isAiming = true;
  }

  public void StopAiming()
  {
    isAiming = false;
  }

  public void SetAttackState()
  {
    // A Shoot trigger still pending when the attack begins is cleared, so it cannot start a second
    // attack.
    enemyAnimator.ResetTrigger("Shoot");
    enemyState = EnemyState.Attacking;
  }

  public void QuitAttackState()
  {
    enemyState = EnemyState.Idle;
    // The head is updated once more, as long as aiming is still enabled.
    LookToPosition();
  }

  public void ShootProjectile()
  {
    GameObject newProjectile = Instantiate(projectilePrefab, this.transform.position, Quaternion.identity);
    CuttingProjectile projectile = newProjectile.GetComponent<CuttingProjectile>();
    // The unnormalized offset to the hero is passed at the moment of firing.
    projectile.projectileDirection = (HeroMerchant.Instance.transform.position - transform.position);
    projectile.projectileOwner = this.gameObject;
    newProjectile.transform.localScale = this.transform.localScale;
    projectile.StartMove();
  }

  public void OnGrowEnded()
  {
    enemyAnimator.SetTrigger("ToIdle");
  }

  public void PlayShootSound()
  {
    AudioManager.Instance.golemTurretShoot.FXPlay();
  }

  public void StopShootSound()
  {

  }


  public override void PlayDeathSound()
  {

  }
}
