/*
 * Streams an endless pool hall around the camera in 48 m square cells. The chunks dictionary holds
 * the built rooms; every 0.15 s Update marks the wanted cells around a look-ahead focus point, the
 * camera and each unit, builds up to three missing cells nearest the focus, and destroys distant
 * unwanted ones. Build seeds its random generator from the cell coordinates, so a room that is
 * dropped and rebuilt comes back the same. It fills geometry buffers, and Part turns each into a
 * child mesh. Init must run before Update does anything. SnowGeo is a separate triangle builder
 * that emits flat-shaded meshes, and TileGeo is the rooms' builder of tiled, tinted quads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Level 37: an endless indoor pool hall, streamed one 48 m room at a time around the camera.
// Each room has a floor, a shallow water overlay at 0.35 m and a 14 m ceiling. Rooms may add
// columns, a raised deck, arched middle walls, a spiral staircase and ceiling lamp strips.
public class Level37Bro : MonoBehaviour
{
    /// <summary>
    /// World height of the pool floor. Init reads it for the floor slab, so set it before calling
    /// Init.
    /// </summary>
    public float GroundY;

    /// <summary>
    /// Room size, ceiling height and water height in metres.
    /// </summary>
    const float CS = 48f, CEIL = 14f, WATER = 0.35f;

    /// <summary>
    /// Caps how many rooms one tick may build, which spreads mesh creation over several ticks.
    /// </summary>
    const int BUILD_PER_TICK = 3;
    /// <summary>
    /// Built rooms keyed by Key(x, z). A key is present exactly while its room's objects exist.
    /// </summary>
    readonly Dictionary<long, Chunk> chunks = new Dictionary<long, Chunk>();
    /// <summary>
    /// Rebuilt from scratch every tick; it is kept as a field only to reuse its storage.
    /// </summary>
    readonly HashSet<long> wanted = new HashSet<long>();
    readonly List<long> todo = new List<long>();
    Material mWall, mFloor, mWater, mLamp;
    /// <summary>
    /// Accumulates unscaled time, so streaming continues while the game is paused or slowed.
    /// </summary>
    float t;
    bool ready;

    /// <summary>
    /// Owns the room's root object and every mesh made for it, so Drop can destroy the meshes too.
    /// </summary>
    sealed class Chunk { public GameObject go; public readonly List<Mesh> meshes = new List<Mesh>(); }

    /// <summary>
    /// Builds the materials and the floor slab, then prebuilds the 6x6 cells from -3 to 2 on each
    /// axis before enabling Update.
    /// </summary>
    public void Init()
    {
        // Tile texture: grout lines every 32 px over slightly varied white tiles.
        var tileTex = MatsGoBrr.Tex(128, 128, (x, y) =>
        {
            // Pixels 0 and 1 of every 32 form a 2-pixel grout grid.
            if (x % 32 < 2 || y % 32 < 2)
                return new Color(0.42f, 0.48f, 0.46f);
            float e = 0.95f + 0.05f * MatsGoBrr.Hash(x / 32, y / 32);
            return new Color(e, e, e);
        });
        mWall = MatsGoBrr.Make(new Color(0.88f, 0.91f, 0.83f), 0f, 0.55f, tileTex, false);
        mFloor = MatsGoBrr.Make(new Color(0.30f, 0.74f, 0.66f), 0f, 0.35f, tileTex, false);
        mLamp = MatsGoBrr.Glow(new Color(0.97f, 1f, 0.90f), 2f);

        // The pool water: a translucent overlay.
        var shader = Shader.Find("Sprites/Default");
        // When the shader is missing, mWater stays null and Part skips every water mesh.
        if (shader != null)
        {
            mWater = new Material(shader);
            mWater.color = new Color(0.05f, 0.55f, 0.5f, 0.38f);
        }

        // The floor collider is one level-wide slab; walls, columns, decks and stairs collide
        // per chunk.
        var floor = new GameObject("PoolFloorCol");
        floor.transform.SetParent(transform, false);
        floor.layer = SkibidiWorld.Layer;
        var fc = floor.AddComponent<BoxCollider>();
        // A 2 m thick slab centred 1 m below GroundY, so its top face is exactly at the pool
        // floor.
        fc.center = new Vector3(0f, GroundY - 1f, 0f);
        fc.size = new Vector3(20000f, 2f, 20000f);

        for (int x = -3; x < 3; x++) for (int z = -3; z < 3; z++) Build(x, z);
        ready = true;
    }

    /// <summary>
    /// Puts x in the high 32 bits and z in the low 32. Casting z to uint stops a negative z from
    /// sign-extending over x: (-1, -1) packs to all ones. (int)(k &gt;&gt; 32) and (int)k unpack
    /// the two values again.
    /// </summary>
    static long Key(int x, int z) => ((long)x << 32) | (uint)z;

    // Marks every cell within r cells of p as wanted.
    void Want(Vector3 p, int r)
    {
        // FloorToInt keeps negative positions in the correct cell: x = -1 gives cell -1, not 0.
        int cx = Mathf.FloorToInt(p.x / CS), cz = Mathf.FloorToInt(p.z / CS);
        for (int dx = -r; dx <= r; dx++) for (int dz = -r; dz <= r; dz++)
            wanted.Add(Key(cx + dx, cz + dz));
    }

    void Update()
    {
        if (!ready) return;
        t += Time.unscaledDeltaTime;
        if (t < 0.15f) return;   // ~7 Hz
        t = 0f;

        var cam = DuctTapeBro.MainCamTransform();
        if (cam == null) return;
        var cp = cam.position; var fw = cam.forward;
        // Clamped to 0 so a camera below the floor is treated as sitting at floor level.
        float camY = Mathf.Max(0f, cp.y - GroundY);          // m above the pool floor
        // When the camera looks down more than 0.15, this is the distance along the view ray to
        // the floor, capped at 250 m. Otherwise it is a fixed 80 m.
        float lookDist = fw.y < -0.15f ? Mathf.Min(camY / -fw.y, 250f) : 80f;
        // Multiplying by the horizontal length of the view vector turns the ray distance into a
        // ground distance. For example, camY = 30 and fw.y = -0.5 give lookDist = 60 and a focus 60 x
        // 0.866 ≈ 52 m ahead. Looking straight down gives a zero direction, so the focus is the
        // camera itself.
        Vector3 focus = cp + new Vector3(fw.x, 0f, fw.z).normalized
                         * lookDist * new Vector2(fw.x, fw.z).magnitude;

        // The load radius grows by one cell per 60 m of height, from 3 up to 6. For example, camY
        // = 120 gives r = 5.
        int r = Mathf.Clamp(3 + (int)(camY / 60f), 3, 6);
        wanted.Clear();
        Want(focus, r);
        Want(cp, 2);
        // Keeps the cell under each unit, plus its neighbours, loaded even when the camera is
        // elsewhere.
        foreach (var us in UnitsBro.Pos) Want(us, 1);

        todo.Clear();
        foreach (var k in wanted) if (!chunks.ContainsKey(k)) todo.Add(k);
        // Builds the missing cells nearest the focus first.
        todo.Sort((a, b) => Dist(a, focus).CompareTo(Dist(b, focus)));
        for (int i = 0; i < BUILD_PER_TICK && i < todo.Count; i++)
            Build((int)(todo[i] >> 32), (int)todo[i]);

        List<long> drop = null;
        // Rooms are dropped only when they are unwanted and their centre lies more than two cells
        // beyond the load radius. This margin stops rooms at the edge from flickering in and out.
        float dm = (r + 2) * CS;
        foreach (var kv in chunks)
            if (!wanted.Contains(kv.Key) && Dist(kv.Key, focus) > dm * dm)
            {
                if (drop == null) drop = new List<long>();
                drop.Add(kv.Key);
            }
        // Keys are collected first and removed afterwards, because a dictionary cannot be changed
        // while it is enumerated.
        if (drop != null) foreach (var k in drop) { Drop(chunks[k]); chunks.Remove(k); }

        var deep = new Color(0.36f, 0.47f, 0.42f);
        // The second and third arguments grow with camera height and with the load radius.
        SkyBro.Apply(deep, (camY + 50f) / SkyBro.FogStartScale,
                             (camY + r * CS) / SkyBro.FogEndScale,
                             new Color(0.56f, 0.64f, 0.56f), deep);
    }

    static float Dist(long k, Vector3 p)
    {
        // Squared distance from the cell centre (index + 0.5 cells) to p in x and z only. Callers
        // compare it against squared lengths.
        float dx = ((int)(k >> 32) + 0.5f) * CS - p.x, dz = ((int)k + 0.5f) * CS - p.z;
        return dx * dx + dz * dz;
    }

    /// <summary>
    /// Turns a geometry buffer into a child mesh object. Empty buffers (ToMesh returns null) and
    /// null materials add nothing.
    /// </summary>
    void Part(Chunk c, string name, TileGeo g, Material mat, bool shadows)
    {
        if (mat == null) return;
        var mesh = g.ToMesh();
        if (mesh == null) return;
        c.meshes.Add(mesh);
        var kid = new GameObject(name);
        kid.transform.SetParent(c.go.transform, false);
        kid.AddComponent<MeshFilter>().sharedMesh = mesh;
        var mr = kid.AddComponent<MeshRenderer>();
        mr.sharedMaterial = mat;
        if (!shadows) mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    }

    /// <summary>
    /// Adds a box collider spanning lo to hi in room-local space.
    /// </summary>
    static void Solid(Chunk c, Vector3 lo, Vector3 hi)
    {
        var kid = new GameObject("PoolWallCol");
        kid.transform.SetParent(c.go.transform, false);
        var bc = kid.AddComponent<BoxCollider>();
        bc.center = (lo + hi) * 0.5f;
        bc.size = hi - lo;
    }

    // === one room: floor, water, 14 m ceiling and its furniture ===

    void Build(int cx, int cz)
    {
        long key = Key(cx, cz);
        // Makes Build idempotent. This matters because Init and Update can both request the same
        // cell.
        if (chunks.ContainsKey(key)) return;
        // The seed depends only on the cell coordinates. Every later rng call consumes the
        // sequence in order, so reordering or adding calls changes the layout of every room.
        var rng = new System.Random((cx * 73856093) ^ (cz * 19349663) ^ 37);
        System.Func<float, float, float> rnd = (a, b) => a + (float)rng.NextDouble() * (b - a);

        var c = new Chunk
        {
            go = new GameObject("Pool_" + cx + "_" + cz)
        };
        c.go.transform.SetParent(transform, false);
        // Room-local coordinates run from 0 to 48 in x and z from this corner.
        c.go.transform.position = new Vector3(cx * CS, GroundY, cz * CS);

        var wall = new TileGeo();    // walls, columns, stairs
        var floor = new TileGeo();   // the pool floor
        var ceil = new TileGeo();    // the ceiling, 14 m up
        var decor = new TileGeo();   // lamp tubes
        var watr = new TileGeo { Tint = new Color(0.05f, 0.55f, 0.5f, 0.38f) };   // the pool overlay

        var o0 = new Vector3(cx * CS, GroundY, cz * CS);

        // The central 2x2 cells form a hub with no spiral stairs; cell (0,1) always has one,
        // any other cell by chance.
        bool hub = cx >= -1 && cx <= 0 && cz >= -1 && cz <= 0,
             spiral = !hub && ((cx == 0 && cz == 1) || rng.Next(11) == 0);

        // Floor 0.02 m up, under the 0.35 m water.
        floor.Up(0, 0, CS, CS, 0.02f);
        // The water is a flat sheet at 0.35 m over the whole cell.
        watr.Up(0, 0, CS, CS, WATER);
        // A stair room gets a ring-shaped ceiling around its stairwell instead of the full slab,
        // and no columns, deck or arch walls.
        if (spiral) SpiralStairs(c, wall, ceil, o0);
        else
        {
            // The full ceiling slab, for every room without stairs.
            ceil.Down(0, 0, CS, CS, CEIL);

            // === up to 4 columns ===
            for (int k = 0; k < 4; k++)
            {
                // Each of the four columns sits near one quarter-point of the room: 12 or 36 m,
                // plus or minus 3 m.
                float px = (k % 2 == 0 ? 12f : 36f) + rnd(-3f, 3f),
                      pz = (k < 2 ? 12f : 36f) + rnd(-3f, 3f),
                      r = rnd(1.6f, 3f);
                // The position and radius are drawn before this check, so the random sequence
                // stays the same whether or not the column is kept.
                if (rng.NextDouble() > (hub ? 0.20 : 0.45)) continue;   // the hub is sparser
                wall.Cylinder(px, pz, r, 0f, CEIL, false);
                var kid = new GameObject("PoolColumnCol");
                kid.transform.SetParent(c.go.transform, false);
                var cc = kid.AddComponent<CapsuleCollider>();
                cc.center = new Vector3(px, CEIL * 0.5f, pz);
                cc.radius = r;
                // A capsule's height includes its end caps, so its straight part spans exactly 0
                // to CEIL, and the caps reach r beyond both ends.
                cc.height = CEIL + r * 2f;
            }

            // === 30%: a raised deck in the middle of the room ===
            if (rng.NextDouble() < 0.30)
                Deck(c, wall, rnd(5f, 9f), rnd(5f, 9f));

            // === arched middle walls with doorways ===
            if (!hub)
            {
                if (rng.NextDouble() < 0.22) ArchWall(c, wall, decor, o0, true);
                if (rng.NextDouble() < 0.22) ArchWall(c, wall, decor, o0, false);
            }
        }

        // === ceiling lamp strips ===
        if (rng.NextDouble() < 0.5)
            for (int k = 0; k < 3; k++)
                decor.Down(8f + k * 14f, 23f, 12f + k * 14f, 25f, CEIL - 0.03f);

        // The ceiling reuses the wall material. Only walls and the deck cast shadows.
        Part(c, "Walls", wall, mWall, true);
        Part(c, "Floor", floor, mFloor, false);
        Part(c, "Ceiling", ceil, mWall, false);
        Part(c, "Water", watr, mWater, false);
        Part(c, "Lamps", decor, mLamp, false);
        SkibidiWorld.Lay(c.go);
        // Registered last, after every child object exists.
        chunks[key] = c;
    }

    // A raised deck centred in the room, with sloped sides and a convex mesh collider.
    void Deck(Chunk c, TileGeo wall, float hx, float hz)
    {
        // The deck footprint corners, at plus or minus hx and hz around the room centre (24, 24).
        var o = new Vector3(24f - hx, 0f, 24f - hz);
        var a = new Vector3(24f - hx, 0f, 24f + hz);
        var b = new Vector3(24f + hx, 0f, 24f - hz);
        var d = new Vector3(24f + hx, 0f, 24f + hz);
        const float Y = 0.6f;
        // The top face is 0.6 m high and inset 1.3 m from each footprint corner, which gives
        // sloped sides.
        var pO = o + new Vector3(1.3f, Y, 1.3f);
        var pA = a + new Vector3(1.3f, Y, -1.3f);
        var pB = b + new Vector3(-1.3f, Y, 1.3f);
        var pD = d + new Vector3(-1.3f, Y, -1.3f);
        var tris = new TileGeo();
        // Five quads: the top and four slopes. There is no bottom face.
        tris.Quad(pO, pA, pD, pB);
        tris.Quad(o, pO, pB, b);
        tris.Quad(d, pD, pA, a);
        tris.Quad(a, pA, pO, o);
        tris.Quad(b, pB, pD, d);
        Part(c, "Deck", tris, mWall, true);
        // A second mesh is built from the same buffer for the collider. Adding it to c.meshes lets
        // Drop destroy it.
        var mesh = tris.ToMesh();
        c.meshes.Add(mesh);
        var kid = new GameObject("PoolDeckCol");
        kid.transform.SetParent(c.go.transform, false);
        var mc = kid.AddComponent<MeshCollider>();
        mc.sharedMesh = mesh;
        mc.convex = true;
    }

    // A middle wall across the room: two solid segments at 4..25 and 35..44, an arch over the
    // opening between them, and three lamp panels on the first segment.
    void ArchWall(Chunk c, TileGeo wall, TileGeo lamp, Vector3 o0, bool alongZ)
    {
        // Maps (s along the wall, height y, w across it) to room space. alongZ runs the wall along
        // z, with w on x.
        System.Func<float, float, float, Vector3> v = (s, y, w) => alongZ
            ? new Vector3(w, y, s) : new Vector3(s, y, w);

        // the two solid segments
        foreach (var seg in new[] { new[] { 4f, 25f }, new[] { 35f, 44f } })
        {
            wall.Box(v(seg[0], 0f, -0.6f), v(seg[1], CEIL, .6f));
            // Only the two solid segments get colliders. The arch boxes are visual only.
            Solid(c, v(seg[0], 0f, -0.6f), v(seg[1], CEIL, .6f));
        }
        // the arch over the opening
        for (int k = 0; k < 14; k++)
        {
            // Splits the 10 m opening from 25 to 35 into 14 strips, each 10/14 m wide.
            float u = 25f + 10f * k / 14f, v1 = 25f + 10f * (k + 1) / 14f;
            // A half-circle of radius 5 centred at s = 30, springing from 2.5 m. Strip k = 0 has
            // mid ≈ -4.64 and a soffit at about 4.36 m. The middle strips reach about 7.5 m.
            float mid = (u + v1) * .5f - 30f, mh = 2.5f + Mathf.Sqrt(Mathf.Max(0f, 25f
                - mid * mid));
            wall.Box(v(u, mh, -0.6f), v(v1, CEIL, .6f));
        }
        // lamp panels
        for (int k = 0; k < 3; k++)
        {
            float s = 8f + k * 5f;
            var a = v(s, 4f, -0.63f); var b2 = v(s + 1.4f, 10f, .63f);
            // Min and Max order the corners whichever axis v swaps. The 0.63 m half-depth makes
            // the panels stand 3 cm proud of the 0.6 m wall faces.
            lamp.Box(Vector3.Min(a, b2), Vector3.Max(a, b2));
        }
    }

    // A spiral staircase around a central column, with a ring-shaped ceiling around the
    // stairwell opening.
    void SpiralStairs(Chunk c, TileGeo wall, TileGeo ceil, Vector3 o0)
    {
        // The central column rises 6 m above the ceiling, into the shaft.
        wall.Cylinder(24f, 24f, 3f, 0f, CEIL + 6f, false);   // the central column
        wall.Cylinder(24f, 24f, 9f, CEIL, CEIL + 6f, true);  // the stairwell shaft above the ceiling
        // The capsule is attached to the room root, not to a child object.
        var cc = c.go.AddComponent<CapsuleCollider>();
        cc.center = new Vector3(24f, (CEIL + 6f) * 0.5f, 24f);
        cc.radius = 3f;
        cc.height = CEIL + 6f;

        System.Func<float, float, float, Vector3> p = (a, rad, y) =>
            new Vector3(24f + rad * Mathf.Cos(a), y, 24f + rad * Mathf.Sin(a));
        // 40 steps of 14 degrees turn through 560 degrees. The last step's top is at 0.5 + 39 x
        // 0.35 = 14.15 m, just above the ceiling.
        const int n = 40;   // 14 deg of turn and 0.35 m of rise per step
        for (int k = 0; k < n; k++)
        {
            float a = k * 14f * Mathf.Deg2Rad, b = (k + 1) * 14f * Mathf.Deg2Rad;
            // Each step is a 0.5 m thick block from radius 3 to radius 8.
            float y = 0.5f + k * 0.35f, yUp = y - 0.5f;
            wall.Quad(p(a, 3f, y), p(b, 3f, y), p(b, 8f, y), p(a, 8f, y));             // top
            wall.Quad(p(a, 3f, yUp), p(a, 8f, yUp), p(b, 8f, yUp), p(b, 3f, yUp));     // bottom
            wall.Quad(p(a, 8f, yUp), p(a, 8f, y), p(b, 8f, y), p(b, 8f, yUp));         // outer face
            wall.Quad(p(a, 3f, yUp), p(a, 3f, y), p(a, 8f, y), p(a, 8f, yUp));         // front
            wall.Quad(p(b, 3f, yUp), p(b, 8f, yUp), p(b, 8f, y), p(b, 3f, y));         // back
        }
        for (int k = 0; k < 32; k++) // 32 wedges from the shaft out to the room's square edge
        {
            float a = k * Mathf.PI * 2f / 32f, b = (k + 1) * Mathf.PI * 2f / 32f;
            // The distance from the centre to the square room edge along the angle. At 0 degrees
            // it is 24, and at 45 degrees it is 24 / 0.707 ≈ 33.9, which reaches the corner.
            float ra = 24f / Mathf.Max(Mathf.Abs(Mathf.Cos(a)), Mathf.Abs(Mathf.Sin(a))),
                  rb = 24f / Mathf.Max(Mathf.Abs(Mathf.Cos(b)), Mathf.Abs(Mathf.Sin(b)));
            // Each wedge spans from the 9 m shaft radius out to the room edge, so the stairwell
            // opening stays uncovered.
            ceil.Quad(p(a, 9f, CEIL), p(a, ra, CEIL), p(b, rb, CEIL), p(b, 9f, CEIL));
        }
    }

    /// <summary>
    /// Destroys the owned meshes explicitly, because destroying the object does not free meshes
    /// created in code.
    /// </summary>
    void Drop(Chunk c)
    {
        foreach (var m in c.meshes) if (m != null) Destroy(m);
        if (c.go != null) Destroy(c.go);
    }

    void OnDestroy()
    {
        foreach (var c in chunks.Values) Drop(c);
        chunks.Clear();
        // Only the water material is destroyed here.
        if (mWater != null) Destroy(mWater);
    }
}

// Triangle soup: each triangle is wound to face its given outward direction, with planar
// uvs, 32-bit indices and recalculated normals.
public sealed class SnowGeo
{
    /// <summary>
    /// World metres per texture repeat. Uvs come from x and z only, so vertical faces stretch.
    /// </summary>
    public float UvMeters = 8f;
    readonly List<Vector3> v = new List<Vector3>();
    readonly List<Vector2> uv = new List<Vector2>();
    readonly List<int> tri = new List<int>();

    public void Tri(Vector3 a, Vector3 b, Vector3 c, Vector3 outward)
    {
        // Swaps two corners when the face normal points away from outward, so callers may pass
        // corners in either order.
        if (Vector3.Dot(Vector3.Cross(b - a, c - a), outward) < 0f) { var t = b; b = c; c = t; }
        // Every triangle gets three new vertices and none are shared, so recalculated normals give
        // flat, faceted shading.
        int o = v.Count;
        v.Add(a); v.Add(b); v.Add(c);
        uv.Add(new Vector2(a.x, a.z) / UvMeters);
        uv.Add(new Vector2(b.x, b.z) / UvMeters);
        uv.Add(new Vector2(c.x, c.z) / UvMeters);
        tri.Add(o); tri.Add(o + 1); tri.Add(o + 2);
    }

    // A cone: `sides` triangles from the base ring up to the apex, plus a base fan.
    public void Cone(Vector3 foot, float radius, float height, int sides, float spin)
    {
        var apex = foot + Vector3.up * height;
        for (int k = 0; k < sides; k++)
        {
            float t0 = spin + k * Mathf.PI * 2f / sides, t1 = spin + (k + 1) * Mathf.PI * 2f / sides;
            var ra = foot + new Vector3(Mathf.Cos(t0), 0, Mathf.Sin(t0)) * radius;
            var rb = foot + new Vector3(Mathf.Cos(t1), 0, Mathf.Sin(t1)) * radius;
            // Each side is wound toward its wedge midpoint, tilted upward by 0.3.
            Tri(ra, rb, apex, (ra + rb) * 0.5f - foot + Vector3.up * 0.3f);
            Tri(ra, rb, foot, Vector3.down);
        }
    }

    // A lumpy dome: an ellipsoid surface from latitude asin(from) up to the apex, with each
    // ring below the top randomly pulled in or pushed out.
    public void Lump(Vector3 center, Vector3 radii, float from, int seed)
    {
        // Ring K sits at latitude 90 degrees, where all n points collapse onto the apex.
        const int K = 5, n = 10;           // 6 rings x 10 wedges
        var P = new Vector3[K + 1, n];
        // from is the sine of the lowest latitude. A value of 0 starts at the equator, and values
        // outside -1..1 give NaN.
        float elo = Mathf.Asin(from);
        for (int i = 0; i <= K; i++)
        {
            float th = Mathf.Lerp(elo, Mathf.PI / 2f, i / (float)K);
            for (int j = 0; j < n; j++)
            {
                float ph = j * Mathf.PI * 2f / n;
                // The top ring keeps scale 1, so the apex stays on the axis.
                float s = i == K ? 1f : 0.85f + 0.3f * MatsGoBrr.Hash(seed + j * 7, i * 13);
                P[i, j] = center + new Vector3(Mathf.Cos(th) * Mathf.Cos(ph) * radii.x * s,
                                               Mathf.Sin(th) * radii.y,
                                               Mathf.Cos(th) * Mathf.Sin(ph) * radii.z * s);
            }
        }
        for (int i = 0; i < K; i++) for (int j = 0; j < n; j++)
        {
            int j2 = (j + 1) % n;
            var p00 = P[i, j]; var p01 = P[i, j2]; var p10 = P[i + 1, j2]; var p11 = P[i + 1, j];
            Tri(p00, p01, p10, (p00 + p01 + p10) / 3f - center);
            // Skipped on the last band, where p10 and p11 are both the apex and the second
            // triangle would be degenerate.
            if (i < K - 1) Tri(p00, p10, p11, (p00 + p10 + p11) / 3f - center);
        }
    }

    public void Box(Vector3 center, Vector3 size, Quaternion rot)
    {
        var h = size * 0.5f;
        var c = new Vector3[8];
        // Bits 0, 1 and 2 of k choose the minus or plus sign on x, y and z.
        for (int k = 0; k < 8; k++)
            c[k] = center + rot * Vector3.Scale(h, new Vector3(
                (k & 1) == 0 ? -1 : 1, (k & 2) == 0 ? -1 : 1, (k & 4) == 0 ? -1 : 1));
        // The rows are the z-, z+, y-, y+, x- and x+ faces as corner indices.
        int[,] face = { { 0, 1, 3, 2 }, { 4, 5, 7, 6 }, { 0, 1, 5, 4 }, { 2, 3, 7, 6 }, { 0, 2, 6, 4 }, { 1, 3, 7, 5 } };
        for (int f = 0; f < 6; f++)
        {
            var p0 = c[face[f, 0]]; var p1 = c[face[f, 1]]; var p2 = c[face[f, 2]]; var p3 = c[face[f, 3]];
            // The face centre minus the box centre points outward for any rotation, so Tri fixes
            // the winding.
            var outw = (p0 + p1 + p2 + p3) * 0.25f - center;
            Tri(p0, p1, p2, outw);
            Tri(p0, p2, p3, outw);
        }
    }

    public Mesh ToMesh()
    {
        if (v.Count == 0) return null;
        // 32-bit indices lift the 65,535-vertex limit, which this vertex-per-corner layout reaches
        // quickly.
        var m = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
        m.SetVertices(v); m.SetUVs(0, uv); m.SetTriangles(tri, 0);
        m.RecalculateNormals(); m.RecalculateBounds();
        return m;
    }
}

// Quad builder for the pool rooms: every face keeps its own corners (flat shading). Flat faces get
// planar uvs in their own plane, so the tile grid lies square on floors, walls and slopes alike;
// cylinder sides get uvs along the arc. Every vertex carries Tint as its colour.
public sealed class TileGeo
{
    /// <summary>
    /// Vertex colour for everything this builder emits; white leaves the material's colour as is.
    /// </summary>
    public Color Tint = Color.white;

    /// <summary>
    /// Metres per texture repeat. The tile texture holds 4x4 tiles, so each tile is 0.5 m, and the
    /// 48 m room is a whole number of repeats, so floors line up from room to room.
    /// </summary>
    const float UV_M = 2f;
    /// <summary>
    /// Sides of a cylinder; at the 9 m shaft radius a side is about 2.4 m wide.
    /// </summary>
    const int SIDES = 24;

    readonly List<Vector3> v = new List<Vector3>();
    readonly List<Vector2> uv = new List<Vector2>();
    readonly List<int> tri = new List<int>();

    /// <summary>
    /// A horizontal rectangle at height y facing up, e.g. a floor.
    /// </summary>
    public void Up(float x0, float z0, float x1, float z1, float y) => Flat(x0, z0, x1, z1, y, Vector3.up);

    /// <summary>
    /// A horizontal rectangle at height y facing down, e.g. a ceiling seen from below.
    /// </summary>
    public void Down(float x0, float z0, float x1, float z1, float y) => Flat(x0, z0, x1, z1, y, Vector3.down);

    void Flat(float x0, float z0, float x1, float z1, float y, Vector3 facing)
    {
        Vector3 a = new Vector3(x0, y, z0), b = new Vector3(x0, y, z1), c = new Vector3(x1, y, z1), d = new Vector3(x1, y, z0);
        // a-b-c-d turns up for x0 < x1 and z0 < z1; reversing it flips the face, so any corner
        // order the caller gives still faces the asked way.
        if (Vector3.Dot(Vector3.Cross(b - a, c - a), facing) >= 0f) Quad(a, b, c, d);
        else Quad(a, d, c, b);
    }

    /// <summary>
    /// Two triangles a-b-c and a-c-d. The front face points along Cross(b - a, c - a), the side
    /// Unity draws, so callers choose the facing by corner order.
    /// </summary>
    public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
    {
        Vector3 n = Vector3.Cross(b - a, c - a);
        Vector3 s, t;
        if (Mathf.Abs(n.normalized.y) > 0.7f)
        {
            // Mostly level faces take world x and z, so neighbouring floor pieces line up.
            s = Vector3.right; t = Vector3.forward;
        }
        else
        {
            // Steeper faces take their own horizontal direction and world height, so tiles stand
            // square on walls of any heading.
            s = Vector3.Cross(Vector3.up, n).normalized; t = Vector3.up;
        }
        Add(a, b, c, d, P(a, s, t), P(b, s, t), P(c, s, t), P(d, s, t));
    }

    static Vector2 P(Vector3 p, Vector3 s, Vector3 t) => new Vector2(Vector3.Dot(p, s), Vector3.Dot(p, t)) / UV_M;

    /// <summary>
    /// An axis-aligned box from lo to hi with all six faces turned outward.
    /// </summary>
    public void Box(Vector3 lo, Vector3 hi)
    {
        // Bits 0, 1 and 2 of k pick lo or hi on x, y and z.
        var c = new Vector3[8];
        for (int k = 0; k < 8; k++)
            c[k] = new Vector3((k & 1) == 0 ? lo.x : hi.x, (k & 2) == 0 ? lo.y : hi.y, (k & 4) == 0 ? lo.z : hi.z);
        // Each row runs so that Cross(b - a, c - a) points out of the box: x-, x+, y-, y+, z-, z+.
        int[,] face = { { 0, 4, 6, 2 }, { 1, 3, 7, 5 }, { 0, 1, 5, 4 }, { 2, 6, 7, 3 }, { 0, 2, 3, 1 }, { 4, 5, 7, 6 } };
        for (int f = 0; f < 6; f++) Quad(c[face[f, 0]], c[face[f, 1]], c[face[f, 2]], c[face[f, 3]]);
    }

    /// <summary>
    /// The side wall of an upright cylinder around (cx, cz) from y0 to y1. A column (inward
    /// false) faces out and gets a lid at y1, the one end that can show from above; a shaft
    /// (inward true) faces its axis and stays open at both ends.
    /// </summary>
    public void Cylinder(float cx, float cz, float r, float y0, float y1, bool inward)
    {
        Vector3 top = new Vector3(cx, y1, cz);
        for (int k = 0; k < SIDES; k++)
        {
            float a0 = k * Mathf.PI * 2f / SIDES, a1 = (k + 1) * Mathf.PI * 2f / SIDES;
            Vector3 e0 = new Vector3(Mathf.Cos(a0) * r, 0f, Mathf.Sin(a0) * r), e1 = new Vector3(Mathf.Cos(a1) * r, 0f, Mathf.Sin(a1) * r);
            Vector3 p0 = new Vector3(cx, y0, cz) + e0, p1 = new Vector3(cx, y0, cz) + e1;
            Vector3 q0 = top + e0, q1 = top + e1;
            // Uvs run along the arc, so the tile rows wrap round the cylinder without a jump
            // between sides.
            Vector2 u0 = new Vector2(a0 * r, y0) / UV_M, u1 = new Vector2(a1 * r, y0) / UV_M;
            Vector2 w0 = new Vector2(a0 * r, y1) / UV_M, w1 = new Vector2(a1 * r, y1) / UV_M;
            // With the angle rising counter-clockwise seen from above, p0-q0-q1 faces outward.
            if (inward) Add(p0, p1, q1, q0, u0, u1, w1, w0);
            else Add(p0, q0, q1, p1, u0, w0, w1, u1);
        }
        if (inward) return;
        // The lid: a fan of triangles round the axis, facing up, with the floor's planar uvs.
        int o = v.Count;
        v.Add(top); uv.Add(new Vector2(cx, cz) / UV_M);
        for (int k = 0; k < SIDES; k++)
        {
            float a = k * Mathf.PI * 2f / SIDES;
            Vector3 q = top + new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
            v.Add(q); uv.Add(new Vector2(q.x, q.z) / UV_M);
        }
        // Centre, next rim point, this rim point turns up for the counter-clockwise angle.
        for (int k = 0; k < SIDES; k++) { tri.Add(o); tri.Add(o + 1 + (k + 1) % SIDES); tri.Add(o + 1 + k); }
    }

    void Add(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector2 ua, Vector2 ub, Vector2 uc, Vector2 ud)
    {
        int o = v.Count;
        v.Add(a); v.Add(b); v.Add(c); v.Add(d);
        uv.Add(ua); uv.Add(ub); uv.Add(uc); uv.Add(ud);
        tri.Add(o); tri.Add(o + 1); tri.Add(o + 2);
        tri.Add(o); tri.Add(o + 2); tri.Add(o + 3);
    }

    /// <summary>
    /// A new mesh from everything added so far, or null when nothing was. The buffers stay, so a
    /// second call gives a second, equal mesh (the deck uses one to draw and one to collide).
    /// </summary>
    public Mesh ToMesh()
    {
        if (v.Count == 0) return null;
        var col = new Color[v.Count];
        for (int i = 0; i < col.Length; i++) col[i] = Tint;
        // 32-bit indices, as in SnowGeo, so a busy wall buffer can pass 65,535 vertices.
        var m = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
        m.SetVertices(v); m.SetUVs(0, uv); m.SetTriangles(tri, 0);
        m.colors = col;
        m.RecalculateNormals(); m.RecalculateBounds();
        return m;
    }
}
