/*
 * Drives a slime blob from the boss: PlayThrowAnimation flies it by a random offset while it
 * swells to 1.5, then it shrinks back and melts onto the background layer. DisappearAfterTime
 * fades it out five seconds later and destroys it.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

public class GolemKingSlimeTrap : MonoBehaviour
{

    public float speedFactor;
    [Header("Movemment")]
    public Vector2 XVariation;
    public Vector2 YVariation;
    public float duration;

    public Animator animator;
    public SpriteRenderer render;
    public Collider2D myCollider;

    private bool isPlayerInside;

    private void Start() {
        // Mathf.Sign gives 1 for zero, so scale X is always 1 or -1, a random horizontal flip.
        transform.localScale = new Vector3(Mathf.Sign(Random.Range(-1f, 1f)), 1, 1);
    }

    public void DisappearAfterTime()
    {
        Invoke("Disappear", 5);
    }

    private void Disappear() {
        // The fade lasts 1.5 times the current duration, which PlayThrowAnimation may already have
        // shortened.
        Tweener deathTween = render.DOFade(0, duration * 1.5f).SetUpdate(false);
        deathTween.OnComplete(Die);
    }

    private void Die() {
        Destroy(this.gameObject);
    }

    public void TouchGround()
    {
        render.sortingLayerName = "Background";
    }

    public void MeltInGround()
    {
        TouchGround();
        animator.SetTrigger("ground");
    }

    public void PlayFallAnimationAfterTime()
    {
        render.enabled = false;
        Invoke("PlayFallAnimation", Random.Range(0, 1f));
    }

    public void PlayFallAnimation() 
    {
        render.enabled = true;
        this.animator.SetTrigger("fall");
    }

    public void PlayThrowAnimation()
    {
        // Duration is shrunk in place to 30–60% and reused by the later size tweens; e.g. 2 s
        // becomes 0.6–1.2 s, and another call shrinks it again.
        duration *= Random.Range(0.3f, 0.6f);
        Tweener sizeTween = transform.DOScale(1.5f, duration).SetUpdate(false);
        sizeTween.OnComplete(RecoverSize);
        sizeTween.SetEase(Ease.InOutQuad);

        // XVariation and YVariation act as min-max ranges for the offset.
        Vector3 randomMovement = new Vector3(Random.Range(XVariation.x, XVariation.y),
                                             Random.Range(YVariation.x, YVariation.y), 0);

        Tweener moveTween = transform.DOMove(transform.position + randomMovement, duration).SetUpdate(false);
        moveTween.SetEase(Ease.Linear);
    }

    private void RecoverSize()
    {
        Tweener moveTween = transform.DOScale(1, duration * 0.6f).SetEase(Ease.OutQuad).SetUpdate(false);
        moveTween.OnComplete(RecoverSizeAnimation);
    }

    private void RecoverSizeAnimation()
    {
        MeltInGround();
        transform.DOScale(1, duration *0.6f).SetEase(Ease.OutQuad).SetUpdate(false);
    }

    public void PlayStartSlimeSplashSound()
    {
        MasterAudio.PlaySound("golem_dungeon_king_golem_slimeball");
    }

}
