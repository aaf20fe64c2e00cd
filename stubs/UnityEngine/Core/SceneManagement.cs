// Stand-in for Unity's UnityEngine.SceneManagement and AsyncOperation (engine not available): scenes are built by host-registered builders, loads/unloads complete on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> onCompleted;
        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value?.Invoke(this); else onCompleted += value; }
            remove => onCompleted -= value;
        }
        internal void Complete() { isDone = true; progress = 1f; onCompleted?.Invoke(this); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    sealed class SceneData
    {
        static int nextHandle;
        public readonly int handle = ++nextHandle;
        public int buildIndex;
        public string name;
        public bool loaded;
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public int handle => data?.handle ?? 0;
        public int buildIndex => data?.buildIndex ?? -1;
        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;
        public GameObject[] GetRootGameObjects()
        {
            var d = data;
            return Engine.LiveObjects().Where(g => g.transform.parent == null && g.sceneData == d && d != null).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public override bool Equals(object o) => o is Scene s && s.data == data;
        public override int GetHashCode() => handle;
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly List<(AsyncOperation op, Func<AsyncOperation, bool> run)> ops = new List<(AsyncOperation, Func<AsyncOperation, bool>)>();
        static SceneData active, dontDestroy;

        internal static SceneData ActiveData
        {
            get
            {
                if (active == null) { active = new SceneData { buildIndex = -1, name = "Untitled", loaded = true }; loaded.Add(active); }
                return active;
            }
        }

        public static int sceneCount => loaded.Count;
        public static Scene GetActiveScene() => new Scene(ActiveData);
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !scene.data.loaded || !loaded.Contains(scene.data)) return false;
            active = scene.data;
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(loaded.FirstOrDefault(s => s.buildIndex == buildIndex));

        static int IndexOf(string name)
        {
            foreach (var kv in EngineHost.scenes) if (kv.Value.name == name) return kv.Key;
            // An unregistered scene name throws here. Unity's LoadScene and LoadSceneAsync only
            // log an error for a scene missing from the build settings.
            throw new ArgumentException("Scene '" + name + "' is not registered");
        }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(IndexOf(sceneName), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(IndexOf(sceneName), mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!EngineHost.scenes.TryGetValue(sceneBuildIndex, out var reg))
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " is not registered");
                return null;
            }
            return Queue(op =>
            {
                if (!op.allowSceneActivation) { op.progress = 0.9f; return false; }
                if (mode == LoadSceneMode.Single)
                    foreach (var s in loaded.ToArray()) Unload(s);
                var data = new SceneData { buildIndex = sceneBuildIndex, name = reg.name, loaded = true };
                loaded.Add(data);
                if (mode == LoadSceneMode.Single) active = data;
                Build(data, reg.build);
                Time.levelLoadTimeD = Time.timeD;
                return true;
            });
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        /// <summary>
        /// Unloading the last loaded scene is allowed here and leaves no active scene. Unity
        /// refuses to unload the last loaded scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.data == null || !scene.data.loaded) return null;
            return Queue(op => { Unload(scene.data); return true; });
        }

        static AsyncOperation Queue(Func<AsyncOperation, bool> run)
        {
            var op = new AsyncOperation();
            ops.Add((op, run));
            return op;
        }

        internal static void ProcessOps()
        {
            foreach (var item in ops.ToArray())
            {
                if (!item.run(item.op)) break;
                ops.Remove(item);
                item.op.Complete();
            }
        }

        static void Build(SceneData data, Action build)
        {
            var prevScene = Engine.buildScene; var prevList = Engine.buildList;
            Engine.buildScene = data; Engine.buildList = new List<GameObject>();
            var made = Engine.buildList;
            try { build?.Invoke(); }
            finally { Engine.buildScene = prevScene; Engine.buildList = prevList; }
            Engine.FinishConstruction(made);
        }

        static void Unload(SceneData s)
        {
            foreach (var g in Engine.LiveObjects().Where(g => g.transform.parent == null && g.sceneData == s)) Engine.DestroyNow(g);
            s.loaded = false;
            loaded.Remove(s);
            if (active == s) active = loaded.FirstOrDefault();
        }

        internal static void MoveToDontDestroy(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.gameObject;
            if (g == null) return;
            if (dontDestroy == null) dontDestroy = new SceneData { buildIndex = -1, name = "DontDestroyOnLoad", loaded = true };
            g.transform.root.gameObject.sceneData = dontDestroy;
        }

        internal static void Reset() { loaded.Clear(); ops.Clear(); active = null; dontDestroy = null; }
    }
}
