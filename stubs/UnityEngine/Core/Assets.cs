// Stand-in for the Unity engine: assets (textures, sprites, materials, shaders, audio clips, fonts) and Resources.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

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
        public virtual int width { get => _w; set => _w = value; }
        public virtual int height { get => _h; set => _h = value; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        /// <summary>A handle unique to this texture (or the one given to CreateExternalTexture); no GPU memory is behind it.</summary>
        public IntPtr GetNativeTexturePtr() => _native;
    }

    /// <summary>Size and format are real; pixels are kept when set; LoadImage reads the size from PNG/JPEG headers and keeps the bytes.</summary>
    public class Texture2D : Texture
    {
        Color32[] _pixels;
        public byte[] ImageBytes { get; private set; }
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { _w = width; _h = height; format = textureFormat; }
        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
            => new Texture2D(width, height, format, mipChain, linear) { _native = nativeTex };
        public void UpdateExternalTexture(IntPtr nativeTex) => _native = nativeTex;
        Color32[] Pixels => _pixels != null && _pixels.Length == _w * _h ? _pixels : (_pixels = new Color32[Math.Max(0, _w * _h)]);
        public Color32[] GetPixels32() => Pixels.ToArray();
        public void SetPixels(Color[] colors) { var p = Pixels; for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = colors[i]; }
        public void SetPixels32(Color32[] colors) { var p = Pixels; Array.Copy(colors, p, Math.Min(p.Length, colors.Length)); }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        public bool Resize(int width, int height) { _w = width; _h = height; _pixels = null; return true; }
        public bool Resize(int width, int height, TextureFormat f, bool hasMipMap) { format = f; return Resize(width, height); }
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
            ImageBytes = data; _pixels = null; format = TextureFormat.RGBA32;
            return true;
        }
        static int BE(byte[] d, int at, int n) { int v = 0; for (int k = 0; k < n; k++) v = v << 8 | d[at + k]; return v; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        static readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        static readonly Dictionary<string, object> _globals = new Dictionary<string, object>();
        public static Shader Find(string name) { if (!_shaders.TryGetValue(name, out var s)) _shaders[name] = s = new Shader { name = name }; return s; }
        public static int PropertyToID(string name) { if (!_ids.TryGetValue(name, out var id)) { _ids[name] = id = _ids.Count + 1; _names[id] = name; } return id; }
        internal static string NameOf(int id) => _names.TryGetValue(id, out var n) ? n : "#" + id;
        public static int globalMaximumLOD { get; set; } = int.MaxValue;
        public static void SetGlobalFloat(string n, float v) => _globals[n] = v;
        public static float GetGlobalFloat(string n) => _globals.TryGetValue(n, out var v) && v is float f ? f : 0f;
        public static void SetGlobalTexture(string n, Texture v) => _globals[n] = v;
        public static Texture GetGlobalTexture(string n) => _globals.TryGetValue(n, out var v) ? v as Texture : null;
    }

    /// <summary>A material keeps the properties set on it.</summary>
    public class Material : Object
    {
        Dictionary<string, object> _props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; name = source.name; _props = new Dictionary<string, object>(source._props); }
        T Get<T>(string n) => _props.TryGetValue(n, out var v) && v is T t ? t : default(T);
        public Color color { get => _props.ContainsKey("_Color") ? Get<Color>("_Color") : Color.white; set => _props["_Color"] = value; }
        public Texture mainTexture { get => Get<Texture>("_MainTex"); set => _props["_MainTex"] = value; }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => _props.ContainsKey("_MainTex_ST_s") ? Get<Vector2>("_MainTex_ST_s") : Vector2.one; set => _props["_MainTex_ST_s"] = value; }
        public void SetFloat(string n, float v) => _props[n] = v;
        public void SetFloat(int id, float v) => SetFloat(Shader.NameOf(id), v);
        public float GetFloat(string n) => Get<float>(n);
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void SetColor(string n, Color v) => _props[n] = v;
        public void SetColor(int id, Color v) => SetColor(Shader.NameOf(id), v);
        public Color GetColor(string n) => Get<Color>(n);
        public void SetTexture(string n, Texture v) => _props[n] = v;
        public void SetTexture(int id, Texture v) => SetTexture(Shader.NameOf(id), v);
        public Texture GetTexture(string n) => Get<Texture>(n);
        public Texture GetTexture(int id) => GetTexture(Shader.NameOf(id));
        public void SetTextureOffset(string n, Vector2 v) => _props[n + "_ST_o"] = v;
        public Vector2 GetTextureOffset(string n) => Get<Vector2>(n + "_ST_o");
        internal override Object CloneAsset() { var m = (Material)base.CloneAsset(); m._props = new Dictionary<string, object>(_props); return m; }
    }

    public sealed class Font : Object { }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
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
        public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Start(new AsyncOperation(), 1, null);
    }
}
