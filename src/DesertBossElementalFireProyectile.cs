/*
 * Moves a fire projectile from the elemental's ring burst in a straight line. When it hits a wall,
 * rock, shield or the player, it reports the hit to the owning elemental's AttackHit and crashes.
 * projectileDirection must be set before StartMove is called.
 */
using DG.Tweening;
using UnityEngine;

public class DesertBossElementalFireProyectile : MonoBehaviour
{
    [HideInInspector] public Vector2 projectileDirection;
    public ParticleSystem particles;
    [HideInInspector] public GameObject projectileOwner;
    public GameObject projectileArt;
    private Animator projectileAnimator;
    private Tweener flyingMove;
    public float timeToDestroyAfterCrash = .3f;

    void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }


    public Tweener StartMove()
    {
        // Flies 1000 units in 2.5 seconds, a linear 400 units per second. If nothing is hit,
        // DestroyNow removes the projectile 5 seconds after it arrives.
        flyingMove = transform.DOMove(transform.position + (Vector3) projectileDirection.normalized * 1000, 2.5f)
            .SetUpdate(false);
        transform.eulerAngles = Vector3.forward * ((int) (Angle(Vector2.right, projectileDirection)) % 360);
        flyingMove.SetEase(Ease.Linear);
        flyingMove.OnComplete(DestroyNow);

        return flyingMove;
    }

    public static float Angle(Vector2 me, Vector2 other)
    {
        // Returns the counter-clockwise angle from me to other, from 0 to 360. Vector2.Angle is
        // unsigned, and the cross product's z is positive when other lies clockwise of me. For
        // example, (0,-1) against right gives 360-90=270.
        float angle = Vector2.Angle(other, me);
        if (Vector3.Cross(other, me).z > 0)
            angle = 360 - angle;
        return angle;
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.tag == "LevelBoundary" || other.gameObject.tag == "Rock" ||
            other.gameObject.tag == "Player" || other.gameObject.tag == "Shield")
        {
            if (projectileOwner != null)
            {
                projectileOwner.GetComponent<DesertBossElementalBehaviour>().AttackHit(other.gameObject);
            }

            projectileAnimator.SetTrigger("Crash");

            if (particles)
            {
                GameObject p = Instantiate(particles.gameObject, transform.parent);
                p.transform.position = transform.position;
            }

            // Pausing the tween and making the collider a trigger stop further movement and
            // collisions during the short crash before destruction.
            flyingMove.Pause();
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            Destroy(gameObject, timeToDestroyAfterCrash);
        }
    }

    public void DestroyNow()
    {
        Invoke("DestroySelf", 5f);
    }

    private void DestroySelf()
    {
        Destroy(gameObject);
    }
}
