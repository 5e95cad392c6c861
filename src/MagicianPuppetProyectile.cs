/*
 * A magician projectile spirals outward from its parent's origin. StartMove begins a step that
 * reschedules itself, raising angle and radius every 0.01 s and placing the projectile at that
 * polar point in local space. Hitting a boundary, rock, player or shield reports to the owner when
 * it isn't null, plays the crash and destroys the object after a delay.
 */
using UnityEngine;

public class MagicianPuppetProyectile : MonoBehaviour
{
    [HideInInspector]
    public Vector2 projectileDirection;
    public ParticleSystem particles;
    private Animator projectileAnimator;
    [HideInInspector]
    public GameObject projectileOwner;
    private bool isMoving;

    public int angle;
    private int radius = 0;
    public float timeToDestroyAfterCrash = 0.3f;
    public int angleIncremment = 3;
    private int radiusIncremment = 1;

    // Start is called before the first frame update
    void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }

    void Moving()
    {
        if (isMoving)
        {
            angle = angle + angleIncremment;
            radius = radius + radiusIncremment;
            // Radius grows 1 per step and angle 3 by default, so after 100 steps the projectile
            // sits 100 units out and its angle has advanced by 300.
            transform.localPosition = (Extensions.GetVectorFromAngle(angle)).normalized * (float)radius;
            Invoke("Moving", 0.01f);
        }
    }

    public void StartMove()
    {
        isMoving = true;
        Moving();
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.tag == "LevelBoundary"
            || other.gameObject.tag == "Rock"
            || other.gameObject.tag == "Player"
            || other.gameObject.tag == "Shield")
        {
            if (projectileOwner != null)
            {
                projectileOwner.GetComponent<MagicianPuppetBehaviour>().AttackHit(other.gameObject);
            }
            projectileAnimator.SetTrigger("Crash");
            if (particles)
            {
                var partSys = Instantiate(particles.gameObject, transform.parent);
                partSys.transform.position = transform.position;
            }
            GetComponent<BoxCollider2D>().isTrigger = true;
            DestroyNow();
        }
    }

    public void DestroyNow()
    {
        Invoke("DestroySelf", timeToDestroyAfterCrash);
        // Clearing the flag stops the spiral, because Moving checks it before rescheduling itself.
        isMoving = false;
    }

    private void DestroySelf()
    {
        Destroy(gameObject);
    }
}
