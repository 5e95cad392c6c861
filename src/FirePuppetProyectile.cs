/*
 * A fire projectile flies straight along projectileDirection until it hits a boundary, rock,
 * player or shield, or until its flight tween ends. The owner sets projectileDirection and
 * projectileOwner, then calls StartMove. A crash reports the hit to the owner's
 * FirePuppetBehaviour and stops the flight, and the object is destroyed after a short delay.
 */
using DG.Tweening;
using UnityEngine;

public class FirePuppetProyectile : MonoBehaviour
{
    [HideInInspector]
    public Vector2 projectileDirection;
    public ParticleSystem particles;
    public Transform rotator;

    [HideInInspector]
    public GameObject projectileOwner;

    public GameObject projectileArt;

    private Animator projectileAnimator;

    private Tweener flyingMove;
    public float timeToDestroyAfterCrash = 0.3f;

    // Start is called before the first frame update
    void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }

    public Tweener StartMove()
    {
        var originalAngle = Extensions.GetAngleFromVector(Vector3.right, projectileDirection.normalized);
        var time = 0f;
        float amplitude = 0;
        float frequency = 2.5f;
        float speed = 8.5f;
        // The tween only drives time from 0 to 20π over frequency (2.5) seconds, and OnUpdate does
        // the moving. With amplitude 0 the sine term adds nothing, so the heading stays at
        // originalAngle. SetUpdate(false) keeps the tween on scaled time.
        flyingMove = DOTween.To(() => time, value => time = value, 10 * Mathf.PI * 2, frequency).
            OnUpdate(() =>
            {
                var angle = Mathf.Sin(time) * amplitude;
                rotator.eulerAngles = Vector3.forward * (originalAngle + angle);
                // Moves 8.5 units per 1/60 s frame, scaled by the frame's delta time, so 510 units
                // per second at any frame rate.
                transform.Translate(rotator.right * speed * 60f * Time.deltaTime);
                
            }).SetUpdate(false);

        flyingMove.SetEase(Ease.Linear);
        // A projectile that flies the full 2.5 s without a crash is destroyed at once.
        flyingMove.OnComplete(DestroyNow);
        return flyingMove;
    }

    /// <summary>
    /// Returns the angle from other to me in the 0..360 range, measured clockwise. For me (0,1) and
    /// other (1,0), Vector2.Angle gives 90 and the cross z is 1, so the result is 270.
    /// </summary>
    public static float Angle(Vector2 me, Vector2 other)
    {
        float angle = Vector2.Angle(other, me);
        float crossZ = Vector3.Cross(other, me).z;

        if (crossZ > 0)
        {
            angle = 360f - angle;
        }

        return angle;
    }
    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.tag == "LevelBoundary"
            || other.gameObject.tag == "Rock"
            || other.gameObject.tag == "Player"
            || other.gameObject.tag == "Shield")
        {
            projectileOwner.GetComponent<FirePuppetBehaviour>().AttackHit(other.gameObject);
            projectileAnimator.SetTrigger("Crash");
            if (particles)
            {
                var partSys = Instantiate(particles.gameObject, transform.parent);
                partSys.transform.position = transform.position;
            }
            // While paused, the tween can't reach OnComplete, so only the delayed Destroy below
            // removes the crashed projectile.
            flyingMove.Pause();

            // As a trigger the collider raises no more collisions, so the crash can't repeat
            // during the delay.
            GetComponent<BoxCollider2D>().isTrigger = true;
            Destroy(gameObject, timeToDestroyAfterCrash);
        }
    }

    public void DestroyNow()
    {
        DestroySelf();
    }

    private void DestroySelf()
    {
        Destroy(gameObject);
    }
}
