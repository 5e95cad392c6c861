/*
 * Loads one bundle asynchronously on a throwaway GameObject. LoadBundle creates the object, Init
 * resets the handle's flags and starts the coroutine, and the coroutine fills in the handle,
 * raises its event and destroys the object.
 */
using System.Collections;
using UnityEngine;

namespace EvsaLin.Resources
{
    public class BundleLoader : MonoBehaviour
    {
        Coroutine m_Coroutine;


        public static void LoadBundle(BundleHandle handle)
        {
            GameObject loader = new GameObject();
            loader.AddComponent<BundleLoader>().Init(handle);
            // Keeps the loader alive through scene changes, because destroying the GameObject
            // mid-load would also stop its coroutine.
            DontDestroyOnLoad(loader);
        }

        private void Init(BundleHandle handle)
        {
            handle.isLoadingBundle = true;
            handle.loadingSucess = false;
            handle.loadingFailed = false;
            handle.loadingFailedLog = string.Empty;

            m_Coroutine = StartCoroutine(LoadBundleCoroutine(handle));
        }

        IEnumerator LoadBundleCoroutine(BundleHandle handle)
        {
            AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(handle.path);
            yield return request;
            // A null AssetBundle converts to false, so a failed load takes the else branch.
            if (request.assetBundle)
            {
                handle.bundle = request.assetBundle;

                handle.loadingSucess = true;
                handle.ThrowOnBundleLoaded();
            }
            else
            {
                handle.loadingFailed = true;
                handle.loadingFailedLog = string.Empty;
                handle.ThrowOnBundleLoadedFailed();
            }

            // Cleared only after the events fire, so handlers still see isLoadingBundle as true.
            handle.isLoadingBundle = false;
            Destroy(this.gameObject);
        }

        IEnumerator WWWLoadBundleCoroutine(BundleHandle handle)
        {
            WWW www = new WWW("file://" + handle.path);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                handle.bundle = www.assetBundle;

                handle.loadingSucess = true;
                handle.ThrowOnBundleLoaded();
            }
            else
            {
                handle.loadingFailed = true;
                handle.loadingFailedLog = www.error;
                handle.ThrowOnBundleLoadedFailed();
            }

            handle.isLoadingBundle = false;
            Destroy(this.gameObject);
        }
    }
}
