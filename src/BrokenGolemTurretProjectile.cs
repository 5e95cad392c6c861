/*
 * Moves a turret shot in a straight line along one axis with a DOTween tween and reports its end
 * to the owning BrokenGolemTurretBehaviour. The owner sets projectileDirection and projectileOwner
 * and then calls StartMove. A hit on one of four tags, or the tween running out, ends with
 * ProjectileDestroyed on the owner and destruction of this object.
 */
using DG.Tweening;
using UnityEngine;

public class BrokenGolemTurretProjectile : MonoBehaviour
{
    /// <summary>
    /// Assigned in code by the owner before StartMove.
    /// </summary>
    [HideInInspector]
    public HeroMerchantController.Direction projectileDirection;
    [HideInInspector]
    public GameObject projectileOwner;

    /// <summary>
    /// Visual rotated by StartMove to face the travel direction; the root is spawned unrotated.
    /// </summary>
    public GameObject projectileArt;

    Animator projectileAnimator;

    /// <summary>
    /// Tween created in StartMove and paused on impact.
    /// </summary>
    Tweener flyingMove;

    /// <summary>
    /// Seconds between impact and destruction, which leaves time for the Crash animation.
    /// </summary>
    public float timeToDestroyAfterCrash = 0.3f;

    void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }

    public Tweener StartMove()
    {
        // Each axis tween covers a fixed distance in 3 seconds with linear easing: 500 units
        // horizontally (about 166.7 per second) or 550 vertically (about 183.3 per second).
        // SetUpdate(false) keeps it on scaled time. The art angles treat Front, downward, as 0
        // degrees.
        switch (projectileDirection)
        {
            case HeroMerchantController.Direction.Right:
                flyingMove = transform.DOMoveX(transform.position.x + 500, 3).SetUpdate(false);
                projectileArt.transform.Rotate(Vector3.forward * 90);
                break;
            case HeroMerchantController.Direction.Left:
                flyingMove = transform.DOMoveX(transform.position.x + -500, 3).SetUpdate(false);
                projectileArt.transform.Rotate(Vector3.forward * -90);
                break;
            case HeroMerchantController.Direction.Front:
                flyingMove = transform.DOMoveY(transform.position.y + -550, 3).SetUpdate(false);
                projectileArt.transform.Rotate(Vector3.forward * 0);
                break;
            case HeroMerchantController.Direction.Back:
                flyingMove = transform.DOMoveY(transform.position.y + 550, 3).SetUpdate(false);
                projectileArt.transform.Rotate(Vector3.forward * 180);
                break;
            default:
                // Any other direction tweens to the current position, so the shot stays still for
                // 3 seconds and is then destroyed.
                flyingMove = transform.DOMove(transform.position, 3).SetUpdate(false);
                break;
        }

        // Reaching the end of the tween without a hit removes the shot from the owner's list and
        // destroys it.
        flyingMove.SetEase(Ease.Linear).OnComplete(DestroyNow);
        return flyingMove;
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.tag == "LevelBoundary" || other.gameObject.tag == "Rock"
            || other.gameObject.tag == "Player" || other.gameObject.tag == "Shield")
        {
            projectileOwner.GetComponent<BrokenGolemTurretBehaviour>().AttackHit(other.gameObject);
            projectileAnimator.SetTrigger("Crash");
            // Pausing stops the movement, and a paused tween never reaches OnComplete, so
            // DestroyNow does not run for this shot.
            flyingMove.Pause();
            // As a trigger, the collider stops blocking and raises no more collision callbacks
            // during the crash delay.
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;

            projectileOwner.GetComponent<BrokenGolemTurretBehaviour>().ProjectileDestroyed(this);
            Destroy(gameObject, timeToDestroyAfterCrash);
        }
    }

    public void DestroyNow()
    {
        projectileOwner.GetComponent<BrokenGolemTurretBehaviour>().ProjectileDestroyed(this);
        Destroy(this.gameObject);
    }
}
