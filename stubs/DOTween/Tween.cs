// Stands in for DOTween's Tween, Tweener and Sequence: the timing (delay, loops, yoyo, easing,
// backwards play), the callbacks, and the values a tweener moves from its start to its end.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public object id;
        public float timeScale = 1f;
        /// <summary>
        /// In DOTween, target is a public field that callers can read and set. Here it is internal,
        /// and only the shortcut helper sets it.
        /// </summary>
        internal object target;

        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal float period;
        internal AnimationCurve easeCurve;
        internal EaseFunction customEase;
        internal bool isIndependentUpdate;
        internal bool isRelative;
        internal bool isSpeedBased;
        internal bool autoKill = true;

        internal TweenCallback onStart, onUpdate, onStepComplete, onComplete, onKill, onPause;

        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isBackwards;
        internal bool isComplete;
        internal bool startupDone;
        internal bool playedOnce;
        internal bool delayComplete;
        internal float elapsedDelay;
        internal float elapsed;
        internal int completedLoops;
        internal int moves;        // counts DoGoto calls, so a callback that moves the tween is noticed
        internal Sequence sequenceParent;

        internal float FullDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
        }

        internal bool TargetDestroyed()
        {
            var o = target as UnityEngine.Object;
            return !ReferenceEquals(o, null) && o == null;
        }

        internal void SetEaseValues(Ease ease, float? overshootOrAmplitude, float? period)
        {
            this.ease = ease;
            easeCurve = null;
            customEase = null;
            overshoot = overshootOrAmplitude ?? 1.70158f;
            this.period = period ?? 0f;
        }

        /// <summary>Reads the start values (and a speed-based duration) the first time the tween runs.</summary>
        internal virtual void Startup() { }

        /// <summary>Shows the tween at this place of this loop.</summary>
        internal abstract void Apply(int loopIndex, float position, bool callbacks);

        internal virtual void OnKilled() { }

        /// <summary>Clears what the tween keeps of its last shown place, once rewound to its start.</summary>
        internal virtual void OnRewind() { }

        internal void EnsureStartup()
        {
            if (startupDone) return;
            startupDone = true;
            Startup();
        }

        /// <summary>The first play: reads the start values, then fires OnStart if asked.</summary>
        internal void StartOnce(bool fireStart)
        {
            if (playedOnce) return;
            playedOnce = true;
            EnsureStartup();
            if (fireStart) TweenManager.Fire(onStart);
        }

        internal void Update(float dt)
        {
            if (!active || !isPlaying) return;
            dt *= timeScale;
            if (!delayComplete)
            {
                if (!isBackwards)
                {
                    elapsedDelay += dt;
                    if (elapsedDelay < delay) return;
                    dt = elapsedDelay - delay;
                }
                delayComplete = true;
            }
            StartOnce(true);
            if (!active || !isPlaying) return;
            DoGoto(isBackwards ? elapsed - dt : elapsed + dt, true);
            if (active && isBackwards && elapsed <= 0f) isPlaying = false;
        }

        /// <summary>Moves the tween to a time counted over all its loops, firing the callbacks passed on the way (the
        /// step ends only where steps is set too).</summary>
        internal void DoGoto(float to, bool callbacks, bool steps = true)
        {
            EnsureStartup();
            int move = ++moves;
            float full = FullDuration;
            if (to < 0f) to = 0f;
            if (to > full) to = full;
            elapsed = to;

            int loopIndex;
            float position;
            bool atEnd = loops >= 0 && to >= full;
            if (duration <= 0f)
            {
                loopIndex = Math.Max(0, loops - 1);
                position = 0f;
            }
            else
            {
                loopIndex = (int)Math.Floor(to / duration);
                position = to - loopIndex * duration;
                if (atEnd) { loopIndex = loops - 1; position = duration; }
                if (position < 0f) position = 0f;
            }
            Apply(loopIndex, position, callbacks);
            if (!active || moves != move) return;

            int nowCompleted = atEnd ? loops : (duration > 0f ? (int)Math.Floor(to / duration) : 0);
            int stepsDone = nowCompleted - completedLoops;
            completedLoops = nowCompleted;
            if (callbacks) TweenManager.Fire(onUpdate);
            for (int i = 0; i < stepsDone && active && callbacks && steps && moves == move; i++) TweenManager.Fire(onStepComplete);
            if (!active || moves != move) return;

            if (atEnd && !isComplete)
            {
                isComplete = true;
                isPlaying = false;
                if (callbacks) TweenManager.Fire(onComplete);
                // Not killed if OnComplete restarted or moved it.
                if (active && autoKill && sequenceParent == null && isComplete && moves == move) DoKill();
            }
            else if (!atEnd)
            {
                isComplete = false;
            }
        }

        internal bool DoComplete(bool withCallbacks)
        {
            if (!active || loops < 0 || isComplete) return false;
            delayComplete = true;
            StartOnce(withCallbacks);
            if (!active) return true;
            CompleteTo(withCallbacks);
            return true;
        }

        // As DOTween's: without withCallbacks only the update and the completion are called, not the start, the
        // step ends nor the callbacks inside a sequence.
        internal virtual void CompleteTo(bool withCallbacks)
        {
            DoGoto(FullDuration, true, withCallbacks);
        }

        internal void DoRewind(bool includeDelay)
        {
            if (!active) return;
            if (FullDuration > 0f) DoGoto(0f, false);
            if (!active) return;
            OnRewind();
            isPlaying = false;
            isBackwards = false;
            isComplete = false;
            completedLoops = 0;
            playedOnce = false;
            if (includeDelay) { delayComplete = false; elapsedDelay = 0f; }
        }

        internal void DoRestart(bool includeDelay)
        {
            if (!active) return;
            DoRewind(includeDelay);
            isPlaying = true;
        }

        internal void DoPause()
        {
            if (!active || !isPlaying) return;
            isPlaying = false;
            TweenManager.Fire(onPause);
        }

        internal void DoPlay()
        {
            if (!active) return;
            if (isBackwards ? elapsed <= 0f : isComplete) return;
            isPlaying = true;
        }

        internal void DoKill()
        {
            if (!active) return;
            active = false;
            isPlaying = false;
            TweenManager.Remove(this);
            OnKilled();
            TweenManager.Fire(onKill);
        }

        internal void Kill(bool complete)
        {
            if (!active || sequenceParent != null) return;
            if (complete) DoComplete(true);
            DoKill();
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void SetFrom(bool relative);
    }

    /// <summary>A tweener of one value read through a getter and written through a setter.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly ValueOps<T> ops;
        T startValue;
        T endValue;
        bool isFrom;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, ValueOps<T> ops)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.ops = ops;
        }

        internal override void Startup()
        {
            if (!isFrom)
            {
                startValue = getter();
                if (isRelative && ops.Add != null) endValue = ops.Add(startValue, endValue);
            }
            if (isSpeedBased)
            {
                // The duration given was a speed, in units per second.
                float speed = duration;
                duration = speed > 0f ? ops.Distance(startValue, endValue) / speed : 0f;
            }
        }

        internal override void SetFrom(bool relative)
        {
            T current = getter();
            T from = relative && ops.Add != null ? ops.Add(current, endValue) : endValue;
            startValue = from;
            endValue = current;
            isFrom = true;
            setter(from);
        }

        internal override void Apply(int loopIndex, float position, bool callbacks)
        {
            bool yoyoBack = loopType == LoopType.Yoyo && loopIndex % 2 == 1;
            float t = yoyoBack ? duration - position : position;
            setter(ops.Lerp(startValue, endValue, EaseManager.Evaluate(this, t, duration)));
        }
    }

    /// <summary>How a tweener mixes, adds and measures its kind of value.</summary>
    internal sealed class ValueOps<T>
    {
        internal Func<T, T, float, T> Lerp;
        internal Func<T, T, T> Add;
        internal Func<T, T, float> Distance;
    }

    internal static class ValueOps
    {
        internal static readonly ValueOps<float> Float = new ValueOps<float>
        {
            Lerp = Mathf.LerpUnclamped,
            Add = (a, b) => a + b,
            Distance = (a, b) => Math.Abs(b - a)
        };

        internal static readonly ValueOps<int> Int = new ValueOps<int>
        {
            Lerp = (a, b, p) => (int)Math.Round(a + (b - a) * p),
            Add = (a, b) => a + b,
            Distance = (a, b) => Math.Abs(b - a)
        };

        internal static readonly ValueOps<Vector2> Vector2 = new ValueOps<Vector2>
        {
            Lerp = UnityEngine.Vector2.LerpUnclamped,
            Add = (a, b) => a + b,
            Distance = UnityEngine.Vector2.Distance
        };

        internal static readonly ValueOps<Vector3> Vector3 = new ValueOps<Vector3>
        {
            Lerp = UnityEngine.Vector3.LerpUnclamped,
            Add = (a, b) => a + b,
            Distance = UnityEngine.Vector3.Distance
        };

        internal static readonly ValueOps<Color> Color = new ValueOps<Color>
        {
            Lerp = UnityEngine.Color.LerpUnclamped,
            Add = (a, b) => a + b,
            Distance = (a, b) => Math.Max(Math.Max(Math.Abs(b.r - a.r), Math.Abs(b.g - a.g)), Math.Max(Math.Abs(b.b - a.b), Math.Abs(b.a - a.a)))
        };

        /// <summary>Text typed in: the end text's first characters replace the start text's
        /// (a rich-text tag counts as one step and is never cut).</summary>
        internal static ValueOps<string> Text(bool richText)
        {
            return new ValueOps<string>
            {
                Lerp = (a, b, p) =>
                {
                    a = a ?? "";
                    b = b ?? "";
                    int shown = (int)Math.Round(Math.Max(0f, Math.Min(1f, p)) * b.Length);
                    int cut = richText ? RichCut(b, shown) : shown;
                    return b.Substring(0, cut) + (a.Length > cut ? a.Substring(cut) : "");
                },
                Distance = (a, b) => (b ?? "").Length
            };
        }

        static int RichCut(string s, int chars)
        {
            int i = 0;
            int count = 0;
            while (i < s.Length && count < chars)
            {
                if (s[i] == '<')
                {
                    int close = s.IndexOf('>', i);
                    if (close > i) { count += close - i + 1; i = close + 1; continue; }
                }
                i++;
                count++;
            }
            return i;
        }
    }

    public sealed class Sequence : Tween
    {
        struct Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
        }

        readonly List<Item> items = new List<Item>();
        float playhead = -1f;      // time within the loop last shown; -1 before the start
        int lastLoop;
        internal bool innerCallbacks = true;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void AddTween(float atPosition, Tween t)
        {
            if (t == null || !t.active || t.sequenceParent != null || t == this) return;
            TweenManager.Remove(t);
            t.sequenceParent = this;
            atPosition += t.delay;
            t.delay = 0f;
            t.delayComplete = true;
            t.isPlaying = true;
            if (t.loops < 0) t.loops = 1;
            t.autoKill = false;
            items.Add(new Item { time = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.FullDuration);
        }

        internal void AddCallback(float atPosition, TweenCallback callback)
        {
            items.Add(new Item { time = atPosition, callback = callback });
            duration = Math.Max(duration, atPosition);
        }

        internal override void OnRewind()
        {
            playhead = -1f;
            lastLoop = 0;
        }

        internal override void CompleteTo(bool withCallbacks)
        {
            innerCallbacks = withCallbacks;
            base.CompleteTo(withCallbacks);
            innerCallbacks = true;
        }

        internal override void Apply(int loopIndex, float position, bool callbacks)
        {
            if (loopIndex > lastLoop && loopType == LoopType.Restart)
            {
                // Each new loop ends the previous one and starts over from the beginning.
                Show(duration, callbacks);
                Show(0f, false);
                playhead = -1f;
            }
            lastLoop = loopIndex;
            float t = loopType == LoopType.Yoyo && loopIndex % 2 == 1 ? duration - position : position;
            if (duration > 0f && (ease != Ease.Linear || easeCurve != null || customEase != null)) t = EaseManager.Evaluate(this, t, duration) * duration;
            Show(t, callbacks);
        }

        void Show(float time, bool callbacks)
        {
            bool fire = callbacks && innerCallbacks;
            int move = moves;
            if (time >= playhead)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    if (!active || moves != move) return;
                    if (item.callback != null)
                    {
                        if (fire && playhead < item.time && item.time <= time) TweenManager.Fire(item.callback);
                        continue;
                    }
                    var nested = item.tween;
                    float end = item.time + nested.FullDuration;
                    if (time < item.time || playhead > end || (playhead == end && nested.isComplete)) continue;
                    if (!nested.active || nested.TargetDestroyed()) continue;
                    nested.StartOnce(fire);
                    nested.DoGoto(time - item.time, fire);
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    var item = items[i];
                    if (item.tween == null || playhead <= item.time) continue;
                    if (!item.tween.active || item.tween.TargetDestroyed()) continue;
                    item.tween.DoGoto(Math.Max(0f, time - item.time), false);
                }
            }
            if (moves != move) return;
            playhead = time <= 0f && time < playhead ? -1f : time;
        }

        internal override void OnKilled()
        {
            foreach (var item in items)
            {
                if (item.tween == null) continue;
                item.tween.sequenceParent = null;
                item.tween.DoKill();
            }
        }
    }
}
