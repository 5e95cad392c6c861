/*
 * Moves a tutorial turret shot in a straight line with a DOTween tween and reports its end to the
 * owning TutorialBrokenGolemTurretBehaviour. The owner sets projectileDirection and
 * projectileOwner and then calls StartMove. A hit on one of four tags, or the tween running out,
 * ends with ProjectileDestroyed on the owner and destruction of this object.
 */
using DG.Tweening;
using UnityEngine;

public class TutorialBrokenGolemTurretProjectile : MonoBehaviour
{
    /// <summary>
    /// Assigned in code by the owner before StartMove.
    /// </summary>
    [HideInInspector]
    public HeroMerchantController.Direction projectileDirection;
    [HideInInspector]
    public GameObject projectileOwner;

    /// <summary>
    /// Visual turned by StartMove to face the travel direction.
    /// </summary>
    public GameObject projectileArt;

    Animator projectileAnimator;

    /// <summary>
    /// Created in StartMove and paused on impact.
    /// </summary>
    Tweener flyingMove;

    /// <summary>
    /// Seconds between impact and destruction, long enough for the Crash animation to show.
    /// </summary>
    public float timeToDestroyAfterCrash = 0.3f;

    void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }

    public Tweener StartMove()
    {
        // Axis tweens run 3 seconds with linear easing over 500 units horizontally (about 166.7
        // per second) or 550 vertically (about 183.3 per second), on scaled time because of
        // SetUpdate(false). The art angles take Front as 0 degrees.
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
                // Any other direction tweens to where it already is, so the shot stays still and
                // is destroyed after 3 seconds.
                flyingMove = transform.DOMove(transform.position, 3).SetUpdate(false);
                break;
        }

        // A tween that ends without a hit removes the shot from the owner's list and destroys it.
        flyingMove.SetEase(Ease.Linear).OnComplete(DestroyNow);
        return flyingMove;
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.tag == "LevelBoundary" || other.gameObject.tag == "Rock"
            || other.gameObject.tag == "Player" || other.gameObject.tag == "Shield")
        {
            projectileOwner.GetComponent<TutorialBrokenGolemTurretBehaviour>().AttackHit(other.gameObject);
            projectileAnimator.SetTrigger("Crash");
            // A paused tween never reaches OnComplete, so DestroyNow does not run after a hit.
            flyingMove.Pause();
            // The trigger collider stops blocking and raises no more collision callbacks while the
            // crash plays.
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;

            projectileOwner.GetComponent<TutorialBrokenGolemTurretBehaviour>().ProjectileDestroyed(this);
            Destroy(gameObject, timeToDestroyAfterCrash);
        }
    }

    public void DestroyNow()
    {
        projectileOwner.GetComponent<TutorialBrokenGolemTurretBehaviour>().ProjectileDestroyed(this);
        Destroy(gameObject);
    }
}
