// Stand-in for the Unity engine: component lifecycle, coroutines, frames (UnityEngine.Player), Time and scene data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

#pragma warning disable SYSLIB0050
namespace UnityEngine
{
    /// <summary>The stand-in's host loop (not an engine type): the host and the tests drive frames through it.</summary>
    public static class Player
    {
        public static bool InFrame { get; private set; }
        public static bool HasQuit { get; internal set; }
        public static void Frame(float deltaSeconds = 1f / 60f)
        {
            if (InFrame) throw new InvalidOperationException("Player.Frame called from inside a frame");
            InFrame = true;
            try
            {
                Time.Advance(deltaSeconds);
                var all = Engine.Behaviours();
                foreach (var b in all) if (Object.Alive(b) && b._onEnabled && !b._started) { b._started = true; Engine.Call(b, "Start"); }
                Time.inFixedTimeStep = true;
                // FixedUpdate runs exactly once per frame here, whatever the frame's length. Unity
                // runs it zero or more times per frame to keep pace with fixedDeltaTime, so there
                // a 1/60 s frame with a 0.02 s step sometimes gets no FixedUpdate at all.
                try { Engine.Run(all, "FixedUpdate"); }
                finally { Time.inFixedTimeStep = false; }
                Engine.Run(all, "Update");
                Coroutines.Resume(Coroutine.Phase.Frame);
                AsyncOperation.Tick();
                Playables.PlayableGraph.Tick();
                Engine.Run(all, "LateUpdate");
                Coroutines.Resume(Coroutine.Phase.EndOfFrame);
                Engine.EndOfFrame();
            }
            finally { InFrame = false; }
        }
        public static void RunFor(float seconds, float deltaSeconds = 1f / 60f)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end - 1e-5f && !HasQuit) Frame(deltaSeconds);
        }
        public static bool RunUntil(Func<bool> done, float timeoutSeconds, float deltaSeconds = 1f / 60f)
        {
            float end = Time.unscaledTime + timeoutSeconds;
            // Each frame also lets a millisecond of real time pass, so replies from other threads (HTTP, native callbacks) can arrive.
            while (!done()) { if (Time.unscaledTime >= end || HasQuit) return false; Frame(deltaSeconds); System.Threading.Thread.Sleep(1); }
            return true;
        }
        /// <summary>Raises OnApplicationPause(paused) on every live MonoBehaviour, as the engine does when the app is paused or resumed.</summary>
        public static void Pause(bool paused) => Engine.Broadcast("OnApplicationPause", paused);
        /// <summary>Destroys every scene object, stops coroutines, forgets scenes (registered resources stay): a fresh start for the next test.</summary>
        public static void Reset()
        {
            for (int pass = 0; pass < 3; pass++)
                foreach (var g in Engine.Objects.ToArray()) if (!g._destroyed && !g._asset && g._transform._parent == null) Engine.DestroyNow(g);
            Engine.Objects.RemoveAll(g => g._destroyed); Engine.Pending.Clear(); AsyncOperation.Running.Clear(); Coroutines.All.Clear();
            SceneManager.Reset(); XR.XRSettings.Reset(); HasQuit = false;
        }
    }

    /// <summary>Frame time: game time advances by the frame's length, but by no more than a third of a second per frame.</summary>
    public static class Time
    {
        const float LongestFrame = 1f / 3f;
        static float _frameDelta;
        /// <summary>
        /// Inside FixedUpdate, Unity's Time.time returns fixedTime. Here it stays the frame's game
        /// time, since only deltaTime looks at inFixedTimeStep.
        /// </summary>
        public static float time { get; private set; }
        public static float deltaTime => inFixedTimeStep ? fixedDeltaTime : _frameDelta;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// This follows the simulated clock rather than wall-clock time as in Unity, so it does not
        /// move between frames or during the Thread.Sleep in RunUntil.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }
        /// <summary>
        /// This is fixed at 0.02 with no setter; Unity uses the same default but lets it be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        /// <summary>
        /// This is always 1 with no setter, unlike Unity's settable timeScale. Game time therefore
        /// differs from unscaled time only through the third-of-a-second cap in Advance: a 0.5 s
        /// frame adds 0.5 to unscaledTime but about 0.333 to time.
        /// </summary>
        public static float timeScale => 1f;
        internal static bool inFixedTimeStep;
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt;
            _frameDelta = Mathf.Min(dt, LongestFrame); time += _frameDelta;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float Seconds; public WaitForSeconds(float seconds) { Seconds = seconds; } }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Frame, EndOfFrame }
        internal MonoBehaviour owner; internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done; internal object wait; internal float until; internal int readyFrame; internal Phase phase;
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("StartCoroutine: no routine given");
            if (owner._destroyed || !owner._go._activeState) { Debug.LogError($"StartCoroutine on {owner}: its GameObject is not active, the coroutine does not run"); return null; }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine); All.Add(co);
            Step(co);
            return co;
        }
        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in All) if (co.owner == (object)owner && !co.done && which(co)) co.done = true;
        }
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek(); bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.owner); co.done = true; return; }
                if (co.done) return;
                if (!more) { co.stack.Pop(); if (co.stack.Count == 0) { co.done = true; foreach (var w in All.ToArray()) if (!w.done && w.wait == co) Step(w); return; } continue; }
                var y = top.Current; co.wait = y; co.phase = Coroutine.Phase.Frame; co.readyFrame = Time.frameCount + 1;
                switch (y)
                {
                    case WaitForSeconds w: co.until = Time.time + w.Seconds; return;
                    case WaitForEndOfFrame _: co.phase = Coroutine.Phase.EndOfFrame; co.readyFrame = Player.InFrame ? Time.frameCount : Time.frameCount + 1; return;
                    case IEnumerator e: co.stack.Push(e); continue;
                    default: return;
                }
            }
        }
        internal static void Resume(Coroutine.Phase phase)
        {
            foreach (var co in All.ToArray())
            {
                if (co.done) continue;
                if (!Object.Alive(co.owner) || !co.owner._go._activeState) { co.done = true; continue; }
                if (co.phase != phase || Time.frameCount < co.readyFrame) continue;
                if (co.wait is WaitForSeconds && Time.time < co.until) continue;
                if (co.wait is Coroutine c && !c.done) continue;
                if (co.wait is AsyncOperation op && !op.isDone) continue;
                Step(co);
            }
            All.RemoveAll(c => c.done);
        }
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<KeyValuePair<Object, float>> Pending = new List<KeyValuePair<Object, float>>();
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static IEnumerable<GameObject> Live() => Objects.Where(g => !g._destroyed && g.activeInHierarchy).ToArray();
        internal static List<MonoBehaviour> Behaviours() => Live().SelectMany(g => g._components.OfType<MonoBehaviour>()).ToList();

        /// <summary>Finds the method the engine would call by name: the most derived declaration with argc parameters, private ones included.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (_methods.TryGetValue(key, out var found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                found = t.GetMethods(All).FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc);
            return _methods[key] = found;
        }
        internal static void Call(object target, string name, params object[] args)
        {
            var m = FindMethod(target.GetType(), name, args?.Length ?? 0);
            if (m != null) Call(target, m, args);
        }
        internal static void Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                var r = m.Invoke(target, args == null || args.Length == 0 ? null : args);
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException, target as Object); }
        }
        internal static void Run(List<MonoBehaviour> all, string name)
        {
            foreach (var b in all)
                if (Object.Alive(b) && b._onEnabled && b._started) { var m = FindMethod(b.GetType(), name, 0); if (m != null) Call(b, m, null); }
        }
        internal static void Broadcast(string name, object arg)
        {
            foreach (var b in Behaviours()) if (Object.Alive(b)) { var m = FindMethod(b.GetType(), name, 1) ?? FindMethod(b.GetType(), name, 0); if (m != null) Call(b, m, m.GetParameters().Length == 1 ? new[] { arg } : null); }
        }

        /// <summary>Adds the components it requires first, then the component with its scene data, then runs Awake and OnEnable if the object is active.</summary>
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) { Debug.LogError($"AddComponent: '{type.Name}' is not a concrete Component type"); return null; }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(go._transform)) return go._transform;
                return ReplaceTransform(go, (Transform)Activator.CreateInstance(type, true));
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in rc.Types)
                    if (go.GetComponent(t) == null) AddComponent(go, t);
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = go; go._components.Add(c);
            SceneData.Fill(c, go);
            if (go._activeState) Activate(c);
            return c;
        }
        static Transform ReplaceTransform(GameObject go, Transform t)
        {
            var old = go._transform;
            t._go = go; t._awoken = true; t.CopyFrom(old); t._parent = old._parent;
            if (t._parent != null) t._parent._children[t._parent._children.IndexOf(old)] = t;
            foreach (var ch in old._children) { ch._parent = t; t._children.Add(ch); }
            go._components[go._components.IndexOf(old)] = t; go._transform = t; old._destroyed = true;
            return t;
        }
        static void Activate(Component c)
        {
            if (!c._awoken) { c._awoken = true; Call(c, "Awake"); }
            if (c is Behaviour b && b._enabled && !b._onEnabled && !b._destroyed && b._go._activeState) { b._onEnabled = true; Call(b, "OnEnable"); }
        }
        static void Deactivate(Component c)
        {
            if (c is Behaviour b && b._onEnabled) { b._onEnabled = false; Call(b, "OnDisable"); }
            if (c is MonoBehaviour mb) Coroutines.Stop(mb, r => true);
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (b._destroyed || b._go == null) return;
            if (b._enabled) { if (b._go._activeState && b._awoken && !b._onEnabled) { b._onEnabled = true; Call(b, "OnEnable"); } }
            else if (b._onEnabled) { b._onEnabled = false; Call(b, "OnDisable"); }
        }
        /// <summary>Brings the lifecycle of a subtree in line with activeInHierarchy after SetActive, SetParent or a change of asset state.</summary>
        internal static void Refresh(GameObject root)
        {
            foreach (var g in root.Subtree(true).ToList())
            {
                if (g._destroyed) continue;
                bool now = g.activeInHierarchy;
                if (now == g._activeState) continue;
                g._activeState = now;
                foreach (var c in g._components.ToArray())
                {
                    if (c._destroyed || c._go != g) continue;
                    if (now) { if (!g._activeState) break; Activate(c); } else Deactivate(c);
                }
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (!Object.Alive(obj)) return;
            Pending.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
        internal static void EndOfFrame()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = Pending.Where(p => p.Value <= Time.time + 1e-5f).ToList();
                if (due.Count == 0) break;
                Pending.RemoveAll(p => due.Contains(p));
                foreach (var p in due) DestroyNow(p.Key);
            }
            Objects.RemoveAll(g => g._destroyed);
        }
        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                var all = go.Subtree(true).ToList();
                foreach (var g in all) g._dying = true;
                foreach (var g in all) if (g._activeState) { g._activeState = false; foreach (var c in g._components.ToArray()) Deactivate(c); }
                foreach (var g in all)
                    foreach (var c in g._components.ToArray())
                    {
                        if (c is MonoBehaviour mb) { Coroutines.Stop(mb, r => true); if (c._awoken) Call(c, "OnDestroy"); }
                    }
                go._transform._parent?._children.Remove(go._transform);
                foreach (var g in all) { g._destroyed = true; foreach (var c in g._components) c._destroyed = true; }
            }
            else if (obj is Transform) Debug.LogError($"Destroy({obj}): a Transform goes only with its GameObject");
            else if (obj is Component c)
            {
                Deactivate(c);
                if (c is MonoBehaviour && c._awoken) Call(c, "OnDestroy");
                c._go._components.Remove(c); c._destroyed = true;
            }
            else { obj._destroyed = true; Call(obj, "OnDestroy"); }
        }

        /// <summary>Live, active objects of the type (GameObjects or components).</summary>
        internal static IEnumerable<Object> Find(Type type)
        {
            var objs = Live();
            if (type == typeof(GameObject)) return objs;
            return objs.SelectMany(g => g._components).Where(c => !c._destroyed && type.IsInstanceOfType(c)).Cast<Object>().ToArray();
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Object.Alive(original)) throw new ArgumentException("Instantiate: the original is null or destroyed");
            var src = original as GameObject ?? (original as Component)?._go;
            if (src == null) { var a = original.CloneAsset(); a.name = original.name + "(Clone)"; return a; }
            var map = new Dictionary<object, object>();
            var root = CloneTree(src, null, map);
            root.name = src.name + "(Clone)";
            foreach (var kv in map.ToArray()) if (kv.Key is Component s && !(s is Transform)) CopyFields(s, (Component)kv.Value, map);
            if (parent != null) root._transform.SetParent(parent, worldStays);
            if (pos.HasValue) { root._transform.position = pos.Value; root._transform.rotation = rot.Value; }
            root._activeSelf = src._activeSelf;
            Refresh(root);
            return (Object)map[original];
        }
        static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name, src._transform.GetType() == typeof(Transform) ? Type.EmptyTypes : new[] { src._transform.GetType() });
            if (parent == null) { g._activeSelf = false; g._activeState = false; } else { g._activeSelf = src._activeSelf; g._transform.SetParent(parent._transform, false); }
            g.layer = src.layer; g.tag = src.tag;
            g._transform.CopyFrom(src._transform);
            map[src] = g; map[src._transform] = g._transform;
            foreach (var c in src._components.ToArray())
            {
                if (c is Transform || c._destroyed) continue;
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d._go = g; g._components.Add(d); map[c] = d;
            }
            foreach (var ch in src._transform._children.ToArray()) CloneTree(ch._go, g, map);
            return g;
        }
        internal static bool IsStandIn(Type t) => t.Assembly == typeof(Object).Assembly;
        internal static bool IsSerialized(FieldInfo f) => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(All)) if (!f.IsStatic && !f.IsLiteral) yield return f;
        }
        static void CopyFields(object s, object d, Dictionary<object, object> map)
        {
            foreach (var f in Fields(s.GetType()))
                if (IsStandIn(f.DeclaringType) || IsSerialized(f)) f.SetValue(d, CopyValue(f.GetValue(s), map, 0));
            if (s is Behaviour b) ((Behaviour)d)._enabled = b._enabled;
        }
        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            // Delegates are copied by reference into the clone. Unity does not serialize delegate
            // fields, so there the clone keeps its own initial value.
            if (v == null || v is string || v.GetType().IsValueType || v is Delegate) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType(), true);
            if (v is Array a && a.Rank == 1)
            {
                var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return n;
            }
            var t = v.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) l.Add(CopyValue(x, map, depth));
                return l;
            }
            // Nested serializable objects are copied only while depth is below 7, and deeper ones
            // are shared by reference, whereas Unity's serializer goes to a depth of 10. System
            // types other than List, such as a Dictionary, are also shared here, while Unity does
            // not serialize them at all.
            if ((t.Attributes & TypeAttributes.Serializable) != 0 && depth < 7 && !(t.Namespace ?? "").StartsWith("System"))
            {
                var n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                for (var b = t; b != null && b != typeof(object); b = b.BaseType) foreach (var f in b.GetFields(All)) if (!f.IsStatic) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
                return n;
            }
            return v;
        }
    }

    /// <summary>Scene data: what an engine scene or prefab would have put in a new component's serialized fields.</summary>
    internal static class SceneData
    {
        static readonly List<Type> _filling = new List<Type>();
        internal static void Fill(object target, GameObject owner)
        {
            _filling.Add(target.GetType());
            try
            {
                foreach (var f in Engine.Fields(target.GetType()))
                {
                    if (!Engine.IsSerialized(f) || f.GetValue(target) != null) continue;
                    var v = Blank(f.FieldType, f.Name, owner);
                    if (v != null) f.SetValue(target, v);
                }
            }
            finally { _filling.RemoveAt(_filling.Count - 1); }
        }
        static object Blank(Type ft, string name, GameObject owner)
        {
            if (ft == typeof(string)) return "";
            if (ft == typeof(GameObject)) return owner == null ? null : Child(owner, name, null);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                if (!Engine.IsStandIn(ft)) { var live = Engine.Find(ft).FirstOrDefault(); if (live != null) return live; }
                if (ft.IsAbstract || _filling.Contains(ft) || owner == null) return null;
                if (typeof(Transform).IsAssignableFrom(ft)) return Child(owner, name, ft)._transform;
                return Child(owner, name, null).AddComponent(ft);
            }
            if (typeof(Object).IsAssignableFrom(ft)) return Assets.Blank(ft, name);
            if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (ft.IsClass && !ft.IsAbstract && (ft.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(ft) && !(ft.Namespace ?? "").StartsWith("System")
                && !ft.IsGenericTypeDefinition && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null && !_filling.Contains(ft))
            {
                var o = Activator.CreateInstance(ft, true);
                Fill(o, owner);
                return o;
            }
            return null;
        }
        static GameObject Child(GameObject owner, string name, Type transformType)
        {
            if (transformType == null && owner._transform is RectTransform) transformType = typeof(RectTransform);
            var g = transformType == null || transformType == typeof(Transform) ? new GameObject(name) : new GameObject(name, transformType);
            g._transform.SetParent(owner._transform, false);
            return g;
        }
    }
}
