// Stands in for DOTween (DG.Tweening): the enums, callbacks, the DOTween and DOVirtual entry points,
// TweenParams, and the manager whose hidden updater runs every tween on the engine's loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        /// <summary>
        /// Ease declares only part of DOTween's Ease values. DOTween also has others, such as
        /// InQuart, OutQuart, InOutBack, InBounce, Flash and OutFlash, and none of them exist here.
        /// </summary>
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic,
        OutQuint, InExpo, OutExpo, InCirc, OutCirc, InOutElastic, InBack, OutBack, OutBounce, InFlash
    }

    /// <summary>
    /// DOTween also has LoopType.Incremental, which adds the whole change again on each loop. It is
    /// absent here, so only restart and yoyo loops can be set.
    /// </summary>
    public enum LoopType { Restart, Yoyo }

    /// <summary>
    /// DOTween's RotateMode also has WorldAxisAdd and LocalAxisAdd. Only the two euler-angle modes
    /// exist here.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360 }

    /// <summary>
    /// DOTween's ScrambleMode also offers All, Uppercase, Lowercase, Numerals and Custom. With only
    /// None, text tweens here never scramble.
    /// </summary>
    public enum ScrambleMode { None }

    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<float>(getter, setter, endValue, duration, ValueOps.Float));
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<int>(getter, setter, endValue, duration, ValueOps.Int));
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<Vector2>(getter, setter, endValue, duration, ValueOps.Vector2));
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<Color>(getter, setter, endValue, duration, ValueOps.Color));
        }

        public static Tweener To(DOGetter<string> getter, DOSetter<string> setter, string endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<string>(getter, setter, endValue, duration, ValueOps.Text(false)));
        }

        /// <summary>Shakes the value toward the direction and back, fading out to where it started.</summary>
        public static Tweener Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 direction, float duration, int vibrato = 10, float elasticity = 1)
        {
            return TweenManager.Add(new ValueTweener<Vector3>(getter, setter, direction, duration, Tw.Punch3(vibrato, elasticity)));
        }

        public static Sequence Sequence()
        {
            return TweenManager.Add(new Sequence());
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            return TweenManager.Filter(targetOrId, t => { t.Kill(complete); return true; });
        }

        public static int Complete(object targetOrId, bool withCallbacks = false)
        {
            return TweenManager.Filter(targetOrId, t => t.DoComplete(withCallbacks));
        }

        public static int Restart(object targetOrId, bool includeDelay = true, float changeDelayTo = -1)
        {
            return TweenManager.Filter(targetOrId, t =>
            {
                if (changeDelayTo >= 0) t.delay = changeDelayTo;
                t.DoRestart(includeDelay);
                return true;
            });
        }

        public static int Pause(object targetOrId)
        {
            return TweenManager.Filter(targetOrId, t => { bool was = t.isPlaying; t.DoPause(); return was; });
        }

        public static int Play(object targetOrId)
        {
            return TweenManager.Filter(targetOrId, t => { bool was = t.isPlaying; t.DoPlay(); return !was && t.isPlaying; });
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            return TweenManager.Filter(targetOrId, t => !alsoCheckIfIsPlaying || t.isPlaying) > 0;
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            // An empty sequence as long as the delay; the call is its step end, so an OnComplete
            // set by the caller comes on top of it.
            var s = TweenManager.Add(new Sequence());
            s.duration = Math.Max(0f, delay);
            s.onStepComplete = callback;
            s.isIndependentUpdate = ignoreTimeScale;
            return s;
        }

        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float value = from;
            return DOTween.To(() => value, x => { value = x; if (onVirtualUpdate != null) onVirtualUpdate(x); }, to, duration);
        }
    }

    /// <summary>Settings kept once and given to tweens with SetAs.</summary>
    public class TweenParams
    {
        public static readonly TweenParams Params = new TweenParams();

        internal bool isRelative;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.Unset;
        internal float? overshoot;
        internal float? period;
        internal bool isIndependentUpdate;

        public TweenParams Clear()
        {
            isRelative = false;
            loops = 1;
            loopType = LoopType.Restart;
            ease = Ease.Unset;
            overshoot = null;
            period = null;
            isIndependentUpdate = false;
            return this;
        }

        public TweenParams SetRelative(bool isRelative = true) { this.isRelative = isRelative; return this; }

        public TweenParams SetLoops(int loops, LoopType? loopType = null)
        {
            this.loops = loops == 0 ? 1 : loops;
            if (loopType.HasValue) this.loopType = loopType.Value;
            return this;
        }

        public TweenParams SetEase(Ease ease, float? overshootOrAmplitude = null, float? period = null)
        {
            this.ease = ease;
            overshoot = overshootOrAmplitude;
            this.period = period;
            return this;
        }

        public TweenParams SetUpdate(bool isIndependentUpdate) { this.isIndependentUpdate = isIndependentUpdate; return this; }

        /// <summary>
        /// Copies only the relative flag, loops, loop type, ease and independent update. DOTween's
        /// TweenParams also carries id, target, delay, speed-based, autoKill and the callbacks,
        /// which this stub neither stores nor applies.
        /// </summary>
        internal void ApplyTo(Tween t)
        {
            t.isRelative = isRelative;
            t.loops = loops;
            t.loopType = loopType;
            if (ease != Ease.Unset) t.SetEaseValues(ease, overshoot, period);
            t.isIndependentUpdate = isIndependentUpdate;
        }
    }

    /// <summary>Keeps the running tweens and steps them each frame from the hidden updater.</summary>
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent updater;

        static TweenManager()
        {
            EngineLoop.Resetting += Clear;
        }

        internal static T Add<T>(T t) where T : Tween
        {
            if (updater == null)
                updater = Updaters.Make<DOTweenComponent>("[DOTween]");
            tweens.Add(t);
            return t;
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        static void Clear()
        {
            foreach (var t in tweens) t.active = false;
            tweens.Clear();
            TweenParams.Params.Clear();
            updater = null;
        }

        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.sequenceParent != null) continue;
                if (t.TargetDestroyed())
                {
                    // Safe mode: a tween whose target was destroyed is killed.
                    t.Kill(false);
                    continue;
                }
                try
                {
                    t.Update(t.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: a tween failed and was killed: " + e.Message);
                    t.Kill(false);
                }
            }
        }

        /// <summary>Runs the operation on each running tween whose id or target is the given one; returns how many it applied to.</summary>
        internal static int Filter(object targetOrId, Func<Tween, bool> operation)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.sequenceParent != null) continue;
                if (!Same(targetOrId, t.id) && !Same(targetOrId, t.target)) continue;
                if (operation(t)) count++;
            }
            return count;
        }

        // Engine objects match by reference only (two destroyed ones would compare equal); ids by value.
        static bool Same(object a, object b)
        {
            return ReferenceEquals(a, b) || (!(a is UnityEngine.Object) && Equals(a, b));
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>The easing curves: progress from 0 to 1 for a time within the duration.</summary>
    internal static class EaseManager
    {
        const float HalfPi = (float)(Math.PI / 2);
        const float Pi = (float)Math.PI;

        internal static float Evaluate(Tween t, float time, float duration)
        {
            if (duration <= 0) return 1f;
            if (t.customEase != null) return t.customEase(time, duration, t.overshoot, t.period);
            if (t.easeCurve != null) return t.easeCurve.Evaluate(time / duration);
            return Evaluate(t.ease, time, duration, t.overshoot, t.period);
        }

        internal static float Evaluate(Ease ease, float time, float duration, float overshoot, float period)
        {
            float x = time / duration;
            switch (ease)
            {
                case Ease.Linear: return x;
                case Ease.InSine: return 1f - (float)Math.Cos(x * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(x * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Pi * x) - 1f);
                case Ease.InQuad: return x * x;
                case Ease.InOutQuad: return x < 0.5f ? 2f * x * x : -1f + (4f - 2f * x) * x;
                case Ease.InCubic: return x * x * x;
                case Ease.OutCubic: x -= 1f; return x * x * x + 1f;
                case Ease.OutQuint: x -= 1f; return x * x * x * x * x + 1f;
                case Ease.InExpo: return x <= 0f ? 0f : (float)Math.Pow(2, 10 * (x - 1f));
                case Ease.OutExpo: return x >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * x);
                case Ease.InCirc: return -((float)Math.Sqrt(Math.Max(0f, 1f - x * x)) - 1f);
                case Ease.OutCirc: x -= 1f; return (float)Math.Sqrt(Math.Max(0f, 1f - x * x));
                case Ease.InBack: return x * x * ((overshoot + 1f) * x - overshoot);
                case Ease.OutBack: x -= 1f; return x * x * ((overshoot + 1f) * x + overshoot) + 1f;
                case Ease.OutBounce: return Bounce(x);
                case Ease.InOutElastic: return InOutElastic(x, duration, overshoot, period);
                case Ease.InFlash: return InFlash(x, overshoot);
                default: return -x * (x - 2f); // OutQuad, the default ease
            }
        }

        static float Bounce(float x)
        {
            if (x < 1f / 2.75f) return 7.5625f * x * x;
            if (x < 2f / 2.75f) { x -= 1.5f / 2.75f; return 7.5625f * x * x + 0.75f; }
            if (x < 2.5f / 2.75f) { x -= 2.25f / 2.75f; return 7.5625f * x * x + 0.9375f; }
            x -= 2.625f / 2.75f;
            return 7.5625f * x * x + 0.984375f;
        }

        static float InOutElastic(float x, float duration, float amplitude, float period)
        {
            if (x <= 0f) return 0f;
            if (x >= 1f) return 1f;
            float p = period > 0 ? period / duration : 0.45f;
            float s;
            if (amplitude < 1f) { amplitude = 1f; s = p / 4f; }
            else s = p / (2f * Pi) * (float)Math.Asin(1f / amplitude);
            x = x * 2f - 1f;
            float wave = (float)Math.Sin((x - s) * (2f * Pi) / p);
            if (x < 0f) return -0.5f * amplitude * (float)Math.Pow(2, 10 * x) * wave;
            return amplitude * (float)Math.Pow(2, -10 * x) * wave * 0.5f + 1f;
        }

        // Flashes between start and end an odd number of half waves (more for a larger overshoot),
        // the flashes coming faster toward the end; ends on the end value.
        static float InFlash(float x, float overshoot)
        {
            // In DOTween the overshoot of a flash ease is the number of flashes, and an even
            // number ends the tween on its start value, while period sets the ease's power. Here
            // the number of half waves is always odd, so the tween always ends on the end value,
            // and period is ignored.
            int halfWaves = 2 * Math.Max(1, (int)overshoot) + 1;
            float phase = x * x * halfWaves;
            int index = Math.Min((int)phase, halfWaves - 1);
            float frac = phase - index;
            return index % 2 == 0 ? frac : 1f - frac;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>The hidden updater, made on first use and kept across scene loads.</summary>
    public sealed class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            TweenManager.Update(Time.deltaTime, Time.unscaledDeltaTime);
        }
    }
}
