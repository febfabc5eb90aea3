// Stand-in for Unity's rendering types. Materials are named property bags, Texture2D holds real
// pixels and encodes PNG (StbImageWriteSharp), meshes combine for real; but the renderer is not
// rebuilt: Camera.Render draws nothing and a RenderTexture holds no pixels (it reads as black).
using System;
using System.Collections.Generic;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0, R8 = 16 }

    public class Shader : Object
    {
        /// <summary>
        /// Every name gives a new Shader of that name in this stub, unlike Unity, which returns
        /// null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }

        /// <summary>There are no shaders to compile here.</summary>
        public static void WarmupAllShaders() { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Shader shader;
        public int renderQueue = 2000;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader == null ? "Material" : shader.name;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        internal override Object CloneAsset() { return new Material(this) { name = name + "(Clone)" }; }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public void SetVector(string name, Vector4 value) { vectors[name] = value; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color v) ? v : new Color(0f, 0f, 0f, 0f); }
        public Vector4 GetVector(string name) { return vectors.TryGetValue(name, out Vector4 v) ? v : new Vector4(); }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture v) ? v : null; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
    }

    public class RenderTexture : Texture
    {
        /// <summary>The target that ReadPixels reads from.</summary>
        public static RenderTexture active;

        public bool useMipMap;
        public bool generateMips = true;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32) { }

        /// <summary>Render textures start clamped at their edges.</summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            // The depth and format arguments are ignored in this stub, unlike Unity, which gives
            // the texture that depth buffer and format.
            wrapMode = TextureWrapMode.Clamp;
            this.width = width;
            this.height = height;
        }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // The format and mipChain arguments are ignored in this stub, unlike Unity, which
            // stores pixels in that format and builds mip levels when mipChain is true.
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color GetPixel(int x, int y)
        {
            // Coordinates out of range are always clamped here, whatever wrapMode says, unlike
            // Unity, which clamps or repeats them by the wrap mode: with the default Repeat, x =
            // -1 reads the last column in Unity but column 0 here.
            x = Math.Clamp(x, 0, width - 1);
            y = Math.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = color;
        }

        /// <summary>Pixels live on the CPU only here, so there is nothing to upload.</summary>
        public void Apply() { }

        /// <summary>Reads the active render target, which holds no pixels here: the rect turns black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }

        /// <summary>Row 0 is the bottom of the texture, so rows are written top first.</summary>
        public byte[] EncodeToPNG()
        {
            byte[] data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    int i = ((height - 1 - y) * width + x) * 4;
                    data[i] = ToByte(c.r);
                    data[i + 1] = ToByte(c.g);
                    data[i + 2] = ToByte(c.b);
                    data[i + 3] = ToByte(c.a);
                }
            }
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WritePng(data, width, height, ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        static byte ToByte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        Bounds m_Bounds;

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_Uv.Clone(); }
            set { m_Uv = (Vector2[])value.Clone(); }
        }

        internal int vertexCount { get { return m_Vertices.Length; } }
        public Bounds bounds { get { return m_Bounds; } }

        internal override Object CloneAsset()
        {
            Mesh copy = new Mesh { name = name + "(Clone)" };
            copy.m_Vertices = (Vector3[])m_Vertices.Clone();
            copy.m_Uv = (Vector2[])m_Uv.Clone();
            copy.m_Bounds = m_Bounds;
            return copy;
        }

        void RecalculateBounds()
        {
            m_Bounds = new Bounds();
            for (int i = 0; i < m_Vertices.Length; i++)
            {
                if (i == 0) m_Bounds = new Bounds(m_Vertices[0], Vector3.zero);
                else m_Bounds.Encapsulate(m_Vertices[i]);
            }
        }

        /// <summary>Appends every instance's vertices (moved by its matrix) and uvs.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            // mergeSubMeshes is ignored and only vertices and uvs are copied, unlike Unity, which
            // also combines triangles and, when mergeSubMeshes is false, keeps one submesh per
            // instance.
            List<Vector3> verts = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                foreach (Vector3 v in ci.mesh.m_Vertices) verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
                for (int i = 0; i < ci.mesh.m_Vertices.Length; i++) uvs.Add(i < ci.mesh.m_Uv.Length ? ci.mesh.m_Uv[i] : Vector2.zero);
            }
            m_Vertices = verts.ToArray();
            m_Uv = uvs.ToArray();
            RecalculateBounds();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        public Mesh mesh
        {
            // Returns the shared mesh itself, unlike Unity, whose mesh getter first gives the
            // filter its own copy, so edits made through it here reach every filter sharing that
            // mesh.
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material m_Material;
        [NotCopied] bool instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; instanced = false; }
        }

        /// <summary>The first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (!instanced && m_Material != null)
                {
                    m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    instanced = true;
                }
                return m_Material;
            }
            set { m_Material = value; instanced = true; }
        }

        /// <summary>The world box of the object's mesh; a point at the object without one.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Bounds b = new Bounds(transform.position, Vector3.zero);
                if (filter == null || filter.sharedMesh == null || filter.sharedMesh.vertexCount == 0) return b;
                Matrix4x4 m = transform.localToWorldMatrix;
                bool first = true;
                foreach (Vector3 v in filter.sharedMesh.vertices)
                {
                    Vector3 p = m.MultiplyPoint3x4(v);
                    if (first) { b = new Bounds(p, Vector3.zero); first = false; }
                    else b.Encapsulate(p);
                }
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float depth;
        public float farClipPlane = 1000f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

        /// <summary>Stand-in only: how many times Render was called, since nothing is drawn.</summary>
        [NotCopied] public int renderCount;

        public void Render() { renderCount++; }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public int fontSize;
    }

    public class TextAsset : Object
    {
        readonly string m_Text;

        public TextAsset(string text) { m_Text = text; }

        public string text { get { return m_Text; } }
    }
}
