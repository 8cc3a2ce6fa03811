/* Stand-in for Unity's colliders: Collider (enabled, isTrigger, world bounds, material, attached
 * rigidbody), BoxCollider (sized to the MeshFilter's mesh when added), SphereCollider,
 * CapsuleCollider (along Y), MeshCollider, and PhysicMaterial. Each shape answers a ray exactly,
 * in world units: boxes and meshes in their local frame (scale and rotation included), spheres and
 * capsules in world space. Mesh rays walk a bounding volume hierarchy cached per mesh version. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PhysicMaterialCombine { Average, Minimum, Multiply, Maximum }

    public sealed class PhysicMaterial : Object
    {
        public PhysicMaterial(string name) { this.name = name; }

        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public PhysicMaterialCombine frictionCombine { get; set; } = PhysicMaterialCombine.Average;
    }

    public abstract class Collider : Component
    {
        bool on = true;
        Rigidbody body;
        int bodySeen = -1;

        // Broad-phase bookkeeping, owned by Physics.
        internal bool queued, inGrid, inBig;
        internal int x0, z0, x1, z1, stamp;
        internal Bounds gridBounds;

        public bool enabled { get => on; set => on = value; }
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }

        /// <summary>The world-space box around the shape.</summary>
        public Bounds bounds => WorldBounds();

        /// <summary>The nearest Rigidbody on this object or an ancestor.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                if (bodySeen != Physics.hierarchyVersion)
                {
                    body = null;
                    for (Transform t = transform; t != null && body == null; t = t.par) body = t.go.GetComponent<Rigidbody>();
                    bodySeen = Physics.hierarchyVersion;
                }
                return body;
            }
        }

        internal bool Usable => on && !destroyed && go.hierActive;

        internal abstract Bounds WorldBounds();

        /// <summary>The first entry of the ray (unit direction d) into the shape within maxT; a ray from inside misses.</summary>
        internal abstract bool Raycast(Vector3 o, Vector3 d, float maxT, out float t, out Vector3 normal);

        internal override void OnAttached()
        {
            (go.colliders ?? (go.colliders = new List<Collider>())).Add(this);
            Physics.Added(this);
        }

        internal override void OnRemoved()
        {
            go.colliders.Remove(this);
            if (go.colliders.Count == 0) go.colliders = null;
            Physics.Removed(this);
        }

        // Largest stretch the transform gives each local axis.
        internal Vector3 AxisScales()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            return new Vector3(m.MultiplyVector(Vector3.right).magnitude, m.MultiplyVector(Vector3.up).magnitude, m.MultiplyVector(Vector3.forward).magnitude);
        }

        internal static bool SphereHit(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            // Solved from the ray's closest approach, not from |o - c|² - r², which loses the
            // radius to float rounding when the ray starts kilometres away.
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d);
            float disc = r * r - (oc - d * b).sqrMagnitude;
            t = 0f;
            if (disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            return t >= 0f;
        }
    }

    public sealed class BoxCollider : Collider
    {
        Vector3 c, s = Vector3.one;

        public Vector3 center { get => c; set { c = value; Physics.Moved(this); } }
        public Vector3 size { get => s; set { s = value; Physics.Moved(this); } }

        // Added beside a mesh, the box takes the mesh's bounds, as Unity does.
        internal override void OnAttached()
        {
            Mesh m = go.GetComponent<MeshFilter>()?.sharedMesh;
            if (m != null) { c = m.bounds.center; s = m.bounds.size; }
            base.OnAttached();
        }

        Vector3 Extents => new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)) * 0.5f;

        internal override Bounds WorldBounds() => Geometry.WorldAabb(transform.localToWorldMatrix, c, Extents);

        internal override bool Raycast(Vector3 o, Vector3 d, float maxT, out float t, out Vector3 normal)
        {
            Matrix4x4 inv = transform.worldToLocalMatrix;
            // Not normalizing the local direction keeps t in world units.
            Vector3 lo = inv.MultiplyPoint3x4(o), ld = inv.MultiplyVector(d);
            Vector3 e = Extents;
            normal = Vector3.zero;
            t = 0f;
            if (!Slab(lo, ld, c - e, c + e, maxT, out t, out int axis, out float sign)) return false;
            Vector3 n = Vector3.zero;
            n[axis] = sign;
            normal = inv.transpose.MultiplyVector(n).normalized;
            return true;
        }

        /// <summary>Ray against an axis-aligned box: the entry distance and the face entered.</summary>
        internal static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxT, out float tEnter, out int axis, out float sign)
        {
            tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            axis = 0;
            sign = -1f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float ta = (min[i] - o[i]) / d[i], tb = (max[i] - o[i]) / d[i];
                float faceSign = -1f;
                if (ta > tb) { float x = ta; ta = tb; tb = x; faceSign = 1f; }
                if (ta > tEnter) { tEnter = ta; axis = i; sign = faceSign; }
                if (tb < tExit) tExit = tb;
            }
            return tEnter <= tExit && tEnter >= 0f && tEnter <= maxT;
        }
    }

    public sealed class SphereCollider : Collider
    {
        Vector3 c;
        float r = 0.5f;

        public Vector3 center { get => c; set { c = value; Physics.Moved(this); } }
        public float radius { get => r; set { r = value; Physics.Moved(this); } }

        void World(out Vector3 wc, out float wr)
        {
            Vector3 sc = AxisScales();
            wc = transform.TransformPoint(c);
            wr = Mathf.Abs(r) * Mathf.Max(sc.x, Mathf.Max(sc.y, sc.z));
        }

        internal override Bounds WorldBounds()
        {
            World(out Vector3 wc, out float wr);
            return new Bounds(wc, Vector3.one * (2f * wr));
        }

        internal override bool Raycast(Vector3 o, Vector3 d, float maxT, out float t, out Vector3 normal)
        {
            World(out Vector3 wc, out float wr);
            normal = Vector3.zero;
            t = 0f;
            if ((o - wc).sqrMagnitude <= wr * wr) return false;
            if (!SphereHit(o, d, wc, wr, out t) || t > maxT) return false;
            normal = (o + d * t - wc).normalized;
            return true;
        }
    }

    /// <summary>A capsule along the local Y axis: height includes both caps.</summary>
    public sealed class CapsuleCollider : Collider
    {
        Vector3 c;
        float r = 0.5f, h = 2f;

        public Vector3 center { get => c; set { c = value; Physics.Moved(this); } }
        public float radius { get => r; set { r = value; Physics.Moved(this); } }
        public float height { get => h; set { h = value; Physics.Moved(this); } }

        // The cap centres and radius in world space: the axis scale stretches the height, the
        // larger of the other two scales the radius.
        void World(out Vector3 a, out Vector3 b, out float wr)
        {
            Vector3 sc = AxisScales();
            wr = Mathf.Abs(r) * Mathf.Max(sc.x, sc.z);
            float half = Mathf.Max(0f, Mathf.Abs(h) * 0.5f * sc.y - wr);
            Vector3 wc = transform.TransformPoint(c);
            Vector3 axis = transform.localToWorldMatrix.MultiplyVector(Vector3.up).normalized;
            a = wc - axis * half;
            b = wc + axis * half;
        }

        internal override Bounds WorldBounds()
        {
            World(out Vector3 a, out Vector3 b, out float wr);
            Vector3 e = Vector3.one * wr;
            Vector3 min = Vector3.Min(a, b) - e, max = Vector3.Max(a, b) + e;
            return new Bounds((min + max) * 0.5f, max - min);
        }

        internal override bool Raycast(Vector3 o, Vector3 d, float maxT, out float t, out Vector3 normal)
        {
            World(out Vector3 a, out Vector3 b, out float wr);
            t = 0f;
            normal = Vector3.zero;
            // The ray starts again just short of the capsule's bounding sphere, so the quadratics
            // below work on small numbers even when the ray comes from far away.
            float t0 = Mathf.Max(0f, Vector3.Dot((a + b) * 0.5f - o, d) - (b - a).magnitude * 0.5f - wr - 1f);
            o += d * t0;
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba);
            // From inside: no hit.
            float along = baba > 0f ? Mathf.Clamp01(Vector3.Dot(oa, ba) / baba) : 0f;
            if ((o - (a + ba * along)).sqrMagnitude <= wr * wr) return false;

            // The capsule is the union of both end spheres and the finite cylinder between them,
            // so the first entry is the nearest of their entries.
            float best = float.PositiveInfinity;
            if (SphereHit(o, d, a, wr, out float ta)) best = ta;
            if (SphereHit(o, d, b, wr, out float tb) && tb < best) best = tb;
            if (baba > 0f)
            {
                float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
                float qa = baba - bard * bard, qb = baba * rdoa - baoa * bard, qc = baba * oaoa - baoa * baoa - wr * wr * baba;
                float disc = qb * qb - qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float tc = (-qb - Mathf.Sqrt(disc)) / qa;
                    float y = baoa + tc * bard;
                    if (tc >= 0f && y > 0f && y < baba && tc < best) best = tc;
                }
            }
            if (best + t0 > maxT) return false;
            t = best + t0;
            Vector3 p = o + d * best;
            float k = baba > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ba) / baba) : 0f;
            normal = (p - (a + ba * k)).normalized;
            return true;
        }
    }

    public sealed class MeshCollider : Collider
    {
        Mesh m;
        int seenVersion = -1;

        public Mesh sharedMesh { get => m; set { m = value; Physics.Moved(this); } }

        /// <summary>Rays test the mesh's own triangles whether convex or not.</summary>
        public bool convex { get; set; }

        /// <summary>True once per change of the mesh's geometry (or of which mesh it is).</summary>
        internal bool MeshChanged()
        {
            int v = Object.Dead(m) ? -2 : m.version;
            if (v == seenVersion) return false;
            seenVersion = v;
            return true;
        }

        MeshBvh Bvh()
        {
            if (Object.Dead(m)) return null;
            if (m.bvh == null || m.bvh.version != m.version) m.bvh = new MeshBvh(m);
            return m.bvh;
        }

        internal override Bounds WorldBounds()
        {
            MeshBvh bvh = Bvh();
            if (bvh == null || bvh.Empty) return new Bounds(transform.position, Vector3.zero);
            return Geometry.WorldAabb(transform.localToWorldMatrix, (bvh.Min + bvh.Max) * 0.5f, (bvh.Max - bvh.Min) * 0.5f);
        }

        internal override bool Raycast(Vector3 o, Vector3 d, float maxT, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            MeshBvh bvh = Bvh();
            if (bvh == null || bvh.Empty) return false;
            // Facing is judged in the mesh's own frame: dot(d, n) keeps its sign through the
            // transform (n goes by the inverse transpose), so a mirroring scale needs no care.
            Matrix4x4 inv = transform.worldToLocalMatrix;
            if (!bvh.Raycast(inv.MultiplyPoint3x4(o), inv.MultiplyVector(d), maxT, out t, out Vector3 ln)) return false;
            normal = inv.transpose.MultiplyVector(ln).normalized;
            return true;
        }
    }

    /// <summary>
    /// A bounding volume hierarchy over a mesh's triangles (all submeshes), built for one version
    /// of the mesh. Nodes split at the centroid midpoint of their longest axis, or at the median
    /// when that split is lopsided, so depth stays logarithmic.
    /// </summary>
    sealed class MeshBvh
    {
        internal readonly int version;
        readonly Vector3[] v;
        readonly int[] tri;        // three vertex indices per triangle
        int[] ids;                 // triangle order, leaves hold contiguous runs
        Vector3[] nMin, nMax;
        int[] nStart, nCount, nLeft; // nLeft < 0 for a leaf; the right child is nLeft + 1
        int nodes;
        Vector3[] cMin, cMax, cent;
        float[] keys;

        internal Vector3 Min => nMin[0];
        internal Vector3 Max => nMax[0];
        internal bool Empty => tri.Length == 0;

        internal MeshBvh(Mesh mesh)
        {
            version = mesh.version;
            v = mesh.vertices;
            // Vertices cut short after the triangles were set leave some pointing nowhere; skip those.
            // Flat triangles (two corners in one spot, as at a lathe's tip) go too, as PhysX drops
            // them: a ray through one meets it at a rounding-error determinant and a made-up distance.
            int[] all = mesh.triangles;
            List<int> kept = new List<int>(all.Length);
            for (int i = 0; i + 2 < all.Length; i += 3)
            {
                if (all[i] >= v.Length || all[i + 1] >= v.Length || all[i + 2] >= v.Length) continue;
                Vector3 e1 = v[all[i + 1]] - v[all[i]], e2 = v[all[i + 2]] - v[all[i]];
                if (Vector3.Cross(e1, e2).sqrMagnitude <= 1e-12f * e1.sqrMagnitude * e2.sqrMagnitude) continue;
                kept.Add(all[i]); kept.Add(all[i + 1]); kept.Add(all[i + 2]);
            }
            tri = kept.ToArray();
            int n = tri.Length / 3;
            ids = new int[n];
            cMin = new Vector3[n];
            cMax = new Vector3[n];
            cent = new Vector3[n];
            keys = new float[n];
            for (int i = 0; i < n; i++)
            {
                Vector3 a = v[tri[3 * i]], b = v[tri[3 * i + 1]], c = v[tri[3 * i + 2]];
                ids[i] = i;
                cMin[i] = Vector3.Min(a, Vector3.Min(b, c));
                cMax[i] = Vector3.Max(a, Vector3.Max(b, c));
                cent[i] = (a + b + c) / 3f;
            }
            int cap = Math.Max(1, 2 * n);
            nMin = new Vector3[cap]; nMax = new Vector3[cap];
            nStart = new int[cap]; nCount = new int[cap]; nLeft = new int[cap];
            nodes = 1;
            if (n == 0) { nLeft[0] = -1; return; }
            Build(0, 0, n);
            cMin = cMax = cent = null;
            keys = null;
        }

        void Build(int node, int lo, int hi)
        {
            Vector3 bmin = cMin[ids[lo]], bmax = cMax[ids[lo]], pmin = cent[ids[lo]], pmax = pmin;
            for (int i = lo + 1; i < hi; i++)
            {
                int id = ids[i];
                bmin = Vector3.Min(bmin, cMin[id]); bmax = Vector3.Max(bmax, cMax[id]);
                pmin = Vector3.Min(pmin, cent[id]); pmax = Vector3.Max(pmax, cent[id]);
            }
            nMin[node] = bmin; nMax[node] = bmax;
            nStart[node] = lo; nCount[node] = hi - lo; nLeft[node] = -1;
            int count = hi - lo;
            if (count <= 4) return;
            Vector3 ext = pmax - pmin;
            int axis = ext.x >= ext.y && ext.x >= ext.z ? 0 : (ext.y >= ext.z ? 1 : 2);
            if (ext[axis] <= 0f) return;  // every centroid in one spot: nothing to split on

            float mid = (pmin[axis] + pmax[axis]) * 0.5f;
            int i0 = lo, i1 = hi - 1;
            while (i0 <= i1)
            {
                if (cent[ids[i0]][axis] < mid) i0++;
                else { int x = ids[i0]; ids[i0] = ids[i1]; ids[i1] = x; i1--; }
            }
            int split = i0;
            int least = Math.Max(1, count / 8);
            if (split - lo < least || hi - split < least)
            {
                for (int i = lo; i < hi; i++) keys[i] = cent[ids[i]][axis];
                Array.Sort(keys, ids, lo, count);
                split = lo + count / 2;
            }
            int left = nodes;
            nodes += 2;
            nLeft[node] = left;
            Build(left, lo, split);
            Build(left + 1, split, hi);
        }

        /// <summary>The nearest front-facing triangle the ray meets within maxT.</summary>
        internal bool Raycast(Vector3 o, Vector3 d, float maxT, out float tHit, out Vector3 normal)
        {
            tHit = maxT;
            normal = Vector3.zero;
            bool hit = false;
            int[] stack = new int[128];
            int sp = 0;
            stack[sp++] = 0;
            while (sp > 0)
            {
                int node = stack[--sp];
                if (!Overlaps(o, d, nMin[node], nMax[node], tHit)) continue;
                if (nLeft[node] >= 0)
                {
                    if (sp + 2 > stack.Length) Array.Resize(ref stack, stack.Length * 2);
                    stack[sp++] = nLeft[node];
                    stack[sp++] = nLeft[node] + 1;
                    continue;
                }
                for (int k = nStart[node], end = k + nCount[node]; k < end; k++)
                {
                    int t3 = 3 * ids[k];
                    Vector3 a = v[tri[t3]], e1 = v[tri[t3 + 1]] - a, e2 = v[tri[t3 + 2]] - a;
                    // Möller–Trumbore. det > 0 exactly when the ray meets the face from the side
                    // Cross(e1, e2) points to, which is Unity's front.
                    Vector3 p = Vector3.Cross(d, e2);
                    float det = Vector3.Dot(e1, p);
                    if (det <= 0f) continue;
                    float inv = 1f / det;
                    Vector3 s = o - a;
                    float u = Vector3.Dot(s, p) * inv;
                    if (u < 0f || u > 1f) continue;
                    Vector3 q = Vector3.Cross(s, e1);
                    float w = Vector3.Dot(d, q) * inv;
                    if (w < 0f || u + w > 1f) continue;
                    float t = Vector3.Dot(e2, q) * inv;
                    if (t < 0f || t > tHit) continue;
                    tHit = t;
                    normal = Vector3.Cross(e1, e2);
                    hit = true;
                }
            }
            return hit;
        }

        internal static bool Overlaps(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxT)
        {
            float t0 = 0f, t1 = maxT;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float ta = (min[i] - o[i]) / d[i], tb = (max[i] - o[i]) / d[i];
                if (ta > tb) { float x = ta; ta = tb; tb = x; }
                if (ta > t0) t0 = ta;
                if (tb < t1) t1 = tb;
                if (t0 > t1) return false;
            }
            return true;
        }
    }
}
