/*
 * Controls a fire puppet that alternates between teleporting to a random spot in its room and
 * firing one projectile at the hero. Each action begins with an animator trigger and ends when
 * EndTeleport or EndFiring is called; until then, ChooseAndApplyAction starts nothing new. Both
 * end calls flip teleportLastMovemment, which makes the two actions take turns.
 */
using UnityEngine;

public class FirePuppetBehaviour : EnemyBehaviour
{
    [Header("Fire Puppet")]
    public GameObject proyectilePrefab;

    private bool isTeleporting;
    private bool isFiring;

    private bool teleportLastMovemment;

    private Rect bounds;

    public override void Init()
    {
        base.Init();

        isTeleporting = false;
        isFiring = false;

        // Entering the room clears both busy flags, so the cycle can restart even if an action was
        // left unfinished.
        enemy.enemyRoom.OnRoomEnter += OnRoomEnter;
    }

    public void OnRoomEnter()
    {
        isTeleporting = false;
        isFiring = false;
    }

    public override void ChooseAndApplyAction()
    {
        if (!isTeleporting && !isFiring)
        {
            if (teleportLastMovemment)
            {
                StartFiring();
            }
            else
            {
                StartTeleport();
            }
        }
    }

    private void StartTeleport()
    {
        isTeleporting = true;
        enemyAnimator.SetTrigger("Teleport");
    }


    public void Teleport()
    {
        // A zero height means the rectangle is unset; it is built once from the room floor size
        // and centred on the room.
        if (bounds.height == 0)
        {
            Vector3 roomPos = enemy.enemyRoom.transform.position;

            bounds = new Rect(
                roomPos.x - enemy.enemyRoom.roomFloorWidth / 2f,
                roomPos.y - enemy.enemyRoom.roomFloorHeight / 2f,
                enemy.enemyRoom.roomFloorWidth,
                enemy.enemyRoom.roomFloorHeight);
        }

        // Random.Range on ints excludes the maximum, so a floor 300 wide gives x offsets of 0 to
        // 299 from the left edge.
        transform.position = bounds.position +
                             new Vector2(Random.Range(0, (int) bounds.width), Random.Range(0, (int) bounds.height));
    }

    public void EndTeleport()
    {
        isTeleporting = false;
        teleportLastMovemment = !teleportLastMovemment;
    }

    private void StartFiring()
    {
        isFiring = true;
        enemyAnimator.SetTrigger("Fire");
    }

    private void Fire()
    {
        GameObject projectile = Instantiate(proyectilePrefab, GetProyectileSpawnPosition(), Quaternion.identity);
        // The direction toward the hero is taken once, at the moment of firing.
        projectile.GetComponent<FirePuppetProyectile>().projectileDirection =
            (heroMerchantTransform.position - transform.position).normalized;
        projectile.GetComponent<FirePuppetProyectile>().projectileOwner = gameObject;
        projectile.GetComponent<FirePuppetProyectile>().StartMove();
    }

    public void EndFiring()
    {
        isFiring = false;
        teleportLastMovemment = !teleportLastMovemment;
    }

    public override void AttackHit(GameObject other)
    {
        // Damage is dealt only to the Player and only while this puppet is alive; any other hit is
        // ignored.
        if (other.tag == "Player" && enemy.enemyStats.isAlive)
        {
            HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name);
        }
    }

    protected override void OnDeath()
    {
        HeroStatistics.Instance.RegisterFirePuppetDeath();
        
        base.OnDeath();
    }
}
