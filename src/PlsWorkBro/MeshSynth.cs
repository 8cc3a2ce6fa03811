/*
 * Builds meshes in code. ProfileBro collects a 2D outline of (radius, height) points, each flagged
 * hard or smooth, and ShapeBro.Lathe spins that outline around the Y axis, splitting hard points
 * so creases stay sharp. Flat unwelds a mesh so every face shades flat. MeshBro gathers quads,
 * boxes, rotated boxes and transformed meshes into its own lists, and Build merges several
 * MeshBros into one mesh with one submesh each.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

    // smoothing a round lathe just made the sides all wrong
    public sealed class ProfileBro
    {
        /// <summary>
        /// Parallel lists: Pts[i] is (radius, height) and Hard[i] is its crease flag.
        /// </summary>
        public readonly List<Vector2> Pts = new List<Vector2>();
        public readonly List<bool> Hard = new List<bool>();

        public ProfileBro Add(float r, float h, bool hard)
        {
            r = Mathf.Max(0f, r);
            Vector2 p = new Vector2(r, h);
            int n = Pts.Count - 1;
            // A point closer than 1e-4 to the previous one is merged into it, and its hard flag is
            // ORed in, so an arc that starts on the last corner adds no duplicate.
            if (n >= 0 && (Pts[n] - p).sqrMagnitude < 1e-8f)
            {
                if (hard) Hard[n] = true;
                return this;
            }
            Pts.Add(p);
            Hard.Add(hard);
            return this;
        }

        // hard point so shading keeps the edge sharp
        public ProfileBro Corner(float r, float h)
        {
            return Add(r, h, true);
        }

        public ProfileBro Arc(float cr, float ch, float rad, float a0, float a1, int n)
        {
            // Adds n+1 smooth points on the circle centred at (cr, ch) from a0 to a1 degrees. With
            // -90..90 and n=6, it steps 30° from (0,-1) through (1,0) to (0,1).
            for (int i = 0; i <= n; i++)
            {
                float a = Mathf.Lerp(a0, a1, i / (float)n) * Mathf.Deg2Rad;
                Add(cr + rad * Mathf.Cos(a), ch + rad * Mathf.Sin(a), false);
            }
            return this;
        }
    }

    public static class ShapeBro
    {
        // spins a little outline thing around to make a round shape smooth sorda
        public static Mesh Lathe(ProfileBro pr, int seg)
        {
            // Needs at least two profile points.
            int pc = pr.Pts.Count;
            Vector2[] dir = new Vector2[pc - 1];
            for (int i = 0; i < pc - 1; i++)
            {
                Vector2 d = pr.Pts[i + 1] - pr.Pts[i];
                float l = d.magnitude;
                // Each segment's normal is its direction turned clockwise, (dy, -dx)/length, so a
                // profile climbing at radius 1 faces outward (1,0) and one running out along the
                // bottom faces (0,-1). A zero-length segment gets up.
                dir[i] = l > 1e-6f ? new Vector2(d.y, -d.x) / l : Vector2.up;
            }

            List<Vector2> pts = new List<Vector2>();
            List<Vector2> nms = new List<Vector2>();
            List<bool> tip = new List<bool>();
            for (int i = 0; i < pc; i++)
            {
                Vector2 a = i > 0 ? dir[i - 1] : dir[0];
                Vector2 b = i < pc - 1 ? dir[i] : dir[pc - 2];
                // An interior hard point is emitted twice, first with the incoming normal and then
                // with the outgoing one; a smooth point averages the two, falling back to the
                // incoming normal when they cancel. End points use their single segment.
                if (pr.Hard[i] && i > 0 && i < pc - 1)
                {
                    pts.Add(pr.Pts[i]); nms.Add(a); tip.Add(false);
                    pts.Add(pr.Pts[i]); nms.Add(b); tip.Add(true);
                }
                else
                {
                    Vector2 m = a + b;
                    m = m.sqrMagnitude < 1e-6f ? a : m.normalized;
                    pts.Add(pr.Pts[i]); nms.Add(m); tip.Add(true);
                }
            }

            int rings = pts.Count;
            // One extra column duplicates the seam at 2π, so u can reach 1 without wrapping.
            int cols = seg + 1;
            Vector3[] v = new Vector3[rings * cols];
            Vector3[] n = new Vector3[rings * cols];
            Vector2[] u = new Vector2[rings * cols];
            for (int i = 0; i < rings; i++)
                for (int j = 0; j <= seg; j++)
                {
                    float a = (j / (float)seg) * Mathf.PI * 2f;
                    float ca = Mathf.Cos(a), sa = Mathf.Sin(a);
                    int k = i * cols + j;
                    v[k] = new Vector3(pts[i].x * ca, pts[i].y, pts[i].x * sa);
                    n[k] = new Vector3(nms[i].x * ca, nms[i].y, nms[i].x * sa).normalized;
                    u[k] = new Vector2(j / (float)seg, i / (float)(rings - 1));
                }

            List<int> tri = new List<int>();
            for (int i = 0; i < rings - 1; i++)
            {
                // No strip is built from the first copy of a hard point to its twin, since both
                // sit at the same spot. For Cylinder, the two middle corners split, giving 6 rings
                // with strips 0→1 (bottom cap), 2→3 (side) and 4→5 (top cap).
                if (!tip[i]) continue; // second point at a corner starts new ring of normals
                for (int j = 0; j < seg; j++)
                {
                    int a0 = i * cols + j, a1 = a0 + 1, b0 = (i + 1) * cols + j, b1 = b0 + 1;
                    tri.Add(a0); tri.Add(b0); tri.Add(b1);
                    tri.Add(a0); tri.Add(b1); tri.Add(a1);
                }
            }

            Mesh m2 = new Mesh();
            m2.name = "Lathe";
            m2.vertices = v;
            m2.normals = n;
            m2.uv = u;
            m2.triangles = tri.ToArray();
            m2.RecalculateBounds();
            return m2;
        }

        // flat truck body so no smooth grass things
        public static Mesh Flat(Mesh src)
        {
            Vector3[] sv = src.vertices; Vector2[] su = src.uv; int[] st = src.triangles;
            Vector3[] v = new Vector3[st.Length];
            Vector2[] u = new Vector2[st.Length];
            int[] t = new int[st.Length];
            // Every triangle corner gets its own vertex, so RecalculateNormals produces per-face
            // normals; a missing uv becomes zero.
            for (int i = 0; i < st.Length; i++) { v[i] = sv[st[i]]; u[i] = su.Length > st[i] ? su[st[i]] : Vector2.zero; t[i] = i; }
            Mesh m = new Mesh();
            m.name = "Flat";
            m.vertices = v; m.uv = u; m.triangles = t;
            m.RecalculateNormals();
            m.RecalculateBounds();
            // The source mesh is destroyed, so callers must use only the returned mesh.
            UnityEngine.Object.DestroyImmediate(src);
            return m;
        }

        // real circle high on pole was very bad shape
        public static Mesh LowSphere()
        {
            // Unit-radius sphere from 7 profile points and 10 segments around.
            return Lathe(new ProfileBro().Arc(0f, 0f, 1f, -90f, 90f, 6), 10);
        }

        public static Mesh Cylinder(int seg)
        {
            // Radius 1, height 0 to 1, with flat caps, because all four points are corners.
            return Lathe(new ProfileBro().Corner(0f, 0f).Corner(1f, 0f).Corner(1f, 1f).Corner(0f, 1f), seg);
        }
    }

    public sealed class MeshBro
    {
        /// <summary>
        /// Scales for planar uvs, which are measured in mesh units from each quad's first corner.
        /// </summary>
        private readonly float su;
        private readonly float sv;
        private readonly List<Vector3> v = new List<Vector3>();
        private readonly List<Vector3> n = new List<Vector3>();
        private readonly List<Vector2> uv = new List<Vector2>();
        private readonly List<int> t = new List<int>();

        public MeshBro(float uScale = 1f, float vScale = 1f)
        {
            su = uScale;
            sv = vScale;
        }

        private void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 outward)
        {
            Vector3 e0 = b - a, e1 = d - a;
            Vector3 gx, gz;
            // Of the edges a→b and a→d, the one that changes more in y becomes the v axis, so
            // walls get v running up.
            if (Mathf.Abs(e0.y) > Mathf.Abs(e1.y)) { gx = e1; gz = e0; } else { gx = e0; gz = e1; }
            gx.Normalize(); gz.Normalize();
            // If a, b, c wind against outward, b and d swap to flip the winding.
            // Plane(0,0,0,2,3,true) gives cross (0,6,0), which points up, so no swap occurs, and
            // c's uv is (3,2).
            if (Vector3.Dot(Vector3.Cross(b - a, c - a), outward) < 0f) { Vector3 s = b; b = d; d = s; }
            int o = v.Count;
            Vector3[] p = new Vector3[] { a, b, c, d };
            for (int i = 0; i < 4; i++)
            {
                v.Add(p[i]);
                n.Add(outward);
                Vector3 q = p[i] - a;
                uv.Add(new Vector2(Vector3.Dot(q, gx) * su, Vector3.Dot(q, gz) * sv));
            }
            t.Add(o); t.Add(o + 1); t.Add(o + 2);
            t.Add(o); t.Add(o + 2); t.Add(o + 3);
        }

        public void Plane(float y, float xa, float za, float xb, float zb, bool up)
        {
            Quad(new Vector3(xa, y, za), new Vector3(xa, y, zb), new Vector3(xb, y, zb), new Vector3(xb, y, za),
                 up ? Vector3.up : Vector3.down);
        }

        /// <summary>
        /// Axis-aligned box from corner mn to corner mx; each flag adds or leaves out that group of
        /// faces.
        /// </summary>
        public void Box(Vector3 mn, Vector3 mx, bool top = true, bool bottom = true, bool sides = true)
        {
            if (sides)
            {
                Quad(new Vector3(mx.x, mn.y, mn.z), new Vector3(mx.x, mx.y, mn.z), new Vector3(mx.x, mx.y, mx.z), new Vector3(mx.x, mn.y, mx.z), Vector3.right);
                Quad(new Vector3(mn.x, mn.y, mx.z), new Vector3(mn.x, mx.y, mx.z), new Vector3(mn.x, mx.y, mn.z), new Vector3(mn.x, mn.y, mn.z), Vector3.left);
                Quad(new Vector3(mn.x, mn.y, mx.z), new Vector3(mx.x, mn.y, mx.z), new Vector3(mx.x, mx.y, mx.z), new Vector3(mn.x, mx.y, mx.z), Vector3.forward);
                Quad(new Vector3(mx.x, mn.y, mn.z), new Vector3(mn.x, mn.y, mn.z), new Vector3(mn.x, mx.y, mn.z), new Vector3(mx.x, mx.y, mn.z), Vector3.back);
            }
            if (top) Quad(new Vector3(mn.x, mx.y, mn.z), new Vector3(mn.x, mx.y, mx.z), new Vector3(mx.x, mx.y, mx.z), new Vector3(mx.x, mx.y, mn.z), Vector3.up);
            if (bottom) Quad(new Vector3(mn.x, mn.y, mn.z), new Vector3(mx.x, mn.y, mn.z), new Vector3(mx.x, mn.y, mx.z), new Vector3(mn.x, mn.y, mx.z), Vector3.down);
        }

        private static Vector3 Xf(Vector3 c, Quaternion q, float x, float y, float z)
        {
            return c + q * new Vector3(x, y, z);
        }
        
        /// <summary>
        /// Box centred at c, of full size, turned yaw degrees about Y; the top and bottom keep
        /// world up and down normals, since yaw never tilts them.
        /// </summary>
        public void OBox(Vector3 c, float yaw, Vector3 size, bool top, bool bottom, bool sides)
        {
            Quaternion qr = Quaternion.Euler(0f, yaw, 0f);
            Vector3 e = size * 0.5f;
            float x0 = -e.x, x1 = e.x, y0 = -e.y, y1 = e.y, z0 = -e.z, z1 = e.z;
            if (sides)
            {
                Quad(Xf(c,qr,x1,y0,z0), Xf(c,qr,x1,y1,z0), Xf(c,qr,x1,y1,z1), Xf(c,qr,x1,y0,z1), qr * Vector3.right);
                Quad(Xf(c,qr,x0,y0,z1), Xf(c,qr,x0,y1,z1), Xf(c,qr,x0,y1,z0), Xf(c,qr,x0,y0,z0), qr * Vector3.left);
                Quad(Xf(c,qr,x0,y0,z1), Xf(c,qr,x1,y0,z1), Xf(c,qr,x1,y1,z1), Xf(c,qr,x0,y1,z1), qr * Vector3.forward);
                Quad(Xf(c,qr,x1,y0,z0), Xf(c,qr,x0,y0,z0), Xf(c,qr,x0,y1,z0), Xf(c,qr,x1,y1,z0), qr * Vector3.back);
            }
            if (top)    Quad(Xf(c,qr,x0,y1,z0), Xf(c,qr,x0,y1,z1), Xf(c,qr,x1,y1,z1), Xf(c,qr,x1,y1,z0), Vector3.up);
            if (bottom) Quad(Xf(c,qr,x0,y0,z0), Xf(c,qr,x1,y0,z0), Xf(c,qr,x1,y0,z1), Xf(c,qr,x0,y0,z1), Vector3.down);
        }
        
        public void AddMesh(Mesh src, Matrix4x4 m)
        {
            Vector3[] sv = src.vertices;
            Vector3[] sn = src.normals;
            Vector2[] su = src.uv;
            int[] st = src.triangles;
            int o = v.Count;
            // Normals go through the inverse transpose, so they stay perpendicular under
            // non-uniform scale; a missing normal becomes up, a missing uv zero.
            Matrix4x4 nm = m.inverse.transpose;
            for (int i = 0; i < sv.Length; i++)
            {
                v.Add(m.MultiplyPoint3x4(sv[i]));
                n.Add(i < sn.Length ? nm.MultiplyVector(sn[i]).normalized : Vector3.up);
                uv.Add(i < su.Length ? su[i] : Vector2.zero);
            }
            // Indices shift by the vertex count already present; all of the source's submeshes
            // land in this one list.
            for (int i = 0; i < st.Length; i++) t.Add(o + st[i]);
        }

        public Mesh ToMesh(string name)
        {
            return Build(name, this);
        }

        // merged shapes with submesh triangle split
        public static Mesh Build(string name, params MeshBro[] parts)
        {
            int tot = 0;
            for (int i = 0; i < parts.Length; i++) tot += parts[i].v.Count;
            // Returns null when no part has any vertex.
            if (tot == 0) return null;
            List<Vector3> v = new List<Vector3>(tot);
            List<Vector3> n = new List<Vector3>(tot);
            List<Vector2> u = new List<Vector2>(tot);
            for (int i = 0; i < parts.Length; i++)
            {
                v.AddRange(parts[i].v);
                n.AddRange(parts[i].n);
                u.AddRange(parts[i].uv);
            }
            Mesh m = new Mesh();
            m.name = name;
            // Past 65000 vertices the mesh switches to 32-bit indices, since 16-bit ones stop at
            // 65535.
            if (tot > 65000) m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            m.SetVertices(v);
            m.SetNormals(n);
            m.SetUVs(0, u);
            m.subMeshCount = parts.Length;
            int off = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                List<int> tr = new List<int>(parts[i].t.Count);
                // Each part becomes submesh i with indices shifted by the vertices of earlier
                // parts; with parts of 4 and 8 vertices, the second part's index 0 becomes 4.
                for (int j = 0; j < parts[i].t.Count; j++) tr.Add(parts[i].t[j] + off);
                m.SetTriangles(tr, i);
                off += parts[i].v.Count;
            }
            m.RecalculateBounds();
            return m;
        }
    }
