/*
 * Moves a straight-line fire projectile like the elemental's, but the owner is the desert boss
 * itself, whose AttackHit receives each hit. It looks up its Animator lazily when needed and stops
 * its particles when its flight ends without a hit.
 */
using DG.Tweening;
using UnityEngine;

public class DesertBossFireProyectile : MonoBehaviour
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
        // 1000 units over 2.5 seconds at constant speed; DestroyNow runs only if the flight
        // finishes without a hit.
        flyingMove = transform.DOMove(transform.position + (Vector3) projectileDirection.normalized * 1000, 2.5f)
            .SetUpdate(false);
        // Angle measures counter-clockwise from right, so a direction of (-1,0) faces 180 degrees;
        // the int cast drops any fraction.
        transform.eulerAngles = Vector3.forward * ((int) (Angle(Vector2.right, projectileDirection)) % 360);
        flyingMove.SetEase(Ease.Linear);
        flyingMove.OnComplete(DestroyNow);

        return flyingMove;
    }

    public static float Angle(Vector2 me, Vector2 other)
    {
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
                projectileOwner.GetComponent<DesertBossBehaviour>().AttackHit(other.gameObject);
            }

            // A collision can arrive before Start has run, so the Animator is fetched here too,
            // and the trigger is set only if one exists.
            if (!projectileAnimator)
                projectileAnimator = GetComponent<Animator>();
            if (projectileAnimator)
                projectileAnimator.SetTrigger("Crash");

            if (particles)
            {
                GameObject p = Instantiate(particles.gameObject, transform.parent);
                p.transform.position = transform.position;
            }

            flyingMove.Pause();
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            Destroy(gameObject, timeToDestroyAfterCrash);
        }
    }

    public void DestroyNow()
    {
        if (particles)
            particles.Stop();
        // Particles are stopped first so the effect can fade out during the 5 second wait before
        // removal.
        Invoke("DestroySelf", 5f);
    }

    private void DestroySelf()
    {
        Destroy(gameObject);
    }
}
