/*
 * Flies a spore 800 units in a straight line over 6 seconds in scaled time and destroys it when
 * the tween ends. Hitting a boundary, rock, player or shield reports the hit to the owning boss,
 * plays the crash animation and spawns particles. It then stops moving, turns its collider into a
 * trigger and destroys itself after a short delay. Start caches the Animator used for the crash.
 */
using UnityEngine;

using DG.Tweening;


public class CarnivorousMutaeBossSporeProjectile : MonoBehaviour {

    #region Variables

    [HideInInspector]
    public Vector2 projectileDirection;
    public ParticleSystem particles;

    [HideInInspector]
    public CarnivorousMutaeBossBehaviour projectileOwner;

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
        // SetUpdate(false) ties the tween to scaled time, so the boss-death slow motion also slows
        // spores.
        flyingMove = transform.DOMove(transform.position + (Vector3)projectileDirection.normalized * 800, 6f).SetUpdate(false);

        projectileArt.transform.eulerAngles = new Vector3(0f, 0f, Angle(Vector2.right, projectileDirection) + 90f);
        flyingMove.SetEase(Ease.Linear);
        flyingMove.OnComplete(DestroyNow);
        return flyingMove;
    }

    /// <summary>
    /// Same counterclockwise 0–360 angle as the spawn projectile's Angle, used to point the art
    /// along the flight direction.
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
            projectileOwner.AttackHit(other.gameObject);
            projectileAnimator.SetTrigger("Crash");

            if (particles)
            {
                GameObject p = Instantiate(particles.gameObject, transform.parent);
                p.transform.position = transform.position;
            }
            flyingMove.Pause();
            // Turning the collider into a trigger stops further collision callbacks during the
            // destroy delay.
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
