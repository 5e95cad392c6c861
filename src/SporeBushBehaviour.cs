using UnityEngine;

/// <summary>
/// A bush rooted to its spot that shoots spores at the hero when he comes within range, then waits before the
/// next shot. A spore that hits reports back through AttackHit.
/// </summary>
public class SporeBushBehaviour : EnemyBehaviour
{
    [Header("Spore Bush")]
    public GameObject projectilePrefab;
    public float shootDistanceToPlayer = 150f;
    public float timeBetweenShots = 2f;

    public override void ChooseAndApplyAction()
    {
        LookToPosition();
        if (canMove && enemyState != EnemyState.Attacking && Vector2.Distance(transform.position, heroMerchantTransform.position) < shootDistanceToPlayer)
        {
            AttackPlayer();
            ShootSpore();
            Invoke("ResetAttack", timeBetweenShots);
        }
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        CancelInvoke("ResetAttack");
        enemyState = EnemyState.Idle;
        base.EnemyRoom_OnRoomEnter();
    }

    private void ShootSpore()
    {
        GameObject spore = Instantiate(projectilePrefab, GetProyectileSpawnPosition(), Quaternion.identity, transform.parent);
        SporeBushProjectile projectile = spore.GetComponent<SporeBushProjectile>();
        projectile.projectileDirection = heroMerchantTransform.position + playerOffset - transform.position;
        projectile.projectileOwner = gameObject;
        projectile.StartMove();
    }

    private void ResetAttack()
    {
        enemyState = EnemyState.Idle;
    }
}
