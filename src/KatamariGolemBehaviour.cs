/*
 * A golem rolls across its room in one of four axis directions until it nears an obstacle, then
 * lands snapped to the room's tile grid. ChooseAndApplyAction starts a roll through MakeMove when
 * none is running. The roll tween finishing, pausing, a collision or a shield hit leads to
 * FinishMove, which plays the landing and sets isJumping. No new roll starts until OnFinishedMove
 * clears isMoving and isJumping. currentMove carries the last direction between rolls, and taking
 * a hit aims it toward the hero.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

public class KatamariGolemBehaviour : EnemyBehaviour
{
    [Header("Katamari Golem")]
    public LayerMask mask;
    /// <summary>
    /// Index into posibleMoves of the last roll; the next roll starts checking at the index after
    /// it, so -1 makes the first roll try right first.
    /// </summary>
    private int currentMove = -1;

    private bool isMoving;
    private bool isJumping;
    private bool isRolling;
    /// <summary>
    /// Ordered right, up, left, down, so stepping the index forward turns counterclockwise.
    /// </summary>
    private List<Vector3> posibleMoves = new List<Vector3>
    {
        Vector3.right,
        Vector3.up,
        -Vector3.right,
        -Vector3.up,
    };

    private float moveCheckDistance = 30;
    private Rigidbody2D _body;
    private Collider2D _collider;
    private float speed = 100;
    private Tweener move;
    /// <summary>
    /// Room floor rectangle in world space, built on the first MakeMove; a height of 0 means it
    /// isn't built yet.
    /// </summary>
    private Rect bounds;
    private PlaySoundResult rollSound;
    private float objectOffset = 20;

    public override void Init()
    {
        canMove = true;
        base.Init();
        enemy.enemyRoom.OnRoomEnter += OnRoomEnter;
        enemy.enemyStats.OnDeath += () =>
        {
            enemy.enemyRoom.OnRoomEnter -= OnRoomEnter;
        };
        _body = gameObject.GetComponent<Rigidbody2D>();
        _collider = gameObject.GetComponent<Collider2D>();
    }

    public void OnRoomEnter()
    {
        move.Pause();
        _body.velocity = Vector2.zero;
        canMove = true;
        isMoving = false;
        isJumping = false;
        isRolling = false;
        // With 0, the next MakeMove tries up first, because it starts at index currentMove + 1.
        currentMove = 0;
    }

    public override void ChooseAndApplyAction()
    {
        if (!canMove)
        {
            return;
        }

        if (!isMoving)
        {
            MakeMove();
        }
        else if (!isJumping && !bounds.Contains(transform.position))
        {
            // A golem that rolls out of the room lands, and once the snap tween ends it is clamped
            // back onto the bounds edges.
            FinishMove(() =>
            {
                transform.position = new Vector2(Mathf.Min(bounds.xMax, Mathf.Max(bounds.xMin, transform.position.x)),
                    Mathf.Min(bounds.yMax, Mathf.Max(bounds.yMin, transform.position.y)));
            });
        }
    }

    public void MakeMove()
    {
        isMoving = true;
        if (bounds.height == 0)
        {
            var roomPos = enemy.enemyRoom.transform.position;
            // Example: a room at (0, 0) with a 400 by 300 floor gives x from -200 to 200 and y
            // from -150 to 150.
            bounds = new Rect(roomPos.x - enemy.enemyRoom.roomFloorWidth / 2, roomPos.y - enemy.enemyRoom.roomFloorHeight / 2, enemy.enemyRoom.roomFloorWidth, enemy.enemyRoom.roomFloorHeight);
        }
         var mask = 1<<LayerMask.NameToLayer("RisenObstacle") | 1 <<LayerMask.NameToLayer("SunkenObstacle") | 1 << LayerMask.NameToLayer("LevelBoundary");
        // Checks the directions in turn, starting after currentMove, by casting a 9 by 9 box 30
        // units ahead; the first clear one becomes currentMove. From currentMove 1 (up) the order
        // is left, down, right, up. If all four are blocked, currentMove keeps its value.
        for (int i = 0; i < posibleMoves.Count; i++)
        {
            var normalPos = transform.position +
                            posibleMoves[(i + 1 + currentMove) % posibleMoves.Count] * moveCheckDistance;
            var hit = Physics2D.BoxCast(transform.position, Vector2.one * 9, 0, posibleMoves[(i + 1 + currentMove) % posibleMoves.Count], moveCheckDistance, mask);
            if (hit.collider == null)
            {
                currentMove = (i + 1 + currentMove) % posibleMoves.Count;
                break;
            }
        }
        LookToDirection(posibleMoves[currentMove]);
        // The target stops 5 units short of the first obstacle within 1000 units, or lies 1000
        // units out if there is none; it is then clamped and snapped to its tile's center.
        var hitResult = Physics2D.Raycast(transform.position, posibleMoves[currentMove], 1000, mask);
        Vector2 targetPos = transform.position + posibleMoves[currentMove] * 1000;
        if (hitResult.collider != null)
        {
            targetPos = hitResult.point - (Vector2)posibleMoves[currentMove] * 5;
        }
        ClampPosition(ref targetPos);
        targetPos = enemy.enemyRoom.TranslateTileToPosition(enemy.enemyRoom.TranslatePositionToTile(targetPos)) + (Vector2)enemy.enemyRoom.transform.position;
        // 0.003 s per unit: a 200-unit roll takes 0.6 s, after the 0.8 s delay.
        var duration = Vector2.Distance(transform.position, targetPos) * 0.003f;
        Debug.Log("Move");
        isRolling = true;
        transform.DOKill();
        // Pausing the roll, as FinishMove does, kills it and calls FinishMove again one second
        // later; that call returns early while isJumping is still set.
        move = transform.DOMove(targetPos, duration).SetEase(Ease.InOutQuad).SetDelay(0.8f).OnComplete(FinishMove).OnPause(() =>
        {
            move.Kill();
            DOVirtual.DelayedCall(1, () =>
            {
                FinishMove();

            }).SetTarget(this);
        }).SetUpdate(false);
        enemyAnimator.SetTrigger("StartMove");
        rollSound = MasterAudio.PlaySound("desert_dungeon_katamari_roll");
    }

    void ClampPosition(ref Vector2 pos)
    {
        // Keeps objectOffset (20) units from each edge; bounds x -200..200 clamps x to -180..180.
        pos.x = Mathf.Clamp(pos.x, bounds.xMin + objectOffset, bounds.xMax - objectOffset);
        pos.y = Mathf.Clamp(pos.y, bounds.yMin + objectOffset, bounds.yMax - objectOffset);
    }

    private void FinishMove()
    {
        FinishMove(null);
    }

    /// <summary>
    /// Ends a roll only once: while isJumping is set, later calls just clear isRolling. The landing
    /// turns the body static, rumbles the camera, vibrates the controller and stops the roll sound.
    /// The golem then eases over 0.35 s to the center of its current tile, clamped inside the
    /// bounds, and callback runs when that tween completes.
    /// </summary>
    public void FinishMove(System.Action callback = null)
    {
        isRolling = false;
        if (isJumping)
        {
            return;
        }
        Debug.Log("Finished Move");

        _body.bodyType = RigidbodyType2D.Static;
        CameraManager.Instance.Rumble(0.2f, 0.5f, Random.insideUnitSphere.normalized);

        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultStrongEnemyVibrationIntensity"), Constants.GetFloat("defaultStrongEnemyVibrationDuration"));

        if(rollSound != null)
        {
            rollSound.ActingVariation.Stop(false, false);
        }

        move.Pause();
        _body.velocity = Vector2.zero;

        enemyAnimator.SetTrigger("EndMove");
        isJumping = true;

        var tilePosition = enemy.enemyRoom.TranslatePositionToTile(transform.position);
        var targetPos = enemy.enemyRoom.TranslateTileToPosition(tilePosition) + (Vector2)enemy.enemyRoom.transform.position;
        ClampPosition(ref targetPos);
        transform.DOKill();
        transform.DOMove(targetPos, 0.35f).SetEase(Ease.OutQuint).OnComplete(() =>
            {
                _body.velocity = Vector2.zero;
                if (callback != null)
                {
                    callback();
                }

            }).OnPause(() =>
            {
                // If the landing tween is paused, the golem is placed straight on the target.
                transform.position = targetPos;
            }).SetUpdate(false);
    }

    public void OnFinishedMove()
    {
        isJumping = false;
        isMoving = false;
        _body.velocity = Vector2.zero;
    }

    void LookToDirection(Vector3 position)
    {
        // The larger component picks the axis, and a zero vector counts as up because
        // Mathf.Sign(0) is 1. For the axis vectors in posibleMoves, exactly one bool ends up true.
        var isX = Mathf.Abs(position.x) > Mathf.Abs(position.y);
        var sign = Mathf.Sign(isX ? position.x : position.y);

        if (isX)
        {
            if (sign > 0)
            {
                //Right
                enemyAnimator.SetBool("DirectionRight", true);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else if (sign < 0)
            {
                //Left
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", true);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
        }
        else
        {
            if (sign > 0)
            {
                //Up
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", true);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else if (sign < 0)
            {
                //Down
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", true);
            }
        }
    }

    public virtual void OnCollisionEnter2D(Collision2D other)
    {
        // Any of these contacts ends the roll; repeated contacts during the landing return early
        // in FinishMove.
        if (other.gameObject.tag == "Shield"
            || other.gameObject.tag == "LevelBoundary"
            || other.gameObject.tag == "Rock"
            || other.gameObject.tag == "Hole"
            || other.gameObject.tag == "ProyectileBoundary"
            || other.gameObject.tag == "SoftEnemy"
            || other.gameObject.tag == "HardEnemy")
        {
            FinishMove();
        }
    }

    public override void AttackHit(GameObject other)
    {
        if (other.gameObject.tag == "Shield")
        {
            FinishMove();
        }
        // Base damage is dealt only while a roll is under way, not during landing or idle.
        if (isRolling)
        {
            base.AttackHit(other);
        }

    }

    /// <summary>
    /// Stops the roll sound so it doesn't keep playing once the golem is disabled or destroyed.
    /// </summary>
    private void OnDisable()
    {
        if (rollSound != null)
            rollSound.ActingVariation.Stop();
    }

    private void OnDestroy()
    {
        if (rollSound != null)
            rollSound.ActingVariation.Stop();
    }

    protected override void OnDeath()
    {
        if (rollSound != null)
            rollSound.ActingVariation.Stop();
        HeroStatistics.Instance.RegisterKatamarisDeath();
        base.OnDeath();
    }
    public override void HealthDecreasedWhenHit(float newValue)
    {
        // When the axis direction toward the hero matches an entry, currentMove is set one below
        // it, with 0 wrapping to 3, so the next roll checks that direction first. Example: hero
        // above gives index 1, then currentMove 0, so MakeMove tries index 1 first.
        currentMove = posibleMoves.IndexOf(((Vector2)(heroMerchantTransform.position - transform.position)).NormalizeOneDimensional());
        currentMove--;
        if (currentMove == -1)
        {
            currentMove = posibleMoves.Count - 1;
        }

        base.HealthDecreasedWhenHit(newValue);
    }
}
