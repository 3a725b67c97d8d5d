// Stand-in for Unity's SceneManagement: scenes are not written; a load replaces the loaded scenes with an empty one of that name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        internal int Handle => handle;
        SceneManager.SceneData Data => SceneManager.Get(handle);

        public string name => Data?.name;
        public bool isLoaded => Data != null && Data.loaded;
        /// <summary>
        /// A scene that is not loaded, or the default one, gives an empty array here, where Unity
        /// throws an ArgumentException.
        /// </summary>
        public GameObject[] GetRootGameObjects() { int h = handle; return StandIn.AllGameObjects().Where(g => g.transform.parent == null && g.sceneHandle == h).ToArray(); }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneData { public int handle; public string name; public int buildIndex; public bool loaded; }

        internal const int DontDestroyHandle = -1;
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<string> buildNames = new List<string>();
        static int nextHandle = 1;
        static int activeHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        /// <summary>The scene a new GameObject goes into (created on first use).</summary>
        internal static int ActiveHandle { get { if (Get(activeHandle) == null) activeHandle = (scenes.FirstOrDefault() ?? NewScene("main")).handle; return activeHandle; } }
        static readonly SceneData dontDestroy = new SceneData { handle = DontDestroyHandle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
        internal static SceneData Get(int handle) => handle == DontDestroyHandle ? dontDestroy : scenes.FirstOrDefault(s => s.handle == handle);

        /// <summary>Starts over with one loaded, active scene.</summary>
        internal static void Reset()
        {
            scenes.Clear();
            buildNames.Clear();
            activeHandle = 0;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
        }
        static SceneData NewScene(string name)
        {
            // Build indices follow the order in which names are first loaded, and any name loads;
            // in Unity the index comes from the Build Settings list, and a scene missing from that
            // list fails to load.
            int index = buildNames.IndexOf(name);
            if (index < 0) { buildNames.Add(name); index = buildNames.Count - 1; }
            var d = new SceneData { handle = nextHandle++, name = name, buildIndex = index, loaded = true };
            scenes.Add(d);
            return d;
        }

        public static int sceneCount => scenes.Count(s => s.loaded);
        public static Scene GetActiveScene() => new Scene(ActiveHandle);
        public static Scene GetSceneByName(string name) => new Scene(scenes.FirstOrDefault(s => s.loaded && s.name == name)?.handle ?? 0);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = GetActiveScene();
            activeHandle = scene.Handle;
            if (old != scene) Raise(activeSceneChanged, old, scene);
            return true;
        }

        /// <summary>As in Unity, the load happens at the start of the next frame.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => StandIn.Post(() => DoLoad(sceneName, mode));

        /// <summary>Progress reaches 0.9 on the next frame; the scene comes in on the first frame after that with allowSceneActivation set.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            bool prepared = false;
            return new AsyncOperation(op =>
            {
                if (!prepared) { prepared = true; op.progress = 0.9f; return false; }
                if (!op.allowSceneActivation) return false;
                DoLoad(sceneName, mode);
                return true;
            });
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded || sceneCount <= 1) { Debug.LogWarning("Unloading the last loaded scene or an invalid scene is not supported"); return null; }
            return new AsyncOperation(op => { Unload(Get(scene.Handle)); return true; });
        }

        static void DoLoad(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var old in scenes.Where(s => s.loaded).ToArray()) Unload(old);
            var d = NewScene(sceneName);
            var scene = new Scene(d.handle);
            if (mode == LoadSceneMode.Single)
            {
                var old = new Scene(activeHandle);
                activeHandle = d.handle;
                Time.levelLoadTime = Time.time;
                Raise(activeSceneChanged, old, scene);
            }
            // The new scene holds no objects, so unlike Unity, no Awake or OnEnable from its
            // contents comes before sceneLoaded.
            Raise(sceneLoaded, scene, mode);
            if (mode == LoadSceneMode.Single) StandIn.SendToAll("OnLevelWasLoaded", d.buildIndex);
        }
        static void Unload(SceneData d)
        {
            if (d == null || !d.loaded) return;
            var scene = new Scene(d.handle);
            foreach (var go in scene.GetRootGameObjects()) go.DestroyNow();
            d.loaded = false;
            Raise(sceneUnloaded, scene);   // as in Unity, the scene still has its name here
            scenes.Remove(d);
            if (activeHandle == d.handle && scenes.Count > 0) activeHandle = scenes[0].handle;
        }
        static void Raise(Delegate handlers, params object[] args)
        {
            if (handlers == null) return;
            foreach (var h in handlers.GetInvocationList())
                try { h.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
                catch (Exception e) { Debug.LogException(e); }
        }
    }
}
