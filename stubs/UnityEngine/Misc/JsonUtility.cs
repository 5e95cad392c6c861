// Stand-in for UnityEngine.JsonUtility, handing on to Newtonsoft.Json: as the engine does, it writes and reads
// the public fields and [SerializeField] private fields of serializable types (no properties, no dictionaries,
// no references to engine objects), telling an ISerializationCallbackReceiver before writing and after reading.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // Newtonsoft.Json writes null strings and null object fields as null and writes a
            // top-level array as a JSON array. Unity instead writes a null string as "", a null
            // serializable object as an empty one, and a top-level array as "{}".
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            // A top-level array or List is read here, unlike Unity, which throws an
            // ArgumentException unless the JSON stands for an object type.
            return JsonConvert.DeserializeObject(json, type, Settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
        }

        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                JsonContract contract = base.CreateContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var properties = new List<JsonProperty>();
                // The type's own fields and its bases' down to the engine's types; an engine type's own fields only.
                bool engineType = type.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in FieldDefaults.SerializedFields(type, t => t != type && (engineType || t.Assembly == typeof(Object).Assembly)))
                {
                    if (!Serializable(field.FieldType)) continue;
                    JsonProperty property = CreateProperty(field, memberSerialization);
                    property.Readable = property.Writable = true;
                    properties.Add(property);
                }
                return properties;
            }

            private static bool Serializable(Type type)
            {
                if (type.IsArray) return type.GetArrayRank() == 1 && Element(type.GetElementType());
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Element(type.GetGenericArguments()[0]);
                return Element(type);
            }

            private static bool Element(Type type)
            {
                if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
                if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || type.IsAbstract) return false;
                if (type.Assembly == typeof(Object).Assembly && type.IsValueType) return true;
                return !type.IsGenericType && type.IsDefined(typeof(SerializableAttribute), false);
            }
        }
    }
}
