// Stand-in for the Unity engine (UnityEngine): textures, materials, meshes, renderers and cameras.
// Nothing is drawn; Texture2D holds real pixels and reads and writes PNG and JPEG files through
// StbImageSharp and StbImageWriteSharp.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8, RGB24, RGBA32, ARGB32, DXT1, DXT5 }
    public enum RenderTextureFormat { ARGB32, Default }

    public abstract class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The format and mipChain arguments are ignored in this stub, unlike Unity, which keeps
        /// the format and builds mip levels when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Rows from the bottom up, as Unity keeps them; blank (transparent black) until set.</summary>
        Color[] Pixels => _pixels ??= new Color[width * height];

        internal Texture2D Copy()
        {
            var t = new Texture2D(width, height) { name = name };
            if (_pixels != null) t._pixels = (Color[])_pixels.Clone();
            return t;
        }

        /// <summary>Decodes PNG or JPEG bytes; false, and the texture unchanged, when they can't be read.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (image == null) return false;
            width = image.Width;
            height = image.Height;
            _pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    var d = image.Data;
                    _pixels[y * width + x] = new Color(d[i] / 255f, d[i + 1] / 255f, d[i + 2] / 255f, d[i + 3] / 255f);
                }
            return true;
        }

        byte[] Bytes()
        {
            var data = new byte[width * height * 4];
            var pixels = Pixels;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x];
                    int i = ((height - 1 - y) * width + x) * 4;
                    data[i] = ToByte(c.r); data[i + 1] = ToByte(c.g); data[i + 2] = ToByte(c.b); data[i + 3] = ToByte(c.a);
                }
            return data;
        }

        static byte ToByte(float f) => (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);

        public byte[] EncodeToPNG()
        {
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(Bytes(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            using var stream = new MemoryStream();
            new ImageWriter().WriteJpg(Bytes(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
            return stream.ToArray();
        }

        public Color[] GetPixels() => (Color[])Pixels.Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || x + blockWidth > width || y + blockHeight > height)
                throw new ArgumentException("Texture2D.GetPixels: the block is outside the texture");
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(Pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != width * height) throw new ArgumentException("Texture2D.SetPixels: wrong size");
            _pixels = (Color[])colors.Clone();
        }

        /// <summary>
        /// Empty in this stub because pixels are stored directly; in Unity, Apply uploads SetPixels
        /// changes to the GPU.
        /// </summary>
        public void Apply() { }
        /// <summary>
        /// Empty in this stub, unlike Unity, which compresses the texture to a DXT format.
        /// </summary>
        public void Compress(bool highQuality) { }

        /// <summary>
        /// Leaves the pixels blank (transparent black) in this stub, while in Unity they are
        /// undefined after a resize.
        /// </summary>
        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = null;
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            _floats = new Dictionary<string, float>(source._floats);
            _vectors = new Dictionary<string, Vector4>(source._vectors);
        }

        public void SetFloat(string property, float value) => _floats[property] = value;
        public float GetFloat(string property) => _floats.TryGetValue(property, out var v) ? v : 0f;
        public void SetVector(string property, Vector4 value) => _vectors[property] = value;
        public Vector4 GetVector(string property) => _vectors.TryGetValue(property, out var v) ? v : Vector4.zero;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        /// <summary>
        /// Both recalculations are empty in this stub, unlike Unity, which computes bounds and
        /// normals from the vertices.
        /// </summary>
        public void RecalculateBounds() { }
        public void RecalculateNormals() { }

        internal Mesh Copy() => new Mesh { name = name, vertices = (Vector3[])vertices.Clone(), uv = (Vector2[])uv.Clone(), triangles = (int[])triangles.Clone() };
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        bool _instanced;
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; _instanced = false; } }

        /// <summary>The filter's own copy of the shared mesh, made on first use.</summary>
        public Mesh mesh
        {
            get
            {
                if (!_instanced && m_Mesh != null) { m_Mesh = m_Mesh.Copy(); _instanced = true; }
                return m_Mesh;
            }
            set => sharedMesh = value;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        bool _instanced;
        public bool enabled = true;
        public Material sharedMaterial { get => m_Material; set { m_Material = value; _instanced = false; } }

        /// <summary>The renderer's own copy of the shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                // The copy keeps the source's name in this stub, while Unity appends " (Instance)"
                // to an instantiated material's name.
                if (!_instanced && m_Material != null) { m_Material = new Material(m_Material); _instanced = true; }
                return m_Material;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
    }
}
