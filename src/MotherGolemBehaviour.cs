/*
 * The mother golem alternates between a cycle of short steps and a summoning attack.
 * ChooseAndApplyAction acts only while isMoving is false and sets that flag as a lock. The lock is
 * released by FinishMove after a step, by EndAttack after the summon, or directly when no step is
 * possible. After fireAfterMoves counted moves it attacks instead, and Shoot spawns elementals
 * that are kept in the elementals list and report their own deaths through
 * OnSpawnedElementalDeath. Remaining elementals are killed when the player leaves the room or when
 * the golem dies.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class MotherGolemBehaviour : EnemyBehaviour
{
    [Header("Mother Golem")]
    public GameObject elementalPrefab;
    /// <summary>
    /// Unit directions for one step; each move reorders this list in place.
    /// </summary>
    private List<Vector3> posibleMoves = new List<Vector3>() { Vector3.right, Vector3.up, -Vector3.right, -Vector3.up };

    /// <summary>
    /// Living elementals spawned by this golem; their count caps further spawns at
    /// maxEnemiesToSpawn.
    /// </summary>
    private List<MotherGolemElementalBehaviour> elementals;
  
    private bool isMoving = true;
    private int timesMoved = 0;
    private int fireAfterMoves = 5;
    private float distanceToRunAway = 40;
    private float moveDistance = 40;
    private float circleSpawnRadius = 70;

    private int enemiesToSpawn = 3;
    private int maxEnemiesToSpawn = 6;

    /// <summary>
    /// Direction excluded from every step of one move cycle; it is picked again only when
    /// timesMoved is 0.
    /// </summary>
    private Vector3 positionToAvoidIndex;
    /// <summary>
    /// Area the golem may step into; a zero height marks it as not yet computed.
    /// </summary>
    private Rect bounds;




    public override void Init()
    {
        elementals = new List<MotherGolemElementalBehaviour>();
        canMove = true;
        isMoving = false;
        timesMoved = 0;
        SetEnemyMass(9999f);
        base.Init();
        // Ties the elementals' lifetime to the visit, since leaving the room kills all of them.
        enemy.enemyRoom.OnRoomExit += DeleteAllSpawnedEnemies;
    }

    /// <summary>
    /// Resets the cycle on re-enable, so the golem starts again with a first move rather than
    /// partway toward an attack.
    /// </summary>
    public void OnEnable()
    {
        canMove = true;
        isMoving = false;
        timesMoved = 0;
    }

    public override void ChooseAndApplyAction()
    {
        if(canMove && !isMoving)
        {
            isMoving = true;
            // With fireAfterMoves 5, moves run at timesMoved 0 to 4 and the sixth action is the
            // attack.
            if(timesMoved >= fireAfterMoves)
            {
                StartAttack();
            }
            else
            {
                MoveEnemy();
            }
        }
    }

    public override void MoveEnemy()
    {
        if(bounds.height == 0)
        {
            Vector3 roomPosition = enemy.enemyRoom.transform.position;
            bounds = new Rect(roomPosition.x - enemy.enemyRoom.roomFloorWidth / 2f, roomPosition.y - enemy.enemyRoom.roomFloorHeight / 2f, enemy.enemyRoom.roomFloorWidth, enemy.enemyRoom.roomFloorHeight);
            // Shrinks the floor by half the spawn radius on each side: for a 400 by 300 floor
            // centred at the origin, x goes from -200..200 to -165..165 and y from -150..150 to
            // -115..115.
            bounds.position += Vector2.one * 0.5f * circleSpawnRadius;
            bounds.size -= Vector2.one * circleSpawnRadius;
        }
        // Within distanceToRunAway of the hero the run-away branch is taken; both branches end in
        // RandomMove.
        if(Vector3.Distance(transform.position, heroMerchantTransform.position) < distanceToRunAway)
        {
            RunAwayMove();
        }
        else
        {
            RandomMove();
        }
        // Counts the attempt even when RandomMove found no free direction, so blocked turns still
        // bring the attack closer.
        timesMoved++;
    }

    private void RunAwayMove()
    {
        RandomMove();
    }

    private void RandomMove()
    {
        if(timesMoved == 0)
        {
            positionToAvoidIndex = posibleMoves[Random.Range(0, posibleMoves.Count)];
        }
        posibleMoves.Shuffle();
        Vector3 newPosition = transform.position;
        for (int i = 0; i < posibleMoves.Count; i++)
        {
            // A direction is taken only if it is not the excluded one and a ray of moveDistance
            // toward it hits none of the blocking layers; the first such direction in the shuffled
            // order wins.
            if(posibleMoves[i] != positionToAvoidIndex && PointIsValid(transform.position + posibleMoves[i] * moveDistance))
            {
                newPosition = transform.position + posibleMoves[i] * moveDistance;
                // Clamping can shorten the step, or cancel it when the golem already sits on the
                // bound edge, which is then handled as no move below.
                newPosition = new Vector3(Mathf.Clamp(newPosition.x, bounds.x, bounds.x + bounds.width), Mathf.Clamp(newPosition.y, bounds.y, bounds.y + bounds.height)); 
                break;
            }
        }

        // If no step is possible, no animation is triggered. Without a move animation, FinishMove
        // is not called, so isMoving is cleared here instead.
        if(newPosition != transform.position)
        {
            LookToPosition(newPosition - transform.position);
            // The first step of a cycle plays MoveBegin and later ones play Move; the step at
            // timesMoved 4 also queues MoveEnd ahead of the attack.
            if (timesMoved == 0)
            {
                enemyAnimator.SetTrigger("MoveBegin");
            }
            else
            {
                enemyAnimator.SetTrigger("Move");
            }
            if (timesMoved == fireAfterMoves - 1)
            {
                enemyAnimator.SetTrigger("MoveEnd");
            }
            // SetUpdate(false) keeps the tween on scaled time rather than independent update.
            transform.DOMove(newPosition, 0.56f).SetEase(Ease.InQuad).SetUpdate(false);
        }
        else
        {
            isMoving = false;
        }
    }

    private bool PointIsValid(Vector2 position)
    {
        LayerMask mask = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("EnemyBoundary")) | (1 << LayerMask.NameToLayer("RisenObstacle")) | (1 << LayerMask.NameToLayer("SunkenObstacle"));
        // The ray starts at the golem and points toward the target, and its length is always
        // moveDistance, which is the same step length that RandomMove uses.
        return Physics2D.Raycast(transform.position, position - (Vector2)transform.position, moveDistance, mask).collider == null;
    }

    /// <summary>
    /// Clears all three movement triggers so none fires again on the next step, then releases the
    /// action lock.
    /// </summary>
    public void FinishMove()
    {
        enemyAnimator.ResetTrigger("Move");
        enemyAnimator.ResetTrigger("MoveBegin");
        enemyAnimator.ResetTrigger("MoveEnd");
        isMoving = false;
    }

    private void LookToPosition(Vector3 position)
    {
        // Picks the dominant axis of the offset. On a tie such as (40, 40) the vertical axis wins,
        // and exactly one direction bool is left true.
        bool isXDirection = Mathf.Abs(position.x) > Mathf.Abs(position.y);
        float sign = Mathf.Sign(isXDirection ? position.x : position.y);
        if (isXDirection)
        {
            if (sign > 0)
            {
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
                enemyAnimator.SetBool("DirectionRight", true);
            }
            else
            {
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
                enemyAnimator.SetBool("DirectionLeft", true);
            }
        }
        else
        {
            if (sign > 0)
            {
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionDown", false);
                enemyAnimator.SetBool("DirectionUp", true);
            }
            else
            {
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", true);
            }
        }
    }

    private void StartAttack()
    {
        // Attacks only if at least one more elemental fits; otherwise it ends the attack at once,
        // which restarts the move cycle.
        if(maxEnemiesToSpawn - elementals.Count > 0)
        {
            enemyAnimator.SetTrigger("Attack");
        }
        else
        {
            EndAttack();
        }
    }

    public void Shoot()
    {
        // Spawns up to enemiesToSpawn but never past the cap: with 5 alive, min(3, 6 - 5) spawns
        // 1.
        int numberOfElementalsToSpawn = Mathf.Min(enemiesToSpawn, maxEnemiesToSpawn - elementals.Count);
        for (int i = 0; i < numberOfElementalsToSpawn; i++)
        {
            SpawnElemental();
        }
    }

    public void EndAttack()
    {
        enemyAnimator.ResetTrigger("Attack");
        // Resetting timesMoved makes the next action a first step with MoveBegin and a newly
        // chosen avoided direction.
        timesMoved = 0;
        isMoving = false;
    }

    private void DeleteAllSpawnedEnemies()
    {
        foreach(MotherGolemElementalBehaviour elemental in elementals)
        {
            elemental.Die();
        }
        // Cleared after killing so that later spawns count from zero.
        elementals.Clear();
    }

    private void SpawnElemental()
    {
        // Spawned at the golem's position, then placed under the current dungeon room.
        GameObject newElemental = Instantiate(elementalPrefab, transform.position, Quaternion.identity);
        newElemental.transform.parent = DungeonManager.Instance.currentDungeonRoom.transform;
        newElemental.GetComponent<Enemy>().Init(elementalPrefab.name);
        MotherGolemElementalBehaviour behaviour = newElemental.GetComponent<MotherGolemElementalBehaviour>();
        // SetParent links the elemental back for damage and death reports before it starts
        // targeting the player.
        behaviour.SetParent(this);
        behaviour.enemy.enemyRoom = DungeonManager.Instance.currentDungeonRoom;
        behaviour.StartTargetingPlayer();
        elementals.Add(behaviour);
    }

    public void OnSpawnedElementalDeath(MotherGolemElementalBehaviour elemental)
    {
        elementals.Remove(elemental);
    }

    protected override void OnDeath()
    {
        // Elementals are killed before the base death handling runs.
        DeleteAllSpawnedEnemies();
        HeroStatistics.Instance.RegisterMotherGolemsDeath();
        base.OnDeath();
    }
}
