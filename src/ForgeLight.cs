/*
 * Makes a forge light pulse forever by fading its sprite's alpha linearly between 1.0 and 0.6,
 * each half taking duration seconds; the tweens follow Unity's time scale.
 */
using DG.Tweening;
using UnityEngine;

public class ForgeLight : MonoBehaviour
{
    private SpriteRenderer render;
    public float duration;
    private float alpha = 255f;

    private void Start()
    {
        render = GetComponent<SpriteRenderer>();
        TurnOn();
    }

    private void TurnOff()
    {
        render.DOFade(0.6f, duration).SetUpdate(false).SetEase(Ease.Linear).OnComplete(TurnOn);
    }

    private void TurnOn()
    {
        render.DOFade(1.0f, duration).SetUpdate(false).SetEase(Ease.Linear).OnComplete(TurnOff);
    }
}
