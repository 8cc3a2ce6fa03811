/*
 * Builds the walled city's scenery: seeded tree batches, house shells with roofs and small extras,
 * footprint and tree-spot filters, gate statues and gatehouses, and the guarded entry point.
 * Geometry goes into MeshBro or ChunkyMeshBro batches, and solid parts also get BoxColliders under
 * root or under a per-gatehouse object. WFootOK and WTreeOK share the placed list, so houses must
 * be accepted, which records their padded rectangle, before trees are tested against it.
 * MakeRoofMeshes must run before PlaceHouse, which reads roofMeshW and endsMeshW. CookWalled wraps
 * the whole build so a failure is logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;
using EventType = UnityEngine.EventType;
using Random = System.Random;

public static partial class SkibidiWorld
{
    /// <summary>
    /// Scatters one tree per point, drawing every random choice from a single seeded generator, so
    /// the same seed and point list give the same forest; adding or reordering a NextDouble call
    /// shifts every tree after it. Parts go into four batches (trunks, dark, light and pine leaves)
    /// that are spawned with their materials at the end.
    /// </summary>
    static void CookTreeSet(List<Vector3> pts, Material mD, Material mL, Material mP, Material mT, string tag, int seed, bool colliders, float showDist, float gy)
    {
        // Seven-sided template cone lathed from a profile through (0,0), (1,0) and (0,1); used for
        // the stacked pine tiers.
        Mesh cone = ShapeBro.Flat(ShapeBro.Lathe(new ProfileBro().Corner(0, 0).Corner(1, 0).Corner(0, 1), 7));
        // Seven-sided round blob lathed from a radius-1 arc swept from -90 to 90 degrees in three
        // steps; scaled, it forms crowns and foot bushes.
        Mesh disk = ShapeBro.Flat(ShapeBro.Lathe(new ProfileBro().Arc(0f, 0f, 1f, -90f, 90f, 3), 7));
        Mesh cyl = ShapeBro.Cylinder(6);
        ChunkyMeshBro trunks = new ChunkyMeshBro(70, 1, 1), leafD = new ChunkyMeshBro(70, 1, 1), leafL = new ChunkyMeshBro(70, 1, 1), leafP = new ChunkyMeshBro(70, 1, 1);
        GameObject cols = null;
        // One collider holder per set, parented to root, made only when colliders are requested.
        if (colliders) { cols = new GameObject(tag + "Cols"); cols.transform.SetParent(root.transform, false); }
        var rng = new Random(seed);
        for (int i = 0; i < pts.Count; i++)
        {
            // At is given the root x,z for every batch, so all parts of one tree are grouped by
            // its root position, not by where the crown ends up.
            Vector3 p = pts[i]; var tT = trunks.At(p.x, p.z); var tLD = leafD.At(p.x, p.z); var tLL = leafL.At(p.x, p.z); var tLP = leafP.At(p.x, p.z);
            // Size factor from 0.85 up to 1.35 that scales every part of the tree.
            float s = 0.85f + (float)rng.NextDouble() * 0.5f;
            Quaternion cyaw = Quaternion.Euler(0, (float)rng.NextDouble() * 360, 0);
            // Half the trees are pines: a straight trunk with four cone tiers.
            if (rng.NextDouble() < 0.5)
            {
                tT.AddMesh(cyl, Matrix4x4.TRS(p, cyaw, new Vector3(0.2f * s, 2.4f * s, 0.2f * s)));
                // hs is each tier's base height, rr its radius, hh its height, all times s; for s
                // = 1 the tiers start at 1.9, 3.1, 4.2 and 5.2 and narrow from radius 2 to 0.85.
                float[] hs = { 1.9f, 3.1f, 4.2f, 5.2f }; float[] rr = { 2.0f, 1.6f, 1.2f, 0.85f }; float[] hh = { 1.9f, 1.7f, 1.5f, 1.6f };
                for (int j = 0; j < 4; j++) tLP.AddMesh(cone, Matrix4x4.TRS(p + Vector3.up * (hs[j] * s), cyaw, new Vector3(rr[j] * s, hh[j] * s, rr[j] * s)));
            }
            else
            {
                // Broadleaf: the lower trunk leans 6 to 12 degrees about its local Z after the
                // random yaw.
                float lean = 6f + (float)rng.NextDouble() * 6f;
                // h2 is built from cyaw, not from h1, so its tilt is absolute: with lean 10 the
                // lower trunk tilts +10 degrees and the upper limb -16, bending back over the
                // base.
                Quaternion h1 = cyaw * Quaternion.Euler(0, 0, lean), h2 = cyaw * Quaternion.Euler(0, 0, -lean * 1.6f);
                // The fork sits 2.4*s along the leaned axis, the length the first trunk segment is
                // scaled to, and the tip 1.8*s further along the upper limb.
                Vector3 fork = p + h1 * new Vector3(0, 2.4f * s, 0);
                Vector3 tip = fork + h2 * new Vector3(0, 1.8f * s, 0);
                tT.AddMesh(cyl, Matrix4x4.TRS(p, h1, new Vector3(0.3f * s, 2.4f * s, 0.3f * s)));
                tT.AddMesh(cyl, Matrix4x4.TRS(fork, h2, new Vector3(0.24f * s, 1.8f * s, 0.24f * s)));
                // Two thin side branches start part-way up the lower trunk, one tilted 55 degrees
                // and one turned 90 degrees and tilted 50.
                tT.AddMesh(cyl, Matrix4x4.TRS(p + h1 * new Vector3(0, 1.6f * s, 0), cyaw * Quaternion.Euler(0, 0, -55), new Vector3(0.1f * s, 1.3f * s, 0.1f * s)));
                tT.AddMesh(cyl, Matrix4x4.TRS(p + h1 * new Vector3(0, 2.0f * s, 0), cyaw * Quaternion.Euler(0, 90, 50), new Vector3(0.09f * s, 1.1f * s, 0.09f * s)));
                // Spider-branch canopy: a quilt of big flat discs
                MeshBro bMesh = rng.NextDouble() < 0.3 ? tLL : tLD;
                // Crown centre is 1.5*s above the tip; the other discs are offset from it in the
                // tree's yawed frame.
                Vector3 ctr = tip + Vector3.up * (1.5f * s);
                bMesh.AddMesh(disk, Matrix4x4.TRS(ctr, cyaw, new Vector3(2.5f * s, 1.9f * s, 2.5f * s)));
                bMesh.AddMesh(disk, Matrix4x4.TRS(ctr + cyaw * new Vector3(1.5f * s, -0.3f * s, 0.4f * s), cyaw, new Vector3(1.7f * s, 1.4f * s, 1.7f * s)));
                bMesh.AddMesh(disk, Matrix4x4.TRS(ctr + cyaw * new Vector3(-1.4f * s, -0.2f * s, -0.5f * s), cyaw, new Vector3(1.6f * s, 1.3f * s, 1.6f * s)));
                bMesh.AddMesh(disk, Matrix4x4.TRS(ctr + cyaw * new Vector3(0.2f * s, 1.0f * s, 0.2f * s), cyaw, new Vector3(1.6f * s, 1.3f * s, 1.6f * s)));
            }
            if (rng.NextDouble() < 0.45) // a cluster of low blobs at the foot
            {
                // One or two blobs, each up to 1.6 from the root along either local axis and
                // lifted by 0.35 of its own scale.
                int n = 1 + rng.Next(2);
                for (int k = 0; k < n; k++)
                {
                    Vector3 o = cyaw * new Vector3((float)(rng.NextDouble() - 0.5) * 3.2f, 0, (float)(rng.NextDouble() - 0.5) * 3.2f);
                    float bigS = 0.7f + (float)rng.NextDouble() * 0.5f;
                    MeshBro b2 = rng.NextDouble() < 0.5 ? tLL : tLD;
                    b2.AddMesh(disk, Matrix4x4.TRS(p + o + Vector3.up * (0.35f * bigS), cyaw, new Vector3(1.1f * bigS, 0.8f * bigS, 1.1f * bigS)));
                }
            }
            // Every tree, of either kind, gets the same 0.7 by 4 by 0.7 collider centred 2 above
            // its root.
            if (cols) AddBox(cols, p + Vector3.up * 2f, new Vector3(0.7f, 4f, 0.7f));
        }
        // The templates are destroyed only after every tree has been added from them.
        UnityEngine.Object.DestroyImmediate(cone); UnityEngine.Object.DestroyImmediate(disk); UnityEngine.Object.DestroyImmediate(cyl);
        trunks.Spawn(tag + "Trunks", mT, true, showDist, gy); leafD.Spawn(tag + "LeafD", mD, true, showDist, gy); leafL.Spawn(tag + "LeafL", mL, true, showDist, gy); leafP.Spawn(tag + "LeafP", mP, true, showDist, gy);
    }

    // solid textured building part + its invisible collider
    static void SolidBox(MeshBro mb, Vector3 c, float yaw, Vector3 size)
    {
        // The visible box goes into the batch; the collider is a separate WCol object under root
        // with the same centre and yaw, so size is measured along the rotated axes.
        mb.OBox(c, yaw, size, true, false, true);
        var bo = new GameObject("WCol"); bo.transform.SetParent(root.transform, false);
        bo.transform.position = c; bo.transform.rotation = Quaternion.Euler(0, yaw, 0);
        bo.AddComponent<BoxCollider>().size = size;
    }

    // General low-poly face mesh from convex faces (used by the walled-city buildings)
    static Mesh MeshFromFaces(Vector3[][] faces, Vector3 inner, Vector2 uvScale, string name)
    {
        // Builds a flat-shaded mesh: each face gets its own vertices carrying the face normal, so
        // edges stay hard. Faces are triangles or quads; a quad is split as the fan (0,1,2),
        // (0,2,3).
        var V = new List<Vector3>(); var N = new List<Vector3>(); var U = new List<Vector2>(); var T = new List<int>();
        Vector2[] quv = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
        for (int f = 0; f < faces.Length; f++)
        {
            // Copy, so the flip below never reverses the caller's array.
            var f0 = (Vector3[])faces[f].Clone();
            // The normal comes from the first three vertices, so they must not be collinear.
            var n = Vector3.Cross(f0[1] - f0[0], f0[2] - f0[0]).normalized;
            Vector3 fc = Vector3.zero; for (int i = 0; i < f0.Length; i++) fc += f0[i]; fc /= f0.Length;
            if (Vector3.Dot(n, fc - inner) < 0f) { Array.Reverse(f0); n = -n; } // flip so the face points away from the inner point
            int b = V.Count;
            // UV corners cycle (0,0), (1,0), (1,1), (0,1) by vertex index, scaled by uvScale;
            // after a flip the corners land on the reversed vertices.
            for (int i = 0; i < f0.Length; i++) { V.Add(f0[i]); N.Add(n); U.Add(new Vector2(quv[i % 4].x * uvScale.x, quv[i % 4].y * uvScale.y)); }
            T.Add(b); T.Add(b + 1); T.Add(b + 2);
            if (f0.Length == 4) { T.Add(b); T.Add(b + 2); T.Add(b + 3); }
        }
        var m = new Mesh(); m.name = name;
        m.SetVertices(V); m.SetNormals(N); m.SetUVs(0, U); m.SetTriangles(T, 0); m.RecalculateBounds(); meshes.Add(m);
        return m;
    }

    /// <summary>
    /// Open cone of radius 0.5 and height 1 with no base cap: seg side triangles from rim to apex,
    /// e.g. seg 8 gives 45-degree slices. The inner point at y 0.3 lies inside, so every face turns
    /// outward.
    /// </summary>
    static Mesh MakeCone(int seg)
    {
        var faces = new Vector3[seg][];
        for (int i = 0; i < seg; i++)
        {
            float a0 = Mathf.PI * 2f * i / seg, a1 = Mathf.PI * 2f * (i + 1) / seg;
            faces[i] = new[] { new Vector3(Mathf.Cos(a0) * 0.5f, 0f, Mathf.Sin(a0) * 0.5f), new Vector3(Mathf.Cos(a1) * 0.5f, 0f, Mathf.Sin(a1) * 0.5f), new Vector3(0f, 1f, 0f) };
        }
        return MeshFromFaces(faces, new Vector3(0f, 0.3f, 0f), new Vector2(1f, 1f), "Cone");
    }

    /// <summary>
    /// Builds the shared roof templates for PlaceHouse: a unit prism over a 1 by 1 base at y 0 with
    /// its ridge at y 1 along x = 0. Must run before any house is placed.
    /// </summary>
    static void MakeRoofMeshes()
    {
        // roof triangles (ridge along local Z)
        var rf = new[] { new[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(-0.5f, 0, 0.5f), new Vector3(0f, 1f, 0.5f), new Vector3(0f, 1f, -0.5f) },
                     new[] { new Vector3(0.5f, 0, -0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(0f, 1f, 0.5f), new Vector3(0f, 1f, -0.5f) } };
        // Gable triangles at z -0.5 and +0.5 close the prism; their UVs are unscaled, while the
        // slopes repeat the texture three times.
        var ef = new[] { new[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, -0.5f), new Vector3(0f, 1f, -0.5f) },
                     new[] { new Vector3(-0.5f, 0, 0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(0f, 1f, 0.5f) } };
        Vector3 inner = new Vector3(0f, 0.3f, 0f);
        roofMeshW = MeshFromFaces(rf, inner, new Vector2(3f, 3f), "RoofW");
        endsMeshW = MeshFromFaces(ef, inner, Vector2.one, "EndsW");
    }

    /// <summary>
    /// Emits one house at ground height gy: a w by d by h wall box, a roof prism on top, one
    /// collider and, when both detail batches exist, a few position-keyed extras.
    /// </summary>
    static void PlaceHouse(MeshBro plaster, MeshBro roof, MeshBro ends, GameObject cols, float x, float z, float w, float d, float h, float rh, bool ridgeX, float gy)
    {
        plaster.Box(new Vector3(x - w * 0.5f, gy, z - d * 0.5f), new Vector3(x + w * 0.5f, gy + h, z + d * 0.5f), false, false, true);
        // One collider covers the walls plus 40 percent of the roof; e.g. h 6 and rh 4 give a 7.6
        // high box centred 3.8 above gy.
        AddBox(cols, new Vector3(x, gy + (h + rh * 0.4f) * 0.5f, z), new Vector3(w, h + rh * 0.4f, d));
        // roof as an exact prism: base = the eave rect, two triangles of the same height (the ridge included). Tiny overhang/outset.
        const float ov = 0.9f;
        // With ridgeX the prism turns 90 degrees about Y, so the scale swaps w and d to keep the
        // same footprint while the ridge runs along world X.
        Quaternion q = ridgeX ? Quaternion.Euler(0, 90, 0) : Quaternion.identity;
        // ov is added to the full width, so the eaves stick out 0.45 on each side.
        Vector3 scl = ridgeX ? new Vector3(d + ov, rh, w + ov) : new Vector3(w + ov, rh, d + ov);
        Matrix4x4 m = Matrix4x4.TRS(new Vector3(x, gy + h, z), q, scl);
        roof.AddMesh(roofMeshW, m); ends.AddMesh(endsMeshW, m);
        // details: a chimney, a post by the kerb and a low box - deterministic per house
        if (hdStone != null && hdWood != null)
        {
            // A value from 0 to 1 that depends only on x and z, so a house at the same spot always
            // gets the same extras.
            float key = Mathf.Abs(Mathf.Sin(x * 12.9898f + z * 78.233f));
            // Chimney when key > 0.35, 1.2 square, rising from the wall top to 1.4 above the
            // ridge; key 0.37 gives a chimney and the low box but no post.
            if (key > 0.35f) hdStone.Box(new Vector3(x + w * 0.22f - 0.6f, gy + h, z - 0.6f), new Vector3(x + w * 0.22f + 0.6f, gy + h + rh + 1.4f, z + 0.6f), true, false, true);
            if (key > 0.55f) hdWood.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(x + w * 0.5f + 0.9f, gy, z - d * 0.5f + 0.8f), Quaternion.identity, new Vector3(0.5f, 0.95f, 0.5f)));
            if (key < 0.4f) hdWood.Box(new Vector3(x - w * 0.5f - 1.3f, gy, z - d * 0.5f), new Vector3(x - w * 0.5f - 0.3f, gy + 0.9f, z - d * 0.5f + 1f), true, false, true);
        }
    }

    /// <summary>
    /// Picks batches from the chunked meshes by x,z; walls and gable ends share the plaster batch,
    /// and only the roof slopes use rg.
    /// </summary>
    static void PlaceHouseG(ChunkyMeshBro pg, ChunkyMeshBro rg, GameObject cols, float x, float z, float w, float d, float h, float rh, bool ridgeX, float gy)
    {
        MeshBro p = pg.At(x, z); PlaceHouse(p, rg.At(x, z), p, cols, x, z, w, d, h, rh, ridgeX, gy);
    }

    /// <summary>
    /// Distance from (px,pz) to the segment (s.x,s.y)-(s.z,s.w): project onto it, clamp to the
    /// ends, measure. E.g. segment (0,0)-(10,0): point (5,3) gives 3, point (-4,3) clamps to the
    /// start and gives 5.
    /// </summary>
    static float SegDist(float px, float pz, Vector4 s)
    {
        var a = new Vector2(s.x, s.y); var b = new Vector2(s.z, s.w); var p = new Vector2(px, pz); var ab = b - a;
        // The 0.01 floor stops a zero-length segment dividing by zero; such a segment then
        // measures to its start point.
        float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / Mathf.Max(0.01f, ab.sqrMagnitude));
        return (p - (a + ab * t)).magnitude;
    }

    /// <summary>
    /// True when the point is closer than pad to any ramp segment; an empty list reserves nothing.
    /// </summary>
    static bool WReserved(List<Vector4> ramps, float x, float z, float pad)
    {
        for (int i = 0; i < ramps.Count; i++) if (SegDist(x, z, ramps[i]) < pad) return true;
        return false;
    }

    // a building footprint, ramp-aware: no ramp axle/under-deck, keeps its order off the axle track, and rejects overlaps
    static bool WFootOK(float x, float z, float w, float d, List<Vector4> ramps, List<Vector4> placed)
    {
        // On success the footprint's rectangle, padded by 1, is appended to placed, so call this
        // once per building that is then actually placed; a rejection leaves the list unchanged.
        float r = Mathf.Sqrt(x * x + z * z);
        // Half the footprint's extent along the radial direction plus 1; e.g. x 100, z 0, w 10, d
        // 8 gives 6, so the 130 ring-street check rejects r from 119.4 to 140.6.
        float halfRadial = (Mathf.Abs(x) * w * 0.5f + Mathf.Abs(z) * d * 0.5f) / Mathf.Max(r, 1f) + 1f;
        float halfDiag = Mathf.Sqrt(w * w + d * d) * 0.5f;   // rotation-safe reach (a house may turn beyond axis-aligned)
        // Keeps the footprint's edge 7.5 clear of each axis line.
        if (Mathf.Abs(x) < w * 0.5f + 7.5f || Mathf.Abs(z) < d * 0.5f + 7.5f) return false;
        float[] rs = { 130f, 340f, 540f }; for (int i = 0; i < rs.Length; i++) if (Mathf.Abs(r - rs[i]) < halfRadial + 4.6f) return false;               // ring streets
        if (Mathf.Abs(r - 280f) < halfRadial + 5.2f) return false;                                                                                    // moat
        float[] ror = { W_RIN, W_RMID, W_ROUT }; for (int i = 0; i < ror.Length; i++) if (Mathf.Abs(r - ror[i]) < halfRadial + 10.5f) return false;      // walls
        // E.g. w 10 and d 8 give halfDiag about 6.4, so no ramp segment may come within about 12.2
        // of the centre.
        if (WReserved(ramps, x, z, halfDiag + 5.8f)) return false;                                                            // ramp axle + under-deck: a house that rotates to square there hides the slope
        float minx = x - w * 0.5f - 1f, minz = z - d * 0.5f - 1f, maxx = x + w * 0.5f + 1f, maxz = z + d * 0.5f + 1f;
        // Stored vectors are (minx, minz, maxx, maxz); the strict comparisons let padded
        // rectangles touch, so walls may stand 2 apart.
        for (int i = 0; i < placed.Count; i++) { var b = placed[i]; if (minx < b.z && maxx > b.x && minz < b.w && maxz > b.y) return false; }
        placed.Add(new Vector4(minx, minz, maxx, maxz)); return true;
    }

    /// <summary>
    /// Same zones as WFootOK with fixed clearances, plus 2 beyond any accepted house rectangle, 3
    /// from its wall; trees are not recorded, so they may stand close to one another.
    /// </summary>
    static bool WTreeOK(float x, float z, List<Vector4> ramps, List<Vector4> placed)
    {
        float r = Mathf.Sqrt(x * x + z * z);
        if (Mathf.Abs(x) < 9f || Mathf.Abs(z) < 9f) return false;
        float[] rs = { 130f, 340f, 540f }; for (int i = 0; i < rs.Length; i++) if (Mathf.Abs(r - rs[i]) < 6.5f) return false;
        if (Mathf.Abs(r - 280f) < 9f) return false;
        float[] ror = { W_RIN, W_RMID, W_ROUT }; for (int i = 0; i < ror.Length; i++) if (Mathf.Abs(r - ror[i]) < 10f) return false;
        if (WReserved(ramps, x, z, 8f)) return false;
        for (int i = 0; i < placed.Count; i++) { var b = placed[i]; if (x > b.x - 2f && x < b.z + 2f && z > b.y - 2f && z < b.w + 2f) return false; }
        return true;
    }

    static void HouseBoard(MeshBro board, float x, float z, float w, float d, float h, float gy, string word)
    {
    }

    // colossus at the gates (cameraman / speakerman / titan cameraman), fits the 50 m arches
    static void Colossus(MeshBro mb, MeshBro dk, MeshBro eye, GameObject sg, Vector3 cpos, Quaternion q, float yaw, float lx, float lz, float s, float face)
    {
        // D places a box given in figure units: offsets and sizes are multiplied by s, turned by q
        // and added to cpos; lx and lz shift the figure but are not scaled.
        Action<MeshBro, float, float, float, float, float, float> D = (m2, cx, cy, cz, sx, sy, sz) => m2.OBox(cpos + q * new Vector3(lx + cx * s, cy * s, lz + cz * s), yaw, new Vector3(sx * s, sy * s, sz * s), true, true, true);
        D(mb, -1.9f, 5.5f, 0f, 2.8f, 11f, 3.2f); D(mb, 1.9f, 5.5f, 0f, 2.8f, 11f, 3.2f);
        D(mb, 0f, 12.6f, 0f, 4.4f, 3.0f, 7.4f); D(mb, 0f, 18f, 0f, 5.0f, 8f, 8.4f);
        D(mb, 0f, 17f, -5.6f, 3.0f, 10f, 2.6f); D(mb, 0f, 17f, 5.6f, 3.0f, 10f, 2.6f);
        mb.AddMesh(SphMesh, Matrix4x4.TRS(cpos + q * new Vector3(lx, 24.6f * s, lz), q, new Vector3(2.5f * s, 2.6f * s, 2.5f * s)));   // the round head on the bust
        // face picks the local X side for the eyes and mouth; the eyes sit 0.9 to each side of the
        // centre line.
        D(eye, 2.3f * face, 25.3f, -0.9f, 0.4f, 0.5f, 0.7f); D(eye, 2.3f * face, 25.3f, 0.9f, 0.4f, 0.5f, 0.7f);
        D(dk, 2.3f * face, 23.6f, 0f, 0.4f, 0.9f, 1.8f);
        // The collider position is given without cpos or q, unlike the visible parts, and the box
        // runs from 0 to 27*s in height.
        AddBox(sg, new Vector3(lx, 13.5f * s, lz), new Vector3(5.2f * s, 27f * s, 8.6f * s));   // solid through both doorways
    }

    // ---------- gate entrance arch: a 3-archway 45 m block on the ring road ----------
    static void Gatehouse(MeshBro stone, MeshBro giant, MeshBro dk, MeshBro eye, MeshBro torch, Vector3 cpos, float yaw, Random rng, string label)
    {
        Quaternion q = Quaternion.Euler(0, yaw, 0);
        var sg = new GameObject("Gatehouse"); sg.transform.SetParent(root.transform, false); sg.transform.position = cpos; sg.transform.rotation = q;
        // SL takes two opposite corners in the gatehouse frame (x across the 90 wide front, y up,
        // z through the 18 deep block), min corner first, and emits a stone box in world space
        // plus a collider with the local centre.
        Action<float, float, float, float, float, float> SL = (pa0, pa1, pa2, pb0, pb1, pb2) =>
        {
            Vector3 cn = new Vector3((pa0 + pb0) * 0.5f, (pa1 + pb1) * 0.5f, (pa2 + pb2) * 0.5f), sz = new Vector3(pb0 - pa0, pb1 - pa1, pb2 - pa2);
            stone.OBox(cpos + q * cn, yaw, sz, true, false, true);
            AddBox(sg, cn, sz);
        };
        float TOP = 50.06f;
        // two pylon cheeks + the centre pylon
        SL(-45, 0, -9, -36, TOP, 9);                                                                                          // left cheek
        SL(36, 0, -9, 45, TOP, 9);                                                                                            // right cheek
        SL(-6, 16, -9, 6, TOP, 9);                                                                                            // the 16 m centre pylon above the road, wide open below
        for (int i = -1; i <= 1; i += 2)
        {
            // i = -1 builds the left half, +1 the right: piers at x -10..-6 and 6..10 beside the
            // centre pylon, each two full-height walls with a block from y 9 over the 6 wide gap
            // between them.
            float arcI = i < 0 ? -10f : 6f;
            SL(arcI, 0, -9, arcI + 4, TOP, -3); SL(arcI, 0, 3, arcI + 4, TOP, 9); SL(arcI, 9, -3, arcI + 4, TOP, 3);            // (soffit at deck top: no under-deck snag)
            // Side bays are 26 wide, -36..-10 on the left and 10..36 on the right, meeting the
            // cheeks and piers.
            float ovI = i < 0 ? -36f : 10f, ovEnd = ovI + 26f;
            SL(ovI, 0, -9, ovEnd, TOP, -5); SL(ovI, 0, 5, ovEnd, TOP, 9); SL(ovI, 28, -5, ovEnd, TOP, 5); SL(ovI, 0, -5, ovEnd, 28, 5);  // hollow ramp, clear underpass
            // Lamps hang at x ±23, the middle of each side bay.
            RailLamp(cpos + q * new Vector3(i * 23f, 22f, 0), 34f, 1.5f, new Color(0.65f, 0.8f, 1f));    // lamp suspended high below the span
            // Torch blocks stand 0.3 outside both 9 deep faces, 6.5 from the centre.
            torch.OBox(cpos + q * new Vector3(i * 6.5f, 7f, -9.3f), yaw, new Vector3(0.6f, 1f, 0.6f), true, true, true);
            torch.OBox(cpos + q * new Vector3(i * 6.5f, 7f, 9.3f), yaw, new Vector3(0.6f, 1f, 0.6f), true, true, true);
        }
        // Nine merlon pairs 10 apart from x -40 to 40, resting on TOP along both faces.
        for (int i = -4; i <= 4; i++)
        {
            for (int side = -1; side <= 1; side += 2) stone.OBox(cpos + q * new Vector3(i * 10f, TOP + 1.7f, side * 8.2f), yaw, new Vector3(4f, 3.4f, 1.6f), true, false, true);
        }
        if (label != null)   // a sign on each cheek face
        {
            for (int side = -1; side <= 1; side += 2)
            {
                // The board spans z from 9.05 to 9.75 outward; the text at 9.85 floats 0.1 in
                // front of it, facing outward along side.
                dk.OBox(cpos + q * new Vector3(0, 33f, side * 9.4f), yaw, new Vector3(16f, 6f, 0.7f), true, true, true);
                JpText.Put(sg.transform, label, cpos + q * new Vector3(0, 33f, side * 9.85f), q * new Vector3(0, 0, side), 4.6f, new Color(0.95f, 0.8f, 0.3f));
            }
        }
    }

    public static void CookWalled(Scene scene)
    {
        // Stop runs outside the try, so an exception from it is not caught here.
        Stop();
        try { CookWalledForReal(scene); }   // any build error is logged
        catch (Exception e) { PlsWorkBro.Log.LogError("AMMMDDD Walled city faceplanted: " + e); }
    }
}
