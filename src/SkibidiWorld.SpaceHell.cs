/*
 * Each public Cook method calls Stop and then runs its builder inside a try/catch, so a failed
 * build is only logged. A builder first gets the ground height gy from InitWorld and places
 * everything relative to it. It seeds a fixed System.Random, so every load produces the same
 * layout. Geometry is gathered into MeshBro batches, one per material, while colliders are added
 * as separate boxes or mesh colliders. PickBox calls share a list of rectangles, which keeps props
 * from landing on each other. Only after all batches are filled are they spawned, and FinishWorld
 * and level components come last.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class SkibidiWorld
{
    /// <summary>
    /// Every mesh generated during a build (ball, rocks, cone) is added here.
    /// </summary>
    static readonly List<Mesh> meshes = new List<Mesh>();
    static readonly List<Vector4> koRects = new List<Vector4>();
    static readonly List<Vector3> koCircles = new List<Vector3>();
    static int savedPixelLights = -1;
    static readonly List<BldBro> blds = new List<BldBro>();
    static readonly float[] DoorXs = { -7f, 0f, 7f };

    /// <summary>
    /// CookCars picks lanes with rng.Next(N + 1), which gives 0..N, so the lane arrays it receives
    /// need at least N + 1 entries.
    /// </summary>
    public static int N = 10;

    // Lathe-carved rock: arc profile spun around so it's round all the way through,
    // then the vertices get pushed in and out with noise.
    static Mesh RockMesh(int seed)
    {
        Mesh m = ShapeBro.Lathe(new ProfileBro().Arc(0f, 0f, 1f, -90f, 90f, 5), 10);
        var v = m.vertices;
        for (int i = 0; i < v.Length; i++)
        {
            Vector3 p = v[i];
            // Each vertex is scaled along its own direction by 0.72 + 0.55 * noise; noise 0.5
            // gives 0.995. The seed offsets make seeds 1, 2 and 3 yield differently shaped rocks.
            float ns = Mathf.PerlinNoise(p.x * 1.7f + seed * 13.1f, p.z * 1.7f + p.y * 2.3f + seed * 7.7f);
            v[i] = p * (0.72f + 0.55f * ns);
        }
        m.vertices = v;
        // Bounds must be recomputed because the vertices moved; stale bounds would mis-cull the
        // rock.
        m.RecalculateBounds();
        return ShapeBro.Flat(m);
    }

    public static void CookSpace(Scene scene)
    {
        // Stop always runs before the build. Any exception from the builder is logged and
        // swallowed, so the caller never sees it.
        Stop();
        try { CookSpaceForReal(scene); }
        catch (Exception e) { PlsWorkBro.Log.LogError("AMMMDDD Space faceplanted: " + e); }
    }
    static void CookSpaceForReal(Scene scene)
    {
        // gy is the ground height; every position below is offset from it.
        float gy = InitWorld(scene, "SpaceWorld", 7, 10);
        // A fixed seed means identical placement on every load. R returns a uniform float between
        // a and b.
        var rng = new System.Random(4242);
        Func<float, float, float> R = (a, b) => a + (float)rng.NextDouble() * (b - a);

        Mesh ball = ShapeBro.Lathe(new ProfileBro().Arc(0, 0, 1f, -90, 90, 14), 36);
        meshes.Add(ball);
        Mesh[] rocks = { RockMesh(1), RockMesh(2), RockMesh(3) };
        foreach (var r in rocks) meshes.Add(r);

        // planet textures
        Texture2D earthTex = MatsGoBrr.Tex(128, 64, (x, y) =>
        {
            // x covers one full turn of longitude and the noise is sampled on a circle of radius
            // 2.2, so the left and right edges of the texture meet without a seam.
            float lon = x / 128f * 6.2832f;
            float u = Mathf.Cos(lon) * 2.2f + 20f, v = Mathf.Sin(lon) * 2.2f + y * 0.06f + 20f;
            float land = Mathf.PerlinNoise(u, v) * 0.7f + Mathf.PerlinNoise(u * 2.3f, v * 2.3f) * 0.3f;
            // lat is 0 on the middle rows and 1 on the top and bottom rows; rows 0–3 and 60–63
            // exceed 0.88 and become ice (y = 3 gives 0.905, y = 4 gives 0.873).
            float lat = Mathf.Abs(y / 63f - 0.5f) * 2f;
            Color c;
            if (lat > 0.88f) c = new Color(0.95f, 0.97f, 1f);            // ice
            else if (land > 0.72f) c = new Color(0.45f, 0.38f, 0.25f);   // land
            else if (land > 0.55f) c = new Color(0.2f, 0.52f, 0.22f);    // green
            else c = new Color(0.05f, 0.25f, 0.62f);                     // deep water
            // Clouds are tested after the surface colour is chosen, so they can whiten ice, land
            // and water alike.
            float cl = Mathf.PerlinNoise(u * 3f + 50f, v * 3f + 50f);
            if (cl > 0.66f) c = Color.Lerp(c, Color.white, 0.65f);       // cloud swirl
            return c;
        });
        Texture2D moonTex = MatsGoBrr.Tex(64, 32, (x, y) =>
        {
            float lon = x / 64f * 6.2832f;
            float u = Mathf.Cos(lon) * 3f + 5f, v = Mathf.Sin(lon) * 3f + y * 0.1f + 5f;
            float a = 0.55f + 0.25f * Mathf.PerlinNoise(u, v);
            // Where a second, finer noise exceeds 0.74, brightness drops to 60%, giving dark
            // patches on a base of 0.55–0.8.
            if (Mathf.PerlinNoise(u * 3.1f + 30, v * 3.1f + 30) > 0.74f) a *= 0.6f;
            return new Color(a, a, a * 0.97f);
        });
        Texture2D astTex = MatsGoBrr.Tex(64, 32, (x, y) =>
        {
            float lon = x / 64f * 6.2832f;
            float u = Mathf.Cos(lon) * 2f + 9f, v = Mathf.Sin(lon) * 2f + y * 0.15f + 9f;
            // Same seamless longitude sampling as the other textures, plus 0.1 times
            // MatsGoBrr.Hash(x, y) for per-pixel variation.
            float a = 0.38f + 0.3f * Mathf.PerlinNoise(u, v) + 0.1f * MatsGoBrr.Hash(x, y);
            if (Mathf.PerlinNoise(u * 2.6f + 40, v * 2.6f + 40) > 0.72f) a *= 0.6f;
            return new Color(a * 1.05f, a * 0.95f, a * 0.88f);
        });
        var earthMat = Mt(Color.white, 0.5f, earthTex);
        var moonMat = Mt(Color.white, 0.05f, moonTex);
        var amberMat = MatsGoBrr.Glow(new Color(1.0f, 0.8f, 0.32f), 3f);   // super amber
        var rockMat = Mt(Color.white, 0.1f, astTex);
        // star colors
        var starW = MatsGoBrr.Glow(new Color(1.0f, 1.0f, 1.0f), 3f);
        var starY = MatsGoBrr.Glow(new Color(1.0f, 0.82f, 0.55f), 3f);
        var starB = MatsGoBrr.Glow(new Color(0.65f, 0.8f, 1.0f), 3f);

        var cols = new GameObject("SpaceCols");
        cols.transform.SetParent(root.transform, false);
        // Floor centre gy - 1 with height 2 puts its top at gy. The walls at ±241 are 2 thick and
        // span gy - 10 to gy + 410, where the ceiling sits, enclosing a 480 by 480 play box.
        AddBox(cols, new Vector3(0, gy - 1f, 0), new Vector3(484f, 2f, 484f));
        AddBox(cols, new Vector3(-241f, gy + 200f, 0), new Vector3(2f, 420f, 484f));
        AddBox(cols, new Vector3(241f, gy + 200f, 0), new Vector3(2f, 420f, 484f));
        AddBox(cols, new Vector3(0f, gy + 200f, -241f), new Vector3(484f, 420f, 2f));
        AddBox(cols, new Vector3(0f, gy + 200f, 241f), new Vector3(484f, 420f, 2f));
        AddBox(cols, new Vector3(0f, gy + 410f, 0), new Vector3(484f, 2f, 484f));

        var sun = new MeshBro(1f, 1f); var earth = new MeshBro(1f, 1f); var moon = new MeshBro(1f, 1f);
        // Sun, earth and moon lie far outside the collider box at scales of hundreds. The moon is
        // positioned as an offset from ep, so moving ep moves both.
        sun.AddMesh(ball, Matrix4x4.TRS(new Vector3(-3000f, gy + 1100f, -2200f), Quaternion.identity, Vector3.one * 380f));
        Vector3 ep = new Vector3(1800f, gy + 500f, 2600f);
        earth.AddMesh(ball, Matrix4x4.TRS(ep, Quaternion.Euler(0f, 40f, 20f), Vector3.one * 550f));
        moon.AddMesh(ball, Matrix4x4.TRS(ep + new Vector3(-950f, 260f, -480f), Quaternion.identity, Vector3.one * 150f));

        var starsW = new MeshBro(1f, 1f); var starsY = new MeshBro(1f, 1f); var starsB = new MeshBro(1f, 1f);
        for (int i = 0; i < 1100; i++)                                  // far star backdrop — low boxes, colorful
        {
            // Uniform u as the vertical component plus a uniform angle gives directions spread
            // evenly over the sphere; r = sqrt(1 - u²) keeps dir at unit length.
            float u = R(-1f, 1f), th = R(0f, 6.2832f);
            float r = Mathf.Sqrt(1f - u * u);
            Vector3 dir = new Vector3(r * Mathf.Cos(th), u, r * Mathf.Sin(th));
            // 4% of stars are large (18–30). The colour test checks 7 first, so i = 35 goes
            // yellow, i = 10 blue and i = 11 white.
            float s = rng.NextDouble() < 0.04 ? R(18f, 30f) : R(5f, 14f);
            (i % 7 == 0 ? starsY : (i % 5 == 0 ? starsB : starsW)).AddMesh(CubeMesh,
                Matrix4x4.TRS(new Vector3(0f, gy, 0f) + dir * 4500f, Quaternion.Euler(R(0, 90), R(0, 90), R(0, 90)), Vector3.one * s));
        }
        var bigRocks = new MeshBro(1f, 1f);
        var debris = new MeshBro(1f, 1f);
        var astRects = new List<Vector4>();
        for (int i = 0; i < 16; i++)
        {
            float size = R(12f, 26f);
            // When PickBox fails the rock is skipped, so fewer than 16 may appear. The clearance
            // passed grows with the rock size.
            if (!PickBox(rng, astRects, 200f, 0f, size + 14f, null, out float ax, out float az)) continue;
            // The centre sits 0.4 × size above gy; every third rock (i = 0, 3, 6 …) is lifted
            // another 15–45 units.
            float ay = gy + size * 0.4f + (i % 3 == 0 ? R(15f, 45f) : 0f);
            Vector3 apos = new Vector3(ax, ay, az);
            Vector3 sc = new Vector3(size * R(0.9f, 1.3f), size * R(0.7f, 1.0f), size * R(0.9f, 1.3f));
            float ayaw = R(0f, 360f);
            // i % 3 cycles through the three rock shapes.
            var rockMesh = rocks[i % 3];
            bigRocks.AddMesh(rockMesh, Matrix4x4.TRS(apos, Quaternion.Euler(0f, ayaw, 0f), sc));
            // The collider gets the same mesh, position, yaw and scale as the visual rock, so the
            // two match.
            MeshColAt(rockMesh, apos, ayaw, sc);
        }
        for (int i = 0; i < 40; i++)                                    // small floating debris
        {
            // Debris gets no colliders; it spreads over ±240 and 10–200 units up.
            float s = R(2f, 5f);
            debris.AddMesh(rocks[i % 3],
                Matrix4x4.TRS(new Vector3(R(-240, 240), gy + R(10, 200), R(-240, 240)), Quaternion.Euler(R(0, 360), R(0, 360), R(0, 360)), new Vector3(s, s * 0.8f, s)));
        }

        Spawn("SpaceSun", sun, amberMat, false);                // yellow super star, no shadow on the map
        Spawn("SpaceEarth", earth, earthMat, false);
        Spawn("SpaceMoon", moon, moonMat, false);
        Spawn("SpaceStarW", starsW, starW, false);
        Spawn("SpaceStarY", starsY, starY, false);
        Spawn("SpaceStarB", starsB, starB, false);
        // Only the asteroid and debris batches cast shadows.
        Spawn("SpaceAsteroid", bigRocks, rockMat, true);
        Spawn("SpaceDebris", debris, rockMat, true);
        root.AddComponent<NoGravBro>();                         // floaty in space
        FinishWorld(scene, 45f, 300f, new Color(0f, 0f, 0.02f), 20000f, 90000f, new Color(0.34f, 0.34f, 0.42f), new Color(0f, 0f, 0.015f));
        PlsWorkBro.Log.LogInfo("OOOHHHH Space is cooked");
    }

    /// <summary>
    /// Spawn's result is returned unchanged when null; otherwise a CullBro is attached with C =
    /// center and R = dist.
    /// </summary>
    public static GameObject SpawnLod(string name, MeshBro mb, Material mat, bool shadows, Vector3 center, float dist)
    {
        var go = Spawn(name, mb, mat, shadows);
        if (go == null) return null;
        var cb = go.AddComponent<CullBro>(); cb.C = center; cb.R = dist;
        return go;
    }


    // ---------------------------------------------------------------- CARS
    static void CookCars(System.Random rng, Func<float, float, float> R, float gy,
                         float startX, float startZ, float totalX, float totalZ,
                         float[] roadXc, float[] roadZc, float[] rx, float[] rz)
    {
        // The array is indexed by style (0, 1, 2) chosen per car below.
        var carMeshes = new Mesh[] { CookCarMesh(0), CookCarMesh(1), CookCarMesh(2) };
        var glass = MatsGoBrr.Make(new Color(0.1f, 0.16f, 0.22f), 0.8f, 0.95f, null, false);
        var trim = MatsGoBrr.Make(new Color(0.05f, 0.05f, 0.06f), 0f, 0.25f, null, false);
        var head = MatsGoBrr.Glow(new Color(1f, 0.97f, 0.85f), 3f);   // white headlights
        var tail = MatsGoBrr.Glow(new Color(1f, 0.1f, 0.08f), 3f);    // red tail lights
        var tires = MatsGoBrr.Make(new Color(0.1f, 0.09f, 0.09f), 0f, 0.1f, null, false);
        var carColors = new Color[]
        {
            new Color(0.93f, 0.93f, 0.95f), new Color(0.75f, 0.12f, 0.1f), new Color(0.15f, 0.3f, 0.65f),
            new Color(0.9f, 0.75f, 0.15f), new Color(0.1f, 0.1f, 0.12f), new Color(0.7f, 0.72f, 0.75f)
        };
        // One paint material per colour; each car draws one at random.
        var paints = new Material[carColors.Length];
        for (int i = 0; i < carColors.Length; i++) paints[i] = MatsGoBrr.Make(carColors[i], 0.55f, 0.85f, null, false);

        const float carScale = CAR_SCALE; // bigger chonky cars
        // Cars ride 0.06 above the ground height.
        float sy = gy + 0.06f;
        // 100 cars are placed when Mode is 1, otherwise CAR_COUNT.
        for (int i = 0; i < (Mode == 1 ? 100 : CAR_COUNT); i++)
        {
            // xDir true puts the car on a road running along Z at roadXc[lane]; false puts it on a
            // road running along X at roadZc[lane].
            bool xDir = rng.NextDouble() < 0.5;
            int lane = rng.Next(N + 1);
            int sign = rng.Next(2) == 0 ? -1 : 1;
            // lateral is a quarter of the road width, and its sign follows the direction of
            // travel. With rz[lane] = 8, a +X car drives at roadZc - 2 and a −X car at roadZc + 2,
            // so opposite directions use opposite halves.
            float lateral = sign * (xDir ? rx[lane] : rz[lane]) * 0.25f;
            Vector3 start; Vector3 fwd; float travel;
            if (!xDir)
            {
                float cz = roadZc[lane] - lateral;
                travel = totalX;
                if (sign > 0) { start = new Vector3(startX, sy, cz); fwd = Vector3.right; }
                else { start = new Vector3(startX + totalX, sy, cz); fwd = Vector3.left; }
            }
            else
            {
                float cx = roadXc[lane] + lateral;
                travel = totalZ;
                if (sign > 0) { start = new Vector3(cx, sy, startZ); fwd = Vector3.forward; }
                else { start = new Vector3(cx, sy, startZ + totalZ); fwd = Vector3.back; }
            }
            // A uniform start offset along the route spreads cars out instead of stacking them at
            // the start; Setup receives both start and offset.
            float offset = (float)rng.NextDouble() * travel;

            var go = new GameObject("Car_" + i);
            go.transform.SetParent(root.transform, false);
            go.transform.position = start + fwd * offset;
            go.transform.rotation = Quaternion.LookRotation(fwd, Vector3.up);

            double roll = rng.NextDouble();
            // Style 0 has a 50% chance, styles 1 and 2 have 25% each. Style also fixes the speed
            // range and collider height.
            int style = roll < 0.5 ? 0 : (roll < 0.75 ? 1 : 2);
            float speed = style == 0 ? R(11f, 17f) : (style == 1 ? R(21f, 30f) : R(6f, 10f));

            go.AddComponent<MeshFilter>().sharedMesh = carMeshes[style];
            var mr = go.AddComponent<MeshRenderer>();
            // Unity binds sharedMaterials by submesh index, so this order must line up with the
            // car mesh's submeshes.
            mr.sharedMaterials = new[] { paints[rng.Next(paints.Length)], glass, trim, head, tail };
            var bc = go.AddComponent<BoxCollider>();
            float coll = style == 0 ? 1.4f : (style == 1 ? 1.15f : 1.85f);
            // The centre sits at half the collider height, so the box bottom is at the car's
            // origin; it is 1.9 × 4.6 base units wide and long, scaled by carScale.
            bc.center = new Vector3(0f, coll * 0.5f * carScale, 0f);
            bc.size = new Vector3(1.9f * carScale, coll * carScale, 4.6f * carScale);
            var rb = go.AddComponent<Rigidbody>();
            // A kinematic body is not moved by physics forces. Interpolation smooths its rendered
            // motion between physics steps.
            rb.isKinematic = true; rb.interpolation = RigidbodyInterpolation.Interpolate;
            var drv = go.AddComponent<VroomBro>();
            drv.Setup(start, fwd, travel, offset, speed, tires);
        }
    }

    // ========================= HELL • HELL • HELLL • HELLLLL ====================
    public static void CookHell(Scene scene)
    {
        // Same guard as CookSpace: Stop first, and failures are only logged.
        Stop();
        try { CookHellForReal(scene); }
        catch (Exception e) { PlsWorkBro.Log.LogError("AMMMDDD Hell faceplanted: " + e); }
    }
    static void CookHellForReal(Scene scene)
    {
        float gy = InitWorld(scene, "HellWorld", 10, 12);
        // A fixed seed gives the same hell layout on every load.
        var rng = new System.Random(666);
        Func<float, float, float> R = (a, b) => a + (float)rng.NextDouble() * (b - a);

        Mesh cone = MakeCone(10);                                       // one cone mesh, stretched every which way
        meshes.Add(cone);

        // The zone lists are cleared first so zones from an earlier build do not remain; GroundY
        // is set to this level's ground.
        OuchZonesBro.Hot.Clear(); OuchZonesBro.Cold.Clear(); OuchZonesBro.ColdRect.Clear(); OuchZonesBro.GroundY = gy;
        var ground = TexBro.Rock(new Color(0.2f, 0.14f, 0.12f));
        var rock = Mt(new Color(0.06f, 0.05f, 0.07f), 0.75f, null);      // obsidian
        var bone = Mt(new Color(0.55f, 0.48f, 0.4f), 0.1f, MatsGoBrr.Noise(16, 0.2f));
        var metal = TexBro.Metal(new Color(0.13f, 0.1f, 0.1f), 0.6f);
        var lavaMat = MatsGoBrr.Glow(new Color(1f, 0.38f, 0.04f), 3f);   // EMISSIVE lava so it glows through the fog
        var rust = MatsGoBrr.Glow(new Color(0.55f, 0.12f, 0.02f), 2f);
        var ember = MatsGoBrr.Glow(new Color(1f, 0.62f, 0.12f), 3f);
        var flame = MatsGoBrr.Glow(new Color(1f, 0.5f, 0.08f), 3f);
        var ashEm = MatsGoBrr.Glow(new Color(0.4f, 0.09f, 0.02f), 2f);

        var floor = new MeshBro(0.2f, 0.2f);   // cave floor
        var spikes = new MeshBro(1f, 1f);      // obsidian spires
        var bones = new MeshBro(1f, 1f);       // bone arches + rubble
        var iron = new MeshBro(1f, 1f);        // iron pillars + cave steps
        var lava = new MeshBro(1f, 1f);
        var crust = new MeshBro(1f, 1f);
        var embers = new MeshBro(1f, 1f);
        var flames = new MeshBro(1f, 1f);

        var cols = new GameObject("HellCols");
        cols.transform.SetParent(root.transform, false);
        floor.Plane(gy - 0.01f, -300, -300, 300, 300, true);  // visible floor
        spikes.Box(new Vector3(-300, gy - 6f, -300), new Vector3(300, gy - 0.02f, 300), false, false, true);  // slab under the floor
        var ashMesh = new MeshBro(1f, 1f);
        ashMesh.Plane(gy - 6.2f, -30000, -30000, 30000, 30000, true); // ash plane far below, outside the arena
        var groundGo = new GameObject("HellGround");
        groundGo.transform.SetParent(root.transform, false);
        // The object sits at gy - 1 with a box 2 high, so the collider top is exactly gy.
        groundGo.transform.position = new Vector3(0, gy - 1f, 0);
        AddBox(groundGo, Vector3.zero, new Vector3(600f, 2f, 600f));
        // Walls at ±301 fence the ±300 floor; their 604 length overlaps at the corners.
        AddBox(cols, new Vector3(-301, 30, 0), new Vector3(2f, 80f, 604f));
        AddBox(cols, new Vector3(301, 30, 0), new Vector3(2f, 80f, 604f));
        AddBox(cols, new Vector3(0, 30, -301), new Vector3(604f, 80f, 2f));
        AddBox(cols, new Vector3(0, 30, 301), new Vector3(604f, 80f, 2f));
        // This shared exclusion list is consulted by every later PickBox call; river segments and
        // the cave add their own entries.
        var placed = new List<Vector4>();

        // CRACKING GLOWING LAVA PITS with crusted shores
        int pits = 0;
        Action<float, float, float> lavaP = (px, pz, rad) =>
        {
            // Lava at gy + 0.07 sits above crust at gy + 0.04, which is 1.14× wider, so the crust
            // shows only as a rim. With rad 20 the crust radius is 22.8 and the hot zone 19.4.
            lava.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(px, gy + 0.07f, pz), Quaternion.identity, new Vector3(rad, 0.1f, rad)));
            crust.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(px, gy + 0.04f, pz), Quaternion.identity, new Vector3(rad * 1.14f, 0.06f, rad * 1.14f)));
            OuchZonesBro.Hot.Add(new Vector4(px, pz, rad * 0.97f, 5f));  // hot zone over the lava
        };
        for (int i = 0; i < 14; i++)
        {
            float rad = R(10f, 26f);
            if (!PickBox(rng, placed, 270f, 40f, rad + 4f, null, out float px, out float pz)) continue;
            lavaP(px, pz, rad);
            for (int k = 0; k < 4; k++)                                 // rocks in the lava
            {
                float a = R(0f, 6.28f);
                flames.AddMesh(cone, Matrix4x4.TRS(new Vector3(px + Mathf.Cos(a) * rad * 0.85f, gy, pz + Mathf.Sin(a) * rad * 0.85f), Quaternion.identity, new Vector3(1.8f, R(2.5f, 6f), 1.8f)));
            }
            // pits counts only placed pits, since skipped ones continue before this line, so lamps
            // go on the 1st, 3rd, 5th … placed pit.
            if (pits++ % 2 == 0) RailLamp(new Vector3(px, gy + 6f, pz), 55f, 1.8f, new Color(1f, 0.45f, 0.12f));
        }
        for (int c = 0; c < 2; c++)                                     // rivers of lava winding the cave floor
        {
            float basez = R(-170f, 170f), amp = R(30f, 60f), ph = R(0f, 6.28f);
            for (float t = -290f; t < 290f; t += 8f)
            {
                // h numbers the 8-unit steps, and h % 11 < 3 drops 3 of every 11 to leave
                // crossings. t = -290 (h 1) and -282 (h 2) are skipped, -274 is placed, and t =
                // -210 (h 11) starts the next gap.
                int h = (int)((t + 300f) / 8f);
                if (h % 11 < 3) continue;   // gaps = CROSSINGS
                float z = basez + amp * Mathf.Sin(t / 55f + ph);
                if (Mathf.Abs(t) < 40f && Mathf.Abs(z) < 40f) continue;   // keep the spawn area clear
                if (Mathf.Abs(z) > 288f) continue;                  // stay off the border walls
                // Discs of radius 5 placed 8 apart overlap, so each run between gaps reads as one
                // continuous river.
                lavaP(t, z, 5f);
                // Rivers do not consult PickBox and may cross pits; their rectangles only keep
                // later props away.
                placed.Add(new Vector4(t, z, 8f, 0f));   // keep later props off the river
            }
        }

        // STALAGMITES: toothed cones from the floor
        for (int i = 0; i < 30; i++)
        {
            float size = R(4f, 9f);
            if (!PickBox(rng, placed, 288f, 0f, size * 0.5f + 3f, null, out float px, out float pz)) continue;
            float h = R(15f, 50f);
            var p = new Vector3(px, gy, pz);
            spikes.AddMesh(cone, Matrix4x4.TRS(p, Quaternion.Euler(0f, R(0f, 360f), 0f), new Vector3(size, h, size)));
            // The collider uses the same position, size and height as the visual cone.
            ConeCol(cone, p, size, h);
        }
        // IRON PILLARS with glowing caps
        for (int i = 0; i < 14; i++)
        {
            if (!PickBox(rng, placed, 285f, 0f, 5f, null, out float px, out float pz)) continue;
            float ph = R(8f, 22f);
            iron.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(px, gy, pz), Quaternion.identity, new Vector3(1.8f, ph, 1.8f)));
            iron.Box(new Vector3(px - 2.4f, gy, pz - 2.4f), new Vector3(px + 2.4f, gy + 1.2f, pz + 2.4f), true, false, true);  // chunky base
            AddBox(cols, new Vector3(px, gy + ph * 0.5f, pz), new Vector3(3.6f, ph, 3.6f));
            // Glowing caps go on pillars i = 0, 3, 6, 9 and 12, but only those that were placed.
            if (i % 3 == 0) embers.Box(new Vector3(px - 0.3f, gy + ph, pz - 0.3f), new Vector3(px + 0.3f, gy + ph + 0.8f, pz + 0.3f), true, true, true);
        }
        // CURVED BONE ARCHES: rows of segmented tubes bowing over the floor
        for (int i = 0; i < 5; i++)
        {
            if (!PickBox(rng, placed, 275f, 0f, 14f, null, out float px, out float pz)) continue;
            float spanH = R(8f, 13f), rise = R(9f, 15f), aRot = R(0f, 360f);
            var rotq = Quaternion.Euler(0f, aRot, 0f);
            for (int s = 0; s < 7; s++)
            {
                // Seven parallel arcs spaced 3 apart, at local offsets −9 to 9 across the arch
                // row.
                float off = (s - 3) * 3f;
                Vector3 a = Vector3.zero;
                for (int k = 0; k <= 10; k++)
                {
                    // th runs from 0 to π, tracing a half ellipse 2 × spanH wide that peaks at
                    // rise. a carries the previous point, so k = 0 only seeds it and each arc gets
                    // 10 segments.
                    float th = Mathf.PI * k / 10f;
                    Vector3 b = new Vector3(px, gy, pz) + rotq * new Vector3(Mathf.Cos(th) * spanH, Mathf.Sin(th) * rise, off);
                    if (k > 0) Seg(bones, a, b, 0.55f);
                    a = b;
                }
            }
        }
        // BONE RUBBLE: small lumps in clusters
        for (int i = 0; i < 36; i++)
        {
            // Each cluster holds three lumps within ±1.2 of the picked spot; no colliders are
            // added for rubble.
            if (!PickBox(rng, placed, 290f, 0f, 3f, null, out float px, out float pz)) continue;
            for (int k = 0; k < 3; k++)
            {
                float sz = R(0.5f, 0.9f);
                bones.AddMesh(SphMesh, Matrix4x4.TRS(new Vector3(px + R(-1.2f, 1.2f), gy + sz * 0.4f, pz + R(-1.2f, 1.2f)),
                    Quaternion.Euler(0f, R(0f, 360f), 0f), new Vector3(sz, sz * 0.9f, sz * 1.1f)));
            }
        }
        // CAVE: stepped base, doorway walls and horns
        float cvx = 0f, cvz = -240f;
        // These calls pass stacked height bands: gy to +2, +2 to +4, +4 to +7 and +7 to +20.
        WB(iron, cols, cvx - 14f, gy, cvz - 10f, cvx + 14f, gy + 2f, cvz + 10f);
        WB(iron, cols, cvx - 10f, gy + 2f, cvz - 7f, cvx + 10f, gy + 4f, cvz + 7f);   // second step
        WB(spikes, cols, cvx - 3f, gy + 4f, cvz - 4f, cvx + 3f, gy + 7f, cvz + 2f);             // doorway wall
        WB(spikes, cols, cvx - 3f, gy + 7f, cvz + 1f, cvx + 3f, gy + 20f, cvz + 3f);
        // s = −1 and 1 mirror the two horns, each tilted ±25° about Z.
        for (int s = -1; s <= 1; s += 2) spikes.AddMesh(cone, Matrix4x4.TRS(new Vector3(cvx + s * 3.5f, gy + 18f, cvz + 2f), Quaternion.Euler(0f, 0f, -s * 25f), new Vector3(2.2f, 14f, 2.2f)));
        for (int s = -1; s <= 1; s += 2)
            embers.AddMesh(SphMesh, Matrix4x4.TRS(new Vector3(cvx + s * 1.2f, gy + 12f, cvz), Quaternion.identity, new Vector3(0.5f, 0.4f, 0.4f)));
        placed.Add(new Vector4(cvx, cvz, 20f, 0f));           // keep props off the cave
        RailLamp(new Vector3(cvx, gy + 10f, cvz - 6f), 70f, 2f, new Color(1f, 0.35f, 0.08f));   // doorway lamp
        for (int i = 0; i < 140; i++)                                   // floor embers
            embers.AddMesh(CubeMesh, Matrix4x4.TRS(new Vector3(R(-300, 300), gy + R(2, 70), R(-300, 300)),
                Quaternion.Euler(R(0, 90), R(0, 90), 0f), Vector3.one * R(0.12f, 0.35f)));
        // Far pillars stand 600–1500 out, beyond the walls at ±301, with their bases at gy - 6.
        for (int i = 0; i < 28; i++)                                    // far volcano pillars past the walls
        {
            float a = R(0f, 6.28f), dist = R(600f, 1500f), r = R(150f, 380f);
            spikes.AddMesh(cone, Matrix4x4.TRS(new Vector3(Mathf.Cos(a) * dist, gy - 6f, Mathf.Sin(a) * dist), Quaternion.identity, new Vector3(r, R(120f, 330f), r)));
        }

        // Batches are spawned only after all of their geometry has been added above.
        Spawn("HellGround", floor, ground, false);
        Spawn("HellSea", ashMesh, ashEm, false);
        Spawn("HellObsidian", spikes, rock, true);
        Spawn("HellBone", bones, bone, true);
        Spawn("HellIron", iron, metal, true);
        Spawn("HellLava", lava, lavaMat, false);
        Spawn("HellCrust", crust, rust, false);
        Spawn("HellEmber", embers, ember, false);
        Spawn("HellFlame", flames, flame, false);
        FinishWorld(scene, 45f, 420f, new Color(0.3f, 0.07f, 0.03f), 150f, 3000f, new Color(0.45f, 0.2f, 0.12f), new Color(0.2f, 0.04f, 0.02f));
        var dm = root.AddComponent<DarkModeBro>();                     // red cave dark no matter how bright the tex
        dm.Factor = 0.55f; dm.Tint = new Color(1f, 0.55f, 0.35f);
        // The zone lists and GroundY were filled earlier in this method, before this component is
        // added.
        root.AddComponent<OuchZonesBro>();
        PlsWorkBro.Log.LogInfo("OOOHHHH Hell is cooked");
    }
}
