// Stand-in for UnityEngine.AssetBundle, its load requests and WWW: there are no bundle files, so
// every bundle load gives null, as for a missing bundle; WWW reads local files and reaches no network.
// A bundle the start makes itself (new AssetBundle { name = "..." }) stands for one of the game's bundles:
// its assets are what the start registered under "<bundle name>/<asset name>", art a placeholder (Resources).
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            Debug.LogError("Unable to open archive file: " + path);
            return null;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
            request.Finish();
            return request;
        }

        public T LoadAsset<T>(string name) where T : Object { return Resources.Load<T>(this.name + "/" + name); }

        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    // A download finished at once: a file:// URL reads the file, any other URL fails to connect.
    public class WWW : CustomYieldInstruction
    {
        public WWW(string url)
        {
            this.url = url;
            if (!url.StartsWith("file://")) { error = "Cannot connect to destination host"; return; }
            string path = url.Substring("file://".Length);
            if (File.Exists(path)) bytes = File.ReadAllBytes(path);
            else error = "Couldn't open file " + path;
        }

        public string url { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public override bool keepWaiting { get { return false; } }

        // The data is no asset bundle that this stand-in can read.
        public AssetBundle assetBundle
        {
            get
            {
                if (error == null) Debug.LogError("The AssetBundle '" + url + "' can't be loaded because it is not a valid AssetBundle.");
                return null;
            }
        }
    }
}
