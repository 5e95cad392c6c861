/*
 * Keeps one shared BundleHandle per full path in a static dictionary, and wraps
 * Resources.LoadAsync in a coroutine that reports its result through a callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvsaLin.Resources
{
    public class ResourceController
    {
        private static Dictionary<string, BundleHandle> m_Bundles = new Dictionary<string, BundleHandle>();

        public static BundleHandle GetBundle(string path, string name)
        {
            // For example, path Bundles and name ui give Bundles/ui where the separator is a
            // slash; calling again with the same pair returns the same handle.
            string fullPath = string.Concat(path, System.IO.Path.DirectorySeparatorChar, name);
            BundleHandle res;
            if (!m_Bundles.TryGetValue(fullPath, out res))
            {
                res = new BundleHandle();
                res.path = fullPath;
                m_Bundles[fullPath] = res;
            }
            return res;
        }

        public static IEnumerator LoadResourceAsync<T>(string path, System.Action<T> callback = null) where T: Object
        {
            ResourceRequest req = UnityEngine.Resources.LoadAsync<T>(path);
            yield return req;

            // The as T cast yields null when nothing loaded or the asset is of another type.
            if (callback != null)
                callback(req.asset as T);
        }
    }
}
