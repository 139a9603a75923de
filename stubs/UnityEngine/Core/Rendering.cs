// Stand-in for the Unity engine: Camera, meshes, renderers, GL and UnityEngine.Rendering.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum StereoTargetEyeMask { None, Left, Right, Both }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.Find(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c._go.tag == "MainCamera");
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect => (float)pixelWidth / Mathf.Max(1, pixelHeight);
        public int pixelWidth => XR.XRSettings.enabled ? XR.XRSettings.eyeTextureWidth : Screen.width;    // with XR on, a camera draws the eye texture
        public int pixelHeight => XR.XRSettings.enabled ? XR.XRSettings.eyeTextureHeight : Screen.height;
        public int cullingMask { get; set; } = -1;
        public bool useOcclusionCulling { get; set; } = true;
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        Vector2 Half { get { float t = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f); return new Vector2(t * aspect, t); } }
        /// <summary>Perspective projection: x, y in pixels, z the distance along the view direction.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var l = Vector3.Scale(transform.InverseTransformPoint(p), transform.lossyScale); var h = Half;
            return new Vector3((l.x / (l.z * h.x) * 0.5f + 0.5f) * pixelWidth, (l.y / (l.z * h.y) * 0.5f + 0.5f) * pixelHeight, l.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var h = Half; float nx = p.x / pixelWidth * 2f - 1f, ny = p.y / pixelHeight * 2f - 1f;
            return transform.position + transform.rotation * new Vector3(nx * h.x * p.z, ny * h.y * p.z, p.z);
        }
        public Ray ScreenPointToRay(Vector3 p) { var near = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)); return new Ray(near, near - transform.position); }
    }

    public sealed class Mesh : Object
    {
        Vector3[] _v = new Vector3[0], _n = new Vector3[0]; Vector2[] _uv = new Vector2[0]; int[] _t = new int[0];
        public Bounds bounds { get; set; }
        public int vertexCount => _v.Length;
        public Vector3[] vertices { get => _v.ToArray(); set => _v = value?.ToArray() ?? new Vector3[0]; }
        public Vector3[] normals { get => _n.ToArray(); set => _n = value?.ToArray() ?? new Vector3[0]; }
        public Vector2[] uv { get => _uv.ToArray(); set => _uv = value?.ToArray() ?? new Vector2[0]; }
        public int[] triangles { get => _t.ToArray(); set => _t = value?.ToArray() ?? new int[0]; }
        public void Clear() { _v = _n = new Vector3[0]; _uv = new Vector2[0]; _t = new int[0]; bounds = default(Bounds); }
        public void RecalculateBounds()
        {
            if (_v.Length == 0) { bounds = default(Bounds); return; }
            var b = new Bounds(_v[0], Vector3.zero); foreach (var p in _v) b.Encapsulate(p); bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[_v.Length];
            for (int i = 0; i + 2 < _t.Length; i += 3) { var f = Vector3.Cross(_v[_t[i + 1]] - _v[_t[i]], _v[_t[i + 2]] - _v[_t[i]]); n[_t[i]] += f; n[_t[i + 1]] += f; n[_t[i + 2]] += f; }
            _n = n.Select(x => x.normalized).ToArray();
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh _mesh;
        public Mesh sharedMesh { get => _mesh; set => _mesh = value; }
        public Mesh mesh { get { if (_mesh == null) _mesh = new Mesh(); return _mesh; } set => _mesh = value; }
    }

    public class Renderer : Component
    {
        Material[] _mats = new Material[0];
        readonly HashSet<Material> _owned = new HashSet<Material>();
        MaterialPropertyBlock _block = new MaterialPropertyBlock();
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Material sharedMaterial { get => _mats.FirstOrDefault(); set { if (_mats.Length == 0) _mats = new Material[1]; _mats[0] = value; } }
        public Material[] sharedMaterials { get => _mats.ToArray(); set => _mats = value?.ToArray() ?? new Material[0]; }
        /// <summary>The renderer's own copy of its first material, made on first use, as the engine does.</summary>
        public Material material
        {
            get
            {
                if (_mats.Length == 0 || _mats[0] == null) sharedMaterial = new Material(Shader.Find("Standard"));
                if (!_owned.Contains(_mats[0])) { _mats[0] = new Material(_mats[0]) { name = _mats[0].name + " (Instance)" }; _owned.Add(_mats[0]); }
                return _mats[0];
            }
            set => sharedMaterial = value;
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(_block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) { _block = new MaterialPropertyBlock(); if (properties != null) _block.CopyFrom(properties); }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> _weights = new Dictionary<int, float>();
        public Mesh sharedMesh { get; set; }
        public float GetBlendShapeWeight(int index) => _weights.TryGetValue(index, out var w) ? w : 0f;
        public void SetBlendShapeWeight(int index, float value) => _weights[index] = value;
    }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
    public class LineRenderer : Renderer
    {
        Vector3[] _pts = new Vector3[2];
        public int positionCount { get => _pts.Length; set => Array.Resize(ref _pts, Math.Max(0, value)); }
        public float widthMultiplier { get; set; } = 1f;
        public void SetPosition(int index, Vector3 p) => _pts[index] = p;
        public Vector3 GetPosition(int index) => _pts[index];
    }
    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> _p = new Dictionary<string, object>();
        internal void CopyFrom(MaterialPropertyBlock o) { _p.Clear(); foreach (var kv in o._p) _p[kv.Key] = kv.Value; }
        public void SetColor(string n, Color v) => _p[n] = v;
        public void SetColor(int id, Color v) => _p[Shader.NameOf(id)] = v;
        public Color GetColor(string n) => _p.TryGetValue(n, out var v) ? (Color)v : default(Color);
        public bool isEmpty => _p.Count == 0;
    }
    public sealed class LensFlare : Behaviour { public float brightness { get; set; } = 1f; }

    public struct Keyframe { public float time, value; public Keyframe(float time, float value) { this.time = time; this.value = value; } }
    /// <summary>Curve through its keys with smooth (ease-in-out) segments.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0f; if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time) return Mathf.SmoothStep(keys[i - 1].value, keys[i].value, (t - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Length - 1].value;
        }
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
    }

    public static class RenderSettings { public static Material skybox { get; set; } }

    public static class GL
    {
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
        public static void IssuePluginEvent(int eventID) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
}
