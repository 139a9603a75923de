// Stand-in for the Unity engine: colliders, rigidbodies, layers and ray casts against box, sphere and mesh colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

    public struct LayerMask
    {
        static readonly string[] _names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
        static readonly Dictionary<string, int> _extra = new Dictionary<string, int>();
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
        /// <summary>Host hook: names a user layer (8..31) so that NameToLayer finds it.</summary>
        public static void SetLayerName(int layer, string name) => _extra[name] = layer;
        public static int NameToLayer(string name) { int i = Array.IndexOf(_names, name); return i >= 0 ? i : _extra.TryGetValue(name, out var l) ? l : -1; }
        public static string LayerToName(int layer) => layer >= 0 && layer < _names.Length && _names[layer] != null ? _names[layer] : _extra.FirstOrDefault(kv => kv.Value == layer).Key ?? "";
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
        public Vector2 textureCoord2 => textureCoord;
        public Vector2 lightmapCoord => textureCoord;
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    public struct ContactPoint { public Vector3 point, normal; public Collider thisCollider, otherCollider; public float separation; }
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider?.gameObject;
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
        public Vector3 impulse { get; internal set; }
    }
    public class PhysicMaterial : Object { public float bounciness { get; set; } public float dynamicFriction { get; set; } = 0.6f; public float staticFriction { get; set; } = 0.6f; }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;
        public PhysicMaterial material { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        /// <summary>Ray against this collider in world space; distance is along the (normalized) world direction.</summary>
        internal virtual bool Hit(Ray ray, float max, out RaycastHit hit) { hit = default(RaycastHit); return false; }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Hit(ray, maxDistance, out hitInfo) && (hitInfo.m_Collider = this) != null;
        public Vector3 ClosestPoint(Vector3 position) => ClosestPointOnBounds(position);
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

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * WorldRadius * 2f);
        internal override bool Hit(Ray ray, float max, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            var c = transform.TransformPoint(center); float r = WorldRadius;
            var oc = ray.origin - c; float b = Vector3.Dot(oc, ray.direction), cc = oc.sqrMagnitude - r * r, disc = b * b - cc;
            if (cc <= 0f || disc < 0f) return false;
            float t = -b - Mathf.Sqrt(disc); if (t < 0f || t > max) return false;
            hit.distance = t; hit.point = ray.GetPoint(t); hit.normal = (hit.point - c).normalized; return true;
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
        public bool convex { get; set; }
        public MeshColliderCookingOptions cookingOptions { get; set; }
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
    [Flags] public enum MeshColliderCookingOptions { None = 0, CookForFasterSimulation = 2, EnableMeshCleaning = 4, WeldColocatedVertices = 8 }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 centerOfMass { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;
        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += mode == ForceMode.VelocityChange ? f : mode == ForceMode.Impulse ? f / mass : f * Time.fixedDeltaTime / (mode == ForceMode.Acceleration ? 1f : mass); }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(f), mode);
        public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force) { }
        public void AddExplosionForce(float force, Vector3 pos, float radius, float up = 0f, ForceMode mode = ForceMode.Force) { }
        public void Sleep() { }
        public void WakeUp() { }
        public bool IsSleeping() => false;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        public static bool autoSimulation { get; set; } = true;
        public static int defaultSolverIterations { get; set; } = 6;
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
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var all = RaycastAll(ray, maxDistance, layerMask, q); int n = Math.Min(all.Length, results.Length); Array.Copy(all, results, n); return n;
        }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) => Raycast(start, end - start, (end - start).magnitude, layerMask);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Raycast(ray, out hitInfo, maxDistance, layerMask);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Engine.Find(typeof(Collider), false).Cast<Collider>().Where(c => c.enabled && (layerMask & (1 << c._go.layer)) != 0 && (c.ClosestPointOnBounds(position) - position).sqrMagnitude <= radius * radius).ToArray();
        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true) { }
        public static void IgnoreLayerCollision(int a, int b, bool ignore = true) { }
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
