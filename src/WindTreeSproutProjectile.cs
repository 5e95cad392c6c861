/*
 * Homing projectile that starts along one of four directions at 300 units per second and, over
 * half a second, bends its Rigidbody2D velocity toward the hero's current position. StartMove must
 * run after projectileDirection is set. It drives a 0 to 1 tween whose update blends the two
 * velocities, and it schedules destruction after 3 seconds. Collisions with boundaries, chests,
 * rocks, the player or a shield report the hit to the owning WindTreeSproutBehaviour, stop the
 * tweens and motion, and destroy the object shortly after.
 */
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine;

public class WindTreeSproutProjectile : MonoBehaviour
{
    [HideInInspector]
    public HeroMerchantController.Direction projectileDirection;

    private DG.Tweening.Tween destroy;

    [HideInInspector]
    public GameObject projectileOwner;

    public GameObject projectileArt;

    private Animator projectileAnimator;

    private Rigidbody2D body;

    private DG.Tweening.Tweener flyingMove;

    public float timeToDestroyAfterCrash = 0.3f;

    private void Start()
    {
        projectileAnimator = GetComponent<Animator>();
        body = GetComponent<Rigidbody2D>();
    }

    public DG.Tweening.Tweener StartMove()
    {
        Transform heroTransform = HeroMerchant.Instance.transform;
        float stuff = 0;
        float flyingMovingTimeDefinition = 0.5f, destroyTimerSeconds = 3f;

        // StartMove is called right after Instantiate, before Start has run, so the body is
        // fetched here as well.
        if (body == null)
        {
            body = GetComponent<Rigidbody2D>();
        }

        Vector2 velocity = GetVectorFromDirection() * 300f;
        body.velocity = Vector2.zero;

        // stuff rises from 0 to 1 over 0.5 seconds with InSine easing; once the tween ends, the
        // last velocity set stays on the body.
        flyingMove = DOTween.To(() => stuff, x => stuff = x, 1, flyingMovingTimeDefinition).SetUpdate(false)
            .OnUpdate(() =>
            {
                //if x is 0 (beginning), it will continue with the same velocity as in the beginning. If it is 1 (ending), it'll continue with HeroMerchant's velocity as direction. The rest is within range

                Vector2 newVelocity = (Vector2)(HeroMerchant.Instance.transform.position - transform.position).normalized * 300f;

                float angle = Extensions.GetAngleFromVector(velocity, newVelocity);
                // Example: initial (300,0) and hero direction (212,212) at stuff 0.5 blend to
                // (256,106). When the returned angle lies between 90 and 270, the projectile keeps
                // its initial velocity instead of turning back.
                if (velocity == Vector2.zero || angle < 90 || angle > 270)
                {
                    body.velocity = (1 - stuff) * velocity + newVelocity * stuff;
                }
                else
                {
                    body.velocity = velocity;
                }
            })
            .SetEase(Ease.InSine);

        // Removes the projectile after 3 seconds if it hits nothing; OnDestroy and DestroyNow kill
        // this timer.
        destroy = DOVirtual.DelayedCall(destroyTimerSeconds, DestroyNow, true).SetUpdate(false);

        return flyingMove;
    }

    private Vector2 GetVectorFromDirection()
    {
        // A direction with no case leaves the vector zero.
        Vector2 directionVector = Vector2.zero;
        switch (projectileDirection)
        {
            case HeroMerchantController.Direction.Back:
                directionVector = Vector2.up;
                break;
            case HeroMerchantController.Direction.Front:
                directionVector = Vector2.down;
                break;
            case HeroMerchantController.Direction.Right:
                directionVector = Vector2.right;
                break;
            case HeroMerchantController.Direction.Left:
                directionVector = Vector2.left;
                break;
        }

        return directionVector;
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.tag == "LevelBoundary" || other.gameObject.tag == "Chest" || other.gameObject.tag == "Rock" || other.gameObject.tag == "Player" || other.gameObject.tag == "Shield")
        {
            if (projectileOwner)
            {
                projectileOwner.GetComponent<WindTreeSproutBehaviour>().AttackHit(other.gameObject);
                projectileAnimator.SetTrigger("Crash");
            }

            // Kills every tween on the object and zeroes the velocity so the projectile stops
            // where it hit.
            transform.DOKill();
            body.DOKill();
            flyingMove.Kill();
            body.velocity = Vector2.zero;
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;

            Destroy(gameObject, timeToDestroyAfterCrash);
        }
    }

    void OnDestroy()
    {
        // Killing the timer here keeps it from calling DestroyNow on an object that is already
        // gone.
        destroy.Kill();
    }

    public void DestroyNow()
    {
        destroy.Kill();
        Destroy(gameObject);
    }

}
