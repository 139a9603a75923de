// Stand-in for the Unity engine: UnityEngine.SceneManagement and AsyncOperation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Work that finishes after a number of frames; while held back by allowSceneActivation it waits at progress 0.9.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal static readonly List<AsyncOperation> Running = new List<AsyncOperation>();
        int _framesLeft; Action _finish; bool _done; float _progress;
        public bool isDone => _done;
        public float progress => _done ? 1f : _progress;
        public bool allowSceneActivation { get; set; } = true;
        internal static AsyncOperation Start(int frames, Action finish)
        {
            var op = new AsyncOperation { _framesLeft = frames, _finish = finish };
            Running.Add(op); return op;
        }
        internal static void Tick()
        {
            foreach (var op in Running.ToArray())
            {
                // Progress jumps to 0.9 on the first tick, unlike Unity, where it rises with the
                // real load.
                if (--op._framesLeft > 0 || !op.allowSceneActivation) { op._progress = 0.9f; continue; }
                Running.Remove(op);
                try { op._finish(); } catch (Exception e) { Debug.LogException(e); }
                op._done = true;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly int _handle;
        internal Scene(int handle) { _handle = handle; }
        SceneManager.Info Info => SceneManager.InfoOf(_handle);
        public string name => Info?.name;
        public bool isLoaded => Info?.loaded ?? false;
        public GameObject[] GetRootGameObjects() { int h = _handle; return Engine.Objects.Where(g => !g._destroyed && g._transform._parent == null && !g._asset && g._scene == h).ToArray(); }
    }

    /// <summary>Scenes are names: loading one makes an empty scene of that name (the host fills it on sceneLoaded); unloading destroys its objects.</summary>
    public static class SceneManager
    {
        internal class Info { public int handle; public string name; public bool loaded; }
        static readonly List<Info> _scenes = new List<Info>();
        static int _active, _loadingInto, _next = 1;
        const int KeptHandle = -1;   // the objects kept across loads (DontDestroyOnLoad)
        static SceneManager() => Reset();
        internal static void Reset()
        {
            _scenes.Clear(); _next = 1; _loadingInto = 0;
            _scenes.Add(new Info { handle = KeptHandle, name = "DontDestroyOnLoad", loaded = true });
            // Starts with one empty scene named Main, unlike Unity, which starts with the first
            // scene of the build.
            _active = Add("Main").handle;
        }
        static Info Add(string name) { var i = new Info { handle = _next++, name = name, loaded = true }; _scenes.Add(i); return i; }
        static IEnumerable<Info> Loaded => _scenes.Where(s => s.loaded && s.handle != KeptHandle);
        internal static Info InfoOf(int h) => _scenes.FirstOrDefault(s => s.handle == h);
        /// <summary>The scene that new root objects join: the one being loaded while sceneLoaded runs, else the active one.</summary>
        internal static int ActiveHandle => _loadingInto != 0 ? _loadingInto : _active;
        internal static void DontDestroy(Object target)
        {
            var g = target as GameObject ?? (target as Component)?._go;
            if (g == null) return;
            if (g._transform._parent != null) { Debug.LogWarning($"DontDestroyOnLoad({target}): only a root object can be kept across scenes"); return; }
            g._scene = KeptHandle;
        }

        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount => Loaded.Count();
        public static Scene GetSceneByName(string name) => new Scene(Loaded.LastOrDefault(s => s.name == name)?.handle ?? 0);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Load(sceneName, mode, 1);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Load(sceneName, mode, 2);
        static AsyncOperation Load(string name, LoadSceneMode mode, int frames) => AsyncOperation.Start(frames, () =>
        {
            if (mode == LoadSceneMode.Single) foreach (var s in Loaded.ToArray()) Unload(s);
            var scene = Add(name);
            if (mode == LoadSceneMode.Single) _active = scene.handle;
            _loadingInto = scene.handle;
            try { sceneLoaded?.Invoke(new Scene(scene.handle), mode); }
            finally { _loadingInto = 0; }
        });
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var info = InfoOf(scene._handle);
            if (info == null || !info.loaded || sceneCount <= 1) { Debug.LogWarning($"UnloadSceneAsync({info?.name}): the scene is not loaded, or it is the only one"); return null; }
            return AsyncOperation.Start(1, () => Unload(info));
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        static void Unload(Info info)
        {
            if (!info.loaded) return;
            foreach (var g in new Scene(info.handle).GetRootGameObjects()) Engine.DestroyNow(g);
            info.loaded = false;
            if (_active == info.handle) _active = Loaded.FirstOrDefault()?.handle ?? _active;
        }
    }
}
