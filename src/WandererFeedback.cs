/*
 * Shows a wanderer on an Image: it fades in and loops frame animations for the seek or angry
 * state, or fades out to hide. status records the current state so that RestoreStatus can replay
 * it. Each play method first kills every tween targeting the image, including delayed calls tagged
 * with SetTarget(image), so switching states cancels pending follow-ups.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

public class WandererFeedback : MonoBehaviour
{
    public enum WandererStatus
    {
        Hide,
        Seek,
        Angry
    }

    public List<SpriteAnimationData> wandererIdleAnimations;
    public SpriteAnimationData wandererSpot;
    public SpriteAnimationData wandererAngry;
    public Image image;
    public WandererStatus status;

    private void Start()
    {
        image.DOFade(0, 0);
    }

    public void PlaySeekAnimation()
    {
        status = WandererStatus.Seek;
        image.DOKill(false);
        image.DOFade(1, 0.8f);
        List<Sprite> sprites = wandererIdleAnimations.GetRandom().sprites;
        image.DOSprite(sprites, 12).SetSpeedBased();
        // The delay is the sprite count times 1/12 s, matching the 12 passed to DOSprite; 6
        // sprites give 0.5 s, after which another random idle animation plays.
        DOVirtual.DelayedCall(sprites.Count * 0.08333334f, PlaySeekAnimation, true).SetTarget(image);
    }

    public void PlayAngryAnimation()
    {
        status = WandererStatus.Angry;
        image.DOKill(false);
        image.DOFade(1, 0.8f);
        image.DOSprite(wandererSpot.sprites, 12).SetSpeedBased();
        // The spot animation plays once, then the angry animation loops forever (-1).
        DOVirtual.DelayedCall(wandererSpot.sprites.Count * 0.08333334f, () =>
        {
            image.DOSprite(wandererAngry.sprites, 12).SetSpeedBased().SetLoops(-1);
        }, true).SetTarget(image);
    }

    public Tween PlayHideAnimation(bool keepStatus = false)
    {
        // keepStatus hides the image but keeps the state, so RestoreStatus() can bring it back
        // later.
        if(!keepStatus) status = WandererStatus.Hide;
        image.DOKill(false);
        return image.DOFade(0, 0.8f);
    }

    public void RestoreStatus()
    {
        RestoreStatus(status);
    }

    public void RestoreStatus(WandererStatus newStatus)
    {
        status = newStatus;
        switch (status)
        {
            case WandererStatus.Hide:
                PlayHideAnimation();
                break;
            case WandererStatus.Seek:
                PlaySeekAnimation();
                break;
            case WandererStatus.Angry:
                PlayAngryAnimation();
                break;
        }
    }
}
