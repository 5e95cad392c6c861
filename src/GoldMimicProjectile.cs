/*
 * A projectile tweens in a straight line, rotated to face its travel direction. On hitting a
 * boundary, rock, player or shield, it hands the hit to its owning GoldMimic, plays crash effects
 * and destroys itself shortly after.
 */
using UnityEngine;
using DG.Tweening;

public class GoldMimicProjectile : MonoBehaviour
{
    [HideInInspector]
    public Vector2 projectileDirection;
    public ParticleSystem particleSystem;
    [HideInInspector]
    public GameObject projectileOwner;
    public GameObject projectileArt;
    private Animator projectileAnimator;
    private Tweener flyingMove;
    public float timeToDestroyAfterCrash = 0.3f;


    private void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }

   /// <summary>
   /// Covers 500 units in 2.2 s at constant speed, about 227 units per second, on scaled time, and
   /// destroys itself when the tween completes.
   /// </summary>
   public Tweener StartMove()
    {
        float speed = 500f;
        flyingMove =
            transform.DOMove(transform.position + (Vector3)projectileDirection.normalized * speed, 2.2f)
            .SetUpdate(false);
        projectileArt.transform.eulerAngles = new Vector3(0,0, Angle(Vector2.right, projectileDirection) + 90f);
        flyingMove.SetEase(Ease.Linear);
        flyingMove.OnComplete(DestroyNow);

        return flyingMove;
    }


    /// <summary>
    /// Returns the counterclockwise angle from me to other, from 0 to 360. Vector2.Angle gives only
    /// 0 to 180, so the cross product's sign picks the lower half. Example: me right, other down
    /// gives 90, flipped to 270.
    /// </summary>
    public static float Angle(Vector2 me, Vector2 other)
    {
       
            float angle = Vector2.Angle(other, me);
            if (Vector3.Cross(other, me).z > 0)
                angle = 360 - angle;
            return angle;
       
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.tag == "LevelBoundary" || other.gameObject.tag == "Rock" || other.gameObject.tag == "Player" || other.gameObject.tag == "Shield")
        {
            if (projectileOwner)
            {
              projectileOwner.GetComponent<GoldMimic>().AttackHit(other.gameObject);
                projectileAnimator.SetTrigger("Crash");

                // Pausing keeps the tween's OnComplete from firing during the crash animation, and
                // the trigger collider stops further physical collisions.
                flyingMove.Pause();

                GameObject projectileCrashParticles = Instantiate(particleSystem.gameObject);
                ParticleSystem projCrashParticleSys = projectileCrashParticles.GetComponent<ParticleSystem>();
                
                projCrashParticleSys.transform.SetParent(DungeonManager.Instance.currentDungeonRoom.transform);
                projCrashParticleSys.Play();
                projCrashParticleSys.transform.position = transform.position;


                gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
                Destroy(gameObject, timeToDestroyAfterCrash);
            }
        }
    }

    public void DestroyNow()
    {
        Destroy(gameObject);
    }
}
