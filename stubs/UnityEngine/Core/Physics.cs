// Stand-in for the Unity engine: colliders, layers and ray casts against box, capsule and mesh colliders.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly List<string> _named = new List<string>();
        int _bits;
        public static implicit operator int(LayerMask m) => m._bits;
        public static implicit operator LayerMask(int bits) => new LayerMask { _bits = bits };
        /// <summary>The layer of a name, standing for the project's layer settings: each new name takes the next free layer from 8 up (-1 for no name or past layer 31).</summary>
        public static int NameToLayer(string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            if (!_named.Contains(name)) { if (_named.Count == 24) return -1; _named.Add(name); }
            return 8 + _named.IndexOf(name);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>The ray (unit direction, world space) against this collider: the nearest hit within maxDistance.</summary>
        internal virtual bool Hit(Ray ray, float maxDistance, out RaycastHit hit) { hit = default(RaycastHit); return false; }

        /// <summary>The ray against a box of this object's space, by slabs in that space (the distance is the same in world space); a ray starting inside hits nothing.</summary>
        internal bool HitBox(Vector3 center, Vector3 size, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            var toLocal = transform.worldToLocalMatrix;
            Vector3 from = toLocal.MultiplyPoint3x4(ray.origin), dir = toLocal.MultiplyVector(ray.direction);
            Vector3 low = center - size / 2f, high = center + size / 2f;
            float enter = 0f, leave = maxDistance; int face = -1; float side = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(dir[i]) < 1e-9f) { if (from[i] < low[i] || from[i] > high[i]) return false; continue; }
                float tLow = (low[i] - from[i]) / dir[i], tHigh = (high[i] - from[i]) / dir[i];
                if (Mathf.Min(tLow, tHigh) > enter) { enter = Mathf.Min(tLow, tHigh); face = i; side = tLow < tHigh ? -1f : 1f; }
                leave = Mathf.Min(leave, Mathf.Max(tLow, tHigh));
                if (enter > leave) return false;
            }
            if (face < 0) return false;
            var n = Vector3.zero; n[face] = side;
            hit.distance = enter; hit.point = ray.GetPoint(enter); hit.normal = (transform.rotation * n).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        internal override bool Hit(Ray ray, float maxDistance, out RaycastHit hit) => HitBox(Vector3.zero, Vector3.one, ray, maxDistance, out hit);
    }

    /// <summary>Hit as the upright box around the capsule.</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override bool Hit(Ray ray, float maxDistance, out RaycastHit hit)
            => HitBox(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f), ray, maxDistance, out hit);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>The ray against each front-facing triangle (Möller–Trumbore), in world space.</summary>
        internal override bool Hit(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            if (sharedMesh == null) return false;
            var toWorld = transform.localToWorldMatrix;
            var v = sharedMesh.vertices.Select(toWorld.MultiplyPoint3x4).ToArray(); var tri = sharedMesh.triangles;
            bool found = false;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a, n = Vector3.Cross(e1, e2);
                if (Vector3.Dot(n, ray.direction) >= 0f) continue;   // seen from behind
                var p = Vector3.Cross(ray.direction, e2); float det = Vector3.Dot(e1, p);
                var s = ray.origin - a; float u = Vector3.Dot(s, p) / det;
                var q = Vector3.Cross(s, e1); float w = Vector3.Dot(ray.direction, q) / det;
                float t = Vector3.Dot(e2, q) / det;
                if (u < 0f || w < 0f || u + w > 1f || t < 0f || t > maxDistance) continue;
                maxDistance = t; found = true;
                hit.distance = t; hit.point = ray.GetPoint(t); hit.normal = n.normalized;
            }
            return found;
        }
    }

    public static class Physics
    {
        /// <summary>Every hit of the ray on the enabled colliders of live, active objects on the layers of the mask.</summary>
        static IEnumerable<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask)
        {
            foreach (Collider c in Engine.Find(typeof(Collider)))
                if (c.enabled && (layerMask & (1 << c._go.layer)) != 0 && c.Hit(ray, maxDistance, out var h)) { h.collider = c; yield return h; }
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            var hits = Hits(ray, maxDistance, layerMask).OrderBy(h => h.distance).Take(1).ToArray();
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = -1) => Hits(ray, maxDistance, layerMask).ToArray();
    }
}
