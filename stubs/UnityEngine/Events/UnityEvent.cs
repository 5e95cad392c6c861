// Stands in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners
// (added, removed, invoked in the order added).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized: a copy made by Instantiate starts without them, as in the engine.
        [NonSerialized] private List<Delegate> m_Calls;

        private List<Delegate> m_Listeners { get { return m_Calls ?? (m_Calls = new List<Delegate>()); } }

        protected void Add(Delegate call)
        {
            if (call != null)
                m_Listeners.Add(call);
        }

        protected void Remove(Delegate call)
        {
            // Removes every registration of the same target and method, as the engine does.
            m_Listeners.RemoveAll(d => d.Equals(call));
        }

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }

        protected void InvokeAll(Action<Delegate> call)
        {
            // A copy, so listeners may add or remove listeners while the event runs.
            foreach (var d in m_Listeners.ToArray())
                call(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { InvokeAll(d => ((UnityAction)d)()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void Invoke(T0 arg0) { InvokeAll(d => ((UnityAction<T0>)d)(arg0)); }
    }
}
