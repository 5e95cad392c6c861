/*
 * Moves a bug in random hops with DOTween and kills it when the player touches it. Start builds
 * the obstacle layer mask and calls Move. Move raycasts in a random direction and tweens to a
 * point short of any hit. When a move finishes, OnMoveEnded waits a random delay and then calls
 * Move again. A player trigger sets isDead, which ends that loop, stops the transform tweens and
 * activates the optional death object.
 */
using UnityEngine;
using DG.Tweening;
using EvsaLin.Platforms;

public class Buggies : MonoBehaviour
{
    public float speed = 40;
    public float moveDistance = 40;
    public float minRandomTimeBetweenMoves = 3.5f;
    public float maxRandomTimeBetweenMoves = 10;
    public bool freezeY = false;
    public bool lookToDirection = false;
    public Ease movementEase;

    public GameObject spawnAtDeath;

    bool isDead = false;

    LayerMask mask;

    Animator bugAnimator;
    Tween nextMovemment;

    private void Start()
    {
        bugAnimator = GetComponent<Animator>();
        // Bitmask of the four named layers; the raycast in Move only detects colliders on these.
        mask = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("RisenObstacle"))
            | (1 << LayerMask.NameToLayer("SunkenObstacle")) | (1 << LayerMask.NameToLayer("EnemyBoundary"));
        Move();
    }
    void Move()
    {
        if (transform != null && !isDead)
        {
            Vector2 direction = Random.insideUnitCircle;
            if (freezeY)
            {
                direction.y = 0;
            }
            direction = direction.normalized;
            RaycastHit2D hitInfo = Physics2D.Raycast(transform.position, direction, moveDistance, mask);

            Vector2 position = transform.position + (Vector3)direction * moveDistance;
            if (hitInfo.collider != null)
            {
                // Stops 10 units short of the hit: a wall 30 units away gives a target 20 units
                // along the direction.
                position = (Vector2)hitInfo.point - (Vector2)transform.position;
                position = position.normalized * (position.magnitude - 10);
                position += (Vector2)transform.position;
            }
            float dist = Vector2.Distance(transform.position, position);

            // Hops of 15 units or less are skipped, and this path schedules no further Move, so
            // the bug stays still. Otherwise the duration is distance over speed, e.g. 20 / 40 =
            // 0.5 seconds.
            if (dist > 15)
            {
                bugAnimator.SetTrigger("StartMoving");
                dist = dist / speed;
                transform.DOMove(position, dist).SetEase(movementEase).OnComplete(() => OnMoveEnded()).SetUpdate(false);
                if (lookToDirection)
                {
                    transform.DORotate(Vector3.forward * Vector2.right.GetAngleFromVector(direction * 0.5f), dist).SetUpdate(false);
                }
                else
                {
                    // Mirrors the sprite to face left or right; the death force below reuses this
                    // sign to push the spawned object the way the bug faces.
                    transform.localScale = new Vector3(direction.x < 0 ? -1 : 1, 1, 1);
                }
            }
            else
            {
                bugAnimator.SetTrigger("Stop");
            }
        }
    }
    void OnMoveEnded()
    {
        bugAnimator.SetTrigger("Stop");
        nextMovemment = DOVirtual.DelayedCall(Random.Range(minRandomTimeBetweenMoves, maxRandomTimeBetweenMoves), () => Move(), true).SetUpdate(false);
    }
    private void OnDestroy()
    {
        if (nextMovemment != null)
        {
            nextMovemment.Kill();
        }
        this.DOKill();
    }
    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player" && !isDead)
        {
            bugAnimator.SetTrigger("Explode");
            transform.DOKill();
            isDead = true;
            if(spawnAtDeath)
            {
                spawnAtDeath.SetActive(true);
                spawnAtDeath.GetComponent<Rigidbody2D>().AddForce(transform.localScale.x * Vector2.right * 3000f);
            }
            Platform.Achievements.AddToStatValue("BUG_KILLED_NUM", 1);
        }
    }
}
