using System;
using System.Collections.Generic;
using DigitalRuby.SimpleLUT;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// The game's own DO* shortcuts, beside DOTween's: frame animations (DOSprite, DOOverrideSprite),
    /// SpriteRenderer.DOSize, SimpleLUT.DOAmount, a bouncing jump of a UI rect (DOAnchorJump) and a size punch
    /// (DOPunchSizeDelta), each a tween made through DOTween and targeting the object it changes.
    /// </summary>
    public static class GameShortcutExtensions
    {
        /// <summary>Shows the frames one after another, evenly over the duration; speed-based,
        /// the duration is frames per second.</summary>
        public static Tweener DOSprite(this Image target, IList<Sprite> frames, float duration)
        {
            return Frames(target, frames, duration, s => target.sprite = s);
        }

        public static Tweener DOOverrideSprite(this Image target, IList<Sprite> frames, float duration)
        {
            return Frames(target, frames, duration, s => target.overrideSprite = s);
        }

        public static Tweener DOSprite(this SpriteRenderer target, IList<Sprite> frames, float duration)
        {
            return Frames(target, frames, duration, s => target.sprite = s);
        }

        static Tweener Frames(object target, IList<Sprite> frames, float duration, Action<Sprite> show)
        {
            int count = frames == null ? 0 : frames.Count;
            return DOTween.To(() => 0f, f =>
            {
                if (count == 0) return;
                show(frames[Math.Max(0, Math.Min(count - 1, (int)f))]);
            }, count, duration).SetTarget(target).SetEase(Ease.Linear);
        }

        public static Tweener DOSize(this SpriteRenderer target, Vector2 endValue, float duration)
        {
            return DOTween.To(() => target.size, v => target.size = v, endValue, duration).SetTarget(target);
        }

        public static Tweener DOAmount(this SimpleLUT target, float endValue, float duration)
        {
            return DOTween.To(() => target.Amount, a => target.Amount = a, endValue, duration).SetTarget(target);
        }

        /// <summary>Bounces the anchored position numJumps times, the first jump jumpPower high and
        /// each next one elasticity times the one before, moving offsetX sideways on the way.</summary>
        public static Tweener DOAnchorJump(this RectTransform target, float offsetX, float jumpPower, int numJumps, float duration, float elasticity)
        {
            int jumps = Math.Max(1, numJumps);
            // Where it stands when the tween starts (after any delay), read by the tween's getter.
            Vector2 start = Vector2.zero;
            return DOTween.To(() =>
            {
                start = target.anchoredPosition;
                return 0f;
            }, p =>
            {
                int jump = Math.Min(jumps - 1, (int)Math.Floor(p * jumps));
                float f = p >= 1f ? 0f : p * jumps - jump;
                float height = jumpPower * (float)Math.Pow(elasticity, jump);
                target.anchoredPosition = new Vector2(start.x + offsetX * p, start.y + height * 4f * f * (1f - f));
            }, 1f, duration).SetTarget(target);
        }

        public static Tweener DOPunchSizeDelta(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return DOTween.Punch(() => target.sizeDelta, v => target.sizeDelta = v, punch, duration, vibrato, elasticity).SetTarget(target);
        }
    }
}
