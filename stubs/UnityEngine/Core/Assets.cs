// Stand-in for the Unity engine: assets (textures, sprites, materials, shaders, meshes, audio clips, fonts) and Resources.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, YUY2 = 21, ETC_RGB4 = 34, ETC2_RGBA8 = 47, ASTC_RGBA_4x4 = 54, R8 = 63 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum SpriteMeshType { FullRect, Tight }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RFloat = 14, R8 = 16, BGRA32 = 20 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    internal static class Assets
    {
        internal static Object Blank(Type t, string name)
        {
            Object o;
            if (t == typeof(Texture) || t == typeof(Texture2D)) o = new Texture2D(2, 2);
            else if (t == typeof(Sprite)) o = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            else if (t == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else if (t == typeof(Shader)) o = Shader.Find("Standard");
            else if (t == typeof(AudioClip)) o = AudioClip.Create(name, 1, 1, 44100, false);
            else if (t == typeof(RenderTexture)) o = new RenderTexture(2, 2, 0);
            else if (typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract) o = ScriptableObject.CreateInstance(t);
            else if (!t.IsAbstract && t != typeof(Object) && t.GetConstructor(Type.EmptyTypes) != null) o = (Object)Activator.CreateInstance(t);
            else return null;
            o.name = name; return o;
        }
    }

    public class Texture : Object
    {
        static int _ptr = 0x1000;
        internal IntPtr _native = (IntPtr)(_ptr += 16);
        internal int _w, _h;
        public virtual int width { get => _w; set => _w = value; }
        public virtual int height { get => _h; set => _h = value; }
        public TextureWrapMode wrapMode { get; set; }
        public TextureWrapMode wrapModeU { get => wrapMode; set => wrapMode = value; }
        public TextureWrapMode wrapModeV { get => wrapMode; set => wrapMode = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public int mipmapCount => 1;
        public Rendering.TextureDimension dimension => Rendering.TextureDimension.Tex2D;
        public Vector2 texelSize => new Vector2(1f / Mathf.Max(1, _w), 1f / Mathf.Max(1, _h));
        public IntPtr GetNativeTexturePtr() => _native;
        public uint updateCount { get; internal set; }
        public void IncrementUpdateCount() => updateCount++;
    }

    public class Texture2D : Texture
    {
        Color32[] _pixels;
        byte[] _encoded;
        public TextureFormat format { get; private set; }
        public bool isReadable => true;
        public bool alphaIsTransparency { get; set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { _w = width; _h = height; format = textureFormat; }
        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
            => new Texture2D(width, height, format, mipChain, linear) { _native = nativeTex };
        public void UpdateExternalTexture(IntPtr nativeTex) { _native = nativeTex; updateCount++; }
        public static Texture2D whiteTexture => Filled(Color.white);
        public static Texture2D blackTexture => Filled(Color.black);
        public static Texture2D normalTexture => Filled(new Color(0.5f, 0.5f, 1f));
        static Texture2D Filled(Color c) { var t = new Texture2D(4, 4); t.SetPixels(Enumerable.Repeat(c, 16).ToArray()); return t; }
        Color32[] Pixels => _pixels != null && _pixels.Length == _w * _h ? _pixels : (_pixels = new Color32[_w * _h]);
        public Color GetPixel(int x, int y) => Pixels[Mathf.Clamp(y, 0, _h - 1) * _w + Mathf.Clamp(x, 0, _w - 1)];
        public Color GetPixelBilinear(float u, float v) => GetPixel((int)(u * _w), (int)(v * _h));
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < _w && y < _h) Pixels[y * _w + x] = c; }
        public Color[] GetPixels() => Pixels.Select(p => (Color)p).ToArray();
        public Color32[] GetPixels32() => Pixels.ToArray();
        public void SetPixels(Color[] colors) { var p = Pixels; for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = colors[i]; }
        public void SetPixels32(Color32[] colors) { var p = Pixels; Array.Copy(colors, p, Math.Min(p.Length, colors.Length)); }
        public void Apply() => updateCount++;
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) => updateCount++;
        public bool Resize(int width, int height) { _w = width; _h = height; _pixels = null; return true; }
        public bool Resize(int width, int height, TextureFormat f, bool hasMipMap) { format = f; return Resize(width, height); }
        public void LoadRawTextureData(byte[] data) { var p = Pixels; for (int i = 0; i < p.Length && i * 4 + 3 < data.Length; i++) p[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]); }
        public void LoadRawTextureData(IntPtr data, int size) { }
        public byte[] GetRawTextureData() => Pixels.SelectMany(c => new[] { c.r, c.g, c.b, c.a }).ToArray();
        /// <summary>Reads the size from a PNG or JPEG header and keeps the bytes; pixels are not decoded.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') { _w = BE(data, 16, 4); _h = BE(data, 20, 4); }
            else if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2; bool found = false;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    int m = data[i + 1], len = BE(data, i + 2, 2);
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { _h = BE(data, i + 5, 2); _w = BE(data, i + 7, 2); found = true; break; }
                    i += 2 + len;
                }
                if (!found) return false;
            }
            else { _w = _h = 8; _encoded = data; _pixels = null; return false; }
            _encoded = data; _pixels = null; format = TextureFormat.RGBA32; updateCount++;
            return true;
        }
        static int BE(byte[] d, int at, int n) { int v = 0; for (int k = 0; k < n; k++) v = v << 8 | d[at + k]; return v; }
        public byte[] EncodeToPNG() => _encoded != null && _encoded[0] == 0x89 ? _encoded : Png.Encode(_w, _h, Pixels);
        public byte[] EncodeToJPG(int quality = 75) => _encoded ?? EncodeToPNG();
        internal override Object CloneAsset() { var t = (Texture2D)base.CloneAsset(); t._pixels = _pixels?.ToArray(); t._native = (IntPtr)(t._native.ToInt64() + 8); return t; }
    }

    internal static class Png
    {
        internal static byte[] Encode(int w, int h, Color32[] px)
        {
            var raw = new System.IO.MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(raw, System.IO.Compression.CompressionLevel.Fastest, true))
                for (int y = h - 1; y >= 0; y--) { z.WriteByte(0); for (int x = 0; x < w; x++) { var c = px[y * w + x]; z.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4); } }
            var o = new System.IO.MemoryStream();
            o.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            Chunk(o, "IHDR", new[] { (byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w, (byte)(h >> 24), (byte)(h >> 16), (byte)(h >> 8), (byte)h, (byte)8, (byte)6, (byte)0, (byte)0, (byte)0 });
            Chunk(o, "IDAT", raw.ToArray()); Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }
        static void Chunk(System.IO.Stream o, string type, byte[] data)
        {
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF; foreach (var b in body) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
            crc ^= 0xFFFFFFFF;
            void U32(uint v) { o.WriteByte((byte)(v >> 24)); o.WriteByte((byte)(v >> 16)); o.WriteByte((byte)(v >> 8)); o.WriteByte((byte)v); }
            U32((uint)data.Length); o.Write(body, 0, body.Length); U32(crc);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { _w = width; _h = height; this.depth = depth; this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite rw) : this(width, height, depth, format) { }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public static RenderTexture active { get; set; }
        public bool Create() => created = true;
        bool created;
        public bool IsCreated() => created;
        public void Release() => created = false;
        public void DiscardContents() { }
        public static RenderTexture GetTemporary(int w, int h, int depth = 0, RenderTextureFormat f = RenderTextureFormat.Default) => new RenderTexture(w, h, depth, f);
        public static void ReleaseTemporary(RenderTexture t) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 textureRectOffset => Vector2.zero;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        public bool packed => false;
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit, 0), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f));
        public Texture2D associatedAlphaSplitTexture => null;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default(Vector4))
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture != null ? texture.name : "" };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
            => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border);
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        internal static readonly Dictionary<int, string> Names = new Dictionary<int, string>();
        static readonly Dictionary<string, object> _globals = new Dictionary<string, object>();
        public static Shader Find(string name) { if (!_shaders.TryGetValue(name, out var s)) _shaders[name] = s = new Shader { name = name }; return s; }
        public static int PropertyToID(string name) { if (!_ids.TryGetValue(name, out var id)) { _ids[name] = id = _ids.Count + 1; Names[id] = name; } return id; }
        internal static string NameOf(int id) => Names.TryGetValue(id, out var n) ? n : "#" + id;
        public bool isSupported => true;
        public int maximumLOD { get; set; } = -1;
        public int renderQueue => 2000;
        public static int globalMaximumLOD { get; set; } = int.MaxValue;
        static T G<T>(string n) => _globals.TryGetValue(n, out var v) && v is T t ? t : default(T);
        public static void SetGlobalFloat(string n, float v) => _globals[n] = v;
        public static void SetGlobalFloat(int id, float v) => _globals[NameOf(id)] = v;
        public static float GetGlobalFloat(string n) => G<float>(n);
        public static float GetGlobalFloat(int id) => G<float>(NameOf(id));
        public static void SetGlobalInt(string n, int v) => _globals[n] = (float)v;
        public static int GetGlobalInt(string n) => (int)G<float>(n);
        public static void SetGlobalColor(string n, Color v) => _globals[n] = v;
        public static Color GetGlobalColor(string n) => G<Color>(n);
        public static void SetGlobalVector(string n, Vector4 v) => _globals[n] = v;
        public static Vector4 GetGlobalVector(string n) => G<Vector4>(n);
        public static void SetGlobalMatrix(string n, Matrix4x4 v) => _globals[n] = v;
        public static void SetGlobalTexture(string n, Texture v) => _globals[n] = v;
        public static void SetGlobalTexture(int id, Texture v) => _globals[NameOf(id)] = v;
        public static Texture GetGlobalTexture(string n) => G<Texture>(n);
        public static void EnableKeyword(string k) => _globals["kw:" + k] = true;
        public static void DisableKeyword(string k) => _globals.Remove("kw:" + k);
        public static bool IsKeywordEnabled(string k) => _globals.ContainsKey("kw:" + k);
        public static void WarmupAllShaders() { }
    }

    public class Material : Object
    {
        Dictionary<string, object> _props = new Dictionary<string, object>();
        HashSet<string> _keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public string[] shaderKeywords { get => _keywords.ToArray(); set => _keywords = new HashSet<string>(value ?? new string[0]); }
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; name = source.name; CopyPropertiesFromMaterial(source); }
        public Material(string contents) : this(Shader.Find(contents)) { }
        public void CopyPropertiesFromMaterial(Material m) { _props = new Dictionary<string, object>(m._props); _keywords = new HashSet<string>(m._keywords); }
        T Get<T>(string n) => _props.TryGetValue(n, out var v) && v is T t ? t : default(T);
        public bool HasProperty(string n) => _props.ContainsKey(n);
        public bool HasProperty(int id) => HasProperty(Shader.NameOf(id));
        public Color color { get => _props.ContainsKey("_Color") ? Get<Color>("_Color") : Color.white; set => _props["_Color"] = value; }
        public Texture mainTexture { get => Get<Texture>("_MainTex"); set => _props["_MainTex"] = value; }
        public Vector2 mainTextureOffset { get => Get<Vector2>("_MainTex_ST_o"); set => _props["_MainTex_ST_o"] = value; }
        public Vector2 mainTextureScale { get => _props.ContainsKey("_MainTex_ST_s") ? Get<Vector2>("_MainTex_ST_s") : Vector2.one; set => _props["_MainTex_ST_s"] = value; }
        public void SetFloat(string n, float v) => _props[n] = v;
        public void SetFloat(int id, float v) => SetFloat(Shader.NameOf(id), v);
        public float GetFloat(string n) => Get<float>(n);
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void SetInt(string n, int v) => _props[n] = (float)v;
        public void SetInt(int id, int v) => SetInt(Shader.NameOf(id), v);
        public int GetInt(string n) => (int)Get<float>(n);
        public int GetInt(int id) => GetInt(Shader.NameOf(id));
        public void SetColor(string n, Color v) => _props[n] = v;
        public void SetColor(int id, Color v) => SetColor(Shader.NameOf(id), v);
        public Color GetColor(string n) => Get<Color>(n);
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));
        public void SetVector(string n, Vector4 v) => _props[n] = v;
        public void SetVector(int id, Vector4 v) => SetVector(Shader.NameOf(id), v);
        public Vector4 GetVector(string n) => Get<Vector4>(n);
        public Vector4 GetVector(int id) => GetVector(Shader.NameOf(id));
        public void SetMatrix(string n, Matrix4x4 v) => _props[n] = v;
        public Matrix4x4 GetMatrix(string n) => Get<Matrix4x4>(n);
        public void SetTexture(string n, Texture v) => _props[n] = v;
        public void SetTexture(int id, Texture v) => SetTexture(Shader.NameOf(id), v);
        public Texture GetTexture(string n) => Get<Texture>(n);
        public Texture GetTexture(int id) => GetTexture(Shader.NameOf(id));
        public void SetTextureOffset(string n, Vector2 v) => _props[n + "_ST_o"] = v;
        public void SetTextureScale(string n, Vector2 v) => _props[n + "_ST_s"] = v;
        public Vector2 GetTextureOffset(string n) => Get<Vector2>(n + "_ST_o");
        public Vector2 GetTextureScale(string n) => _props.ContainsKey(n + "_ST_s") ? Get<Vector2>(n + "_ST_s") : Vector2.one;
        public void SetFloatArray(string n, float[] v) => _props[n] = v.ToArray();
        public void SetOverrideTag(string tag, string val) => _props["tag:" + tag] = val;
        public string GetTag(string tag, bool searchFallbacks, string def = "") => _props.TryGetValue("tag:" + tag, out var v) ? (string)v : def;
        public void EnableKeyword(string k) => _keywords.Add(k);
        public void DisableKeyword(string k) => _keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => _keywords.Contains(k);
        public void SetPass(int pass) { }
        public int passCount => 1;
        internal override Object CloneAsset() { var m = (Material)base.CloneAsset(); m._props = new Dictionary<string, object>(_props); m._keywords = new HashSet<string>(_keywords); return m; }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public string[] fontNames { get; set; } = new string[0];
        public bool dynamic => true;
        public int fontSize => 0;
        public int lineHeight => 16;
        public static event Action<Font> textureRebuilt;
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname);
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font(fontnames.FirstOrDefault() ?? "");
        public static string[] GetOSInstalledFontNames() => new[] { "Arial" };
        public bool HasCharacter(char c) => true;
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(byte[] bytes, string name) { _bytes = bytes; this.name = name; }
        public string text => System.Text.Encoding.UTF8.GetString(_bytes);
        public byte[] bytes => _bytes;
        public override string ToString() => text;
    }

    public sealed class AudioClip : Object
    {
        float[] _data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public bool loadInBackground => false;
        public bool preloadAudioData => true;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[Math.Max(0, lengthSamples * channels)] };
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback = null)
            => Create(name, lengthSamples, channels, frequency, stream);
        public bool GetData(float[] data, int offsetSamples) { for (int i = 0; i < data.Length && _data.Length > 0; i++) data[i] = _data[(offsetSamples * channels + i) % _data.Length]; return true; }
        public bool SetData(float[] data, int offsetSamples) { for (int i = 0; i < data.Length && _data.Length > 0; i++) _data[(offsetSamples * channels + i) % _data.Length] = data[i]; return true; }
    }

    public class ResourceRequest : AsyncOperation { internal Object _asset; public Object asset => _asset; }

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
        public static void Unregister(string path) => _assets.Remove(Key(path));
        public static Object Load(string path) => _assets.TryGetValue(Key(path), out var a) && a ? a : null;
        public static Object Load(string path, Type systemTypeInstance) { var a = Load(path); return a != null && systemTypeInstance.IsInstanceOfType(a) ? a : null; }
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type t) { var k = Key(path); return _assets.Where(kv => (k == "" || kv.Key == k || kv.Key.StartsWith(k + "/")) && kv.Value && t.IsInstanceOfType(kv.Value)).Select(kv => kv.Value).ToArray(); }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type) { var r = new ResourceRequest(); return AsyncOperation.Start(r, 1, () => r._asset = Load(path, type)); }
        public static void UnloadAsset(Object asset) { }
        public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Start(new AsyncOperation(), 1, null);
        public static T GetBuiltinResource<T>(string path) where T : Object => (T)Assets.Blank(typeof(T), path);
        public static Object[] FindObjectsOfTypeAll(Type type) => Engine.Objects.Where(g => !g._destroyed).Cast<Object>().Concat(_assets.Values)
            .SelectMany(o => o is GameObject g ? new Object[] { g }.Concat(g._components) : new[] { o }).Where(o => o && type.IsInstanceOfType(o)).Distinct().ToArray();
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
    }
}
