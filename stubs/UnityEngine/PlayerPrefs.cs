// Stand-in for UnityEngine.PlayerPrefs: kept in a JSON file in the start's data folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(EngineLoop.DataFolder, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(loadedFrom)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        /// <summary>
        /// Each SetString writes the file at once, unlike Unity, which writes to disk only on Save
        /// or on quitting.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value; Save(); }

        public static string GetString(string key, string defaultValue = "")
        {
            object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static void Save()
        {
            Directory.CreateDirectory(EngineLoop.DataFolder);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }
}
