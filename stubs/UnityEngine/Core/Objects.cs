// Stand-in for the Unity engine: Object, Component, Behaviour, MonoBehaviour and GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;
        string _name = "";
        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => _name;
        internal virtual void SetName(string n) => _name = n ?? "";
        internal virtual Object CloneAsset() => (Object)MemberwiseClone();
        internal static bool Alive(Object o) => (object)o != null && !o._destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        /// <summary>A destroyed object compares equal to null, as the code expects.</summary>
        public static bool operator ==(Object a, Object b) => !Alive(a) ? !Alive(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o == null ? _destroyed : ReferenceEquals(this, o);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Gives "GameObject 'Player'" style text, where Unity's Object.ToString gives the name
        /// followed by the full type name in brackets, as "Player (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{GetType().Name} '{name}'";

        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);
        /// <summary>
        /// allowDestroyingAssets is ignored, so an asset is passed on like any other object, where
        /// Unity refuses to destroy an asset and logs an error unless that flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => SceneManager.DontDestroy(target);
        public static Object Instantiate(Object original) => Engine.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Engine.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Instantiate(original, null, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Find(typeof(T)).Cast<T>().ToArray();
        public static Object FindObjectOfType(Type type) => Engine.Find(type).FirstOrDefault();
    }

    public class Component : Object
    {
        internal GameObject _go;
        internal bool _awoken, _started;
        public GameObject gameObject { get { Check(); return _go; } }
        public Transform transform { get { Check(); return _go._transform; } }
        public string tag { set => gameObject.tag = value; }
        internal void Check() { if (_destroyed || _go == null) throw new MissingReferenceException($"{GetType().Name} used after it was destroyed"); }
        internal override string GetName() => _go != null ? _go.name : base.GetName();
        internal override void SetName(string n) { if (_go != null) _go.name = n; else base.SetName(n); }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true, _onEnabled;
        public bool enabled { get => _enabled; set { if (_enabled == value) return; _enabled = value; Engine.EnabledChanged(this); } }
        public bool isActiveAndEnabled => _onEnabled;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, r => r == routine);
        public void StopAllCoroutines() => Coroutines.Stop(this, r => true);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true, _activeState, _asset, _dying;
        internal int _scene;
        public GameObject() : this("GameObject") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var tt = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            _transform = (Transform)Activator.CreateInstance(tt, true);
            _transform._go = this; _transform._awoken = true; _components.Add(_transform);
            _scene = SceneManager.ActiveHandle;
            Engine.Objects.Add(this);
            _activeState = true;
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        void Check() { if (_destroyed) throw new MissingReferenceException($"GameObject '{name}' used after it was destroyed"); }
        public Transform transform { get { Check(); return _transform; } }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy { get { for (var t = _transform; t != null; t = t._parent) { var g = t._go; if (!g._activeSelf || g._destroyed || g._dying || (t._parent == null && g._asset)) return false; } return true; } }
        public void SetActive(bool value) { Check(); if (_activeSelf == value) return; _activeSelf = value; Engine.Refresh(this); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) { Check(); return Engine.AddComponent(this, type); }
        public T GetComponent<T>() { var c = GetComponent(typeof(T)); return c == null ? default(T) : (T)(object)c; }
        public Component GetComponent(Type t) { Check(); foreach (var c in _components) if (!c._destroyed && t.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type t) { Check(); return _components.Where(c => !c._destroyed && t.IsInstanceOfType(c)).ToArray(); }
        internal IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var ch in _transform._children.ToArray()) foreach (var g in ch._go.Subtree(includeInactive)) yield return g;
        }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => Subtree(includeInactive).SelectMany(g => g.GetComponents(t)).ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => GetComponentsInChildren(t, includeInactive).FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) { var c = GetComponentInChildren(typeof(T), includeInactive); return c == null ? default(T) : (T)(object)c; }
        /// <summary>The first component of type T on this object or the nearest active ancestor that has one.</summary>
        public T GetComponentInParent<T>()
        {
            for (var tr = transform; tr != null; tr = tr._parent)
                if (tr._go.activeInHierarchy && tr._go.GetComponent(typeof(T)) is Component c) return (T)(object)c;
            return default(T);
        }

        public static GameObject Find(string name) => Engine.Live().FirstOrDefault(g => g.name == name);
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that is not defined simply matches nothing or any object carrying that string,
        /// where Unity throws UnityException for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.Live().FirstOrDefault(g => g.tag == tag);
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type t) { var o = (ScriptableObject)Activator.CreateInstance(t, true); SceneData.Fill(o, null); Engine.Call(o, "Awake"); Engine.Call(o, "OnEnable"); return o; }
    }

    public class UnityException : Exception { public UnityException(string m) : base(m) { } }
    public class MissingReferenceException : Exception { public MissingReferenceException(string m) : base(m) { } }
}
