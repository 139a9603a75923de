// Stand-in for the Unity engine: colliders, rigidbodies, layers and ray casts against box, capsule and mesh colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        static readonly string[] _names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
        static readonly Dictionary<string, int> _extra = new Dictionary<string, int>();
        /// <summary>Layer of a name; a name the built-in layers lack gets the next user layer (8..31), standing for the project's layer settings.</summary>
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
        public static int NameToLayer(string name)
        {
            int i = Array.IndexOf(_names, name); if (i >= 0 || string.IsNullOrEmpty(name)) return string.IsNullOrEmpty(name) ? -1 : i;
            if (!_extra.TryGetValue(name, out var l)) { if (_extra.Count >= 24) return -1; _extra[name] = l = 8 + _extra.Count; }
            return l;
        }
        public static int GetMask(params string[] names) { int m = 0; foreach (var n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector3 barycentricCoordinate { get; set; }
        public int triangleIndex { get; internal set; }
        public Vector2 textureCoord { get; internal set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }


    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        /// <summary>Ray against this collider in world space; distance is along the (normalized) world direction.</summary>
        internal virtual bool Hit(Ray ray, float max, out RaycastHit hit) { hit = default(RaycastHit); return false; }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Hit(ray, maxDistance, out hitInfo) && (hitInfo.m_Collider = this) != null;
        public Vector3 ClosestPointOnBounds(Vector3 p) { var b = bounds; return Vector3.Max(b.min, Vector3.Min(b.max, p)); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds { get { var m = transform.localToWorldMatrix; var b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero); for (int i = 0; i < 8; i++) b.Encapsulate(m.MultiplyPoint3x4(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i >> 2) * 2 - 1)))); return b; } }
        internal override bool Hit(Ray ray, float max, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            var w2l = transform.worldToLocalMatrix;
            var o = w2l.MultiplyPoint3x4(ray.origin); var d = w2l.MultiplyVector(ray.direction);
            var lo = center - size * 0.5f; var hi = center + size * 0.5f;
            float tmin = 0f, tmax = max; int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < lo[i] || o[i] > hi[i]) return false; continue; }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i], s = -1f;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (axis < 0) return false;
            var n = Vector3.zero; n[axis] = sign;
            hit.distance = tmin; hit.point = ray.GetPoint(tmin); hit.normal = (transform.rotation * n).normalized;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override bool Hit(Ray ray, float max, out RaycastHit hit)
        {
            var s = Vector3.one * radius * 2f; s[direction] = Mathf.Max(height, radius * 2f);
            var box = new Bounds(transform.TransformPoint(center), Vector3.Scale(s, transform.lossyScale));
            hit = default(RaycastHit);
            if (!box.IntersectRay(ray, out var d) || d > max || box.Contains(ray.origin)) return false;
            hit.distance = d; hit.point = ray.GetPoint(d); hit.normal = (hit.point - box.center).normalized; return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds { get { var b = sharedMesh?.bounds ?? default(Bounds); return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale)); } }
        internal override bool Hit(Ray ray, float max, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            if (sharedMesh == null) return false;
            var m = transform.localToWorldMatrix; var v = sharedMesh.vertices.Select(p => m.MultiplyPoint3x4(p)).ToArray(); var tri = sharedMesh.triangles; var uv = sharedMesh.uv;
            float best = max; bool found = false;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = v[tri[i]], b = v[tri[i + 1]], c = v[tri[i + 2]], e1 = b - a, e2 = c - a, n = Vector3.Cross(e1, e2);
                if (!Physics.queriesHitBackfaces && Vector3.Dot(n, ray.direction) >= 0f) continue;
                var p = Vector3.Cross(ray.direction, e2); float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-12f) continue;
                float inv = 1f / det; var s = ray.origin - a; float bu = Vector3.Dot(s, p) * inv; if (bu < 0f || bu > 1f) continue;
                var q = Vector3.Cross(s, e1); float bv = Vector3.Dot(ray.direction, q) * inv; if (bv < 0f || bu + bv > 1f) continue;
                float t = Vector3.Dot(e2, q) * inv; if (t < 0f || t > best) continue;
                best = t; found = true;
                hit.distance = t; hit.point = ray.GetPoint(t); hit.normal = n.normalized; hit.triangleIndex = i / 3;
                hit.barycentricCoordinate = new Vector3(1f - bu - bv, bu, bv);
                if (uv.Length == v.Length) hit.textureCoord = uv[tri[i]] * (1f - bu - bv) + uv[tri[i + 1]] * bu + uv[tri[i + 2]] * bv;
            }
            return found;
        }
    }

    /// <summary>Rigidbody: makes its colliders send trigger messages; nothing is simulated.</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 velocity { get; set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        static bool Triggers(QueryTriggerInteraction q) => q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        static IEnumerable<RaycastHit> Cast(Ray ray, float max, int mask, QueryTriggerInteraction q)
        {
            foreach (Collider c in Engine.Find(typeof(Collider), false))
            {
                if (!c.enabled || (mask & (1 << c._go.layer)) == 0 || (c.isTrigger && !Triggers(q))) continue;
                if (c.Hit(ray, max, out var h)) { h.m_Collider = c; yield return h; }
            }
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default(RaycastHit); bool any = false;
            foreach (var h in Cast(ray, maxDistance, layerMask, q)) if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
            return any;
        }
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(ray, out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Cast(ray, maxDistance, layerMask, q).ToArray();
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => RaycastAll(new Ray(origin, direction), maxDistance, layerMask, q);
        public static void Simulate(float step) => Step();
        static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();
        /// <summary>The physics step's trigger messages: bounds overlaps of trigger pairs where one side has a Rigidbody.</summary>
        internal static void Step()
        {
            var cs = Engine.Find(typeof(Collider), false).Cast<Collider>().Where(c => c.enabled).Select(c => (c, rb: c.attachedRigidbody)).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            if (cs.Any(x => x.rb != null) && cs.Any(x => x.c.isTrigger))
            {
                var bounds = cs.Select(x => x.c.bounds).ToArray();
                for (int i = 0; i < cs.Length; i++)
                    for (int j = i + 1; j < cs.Length; j++)
                    {
                        var (a, ra) = cs[i]; var (b, rb) = cs[j];
                        if ((a.isTrigger || b.isTrigger) && (ra != null || rb != null) && ra != rb && bounds[i].Intersects(bounds[j])) now.Add((a, b));
                    }
            }
            foreach (var p in now) Send(p, _touching.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var p in _touching) if (!now.Contains(p) && p.Item1 && p.Item2) Send(p, "OnTriggerExit");
            _touching = now;
        }
        static void Send((Collider a, Collider b) p, string m)
        {
            foreach (var (self, other) in new[] { (p.a, p.b), (p.b, p.a) })
                foreach (var mb in self._go._components.OfType<MonoBehaviour>().ToArray())
                    if (Engine.FindMethod(mb.GetType(), m, 1) is System.Reflection.MethodInfo mi) Engine.Call(mb, mi, new object[] { other });
        }
    }
}
