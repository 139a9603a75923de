// Stand-in for the Unity engine: assets (textures, sprites, materials, shaders, audio clips, fonts) and Resources.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGB24, RGBA32, ARGB32 }
    public enum TextureWrapMode { Clamp }
    public enum FilterMode { Bilinear }

    internal static class Assets
    {
        /// <summary>The blank placeholder standing for a missing asset of the given type.</summary>
        internal static Object Blank(Type t, string name)
        {
            Object o;
            if (t == typeof(Texture) || t == typeof(Texture2D)) o = new Texture2D(2, 2);
            else if (t == typeof(Sprite)) o = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            else if (t == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else if (t == typeof(Shader)) o = Shader.Find("Standard");
            else if (t == typeof(AudioClip)) o = AudioClip.Create(name, 1, 1, 44100, false);
            else if (typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract) o = ScriptableObject.CreateInstance(t);
            else if (!t.IsAbstract && t != typeof(Object) && t.GetConstructor(Type.EmptyTypes) != null) o = (Object)Activator.CreateInstance(t);
            else return null;
            o.name = name; return o;
        }
    }

    public class Texture : Object
    {
        static long _ptr = 0x1000;
        internal IntPtr _native = (IntPtr)(_ptr += 16);
        internal int _w, _h;
        public int width => _w;
        public int height => _h;
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        /// <summary>A handle unique to this texture (or the one given to CreateExternalTexture); no GPU memory is behind it.</summary>
        public IntPtr GetNativeTexturePtr() => _native;
    }

    /// <summary>The size is real; pixels are kept when set; LoadImage reads the size from PNG/JPEG headers.</summary>
    public class Texture2D : Texture
    {
        Color32[] _pixels;
        public Texture2D(int width, int height) { _w = width; _h = height; }
        /// <summary>
        /// The format, mip chain and linear flag are dropped; only the size is kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height) { }
        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
            => new Texture2D(width, height, format, mipChain, linear) { _native = nativeTex };
        public void UpdateExternalTexture(IntPtr nativeTex) => _native = nativeTex;
        Color32[] Pixels => _pixels != null && _pixels.Length == _w * _h ? _pixels : (_pixels = new Color32[Math.Max(0, _w * _h)]);
        public Color32[] GetPixels32() => Pixels.ToArray();
        public void SetPixels32(Color32[] colors) { var p = Pixels; Array.Copy(colors, p, Math.Min(p.Length, colors.Length)); }
        /// <summary>
        /// Nothing is uploaded: pixels set here are read back directly by GetPixels32, with no GPU
        /// copy as in Unity.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        public bool Resize(int width, int height) { _w = width; _h = height; _pixels = null; return true; }
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') { _w = BE(data, 16, 4); _h = BE(data, 20, 4); }
            else if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2; bool found = false;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    int m = data[i + 1];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { _h = BE(data, i + 5, 2); _w = BE(data, i + 7, 2); found = true; break; }
                    i += 2 + BE(data, i + 2, 2);
                }
                if (!found) return false;
            }
            else return false;
            // No pixels are decoded, unlike Unity: the old pixels are dropped, so GetPixels32 then
            // returns zeroed colours at the size read from the header.
            _pixels = null;
            return true;
        }
        static int BE(byte[] d, int at, int n) { int v = 0; for (int k = 0; k < n; k++) v = v << 8 | d[at + k]; return v; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, float> _globalFloats = new Dictionary<string, float>();
        /// <summary>
        /// Any name yields a shader, created on first request and shared after that; Unity's
        /// Shader.Find returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { if (!_shaders.TryGetValue(name, out var s)) _shaders[name] = s = new Shader { name = name }; return s; }
        public static int globalMaximumLOD { get; set; }
        public static void SetGlobalFloat(string name, float value) => _globalFloats[name] = value;
        public static float GetGlobalFloat(string name) => _globalFloats.TryGetValue(name, out var v) ? v : 0f;
        /// <summary>
        /// The texture is dropped, unlike Unity, which keeps it as that global's value.
        /// </summary>
        public static void SetGlobalTexture(string name, Texture value) { }
    }

    /// <summary>A material keeps the floats and textures set on it (its main texture under "_MainTex").</summary>
    public class Material : Object
    {
        Dictionary<string, object> _properties = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; name = source.name; _properties = new Dictionary<string, object>(source._properties); }
        T Get<T>(string name) => _properties.TryGetValue(name, out var v) && v is T t ? t : default(T);
        public Texture mainTexture { set => _properties["_MainTex"] = value; }
        /// <summary>
        /// Texture offset and scale are not stored, here or in SetTextureOffset, unlike a Unity
        /// material.
        /// </summary>
        public Vector2 mainTextureOffset { set { } }
        public Vector2 mainTextureScale { set { } }
        public void SetFloat(string name, float value) => _properties[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void SetTexture(string name, Texture value) => _properties[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name);
        public void SetTextureOffset(string name, Vector2 value) { }
        internal override Object CloneAsset() { var m = (Material)base.CloneAsset(); m._properties = new Dictionary<string, object>(_properties); return m; }
    }


    public sealed class AudioClip : Object
    {
        /// <summary>
        /// Only the name is kept; the length, channels and frequency that a Unity clip would report
        /// are dropped.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name };
    }

    /// <summary>Resources: returns what the host registered under a path (Register, Prefab); the engine's asset folders do not exist here.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        static string Key(string path) => path.Replace('\\', '/').Trim('/');
        /// <summary>Host hook: makes 'asset' what Resources.Load(path) returns. A GameObject becomes a prefab asset: out of the scene, no lifecycle.</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject g && !g._asset) { g._transform.SetParent(null, false); g._asset = true; Engine.Refresh(g); }
            _assets[Key(path)] = asset;
        }
        /// <summary>Host hook: creates and registers a prefab asset at 'path' holding the given components (added without lifecycle; scene data filled).</summary>
        public static GameObject Prefab(string path, params Type[] components)
        {
            var g = new GameObject(path.Split('/').Last(), components.Where(t => typeof(Transform).IsAssignableFrom(t)).ToArray());
            g._asset = true; Engine.Refresh(g);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) g.AddComponent(t);
            _assets[Key(path)] = g;
            return g;
        }
        public static Object Load(string path) => _assets.TryGetValue(Key(path), out var a) && a ? a : null;
        public static Object Load(string path, Type systemTypeInstance) { var a = Load(path); return a != null && systemTypeInstance.IsInstanceOfType(a) ? a : null; }
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    }
}
