// Stand-in for UnityEngine.SceneManagement: a scene's contents come from the builder that the start registered
// under its name (SceneManager.RegisterBuilder, the stand-in's own member). A load happens at the start of the
// next frame; a single load first destroys all but the DontDestroyOnLoad objects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        public int handle { get { return data == null ? 0 : data.handle; } }
        public string name { get { return data == null ? null : data.name; } }
        public bool isLoaded { get { return data != null && data.isLoaded; } }
        public bool IsValid() { return data != null; }

        internal SceneData Data { get { return data; } }

        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object other) { return other is Scene && this == (Scene)other; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<Action> pending = new List<Action>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        // The stand-in's own: what a scene holds, made when it loads.
        public static void RegisterBuilder(string sceneName, Action build)
        {
            builders[sceneName] = build;
        }

        internal static void Reset()
        {
            builders.Clear(); pending.Clear();
            sceneLoaded = null; sceneUnloaded = null;
        }

        public static Scene GetActiveScene() { return new Scene(World.activeScene); }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.Data == null || !World.scenes.Contains(scene.Data)) return false;
            World.activeScene = scene.Data;
            return true;
        }

        public static Scene GetSceneByName(string name) { return new Scene(World.scenes.FirstOrDefault(s => s.name == name)); }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (scene.Data == null || go.transform.parent != null) { Debug.LogError("MoveGameObjectToScene: a root GameObject and a loaded scene are needed"); return; }
            World.MoveToScene(go, scene.Data);
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName)) return;
            pending.Add(() => Load(sceneName, mode));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName)) return null;
            var op = new AsyncOperation();
            pending.Add(() =>
            {
                if (op.allowSceneActivation) { Load(sceneName, mode); op.Finish(); }
                else op.onAllowed = () => pending.Add(() => { Load(sceneName, mode); op.Finish(); });
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Here the last loaded scene can be unloaded, which leaves no scenes and the active
            // scene still pointing at the unloaded one; Unity refuses to unload the last loaded
            // scene and returns null.
            if (scene.Data == null || !World.scenes.Contains(scene.Data)) { Debug.LogError("Scene to unload is invalid"); return null; }
            var op = new AsyncOperation();
            pending.Add(() => { Unload(scene.Data); op.Finish(); });
            return op;
        }

        // At the start of a frame: the loads and unloads asked for since the last one.
        internal static void RunPending()
        {
            // A load or unload asked for while these run (from a builder, an Awake or a
            // sceneLoaded handler) runs in this same loop, in the same frame; Unity's LoadScene
            // waits for the next frame.
            while (pending.Count > 0)
            {
                var todo = pending.ToArray();
                pending.Clear();
                foreach (var a in todo) a();
            }
        }

        static bool Known(string sceneName)
        {
            if (sceneName != null && builders.ContainsKey(sceneName)) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        static void Unload(SceneData scene)
        {
            foreach (var root in scene.roots.ToArray()) World.DestroyNow(root);
            scene.isLoaded = false;
            World.scenes.Remove(scene);
            if (World.activeScene == scene && World.scenes.Count > 0) World.activeScene = World.scenes[0];
            if (sceneUnloaded != null) sceneUnloaded(new Scene(scene));
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in World.scenes.ToArray()) Unload(s);
            var data = new SceneData { name = sceneName };
            World.scenes.Add(data);
            var previous = World.activeScene;
            World.activeScene = data;
            World.BeginDefer();
            try { builders[sceneName](); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                if (mode == LoadSceneMode.Additive && previous != null && World.scenes.Contains(previous)) World.activeScene = previous;
                World.EndDefer();
            }
            if (sceneLoaded != null) sceneLoaded(new Scene(data), mode);
        }
    }
}
