// Bundles and resources: bundle handles shared by path and loaded by their own loader object (no bundle
// files here, so each load fails and says so), resources loaded in the background, and I2's bundle managers.
using System.Collections.Generic;
using EvsaLin.Resources;
using I2.Loc;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void AMissingBundleFailsEachTimeItIsLoadedThroughTheOneHandleOfItsPath()
        {
            TestGame.StartToMainMenu();
            // Handles are kept per folder and name: the same pair gives the same handle, and a
            // different name gives another handle.
            BundleHandle handle = ResourceController.GetBundle("Bundles", "items");
            Assert.Same(handle, ResourceController.GetBundle("Bundles", "items"));
            Assert.NotSame(handle, ResourceController.GetBundle("Bundles", "sprites"));
            var failures = new List<string>();
            int loaded = 0;
            // Both handlers are subscribed before LoadBundle, so the first load's outcome is
            // counted.
            handle.OnBundleLoadedFailed += failures.Add;
            handle.OnBundleLoaded += bundle => loaded++;

            handle.LoadBundle();
            // The loading flag is set by the call itself, before any frame runs.
            Assert.True(handle.isLoadingBundle);
            EngineLoop.Run(2);
            Assert.False(handle.isLoadingBundle);
            Assert.True(handle.loadingFailed);
            Assert.False(handle.loadingSucess);
            Assert.Null(handle.bundle);
            Assert.Single(failures);
            // Once the load has failed, no BundleLoader object is left in the scene.
            Assert.Null(Object.FindObjectOfType<BundleLoader>());

            // A handle that failed is tried again.
            handle.LoadBundle();
            // The repeated LoadBundle clears the failure flag at once and starts again instead of
            // returning the old failure.
            Assert.False(handle.loadingFailed);
            EngineLoop.Run(2);
            // Both attempts report to the same subscribers: two failures, and OnBundleLoaded never
            // fired.
            Assert.Equal(2, failures.Count);
            Assert.Equal(0, loaded);
        }

        [Fact]
        public void AResourceLoadedInTheBackgroundIsHandedOverOnlyAsTheTypeAskedFor()
        {
            TestGame.StartToMainMenu();
            TextAsset items = null;
            // The marker starts non-null and called starts false, so the asserts can tell a
            // callback given null from one that never ran.
            GameObject notAPrefab = new GameObject("Marker");
            bool called = false;
            GameManager.Instance.StartCoroutine(ResourceController.LoadResourceAsync<TextAsset>("items", asset => items = asset));
            // The same "items" resource is requested again, this time as a GameObject.
            GameManager.Instance.StartCoroutine(ResourceController.LoadResourceAsync<GameObject>("items", asset => { notAPrefab = asset; called = true; }));
            EngineLoop.Run(2);

            Assert.Contains("IRON_ORE", items.text);
            Assert.True(called);
            // The GameObject request still calls back, but hands over null because the resource is
            // not of that type.
            Assert.Null(notAPrefab);
        }

        [Fact]
        public void ABundleManagerIsListedOnceWhileEnabled()
        {
            TestGame.StartToMainMenu();
            RegisterBundlesManager manager = new GameObject("Bundles").AddComponent<RegisterBundlesManager>();
            // OnEnable is called again on a component that is already enabled; Single shows that
            // the repeat adds no second entry.
            manager.OnEnable();
            Assert.Single(ResourceManager.pInstance.mBundleManagers, manager);

            // Toggling enabled removes the manager from the list and then adds it back, through
            // the component's enable and disable hooks.
            manager.enabled = false;
            Assert.DoesNotContain(manager, ResourceManager.pInstance.mBundleManagers);
            manager.enabled = true;
            Assert.Contains(manager, ResourceManager.pInstance.mBundleManagers);
        }
    }
}
