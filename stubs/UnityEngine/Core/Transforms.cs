// Stand-in for the Unity engine: Transform and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _lp, _ls = Vector3.one;
        internal Quaternion _lr = Quaternion.identity;
        internal virtual Vector3 LP { get => _lp; set => _lp = value; }
        public Vector3 localPosition { get => LP; set => LP = value; }
        public Quaternion localRotation { get => _lr; set => _lr = value.normalized; }
        public Vector3 localScale { get => _ls; set => _ls = value; }
        public Vector3 position
        {
            get => _parent == null ? LP : _parent.localToWorldMatrix.MultiplyPoint3x4(LP);
            set => localPosition = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? _lr : _parent.rotation * _lr;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 lossyScale => _parent == null ? _ls : Vector3.Scale(_parent.lossyScale, _ls);
        public Matrix4x4 localToWorldMatrix => _parent == null ? Matrix4x4.TRS(LP, _lr, _ls) : _parent.localToWorldMatrix * Matrix4x4.TRS(LP, _lr, _ls);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        /// <summary>Turns about the local axis by the angle in degrees.</summary>
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp); }

        public Transform parent => _parent;
        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        /// <summary>
        /// A root transform keeps its place here, unlike Unity, where it moves among the roots of
        /// its scene.
        /// </summary>
        public void SetSiblingIndex(int i) { if (_parent == null) return; var l = _parent._children; l.Remove(this); l.Insert(Mathf.Clamp(i, 0, l.Count), this); }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part == "") continue;
                if (part == "..") { t = t._parent; if (t == null) return null; continue; }
                t = t._children.Find(c => c.name == part); if (t == null) return null;
            }
            return t;
        }
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            for (var t = p; t != null; t = t._parent) if (t == this) return;
            Vector3 wp = position, ws = lossyScale; var wr = rotation;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            // An object moved to the root joins the active scene, or the one being loaded, unlike
            // Unity, where it stays in the scene it was in.
            if (p == null) _go._scene = UnityEngine.SceneManagement.SceneManager.ActiveHandle;
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                _ls = new Vector3(ps.x != 0 ? ws.x / ps.x : 0, ps.y != 0 ? ws.y / ps.y : 0, ps.z != 0 ? ws.z / ps.z : 0);
            }
            Engine.Refresh(_go);
        }
        internal virtual void CopyFrom(Transform s) { _lp = s._lp; _lr = s._lr; _ls = s._ls; }
    }

    public class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }
        Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _anchored, _sizeDelta = new Vector2(100, 100), _pivot = new Vector2(0.5f, 0.5f);
        RectTransform ParentRect => _parent as RectTransform;
        Vector2 AnchorRef { get { var p = ParentRect; if (p == null) return Vector2.zero; var r = p.rect; return r.min + Vector2.Scale(r.size, _anchorMin + Vector2.Scale(_anchorMax - _anchorMin, _pivot)); } }
        internal override Vector3 LP { get { var a = AnchorRef + _anchored; return new Vector3(a.x, a.y, _lp.z); } set { _anchored = (Vector2)value - AnchorRef; _lp.z = value.z; } }
        public Vector2 anchorMin { get => _anchorMin; set => _anchorMin = value; }
        /// <summary>
        /// anchorMax, anchoredPosition and pivot can only be set here, while Unity lets them be
        /// read as well.
        /// </summary>
        public Vector2 anchorMax { set => _anchorMax = value; }
        public Vector2 anchoredPosition { set => _anchored = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(_anchored.x, _anchored.y, _lp.z); set { _anchored = value; _lp.z = value.z; } }
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }
        public Vector2 pivot { set => _pivot = value; }
        public Rect rect
        {
            get
            {
                var p = ParentRect; var size = _sizeDelta + (p == null ? Vector2.zero : Vector2.Scale(_anchorMax - _anchorMin, p.rect.size));
                return new Rect(-Vector2.Scale(_pivot, size), size);
            }
        }
        public void GetLocalCorners(Vector3[] c)
        {
            var r = rect;
            c[0] = new Vector3(r.xMin, r.yMin); c[1] = new Vector3(r.xMin, r.yMax); c[2] = new Vector3(r.xMax, r.yMax); c[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] c) { GetLocalCorners(c); var m = localToWorldMatrix; for (int i = 0; i < 4; i++) c[i] = m.MultiplyPoint3x4(c[i]); }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis; var p = ParentRect; float ps = p == null ? 0 : p.rect.size[i];
            var sd = _sizeDelta; sd[i] = size - ps * (_anchorMax[i] - _anchorMin[i]); _sizeDelta = sd;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int i = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0; bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1 : 0;
            var amin = _anchorMin; amin[i] = a; _anchorMin = amin; var amax = _anchorMax; amax[i] = a; _anchorMax = amax;
            var sd = _sizeDelta; sd[i] = size; _sizeDelta = sd;
            var ap = _anchored; ap[i] = end ? -inset - size * (1 - _pivot[i]) : inset + size * _pivot[i]; _anchored = ap;
        }
        internal override void CopyFrom(Transform s)
        {
            base.CopyFrom(s);
            if (s is RectTransform r) { _anchorMin = r._anchorMin; _anchorMax = r._anchorMax; _anchored = r._anchored; _sizeDelta = r._sizeDelta; _pivot = r._pivot; }
            else _anchored = s._lp;
        }
    }
}
