// Stand-in for the Unity engine's asset types: textures, materials, shaders, meshes, fonts, audio clips, text assets, scriptable objects (engine not available here). Art is blank.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine {

    public class TextAsset : Object {
        [SerializeField] internal byte[] _bytes = new byte[0];
        public TextAsset() { }
        internal TextAsset(string name, byte[] bytes) { this.name = name; _bytes = bytes; }
        public string text { get { return DecodeText(_bytes); } }
        public byte[] bytes { get { return _bytes; } }
        public override string ToString() { return text; }

        internal static string DecodeText(byte[] b) {
            if (b == null) return "";
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }
    }

    public class ScriptableObject : Object {
        public static ScriptableObject CreateInstance(string className) {
            Type t = Engine.FindType(className, typeof(ScriptableObject));
            return t == null ? null : CreateInstance(t);
        }

        public static ScriptableObject CreateInstance(Type type) {
            ScriptableObject so = (ScriptableObject)Serialized.New(type);
            Engine.MessageAsset(so, "Awake");
            Engine.MessageAsset(so, "OnEnable");
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public void SetDirty() { }
    }

    public class Texture : Object {
        [field: SerializeField] public virtual int width { get; set; } = 4;
        [field: SerializeField] public virtual int height { get; set; } = 4;
        [field: SerializeField] public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        [field: SerializeField] public TextureWrapMode wrapMode { get; set; }
        [field: SerializeField] public int anisoLevel { get; set; } = 1;
        public Vector2 texelSize { get { return new Vector2(1f / width, 1f / height); } }
    }

    public class Texture2D : Texture {
        [SerializeField] Color[] _pixels;
        [field: SerializeField] public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        public Texture2D() : this(4, 4) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
            this.width = width; this.height = height; this.format = format;
            _pixels = new Color[Math.Max(0, width * height)];
        }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height, format, mipmap) { }

        public static Texture2D whiteTexture { get { Texture2D t = new Texture2D(4, 4); t.SetPixels(Fill(16, Color.white)); return t; } }
        public static Texture2D blackTexture { get { Texture2D t = new Texture2D(4, 4); t.SetPixels(Fill(16, Color.black)); return t; } }

        static Color[] Fill(int n, Color c) { Color[] r = new Color[n]; for (int i = 0; i < n; i++) r[i] = c; return r; }

        public Color GetPixel(int x, int y) {
            if (width == 0 || height == 0) return Color.clear;
            x = Math.Max(0, Math.Min(width - 1, x)); y = Math.Max(0, Math.Min(height - 1, y));
            return _pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color c) {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            _pixels[y * width + x] = c;
        }

        public Color[] GetPixels() { return (Color[])_pixels.Clone(); }
        public void SetPixels(Color[] colors) { if (colors != null && colors.Length == _pixels.Length) Array.Copy(colors, _pixels, colors.Length); }

        public Color32[] GetPixels32() {
            Color32[] r = new Color32[_pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = _pixels[i];
            return r;
        }

        public void SetPixels32(Color32[] colors) {
            if (colors == null || colors.Length != _pixels.Length) return;
            for (int i = 0; i < colors.Length; i++) _pixels[i] = colors[i];
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Resize(int w, int h) { width = w; height = h; _pixels = new Color[Math.Max(0, w * h)]; return true; }
        public bool Resize(int w, int h, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(w, h); }

        // Image bytes are not decoded here (no image codec); the texture keeps its size, blank.
        public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
        public byte[] EncodeToPNG() { return new byte[0]; }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
    }

    public class RenderTexture : Texture {
        static RenderTexture _active;
        bool _created;
        public RenderTexture() : this(256, 256, 0) { }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        [field: SerializeField] public int depth { get; set; }
        [field: SerializeField] public RenderTextureFormat format { get; set; }
        [field: SerializeField] public bool isPowerOfTwo { get; set; }
        [field: SerializeField] public bool useMipMap { get; set; }
        public static RenderTexture active { get { return _active; } set { _active = value; } }
        public bool Create() { _created = true; return true; }
        public bool IsCreated() { return _created; }
        public void Release() { _created = false; }
        public void DiscardContents() { }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return new RenderTexture(width, height, depthBuffer); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height, depthBuffer, format); }
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public sealed class Shader : Object {
        static Dictionary<string, float> _globalFloats = new Dictionary<string, float>();
        public Shader() { }
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static void SetGlobalFloat(string propertyName, float value) { _globalFloats[propertyName] = value; }
        public static void SetGlobalColor(string propertyName, Color value) { }
        public static void SetGlobalTexture(string propertyName, Texture value) { }
        public static int PropertyToID(string name) { return name.GetHashCode(); }
        public bool isSupported { get { return true; } }
        public int maximumLOD { get; set; }
    }

    public class Material : Object {
        Dictionary<string, object> _props = new Dictionary<string, object>();

        public Material() { shader = Shader.Find("Diffuse"); }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) {
            shader = source.shader;
            name = source.name;
            _props = new Dictionary<string, object>(source._props);
            renderQueue = source.renderQueue;
        }
        public Material(string contents) { shader = Shader.Find(contents); }

        [field: SerializeField] public Shader shader { get; set; }
        [field: SerializeField] public int renderQueue { get; set; } = 2000;
        public int passCount { get { return 1; } }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        T Get<T>(string key, T def) { object o; return _props.TryGetValue(key, out o) && o is T ? (T)o : def; }

        public bool HasProperty(string propertyName) { return true; }
        public void SetColor(string propertyName, Color c) { _props[propertyName] = c; }
        public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
        public void SetFloat(string propertyName, float value) { _props[propertyName] = value; }
        public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
        public void SetInt(string propertyName, int value) { _props[propertyName] = value; }
        public int GetInt(string propertyName) { return Get(propertyName, 0); }
        public void SetVector(string propertyName, Vector4 v) { _props[propertyName] = v; }
        public Vector4 GetVector(string propertyName) { return Get(propertyName, Vector4.zero); }
        public void SetTexture(string propertyName, Texture t) { _props[propertyName] = t; }
        public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
        public void SetTextureOffset(string propertyName, Vector2 offset) { _props[propertyName + "#offset"] = offset; }
        public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "#offset", Vector2.zero); }
        public void SetTextureScale(string propertyName, Vector2 scale) { _props[propertyName + "#scale"] = scale; }
        public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "#scale", Vector2.one); }
        public void CopyPropertiesFromMaterial(Material mat) { _props = new Dictionary<string, object>(mat._props); }
        public bool SetPass(int pass) { return true; }
    }

    public sealed class Mesh : Object {
        public Mesh() { }
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public int[] triangles { get; set; } = new int[0];
        public int vertexCount { get { return vertices.Length; } }
        public Bounds bounds { get; set; }

        public void RecalculateBounds() {
            if (vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals() {
            Vector3[] n = new Vector3[vertices.Length];
            for (int i = 0; i < n.Length; i++) n[i] = Vector3.back;
            normals = n;
        }

        public void Optimize() { }
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
        public void MarkDynamic() { }
    }

    public sealed class Font : Object {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public bool dynamic { get { return true; } }
    }

    public sealed class AudioClip : Object {
        public AudioClip() { }
        public float length { get; set; }
        public int samples { get; set; }
        public int channels { get; set; } = 1;
        public int frequency { get; set; } = 44100;
        public bool isReadyToPlay { get { return true; } }
    }

    public sealed class Sprite : Object {
        public Sprite() { }
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public Bounds bounds { get; set; }
    }
}
