// Stands in for the further DO* extensions that the game reaches through DG.Tweening without their
// source being in src: frame animations (DOSprite, DOOverrideSprite), SpriteRenderer.DOSize,
// SimpleLUT.DOAmount, a bouncing jump of a UI rect (DOAnchorJump) and a size punch (DOPunchSizeDelta).
using System;
using System.Collections.Generic;
using DigitalRuby.SimpleLUT;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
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
            var t = Tw.F(target, () => 0f, f =>
            {
                if (count == 0) return;
                show(frames[Math.Max(0, Math.Min(count - 1, (int)f))]);
            }, count, duration);
            return t.SetEase(Ease.Linear);
        }

        public static Tweener DOSize(this SpriteRenderer target, Vector2 endValue, float duration)
        {
            return Tw.Make(target, () => target.size, v => target.size = v, endValue, duration, ValueOps.Vector2);
        }

        public static Tweener DOAmount(this SimpleLUT target, float endValue, float duration)
        {
            return Tw.F(target, () => target.Amount, a => target.Amount = a, endValue, duration);
        }

        /// <summary>Bounces the anchored position numJumps times, the first jump jumpPower high and
        /// each next one elasticity times the one before, moving offsetX sideways on the way.</summary>
        public static Tweener DOAnchorJump(this RectTransform target, float offsetX, float jumpPower, int numJumps, float duration, float elasticity)
        {
            int jumps = Math.Max(1, numJumps);
            var ops = new ValueOps<Vector2>
            {
                Lerp = (a, offset, p) =>
                {
                    int jump = Math.Min(jumps - 1, (int)Math.Floor(p * jumps));
                    float f = p >= 1f ? 0f : p * jumps - jump;
                    float height = jumpPower * (float)Math.Pow(elasticity, jump);
                    return new Vector2(a.x + offset.x * p, a.y + height * 4f * f * (1f - f));
                },
                Distance = (a, offset) => Math.Abs(offset.x)
            };
            return Tw.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = v, new Vector2(offsetX, 0f), duration, ops);
        }

        public static Tweener DOPunchSizeDelta(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return Tw.Make(target, () => target.sizeDelta, v => target.sizeDelta = v, punch, duration, Tw.Punch2(vibrato, elasticity));
        }
    }
}
