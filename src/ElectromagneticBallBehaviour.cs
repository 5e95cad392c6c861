/*
 * Moves a ball enemy that bounces endlessly between level boundaries. The first move goes in a
 * random direction, and each finished move reflects off the surface it reached, chaining another
 * tween. The Attacking state marks a move as running so ChooseAndApplyAction does not start
 * another; death kills the tween chain and the ball is destroyed when its animation ends.
 */
using DG.Tweening;
using UnityEngine;

public class ElectromagneticBallBehaviour : EnemyBehaviour
{
    #region ATTRIBUTES

    LayerMask mask;

    Vector2 rightCheckerDirection, leftCheckerDirection;

    Rigidbody2D body;
    RaycastHit2D hit;
    float checkAngle = 30, colliderDistace = 30;
    Vector2 direction = Vector2.zero;

    #endregion

    #region INIT

    void Start()
    {
        // Only level boundaries, risen obstacles and enemy boundaries stop the ball.
        mask = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("EnemyBoundary");
        body = GetComponent<Rigidbody2D>();
    }

    void OnEnable()
    {
        // If the ball is re-enabled after dying, it is destroyed immediately rather than resuming.
        if (enemy != null && enemy.enemyStats != null)
        {
            if (enemy.enemyStats.isAlive)
            {
                enemyState = EnemyState.Idle;
            }
            else
            {
                DeathanimationFinished();
            }
        }
    }

    #endregion

    #region MOVEMENT

    public override void ChooseAndApplyAction()
    {
        if (canMove && enemyState != EnemyState.Attacking)
        {
            MoveTowards(Random.insideUnitCircle).OnComplete(Bounce);
        }
    }

    void Bounce()
    {
        // Reflects the travel direction about the normal of the surface found by the last BoxCast.
        direction = Vector2.Reflect(direction, hit.normal).normalized;
        MoveTowards(direction).OnComplete(Bounce);
    }

    DG.Tweening.Tweener MoveTowards(Vector2 _direction)
    {
        enemyState = EnemyState.Attacking;
        direction = _direction;

        float ballRadius = 16;

        // Sweeps a 16-unit box up to 1000 units along the direction; DOKill first stops any move
        // still running.
        hit = Physics2D.BoxCast(transform.position, Vector2.one * ballRadius, 0, direction, 1000, mask);
        transform.DOKill();
        if (hit.collider != null)
        {
            Vector2 newHit = hit.point - (Vector2)transform.position;
            // Stops ballRadius short of the hit so the ball does not sink into the wall.
            newHit = (newHit.magnitude - ballRadius) * newHit.normalized + (Vector2)transform.position;

            // Duration is the distance divided by four times speed: with 200 units and speed 25
            // this is 2 seconds.
            return transform.DOMove(newHit, Vector2.Distance(transform.position, hit.point) / (enemy.enemyStats.speed * 4)).SetEase(Ease.Linear).SetUpdate(false);
        }
        return transform.DOMove(hit.point, Vector2.Distance(transform.position, hit.point) / (enemy.enemyStats.speed * 4)).SetEase(Ease.Linear).SetUpdate(false);

    }

    protected override void OnDeath()
    {
        // Killing the tween ends the Bounce chain, since each bounce starts only from a completed
        // move.
        transform.DOKill();
        enemyState = EnemyState.Idle;
        ForbidEnemyMovement();
        enemyAnimator.SetTrigger("Death");
        base.OnDeath();
    }

    public void DeathanimationFinished()
    {
        Destroy(gameObject);
    }

    #endregion
}
