/* Stand-in for Unity's rendering data, held and never drawn: Mesh (vertices, normals, uvs, colours,
 * triangles per submesh, bounds, recalculated normals), MeshFilter, Renderer/MeshRenderer/
 * SkinnedMeshRenderer (materials, shadow flags, world bounds), Shader.Find over a fixed table of
 * built-in shaders with their property lists, Material (properties, keywords, queue), Texture/
 * Texture2D (pixels)/RenderTexture, Font, TextMesh, and the enums of UnityEngine.Rendering. */
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox, Trilight, Flat }
    public enum ShadowCastingMode { Off, On }
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public enum PrimitiveType { Cube }
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextAnchor { UpperLeft, MiddleCenter }
    public enum TextAlignment { Left, Center }
    public enum MaterialGlobalIlluminationFlags { None, RealtimeEmissive }

    public sealed class Mesh : Object
    {
        // Bumped on any geometry change of any mesh, so physics can tell cheaply whether a mesh
        // collider's shape may have changed; version is this mesh's own count.
        internal static int edits;
        internal int version;
        internal MeshBvh bvh;

        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Color[] cols = new Color[0];
        readonly List<int[]> subs = new List<int[]> { new int[0] };
        Bounds box;

        public Mesh() { }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get => box; set => box = value; }
        public int vertexCount => verts.Length;

        // Arrays go in and out as copies, as in Unity.
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = Copy(value); Changed(); } }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = Copy(value); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = Copy(value); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = Copy(value); }

        /// <summary>All submeshes' triangles in order; setting makes it one submesh.</summary>
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] s in subs) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                if (!Valid(value)) return;
                subs.Clear();
                subs.Add(Copy(value));
                RecalculateBounds();
                Changed();
            }
        }

        public int subMeshCount
        {
            get => subs.Count;
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                while (subs.Count > value) subs.RemoveAt(subs.Count - 1);
                while (subs.Count < value) subs.Add(new int[0]);
                Changed();
            }
        }

        public void SetVertices(List<Vector3> inVertices) { verts = inVertices.ToArray(); Changed(); }
        public void SetNormals(List<Vector3> inNormals) { norms = inNormals.ToArray(); }

        public void SetUVs(int channel, List<Vector2> inUvs)
        {
            if (channel != 0) throw new ArgumentOutOfRangeException(nameof(channel), "only uv channel 0 is held");
            uvs = inUvs.ToArray();
        }

        /// <summary>Sets one submesh's triangles and, as Unity does by default, recalculates the bounds.</summary>
        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            if (submesh < 0 || submesh >= subs.Count) throw new ArgumentOutOfRangeException(nameof(submesh));
            int[] t = inTriangles.ToArray();
            if (!Valid(t)) return;
            subs[submesh] = t;
            RecalculateBounds();
            Changed();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { box = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            box = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Per vertex, the sum of its faces' cross products (so larger faces weigh more), normalized.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[verts.Length];
            foreach (int[] s in subs)
            {
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    int a = s[i], b = s[i + 1], c = s[i + 2];
                    Vector3 f = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                    n[a] += f; n[b] += f; n[c] += f;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        /// <summary>Nothing reads tangents here, so there is nothing to compute.</summary>
        public void RecalculateTangents() { }

        /// <summary>A GPU buffer hint in Unity; nothing is uploaded here, so there is nothing to change.</summary>
        public void MarkDynamic() { }

        void Changed()
        {
            version++;
            edits++;
        }

        // Unity refuses triangles that point past the vertices and logs an error.
        bool Valid(int[] t)
        {
            if (t.Length % 3 != 0) { Host.Report(new ArgumentException("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.")); return false; }
            foreach (int i in t)
            {
                if (i < 0 || i >= verts.Length)
                {
                    Host.Report(new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices."));
                    return false;
                }
            }
            return true;
        }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        static Mesh cube;

        /// <summary>The shared unit cube of CreatePrimitive: 24 vertices, outward faces, normals and uvs.</summary>
        internal static Mesh UnitCube()
        {
            if (cube != null) return cube;
            List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> t = new List<int>();
            Vector3[] dirs = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (Vector3 d in dirs)
            {
                Vector3 a = Mathf.Abs(d.y) > 0.5f ? Vector3.right : Vector3.up;
                Vector3 b = Vector3.Cross(d, a);
                int k = v.Count;
                Vector3[] corners = { -a - b, -a + b, a + b, a - b };
                for (int i = 0; i < 4; i++)
                {
                    v.Add((d + corners[i]) * 0.5f);
                    n.Add(d);
                    uv.Add(new Vector2(i >= 2 ? 1f : 0f, i == 1 || i == 2 ? 1f : 0f));
                }
                // Unity's front face is the one whose Cross(b - a, c - a) points at the viewer.
                bool outward = Vector3.Dot(Vector3.Cross(v[k + 1] - v[k], v[k + 2] - v[k]), d) > 0f;
                if (outward) t.AddRange(new[] { k, k + 1, k + 2, k, k + 2, k + 3 });
                else t.AddRange(new[] { k, k + 2, k + 1, k, k + 3, k + 2 });
            }
            cube = new Mesh { name = "Cube" };
            cube.SetVertices(v);
            cube.SetNormals(n);
            cube.SetUVs(0, uv);
            cube.SetTriangles(t, 0);
            return cube;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh mesh;

        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        /// <summary>The first slot; setting it leaves any further slots as they were.</summary>
        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set
            {
                if (mats.Length == 0) mats = new Material[1];
                mats[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set => mats = value == null ? new Material[0] : (Material[])value.Clone();
        }

        /// <summary>World-space box around the drawn mesh; a point at the object when there is none.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh m = DrawnMesh();
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                return Geometry.WorldAabb(transform.localToWorldMatrix, m.bounds.center, m.bounds.extents);
            }
        }

        internal virtual Mesh DrawnMesh() => null;
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override Mesh DrawnMesh() => go.GetComponent<MeshFilter>()?.sharedMesh;
    }

    public sealed class SkinnedMeshRenderer : Renderer { }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();
        static Shader fontShader;

        internal readonly Dictionary<string, object> defaults;
        internal readonly int queue;

        Shader(string name, int queue, Dictionary<string, object> defaults)
        {
            this.name = name;
            this.queue = queue;
            this.defaults = defaults;
        }

        public bool isSupported => true;

        /// <summary>One instance per built-in name; any other name is not found.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (loaded.TryGetValue(name, out Shader s)) return s;
            Color white = Color.white;
            Dictionary<string, object> p;
            int queue = 2000;
            switch (name)
            {
                case "Standard":
                    p = new Dictionary<string, object>
                    {
                        ["_Color"] = white, ["_MainTex"] = null, ["_Metallic"] = 0f, ["_Glossiness"] = 0.5f,
                        ["_EmissionColor"] = Color.black, ["_BumpMap"] = null, ["_BumpScale"] = 1f,
                    };
                    break;
                case "Legacy Shaders/Diffuse":
                case "Diffuse":
                    p = new Dictionary<string, object> { ["_Color"] = white, ["_MainTex"] = null };
                    break;
                case "Unlit/Color":
                    p = new Dictionary<string, object> { ["_Color"] = white };
                    break;
                case "Sprites/Default":
                    p = new Dictionary<string, object> { ["_Color"] = white, ["_MainTex"] = null };
                    queue = 3000;
                    break;
                case "Legacy Shaders/Particles/Additive":
                    p = new Dictionary<string, object> { ["_TintColor"] = new Color(0.5f, 0.5f, 0.5f, 0.5f), ["_MainTex"] = null };
                    queue = 3000;
                    break;
                default:
                    return null;
            }
            return loaded[name] = new Shader(name, queue, p);
        }

        /// <summary>The text shader dynamic fonts draw with; Find doesn't list it.</summary>
        internal static Shader FontShader =>
            fontShader ?? (fontShader = new Shader("GUI/Text Shader", 3000, new Dictionary<string, object> { ["_Color"] = Color.white, ["_MainTex"] = null }));
    }

    public class Material : Object
    {
        static Material defaultMaterial;

        readonly Shader sh;
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        int queue = -1;

        public Material(Shader shader)
        {
            sh = shader ?? throw new ArgumentNullException(nameof(shader));
        }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            sh = source.sh;
            name = source.name;
            foreach (KeyValuePair<string, object> kv in source.props) props[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
            queue = source.queue;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
            globalIlluminationFlags = source.globalIlluminationFlags;
        }

        internal static Material DefaultMaterial() =>
            defaultMaterial != null ? defaultMaterial : (defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" });

        public Shader shader => sh;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; } = Vector2.zero;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.None;

        /// <summary>Unset, the material draws in its shader's queue.</summary>
        public int renderQueue { get => queue >= 0 ? queue : sh.queue; set => queue = value; }

        public bool HasProperty(string name) => sh.defaults.ContainsKey(name);

        // A property the shader lacks is still stored; a missing one reads as the shader's default, else zero.
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => Read(name) is Color c ? c : default(Color);
        public void SetFloat(string name, float value) => props[name] = value;
        public void SetInt(string name, int value) => props[name] = (float)value;
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => Read(name) as Texture;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        object Read(string name)
        {
            if (props.TryGetValue(name, out object v)) return v;
            return sh.defaults.TryGetValue(name, out v) ? v : null;
        }
    }

    public class Texture : Object
    {
        internal int w, h;

        internal Texture() { }

        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        // Only RGBA32 exists here; mip chains and colour space change nothing that is read back.
        readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture dimensions must be positive.");
            w = width;
            h = height;
            pixels = new Color[width * height];
        }

        /// <summary>Row by row from the bottom; RGBA32 keeps 8 bits per channel, so values are clamped and quantized.</summary>
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("SetPixels needs exactly width × height colours.");
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = colors[i];
                pixels[i] = new Color(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
            }
        }

        public Color GetPixel(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % w) + w) % w; y = ((y % h) + h) % h; }
            else { x = Mathf.Clamp(x, 0, w - 1); y = Mathf.Clamp(y, 0, h - 1); }
            return pixels[y * w + x];
        }

        /// <summary>Uploads to the GPU in Unity; here the pixels already are where GetPixel reads them.</summary>
        public void Apply(bool updateMipmaps) { }

        static float Byte(float v) => Mathf.Round(Mathf.Clamp01(v) * 255f) / 255f;
    }

    public sealed class RenderTexture : Texture
    {
        RenderTexture() { }
    }

    public sealed class Font : Object
    {
        Font() { }

        public Material material { get; private set; }

        /// <summary>A dynamic font named after the first requested face, drawn with the text shader.</summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            if (fontnames == null || fontnames.Length == 0) throw new ArgumentException("No font names given.");
            Font f = new Font { name = fontnames[0] };
            f.material = new Material(Shader.FontShader) { name = "Font Material" };
            return f;
        }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public TextAlignment alignment { get; set; } = TextAlignment.Left;
        public Color color { get; set; } = Color.white;

        // A TextMesh needs a MeshRenderer to be seen, so Unity adds one with it.
        internal override void OnAttached()
        {
            if (go.GetComponent<MeshRenderer>() == null) go.AddComponent<MeshRenderer>();
        }
    }

    /// <summary>Shared box maths: the world AABB of a box under a transform matrix.</summary>
    static class Geometry
    {
        internal static Bounds WorldAabb(Matrix4x4 m, Vector3 center, Vector3 extents)
        {
            Vector3 c = m.MultiplyPoint3x4(center);
            Vector3 ax = m.MultiplyVector(new Vector3(extents.x, 0f, 0f));
            Vector3 ay = m.MultiplyVector(new Vector3(0f, extents.y, 0f));
            Vector3 az = m.MultiplyVector(new Vector3(0f, 0f, extents.z));
            Vector3 e = new Vector3(
                Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            return new Bounds(c, e * 2f);
        }
    }
}
