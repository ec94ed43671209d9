// Stand-in for UnityEngine's Shader, Material, MaterialPropertyBlock and textures: value holders keyed by property id.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
        /// <summary>
        /// Any name gives a shader here, made and cached on first request, unlike Unity, which
        /// returns null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    /// <summary>Shared property store of Material and MaterialPropertyBlock.</summary>
    public abstract class PropertyStore : Object
    {
        internal Dictionary<int, object> values = new Dictionary<int, object>();
        T Get<T>(int id, T fallback) => values.TryGetValue(id, out var v) && v is T t ? t : fallback;
        static int Id(string name) => Shader.PropertyToID(name);

        public void SetFloat(string name, float value) => values[Id(name)] = value;
        public void SetFloat(int id, float value) => values[id] = value;
        public void SetInt(string name, int value) => values[Id(name)] = (float)value;
        public void SetInt(int id, int value) => values[id] = (float)value;
        public void SetInteger(string name, int value) => SetInt(name, value);
        public void SetColor(string name, Color value) => values[Id(name)] = value;
        public void SetColor(int id, Color value) => values[id] = value;
        public void SetVector(string name, Vector4 value) => values[Id(name)] = value;
        public void SetVector(int id, Vector4 value) => values[id] = value;
        public void SetTexture(string name, Texture value) => values[Id(name)] = value;
        public void SetTexture(int id, Texture value) => values[id] = value;
        public float GetFloat(string name) => GetFloat(Id(name));
        public float GetFloat(int id) => Get(id, 0f);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int id) => (int)GetFloat(id);
        public Color GetColor(string name) => GetColor(Id(name));
        public Color GetColor(int id) => values.TryGetValue(id, out var v) && v is Vector4 w ? (Color)w : Get(id, default(Color));
        public Vector4 GetVector(string name) => GetVector(Id(name));
        public Vector4 GetVector(int id) => values.TryGetValue(id, out var v) && v is Color c ? (Vector4)c : Get(id, default(Vector4));
        public Texture GetTexture(string name) => GetTexture(Id(name));
        public Texture GetTexture(int id) => Get<Texture>(id, null);
        public bool HasProperty(string name) => values.ContainsKey(Id(name));
        public bool HasProperty(int id) => values.ContainsKey(id);
    }

    public class MaterialPropertyBlock : PropertyStore
    {
        public bool isEmpty => values.Count == 0;
        public void Clear() => values.Clear();
    }

    public class Material : PropertyStore
    {
        static readonly int colorId = Shader.PropertyToID("_Color"), mainTexId = Shader.PropertyToID("_MainTex");
        readonly HashSet<string> keywords = new HashSet<string>();

        public Shader shader;
        public int renderQueue = 2000;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; SetColor(colorId, Color.white); }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            values = new Dictionary<int, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }

        public Color color { get => GetColor(colorId); set => SetColor(colorId, value); }
        public Texture mainTexture { get => GetTexture(mainTexId); set => SetTexture(mainTexId, value); }
        public string[] shaderKeywords { get => new List<string>(keywords).ToArray(); set { keywords.Clear(); keywords.UnionWith(value); } }
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        /// <summary>
        /// The format and mipChain arguments are ignored here; pixels are always stored as one
        /// Color array.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        /// <summary>
        /// Clamps out-of-range coordinates whatever wrapMode is set, while Unity repeats them when
        /// the wrap mode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        /// <summary>
        /// An empty body here, since pixels only live in the array; Unity uploads the pixels to the
        /// GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class RenderTexture : Texture
    {
        public int depth;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        /// <summary>
        /// Does nothing here, unlike Unity, which frees the texture's GPU memory.
        /// </summary>
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }
}
