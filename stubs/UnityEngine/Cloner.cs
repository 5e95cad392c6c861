// Part of the engine stand-in: Instantiate. The clone gets the original's hierarchy, components and their
// serialized fields; references to objects inside the original point into the clone. Awake and OnEnable go out
// once the whole clone is made.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly object Skip = new object();
        static readonly Assembly engine = typeof(Cloner).Assembly;

        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (go == null) return CloneAsset(original);

            World.BeginDefer();
            try
            {
                var map = new Dictionary<object, object>();
                var root = CloneHierarchy(go, map);
                root.name = go.name + "(Clone)";
                foreach (var pair in map)
                {
                    var from = pair.Key as Component;
                    if (from != null && !(from.GetType() == typeof(Transform))) CopyFields(from, pair.Value, map);
                }
                if (parent != null) root.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
                return original is GameObject ? (Object)root : (Object)map[original];
            }
            finally { World.EndDefer(); }
        }

        static GameObject CloneHierarchy(GameObject from, Dictionary<object, object> map)
        {
            var to = new GameObject(from.name);
            to.activeFlag = from.activeFlag;
            to.tag = from.tag; to.layer = from.layer; to.isStatic = from.isStatic;
            map[from] = to;
            if (from.transform.GetType() != typeof(Transform)) World.AddComponent(to, from.transform.GetType());
            to.transform.CopyLocal(from.transform);
            map[from.transform] = to.transform;
            foreach (var c in from.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)World.New(c.GetType());
                FieldDefaults.FillNulls(copy);
                copy.owner = to;
                to.components.Add(copy);
                var b = copy as Behaviour;
                if (b != null) { b.enabled = ((Behaviour)c).enabled; World.Track(b); }
                map[c] = copy;
            }
            foreach (var child in from.transform.children)
            {
                var clone = CloneHierarchy(child.owner, map);
                World.RemoveRoot(clone);
                clone.transform.parentTransform = to.transform;
                to.transform.children.Add(clone.transform);
            }
            return to;
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)World.New(original.GetType());
            CopyFields(original, copy, new Dictionary<object, object> { { original, copy } });
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject) ScriptableObject.Made((ScriptableObject)copy);
            return copy;
        }

        // The fields that the engine would serialize: all fields of the engine's own types (their state),
        // and in scripts the public and [SerializeField] fields that aren't [NonSerialized].
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == engine || t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
                foreach (var f in t.GetFields(Fields))
                {
                    if (engineType ? f.IsInitOnly || f.IsNotSerialized : !FieldDefaults.IsSerialized(f)) continue;
                    var v = CloneValue(f.GetValue(from), map, 0, engineType);
                    if (v != Skip) f.SetValue(to, v);
                }
            }
        }

        static object CloneValue(object v, Dictionary<object, object> map, int depth, bool engineType)
        {
            if (v == null) return null;
            var uo = v as Object;
            if (uo != null) { object mapped; return map.TryGetValue(uo, out mapped) ? mapped : uo; }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || v is decimal) return v;
            // Structs are returned as they are, so an object reference inside a serializable
            // struct still points at the original's object; Unity remaps such references into the
            // clone, as it does for other serialized fields.
            if (type.IsValueType) return v;
            if (depth > 8 || v is Delegate) return engineType ? v : Skip;
            var array = v as Array;
            if (array != null && array.Rank == 1)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) { var e = CloneValue(array.GetValue(i), map, depth + 1, engineType); copy.SetValue(e == Skip ? null : e, i); }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) { var e = CloneValue(item, map, depth + 1, engineType); copy.Add(e == Skip ? null : e); }
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(v is IDictionary) && FieldDefaults.HasDefaultConstructor(type))
            {
                var copy = Activator.CreateInstance(type, true);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(Fields))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                        var e = CloneValue(f.GetValue(v), map, depth + 1, true);
                        if (e != Skip) f.SetValue(copy, e);
                    }
                return copy;
            }
            return engineType ? v : Skip;
        }
    }
}
