/*
 * A homing projectile. StartMove runs a 0.5 s tween that bends a fixed launch velocity toward the
 * hero and schedules DestroyNow after 3 s. The first qualifying contact reports to the owner's
 * GizmoBoss, explodes and destroys the object. A subscription to the owner's OnDeath also destroys
 * it, and OnDestroy removes that subscription and kills the timer.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class PirateBossProjectile : MonoBehaviour {
    public ParticleSystem finalBossProjectileExplosion;
    [HideInInspector]
    public Vector2 projectileDirection;
    [HideInInspector]
    public GameObject projectileOwner;
	public GameObject projectileArt;
	Animator projectileAnimator;

    Tweener flyingMove;
    Tween destroyTimer;
    Rigidbody2D body;
    bool hasHit;

	public float timeToDestroyAfterCrash = 0.3f;

    // Use this for initialization
    void Start () {
        projectileAnimator = GetComponent<Animator>();
        body = GetComponent<Rigidbody2D>();
        if(projectileOwner)
        projectileOwner.GetComponent<Enemy>().enemyStats.OnDeath += OnDisable;

    }

    private void OnDisable()
    {
        Destroy(this.gameObject);
    }

    private void OnDestroy()
    {
        if (projectileOwner)
            projectileOwner.GetComponent<Enemy>().enemyStats.OnDeath -= OnDisable;
        if (destroyTimer != null)
            destroyTimer.Kill();
    }

    public Tweener StartMove()
    {
        Vector2 newVelocity;
        float angle;

        float stuff = 0;
        float time = 0.5f;
        float timeToDestroy = 3;

        if(body == null)
        {
            body = GetComponent<Rigidbody2D>();
        }
        Vector2 velocity = projectileDirection.normalized * 300;

        body.velocity = Vector2.zero;

        // stuff runs from 0 to 1, and each update blends the launch velocity with a 300-speed aim
        // at the hero. At stuff 0.25 the result is 0.75 × launch + 0.25 × homing. The later
        // SetEase(Ease.InSine) replaces OutExpo.
        flyingMove = DOTween.To(() => stuff, (value) => { stuff = value; }, 1, time).SetEase(Ease.OutExpo).SetUpdate(false).OnUpdate(()=> 
        {
            newVelocity = (HeroMerchant.Instance.transform.position - this.transform.position).normalized * 300;

            angle = Extensions.GetAngleFromVector(Vector2.right, body.velocity);

            projectileArt.transform.eulerAngles = Vector3.forward * angle;

            // Blends only while the current heading angle is below 90 or above 270, or the launch
            // velocity is zero; otherwise the launch velocity is kept.
            if (velocity == Vector2.zero || angle <90 || angle > 270)
            {
                body.velocity = ((1 - stuff) * velocity + newVelocity * (stuff));
            }
            else
                body.velocity = velocity;
        }).SetEase(Ease.InSine);

        destroyTimer = DOVirtual.DelayedCall(timeToDestroy, DestroyNow, true).SetUpdate(false);

        return flyingMove;
    }

    /// <summary>
    /// Example: me (0,1), other (1,0) gives Vector2.Angle 90, and the cross product's z is 1, so
    /// the result is 270.
    /// </summary>
    public static float Angle(Vector2 me, Vector2 other)
    {
        float angle = Vector2.Angle(other, me);
        if (Vector3.Cross(other, me).z > 0)
        {
            angle = 360 - angle;
        }
            
        return angle;
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (hasHit) return;
        // These tags or any non-trigger collider count as a hit; hasHit keeps later contacts from
        // reporting again.
        if (collision.gameObject.tag == "LevelBoundary" || collision.gameObject.tag == "Rock" || collision.gameObject.tag == "Player" || collision.gameObject.tag == "Shield" || !collision.isTrigger)
        {
            hasHit = true;
            projectileOwner.GetComponent<GizmoBoss>().AttackHit(collision.gameObject);
            flyingMove.Pause();
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;

            if (finalBossProjectileExplosion)
            {
                finalBossProjectileExplosion.Play();
            }

            Destroy(this.gameObject, timeToDestroyAfterCrash);
			body.velocity = Vector2.zero;
        }
    }

    public void DestroyNow()
    {
		body.velocity = Vector2.zero;
		finalBossProjectileExplosion.Play();
        Destroy(this.gameObject);
    }

	public void PlaySporeHitSound()
	{
		MasterAudio.PlaySound("forest_dungeon_elaterium_spore_hit");
	}
}
