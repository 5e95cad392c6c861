/*
 * Fires a projectile 1000 units in a straight line over 6 seconds in scaled time and destroys it
 * when the tween ends. Hitting a boundary, rock, player or shield reports the hit through the
 * owner's CuttingBehaviour, plays the crash animation and spawns particles. It then pauses the
 * tween, switches the collider to a trigger and destroys itself after timeToDestroyAfterCrash.
 * Unlike the spore version, the owner is a plain GameObject and may be unset.
 */
using UnityEngine;

using DG.Tweening;


public class CuttingProjectile : MonoBehaviour {

    #region Variables

    [HideInInspector]
    public Vector2 projectileDirection;
    public ParticleSystem particles;

    [HideInInspector]
    public GameObject projectileOwner;

    public GameObject projectileArt;

    //ani
    Animator projectileAnimator;

    Tweener flyingMove;
    public float timeToDestroyAfterCrash = 0.3f;

    #endregion

    #region Unity Callbacks

    private void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }

    #endregion


    #region Movement

    public Tweener StartMove()
    {
        flyingMove = transform.DOMove(transform.position + (Vector3)projectileDirection.normalized * 1000, 6f).SetUpdate(false);

        projectileArt.transform.eulerAngles = new Vector3(0f, 0f, Angle(Vector2.right, projectileDirection) + 90f);
        flyingMove.SetEase(Ease.Linear);
        flyingMove.OnComplete(DestroyNow);
        return flyingMove;
    }

    /// <summary>
    /// Counterclockwise angle in [0, 360) from me to other, so the art points along the flight
    /// direction.
    /// </summary>
    public static float Angle(Vector2 me, Vector2 other)
    {
        float ang = Vector2.Angle(other, me);
        if (Vector3.Cross(other, me).z > 0)
            ang = 360 - ang;
        return ang;
    }
    #endregion

    #region Ability Callback

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.tag == "LevelBoundary" 
            || other.gameObject.tag == "Rock" 
            || other.gameObject.tag == "Player" 
            || other.gameObject.tag == "Shield")
        {
            if (projectileOwner)
            {
                CuttingBehaviour enemy = projectileOwner.GetComponent<CuttingBehaviour>();
                enemy.AttackHit(other.gameObject);
            }

            projectileAnimator.SetTrigger("Crash");
            if (particles)
            {
                GameObject p = Instantiate(particles.gameObject, transform.parent);
                p.transform.position = transform.position;
            }
            flyingMove.Pause();
            // A trigger collider raises no further collision events, so the hit is reported once.
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            Destroy(gameObject, timeToDestroyAfterCrash);

        }
    }

    public void PlaySporeHitSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("forest_dungeon_elaterium_spore_hit");
    }

    public void DestroyNow()
    {
        Destroy(gameObject);
    }

    #endregion
}
