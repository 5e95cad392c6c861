// Stands in for I2 Localization's ResourceManager: the one instance and its list of bundle managers,
// which the project's managers join and leave (no asset bundles are loaded through them here).
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public interface IResourceManager_Bundles
    {
    }

    public class ResourceManager
    {
        static ResourceManager mInstance;

        public List<IResourceManager_Bundles> mBundleManagers = new List<IResourceManager_Bundles>();

        static ResourceManager()
        {
            EngineLoop.Resetting += () => mInstance = null;
        }

        public static ResourceManager pInstance
        {
            get { return mInstance ?? (mInstance = new ResourceManager()); }
        }
    }
}
