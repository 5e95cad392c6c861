// Part of the engine stand-in: the hidden updater objects of the plug-in stand-ins (DOTween's, InControl's,
// Master Audio's runners), made on first use and kept across scene loads.
namespace UnityEngine
{
    internal static class Updaters
    {
        // A live DontDestroyOnLoad object with the component, even when first asked for while a prefab is being
        // built (there a new object would be an asset, and never updated).
        internal static T Make<T>(string name) where T : MonoBehaviour
        {
            int depth = World.assetDepth;
            World.assetDepth = 0;
            try
            {
                var go = new GameObject(name);
                Object.DontDestroyOnLoad(go);
                return go.AddComponent<T>();
            }
            finally { World.assetDepth = depth; }
        }
    }
}
