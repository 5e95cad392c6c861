/*
 * Places a shot from its shooter's facing, sends it in a straight line with a DOTween tween and
 * hands every 2D collision to the subclass's DealDamage. InitializeProjectile must run before
 * StartMove, because it sets the direction the tween follows; otherwise the shot goes right.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A projectile the hero shoots, such as the bow's arrows: it flies straight the way the hero faced when
/// shooting, hurts what it runs into (DealDamage) and is gone at the end of its flight.
/// </summary>
public abstract class HeroMerchantProjectile : MonoBehaviour
{
    [HideInInspector]
    public HeroMerchant projectileOwner;
    [HideInInspector]
    public Animator projectileAnimator;
    [HideInInspector]
    public Tweener flyingMove;
    [HideInInspector]
    public Rigidbody2D body;

    public float timeToDestroyAfterCrash = 0.3f;
    public float flightDistance = 300f;

    private Vector2 _direction = Vector2.right;

    public void InitializeProjectile(HeroMerchant owner, HeroMerchantController.Direction direction, bool isSecondaryAttack)
    {
        projectileOwner = owner;
        projectileAnimator = GetComponent<Animator>();
        body = GetComponent<Rigidbody2D>();

        // Back maps to screen up and Front to screen down; any other value falls to right.
        switch (direction)
        {
            case HeroMerchantController.Direction.Left:
                _direction = Vector2.left;
                break;
            case HeroMerchantController.Direction.Back:
                _direction = Vector2.up;
                break;
            case HeroMerchantController.Direction.Front:
                _direction = Vector2.down;
                break;
            default:
                _direction = Vector2.right;
                break;
        }
        // Example: Back gives atan2(1, 0) = 90°, Left gives 180° and Front gives -90°.
        transform.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(_direction.y, _direction.x) * Mathf.Rad2Deg);

        if (projectileAnimator)
        {
            projectileAnimator.SetBool("SecondaryAttack", isSecondaryAttack);
        }
    }

    public void StartMove(float timeToReachDestiny)
    {
        // The target is fixed from the current position: flightDistance 300 over 0.5 seconds is a
        // steady 600 units per second, and SetUpdate(false) keeps the tween on scaled time.
        flyingMove = transform.DOMove(transform.position + (Vector3)_direction * flightDistance, timeToReachDestiny)
            .SetEase(Ease.Linear)
            .OnComplete(() => Destroy(gameObject))
            .SetUpdate(false);
    }

    protected abstract void DealDamage(GameObject other);

    public virtual void OnCollisionEnter2D(Collision2D other)
    {
        DealDamage(other.gameObject);
    }
}
