// Stands in for DOTween's shortcut extensions (ShortcutExtensions, ShortcutExtensions43 for sprites,
// ShortcutExtensions46 for the UI): DO* methods that tween a component's or material's value, with
// the component as the tween's target.
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        #region Transform
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Tw.V3(target, () => target.position, v => target.position = Tw.Snap(v, snapping), endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Tw.F(target, () => target.position.x, x => { var p = target.position; p.x = Tw.Snap(x, snapping); target.position = p; }, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Tw.F(target, () => target.position.y, y => { var p = target.position; p.y = Tw.Snap(y, snapping); target.position = p; }, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Tw.V3(target, () => target.localPosition, v => target.localPosition = Tw.Snap(v, snapping), endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Tw.F(target, () => target.localPosition.x, x => { var p = target.localPosition; p.x = Tw.Snap(x, snapping); target.localPosition = p; }, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Tw.F(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = Tw.Snap(y, snapping); target.localPosition = p; }, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Tw.V3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return Tw.F(target, () => target.localScale.x, x => { var s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Tw.F(target, () => target.localScale.y, y => { var s = target.localScale; s.y = y; target.localScale = s; }, endValue, duration);
        }

        /// <summary>Turns to the given euler angles; Fast takes the shortest way on each axis,
        /// FastBeyond360 turns the whole difference (more than a full turn if asked).</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var ops = new ValueOps<Vector3>
            {
                Lerp = (a, b, p) =>
                {
                    if (mode == RotateMode.Fast)
                        b = new Vector3(a.x + Tw.DeltaAngle(a.x, b.x), a.y + Tw.DeltaAngle(a.y, b.y), a.z + Tw.DeltaAngle(a.z, b.z));
                    return ValueOps.Vector3.Lerp(a, b, p);
                },
                Add = ValueOps.Vector3.Add,
                Distance = ValueOps.Vector3.Distance
            };
            return Tw.Make(target, () => target.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration, ops);
        }

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
        {
            return Tw.Make(target, () => target.localPosition, v => target.localPosition = Tw.Snap(v, snapping), punch, duration, Tw.Punch3(vibrato, elasticity));
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return Tw.Make(target, () => target.localScale, v => target.localScale = v, punch, duration, Tw.Punch3(vibrato, elasticity));
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return Tw.Make(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), punch, duration, Tw.Punch3(vibrato, elasticity));
        }

        /// <summary>Moves to the end position in numJumps arcs jumpPower high.</summary>
        public static Tweener DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            // DOTween's DOJump returns a Sequence of separate jump tweens. Here a single Tweener
            // adds an arc to the straight path, 4·jumpPower·f·(1−f) with f the progress within the
            // current jump, so each arc peaks at jumpPower halfway through its jump.
            int jumps = Math.Max(1, numJumps);
            var ops = new ValueOps<Vector3>
            {
                Lerp = (a, b, p) =>
                {
                    var v = ValueOps.Vector3.Lerp(a, b, p);
                    float f = p * jumps - (float)Math.Floor(p * jumps);
                    if (p >= 1f) f = 0f;
                    v.y += jumpPower * 4f * f * (1f - f);
                    return v;
                },
                Distance = ValueOps.Vector3.Distance
            };
            return Tw.Make(target, () => target.position, v => target.position = Tw.Snap(v, snapping), endValue, duration, ops);
        }
        #endregion

        #region Material and audio
        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return Tw.C(target, () => target.color, c => target.color = c, endValue, duration);
        }

        /// <summary>Runs the material's color through the gradient.</summary>
        public static Tweener DOGradientColor(this Material target, Gradient gradient, float duration)
        {
            // DOTween's DOGradientColor returns a Sequence of color tweens between the gradient's
            // keys. Here a single float tweener samples the gradient at its own eased progress, so
            // the ease also bends the timing of the gradient.
            return Tw.F(target, () => 0f, p => target.color = gradient.Evaluate(p), 1f, duration);
        }

        public static Tweener DOSetFloat(this AudioMixer target, string floatName, float endValue, float duration)
        {
            return Tw.F(target, () => { float v; target.GetFloat(floatName, out v); return v; }, v => target.SetFloat(floatName, v), endValue, duration);
        }
        #endregion

        #region Control by target
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static int DOPause(this Component target)
        {
            return DOTween.Pause(target);
        }

        public static int DOPlay(this Component target)
        {
            return DOTween.Play(target);
        }
        #endregion
    }

    public static class ShortcutExtensions43
    {
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return Tw.C(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Tw.F(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Tw.F(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return Tw.C(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Tw.F(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            endValue = Math.Max(0f, Math.Min(1f, endValue));
            return Tw.F(target, () => target.fillAmount, f => target.fillAmount = f, endValue, duration);
        }

        /// <summary>Types the text in; speed-based, the duration is characters per second.</summary>
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            return Tw.Make(target, () => target.text, s => target.text = s, endValue ?? "", duration, ValueOps.Text(richTextEnabled));
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Tw.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = Tw.Snap(v, snapping), endValue, duration, ValueOps.Vector2);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Tw.F(target, () => target.anchoredPosition.x, x => { var p = target.anchoredPosition; p.x = Tw.Snap(x, snapping); target.anchoredPosition = p; }, endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Tw.F(target, () => target.anchoredPosition.y, y => { var p = target.anchoredPosition; p.y = Tw.Snap(y, snapping); target.anchoredPosition = p; }, endValue, duration);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Tw.Make(target, () => target.sizeDelta, v => target.sizeDelta = Tw.Snap(v, snapping), endValue, duration, ValueOps.Vector2);
        }

        public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
        {
            return Tw.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = Tw.Snap(v, snapping), punch, duration, Tw.Punch2(vibrato, elasticity));
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return Tw.F(target, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = Tw.Snap(v, snapping), endValue, duration);
        }

        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return Tw.F(target, () => target.value, v => target.value = Tw.Snap(v, snapping), endValue, duration);
        }
    }

    /// <summary>Helpers the shortcuts share: making a tweener with its target, snapping, punches.</summary>
    internal static class Tw
    {
        internal static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, ValueOps<T> ops)
        {
            var t = TweenManager.Add(new ValueTweener<T>(getter, setter, endValue, duration, ops));
            t.target = target;
            return t;
        }

        internal static Tweener F(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Make(target, getter, setter, endValue, duration, ValueOps.Float);
        }

        internal static Tweener V3(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Make(target, getter, setter, endValue, duration, ValueOps.Vector3);
        }

        internal static Tweener C(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Make(target, getter, setter, endValue, duration, ValueOps.Color);
        }

        internal static float Snap(float v, bool snapping)
        {
            return snapping ? Mathf.Round(v) : v;
        }

        internal static Vector2 Snap(Vector2 v, bool snapping)
        {
            return snapping ? new Vector2(Snap(v.x, true), Snap(v.y, true)) : v;
        }

        internal static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(Snap(v.x, true), Snap(v.y, true), Snap(v.z, true)) : v;
        }

        internal static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        /// <summary>A punch's shake at a progress: vibrato half waves toward the punch (the ones
        /// away from it scaled by elasticity), fading out to the start by the end.</summary>
        internal static float PunchWave(float p, int vibrato, float elasticity)
        {
            if (p >= 1f) return 0f;
            float s = (float)Math.Sin(p * Math.PI * Math.Max(1, vibrato));
            if (s < 0f) s *= Math.Max(0f, Math.Min(1f, elasticity));
            return s * (1f - p);
        }

        // The end value of a punch tweener is the punch itself; relative settings do not apply.
        internal static ValueOps<Vector3> Punch3(int vibrato, float elasticity)
        {
            return new ValueOps<Vector3>
            {
                Lerp = (a, punch, p) =>
                {
                    float w = PunchWave(p, vibrato, elasticity);
                    return new Vector3(a.x + punch.x * w, a.y + punch.y * w, a.z + punch.z * w);
                },
                Distance = (a, punch) => punch.magnitude
            };
        }

        internal static ValueOps<Vector2> Punch2(int vibrato, float elasticity)
        {
            return new ValueOps<Vector2>
            {
                Lerp = (a, punch, p) =>
                {
                    float w = PunchWave(p, vibrato, elasticity);
                    return new Vector2(a.x + punch.x * w, a.y + punch.y * w);
                },
                Distance = (a, punch) => punch.magnitude
            };
        }
    }
}
