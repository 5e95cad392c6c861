// Stand-in for UnityEngine.Object: the base of everything the engine owns, with the engine's null rule
// (a destroyed object == null and converts to false), Instantiate, Destroy and the Find calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int lastInstanceId;

        [NonSerialized] internal bool destroyed;
        [NonSerialized] int instanceId;
        [NonSerialized] string objectName;

        public virtual string name
        {
            get { return objectName ?? ""; }
            set { objectName = value ?? ""; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            if (instanceId == 0) instanceId = --lastInstanceId;
            return instanceId;
        }

        public override int GetHashCode() { return GetInstanceID(); }

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (ReferenceEquals(o, null) && other != null) return false;
            return this == o;
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            World.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // The allowDestroyingAssets flag is ignored in this stub, unlike Unity, which refuses
            // to destroy an asset unless the flag is true.
            if (IsNull(obj)) return;
            World.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go == null) return;
            // A child object moves its whole root hierarchy here, unlike Unity, which warns that
            // DontDestroyOnLoad only works for root GameObjects or components on them.
            World.MoveToScene(go.transform.root.gameObject, World.DontDestroyScene);
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Instantiate(original, null, false, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, false, position, rotation); }
        public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, null, null); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { var all = World.FindObjectsOfType(type, false, true); return all.Count > 0 ? all[0] : null; }
        public static T[] FindObjectsOfType<T>() where T : Object { return World.FindObjectsOfType(typeof(T), false, false).ConvertAll(o => (T)o).ToArray(); }
    }
}
