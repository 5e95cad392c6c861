// Stand-in for UnityEngine.Component and Behaviour: what is attached to a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner == null ? null : owner.transform; } }

        public override string name
        {
            get { return owner == null ? base.name : owner.name; }
            set { if (owner != null) owner.name = value; else base.name = value; }
        }

        /// <summary>
        /// Any string is taken as a tag in this stub, unlike Unity, which throws when a tag that is
        /// not defined is set.
        /// </summary>
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public bool CompareTag(string tag) { return owner.CompareTag(tag); }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

        public void SendMessage(string methodName) { owner.SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, null, options); }
    }

    public class Behaviour : Component
    {
        [NonSerialized] bool isDisabled;

        // The engine's own bookkeeping of the messages sent to this behaviour.
        [NonSerialized] internal bool engineAwoken;
        [NonSerialized] internal bool engineEnabled;
        [NonSerialized] internal bool engineStarted;

        public bool enabled
        {
            get { return !isDisabled; }
            set
            {
                if (isDisabled != value) return;
                isDisabled = !value;
                World.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return !isDisabled && owner != null && owner.activeInHierarchy && !destroyed; } }
    }
}
