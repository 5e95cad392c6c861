// Stand-in for FullSerializer (fsData, fsResult, fsJsonParser, fsJsonPrinter, fsSerializer),
// handing on to Newtonsoft.Json. Objects are written as FullSerializer and Unity do: public fields
// and [SerializeField] private fields, base class first; enums by name; "$type" (the type's full
// name) where a value's type differs from the declared one. JSON integers read as Int64, numbers
// with a fraction or exponent as double.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace FullSerializer
{
    public enum fsDataType { Array, Object, Double, Int64, Boolean, String, Null }

    /// <summary>One JSON value: null, bool, double, Int64, string, object or list.</summary>
    public sealed class fsData
    {
        readonly object _value;

        public fsData() { }
        public fsData(bool boolean) { _value = boolean; }
        public fsData(double f) { _value = f; }
        public fsData(Int64 i) { _value = i; }
        public fsData(string str) { _value = str; }
        public fsData(Dictionary<string, fsData> dict) { _value = dict; }
        public fsData(List<fsData> list) { _value = list; }

        public fsDataType Type
        {
            get
            {
                if (_value == null) return fsDataType.Null;
                if (_value is double) return fsDataType.Double;
                if (_value is Int64) return fsDataType.Int64;
                if (_value is bool) return fsDataType.Boolean;
                if (_value is string) return fsDataType.String;
                if (_value is Dictionary<string, fsData>) return fsDataType.Object;
                return fsDataType.Array;
            }
        }

        public bool IsDouble { get { return _value is double; } }
        public bool IsInt64 { get { return _value is Int64; } }
        public bool IsBool { get { return _value is bool; } }
        public bool IsString { get { return _value is string; } }
        public bool IsDictionary { get { return _value is Dictionary<string, fsData>; } }
        public bool IsList { get { return _value is List<fsData>; } }

        public double AsDouble { get { return Cast<double>(); } }
        public Int64 AsInt64 { get { return Cast<Int64>(); } }
        public bool AsBool { get { return Cast<bool>(); } }
        public string AsString { get { return Cast<string>(); } }
        public Dictionary<string, fsData> AsDictionary { get { return Cast<Dictionary<string, fsData>>(); } }
        public List<fsData> AsList { get { return Cast<List<fsData>>(); } }

        T Cast<T>()
        {
            if (_value is T)
                return (T)_value;
            throw new InvalidCastException("Unable to cast <" + this + "> (with type = " + Type + ") to type " + typeof(T));
        }

        public override string ToString() { return fsJsonPrinter.CompressedJson(this); }

        internal JToken ToToken()
        {
            switch (Type)
            {
                case fsDataType.Null: return JValue.CreateNull();
                case fsDataType.Object:
                    var obj = new JObject();
                    foreach (var pair in AsDictionary)
                        obj[pair.Key] = pair.Value == null ? JValue.CreateNull() : pair.Value.ToToken();
                    return obj;
                case fsDataType.Array:
                    var array = new JArray();
                    foreach (var item in AsList)
                        array.Add(item == null ? JValue.CreateNull() : item.ToToken());
                    return array;
                default: return new JValue(_value);
            }
        }

        internal static fsData FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, fsData>();
                    foreach (var property in ((JObject)token).Properties())
                        dict[property.Name] = FromToken(property.Value);
                    return new fsData(dict);
                case JTokenType.Array:
                    return new fsData(token.Select(FromToken).ToList());
                case JTokenType.Integer:
                    object integer = ((JValue)token).Value;
                    if (integer is ulong && (ulong)integer > Int64.MaxValue || integer is System.Numerics.BigInteger)
                        return new fsData(Convert.ToDouble(integer, CultureInfo.InvariantCulture));
                    return new fsData(Convert.ToInt64(integer, CultureInfo.InvariantCulture));
                case JTokenType.Float:
                    object number = ((JValue)token).Value;
                    if (number is float)
                    {
                        // A float field reads as the decimal it shows (0.2f as 0.2, not 0.200000003).
                        float f = (float)number;
                        return new fsData(float.IsNaN(f) || float.IsInfinity(f) || Math.Abs(f) > 7.9e27f ? f : (double)(decimal)f);
                    }
                    return new fsData(Convert.ToDouble(number, CultureInfo.InvariantCulture));
                case JTokenType.Boolean: return new fsData((bool)token);
                case JTokenType.String: return new fsData((string)token);
                case JTokenType.Null:
                case JTokenType.Undefined: return new fsData();
                default: return new fsData(Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>The outcome of a FullSerializer call: success or failure, with messages.</summary>
    public struct fsResult
    {
        bool _failed;
        List<string> _messages;

        public static readonly fsResult Success = new fsResult();

        public static fsResult Fail(string message)
        {
            return new fsResult { _failed = true, _messages = new List<string> { message } };
        }

        public bool Failed { get { return _failed; } }
        public bool Succeeded { get { return !_failed; } }
        public IEnumerable<string> RawMessages { get { return _messages ?? new List<string>(); } }
        public string FormattedMessages { get { return string.Join(",\n", RawMessages.ToArray()); } }

        public fsResult AssertSuccess()
        {
            if (Failed) throw new Exception(FormattedMessages);
            return this;
        }
    }

    public static class fsJsonParser
    {
        public static fsResult Parse(string input, out fsData data)
        {
            data = null;
            if (string.IsNullOrEmpty(input))
                return fsResult.Fail("No input");
            try
            {
                using (var reader = new JsonTextReader(new System.IO.StringReader(input)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    var token = JToken.ReadFrom(reader);
                    if (reader.Read())
                        return fsResult.Fail("Unexpected content after the JSON value at line " + reader.LineNumber);
                    data = fsData.FromToken(token);
                    return fsResult.Success;
                }
            }
            catch (JsonReaderException e)
            {
                return fsResult.Fail(e.Message);
            }
        }

        public static fsData Parse(string input)
        {
            fsData data;
            Parse(input, out data).AssertSuccess();
            return data;
        }
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data) { return data.ToToken().ToString(Formatting.None); }
        public static string PrettyJson(fsData data) { return data.ToToken().ToString(Formatting.Indented); }
    }

    public class fsSerializer
    {
        readonly JsonSerializer _json = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldContractResolver(),
            Converters = { new StringEnumConverter() },
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new FullNameBinder(),
            MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            DateParseHandling = DateParseHandling.None,
            FloatParseHandling = FloatParseHandling.Double,
        });

        public fsResult TrySerialize<T>(T instance, out fsData data)
        {
            return TrySerialize(typeof(T), instance, out data);
        }

        public fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            data = null;
            try
            {
                using (var writer = new JTokenWriter())
                {
                    // An object graph that refers back to itself fails here, since Newtonsoft's
                    // default loop handling throws a JsonSerializationException that becomes a
                    // failed fsResult, whereas FullSerializer writes "$id" and "$ref" entries for
                    // such cycles.
                    _json.Serialize(writer, instance, storageType);
                    data = fsData.FromToken(writer.Token ?? JValue.CreateNull());
                }
                return fsResult.Success;
            }
            catch (JsonException e)
            {
                return fsResult.Fail(e.Message);
            }
        }

        public fsResult TryDeserialize<T>(fsData data, ref T instance)
        {
            object obj = instance;
            var result = TryDeserialize(data, typeof(T), ref obj);
            if (result.Succeeded)
                instance = obj == null ? default(T) : (T)obj;
            return result;
        }

        /// <summary>
        /// Reads data into result: a new object when result is null, else the object given is
        /// filled in place (a list or dictionary is emptied first).
        /// </summary>
        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            try
            {
                JToken token = data.ToToken();
                bool fillInPlace = result != null && !storageType.IsValueType && !(result is string)
                    && (token is JObject && ((JObject)token)["$type"] == null || token is JArray && (result is IList || result is IDictionary));
                if (!fillInPlace)
                {
                    result = _json.Deserialize(token.CreateReader(), storageType);
                    return fsResult.Success;
                }
                if (result is IList)
                    ((IList)result).Clear();
                else if (result is IDictionary)
                    ((IDictionary)result).Clear();
                _json.Populate(token.CreateReader(), result);
                return fsResult.Success;
            }
            catch (Exception e) when (e is JsonException || e is ArgumentException || e is InvalidCastException)
            {
                return fsResult.Fail(e.Message);
            }
        }

        /// <summary>Public fields and [SerializeField] fields, base class first; no properties.</summary>
        sealed class FieldContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return new List<MemberInfo>(UnityEngine.FieldDefaults.SerializedFields(objectType, t => t == typeof(ValueType)));
            }

            /// <summary>A type without a default constructor is made uninitialized, as FullSerializer does, and then filled.</summary>
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                    contract.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }

        /// <summary>"$type" holds the type's full name, found again in any loaded assembly.</summary>
        sealed class FullNameBinder : ISerializationBinder
        {
            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.FullName;
            }

            public Type BindToType(string assemblyName, string typeName)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var type = assembly.GetType(typeName);
                    if (type != null)
                        return type;
                }
                throw new JsonSerializationException("No type named " + typeName);
            }
        }
    }
}
