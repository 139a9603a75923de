// Stand-in for the Unity engine: UnityEngine.SceneManagement and AsyncOperation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal static readonly List<AsyncOperation> Running = new List<AsyncOperation>();
        int _frames; Action _finish; Func<bool> _until; bool _done; float _progress; Action<AsyncOperation> _completed;
        public bool isDone => _done;
        public float progress => _done ? 1f : _progress;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed { add { if (_done) value(this); else _completed += value; } remove => _completed -= value; }
        /// <summary>An operation that finishes after the given number of frames (and once 'until' holds), running 'finish' first.</summary>
        internal static T Start<T>(T op, int frames, Action finish, Func<bool> until = null) where T : AsyncOperation
        {
            op._frames = frames; op._finish = finish; op._until = until; Running.Add(op); return op;
        }
        internal static AsyncOperation Done() { var op = new AsyncOperation(); op._done = true; return op; }
        internal void SetProgress(float p) => _progress = p;
        internal static void Tick()
        {
            foreach (var op in Running.ToArray())
            {
                if (op._until != null && !op._until()) continue;
                if (--op._frames > 0 || !op.allowSceneActivation) { op._progress = Math.Max(op._progress, 0.9f); continue; }
                op.Complete();
            }
        }
        internal void Complete()
        {
            Running.Remove(this);
            try { _finish?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            _done = true; _completed?.Invoke(this); _completed = null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal int _handle;
        internal Scene(int h) { _handle = h; }
        SceneManager.Info Info => SceneManager.InfoOf(_handle);
        public int handle => _handle;
        public string name { get => Info?.name; set { if (Info != null) Info.name = value; } }
        public int buildIndex => Info?.buildIndex ?? -1;
        public bool isLoaded => Info?.loaded ?? false;
        public bool IsValid() => Info != null;
        public GameObject[] GetRootGameObjects() { int h = _handle; return Engine.Objects.Where(g => !g._destroyed && g._transform._parent == null && !g._asset && g._scene == h).ToArray(); }
        public static bool operator ==(Scene a, Scene b) => a._handle == b._handle;
        public static bool operator !=(Scene a, Scene b) => a._handle != b._handle;
        public bool Equals(Scene o) => _handle == o._handle;
        public override bool Equals(object o) => o is Scene s && s._handle == _handle;
        public override int GetHashCode() => _handle;
    }

    public static class SceneManager
    {
        internal class Info { public int handle, buildIndex; public string name; public bool loaded; }
        static readonly List<Info> _scenes = new List<Info>();
        static readonly List<string> _build = new List<string>();
        static int _active, _loadingInto, _next = 1;
        internal const int DontDestroyHandle = -1;
        static SceneManager() => Reset();
        internal static void Reset()
        {
            _scenes.Clear(); _build.Clear(); _next = 1; _loadingInto = 0;
            _scenes.Add(new Info { handle = DontDestroyHandle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true });
            _active = Add("Main").handle; InfoOf(_active).loaded = true;
        }
        static Info Add(string name)
        {
            if (!_build.Contains(name)) _build.Add(name);
            var i = new Info { handle = _next++, name = name, buildIndex = _build.IndexOf(name) };
            _scenes.Add(i); return i;
        }
        internal static Info InfoOf(int h) => _scenes.FirstOrDefault(s => s.handle == h);
        internal static int ActiveHandle => _loadingInto != 0 ? _loadingInto : _active;
        internal static Scene SceneOf(GameObject g) => new Scene(g._transform.root._go._scene);
        internal static void DontDestroy(Object target)
        {
            var g = target as GameObject ?? (target as Component)?._go;
            if (g == null) return;
            if (g._transform._parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            g._scene = DontDestroyHandle;
        }

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => _scenes.Count(s => s.loaded && s.handle != DontDestroyHandle);
        public static Scene GetActiveScene() => new Scene(_active);
        public static Scene GetSceneByName(string name) => new Scene(_scenes.LastOrDefault(s => s.loaded && s.handle != DontDestroyHandle && (s.name == name))?.handle ?? 0);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Load(sceneName, mode, 1);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Load(sceneName, LoadSceneMode.Single, 2);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Load(sceneName, mode, 2);
        static AsyncOperation Load(string name, LoadSceneMode mode, int frames)
        {
            if (!_build.Contains(name)) _build.Add(name);
            return AsyncOperation.Start(new AsyncOperation(), frames, () =>
            {
                if (mode == LoadSceneMode.Single)
                    foreach (var s in _scenes.Where(x => x.loaded && x.handle != DontDestroyHandle).ToArray()) Unload(s);
                var info = Add(name); info.loaded = true;
                var old = GetActiveScene();
                if (mode == LoadSceneMode.Single) _active = info.handle;
                _loadingInto = info.handle;
                try { sceneLoaded?.Invoke(new Scene(info.handle), mode); }
                finally { _loadingInto = 0; }
                if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, GetActiveScene());
            });
        }
                public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var info = InfoOf(scene._handle);
            if (info == null || !info.loaded || sceneCount <= 1) { Debug.LogWarning("Unloading the last loaded scene or an invalid scene is not supported"); return null; }
            return AsyncOperation.Start(new AsyncOperation(), 1, () => Unload(info));
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        static void Unload(Info info)
        {
            if (!info.loaded) return;
            foreach (var g in new Scene(info.handle).GetRootGameObjects()) Engine.DestroyNow(g);
            info.loaded = false;
            if (_active == info.handle) { var next = _scenes.FirstOrDefault(s => s.loaded && s.handle != DontDestroyHandle); if (next != null) _active = next.handle; }
            sceneUnloaded?.Invoke(new Scene(info.handle));
        }
    }
}
