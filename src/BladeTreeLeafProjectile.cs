/*
 * Moves a leaf projectile that bounces off level walls and crashes after too many bounces or on
 * touching the player or a shield. StartMove aims at the hero when a raycast's first hit is tagged
 * Player or ActionArea, and otherwise picks a random direction. MoveTowards box-casts along the
 * direction, tweens the leaf linearly to just short of the hit, and on completion Bounce reflects
 * the direction off the stored hit normal and casts again. The hit field links each MoveTowards to
 * the next Bounce. When no tween is running, Update steers by rigidbody velocity with a front ray
 * and two side rays. StopProjectile plays the crash, makes the collider a trigger and schedules
 * destruction.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class BladeTreeLeafProjectile : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Units per second: the divisor for tween durations and the velocity magnitude in Update.
    /// StopProjectile sets it to zero.
    /// </summary>
    private float speed = 400;
    /// <summary>
    /// Bounces allowed before a crash. The counter must exceed this value, so 5 permits five
    /// reflections.
    /// </summary>
    private int maxNumberOfCollisions = 5;
    /// <summary>
    /// Degrees the side rays in Update are rotated either way from the travel direction.
    /// </summary>
    public float checkAngle = 45f;
    public float timeToDestroyAfterCrash = 0.3f;
    [HideInInspector]
    public Vector2 projectileDirection;
    [HideInInspector]
    public GameObject projectileOwner;
    public GameObject projectileArt;
    /// <summary>
    /// Length of the front and side rays cast in Update.
    /// </summary>
    public float colliderDistace;

    private Animator projectileAnimator;
    private bool isMoving;
    private int currentNumberOfCollisions;
    private Rigidbody2D body;
    /// <summary>
    /// Layers the leaf bounces off. It is set in StartMove and used by the box cast in MoveTowards
    /// and by the rays in Update.
    /// </summary>
    private LayerMask mask;
    /// <summary>
    /// Result of the latest box cast in MoveTowards. Bounce reflects off its normal.
    /// </summary>
    private RaycastHit2D hit;
    /// <summary>
    /// The side ray directions are assigned only after a bounce inside Update, so before that they
    /// are zero vectors.
    /// </summary>
    private Vector2 projectileRightDirection;
    private Vector2 projectileLeftDirection;
    #endregion

    #region Start Methods
    void Start()
    {
        projectileAnimator = GetComponent<Animator>();
        
        if (body == null)
        {
            body = gameObject.GetComponent<Rigidbody2D>();
        }
    }

    public void StartMove()
    {
        // ShootProjectile calls StartMove right after Instantiate, before Start has run, so the
        // components are fetched here too.
        if (projectileAnimator == null)
        {
            projectileAnimator = GetComponent<Animator>();
        }
        if (body == null)
        {
            body = gameObject.GetComponent<Rigidbody2D>();
        }
        mask = LayerMask.GetMask("LevelBoundary", "RisenObstacle", "EnemyBoundary");
        // The sight check uses a wider mask than the bounce mask. Anything on these layers that
        // lies between the leaf and the hero becomes the first hit, and the leaf then flies in a
        // random direction.
        LayerMask projectileMask = LayerMask.GetMask("Default", "RisenObstacle", "SunkenObstacle", "EnemyBoundary");
        Vector2 toPlayer = (HeroMerchant.Instance.transform.position - transform.position).normalized;
        RaycastHit2D checkPlayer = Physics2D.Raycast(transform.position, toPlayer, 1000.0f, projectileMask);
        bool isPlayer = false;
        if (checkPlayer.collider)
        {
            isPlayer = checkPlayer.collider.tag == "Player" || checkPlayer.collider.tag == "ActionArea";
        }

        // The 3D random point is normalized before the cast to Vector2 drops z, so the 2D vector
        // can be shorter than 1. Only its direction feeds the box cast.
        projectileDirection = isPlayer ? toPlayer : (Vector2)Random.insideUnitSphere.normalized;

        // The first flight chains to Bounce. The counter and isMoving are set after the tween is
        // created.
        MoveTowards(projectileDirection).OnComplete(Bounce);
        currentNumberOfCollisions = 0;
        isMoving = true;
    }

    private void Bounce()
    {
        currentNumberOfCollisions++;
        // The counter counts completed flights: completions 1 to 5 reflect again and the sixth
        // stops the leaf.
        if (currentNumberOfCollisions <= maxNumberOfCollisions)
        {
            // Example: travelling (1,0) into a wall with normal (-1,0) reflects to (-1,0), scaled
            // to (-400,0). MoveTowards only uses its direction.
            projectileDirection = (Vector3.Reflect(projectileDirection, hit.normal)).normalized * speed;
            MoveTowards(projectileDirection).OnComplete(Bounce);
        }
        else
        {
            StopProjectile();
        }
    }

    private Tweener MoveTowards(Vector2 _direction)
    {
        projectileDirection = _direction;
        // Side of the square box cast, also used as the distance the leaf stops short of the hit.
        float boxCastOffset = 16;

        hit = Physics2D.BoxCast((Vector2)transform.position, Vector2.one * boxCastOffset, 0, projectileDirection, 1000.0f, mask);
        // Any running tween on the transform is killed, so only the new flight moves the leaf.
        transform.DOKill();

        if (hit.collider != null)
        {
            Vector2 hitPos = hit.point - (Vector2)transform.position;
            // Example: a hit 100 units away gives a target 84 units along the same line.
            hitPos = ((hitPos.magnitude - boxCastOffset) * hitPos.normalized) + (Vector2)transform.position;

            // The duration uses the full distance to the hit point. At speed 400, 100 units gives
            // 0.25 s, so the 84-unit move runs at 336 units per second.
            return transform.DOMove(hitPos, Vector2.Distance(transform.position, hit.point) / speed).SetEase(Ease.Linear).SetUpdate(false);
        }
        else
        {
            // Nothing within 1000 units in this direction, so the leaf crashes where it is.
            StopProjectile();
            return null;
        }
    }
    #endregion

    #region Update Methods
    public void Update()
    {
        // Ray handling only applies while no bounce tween is driving the leaf.
        if (isMoving && !DOTween.IsTweening(transform))
        {
            RaycastHit2D frontHit = Physics2D.Raycast(transform.position, projectileDirection, colliderDistace, mask);
            RaycastHit2D rightHit = Physics2D.Raycast(transform.position, projectileRightDirection, colliderDistace, mask);
            RaycastHit2D leftHit = Physics2D.Raycast(transform.position, projectileLeftDirection, colliderDistace, mask);

            if (frontHit.collider == null && leftHit.collider != null)
            {
                frontHit = leftHit;
                projectileDirection = projectileLeftDirection;
            }
            if (frontHit.collider == null && rightHit.collider != null)
            {
                frontHit = rightHit;
                projectileDirection = projectileRightDirection;
            }

            if (frontHit.collider != null)
            {
                currentNumberOfCollisions++;

                // After the limit is passed the leaf crashes and stops, and isMoving is cleared so
                // the reflection below is skipped.
                if (currentNumberOfCollisions > maxNumberOfCollisions)
                {
                    projectileAnimator.SetTrigger("Crash");
                    PlayLeafBreakSound();
                    StopLeafMoveSound();

                    gameObject.GetComponent<CircleCollider2D>().isTrigger = true;
                    Destroy(this.gameObject, timeToDestroyAfterCrash);

                    StopProjectile();
                    isMoving = false;
                    body.velocity = Vector2.zero;
                }

                if (isMoving)
                {
                    // The reflected velocity also rebuilds the side ray directions at plus and
                    // minus checkAngle from the new heading.
                    projectileDirection = (Vector3.Reflect(projectileDirection, frontHit.normal)).normalized * speed;
                    projectileRightDirection = ((Vector3)projectileDirection).RotateVector(checkAngle);
                    projectileLeftDirection = ((Vector3)projectileDirection).RotateVector(-checkAngle);
                    body.velocity = projectileDirection;
                }
            }
        }
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if(other.gameObject.tag == "Player" || other.gameObject.tag == "Shield")
        {
            // The owner's AttackHit deals damage only for the Player tag. A Shield hit still ends
            // the leaf.
            projectileOwner.GetComponent<BladeTreeSproutBehaviour>().AttackHit(other.gameObject);

            // Setting the counter to the maximum makes Bounce's increment exceed it, so the call
            // stops the projectile.
            currentNumberOfCollisions = maxNumberOfCollisions;
            Bounce();
        }
    }

    public void StopProjectile()
    {
        projectileAnimator.SetTrigger("Crash");
        PlayLeafBreakSound();
        StopLeafMoveSound();

        // Killing without completing keeps the pending OnComplete Bounce from firing.
        transform.DOKill(false);
        gameObject.GetComponent<CircleCollider2D>().isTrigger = true;
        // Removal waits timeToDestroyAfterCrash seconds, 0.3 by default, after the Crash trigger.
        Destroy(this.gameObject, timeToDestroyAfterCrash);

        isMoving = false;

        body.velocity = Vector2.zero;

        isMoving = false;
        speed = 0;
    }

    public void DestroyNow()
    {
        Destroy(this.gameObject);
    }

    public void PlayLeafMoveSound()
    {
    }

    public void StopLeafMoveSound()
    {
        // Stops every playing instance of this sound, not just this leaf's.
        MasterAudio.StopAllOfSound("forest_dungeon_bladetreesprout_leaf");
    }

    public void PlayLeafBreakSound()
    {
    }
    #endregion
}
