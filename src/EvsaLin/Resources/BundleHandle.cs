/*
 * Tracks one asset bundle's path, its loaded bundle and its load status. LoadBundle hands the
 * handle to BundleLoader, which sets the flags and raises OnBundleLoaded or OnBundleLoadedFailed
 * when the async load ends.
 */
using UnityEngine;

namespace EvsaLin.Resources
{
    public class BundleHandle
    {
        public string path;
        public AssetBundle bundle;

        public event System.Action<AssetBundle> OnBundleLoaded;
        public event System.Action<string> OnBundleLoadedFailed;
        
        public bool isLoadingBundle;
        public bool loadingSucess;
        public bool loadingFailed;

        public string loadingFailedLog;

        internal void ThrowOnBundleLoaded()
        {
            if (OnBundleLoaded != null)
                OnBundleLoaded(bundle);
        }

        internal void ThrowOnBundleLoadedFailed()
        {
            if (OnBundleLoadedFailed != null)
                OnBundleLoadedFailed(loadingFailedLog);
        }

        public void LoadBundle()
        {
            // Only the bundle field is checked, so a call made while a load is still running
            // starts a second loader.
            if (!bundle)
            {
                BundleLoader.LoadBundle(this);
            }
        }

        public void UnloadBunlde(bool unloadAssets = false)
        {
            if (bundle)
            {
                // Clearing loadingSucess and bundle lets a later LoadBundle load the bundle again;
                // unloadAssets is passed straight to AssetBundle.Unload.
                loadingSucess = false;
                bundle.Unload(unloadAssets);
                bundle = null;
            }
        }
    }
}
