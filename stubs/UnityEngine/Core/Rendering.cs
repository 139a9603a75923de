// Stand-in for the Unity engine: Camera, meshes, renderers, GL and UnityEngine.Rendering.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum StereoTargetEyeMask { Left = 1, Both = 3 }

    /// <summary>A perspective camera with a 60° vertical field of view over the screen (or, with XR on, over the eye texture).</summary>
    public class Camera : Behaviour
    {
        const float FieldOfView = 60f;
        public static Camera main => Engine.Find(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c._go.tag == "MainCamera");
        public float nearClipPlane => 0.3f;
        public float farClipPlane => 1000f;
        public int cullingMask { get; set; } = -1;
        public bool useOcclusionCulling { get; set; }
        public StereoTargetEyeMask stereoTargetEye { get; set; }
        static int Width => XR.XRSettings.enabled ? XR.XRSettings.eyeTextureWidth : Screen.width;
        static int Height => XR.XRSettings.enabled ? XR.XRSettings.eyeTextureHeight : Screen.height;
        /// <summary>Half the view's width and height at one unit in front of the camera.</summary>
        static Vector2 HalfView { get { float h = Mathf.Tan(FieldOfView * Mathf.Deg2Rad / 2f); return new Vector2(h * Width / Mathf.Max(1, Height), h); } }
        /// <summary>x, y in pixels from the bottom left; z the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = Vector3.Scale(transform.InverseTransformPoint(p), transform.lossyScale); var half = HalfView;
            return new Vector3((v.x / (v.z * half.x) + 1f) / 2f * Width, (v.y / (v.z * half.y) + 1f) / 2f * Height, v.z);
        }
        public Ray ScreenPointToRay(Vector3 p)
        {
            var half = HalfView; float d = nearClipPlane;
            var onNearPlane = new Vector3((p.x / Width * 2f - 1f) * half.x * d, (p.y / Height * 2f - 1f) * half.y * d, d);
            return new Ray(transform.position + transform.rotation * onNearPlane, transform.rotation * onNearPlane);
        }
    }

    /// <summary>Vertices and triangles as set; nothing is drawn.</summary>
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0]; int[] _triangles = new int[0];
        public Vector3[] vertices { get => _vertices.ToArray(); set => _vertices = value?.ToArray() ?? new Vector3[0]; }
        public int[] triangles { get => _triangles.ToArray(); set => _triangles = value?.ToArray() ?? new int[0]; }
    }

    public sealed class MeshFilter : Component
    {
        Mesh _mesh;
        public Mesh mesh { get => _mesh ?? (_mesh = new Mesh()); set => _mesh = value; }
    }

    public class Renderer : Component
    {
        Material[] _materials = new Material[0];
        bool _ownsFirst;
        public bool enabled { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; }
        public Material sharedMaterial { get => _materials.FirstOrDefault(); set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; _ownsFirst = false; } }
        public Material[] sharedMaterials { get => _materials.ToArray(); set { _materials = value?.ToArray() ?? new Material[0]; _ownsFirst = false; } }
        /// <summary>This renderer's own copy of its first material, made on first use, so changes to it stay on this renderer.</summary>
        public Material material
        {
            get
            {
                var first = sharedMaterial ?? new Material(Shader.Find("Standard"));
                if (!_ownsFirst) { sharedMaterial = new Material(first); _ownsFirst = true; }
                return _materials[0];
            }
            set => sharedMaterial = value;
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public void SetBlendShapeWeight(int index, float value) { }
    }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
    /// <summary>A line between two points.</summary>
    public class LineRenderer : Renderer
    {
        readonly Vector3[] _points = new Vector3[2];
        public float widthMultiplier { get; set; }
        public void SetPosition(int index, Vector3 p) => _points[index] = p;
        public Vector3 GetPosition(int index) => _points[index];
    }
    /// <summary>Per-renderer colours; nothing draws them, so they are not kept.</summary>
    public sealed class MaterialPropertyBlock
    {
        public void SetColor(string name, Color value) { }
    }
    public sealed class LensFlare : Behaviour { public float brightness { get; set; } }

    /// <summary>A curve without keys (scene data would hold them): flat at 0.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public float Evaluate(float time) => 0f;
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
    /// <summary>The code imports this namespace and calls nothing in it.</summary>
    public enum GraphicsDeviceType { }
}
