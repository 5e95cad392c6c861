/*
 * Projectile that flies in a straight line from its spawn point, with its art rotated to
 * projectileDirection, and crashes on boundaries, rocks, the player or a shield. StartMove must be
 * called after projectileDirection is set; it tweens the transform and destroys the object when
 * the flight ends. A collision first reports the hit to the owning SporeBushBehaviour, then pauses
 * the tween and destroys the object after a short delay.
 */
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine;

public class SporeBushProjectile : MonoBehaviour
{
    [HideInInspector]
    public Vector2 projectileDirection;

    public ParticleSystem particles;

    [HideInInspector]
    public GameObject projectileOwner;

    public GameObject projectileArt;

    private Animator projectileAnimator;

    private DG.Tweening.Tweener flyingMove;

    public float timeToDestroyAfterCrash = 0.3f;

    private void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }

    public DG.Tweening.Tweener StartMove()
    {
        // Covers 500 units in 3 seconds with linear easing, about 167 units per second.
        flyingMove = transform.DOMove(transform.position + (Vector3)projectileDirection.normalized * 500, 3f).SetUpdate(false);

        projectileArt.transform.eulerAngles = new Vector3(0f, 0f, Angle(Vector2.right, projectileDirection) + 90);

        flyingMove.SetEase(Ease.Linear);
        flyingMove.OnComplete(DestroyNow);

        return flyingMove;
    }

    public static float Angle(Vector2 me, Vector2 other)
    {
        var angle = Vector2.Angle(other, me);
        // Vector2.Angle is unsigned, so the sign of the cross product picks the side: me = right
        // and other = down gives 90 with z = 1, returning 270; other = up gives z = -1 and returns
        // 90.
        return Vector3.Cross(other, me).z > 0 ? 360 - angle : angle;
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.tag == "LevelBoundary" || other.gameObject.tag == "Rock" || other.gameObject.tag == "Player" || other.gameObject.tag == "Shield")
        {
            if (projectileOwner)
            {
                projectileOwner.GetComponent<SporeBushBehaviour>().AttackHit(other.gameObject);
            }

            projectileAnimator.SetTrigger("Crash");

            if (particles)
            {
                var effect = Instantiate(particles.gameObject, transform.parent);
                effect.transform.position = transform.position;
            }
            flyingMove.Pause();

            // As a trigger the collider stops raising collision callbacks and pushing bodies while
            // the crash animation plays for timeToDestroyAfterCrash seconds.
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            Destroy(gameObject, timeToDestroyAfterCrash);
        }
    }

    public void DestroyNow()
    {
        Destroy(gameObject);
    }

    public void PlaySporeHitSound()
    {
        MasterAudio.PlaySound("forest_dungeon_elaterium_spore_hit");
    }
}
