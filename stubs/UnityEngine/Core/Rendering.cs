// Stand-in for the Unity engine: Camera, meshes, renderers, lights, GL and UnityEngine.Rendering.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum StereoTargetEyeMask { None, Left, Right, Both }
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public enum LineAlignment { View, Local, TransformZ = 1 }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public enum SkinQuality { Auto, Bone1, Bone2, Bone4 = 4 }

    public class Camera : Behaviour
    {
        public enum StereoscopicEye { Left, Right }
        public enum MonoOrStereoscopicEye { Left, Right, Mono }
        public static Camera main => Engine.Find(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c._go.tag == "MainCamera");
        public static Camera current => main;
        public static Camera[] allCameras => Engine.Find(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled).ToArray();
        public static int allCamerasCount => allCameras.Length;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        float? _aspect;
        public float aspect { get => _aspect ?? (float)pixelWidth / Mathf.Max(1, pixelHeight); set => _aspect = value; }
        public void ResetAspect() => _aspect = null;
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        public int pixelWidth => targetTexture != null ? targetTexture.width : (int)pixelRect.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : (int)pixelRect.height;
        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        public bool stereoEnabled => XR.XRSettings.enabled && stereoTargetEye != StereoTargetEyeMask.None;
        public float stereoSeparation { get; set; } = 0.022f;
        public float stereoConvergence { get; set; } = 10f;
        public MonoOrStereoscopicEye stereoActiveEye => MonoOrStereoscopicEye.Mono;
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        public Matrix4x4 projectionMatrix
        {
            get => orthographic ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane) : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            set { }
        }
        public Matrix4x4 GetStereoViewMatrix(StereoscopicEye eye) => worldToCameraMatrix;
        public Matrix4x4 GetStereoProjectionMatrix(StereoscopicEye eye) => projectionMatrix;
        public void ResetProjectionMatrix() { }
        public void ResetWorldToCameraMatrix() { }
        public void Render() { }
        public void CopyFrom(Camera other) { fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; depth = other.depth; orthographic = other.orthographic; orthographicSize = other.orthographicSize; }
        Vector2 Half => orthographic ? new Vector2(orthographicSize * aspect, orthographicSize) : new Vector2(Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * aspect, Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f));
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var l = transform.InverseTransformPoint(p); var h = Half;
            var s = Vector3.Scale(l, transform.lossyScale);
            var d = s.z; var n = orthographic ? new Vector2(s.x / h.x, s.y / h.y) : new Vector2(s.x / (d * h.x), s.y / (d * h.y));
            return new Vector3(n.x * 0.5f + 0.5f, n.y * 0.5f + 0.5f, d);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var h = Half; var n = new Vector2(v.x * 2f - 1f, v.y * 2f - 1f);
            var local = orthographic ? new Vector3(n.x * h.x, n.y * h.y, v.z) : new Vector3(n.x * h.x * v.z, n.y * h.y * v.z, v.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
        public Vector3 ViewportToScreenPoint(Vector3 v) { var r = pixelRect; return new Vector3(r.x + v.x * pixelWidth, r.y + v.y * pixelHeight, v.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { var r = pixelRect; return new Vector3((p.x - r.x) / Mathf.Max(1, pixelWidth), (p.y - r.y) / Mathf.Max(1, pixelHeight), p.z); }
        public Ray ViewportPointToRay(Vector3 v)
        {
            var near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(near, orthographic ? transform.forward : near - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
        public static int GetAllCameras(Camera[] cameras) { var a = allCameras; Array.Copy(a, cameras, Math.Min(a.Length, cameras.Length)); return Math.Min(a.Length, cameras.Length); }
    }

    public sealed class Mesh : Object
    {
        Vector3[] _v = new Vector3[0], _n = new Vector3[0]; Vector2[] _uv = new Vector2[0], _uv2 = new Vector2[0]; Color[] _c = new Color[0]; Vector4[] _t = new Vector4[0];
        int[][] _sub = { new int[0] };
        public Mesh() { }
        public bool isReadable => true;
        public Rendering.IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public int vertexCount => _v.Length;
        public int subMeshCount { get => _sub.Length; set { Array.Resize(ref _sub, Math.Max(1, value)); for (int i = 0; i < _sub.Length; i++) if (_sub[i] == null) _sub[i] = new int[0]; } }
        public Vector3[] vertices { get => _v.ToArray(); set => _v = value?.ToArray() ?? new Vector3[0]; }
        public Vector3[] normals { get => _n.ToArray(); set => _n = value?.ToArray() ?? new Vector3[0]; }
        public Vector4[] tangents { get => _t.ToArray(); set => _t = value?.ToArray() ?? new Vector4[0]; }
        public Vector2[] uv { get => _uv.ToArray(); set => _uv = value?.ToArray() ?? new Vector2[0]; }
        public Vector2[] uv2 { get => _uv2.ToArray(); set => _uv2 = value?.ToArray() ?? new Vector2[0]; }
        public Color[] colors { get => _c.ToArray(); set => _c = value?.ToArray() ?? new Color[0]; }
        public Color32[] colors32 { get => _c.Select(c => (Color32)c).ToArray(); set => _c = value?.Select(c => (Color)c).ToArray() ?? new Color[0]; }
        public int[] triangles { get => _sub.SelectMany(s => s).ToArray(); set { _sub = new[] { value?.ToArray() ?? new int[0] }; } }
        public int[] GetTriangles(int submesh) => _sub[submesh].ToArray();
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public void SetTriangles(int[] t, int submesh, bool calculateBounds = true) { if (submesh >= _sub.Length) subMeshCount = submesh + 1; _sub[submesh] = t.ToArray(); if (calculateBounds) RecalculateBounds(); }
        public void SetTriangles(List<int> t, int submesh, bool calculateBounds = true) => SetTriangles(t.ToArray(), submesh, calculateBounds);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true) => SetTriangles(indices, submesh, calculateBounds);
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void GetVertices(List<Vector3> v) { v.Clear(); v.AddRange(_v); }
        public void SetNormals(List<Vector3> v) => normals = v.ToArray();
        public void SetColors(List<Color> v) => colors = v.ToArray();
        public void SetColors(List<Color32> v) => colors32 = v.ToArray();
        public void SetUVs(int channel, List<Vector2> v) { if (channel == 0) uv = v.ToArray(); else uv2 = v.ToArray(); }
        public void SetTangents(List<Vector4> v) => tangents = v.ToArray();
        public void Clear(bool keepVertexLayout = true) { _v = _n = new Vector3[0]; _uv = _uv2 = new Vector2[0]; _c = new Color[0]; _t = new Vector4[0]; _sub = new[] { new int[0] }; bounds = default(Bounds); }
        public void RecalculateBounds()
        {
            if (_v.Length == 0) { bounds = default(Bounds); return; }
            var b = new Bounds(_v[0], Vector3.zero); foreach (var p in _v) b.Encapsulate(p); bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[_v.Length]; var t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3) { var f = Vector3.Cross(_v[t[i + 1]] - _v[t[i]], _v[t[i + 2]] - _v[t[i]]); n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f; }
            _n = n.Select(x => x.normalized).ToArray();
        }
        public void RecalculateTangents() => _t = new Vector4[_v.Length];
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Optimize() { }
        internal override Object CloneAsset() { var m = (Mesh)base.CloneAsset(); m._sub = _sub.Select(s => s.ToArray()).ToArray(); return m; }
        internal static Mesh Primitive(PrimitiveType type)
        {
            var m = new Mesh { name = type.ToString() };
            if (type == PrimitiveType.Quad || type == PrimitiveType.Plane)
            {
                float s = type == PrimitiveType.Plane ? 5f : 0.5f;
                m.vertices = type == PrimitiveType.Plane ? new[] { new Vector3(-s, 0, -s), new Vector3(s, 0, -s), new Vector3(-s, 0, s), new Vector3(s, 0, s) }
                                                        : new[] { new Vector3(-s, -s, 0), new Vector3(s, -s, 0), new Vector3(-s, s, 0), new Vector3(s, s, 0) };
                m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
                m.triangles = type == PrimitiveType.Plane ? new[] { 0, 2, 1, 2, 3, 1 } : new[] { 0, 3, 1, 3, 0, 2 };
            }
            else
            {
                var v = new List<Vector3>(); for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
                m.vertices = v.ToArray();
                m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            }
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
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
        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && _go.activeInHierarchy;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int lightmapIndex { get; set; } = -1;
        public Bounds bounds { get { var mf = GetComponent<MeshFilter>(); var b = mf?.sharedMesh?.bounds ?? new Bounds(Vector3.zero, Vector3.zero); return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale)); } }
        public Material sharedMaterial { get => _mats.FirstOrDefault(); set { if (_mats.Length == 0) _mats = new Material[1]; _mats[0] = value; } }
        public Material[] sharedMaterials { get => _mats.ToArray(); set => _mats = value?.ToArray() ?? new Material[0]; }
        public Material material
        {
            get { if (_mats.Length == 0 || _mats[0] == null) sharedMaterial = new Material(Shader.Find("Standard")); else if (!_owned.Contains(_mats[0])) { _mats[0] = new Material(_mats[0]) { name = _mats[0].name + " (Instance)" }; _owned.Add(_mats[0]); } return _mats[0]; }
            set => sharedMaterial = value;
        }
        readonly HashSet<Material> _owned = new HashSet<Material>();
        public Material[] materials
        {
            get { for (int i = 0; i < _mats.Length; i++) if (_mats[i] != null && !_owned.Contains(_mats[i])) { _mats[i] = new Material(_mats[i]) { name = _mats[i].name + " (Instance)" }; _owned.Add(_mats[i]); } return _mats.ToArray(); }
            set => sharedMaterials = value;
        }
        public void GetPropertyBlock(MaterialPropertyBlock b) { }
        public void SetPropertyBlock(MaterialPropertyBlock b) { }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public SkinQuality quality { get; set; }
        public bool updateWhenOffscreen { get; set; }
        readonly Dictionary<int, float> _weights = new Dictionary<int, float>();
        public float GetBlendShapeWeight(int index) => _weights.TryGetValue(index, out var w) ? w : 0f;
        public void SetBlendShapeWeight(int index, float value) => _weights[index] = value;
        public void BakeMesh(Mesh mesh) { if (sharedMesh != null) { mesh.vertices = sharedMesh.vertices; mesh.triangles = sharedMesh.triangles; } }
    }
    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> _p = new Dictionary<string, object>();
        public void SetFloat(string n, float v) => _p[n] = v;
        public void SetColor(string n, Color v) => _p[n] = v;
        public void SetTexture(string n, Texture v) => _p[n] = v;
        public void SetVector(string n, Vector4 v) => _p[n] = v;
        public float GetFloat(string n) => _p.TryGetValue(n, out var v) ? (float)v : 0f;
        public void Clear() => _p.Clear();
        public bool isEmpty => _p.Count == 0;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] _pts = new Vector3[2];
        public int positionCount { get => _pts.Length; set => Array.Resize(ref _pts, Math.Max(0, value)); }
        public int numPositions { get => positionCount; set => positionCount = value; }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve();
        public Gradient colorGradient { get; set; } = new Gradient();
        public void SetPosition(int index, Vector3 p) => _pts[index] = p;
        public Vector3 GetPosition(int index) => _pts[index];
        public void SetPositions(Vector3[] p) { positionCount = p.Length; Array.Copy(p, _pts, p.Length); }
        public int GetPositions(Vector3[] p) { int n = Math.Min(p.Length, _pts.Length); Array.Copy(_pts, p, n); return n; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public void SetVertexCount(int count) => positionCount = count;
    }
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }
    public sealed class LensFlare : Behaviour { public float brightness { get; set; } = 1f; public Color color { get; set; } = Color.white; public float fadeSpeed { get; set; } = 3f; public Flare flare { get; set; } }
    public sealed class Flare : Object { }
    public class TrailRenderer : Renderer { public float time { get; set; } = 5f; public float startWidth { get; set; } = 1f; public float endWidth { get; set; } = 1f; public bool emitting { get; set; } = true; public void Clear() { } }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
        public LightRenderMode renderMode { get; set; }
        public Texture cookie { get; set; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) { colorKeys = c; alphaKeys = a; }
        public Color Evaluate(float t)
        {
            Color c = Key(colorKeys.Select(k => (k.time, (Vector4)k.color)).ToArray(), t); c.a = Key(alphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0, 0, 0))).ToArray(), t).x; return c;
        }
        static Vector4 Key((float t, Vector4 v)[] k, float t)
        {
            if (k.Length == 0) return Vector4.one; if (t <= k[0].t) return k[0].v;
            for (int i = 1; i < k.Length; i++) if (t <= k[i].t) return Vector4.Lerp(k[i - 1].v, k[i].v, (t - k[i - 1].t) / Mathf.Max(1e-6f, k[i].t - k[i - 1].t));
            return k[k.Length - 1].v;
        }
    }
    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }
    public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float a, float t) { alpha = a; time = t; } }
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public int length => keys.Length;
        public Keyframe this[int i] => keys[i];
        public WrapMode preWrapMode { get; set; }
        public WrapMode postWrapMode { get; set; }
        public int AddKey(float time, float value) { keys = keys.Append(new Keyframe(time, value)).OrderBy(k => k.time).ToArray(); return Array.FindIndex(keys, k => k.time == time); }
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0f; if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time) { var a = keys[i - 1]; var b = keys[i]; float dt = b.time - a.time, s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
                    return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent; }
            return keys[keys.Length - 1].value;
        }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) { float s = (v1 - v0) / (t1 - t0); return new AnimationCurve(new Keyframe(t0, v0, 0, s), new Keyframe(t1, v1, s, 0)); }
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public static AnimationCurve Constant(float t0, float t1, float v) => new AnimationCurve(new Keyframe(t0, v), new Keyframe(t1, v));
    }

    public static class GL
    {
        public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1, LINE_STRIP = 2;
        public static bool sRGBWrite { get; set; }
        public static bool invertCulling { get; set; }
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
        public static void IssuePluginEvent(int eventID) { }
        public static void Flush() { }
        public static void InvalidateState() { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadIdentity() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Vertex(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void Color(Color c) { }
        public static void Viewport(Rect r) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
        public static void Blit(Texture source, Material mat, int pass = -1) { }
        public static void CopyTexture(Texture src, Texture dst) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        public static Rendering.GraphicsTier activeTier { get; set; }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
        public static int pixelLightCount { get; set; } = 4;
        public static float lodBias { get; set; } = 1f;
        public static int maximumLODLevel { get; set; }
        public static float shadowDistance { get; set; } = 150f;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int masterTextureLimit { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
        public static ColorSpace activeColorSpace => ColorSpace.Linear;
        public static string[] names => new[] { "Low", "Medium", "High" };
        static int _level = 2;
        public static int GetQualityLevel() => _level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => _level = index;
    }
    public enum ShadowQuality { Disable, HardOnly, All }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
    public enum ColorSpace { Uninitialized = -1, Gamma, Linear }
    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f);
        public static Color ambientSkyColor { get; set; } = ambientLight;
        public static float ambientIntensity { get; set; } = 1f;
        public static Rendering.AmbientMode ambientMode { get; set; }
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static Light sun { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum GraphicsTier { Tier1, Tier2, Tier3 }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum CullMode { Off, Front, Back }
    public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer, BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha, BeforeImageEffects, AfterImageEffects, AfterEverything }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
    public class CommandBuffer : IDisposable
    {
        public string name { get; set; }
        public void IssuePluginEvent(IntPtr callback, int eventID) { }
        public void Blit(Texture source, RenderTexture dest) { }
        public void Clear() { }
        public void Release() { }
        public void Dispose() { }
    }
    public static class GraphicsSettings { public static RenderPipelineAsset renderPipelineAsset { get; set; } }
    public class RenderPipelineAsset : ScriptableObject { }
}
