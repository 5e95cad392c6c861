/*
 * Runs a flying thief that chases the hero until an item drops in the room. It then flies to that
 * item, takes it, and wanders while carrying it. Room drop events reach OnItemDroppedInRoom only
 * between StartTargetingPlayerAfterTime and CancelPlayerTargetingAfterTime or death. Touching the
 * target fires the "PickItem" trigger, and PickItemCollisionedAndRemoveItFromRoom moves the item
 * into stolenItems. While the list is non-empty, MoveEnemy steers toward a fresh random reachable
 * point every 0.5–1 s. On death every carried item is dropped.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlyingRepairGolemBehaviour : EnemyBehaviour
{
    [Header("Flying Repair Golem")]
    // Datos perseguidos
    private ItemStack targetItem;
    public SpriteRenderer itemSprite;

    // Datos ladrón
    private List<ItemStack> stolenItems;
    /// <summary>
    /// Countdown to the next random point; it starts at -1, so the first carrying call picks a
    /// point at once.
    /// </summary>
    private float patrolLapse = -1f;

    // Datos moveEnemy
    private Vector2 myPos;
    /// <summary>
    /// Target direction shared by all movement modes and turned aside by boundary collisions.
    /// </summary>
    private Vector3 moveDirection;
    private float movemmentForce = 100f;
    /// <summary>
    /// Share of the current heading kept while chasing the hero.
    /// </summary>
    private float velocityPercent = 0.95f;

    // Datos del volador
    private List<ItemStack> itemsDroppedInRoom;
    private Rigidbody2D body;
    private bool wasHit; // Usado para determinar si debe buscar huida en sentido distinto.

    // INITS, STARTS, DESTROY
    public override void Init()
    {
        base.Init();
        stolenItems = new List<ItemStack>();
        body = GetComponent<Rigidbody2D>();
    }

    void Start()
    {
        
    }

    // DEAD
    protected override void OnDeath()
    {
        base.OnDeath();

        enemy.enemyRoom.OnDropListChanged -= OnItemDroppedInRoom;
        DropAllStolenItems();

        HeroStatistics.Instance.RegisterFlyingRepairGolemDeath();
    }

    // TARGET PLAYER
    public override void StartTargetingPlayerAfterTime(float time)
    {
        base.StartTargetingPlayerAfterTime(time);
        enemy.enemyRoom.OnDropListChanged += OnItemDroppedInRoom;
    }

    public override void CancelPlayerTargetingAfterTime()
    {
        base.CancelPlayerTargetingAfterTime();
        enemy.enemyRoom.OnDropListChanged -= OnItemDroppedInRoom;
    }

    // MOVEMENT, BEHAVIOUR
    public override void ChooseAndApplyAction()
    {
        if (canMove)
            MoveEnemy();
    }

    public override void MoveEnemy()
    {
        if (stolenItems.Count == 0)
        {
            // isActiveAndEnabled goes false once the item is hidden by a pickup, and the golem
            // falls back to chasing the hero.
            if (targetItem != null && targetItem.isActiveAndEnabled)
                ChaseItem();
            else if (canMove)
                ChasePlayer();
        }
        else
        {
            MoveRandomly();

            if (patrolLapse > 0)
                patrolLapse -= Time.deltaTime;
            else
            {
                patrolLapse = Random.Range(0.5f, 1f);
                ChooseRandomPoint();
            }
        }
    }

    public override void EnemyWasHit(float newHealthValue)
    {
        wasHit = true;
        base.EnemyWasHit(newHealthValue);
    }

    private void MoveRandomly()
    {
        float probabilityDecayot = 0.85f;

        // Keeps 85% of the heading and turns 15% toward moveDirection at constant speed. Heading
        // (1,0) with a target of (0,1) gives about (0.985,0.174), a turn of about 10° per call.
        body.velocity = ((body.velocity.normalized * probabilityDecayot + (1 - probabilityDecayot) * (Vector2)moveDirection.normalized).normalized) * enemy.enemyStats.speed;
    }

    private void ChooseRandomPoint()
    {
        enemyState = EnemyBehaviour.EnemyState.RunningAway;

        // At most 6 retries; after that the last point is used even if it is invalid.
        int intents = 0;
        var dir = Random.insideUnitCircle;

        // Random offset up to 90 units, since insideUnitCircle has a length under 1.
        Vector3 point = transform.position + (new Vector3(dir.x, dir.y, transform.position.z) * Random.Range(40, 90));
        while (!CheckIfDestinationPointIsReachable(point) && intents < 6)
        {
            intents++;
            dir = Random.insideUnitCircle;
            point = transform.position + (new Vector3(dir.x, dir.y, transform.position.z) * Random.Range(40, 90));
        }

        moveDirection = point - transform.position;
    }

    private bool CheckIfDestinationPointIsReachable(Vector3 point)
    {
        return PolyNav2D.current.PointIsValid(point);
    }

    private void ChasePlayer()
    {
        // After a hit, once the body has stopped (HealthDecreasedWhenHit zeroes it), the golem is
        // flung straight away from the hero at a speed equal to their distance.
        if (wasHit)
        {
            var velo = body.velocity;
            if (velo.magnitude == 0)
            {
                var dir = Random.insideUnitCircle;
                body.velocity = -(heroMerchantTransform.position - transform.position);
                wasHit = false;
            }
        }
        
        enemyState = EnemyBehaviour.EnemyState.PursuingPlayer;

        myPos = new Vector2(transform.position.x, transform.position.y);
        moveDirection = (heroMerchantTransform.position - transform.position);

        // Aplica la velocidad máxima.
        body.velocity = ((body.velocity.normalized * velocityPercent + (1 - velocityPercent) * (Vector2)moveDirection.normalized).normalized) * enemy.enemyStats.speed * 1.6f;
    }

    private void ChaseItem()
    {
        Vector2 itemPos = targetItem.transform.position;
        myPos = new Vector2(transform.position.x, transform.position.y);

        moveDirection = (itemPos - myPos);

        // Mueve.
        transform.Translate(moveDirection.normalized * enemy.enemyStats.speed * Time.deltaTime);
    }

    // LOOTING
    public void OnItemDroppedInRoom(List<ItemStack> objectsInRoom)
    {
        if (enemy.enemyStats.isAlive)
        {
            // Each change to the drop list picks a new random target and replaces the current one.
            targetItem = objectsInRoom.GetRandom(null);
            itemsDroppedInRoom = objectsInRoom;
        }
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("LevelBoundary"))
        {
            body.velocity = Vector2.zero;
            if (collision.contacts.Length > 0)
            {
                // Perpendicular of the contact normal: normal (1,0) gives (0,1), so the golem
                // slides along the wall.
                moveDirection.x = -collision.contacts[0].normal.y;
                moveDirection.y = collision.contacts[0].normal.x;
            }
        }
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        // Only the chosen target starts the pickup animation.
        if (collision.gameObject.tag == "Item" && targetItem != null && targetItem.gameObject == collision.gameObject)
            enemyAnimator.SetTrigger("PickItem");
    }

    public void PickItemCollisionedAndRemoveItFromRoom()
    {
        if (targetItem != null && targetItem.gameObject != null)
        {
            stolenItems.Add(targetItem);
            itemSprite.sprite = targetItem.itemImage.sprite;
            targetItem.gameObject.SetActive(false);
            // Parented to the golem so the hidden item travels with it until dropped.
            targetItem.transform.parent = transform;
            ItemStack tmp = targetItem;
            targetItem = null;
            enemy.enemyRoom.RemoveDropItem(tmp);
        }
    }

    public void LateUpdate()
    {
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
        body.velocity = Vector3.zero;
    }

    public void DropAllStolenItems()
    {
        // Suelta los objetos robados.
        if (stolenItems.Count > 0)
        {
            foreach (var item in stolenItems)
            {
                if (item != null)
                {
                    // Reactivated before Drop; items go under the current room when one exists.
                    item.gameObject.SetActive(true);

                    if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
                        item.Drop(transform.position, 30f, DungeonManager.Instance.currentDungeonRoom.transform);
                    else
                        item.Drop(transform.position);
                }
            }

            stolenItems.Clear();
        }

        // Cleared even when nothing was carried.
        itemSprite.sprite = null;
    }
}
