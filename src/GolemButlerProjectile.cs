/*
 * Runs a straight-line shot. StartMove must be called after projectileDirection is set; it tweens
 * 550 units in 2 s linearly, rotates the art, and destroys the shot at the end. Hitting a
 * boundary, rock, player or shield reports to the owner, plays "Crash", pauses the move and
 * destroys the shot 0.3 s later.
 */
using UnityEngine;
using DG.Tweening;
using PixelArtRotation;

public class GolemButlerProjectile : MonoBehaviour
{
    [HideInInspector]
    public Vector3 projectileDirection;
    public PixelRotation rotation;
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
        flyingMove = transform.DOMove(transform.position + projectileDirection.normalized * 550, 2, false).SetUpdate(false);
        rotation.Angle = (int)Extensions.GetAngleFromVector(Vector2.right, projectileDirection) + 90;
        flyingMove.SetEase(Ease.Linear);
        flyingMove.OnComplete(DestroyNow);
        return flyingMove;
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.tag == "LevelBoundary" || other.gameObject.tag == "Rock" || other.gameObject.tag == "Player" || other.gameObject.tag == "Shield")
        {
            projectileOwner.GetComponent<GolemButlerBehaviour>().AttackHit(other.gameObject);
            projectileAnimator.SetTrigger("Crash");

            flyingMove.Pause();
            // Becomes a trigger so that later contacts no longer collide physically during the
            // crash animation.
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;

            Destroy(gameObject, timeToDestroyAfterCrash);
        }
    }

    public void DestroyNow()
    {
        Destroy(gameObject);
    }
}
