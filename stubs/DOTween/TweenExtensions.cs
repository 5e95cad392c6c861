// Stands in for DOTween's TweenSettingsExtensions and TweenExtensions: the chained settings and
// callbacks of a tween, the sequence builders, and the controls (play, pause, kill, complete...).
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (t != null && t.sequenceParent == null) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (t != null) t.id = id;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null) t.target = target;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            // A loops value below -1 is stored as given in this stub, whereas DOTween clamps
            // anything under -1 to -1 (infinite loops); only 0 is changed here, to 1.
            if (t != null && !t.startupDone) t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && !t.startupDone) t.loopType = loopType;
            return t.SetLoops(loops);
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.SetEaseValues(ease, null, null);
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t != null) t.SetEaseValues(ease, overshoot, null);
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t != null) { t.SetEaseValues(Ease.Linear, null, null); t.easeCurve = animCurve; }
            return t;
        }

        public static T SetEase<T>(this T t, EaseFunction customEase) where T : Tween
        {
            if (t != null) { t.SetEaseValues(Ease.Linear, null, null); t.customEase = customEase; }
            return t;
        }

        // Tweens are never pooled here, so a kept reference stays valid either way.
        public static T SetRecyclable<T>(this T t, bool recyclable = true) where T : Tween
        {
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null) t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.startupDone && t.sequenceParent == null) t.delay = delay;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (t != null && !t.startupDone) t.isRelative = isRelative;
            return t;
        }

        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            if (t != null && !t.startupDone) t.isSpeedBased = isSpeedBased;
            return t;
        }

        public static T SetAs<T>(this T t, TweenParams tweenParams) where T : Tween
        {
            if (t != null && tweenParams != null && !t.startupDone) tweenParams.ApplyTo(t);
            return t;
        }

        public static T From<T>(this T t) where T : Tweener
        {
            return t.From(false);
        }

        public static T From<T>(this T t, bool isRelative) where T : Tweener
        {
            if (t != null && t.active && !t.startupDone) t.SetFrom(isRelative);
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onKill = action;
            return t;
        }

        public static T OnPause<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onPause = action;
            return t;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s != null && s.active && !s.startupDone) s.AddTween(atPosition, t);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (s != null && s.active && !s.startupDone) s.AddCallback(atPosition, callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null) t.DoPlay();
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null) t.DoPause();
            return t;
        }

        public static void PlayForward(this Tween t)
        {
            if (t == null || !t.active) return;
            t.isBackwards = false;
            t.DoPlay();
        }

        public static void PlayBackwards(this Tween t)
        {
            if (t == null || !t.active) return;
            t.isBackwards = true;
            t.delayComplete = true;
            t.DoPlay();
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) t.Kill(complete);
        }

        public static void Complete(this Tween t)
        {
            t.Complete(false);
        }

        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t != null && t.sequenceParent == null) t.DoComplete(withCallbacks);
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1)
        {
            if (t == null || t.sequenceParent != null) return;
            if (changeDelayTo >= 0) t.delay = changeDelayTo;
            t.DoRestart(includeDelay);
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t != null && t.sequenceParent == null) t.DoRewind(includeDelay);
        }

        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || !t.active || t.sequenceParent != null) return;
            t.delayComplete = true;
            t.playedOnce = true;
            t.DoGoto(to, false);
            if (!t.active) return;
            t.isPlaying = false;
            if (andPlay) t.DoPlay();
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.isPlaying;
        }

        public static bool IsComplete(this Tween t)
        {
            return t != null && t.active && t.isComplete;
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            return includeLoops ? t.FullDuration : t.duration;
        }

        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            if (includeLoops || t.duration <= 0f) return t.elapsed;
            if (t.isComplete) return t.duration;
            return t.elapsed - t.duration * (float)System.Math.Floor(t.elapsed / t.duration);
        }
    }
}
