/*
 * Builds the static street dressing for a city grid and the low-poly car meshes. CookStreet reads
 * the road centres and widths (roadXc, roadZc, rx, rz) and the block bounds (bx0..bz1). It paints
 * crossings and edge lines, scatters manholes, then fills each block's pavement with kerbs, lamps,
 * traffic lights and random furniture. Geometry is appended to one MeshBro per material, and Spawn
 * turns each builder into an object once all blocks are done. Colliders go under a shared
 * "StreetCols" object. The small fixture helpers all work in world coordinates and take the
 * builders they write into as arguments.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class SkibidiWorld
{
    // ---------------- street fixtures ----------------

    // Cylinder post standing on b with radius r and height h.
    static void Pole(MeshBro mb, Mesh pm, Vector3 b, float r, float h)
    {
        // The unit mesh is scaled by (r, h, r), so r sets the radius in x and z and h the height,
        // with the mesh's own origin placed at b.
        mb.AddMesh(pm, Matrix4x4.TRS(b, Quaternion.identity, new Vector3(r, h, r)));
    }

    // Box given by its centre and full size.
    static void BoxC(MeshBro mb, Vector3 c, Vector3 size, bool top, bool bottom)
    {
        // With c = (0, 1, 0) and size = (2, 0.5, 4), the corners are (-1, 0.75, -2) and (1, 1.25,
        // 2). The last flag is always passed as true.
        Vector3 half = size * 0.5f;
        mb.Box(c - half, c + half, top, bottom, true);
    }

    // Point t along one side of a block, inset from its edge:
    // 0 = z0 side, 1 = z1 side, 2 = x0 side, 3 = x1 side.
    static Vector3 EdgePt(float x0, float x1, float z0, float z1, int sd, float t, float inset, float y)
    {
        // t is always measured from x0 or z0, even on the z1 and x1 sides. For a block x0 = 0, x1
        // = 40, z0 = 0, z1 = 30 with sd = 3, t = 10 and inset 0.7, the point is (39.3, y, 10).
        if (sd == 0) return new Vector3(x0 + t, y, z0 + inset);
        if (sd == 1) return new Vector3(x0 + t, y, z1 - inset);
        if (sd == 2) return new Vector3(x0 + inset, y, z0 + t);
        return new Vector3(x1 - inset, y, z0 + t);
    }

    // Thin flat strip between two points.
    static void Strip(MeshBro mb, Vector3 a, Vector3 b, float w)
    {
        // The strip is padded by w/2 in both x and z, so a strip running along x also gets w/2
        // longer at each end. When a.y equals b.y it is only 0.006 thick, because 0.012 is halved.
        Vector3 lo = Vector3.Min(a, b) - new Vector3(w, 0f, w) * 0.5f;
        Vector3 hi = Vector3.Max(a, b) + new Vector3(w, 0.012f, w) * 0.5f;
        mb.Box(lo, hi, true, false, false);
    }

    // Direction from a block side towards its road.
    static Vector3 EdgeDir(int sd)
    {
        // Side 0 is the z0 edge, so its road lies towards lower z. The same pattern holds for the
        // other three sides.
        if (sd == 0) return Vector3.back;
        if (sd == 1) return Vector3.forward;
        if (sd == 2) return Vector3.left;
        return Vector3.right;
    }

    /// <summary>
    /// Draws a 7.5-high pole with a 0.4-high collar, and an arm running 1.6 from the pole towards
    /// the road along dir. The head hangs 1.55 out, with its glowing box emitting only on its
    /// bottom face and capped by a dark box 0.09 above. The collider covers only the lowest 4 of
    /// the pole.
    /// </summary>
    static void StreetLamp(MeshBro dark, MeshBro lamp, Mesh pm, GameObject sc, Vector3 b, Vector3 dir)
    {
        Pole(dark, pm, b, 0.11f, 7.5f);
        Pole(dark, pm, b, 0.2f, 0.4f);
        bool alongX = Mathf.Abs(dir.x) > 0.5f;
        BoxC(dark, b + Vector3.up * 7.45f + dir * 0.8f,
            alongX ? new Vector3(1.6f, 0.1f, 0.1f) : new Vector3(0.1f, 0.1f, 1.6f), true, true);
        Vector3 head = b + Vector3.up * 7.35f + dir * 1.55f;
        BoxC(lamp, head, alongX ? new Vector3(0.6f, 0.1f, 0.3f) : new Vector3(0.3f, 0.1f, 0.6f), false, true);
        BoxC(dark, head + Vector3.up * 0.09f,
            alongX ? new Vector3(0.7f, 0.08f, 0.38f) : new Vector3(0.38f, 0.08f, 0.7f), true, true);
        AddBox(sc, b + Vector3.up * 2f, new Vector3(0.3f, 4f, 0.3f));
    }

    // Signal head facing n; st is the lit lamp (0 red, 1 amber, 2 green).
    static void SigHead(MeshBro dark, MeshBro sR, MeshBro sA, MeshBro sG, MeshBro sOff, Vector3 c, Vector3 n, int st)
    {
        // The housing's thin side is turned to the facing axis. The housing is 0.38 deep along n
        // and 0.42 wide across it.
        bool facesZ = Mathf.Abs(n.z) > 0.5f;
        BoxC(dark, c, facesZ ? new Vector3(0.42f, 1.15f, 0.38f) : new Vector3(0.38f, 1.15f, 0.42f), true, true);
        for (int i = 0; i < 3; i++)
        {
            // Lamps sit at +0.36, 0 and -0.36 above the centre, so red is on top and green at the
            // bottom. They are pushed 0.2 along n, which puts them on the front face of the
            // 0.38-deep housing.
            Vector3 p = c + Vector3.up * (0.36f - i * 0.36f) + n * 0.2f;
            MeshBro target;
            // Only the lamp matching st goes into its coloured builder; the other two go into
            // sOff. An st outside 0 to 2 leaves all three lamps dark.
            if (i != st) target = sOff;
            else if (i == 0) target = sR;
            else if (i == 1) target = sA;
            else target = sG;
            BoxC(target, p, facesZ ? new Vector3(0.26f, 0.26f, 0.04f) : new Vector3(0.04f, 0.26f, 0.26f), true, true);
        }
    }

    /// <summary>
    /// sgx and sgz are ±1 and set which way each head and arm reaches from the pole. Both heads sit
    /// at height 4.4, 0.55 out from the pole.
    /// </summary>
    static void TrafficLight(MeshBro dark, MeshBro sR, MeshBro sA, MeshBro sG, MeshBro sOff, Mesh pm, GameObject sc,
        Vector3 b, float sgx, float sgz, int phase)
    {
        Pole(dark, pm, b, 0.1f, 5.2f);
        Pole(dark, pm, b, 0.18f, 0.35f);
        AddBox(sc, b + Vector3.up * 2.6f, new Vector3(0.3f, 5.2f, 0.3f));
        // One phase value drives both heads. Phase 0 gives green on the z-facing head and red on
        // the x head. Phase 1 gives x green and z red. Phase 2 gives z amber and x red, and phase
        // 3 gives x amber and z red.
        int zState = phase == 0 ? 2 : (phase == 2 ? 1 : 0);
        int xState = phase == 1 ? 2 : (phase == 3 ? 1 : 0);
        SigHead(dark, sR, sA, sG, sOff, b + new Vector3(0f, 4.4f, sgz * 0.55f), new Vector3(0f, 0f, sgz), zState);
        SigHead(dark, sR, sA, sG, sOff, b + new Vector3(sgx * 0.55f, 4.4f, 0f), new Vector3(sgx, 0f, 0f), xState);
        // Each arm is 0.55 long and centred at half that distance, so it runs from the pole axis
        // to the head.
        BoxC(dark, b + new Vector3(0f, 5f, sgz * 0.275f), new Vector3(0.08f, 0.08f, 0.55f), true, true);
        BoxC(dark, b + new Vector3(sgx * 0.275f, 5f, 0f), new Vector3(0.55f, 0.08f, 0.08f), true, true);
    }

    /// <summary>
    /// The body is 0.62 high, then a 0.07 flange and a 0.1 cap, topping out at 0.79. The cross bar
    /// at 0.4 runs along x when ax is true and along z otherwise.
    /// </summary>
    static void Hydrant(MeshBro hyd, Mesh pm, GameObject sc, Vector3 b, bool ax)
    {
        Pole(hyd, pm, b, 0.17f, 0.62f);
        Pole(hyd, pm, b + Vector3.up * 0.62f, 0.2f, 0.07f);
        Pole(hyd, pm, b + Vector3.up * 0.69f, 0.1f, 0.1f);
        BoxC(hyd, b + Vector3.up * 0.4f, ax ? new Vector3(0.5f, 0.12f, 0.12f) : new Vector3(0.12f, 0.12f, 0.5f), true, true);
        AddBox(sc, b + Vector3.up * 0.4f, new Vector3(0.45f, 0.8f, 0.45f));
    }

    /// <summary>
    /// The lid is a slightly wider (0.31) dark disc placed on top of the 0.85 body. The collider is
    /// a 0.6 square box, 0.9 high.
    /// </summary>
    static void TrashBin(MeshBro bins, MeshBro dark, Mesh pm, GameObject sc, Vector3 b)
    {
        Pole(bins, pm, b, 0.28f, 0.85f);
        Pole(dark, pm, b + Vector3.up * 0.85f, 0.31f, 0.07f);
        AddBox(sc, b + Vector3.up * 0.45f, new Vector3(0.6f, 0.9f, 0.6f));
    }

    /// <summary>
    /// roadDir picks the orientation: the seat's 1.7 length runs along the block side, with the
    /// legs 0.75 either side of the centre.
    /// </summary>
    static void Bench(MeshBro wood, MeshBro dark, GameObject sc, Vector3 b, Vector3 roadDir)
    {
        bool facesZ = Mathf.Abs(roadDir.z) > 0.5f;
        // back is the negated road-facing component of roadDir, so the offset on the next box
        // works out to +0.22 towards the road. For sd = 0, roadDir is (0, 0, -1), back is 1, and
        // the backrest sits 0.22 further towards -z.
        float back = -(facesZ ? roadDir.z : roadDir.x);
        Vector3 along = facesZ ? Vector3.right : Vector3.forward;
        Vector3 across = facesZ ? Vector3.forward : Vector3.right;
        Vector3 seat = facesZ ? new Vector3(1.7f, 0.06f, 0.5f) : new Vector3(0.5f, 0.06f, 1.7f);
        BoxC(wood, b + Vector3.up * 0.45f, seat, true, true);
        BoxC(wood, b + Vector3.up * 0.78f - across * back * 0.22f,
            facesZ ? new Vector3(1.7f, 0.4f, 0.05f) : new Vector3(0.05f, 0.4f, 1.7f), true, true);
        for (int s = -1; s <= 1; s += 2)
            BoxC(dark, b + Vector3.up * 0.22f + along * s * 0.75f,
                facesZ ? new Vector3(0.06f, 0.45f, 0.45f) : new Vector3(0.45f, 0.45f, 0.06f), true, true);
        // One box covers the whole bench footprint up to 0.8, so the legs and backrest get no
        // separate colliders.
        AddBox(sc, b + Vector3.up * 0.4f, facesZ ? new Vector3(1.7f, 0.8f, 0.5f) : new Vector3(0.5f, 0.8f, 1.7f));
    }

    /// <summary>
    /// Every array is indexed by grid position. The road arrays are read from 0 to N inclusive and
    /// the block arrays from 0 to N-1, so the road arrays need N+1 entries and the block arrays N.
    /// </summary>
    static void CookStreet(float gy, float startX, float startZ, float totalX, float totalZ,
        float[] roadXc, float[] roadZc, float[] rx, float[] rz,
        float[] bx0, float[] bx1, float[] bz0, float[] bz1,
        MeshBro dark, MeshBro wood, MeshBro marks)
    {
        // The fixed seed makes the layout repeat for the same inputs. Every draw below depends on
        // the draws before it, so adding, removing or reordering an rng call shifts all furniture
        // placed after it.
        System.Random rng = new System.Random(9091);

        Material curbMat = TexBro.Plaster(new Color(0.84f, 0.84f, 0.86f));
        Material lampMat = MatsGoBrr.Glow(new Color(1f, 0.93f, 0.7f), 3f);
        Material redMat = MatsGoBrr.Glow(new Color(1f, 0.15f, 0.1f), 3f);
        Material amberMat = MatsGoBrr.Glow(new Color(1f, 0.7f, 0.1f), 3f);
        Material greenMat = MatsGoBrr.Glow(new Color(0.2f, 1f, 0.4f), 3f);
        Material offMat = TexBro.Metal(new Color(0.12f, 0.12f, 0.14f), 0.2f);
        Material binMat = TexBro.Metal(new Color(0.18f, 0.46f, 0.3f), 0.3f);
        Material hydMat = TexBro.Metal(new Color(0.9f, 0.14f, 0.09f), 0.4f);
        Material manholeMat = TexBro.Metal(new Color(0.18f, 0.18f, 0.2f), 0.4f);

        // One builder per material. Fixtures from all blocks pile into these and are spawned
        // together at the end.
        MeshBro curbs = new MeshBro(1f, 1f);
        MeshBro lampGlow = new MeshBro(1f, 1f);
        MeshBro sigR = new MeshBro(1f, 1f);
        MeshBro sigA = new MeshBro(1f, 1f);
        MeshBro sigG = new MeshBro(1f, 1f);
        MeshBro sigOff = new MeshBro(1f, 1f);
        MeshBro bins = new MeshBro(1f, 1f);
        MeshBro hydrants = new MeshBro(1f, 1f);
        MeshBro manholes = new MeshBro(1f, 1f);

        Material hedgeMat = TexBro.Grass(new Color(0.24f, 0.52f, 0.21f));
        Material seamMat = TexBro.Plaster(new Color(0.64f, 0.64f, 0.67f));
        Material flowerRMat = TexBro.Grass(new Color(0.95f, 0.18f, 0.24f));
        Material flowerYMat = TexBro.Grass(new Color(1f, 0.86f, 0.18f));
        Material flowerPMat = TexBro.Grass(new Color(0.98f, 0.52f, 0.82f));

        MeshBro hedges = new MeshBro(1f, 1f);
        MeshBro seams = new MeshBro(1f, 1f);
        MeshBro planters = new MeshBro(1f, 1f);
        MeshBro[] flowers = new MeshBro[] { new MeshBro(1f, 1f), new MeshBro(1f, 1f), new MeshBro(1f, 1f) };

        // This shared cylinder is scaled by every Pole call and is destroyed only after the last
        // fixture is built.
        Mesh pole = ShapeBro.Cylinder(8);
        GameObject cols = new GameObject("StreetCols");
        cols.transform.SetParent(root.transform, false);

        // Pavement tops are at walkY. Road paint lies between 0.05 and 0.085 above the ground,
        // below the kerb.
        float walkY = gy + 0.14f;
        float paintY0 = gy + 0.05f;
        float paintY1 = gy + 0.085f;

        // zebra crossings on both sides of every junction
        for (int ix = 0; ix <= N; ix++)
        {
            for (int iz = 0; iz <= N; iz++)
            {
                for (int s = -1; s <= 1; s += 2)
                {
                    // The crossing centre sits 2.2 past the road edge on each side of the
                    // junction. It is dropped when it lies within 2.5 of either end of the whole
                    // grid, so the outermost roads get none.
                    float cz = roadZc[iz] + s * (rz[iz] * 0.5f + 2.2f);
                    if (cz > startZ + 2.5f && cz < startZ + totalZ - 2.5f)
                    {
                        // Stripes 0.6 wide repeat every 1.2 across the crossing road, from 0.7
                        // inside one edge to 0.5 inside the other. With rx = 10, o runs from -4.3
                        // to 3.9, giving 8 stripes, each 3.2 long.
                        for (float o = -rx[ix] * 0.5f + 0.7f; o < rx[ix] * 0.5f - 0.5f; o += 1.2f)
                            marks.Box(new Vector3(roadXc[ix] + o - 0.3f, paintY0, cz - 1.6f),
                                new Vector3(roadXc[ix] + o + 0.3f, paintY1, cz + 1.6f), true, false, false);
                    }
                    // The same check as above, mirrored for crossings that span the roads running
                    // along z.
                    float cx = roadXc[ix] + s * (rx[ix] * 0.5f + 2.2f);
                    if (cx > startX + 2.5f && cx < startX + totalX - 2.5f)
                    {
                        for (float o = -rz[iz] * 0.5f + 0.7f; o < rz[iz] * 0.5f - 0.5f; o += 1.2f)
                            marks.Box(new Vector3(cx - 1.6f, paintY0, roadZc[iz] + o - 0.3f),
                                new Vector3(cx + 1.6f, paintY1, roadZc[iz] + o + 0.3f), true, false, false);
                    }
                }
            }
        }

        // edge lines of the roads running along z
        for (int ix = 0; ix <= N; ix++)
        {
            for (int iz = 0; iz < N; iz++)
            {
                // The lines start and end 4.4 from the crossing roads' edges, which is 0.6 past
                // the crossing's far side (2.2 + 1.6). Segments too short for that are skipped by
                // the z1 > z0 test.
                float z0 = roadZc[iz] + rz[iz] * 0.5f + 4.4f;
                float z1 = roadZc[iz + 1] - rz[iz + 1] * 0.5f - 4.4f;
                float left = roadXc[ix] - rx[ix] * 0.5f + 0.7f;
                float right = roadXc[ix] + rx[ix] * 0.5f - 0.7f;
                if (z1 > z0)
                {
                    marks.Box(new Vector3(left - 0.1f, paintY0, z0), new Vector3(left + 0.1f, paintY1, z1), true, false, false);
                    marks.Box(new Vector3(right - 0.1f, paintY0, z0), new Vector3(right + 0.1f, paintY1, z1), true, false, false);
                }
            }
        }

        // edge lines of the roads running along x
        for (int iz = 0; iz <= N; iz++)
        {
            for (int ix = 0; ix < N; ix++)
            {
                float x0 = roadXc[ix] + rx[ix] * 0.5f + 4.4f;
                float x1 = roadXc[ix + 1] - rx[ix + 1] * 0.5f - 4.4f;
                float near = roadZc[iz] - rz[iz] * 0.5f + 0.7f;
                float far = roadZc[iz] + rz[iz] * 0.5f - 0.7f;
                if (x1 > x0)
                {
                    marks.Box(new Vector3(x0, paintY0, near - 0.1f), new Vector3(x1, paintY1, near + 0.1f), true, false, false);
                    marks.Box(new Vector3(x0, paintY0, far - 0.1f), new Vector3(x1, paintY1, far + 0.1f), true, false, false);
                }
            }
        }

        // manhole covers scattered over the roads
        for (int i = 0; i < 140; i++)
        {
            // The road index covers 0 to N, and the cover lands a quarter of the road width off
            // the centreline. The position along the road keeps 10 clear of the grid's start and
            // end.
            int road = rng.Next(N + 1);
            bool alongZ = rng.NextDouble() < 0.5;
            float side = rng.Next(2) == 0 ? -1f : 1f;
            float mx, mz;
            if (alongZ)
            {
                mx = roadXc[road] + side * rx[road] * 0.25f;
                mz = startZ + 10f + (float)rng.NextDouble() * (totalZ - 20f);
            }
            else
            {
                mz = roadZc[road] + side * rz[road] * 0.25f;
                mx = startX + 10f + (float)rng.NextDouble() * (totalX - 20f);
            }
            Pole(manholes, pole, new Vector3(mx, gy + 0.05f, mz), 0.5f, 0.025f);
        }

        // Each (bx, bz) pair is one block. All of its furniture is placed by EdgePt relative to
        // the block's bounds.
        for (int bx = 0; bx < N; bx++)
        {
            for (int bz = 0; bz < N; bz++)
            {
                float x0 = bx0[bx];
                float x1 = bx1[bx];
                float z0 = bz0[bz];
                float z1 = bz1[bz];

                // kerb lip around the block
                float lip = 0.35f;
                float lipTop = walkY + 0.05f;
                // The four lip boxes are 0.35 wide and stand 0.05 above walkY. The x0 and x1
                // pieces are cut short by lip at both ends so they don't overlap the z-side
                // pieces.
                curbs.Box(new Vector3(x0, walkY, z0), new Vector3(x1, lipTop, z0 + lip), true, false, true);
                curbs.Box(new Vector3(x0, walkY, z1 - lip), new Vector3(x1, lipTop, z1), true, false, true);
                curbs.Box(new Vector3(x0, walkY, z0 + lip), new Vector3(x0 + lip, lipTop, z1 - lip), true, false, true);
                curbs.Box(new Vector3(x1 - lip, walkY, z0 + lip), new Vector3(x1, lipTop, z1 - lip), true, false, true);

                // street lamps along each side
                for (int sd = 0; sd < 4; sd++)
                {
                    float len = sd < 2 ? x1 - x0 : z1 - z0;
                    // The first lamp lands 16 to 22 from the side's start, then one every 36,
                    // stopping before len - 12. Any point where KoHit returns true is skipped,
                    // without moving the ones after it.
                    for (float t = 16f + (float)rng.NextDouble() * 6f; t < len - 12f; t += 36f)
                    {
                        Vector3 p = EdgePt(x0, x1, z0, z1, sd, t, 0.7f, walkY);
                        if (!KoHit(p.x, p.z)) StreetLamp(dark, lampGlow, pole, cols, p, EdgeDir(sd));
                    }
                }

                // traffic lights on every corner
                for (int cx = 0; cx < 2; cx++)
                {
                    for (int cz = 0; cz < 2; cz++)
                    {
                        float px = cx == 0 ? x0 : x1;
                        float pz = cz == 0 ? z0 : z1;
                        float sx = cx == 0 ? 1f : -1f;
                        float sz = cz == 0 ? 1f : -1f;
                        // The corner passes the junction's own grid coordinates, so all four
                        // lights around one junction feed Hash the same pair. The & 3 keeps the
                        // phase in 0 to 3 for any int.
                        int phase = (int)(MatsGoBrr.Hash(bx + cx, bz + cz) * 4f) & 3;
                        TrafficLight(dark, sigR, sigA, sigG, sigOff, pole, cols,
                            new Vector3(px + sx * 0.9f, walkY, pz + sz * 0.9f), sx, sz, phase);
                    }
                }

                if (rng.NextDouble() < 0.7)
                {
                    int sd = rng.Next(4);
                    float len = sd < 2 ? x1 - x0 : z1 - z0;
                    // The hydrant is placed with 70% odds. The side is random, and t runs from 6
                    // up to 6 + len - 12, 0.9 in from the edge. Sides 2 and 3 turn its cross bar
                    // along x.
                    Vector3 p = EdgePt(x0, x1, z0, z1, sd, 6f + (float)rng.NextDouble() * (len - 12f), 0.9f, walkY);
                    if (!KoHit(p.x, p.z)) Hydrant(hydrants, pole, cols, p, sd >= 2);
                }

                if (rng.NextDouble() < 0.8)
                {
                    int sd = rng.Next(4);
                    float len = sd < 2 ? x1 - x0 : z1 - z0;
                    Vector3 p = EdgePt(x0, x1, z0, z1, sd, 5f + (float)rng.NextDouble() * (len - 10f), 0.9f, walkY);
                    if (!KoHit(p.x, p.z)) TrashBin(bins, dark, pole, cols, p);
                }

                if (rng.NextDouble() < 0.6)
                {
                    int sd = rng.Next(4);
                    float len = sd < 2 ? x1 - x0 : z1 - z0;
                    Vector3 p = EdgePt(x0, x1, z0, z1, sd, 8f + (float)rng.NextDouble() * (len - 16f), 1.3f, walkY);
                    if (!KoHit(p.x, p.z)) Bench(wood, dark, cols, p, EdgeDir(sd));
                }

                // walk seams along each side
                for (int sd = 0; sd < 4; sd++)
                {
                    float len = sd < 2 ? x1 - x0 : z1 - z0;
                    for (int k = 0; k < 2; k++)
                    {
                        float inset = k == 0 ? 3.4f : 1.2f;
                        Strip(seams, EdgePt(x0, x1, z0, z1, sd, 2f, inset, walkY),
                            EdgePt(x0, x1, z0, z1, sd, len - 2f, inset, walkY), 0.08f);
                    }
                }

                // hedge
                if (rng.NextDouble() < 0.6)
                {
                    int sd = rng.Next(4);
                    float len = sd < 2 ? x1 - x0 : z1 - z0;
                    // The centre draw happens before the length test, so rng use is the same
                    // whether or not the hedge is placed. The hedge spans t from 12 up to len -
                    // 24 - hedgeLen + 12.
                    float hedgeLen = 5f + (float)rng.NextDouble() * 5f;
                    Vector3 p = EdgePt(x0, x1, z0, z1, sd,
                        12f + (float)rng.NextDouble() * (len - hedgeLen - 24f) + hedgeLen * 0.5f, 1.9f, walkY);
                    // A block side needs more than hedgeLen + 24 of length. A 5 to 10 long, 0.9
                    // high box is then set 1.9 in from the edge, lying along the side.
                    if (len > hedgeLen + 24f && !KoHit(p.x, p.z))
                    {
                        Vector3 c = p + Vector3.up * 0.45f;
                        Vector3 size = sd < 2 ? new Vector3(hedgeLen, 0.9f, 0.8f) : new Vector3(0.8f, 0.9f, hedgeLen);
                        BoxC(hedges, c, size, true, false);
                        AddBox(cols, c, size);
                    }
                }

                // flower planters
                for (int k = 0; k < 2; k++)
                {
                    // Each of the two tries places a planter with 55% odds. A try that KoHit
                    // rejects has still used its side and position draws, but not the flower
                    // draws.
                    if (rng.NextDouble() > 0.55) continue;
                    int sd = rng.Next(4);
                    float len = sd < 2 ? x1 - x0 : z1 - z0;
                    Vector3 p = EdgePt(x0, x1, z0, z1, sd, 10f + (float)rng.NextDouble() * (len - 20f), 2.1f, walkY);
                    if (KoHit(p.x, p.z)) continue;
                    // The planter footprint is 1.4 on each side, with a 1.2 square green top
                    // at 0.48 to 0.6. Six 0.22 cubes of random colour are then jittered ±0.5
                    // around the centre.
                    BoxC(planters, p + Vector3.up * 0.25f, new Vector3(1.4f, 0.5f, 1.4f), true, false);
                    BoxC(hedges, p + Vector3.up * 0.54f, new Vector3(1.2f, 0.12f, 1.2f), true, false);
                    for (int f = 0; f < 6; f++)
                        BoxC(flowers[rng.Next(3)],
                            p + new Vector3((float)(rng.NextDouble() - 0.5), 0.68f, (float)(rng.NextDouble() - 0.5)),
                            new Vector3(0.22f, 0.22f, 0.22f), true, false);
                    AddBox(cols, p + Vector3.up * 0.3f, new Vector3(1.4f, 0.6f, 1.4f));
                }
            }
        }

        // Each builder becomes one object with its material. The fourth argument is true only for
        // hedges, planters, bins and hydrants.
        Spawn("Hedges", hedges, hedgeMat, true);
        Spawn("WalkSeams", seams, seamMat, false);
        Spawn("Planters", planters, curbMat, true);
        Spawn("FlowersR", flowers[0], flowerRMat, false);
        Spawn("FlowersY", flowers[1], flowerYMat, false);
        Spawn("FlowersP", flowers[2], flowerPMat, false);
        Spawn("Curbs", curbs, curbMat, false);
        Spawn("StreetLampGlow", lampGlow, lampMat, false);
        Spawn("SigRed", sigR, redMat, false);
        Spawn("SigAmber", sigA, amberMat, false);
        Spawn("SigGreen", sigG, greenMat, false);
        Spawn("SigOff", sigOff, offMat, false);
        Spawn("Bins", bins, binMat, true);
        Spawn("Hydrants", hydrants, hydMat, true);
        Spawn("Manholes", manholes, manholeMat, false);
        // All Pole calls that use the cylinder have run by this point.
        Object.DestroyImmediate(pole);
    }

    // kind 1 = convertible, 2 = van, otherwise sedan
    static Mesh CookCarMesh(int kind)
    {
        // Every coordinate is multiplied by s. In model units the car spans x ±0.95, z ±2.3 with
        // +z at the front, and ground at y = 0.
        float s = CAR_SCALE;
        MeshBro body = new MeshBro(1f, 1f);
        MeshBro glass = new MeshBro(1f, 1f);
        MeshBro trim = new MeshBro(1f, 1f);
        MeshBro headLights = new MeshBro(1f, 1f);
        MeshBro tailLights = new MeshBro(1f, 1f);

        // Kind 1 is a lower body starting at 0.25, with a cabin box that has no top face, so the
        // cockpit stays open. Any kind other than 1 or 2 falls through to the sedan.
        if (kind == 1)
        {
            body.Box(new Vector3(-0.95f * s, 0.25f * s, -2.3f * s), new Vector3(0.95f * s, 0.68f * s, 2.3f * s), true, true, true);
            body.Box(new Vector3(-0.78f * s, 0.68f * s, -0.9f * s), new Vector3(0.78f * s, 1.12f * s, 0.8f * s), false, false, true);
            // Each pane straddles its cabin wall; the left one spans -0.795 to -0.77 around the
            // wall at -0.78, so the glass shows just outside the body.
            glass.Box(new Vector3(-0.795f * s, 0.74f * s, -0.75f * s), new Vector3(-0.77f * s, 1.06f * s, 0.7f * s), true, true, true);
            glass.Box(new Vector3(0.77f * s, 0.74f * s, -0.75f * s), new Vector3(0.795f * s, 1.06f * s, 0.7f * s), true, true, true);
            glass.Box(new Vector3(-0.65f * s, 0.74f * s, 0.79f * s), new Vector3(0.65f * s, 1.06f * s, 0.83f * s), true, true, true);
            glass.Box(new Vector3(-0.65f * s, 0.74f * s, -0.93f * s), new Vector3(0.65f * s, 1.06f * s, -0.89f * s), true, true, true);
            // A thin bar at 0.95 to 1.0 above the rear deck, carried on two posts at x ±0.66 that
            // rise from the body top at 0.68.
            trim.Box(new Vector3(-0.85f * s, 0.95f * s, -2.25f * s), new Vector3(0.85f * s, 1f * s, -1.85f * s), true, true, true);
            trim.Box(new Vector3(-0.7f * s, 0.68f * s, -2.15f * s), new Vector3(-0.62f * s, 0.95f * s, -2.05f * s), true, true, true);
            trim.Box(new Vector3(0.62f * s, 0.68f * s, -2.15f * s), new Vector3(0.7f * s, 0.95f * s, -2.05f * s), true, true, true);
        }
        else if (kind == 2)
        {
            // The van has a 1.85-high box over the rear and middle up to z 0.35, and a lower 1.42
            // cab ahead of it to 1.55. The windows sit only on the cab.
            body.Box(new Vector3(-0.95f * s, 0.3f * s, -2.3f * s), new Vector3(0.95f * s, 0.85f * s, 2.3f * s), true, true, true);
            body.Box(new Vector3(-0.9f * s, 0.85f * s, -2.25f * s), new Vector3(0.9f * s, 1.85f * s, 0.35f * s), true, false, true);
            body.Box(new Vector3(-0.85f * s, 0.85f * s, 0.35f * s), new Vector3(0.85f * s, 1.42f * s, 1.55f * s), true, false, true);
            glass.Box(new Vector3(-0.865f * s, 0.95f * s, 0.45f * s), new Vector3(-0.85f * s, 1.35f * s, 1.45f * s), true, true, true);
            glass.Box(new Vector3(0.85f * s, 0.95f * s, 0.45f * s), new Vector3(0.865f * s, 1.35f * s, 1.45f * s), true, true, true);
            glass.Box(new Vector3(-0.72f * s, 0.95f * s, 1.54f * s), new Vector3(0.72f * s, 1.35f * s, 1.58f * s), true, true, true);
            trim.Box(new Vector3(-0.9f * s, 0.8f * s, 2.25f * s), new Vector3(0.9f * s, 0.95f * s, 2.35f * s), true, true, true);
        }
        else
        {
            body.Box(new Vector3(-0.95f * s, 0.3f * s, -2.3f * s), new Vector3(0.95f * s, 0.85f * s, 2.3f * s), true, true, true);
            body.Box(new Vector3(-0.82f * s, 0.85f * s, -1.1f * s), new Vector3(0.82f * s, 1.38f * s, 1.2f * s), true, false, true);
            glass.Box(new Vector3(-0.835f * s, 0.93f * s, -0.95f * s), new Vector3(-0.8f * s, 1.31f * s, 1.05f * s), true, true, true);
            glass.Box(new Vector3(0.8f * s, 0.93f * s, -0.95f * s), new Vector3(0.835f * s, 1.31f * s, 1.05f * s), true, true, true);
            glass.Box(new Vector3(-0.7f * s, 0.93f * s, 1.19f * s), new Vector3(0.7f * s, 1.31f * s, 1.23f * s), true, true, true);
            glass.Box(new Vector3(-0.7f * s, 0.93f * s, -1.13f * s), new Vector3(0.7f * s, 1.31f * s, -1.09f * s), true, true, true);
        }

        // bumpers
        trim.Box(new Vector3(-0.97f * s, 0.28f * s, 2.26f * s), new Vector3(0.97f * s, 0.42f * s, 2.36f * s), true, true, true);
        trim.Box(new Vector3(-0.97f * s, 0.28f * s, -2.36f * s), new Vector3(0.97f * s, 0.42f * s, -2.26f * s), true, true, true);

        // The convertible's body sits 0.05 lower, so its lights drop by the same amount. Lights
        // are 0.34 wide at x ±0.7 and 0.13 tall, set into the bumper ends at z ±2.28 to ±2.33.
        float lightY = kind == 1 ? 0.5f : 0.55f;
        for (int side = -1; side <= 1; side += 2)
        {
            headLights.Box(new Vector3((side * 0.7f - 0.17f) * s, lightY * s, 2.28f * s),
                new Vector3((side * 0.7f + 0.17f) * s, (lightY + 0.13f) * s, 2.33f * s), true, true, true);
            tailLights.Box(new Vector3((side * 0.7f - 0.17f) * s, lightY * s, -2.33f * s),
                new Vector3((side * 0.7f + 0.17f) * s, (lightY + 0.13f) * s, -2.28f * s), true, true, true);
        }

        // The 90° turn about z lays the cylinder's axis along x. Scale y, the wheel's 0.3 width,
        // is applied before the turn. The 0.38 radius scale matches the 0.38 centre height.
        Mesh wheel = ShapeBro.Cylinder(14);
        float[] wheelX = new float[] { -0.9f, 0.9f };
        float[] wheelZ = new float[] { -1.45f, 1.45f };
        for (int ix = 0; ix < 2; ix++)
        {
            for (int iz = 0; iz < 2; iz++)
                trim.AddMesh(wheel, Matrix4x4.TRS(new Vector3(wheelX[ix] * s + 0.15f * s, 0.38f * s, wheelZ[iz] * s),
                    Quaternion.Euler(0f, 0f, 90f), new Vector3(0.38f * s, 0.3f * s, 0.38f * s)));
        }
        // The wheel mesh is no longer used once its four AddMesh calls are made.
        Object.DestroyImmediate(wheel);

        // The five builders are built into one mesh in this order. The mesh is also kept in meshes
        // and returned.
        Mesh car = MeshBro.Build("Car" + kind.ToString(), new MeshBro[] { body, glass, trim, headLights, tailLights });
        meshes.Add(car);
        return car;
    }

    // Smooth 0 -> 1 -> 0 bump over u in [0,1], ramping over 0.3 at each end, starting at a.
    public static float TrainBump(float u, float a)
    {
        // The rise ramp covers u from a to a + 0.3, and the fall ramp covers u from 0.7 - a to 1 -
        // a. With a = 0.1, the bump is 0 below 0.1 and 0.5 at u = 0.25. It is 1 from 0.4 to 0.6
        // and back to 0 from 0.9.
        float rise = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((u - a) / 0.3f));
        float fall = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((u - (1f - a - 0.3f)) / 0.3f));
        // When a exceeds 0.35 the ramps overlap and the peak stays below 1. With a = 0.4, u = 0.5
        // gives about 0.26 × 0.26 ≈ 0.07.
        return rise * (1f - fall);
    }

    /// <summary>
    /// zA and zB may come in either order, since Min and Max sort them. y0 and y1 are used as
    /// given.
    /// </summary>
    static void SplitBox(MeshBro mb, float y0, float y1, float zA, float zB, bool gaps)
    {
        // With gaps, the x range from -11 to 11 is split into four boxes. They leave openings
        // at -8.2 to -5.8, -1.2 to 1.2 and 5.8 to 8.2.
        float[,] spans = gaps
            ? new float[,] { { -11f, -8.2f }, { -5.8f, -1.2f }, { 1.2f, 5.8f }, { 8.2f, 11f } }
            : new float[,] { { -11f, 11f } };
        for (int i = 0; i < spans.GetLength(0); i++)
            mb.Box(new Vector3(spans[i, 0], y0, Mathf.Min(zA, zB)), new Vector3(spans[i, 1], y1, Mathf.Max(zA, zB)), true, true, true);
    }
}
