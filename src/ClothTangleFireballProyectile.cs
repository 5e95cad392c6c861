/*
 * A projectile that tweens linearly 500 units along its direction over 3 seconds, with its art
 * turned to face that way, and destroys itself when the tween ends. Hitting a boundary, rock,
 * player or shield forwards the hit to the owner's AttackHit, plays "Crash", pauses the tween and
 * destroys the object after timeToDestroyAfterCrash.
 */
using DG.Tweening;
using UnityEngine;

public class ClothTangleFireballProyectile : MonoBehaviour
{
	[HideInInspector]
	public Vector2 projectileDirection;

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

	public Tweener StartMove()
	{
		flyingMove = base.transform.DOMove(base.transform.position + (Vector3)projectileDirection.normalized * 500f, 3f).SetUpdate(isIndependentUpdate: false);
		projectileArt.transform.eulerAngles = new Vector3(0f, 0f, Angle(Vector2.right, projectileDirection));
		flyingMove.SetEase(Ease.Linear);
		flyingMove.OnComplete(DestroyNow);
		return flyingMove;
	}

	public static float Angle(Vector2 me, Vector2 other)
	{
		// Vector2.Angle is unsigned (0..180), and the cross-product sign turns it into 0..360
		// counterclockwise from me; for example, (1,1) gives 45 and (1,-1) gives 315.
		float num = Vector2.Angle(other, me);
		if (Vector3.Cross(other, me).z > 0f)
		{
			num = 360f - num;
		}
		return num;
	}

	public void OnCollisionEnter2D(Collision2D other)
	{
		if (other.gameObject.tag == "LevelBoundary" || other.gameObject.tag == "Rock" || other.gameObject.tag == "Player" || other.gameObject.tag == "Shield")
		{
			projectileOwner.GetComponent<ClothTangleBehaviour>().AttackHit(other.gameObject);
			projectileAnimator.SetTrigger("Crash");
			flyingMove.Pause();
			// A trigger collider no longer raises OnCollisionEnter2D, so one crash can't fire
			// twice.
			base.gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
			Object.Destroy(base.gameObject, timeToDestroyAfterCrash);
		}
	}

	public void DestroyNow()
	{
		Object.Destroy(base.gameObject);
	}
}
