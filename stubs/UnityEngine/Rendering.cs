// Stand-in for the Unity engine: renderers, sprites, textures, materials and shaders as placeholders that keep their values (no drawing).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material materialInstance, shared;
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public Material sharedMaterial { get => shared; set { shared = value; materialInstance = null; } }
        /// <summary>As the engine does, the first read makes this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get { if (materialInstance == null && shared != null) { materialInstance = new Material(shared); shared = materialInstance; } return materialInstance; }
            set { shared = materialInstance = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
    }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> positions = new List<Vector3>();
        public int positionCount
        {
            get => positions.Count;
            set { while (positions.Count < value) positions.Add(Vector3.zero); if (value < positions.Count) positions.RemoveRange(value, positions.Count - value); }
        }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
    }

    public static class SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default" };
        /// <summary>Sorting layers are named in the project's settings; here a name gets its id the first time it is asked for.</summary>
        public static int NameToID(string name) { if (!names.Contains(name)) names.Add(name); return names.IndexOf(name); }
    }

    public class Shader : Object
    {
        static readonly List<string> properties = new List<string>();
        public static int PropertyToID(string name) { lock (properties) { if (!properties.Contains(name)) properties.Add(name); return properties.IndexOf(name); } }
        internal static string IDToName(int id) { lock (properties) return properties[id]; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var p in source.values) values[p.Key] = p.Value; }
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        T Get<T>(string name) => values.TryGetValue(name, out var v) && v is T t ? t : default;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetColor(int id, Color value) => SetColor(Shader.IDToName(id), value);
        public Color GetColor(string name) => values.TryGetValue(name, out var v) ? (Color)v : Color.white;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetFloat(int id, float value) => SetFloat(Shader.IDToName(id), value);
        public float GetFloat(string name) => Get<float>(name);
        public float GetFloat(int id) => GetFloat(Shader.IDToName(id));
        /// <summary>The engine keeps integer properties as floats.</summary>
        public void SetInt(string name, int value) => values[name] = (float)value;
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetVector(int id, Vector4 value) => SetVector(Shader.IDToName(id), value);
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        /// <summary>
        /// The format and mipChain arguments are ignored here, and every pixel is kept as a Color,
        /// while Unity uses them for the pixel layout and for whether mipmap levels are made.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) { if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height"); pixels = (Color[])colors.Clone(); }
        /// <summary>
        /// Apply has an empty body here because SetPixels already stores the colours, while Unity's
        /// Apply uploads the set pixels to the graphics card.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>The texture coordinates of the sprite's four corners (bottom-left, bottom-right, top-left, top-right).</summary>
        public Vector2[] uv
        {
            get
            {
                float w = texture != null ? texture.width : rect.width, h = texture != null ? texture.height : rect.height;
                return new[] { new Vector2(rect.xMin / w, rect.yMin / h), new Vector2(rect.xMax / w, rect.yMin / h), new Vector2(rect.xMin / w, rect.yMax / h), new Vector2(rect.xMax / w, rect.yMax / h) };
            }
        }
        /// <summary>
        /// The pivot and pixelsPerUnit arguments are ignored here, so the sprite keeps only its
        /// texture and rect, while Unity uses them for the sprite's pivot point and its size in
        /// world units.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite { texture = texture, rect = rect };
    }
}

namespace UnityEngine.U2D
{
    /// <summary>A set of sprites looked up by name (without the "(Clone)" the engine adds to copies it hands out).</summary>
    public class SpriteAtlas : Object
    {
        readonly List<Sprite> sprites = new List<Sprite>();
        public SpriteAtlas(params Sprite[] sprites) { this.sprites.AddRange(sprites); }
        public int spriteCount => sprites.Count;
        public Sprite GetSprite(string name) => sprites.FirstOrDefault(s => s.name == name);
    }
}
