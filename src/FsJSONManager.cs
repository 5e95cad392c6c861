using FullSerializer;
using UnityEngine;

/// <summary>
/// JSON reading and writing through one shared FullSerializer serializer. Each call returns false, and logs
/// the serializer's messages, when the text does not parse or does not fit the type.
/// </summary>
public static class FsJSONManager
{
    static readonly fsSerializer _serializer = new fsSerializer();

    public static bool Serialize<T>(T value, out fsData data)
    {
        fsResult result = _serializer.TrySerialize<T>(value, out data);
        if (result.Failed)
        {
            Debug.LogError("FsJSONManager.Serialize<" + typeof(T).Name + "> - " + result.FormattedMessages);
        }
        return result.Succeeded;
    }

    /// <summary>
    /// Fills instance from the json text: an instance given is filled in place, a null one is made.
    /// </summary>
    public static bool Deserialize<T>(string json, ref T instance, bool logErrors = true)
    {
        fsData data;
        if (!RawDeserialize(json, out data, logErrors))
        {
            return false;
        }

        fsResult result = _serializer.TryDeserialize<T>(data, ref instance);
        if (result.Failed && logErrors)
        {
            Debug.LogError("FsJSONManager.Deserialize<" + typeof(T).Name + "> - " + result.FormattedMessages);
        }
        return result.Succeeded;
    }

    /// <summary>
    /// Parses the json text into FullSerializer's data tree without binding it to a type.
    /// </summary>
    public static bool RawDeserialize(string json, out fsData data, bool logErrors = true)
    {
        fsResult result = fsJsonParser.Parse(json, out data);
        if (result.Failed && logErrors)
        {
            Debug.LogError("FsJSONManager.RawDeserialize - " + result.FormattedMessages);
        }
        return result.Succeeded;
    }
}
