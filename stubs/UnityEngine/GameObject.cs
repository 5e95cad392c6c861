// Stand-in for UnityEngine.GameObject: components, active state, tag and layer, Find and messages by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal Transform transformComponent;
        [NonSerialized] internal bool activeFlag = true;
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal SceneData sceneData;

        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag being set is not
        /// defined in the project's tags.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public bool isStatic;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transformComponent = new Transform();
            transformComponent.owner = this;
            components.Add(transformComponent);
            World.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }
        public SceneManagement.Scene scene { get { return new SceneManagement.Scene(sceneData); } }

        public bool activeSelf { get { return activeFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset || !activeFlag) return false;
                var p = transformComponent.parentTransform;
                return p == null || p.owner.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value || destroyed) return;
            bool was = activeInHierarchy;
            activeFlag = value;
            bool now = activeInHierarchy;
            if (!was && now) World.Activate(this);
            else if (was && !now) World.Deactivate(this);
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType) { return World.AddComponent(this, componentType); }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T && !c.destroyed) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Select(c => (T)(object)c).ToArray(); }

        IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transformComponent.children.ToArray())
                foreach (var go in child.owner.SelfAndDescendants(includeInactive)) yield return go;
        }

        IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (var t = transformComponent; t != null; t = t.parentTransform)
                if (includeInactive || t.owner.activeInHierarchy) yield return t.owner;
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var go in SelfAndDescendants(includeInactive || isAsset)) { var c = go.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return SelfAndDescendants(includeInactive || isAsset).SelectMany(go => go.GetComponents<T>()).ToArray(); }
        public T GetComponentInParent<T>()
        {
            foreach (var go in SelfAndAncestors(isAsset)) { var c = go.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!World.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // Finds an active GameObject by name, or by path from a root ("/Root/Child").
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in World.LiveObjects().Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    if (parts.Length == 1) return root;
                    var t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return World.LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>
        /// A tag that is not defined gives null here, and an empty array from
        /// FindGameObjectsWithTag, unlike Unity, which throws for such a tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { return World.LiveObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return World.LiveObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }
    }
}
