// Part of the engine stand-in: as the engine's serializer does for a component or data object it makes, the
// serialized fields that are null get an empty value: strings "", arrays and lists empty, [Serializable] classes a
// new instance. Also the rules that the stand-in's copiers and serializers share: which fields are serialized,
// and which types have a parameterless constructor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class FieldDefaults
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // A field that the engine serializes: public or [SerializeField], and neither readonly nor [NonSerialized].
        internal static bool IsSerialized(FieldInfo f)
        {
            return !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
        }

        internal static bool HasDefaultConstructor(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        // The serialized fields of the type and its bases, base class first, up to object or the first base that
        // stopAt names (not included).
        internal static List<FieldInfo> SerializedFields(Type type, Predicate<Type> stopAt)
        {
            var levels = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && !stopAt(t); t = t.BaseType) levels.Insert(0, t);
            var fields = new List<FieldInfo>();
            foreach (var level in levels)
                foreach (var f in level.GetFields(Fields))
                    if (IsSerialized(f)) fields.Add(f);
            return fields;
        }

        public static void FillNulls(object target) { FillNulls(target, 0); }

        static void FillNulls(object target, int depth)
        {
            for (var t = target.GetType(); t != null && t != typeof(object) && t.Assembly != typeof(FieldDefaults).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (!IsSerialized(f)) continue;
                    if (f.GetValue(target) != null) continue;
                    var value = Empty(f.FieldType, depth);
                    if (value != null) f.SetValue(target, value);
                }
        }

        static object Empty(Type type, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray && type.GetArrayRank() == 1) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) return Activator.CreateInstance(type);
            if (depth < 7 && type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                && !typeof(IDictionary).IsAssignableFrom(type) && !type.IsGenericType && type.IsDefined(typeof(SerializableAttribute), false)
                && HasDefaultConstructor(type))
            {
                var value = Activator.CreateInstance(type, true);
                FillNulls(value, depth + 1);
                return value;
            }
            return null;
        }
    }
}
