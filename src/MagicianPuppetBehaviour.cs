/*
 * A magician puppet alternates between a run of three short dashes and a firing round.
 * ChooseAndApplyAction does nothing while either is under way and otherwise picks by
 * dashLastMovemment. A dash run triggers an animation and calls Dash 0.6 s later; EndDash calls
 * Dash again after each dash until timesMoved reaches fireAfterMoves, and then flips
 * dashLastMovemment. Fire spawns projectiles around the puppet under a shared parent, and
 * EndFiring flips the flag back.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using DarkTonic.MasterAudio;

public class MagicianPuppetBehaviour : EnemyBehaviour
{
    [Header("Magician Puppet")]
    public GameObject proyectilePrefab;
    public GameObject turnExplosion;

    private bool isDashing;
    private bool isFiring;
    /// <summary>
    /// When true, the next action is a firing round; otherwise it is a dash run.
    /// </summary>
    private bool dashLastMovemment;

    private Rect bounds;

    private int timesMoved;
    private int fireAfterMoves = 3;
    private int numberOfShoots = 2;
    private List<Vector3> posibleMoves = new List<Vector3>
    {
        Vector3.right,
        Vector3.up,
        -Vector3.right,
        -Vector3.up
    };
    private float moveDistance = 100;
    /// <summary>
    /// Directions already used in the current dash run, reset on its first dash so no run repeats a
    /// direction.
    /// </summary>
    private List<Vector3> positionToAvoidIndex;
    private GameObject proyectilePack = null;


    public override void Init()
    {
        base.Init();
        timesMoved = 0;
        isDashing = false;
        isFiring = false;
        enemy.enemyRoom.OnRoomEnter += OnRoomEnter;
    }

    public void OnRoomEnter()
    {
        canMove = true;
        timesMoved = 0;
        isDashing = false;
        isFiring = false;
    }

	public override void ChooseAndApplyAction()
    {
        if (isDashing || isFiring)
        {
            return;
        }
        if (dashLastMovemment)
        {
            StartFiring();
        }
        else
        {
            StartDash();
        }
    }

    void StartDash()
    {
        isDashing = true;
        enemyAnimator.SetTrigger("dash");
        Invoke("Dash", 0.6f);
    }

    public void Dash()
    {
        if (timesMoved == 0)
        {
            positionToAvoidIndex = new List<Vector3>();
        }
        if (bounds.height == 0)
        {
            var roomPos = enemy.enemyRoom.transform.position;
            bounds = new Rect(roomPos.x - enemy.enemyRoom.roomFloorWidth / 2, roomPos.y - enemy.enemyRoom.roomFloorHeight / 2, enemy.enemyRoom.roomFloorWidth, enemy.enemyRoom.roomFloorHeight);
        }
        // Directions are tried in random order. One qualifies if it is unused in this run and a
        // full 100-unit step from here stays inside bounds. The actual step is a random 50 to 100
        // units, clamped to the bounds.
        Extensions.Shuffle(posibleMoves);
        Vector3 targetPos = transform.position;
        for (int i = 0; i < posibleMoves.Count; i++)
        {
            if (positionToAvoidIndex.IndexOf(posibleMoves[i]) == -1)
            {
                if (bounds.Contains(transform.position + posibleMoves[i] * moveDistance))
                {
                    targetPos = transform.position + posibleMoves[i] * Random.Range(moveDistance * 0.5f, moveDistance);
                    targetPos = new Vector3(Mathf.Clamp(targetPos.x, bounds.x, bounds.x + bounds.width), Mathf.Clamp(targetPos.y, bounds.y, bounds.y + bounds.height));
                    positionToAvoidIndex.Add(posibleMoves[i]);
                    break;
                }
            }

        }

        // If no direction fits, the puppet stays put for the dash's duration and EndDash is
        // invoked afterwards.
        if (targetPos != transform.position)
        {
            LookToDirection(targetPos - transform.position);
            // With fireAfterMoves at 3, the eases are InQuad for the first dash, Linear for the
            // second and OutQuad for the third, so the run speeds up at its start and slows at its
            // end.
            transform.DOMove(targetPos, 0.4f).SetEase(timesMoved == 0 ? Ease.InQuad : timesMoved == fireAfterMoves - 1 ? Ease.OutQuad : Ease.Linear).OnComplete(EndDash).SetUpdate(false);
            MasterAudio.PlaySound("desert_dungeon_magician_puppet_move");
        }
        else
        {
            Invoke("EndDash", 0.4f);
        }

        // Only the last dash of the run triggers endDash.
        if (timesMoved == fireAfterMoves - 1)
        {
            enemyAnimator.SetTrigger("endDash");
        }
        // Every dash after the first leaves a randomly rotated turn explosion at its starting
        // point.
        if (timesMoved > 0)
        {
            if (turnExplosion)
            {
                var expInstance = Instantiate(turnExplosion.gameObject, transform.parent);
                expInstance.transform.position = transform.position;
                expInstance.transform.eulerAngles = Vector3.forward * Random.Range(0, 360);
            }
        }

        // Counting happens before EndDash checks it, so three dashes run when fireAfterMoves is 3.
        timesMoved++;
    }

    public void EndDash()
    {
        if (timesMoved < fireAfterMoves)
        {
            this.Dash();
        }
        else
        {
            // After the run, the state is reset and firing becomes the next action.
            dashLastMovemment = !dashLastMovemment;
            isDashing = false;
            timesMoved = 0;
        }
    }

    void StartFiring()
    {
        isFiring = true;
        enemyAnimator.SetTrigger("attack");
    }

    void Fire()
    {
        // Integer division spreads the shots evenly: 2 shots are 180 apart starting at 0, so they
        // leave in opposite directions.
        var angle = 360 / numberOfShoots;
        var initialAngle = 0;
        if (proyectilePack == null || proyectilePack.transform.childCount > 0)
        {
            proyectilePack = new GameObject();
            proyectilePack.name = "proyectilePack";
            // One parent per round, reused while empty and moved to the puppet on each shot,
            // because projectiles move in its local space.
            proyectilePack.transform.parent = enemy.enemyRoom.transform;
        }
        proyectilePack.transform.position = transform.position;
        for (int i = 0; i < numberOfShoots; i++)
        {
            GameObject projectileInstance = Instantiate(proyectilePrefab, transform.position, Quaternion.identity);

            MagicianPuppetProyectile fireInstance = projectileInstance.GetComponent<MagicianPuppetProyectile>();
            fireInstance.transform.parent = proyectilePack.transform;
            fireInstance.projectileOwner = gameObject;
            fireInstance.angle = initialAngle;
            fireInstance.StartMove();
            initialAngle = initialAngle + angle;
        }
    }

    public void EndFiring()
    {
        isFiring = false;
        // Flips the flag back so a dash run follows.
        dashLastMovemment = !dashLastMovemment;
    }

    public override void AttackHit(GameObject other)
    {
        if (other.tag == "Player")
        {
            if (enemy.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name);
            }
        }
    }

    private void LookToDirection(Vector3 direction)
    {
        direction = direction.normalized;
        enemyAnimator.SetFloat("directionX", direction.x);
        enemyAnimator.SetFloat("directionY", direction.y);
    }

    protected override void OnDeath()
    {
        HeroStatistics.Instance.RegisterMagicianPuppetsDeath();
        base.OnDeath();
    }
}
