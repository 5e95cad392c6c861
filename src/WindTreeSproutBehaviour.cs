/*
 * Enemy behaviour that chases the hero and shoots a projectile in one of four directions once the
 * hero lines up with it. ChooseAndApplyAction does nothing while attacking. Otherwise it attacks
 * when the hero is within 32 units on either axis or near the stopping distance, and else re-paths
 * toward the hero. LookToPosition stores the facing that ShootProjectile hands to each
 * WindTreeSproutProjectile, and AttackFinished returns to Idle and re-enables movement.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class WindTreeSproutBehaviour : EnemyBehaviour
{
    [Header(" Wind Tree Sprout")]

    public GameObject projectilePrefab;

    public HeroMerchantController.Direction enemyDirection;

    private float attackThreshold = 32f;


    public override void EnemyRoom_OnRoomEnter()
    {
        // Idle is set before the base handler runs, so a leftover Attacking state cannot block
        // ChooseAndApplyAction.
        enemyState = EnemyState.Idle;
        base.EnemyRoom_OnRoomEnter();
    }

    public override void ChooseAndApplyAction()
    {
        if (enemyState != EnemyState.Attacking)
        {
            // Example: sprout at (100,50) and hero at (300,70) give dy = 20, under 32, so it
            // attacks even though dx is 200.
            if (AreEnemyCordsAlineatedToTarget(transform.position.x, transform.position.y) || Vector2.Distance(transform.position, heroMerchantTransform.position) <= enemy.navAgent.stoppingDistance + 1f)
            {
                LookToPosition();
                AttackPlayer();
            }
            else
            {
                MoveEnemy();
                LookToPosition();
            }
        }
    }

    public override void MoveEnemy()
    {
        if (canMove)
        {
            // Re-paths at most every 0.1 seconds instead of every frame.
            if (_lapse > 0)
            {
                _lapse -= Time.deltaTime;
            }
            else
            {
                SetPlayerDestination();

                _lapse = 0.1f;
            }
        }
        else
        {
            enemy.navAgent.Stop();
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();

        HeroStatistics.Instance.RegisterWindTreeSproutDeath();
    }

    public bool AreEnemyCordsAlineatedToTarget(float xCord, float yCord)
    {
        if (Mathf.Abs(xCord - heroMerchantTransform.position.x) < attackThreshold ||
            Mathf.Abs(yCord - heroMerchantTransform.position.y) < attackThreshold)
        {
            return true;
        }

        return false;
    }

    public void AttackFinished()
    {
        enemyState = EnemyState.Idle;

        AllowEnemyMovement();
    }

    public override void LookToPosition()
    {
        base.LookToPosition();

        float distanceX = heroMerchantTransform.position.x - transform.position.x, distanceY = heroMerchantTransform.position.y - transform.position.y;

        // Ties go horizontal; Back means the hero is above and Front below, which matches the up
        // and down mapping in the projectile.
        if (Mathf.Abs(distanceX) >= Mathf.Abs(distanceY))
        {
            if (distanceX >= 0f)
            {
                enemyDirection = HeroMerchantController.Direction.Right;
            }
            else
            {
                enemyDirection = HeroMerchantController.Direction.Left;
            }
        }
        else
        {
            if (distanceY >= 0f)
            {
                enemyDirection = HeroMerchantController.Direction.Back;
            }
            else
            {
                enemyDirection = HeroMerchantController.Direction.Front;
            }
        }
    }

    public void ShootProjectile()
    {
        GameObject projectile = Instantiate(projectilePrefab, transform.position, Quaternion.identity);


        projectile.GetComponent<WindTreeSproutProjectile>().projectileDirection = enemyDirection;
        // The projectile reports its hits back to this owner through AttackHit.
        projectile.GetComponent<WindTreeSproutProjectile>().projectileOwner = gameObject;

        projectile.transform.localScale = transform.localScale;

        projectile.GetComponent<WindTreeSproutProjectile>().StartMove();
    }

}
