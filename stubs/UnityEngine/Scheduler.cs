// Part of the engine stand-in: coroutines and Invoke timers, resumed at the points of a frame where the engine
// resumes them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Scheduler
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, FixedUpdate, Coroutine, Operation }

        class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float time;
            public float repeat;
        }

        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

        internal static void Reset() { running.Clear(); invokes.Clear(); }

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            running.Add(c);
            Advance(c);
            return c;
        }

        public static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (var c in running.ToArray())
                if (c.owner == (object)owner && which(c)) Finish(c);
        }

        public static void StopAll(MonoBehaviour owner) { Stop(owner, c => true); }

        static void Finish(Coroutine c)
        {
            c.done = true;
            running.Remove(c);
        }

        // Runs the coroutine until its next yield, and notes what it waits for.
        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { Finish(c); return; }
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
                c.waitOn = null;
                c.waitFrame = Time.frameCount;
                if (y is WaitForSeconds) { c.wait = Wait.Seconds; c.waitUntil = Time.time + ((WaitForSeconds)y).seconds; }
                else if (y is WaitForEndOfFrame) c.wait = Wait.EndOfFrame;
                else if (y is WaitForFixedUpdate) c.wait = Wait.FixedUpdate;
                else if (y is Coroutine) { c.wait = Wait.Coroutine; c.waitOn = y; }
                else if (y is AsyncOperation) { c.wait = Wait.Operation; c.waitOn = y; }
                else c.wait = Wait.Frame;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case Wait.Frame: return c.waitFrame < Time.frameCount;
                case Wait.Seconds: return Time.time >= c.waitUntil;
                case Wait.Coroutine: return ((Coroutine)c.waitOn).done;
                case Wait.Operation: return ((AsyncOperation)c.waitOn).isDone;
                default: return false;
            }
        }

        // After Update: the coroutines that wait for a frame, a time, another coroutine or an operation.
        public static void ResumeUpdate() { Resume(c => c.wait != Wait.EndOfFrame && c.wait != Wait.FixedUpdate && Ready(c)); }

        public static void ResumeFixedUpdate() { Resume(c => c.wait == Wait.FixedUpdate); }

        public static void ResumeEndOfFrame() { Resume(c => c.wait == Wait.EndOfFrame); }

        static void Resume(Predicate<Coroutine> ready)
        {
            foreach (var c in running.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (ready(c)) Advance(c);
            }
        }

        public static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + Math.Max(0f, time), repeat = repeat });
        }

        public static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(e => e.target == (object)target && (method == null || e.method == method));
        }

        public static bool IsInvoking(MonoBehaviour target, string method)
        {
            return invokes.Exists(e => e.target == (object)target && (method == null || e.method == method));
        }

        public static void RunInvokes()
        {
            foreach (var e in invokes.ToArray())
            {
                if (!invokes.Contains(e)) continue;
                if (e.target.destroyed) { invokes.Remove(e); continue; }
                if (e.time > Time.time) continue;
                if (e.repeat > 0f) e.time += e.repeat; else invokes.Remove(e);
                Messages.Call(e.target, e.method, null, true);
            }
        }
    }
}
