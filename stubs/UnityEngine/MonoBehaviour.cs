// Stand-in for UnityEngine.MonoBehaviour: the engine calls its messages by name (Awake, OnEnable, Start,
// Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy); Invoke by method name and coroutines run on the loop.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Scheduler.Start(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var routine = Messages.Call(this, methodName, value, true) as IEnumerator;
            if (routine == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return Scheduler.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) { Scheduler.Stop(this, c => c == routine); }
        public void StopCoroutine(string methodName) { Scheduler.Stop(this, c => c.methodName == methodName); }

        public void Invoke(string methodName, float time) { Scheduler.AddInvoke(this, methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Scheduler.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke() { Scheduler.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Scheduler.CancelInvoke(this, methodName); }
        public bool IsInvoking(string methodName) { return Scheduler.IsInvoking(this, methodName); }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly System.Collections.Generic.Stack<IEnumerator> stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal bool done;
        internal Scheduler.Wait wait;
        internal float waitUntil;
        internal int waitFrame;
        internal object waitOn;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool allow = true;
        internal bool finished;
        internal Action onAllowed;

        public bool isDone { get { return finished; } }

        public bool allowSceneActivation
        {
            get { return allow; }
            set { allow = value; if (value && onAllowed != null) { var a = onAllowed; onAllowed = null; a(); } }
        }

        /// <summary>
        /// Nothing in this stub adds a handler, so Finish calls none, unlike Unity's
        /// AsyncOperation, whose completed event takes handlers.
        /// </summary>
        Action<AsyncOperation> completedHandlers;

        internal void Finish()
        {
            if (finished) return;
            finished = true;
            if (completedHandlers != null) completedHandlers(this);
        }
    }
}
