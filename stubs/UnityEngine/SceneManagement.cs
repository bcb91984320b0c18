// Stand-in for the Unity engine: scenes. A scene's objects are made in code by a builder that host/ or a test registers under the scene's name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Action onDone;
        public bool isDone { get; internal set; }
        public float progress => isDone ? 1f : allowSceneActivation ? 0.5f : 0.9f;
        /// <summary>
        /// Setting this to false does not hold the load back here, because the scene still loads
        /// and the operation finishes at the end of the frame; Unity stops at 0.9 progress until it
        /// is set back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void Finish() { isDone = true; completed?.Invoke(this); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int index;
        internal Scene(int index) { this.index = index; }
        public int handle => index;
        public bool IsValid() => SceneManager.scenes.ContainsKey(index);
        public string name => SceneManager.scenes.TryGetValue(index, out var s) ? s.name : "";
        /// <summary>
        /// Gives the scene's name here, while Unity gives the asset path of the scene file.
        /// </summary>
        public string path => name;
        public int buildIndex => SceneManager.scenes.TryGetValue(index, out var s) ? s.buildIndex : -1;
        public bool isLoaded => SceneManager.scenes.TryGetValue(index, out var s) && s.loaded;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects() { var i = index; return Object.FindAll(typeof(GameObject)).Cast<GameObject>().Where(g => g.sceneIndex == i && g.transform.parent == null).ToArray(); }
        public bool Equals(Scene o) => index == o.index;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => index;
        public static bool operator ==(Scene a, Scene b) => a.index == b.index;
        public static bool operator !=(Scene a, Scene b) => a.index != b.index;
    }

    public static class SceneManager
    {
        internal sealed class Entry { public string name; public int buildIndex; public bool loaded; }
        internal static readonly Dictionary<int, Entry> scenes = new Dictionary<int, Entry> { [0] = new Entry { name = "", buildIndex = -1, loaded = true } };
        internal static int activeIndex;
        static int nextHandle = 1;
        static readonly List<(string name, Action build)> buildSettings = new List<(string, Action)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>Adds a scene to the build: <paramref name="build"/> makes its objects in code, as loading the scene would.</summary>
        public static void AddScene(string name, Action build)
        {
            buildSettings.RemoveAll(s => s.name == name);
            buildSettings.Add((name, build));
        }
        public static int sceneCount => scenes.Count(s => s.Value.loaded);
        public static int sceneCountInBuildSettings => buildSettings.Count;
        public static Scene GetActiveScene() => new Scene(activeIndex);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) return false;
            var old = GetActiveScene(); activeIndex = scene.handle; activeSceneChanged?.Invoke(old, scene); return true;
        }
        public static Scene GetSceneAt(int i) => new Scene(scenes.Where(s => s.Value.loaded).ElementAt(i).Key);
        public static Scene GetSceneByName(string name) { var e = scenes.FirstOrDefault(s => s.Value.loaded && s.Value.name == name); return new Scene(e.Value != null ? e.Key : -1); }
        public static Scene GetSceneByBuildIndex(int i) { var e = scenes.FirstOrDefault(s => s.Value.loaded && s.Value.buildIndex == i); return new Scene(e.Value != null ? e.Key : -1); }

        static int IndexOf(string name) => buildSettings.FindIndex(s => s.name == name || System.IO.Path.GetFileNameWithoutExtension(s.name) == name);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int buildIndex) => LoadScene(buildIndex, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Load(IndexOf(sceneName), mode, sceneName);
        public static void LoadScene(int buildIndex, LoadSceneMode mode) => Load(buildIndex, mode, buildIndex.ToString());

        /// <summary>The engine loads a scene at the end of the frame; so does this.</summary>
        static AsyncOperation Load(int buildIndex, LoadSceneMode mode, string label)
        {
            var op = new AsyncOperation();
            if (buildIndex < 0 || buildIndex >= buildSettings.Count)
            {
                Debug.LogError($"Scene '{label}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            EngineLoop.EndOfFrame(() => { LoadNow(buildIndex, mode); op.Finish(); });
            return op;
        }

        static void LoadNow(int buildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var key in scenes.Where(s => s.Value.loaded).Select(s => s.Key).ToArray())
                    UnloadNow(key);
            var handle = nextHandle++;
            scenes[handle] = new Entry { name = buildSettings[buildIndex].name, buildIndex = buildIndex, loaded = true };
            var previous = activeIndex;
            activeIndex = handle;
            buildSettings[buildIndex].build();
            if (mode == LoadSceneMode.Additive) activeIndex = previous == 0 && !scenes.ContainsKey(0) ? handle : previous;
            Time.levelLoadTime = Time.time;
            sceneLoaded?.Invoke(new Scene(handle), mode);
        }

        static void UnloadNow(int key)
        {
            var scene = new Scene(key);
            foreach (var go in scene.GetRootGameObjects()) Object.DestroyImmediate(go);
            scenes[key].loaded = false;
            // Scene 0 is the stand-in's untitled scene (objects made before any load); a player has none to report.
            if (key != 0) sceneUnloaded?.Invoke(scene);
            scenes.Remove(key);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int buildIndex) => Load(buildIndex, LoadSceneMode.Single, buildIndex.ToString());
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Load(IndexOf(sceneName), mode, sceneName);
        public static AsyncOperation LoadSceneAsync(int buildIndex, LoadSceneMode mode) => Load(buildIndex, mode, buildIndex.ToString());
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int buildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(buildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            EngineLoop.EndOfFrame(() => { if (scenes.ContainsKey(scene.handle)) UnloadNow(scene.handle); op.Finish(); });
            return op;
        }
    }
}
