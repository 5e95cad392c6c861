/*
 * Bobs the object two units up and back forever with a yoyo tween. StopHover completes the tween
 * and then kills it.
 */
using UnityEngine;
using DG.Tweening;

public class ItemHover : MonoBehaviour {
    private Tweener hoverTweener;
    private static Vector3 itemHoverMov = new Vector3(0f, 2f);
    public void StartHover() {
        hoverTweener = transform.DOLocalMove(transform.localPosition + itemHoverMov, 1)
            .SetLoops(-1, LoopType.Yoyo);
    }

    public void StopHover() {
        hoverTweener.Kill(true);
    }
}
