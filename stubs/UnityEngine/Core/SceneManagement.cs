// Stand-in for UnityEngine.SceneManagement: scenes are built by the builders the host registers by name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int handleValue;
        internal Scene(int handle) { handleValue = handle; }
        internal SceneManager.SceneData Data => SceneManager.Get(handleValue);
        public int handle => handleValue;
        public string name { get => Data?.name; set { if (Data != null) Data.name = value; } }
        public string path => Data == null ? null : "Assets/Scenes/" + Data.name + ".unity";
        public int buildIndex => -1;
        public bool isLoaded => Data != null && Data.loaded;
        public bool isDirty => false;
        public int rootCount => Data?.roots.Count ?? 0;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects() => Data?.roots.ToArray() ?? new GameObject[0];
        public void GetRootGameObjects(List<GameObject> list) { list.Clear(); list.AddRange(GetRootGameObjects()); }
        public bool Equals(Scene other) => handleValue == other.handleValue;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => handleValue;
        public static bool operator ==(Scene a, Scene b) => a.handleValue == b.handleValue;
        public static bool operator !=(Scene a, Scene b) => a.handleValue != b.handleValue;
    }

    public static class SceneManager
    {
        internal class SceneData { public int handle; public string name; public bool loaded; public readonly List<GameObject> roots = new List<GameObject>(); }

        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<(AsyncOperation op, Action work)> asyncQueue = new List<(AsyncOperation, Action)>();
        static readonly List<(AsyncOperation op, SceneData scene)> unloadQueue = new List<(AsyncOperation, SceneData)>();
        static SceneData dontDestroy, active, building;
        static int nextHandle = 1;

        static SceneManager() { ResetState(); }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void ResetState()
        {
            scenes.Clear(); asyncQueue.Clear(); unloadQueue.Clear();
            dontDestroy = new SceneData { handle = nextHandle++, name = "DontDestroyOnLoad", loaded = true };
            active = building = null;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
        }

        internal static SceneData Get(int handle) => handle == dontDestroy?.handle ? dontDestroy : scenes.FirstOrDefault(s => s.handle == handle);
        internal static IEnumerable<GameObject> AllRoots() => scenes.SelectMany(s => s.roots).Concat(dontDestroy?.roots ?? new List<GameObject>()).ToList();
        internal static int RootIndex(GameObject go) => Get(go.sceneHandle)?.roots.IndexOf(go) ?? 0;

        internal static void AddRoot(GameObject go)
        {
            var s = Get(go.sceneHandle) ?? building ?? active ?? CreateSceneData("Untitled", true);
            go.sceneHandle = s.handle;
            if (!s.roots.Contains(go)) s.roots.Add(go);
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.sceneHandle = s.handle;
        }
        internal static void RemoveRoot(GameObject go) => Get(go.sceneHandle)?.roots.Remove(go);
        internal static void MoveToDontDestroy(GameObject go) => Move(go, dontDestroy);

        static void Move(GameObject go, SceneData to)
        {
            if (go.transform.parent != null) return;
            RemoveRoot(go);
            go.sceneHandle = to.handle;
            AddRoot(go);
        }

        static SceneData CreateSceneData(string name, bool makeActive)
        {
            var s = new SceneData { handle = nextHandle++, name = name, loaded = true };
            scenes.Add(s);
            if (makeActive && active == null) active = s;
            return s;
        }

        public static int sceneCount => scenes.Count;
        public static Scene GetSceneAt(int index) => new Scene(scenes[index].handle);
        public static Scene GetActiveScene() => active == null ? default(Scene) : new Scene(active.handle);
        public static bool SetActiveScene(Scene scene)
        {
            var s = scene.Data;
            if (s == null || !s.loaded || s == dontDestroy) return false;
            var old = GetActiveScene();
            active = s;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneByName(string name) => new Scene(scenes.FirstOrDefault(s => s.name == name)?.handle ?? 0);
        public static Scene CreateScene(string sceneName) => new Scene(CreateSceneData(sceneName, false).handle);
        public static void MoveGameObjectToScene(GameObject go, Scene scene) { if (scene.Data != null) Move(go, scene.Data); }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Load(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!builders.ContainsKey(sceneName)) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings"); return null; }
            var op = new AsyncOperation();
            asyncQueue.Add((op, () => Load(sceneName, mode)));
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var s = scene.Data;
            if (s == null || s == dontDestroy || !s.loaded) return null;
            var op = new AsyncOperation();
            unloadQueue.Add((op, s));
            return op;
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (!builders.TryGetValue(sceneName, out var builder)) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings"); return; }
            if (mode == LoadSceneMode.Single)
                foreach (var old in scenes.ToList()) Unload(old);
            var s = CreateSceneData(sceneName, false);
            if (mode == LoadSceneMode.Single || active == null) active = s;
            var outer = building;
            building = s;
            Engine.BeginDefer();
            try { builder(); }
            finally { building = outer; Engine.EndDefer(); }
            Time.levelLoadTime = Time.frameTime;
            sceneLoaded?.Invoke(new Scene(s.handle), mode);
        }

        static void Unload(SceneData s)
        {
            foreach (var root in s.roots.ToList()) root.DestroyNow();
            s.loaded = false;
            scenes.Remove(s);
            if (active == s) active = scenes.FirstOrDefault();
            sceneUnloaded?.Invoke(new Scene(s.handle));
        }

        internal static void ProcessAsync()
        {
            var batch = asyncQueue.ToList();
            asyncQueue.Clear();
            foreach (var (op, work) in batch) { work(); op.InternalComplete(); }
        }

        internal static void ProcessUnloads()
        {
            var batch = unloadQueue.ToList();
            unloadQueue.Clear();
            foreach (var (op, s) in batch) { if (scenes.Contains(s)) Unload(s); op.InternalComplete(); }
        }
    }
}
