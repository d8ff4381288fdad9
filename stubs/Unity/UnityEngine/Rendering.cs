// Stand-in for Unity's rendering types: meshes, renderers, materials, shaders, textures and sprites hold their data and draw nothing.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles,
        Lines,
        LineStrip
    }

    public sealed class Mesh : Object
    {
        readonly Dictionary<int, int[]> indices = new Dictionary<int, int[]>();

        public Vector3[] vertices { get; set; } = new Vector3[0];

        public Color[] colors { get; set; } = new Color[0];

        public Vector2[] uv { get; set; } = new Vector2[0];

        public Vector3[] normals { get; set; } = new Vector3[0];

        public int[] triangles
        {
            get { return GetIndices(0); }
            set { SetIndices(value, MeshTopology.Triangles, 0); }
        }

        public Bounds bounds { get; set; }

        public int vertexCount => vertices.Length;

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();

        public void SetVertices(Vector3[] inVertices) => vertices = (Vector3[])inVertices.Clone();

        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();

        public void SetColors(Color[] inColors) => colors = (Color[])inColors.Clone();

        public void SetUVs(int channel, Vector2[] uvs)
        {
            // Only channel 0 is kept and the other channels are ignored, unlike Unity, which
            // stores several UV channels.
            if (channel == 0)
            {
                uv = (Vector2[])uvs.Clone();
            }
        }

        public void SetIndices(int[] newIndices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (baseVertex != 0)
            {
                newIndices = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(newIndices, i => i + baseVertex));
            }
            // The topology argument is not stored, so every submesh is treated alike, unlike
            // Unity.
            indices[submesh] = newIndices;
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        public void SetIndices(List<int> newIndices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            SetIndices(newIndices.ToArray(), topology, submesh, calculateBounds, baseVertex);
        }

        public int[] GetIndices(int submesh) => indices.TryGetValue(submesh, out int[] found) ? found : new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            colors = new Color[0];
            uv = new Vector2[0];
            normals = new Vector3[0];
            indices.Clear();
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        /// <summary>
        /// Does nothing, so normals stay as they were; Unity computes them from the triangles.
        /// </summary>
        public void RecalculateNormals()
        {
        }

        /// <summary>Joins the meshes' vertices, colours and triangles, each moved by its transform.</summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            var verts = new List<Vector3>();
            var cols = new List<Color>();
            var tris = new List<int>();
            // Only vertices, colours and submesh 0's indices are merged, and uv and normals keep
            // their previous values, unlike Unity, which also combines those and the other
            // submeshes.
            foreach (CombineInstance c in combine)
            {
                if (c.mesh == null)
                {
                    continue;
                }
                int offset = verts.Count;
                foreach (Vector3 v in c.mesh.vertices)
                {
                    verts.Add(c.transform.MultiplyPoint(v));
                }
                cols.AddRange(c.mesh.colors);
                foreach (int i in c.mesh.GetIndices(0))
                {
                    tris.Add(i + offset);
                }
            }
            vertices = verts.ToArray();
            colors = cols.ToArray();
            SetIndices(tris.ToArray(), MeshTopology.Triangles, 0);
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }

        public Matrix4x4 transform { get; set; }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;

        /// <summary>The mesh; one is made if none is assigned, as in Unity.</summary>
        public Mesh mesh
        {
            // Returns the assigned mesh itself; Unity's mesh getter makes a per-filter copy of a
            // shared mesh on first access.
            get { return m_Mesh ??= new Mesh(); }
            set { m_Mesh = value; }
        }

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];

        public bool enabled { get; set; } = true;

        public Material material
        {
            // Returns the shared material itself, and materials copies only the array; Unity's
            // getters instantiate per-renderer material copies.
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { m_Materials = new[] { value }; }
        }

        public Material[] materials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value ?? new Material[0]; }
        }

        /// <summary>
        /// A zero-size box at the transform's position, unlike Unity's world box around the drawn
        /// geometry.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>
        /// True whenever the renderer is enabled and active; Unity requires some camera to see it.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }

        public Rendering.LightProbeUsage lightProbeUsage { get; set; }

        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public bool useWorldSpace { get; set; } = true;

        public AnimationCurve widthCurve { get; set; }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public Vector3 GetPosition(int index) => positions[index];

        public void SetPositions(Vector3[] newPositions) => positions = (Vector3[])newPositions.Clone();
    }

    /// <summary>
    /// Find returns a new handle for any name, unlike Unity's Shader.Find, which gives null when no
    /// shader has that name.
    /// </summary>
    public sealed class Shader : Object
    {
        /// <summary>A shader handle named as asked: nothing is compiled or drawn.</summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader == null ? "" : shader.name;
        }

        public Material(Material source) : this(source.shader)
        {
            foreach (KeyValuePair<string, object> pair in source.properties)
            {
                properties[pair.Key] = pair.Value;
            }
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (KeyValuePair<string, object> pair in mat.properties)
            {
                properties[pair.Key] = pair.Value;
            }
        }

        public void SetColor(string name, Color value) => properties[name] = value;

        public Color GetColor(string name) => properties.TryGetValue(name, out object v) ? (Color)v : Color.white;

        public void SetFloat(string name, float value) => properties[name] = value;

        public float GetFloat(string name) => properties.TryGetValue(name, out object v) ? (float)v : 0f;

        public void SetVector(string name, Vector4 value) => properties[name] = value;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public FilterMode filterMode { get; set; }

        public int anisoLevel { get; set; } = 1;

        public TextureWrapMode wrapMode { get; set; }
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public enum TextureWrapMode
    {
        Clamp
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    /// <summary>A texture whose pixels are kept in memory and encoded as PNG.</summary>
    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[Math.Max(0, width * height)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();

        public void Apply(bool updateMipmaps = true)
        {
        }

        /// <summary>Reads nothing: there is no frame buffer.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        /// <summary>The pixels as a PNG image: 8-bit RGBA, Unity's bottom-up rows written top row first.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    foreach (float channel in new[] { c.r, c.g, c.b, c.a })
                    {
                        raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(channel) * 255));
                    }
                }
            }
            var data = new MemoryStream();
            using (var zlib = new ZLibStream(data, CompressionLevel.Optimal, true))
            {
                raw.WriteTo(zlib);
            }
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            header[9] = 6;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            PngChunk(png, "IHDR", header);
            PngChunk(png, "IDAT", data.ToArray());
            PngChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Writes a PNG chunk: length, type, data and the CRC-32 of type and data.</summary>
        static void PngChunk(Stream png, string type, byte[] data)
        {
            var word = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(word, data.Length);
            png.Write(word);
            byte[] typeAndData = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
            data.CopyTo(typeAndData, 4);
            png.Write(typeAndData);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typeAndData)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            BinaryPrimitives.WriteUInt32BigEndian(word, ~crc);
            png.Write(word);
        }
    }

    public sealed class RenderTexture : Texture
    {
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; set; }

        public Rect rect { get; set; }

        /// <summary>
        /// The pivot is ignored: bounds centre on the origin and measure in pixels, unlike Unity,
        /// which offsets by the pivot and divides by pixels per unit (100 by default).
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width, rect.height, 0));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture == null ? "" : texture.name };
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }

    public enum ReflectionProbeUsage
    {
        Off
    }

    public enum LightProbeUsage
    {
        Off
    }
}
