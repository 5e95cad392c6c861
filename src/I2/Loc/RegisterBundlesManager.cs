/*
 * Adds itself to the ResourceManager's bundle-manager list while enabled, skipping duplicates via
 * Contains, and removes itself when disabled. LoadFromBundle returns null for every path.
 */
using UnityEngine;

namespace I2.Loc
{
    public class RegisterBundlesManager : MonoBehaviour, IResourceManager_Bundles
    {
        public void OnEnable()
        {
            if (!ResourceManager.pInstance.mBundleManagers.Contains(this))
                ResourceManager.pInstance.mBundleManagers.Add(this);
        }

        public void OnDisable()
        {
            ResourceManager.pInstance.mBundleManagers.Remove(this);
        }

        public T LoadFromBundle<T>(string path) where T : Object
        {
            return null;
        }
    }
}
