// Stand-in for UnityEngine.Resources: a TextAsset comes from a file under the program's Resources folder
// (src/Resources, copied to the output; the path without extension) or under Application.dataPath's; a prefab or
// other asset is what the start registered under that path (RegisterPrefab/RegisterAsset, the stand-in's own
// members), else null; art (sprites, textures, materials, clips...) is a blank placeholder named by its path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text { get { return System.Text.Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
        public override string ToString() { return text; }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object loaded;
        public Object asset { get { return loaded; } }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        // The folder that holds the data files: Resources beside the program.
        public static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static void RegisterPrefab(string path, GameObject prefab) { registered[path] = prefab; }
        public static void RegisterAsset(string path, Object asset) { registered[path] = asset; }

        internal static void Reset() { registered.Clear(); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (registered.TryGetValue(path, out asset)) return Fit(asset, systemTypeInstance);
            if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset))
            {
                var text = LoadText(path);
                if (text != null || systemTypeInstance == typeof(TextAsset)) return text;
            }
            return Placeholder(path, systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string prefix = path.TrimEnd('/');
            return registered.Where(p => prefix.Length == 0 || p.Key == prefix || p.Key.StartsWith(prefix + "/"))
                .Select(p => Fit(p.Value, systemTypeInstance)).Where(o => o != null).ToArray();
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest { loaded = Load(path, type) };
            request.Finish();
            return request;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var all = World.FindObjectsOfType(typeof(T), true, false).Cast<T>().ToList();
            all.AddRange(registered.Values.OfType<T>());
            all.AddRange(World.madeAssets.OfType<T>().Where(o => !o.destroyed && !all.Contains(o)));
            return all.ToArray();
        }

        public static void UnloadAsset(Object assetToUnload) { }

        static Object Fit(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset)) return asset;
            var go = asset as GameObject;
            return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        // A file that the game's editor tools saved under Application.dataPath's Resources (the project's
        // Assets/Resources in the engine's editor) is read before the program's own.
        static TextAsset LoadText(string path)
        {
            return LoadText(Path.Combine(Application.dataPath, "Resources"), path) ?? LoadText(Folder, path);
        }

        static TextAsset LoadText(string folder, string path)
        {
            var dir = Path.GetDirectoryName(Path.Combine(folder, path));
            var file = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            var match = Directory.GetFiles(dir, file + ".*").OrderBy(f => f).FirstOrDefault();
            return match == null ? null : new TextAsset(File.ReadAllBytes(match)) { name = file };
        }

        // Art is a blank placeholder; prefabs, components and data objects are only what the start registered.
        static Object Placeholder(string path, Type type)
        {
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            if (type.GetConstructor(Type.EmptyTypes) == null) return null;
            var art = (Object)Activator.CreateInstance(type);
            art.name = Path.GetFileName(path);
            registered[path] = art;
            return art;
        }
    }

    // The stand-in's own: builds a prefab (an asset-only GameObject: no messages, not found by Find) and registers
    // it for Resources.Load under its path.
    public static class Prefab
    {
        public static GameObject Make(string path, Action<GameObject> build)
        {
            World.assetDepth++;
            try
            {
                var go = new GameObject(Path.GetFileName(path));
                build(go);
                Resources.RegisterPrefab(path, go);
                return go;
            }
            finally { World.assetDepth--; }
        }
    }
}
