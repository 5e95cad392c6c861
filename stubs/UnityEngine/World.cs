// Part of the engine stand-in: the live objects, their scenes, the messages sent as they are added,
// activated, enabled and destroyed, and the queue of objects destroyed at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        static int lastHandle;
        public readonly int handle = ++lastHandle;
        public string name;
        public bool isLoaded = true;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    internal static class World
    {
        static readonly List<GameObject> live = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<GameObject> pending = new List<GameObject>();
        // The data objects made while the program runs (ScriptableObject.CreateInstance, Instantiate of one).
        internal static readonly List<Object> madeAssets = new List<Object>();
        static int deferDepth;
        internal static int assetDepth;

        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static SceneData activeScene;
        internal static SceneData DontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };

        internal static void Reset()
        {
            foreach (var go in live.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            foreach (var asset in madeAssets.ToArray()) DestroyNow(asset);
            madeAssets.Clear();
            live.Clear(); behaviours.Clear(); destroyQueue.Clear(); pending.Clear();
            deferDepth = 0; assetDepth = 0;
            scenes.Clear();
            DontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };
            activeScene = new SceneData { name = "Untitled" };
            scenes.Add(activeScene);
        }

        static World() { activeScene = new SceneData { name = "Untitled" }; scenes.Add(activeScene); }

        // The live objects themselves, not a copy: for look-ups that change nothing while they go over them.
        public static IEnumerable<GameObject> LiveObjects() { return live; }

        internal static void Register(GameObject go)
        {
            if (assetDepth > 0) { go.isAsset = true; return; }
            live.Add(go);
            go.sceneData = activeScene;
            activeScene.roots.Add(go);
            if (deferDepth > 0) pending.Add(go);
        }

        // Messages wait while a scene or a clone is being put together, then go out in the order of creation.
        internal static void BeginDefer() { deferDepth++; }

        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            while (pending.Count > 0)
            {
                var batch = pending.ToArray();
                pending.Clear();
                foreach (var go in batch) if (!go.destroyed && go.activeInHierarchy) ActivateOwn(go);
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go.destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("AddComponent asking for invalid type " + type.Name); return null; }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(go.transformComponent)) return go.transformComponent;
                var t = (Transform)Activator.CreateInstance(type, true);
                t.owner = go;
                t.TakePlaceOf(go.transformComponent);
                go.transformComponent.destroyed = true;
                go.components[0] = t;
                go.transformComponent = t;
                return t;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && go.GetComponent(req) == null && !req.IsAbstract) AddComponent(go, req);
            var c = (Component)New(type);
            FieldDefaults.FillNulls(c);
            c.owner = go;
            go.components.Add(c);
            var b = c as Behaviour;
            if (b != null && !go.isAsset)
            {
                behaviours.Add(b);
                if (go.activeInHierarchy)
                {
                    if (deferDepth > 0) { if (!pending.Contains(go)) pending.Add(go); }
                    else ActivateBehaviour(b);
                }
            }
            return c;
        }

        // A script without a parameterless constructor is made without running one, as the engine does.
        internal static object New(Type type)
        {
            return FieldDefaults.HasDefaultConstructor(type)
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        // A behaviour made by Instantiate: it runs with the others once the clone is done.
        internal static void Track(Behaviour b) { if (!b.owner.isAsset) behaviours.Add(b); }

        static void ActivateBehaviour(Behaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.engineAwoken) { b.engineAwoken = true; Messages.Send(b, "Awake"); }
            if (b.enabled && !b.engineEnabled && !b.destroyed && b.gameObject.activeInHierarchy) { b.engineEnabled = true; Messages.Send(b, "OnEnable"); }
        }

        static void ActivateOwn(GameObject go)
        {
            foreach (var c in go.components.ToArray()) { var b = c as Behaviour; if (b != null) ActivateBehaviour(b); }
        }

        // The GameObject has become active in the hierarchy: Awake and OnEnable for it and its active children.
        internal static void Activate(GameObject go)
        {
            if (go.isAsset) return;
            if (deferDepth > 0)
            {
                foreach (var g in Hierarchy(go)) if (!pending.Contains(g)) pending.Add(g);
                return;
            }
            foreach (var g in Hierarchy(go)) if (!g.destroyed && g.activeInHierarchy) ActivateOwn(g);
        }

        // The GameObject has become inactive in the hierarchy: OnDisable, and its coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (var g in Hierarchy(go))
                foreach (var c in g.components.ToArray())
                {
                    var b = c as Behaviour;
                    if (b == null) continue;
                    if (b is MonoBehaviour) Scheduler.StopAll((MonoBehaviour)b);
                    if (b.engineEnabled) { b.engineEnabled = false; Messages.Send(b, "OnDisable"); }
                }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (b.owner == null || b.owner.isAsset || !b.owner.activeInHierarchy) return;
            if (b.enabled)
            {
                if (deferDepth > 0) { if (!pending.Contains(b.owner)) pending.Add(b.owner); }
                else ActivateBehaviour(b);
            }
            else if (b.engineEnabled) { b.engineEnabled = false; Messages.Send(b, "OnDisable"); }
        }

        static List<GameObject> Hierarchy(GameObject go)
        {
            var list = new List<GameObject> { go };
            for (int i = 0; i < list.Count; i++) foreach (var c in list[i].transform.children) list.Add(c.owner);
            return list;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void RunDestroyQueue()
        {
            var due = destroyQueue.Where(e => e.Value <= Time.time).ToList();
            destroyQueue.RemoveAll(e => e.Value <= Time.time);
            foreach (var e in due) DestroyNow(e.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy) Deactivate(go);
                var all = Hierarchy(go);
                foreach (var g in all)
                    foreach (var c in g.components.ToArray())
                    {
                        var b = c as Behaviour;
                        if (b != null && b.engineAwoken) { Messages.Send(b, "OnDestroy"); }
                    }
                var p = go.transform.parent;
                if (p != null) p.children.Remove(go.transform);
                else RemoveRoot(go);
                foreach (var g in all)
                {
                    foreach (var c in g.components)
                    {
                        c.destroyed = true;
                        var b = c as Behaviour;
                        if (b != null) Retire(b);
                    }
                    g.destroyed = true;
                    live.Remove(g);
                }
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
                var b = comp as Behaviour;
                if (b != null)
                {
                    if (b.engineEnabled) { b.engineEnabled = false; Messages.Send(b, "OnDisable"); }
                    if (b.engineAwoken) Messages.Send(b, "OnDestroy");
                    Retire(b);
                }
                if (comp.owner != null) comp.owner.components.Remove(comp);
                comp.destroyed = true;
                return;
            }
            var so = obj as ScriptableObject;
            if (so != null) { Messages.Call(so, "OnDisable", null, false); Messages.Call(so, "OnDestroy", null, false); }
            madeAssets.Remove(obj);
            obj.destroyed = true;
        }

        // A destroyed behaviour leaves the loop: no more messages, and its coroutines and invokes stop.
        static void Retire(Behaviour b)
        {
            behaviours.Remove(b);
            if (b is MonoBehaviour) { Scheduler.StopAll((MonoBehaviour)b); Scheduler.CancelInvoke((MonoBehaviour)b, null); }
        }

        // The behaviours that get frame messages now: enabled, active, awoken, in load order. The messages may add or
        // remove behaviours, so each pass goes over this copy; the passes don't nest, so one list serves them all.
        static readonly List<Behaviour> running = new List<Behaviour>();

        /// <summary>
        /// Behaviours run in the order they were added to the list; unlike Unity, no script
        /// execution order setting or attribute reorders them.
        /// </summary>
        internal static List<Behaviour> Running()
        {
            running.Clear();
            foreach (var b in behaviours) if (b.engineEnabled && !b.destroyed) running.Add(b);
            return running;
        }

        internal static void RunStarts()
        {
            foreach (var b in Running())
                if (!b.engineStarted && b.engineEnabled && !b.destroyed) { b.engineStarted = true; Messages.Send(b, "Start"); }
        }

        internal static void SendFrameMessage(string name)
        {
            foreach (var b in Running())
                if (b.engineStarted && b.engineEnabled && !b.destroyed) Messages.Send(b, name);
        }

        internal static void SendToAll(string name)
        {
            foreach (var b in behaviours.ToArray()) if (!b.destroyed && b.engineAwoken) Messages.Send(b, name);
        }

        internal static bool SendMessage(GameObject go, string name, object value)
        {
            bool any = false;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                object result;
                if (Messages.TryCall(c, name, value, out result))
                {
                    any = true;
                    var routine = result as System.Collections.IEnumerator;
                    if (routine != null && go.activeInHierarchy) Scheduler.Start((MonoBehaviour)c, routine, null);
                }
            }
            return any;
        }

        internal static List<Object> FindObjectsOfType(Type type, bool includeInactive, bool firstOnly)
        {
            var found = new List<Object>();
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                foreach (var go in live) if (!go.destroyed && (includeInactive || go.activeInHierarchy)) { found.Add(go); if (firstOnly) return found; }
                if (type == typeof(GameObject)) return found;
            }
            foreach (var go in live)
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                foreach (var c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) { found.Add(c); if (firstOnly) return found; }
            }
            return found;
        }

        internal static void RemoveRoot(GameObject go) { if (go.sceneData != null) go.sceneData.roots.Remove(go); }
        internal static void AddRoot(GameObject go) { if (go.sceneData != null && !go.sceneData.roots.Contains(go)) go.sceneData.roots.Add(go); }
        internal static int RootIndex(GameObject go) { return go.sceneData == null ? 0 : go.sceneData.roots.IndexOf(go); }
        internal static void SetRootIndex(GameObject go, int index)
        {
            if (go.sceneData == null) return;
            var list = go.sceneData.roots;
            list.Remove(go);
            list.Insert(Mathf.Clamp(index, 0, list.Count), go);
        }

        internal static void SetScene(GameObject go, SceneData scene)
        {
            foreach (var g in Hierarchy(go)) g.sceneData = scene;
        }

        internal static void MoveToScene(GameObject root, SceneData scene)
        {
            if (root.isAsset || root.sceneData == scene) return;
            RemoveRoot(root);
            SetScene(root, scene);
            AddRoot(root);
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
