// Stand-in for UnityEngine's Material, Shader and textures: materials keep their properties, textures
// their pixels; nothing is drawn or uploaded.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();

        // There are no shader assets: each name gives one placeholder shader.
        public static Shader Find(string name)
        {
            Shader shader;
            // Unity returns null for a name with no shader; here any name gets a shader, so a null
            // check after Find never fires.
            lock (Shaders)
                if (!Shaders.TryGetValue(name, out shader) || shader == null)
                    Shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.m_Properties) m_Properties[p.Key] = p.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        private T Get<T>(string name, T fallback)
        {
            object value;
            return m_Properties.TryGetValue(name, out value) && value is T ? (T)value : fallback;
        }

        public void SetColor(string name, Color value) { m_Properties[name] = value; }
        public Color GetColor(string name) { return Get(name, name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f)); }
        public void SetFloat(string name, float value) { m_Properties[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetInt(string name, int value) { m_Properties[name] = (float)value; }
        public void SetVector(string name, Vector4 value) { m_Properties[name] = value; }

        public bool SetPass(int pass) { return true; }
    }

    public class Texture : Object
    {
        public FilterMode filterMode = FilterMode.Bilinear;

        internal int m_Width, m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public class Texture2D : Texture
    {
        private Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The format and mip flag are ignored: pixels are kept as Color32 whatever the format and
        /// no mip levels exist, so an RGB24 texture here still keeps the alpha written to it, which
        /// Unity's RGB24 drops.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = Mathf.Max(0, width);
            m_Height = Mathf.Max(0, height);
            m_Pixels = new Color32[m_Width * m_Height];
        }

        public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length)
                throw new UnityException("SetPixels32 called with invalid number of pixels in the array");
            colors.CopyTo(m_Pixels, 0);
        }

        // Outside the texture, coordinates wrap around (the default repeat wrap mode).
        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0) return new Color(0f, 0f, 0f, 0f);
            x = ((x % m_Width) + m_Width) % m_Width;
            y = ((y % m_Height) + m_Height) % m_Height;
            return m_Pixels[y * m_Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (m_Pixels.Length == 0) return;
            x = ((x % m_Width) + m_Width) % m_Width;
            y = ((y % m_Height) + m_Height) % m_Height;
            m_Pixels[y * m_Width + x] = color;
        }

        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
        }

        /// <summary>
        /// Each call makes a new texture, where Unity hands out pooled textures and reuses them
        /// after ReleaseTemporary; here releasing does nothing.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return new RenderTexture(width, height, depthBuffer); }

        public static void ReleaseTemporary(RenderTexture temp) { }
    }
}
