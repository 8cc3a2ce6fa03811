/*
 * Builds two map worlds under one shared static root. The wasteland build sets Mode, Layer and
 * blds, creates root, and makes the shared cube, cylinder and sphere meshes. It then merges every
 * piece into per-material MeshBro batches through AddMesh with transform matrices, and Spawn turns
 * each batch into one renderer. Colliders are separate BoxCollider objects under root, because the
 * merged meshes carry none. The pool build does the same setup through InitWorld and hands the
 * layout to Level37Bro. The helpers for palms, lathed profiles, spaced placement, polyline
 * distance and wall rings read root, CubeMesh, CylMesh and SphMesh, so a setup must run before
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using BepInEx.Configuration;
using Object = UnityEngine.Object;

public static partial class SkibidiWorld
{
    /// <summary>
    /// Radius r is doubled into the X and Z scale and h goes to Y, with no rotation; for example
    /// r=5, h=20 gives scale (10, 20, 10).
    /// </summary>
    static void ConeFar(MeshBro mb, Mesh cone, Vector3 p, float r, float h)
    {
        mb.AddMesh(cone, Matrix4x4.TRS(p, Quaternion.identity, new Vector3(r * 2f, h, r * 2f)));
    }

    /// <summary>
    /// CubeMesh spans -0.5 to 0.5, so size equals the world extents of the piece. When coll is set,
    /// a collider object with the same centre, rotation and size is made under root, because the
    /// merged batch mesh has no per-piece collision.
    /// </summary>
    static void RotBox(MeshBro mb, Vector3 c, Quaternion q, Vector3 size, bool coll)
    {
        mb.AddMesh(CubeMesh, Matrix4x4.TRS(c, q, size));
        if (!coll) return;
        var box = new GameObject("RBox");
        box.transform.SetParent(root.transform, false);
        box.transform.position = c;
        box.transform.rotation = q;
        box.AddComponent<BoxCollider>().size = size;
    }

    /// <summary>
    /// Stop runs before the build, and any exception during the build is logged here rather than
    /// passed to the caller, so a half-built world may remain.
    /// </summary>
    public static void CookEndGame(Scene scene)
    {
        Stop();
        try { CookEndGameForReal(scene); }
        catch (Exception e) { PlsWorkBro.Log.LogError("AMMMDDD End Game faceplanted: " + e); }
    }

    static void CookEndGameForReal(Scene scene)
    {
        // When the scene is not valid and loaded, root stays in whichever scene is active instead.
        Mode = 4;
        var g = HideBro.Begin(scene);
        // Every height below is an offset from gy, which is 0 when HideBro found no ground.
        float gy = g.found ? g.y : 0f;
        Layer = g.layer;
        blds.Clear();
        root = new GameObject("EndGameWorld");
        if (scene.IsValid() && scene.isLoaded) SceneManager.MoveGameObjectToScene(root, scene);

        // The fixed seed makes every draw, and so the whole layout, repeat on each build;
        // inserting or removing a draw shifts every later position. R maps NextDouble into [a, b),
        // so R(4, 14) with a draw of 0.5 gives 9.
        var rng = new System.Random(1999);
        Func<float, float, float> R = (a, b) => a + (float)rng.NextDouble() * (b - a);

        // ---------- meshes ----------
        var cub = new MeshBro(1f, 1f);
        // A unit cube centred on the origin, so a TRS scale equals the finished box size;
        // InitWorld repeats this same setup.
        cub.Box(new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f), true, true, true);
        CubeMesh = cub.ToMesh("Cube"); meshes.Add(CubeMesh);
        CylMesh = ShapeBro.Cylinder(8); meshes.Add(CylMesh);
        SphMesh = ShapeBro.Lathe(new ProfileBro().Arc(0f, 0f, 1f, -90f, 90f, 6), 12); meshes.Add(SphMesh);
        mWarm = MatsGoBrr.Glow(new Color(1f, 0.92f, 0.7f), 3f);

        Mesh coneM = MakeCone(10);

        // ---------- materials ----------
        Material mGround = MatsGoBrr.Make(Color.white, 0f, 0.25f, MatsGoBrr.Tex(128, 128, (x, y) =>
        {
            // n changes every 2 pixels and p every 8, so p makes larger patches. Where p is over
            // 0.8 the patch is a flat dark colour. Otherwise, with n=0.5 and p=0.5, L =
            // 0.15+0.025+0.045 = 0.22, which gives (0.27, 0.163, 0.114).
            float n = MatsGoBrr.Hash(x / 2, y / 2), p = MatsGoBrr.Hash(x / 8 + 31, y / 8 + 17);
            float L = 0.15f + n * 0.05f + p * 0.09f;
            return p > 0.8f ? new Color(0.26f, 0.19f, 0.14f) : new Color(L + 0.05f, L * 0.74f, L * 0.52f);
        }), false);
        Material mVoid = MatsGoBrr.Make(Color.white, 0f, 0.1f, MatsGoBrr.Tex(64, 64, (x, y) =>
        {
            float v = MatsGoBrr.Hash(x / 2, y / 2) * 0.1f;
            return new Color(0.16f + v, 0.15f + v, 0.15f + v);
        }), false);
        Material mMetal = MatsGoBrr.Make(new Color(0.46f, 0.45f, 0.44f), 0f, 0.10f, null, false);
        Material mRust = MatsGoBrr.Make(new Color(0.42f, 0.22f, 0.12f), 0.30f, 0.20f, null, false);
        Material mDark = MatsGoBrr.Make(new Color(0.42f, 0.45f, 0.50f), 0.50f, 0.45f, null, false);
        Material mShip = MatsGoBrr.Make(new Color(0.2f, 0.22f, 0.27f), 0.6f, 0.5f, null, false);
        Material mNeon = MatsGoBrr.Glow(new Color(1.0f, 0.45f, 0.15f), 3.0f);
        Material mIce = MatsGoBrr.Glow(new Color(0.65f, 0.85f, 1.0f), 2.5f);
        Material mHill = MatsGoBrr.Make(new Color(0.14f, 0.13f, 0.14f), 0f, 0.05f, null, false);
        Material mSun = MatsGoBrr.Glow(new Color(1.0f, 0.8f, 0.55f), 4f);
        Material mCrater = MatsGoBrr.Make(new Color(0.09f, 0.06f, 0.05f), 0f, 0.4f, null, false);
        Material mEmber = MatsGoBrr.Glow(new Color(1f, 0.42f, 0.1f), 3f);

        // Each batch becomes one object with one material at the spawn step, so a piece takes the
        // material of the batch it is added to.
        var debris = new MeshBro(1, 1);
        var rebar = new MeshBro(1, 1);
        var ruin = new MeshBro(1, 1);
        var shipHull = new MeshBro(1, 1);
        var shipGlow = new MeshBro(1, 1);
        var shipLights = new MeshBro(1, 1);
        var hill = new MeshBro(1, 1);
        var crater = new MeshBro(1, 1);
        var embers = new MeshBro(1, 1);

        // ---------- ground ----------
        MeshBro ground = new MeshBro(0.1f, 0.1f); ground.Plane(gy - 0.01f, -270f, -270f, 270f, 270f, true);
        // The outer plane lies 0.02 below the play ground, so the two never share a height where
        // they overlap.
        MeshBro outer = new MeshBro(0.05f, 0.05f); outer.Plane(gy - 0.03f, -6000f, -6000f, 6000f, 6000f, true);
        var grnd = new GameObject("EGGround"); grnd.transform.SetParent(root.transform, false);
        // The slab is 2 thick and centred at gy-1, so its top is exactly gy; its 12000 span
        // matches the outer plane.
        grnd.transform.position = new Vector3(0f, gy - 1f, 0f);
        AddBox(grnd, Vector3.zero, new Vector3(12000f, 2f, 12000f));

        // ---------- map edge ----------
        var perim = new GameObject("EGPerim"); perim.transform.SetParent(root.transform, false);
        // The walls stand at ±276, just outside the 270 edge of the ground plane. Each is 560
        // long, so the four overlap at the corners.
        AddBox(perim, new Vector3(-276f, gy + 30f, 0f), new Vector3(2f, 70f, 560f));
        AddBox(perim, new Vector3(276f, gy + 30f, 0f), new Vector3(2f, 70f, 560f));
        AddBox(perim, new Vector3(0f, gy + 30f, -276f), new Vector3(560f, 70f, 2f));
        AddBox(perim, new Vector3(0f, gy + 30f, 276f), new Vector3(560f, 70f, 2f));

        // ---------- craters ----------
        for (int i = 0; i < 34; i++)
        {
            float r = R(4f, 14f);
            // Discs are cylinders flattened to 0.02 and raised 0.03 above ground. Z is r times 0.7
            // to 1.2, so most are ovals.
            crater.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(R(-240f, 240f), gy + 0.03f, R(-240f, 240f)), Quaternion.identity,
                new Vector3(r, 0.02f, r * R(0.7f, 1.2f))));
        }

        // ---------- cliff: two slanted slabs, step and boulders ----------
        float cx = -208f;
        var cliffA = new Vector3(cx, gy, -17f);                      // base corner
        var cliffB = new Vector3(cx, gy + 44f, -2.5f);               // top corner
        Vector3 da = cliffB - cliffA;
        // The box's Z length is the length of A→B, centred on the midpoint, so the slab runs
        // exactly from A to B. da = (0, 44, 14.5), length ≈ 46.3. The square 4.5 cross-section
        // makes the choice of up axis matter little.
        RotBox(ruin, (cliffA + cliffB) * 0.5f, Quaternion.LookRotation(da.normalized, Vector3.right),
            new Vector3(4.5f, 4.5f, da.magnitude), true);
        var cliffC = new Vector3(cx, gy, 17f);
        var cliffD = new Vector3(cx, gy + 44f, 2.5f);
        // Only 62% of C→D is used, so this slab stops short of the top. db ≈ (0, 27.28, -8.99),
        // which puts the ledge at (cx, gy+27.28, 8.01).
        Vector3 db = (cliffD - cliffC) * 0.62f;
        RotBox(ruin, cliffC + db * 0.5f, Quaternion.LookRotation(db.normalized, Vector3.right),
            new Vector3(4.5f, 4.5f, db.magnitude), true);
        // debris ledge at the lower end
        Vector3 ledge = cliffC + db;
        // The ledge debris passes false for coll, so it is visual only and players can move
        // through it.
        for (int i = 0; i < 4; i++)
            RotBox(ruin, ledge + new Vector3(R(-1f, 1f), R(0f, 2f), R(-2f, 2f)),
                Quaternion.Euler(R(-40f, 40f), R(0f, 90f), R(-40f, 40f)),
                new Vector3(R(1f, 2.5f), R(2f, 4f), R(1f, 2.5f)), false);
        for (int i = 0; i < 6; i++)
            rebar.AddMesh(CylMesh, Matrix4x4.TRS(ledge + new Vector3(R(-1.5f, 1.5f), .5f, R(-1.8f, 1.8f)),
                Quaternion.Euler(R(-25f, 25f), 0, R(-25f, 25f)), new Vector3(.09f, R(3f, 6f), .09f)));
        RotBox(ruin, new Vector3(cx, gy + 15.5f, 0f), Quaternion.identity, new Vector3(4f, 3f, 21f), true); // cliff step
        RotBox(ruin, new Vector3(cx + 15f, gy + 2.3f, 25f), Quaternion.Euler(6f, 35f, 80f), new Vector3(4.5f, 4.5f, 20f), true);
        RotBox(ruin, new Vector3(cx + 22f, gy + 1.5f, 8f), Quaternion.Euler(0f, 20f, 15f), new Vector3(6f, 3f, 9f), true);
        // A 14×46 collidable base under the cliff, centred on its foot.
        RotBox(debris, new Vector3(cx, gy + 0.5f, 0f), Quaternion.identity, new Vector3(14f, 1f, 46f), true);
        RailLamp(new Vector3(cx + 10f, gy + 12f, 0f), 70f, 1.6f, new Color(1f, 0.55f, 0.25f));

        // ---------- city blocks along the edge ----------
        for (int i = 0; i < 42; i++)
        {
            // Each block picks one of four sides. a runs along that side and b is the distance
            // from centre, 232 to 264, which keeps blocks in the band inside the walls at 276. For
            // example side 1, a=10, b=250 gives (250, 0, 10).
            int side = rng.Next(4); float a = R(-260f, 260f), b = R(232f, 264f);
            Vector3 bp = side == 0 ? new Vector3(-b, 0, a) : side == 1 ? new Vector3(b, 0, a) : side == 2 ? new Vector3(a, 0, -b) : new Vector3(a, 0, b);
            // With cx = -208, only side-0 blocks can reach this test. A block at x = -235, z = 20
            // is 27 from cx and gets skipped, while one at x = -240 is kept.
            if (Mathf.Abs(bp.x - cx) < 30f && Mathf.Abs(bp.z) < 40f) continue;    // keep the cliff alley clear
            float bl = R(12f, 28f), bs = R(10f, 22f), bh = R(8f, 34f), ry = R(0f, 360f);
            Quaternion brot = Quaternion.Euler(0, ry, 0);
            // The four walls make a roofless shell. Each offset is rotated by brot to follow the
            // block's yaw, and each wall gets its own height from 25% to 100% of bh. Centring at
            // gy + hh/2 keeps every base on the ground.
            for (int f = 0; f < 4; f++)
            {
                bool lr = f < 2; int s = f % 2 == 0 ? -1 : 1;                     // 0..1 left/right on Z, 2..3 front/back on X
                var off = lr ? new Vector3(0, 0, s * bs * .5f) : new Vector3(s * bl * .5f, 0, 0);
                Vector3 sz = lr ? new Vector3(bl, 1, 0.8f) : new Vector3(0.8f, 1, bs);
                float hh = bh * R(.25f, 1f); sz.y = hh;
                Quaternion lot = brot * Quaternion.Euler(R(-5, 5), 0, R(-5, 5));
                RotBox(debris, new Vector3(bp.x, gy + hh * 0.5f, bp.z) + brot * off, lot, sz, true);
            }
            // rubble
            int rub = 1 + rng.Next(3);
            for (int k = 0; k < rub; k++)
                RotBox(debris, new Vector3(bp.x, gy + R(2, bh), bp.z) + brot * new Vector3(R(-3, 3), 0, R(-3, 3)),
                    Quaternion.Euler(R(-25, 25), R(0, 360), R(-25, 25)), new Vector3(bl * .7f, .6f, bs * .7f), false);
            for (int k = 0; k < 5; k++)
                rebar.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(bp.x, gy + bh * .5f, bp.z) + brot * new Vector3(R(-bl * .4f, bl * .4f), 0, R(-bs * .4f, bs * .4f)),
                    Quaternion.Euler(R(-30, 30), R(0, 360), R(-30, 30)), new Vector3(.08f, R(5f, 12f), .08f)));
            // The index counts skipped blocks too, so a skipped multiple of four gets no lamp.
            if (i % 4 == 0)
            {                                                                    // a road lamp lighting one
                embers.Box(new Vector3(bp.x - .6f, gy, bp.z - .6f), new Vector3(bp.x + .6f, gy + 1.4f, bp.z + .6f), true, true, true);
                RailLamp(new Vector3(bp.x, gy + 5f, bp.z), 55f, 1.6f, new Color(1f, 0.5f, 0.2f));
            }
        }

        // ---------- scatter along the edge ----------
        for (int i = 0; i < 260; i++)
        {
            // 260 cubes of size 0.8 to 4.5 with full random rotation and no colliders; the depth
            // band 225 to 268 is slightly wider than the block band.
            int side = rng.Next(4); float a = R(-265f, 265f), b = R(225f, 268f);
            Vector3 bp = side == 0 ? new Vector3(-b, 0, a) : side == 1 ? new Vector3(b, 0, a) : side == 2 ? new Vector3(a, 0, -b) : new Vector3(a, 0, b);
            float s = R(0.8f, 4.5f);
            debris.AddMesh(CubeMesh, Matrix4x4.TRS(new Vector3(bp.x, gy + s * .3f, bp.z),
                Quaternion.Euler(R(0, 360), R(0, 360), R(0, 360)), new Vector3(s, s * R(.4f, .9f), s * R(.6f, 1.4f))));
        }

        // ---------- ship ----------
        var shipPos = new Vector3(880f, gy + 260f, -220f);
        var shipRot = Quaternion.Euler(0f, -24f, -7f);
        shipHull.AddMesh(SphMesh, Matrix4x4.TRS(shipPos, shipRot, new Vector3(230f, 24f, 46f)));
        shipHull.AddMesh(SphMesh, Matrix4x4.TRS(shipPos + shipRot * new Vector3(10f, -18f, 0f), shipRot, new Vector3(190f, 14f, 36f)));
        shipHull.AddMesh(CubeMesh, Matrix4x4.TRS(shipPos + shipRot * new Vector3(-10f, 22f, 0f), shipRot, new Vector3(320f, 6f, 14f)));
        shipHull.AddMesh(CubeMesh, Matrix4x4.TRS(shipPos + shipRot * new Vector3(-205f, 12f, 0f), shipRot, new Vector3(46f, 44f, 4f)));
        shipHull.AddMesh(CubeMesh, Matrix4x4.TRS(shipPos + shipRot * new Vector3(-150f, -6f, 48f),
            shipRot * Quaternion.Euler(0, 0, 14), new Vector3(100f, 3f, 40f)));                                     // engine housing
        shipHull.AddMesh(CubeMesh, Matrix4x4.TRS(shipPos + shipRot * new Vector3(-150f, -6f, -48f),
            shipRot * Quaternion.Euler(0, 0, -14), new Vector3(100f, 3f, 40f)));
        shipHull.AddMesh(coneM, Matrix4x4.TRS(shipPos + shipRot * new Vector3(228f, 0f, 0f),
            shipRot * Quaternion.Euler(0, 0, -90), new Vector3(46f, 90f, 40f)));                                    // nose cone
        for (int s = -1; s <= 1; s += 2)                                     // orange slits, both sides
        {
            shipGlow.AddMesh(CubeMesh, Matrix4x4.TRS(shipPos + shipRot * new Vector3(-232f, 0f, s * 13f), shipRot, new Vector3(8f, 12f, 12f)));
        }
        // The dots run from x = -190 to -190 + 35×10.5 = 177.5 along the hull, switching between z
        // = +22 and z = -22.
        for (int i = 0; i < 36; i++)                                         // emissive dots along the hull, alternating sides
            shipLights.AddMesh(CubeMesh, Matrix4x4.TRS(shipPos + shipRot * new Vector3(-190f + i * 10.5f, -2f, (i % 2 == 0 ? 1f : -1f) * 22f),
                shipRot, new Vector3(3f, 2f, 1f)));

        // ---------- distant hills ----------
        for (int h = 0; h < 36; h++)
        {
            // A random angle and a radius of 700 to 1800 are turned from polar into X/Z, and each
            // cone base is sunk 5 below ground.
            float ha = R(0f, 6.2831855f), hr = R(700f, 1800f), hs = R(250f, 520f);
            hill.AddMesh(coneM, Matrix4x4.TRS(new Vector3(hr * Mathf.Cos(ha), gy - 5f, hr * Mathf.Sin(ha)), Quaternion.identity,
                new Vector3(hs, R(90f, 260f), hs)));
        }

        var sun = new MeshBro(1, 1);

        sun.AddMesh(SphMesh, Matrix4x4.TRS(new Vector3(-2300f, gy + 170f, -420f), Quaternion.identity, new Vector3(150f, 150f, 150f)));

        // ---------- spawn ----------
        Spawn("EGMud", ground, mGround, false); Spawn("EGOuter", outer, mVoid, false);
        Spawn("EGCrater", crater, mCrater, false);
        Spawn("EGDebris", debris, mMetal, true); Spawn("EGRust", rebar, mRust, true);
        Spawn("EGMetalA", ruin, mDark, true);
        Spawn("EGShip", shipHull, mShip, false); Spawn("EGShipGlow", shipGlow, mNeon, false); Spawn("EGShipLight", shipLights, mIce, false);
        Spawn("EGHill", hill, mHill, false); Spawn("EGSun", sun, mSun, false);
        Spawn("EGEmber", embers, mEmber, false);

        // ---------- ambient ----------
        var inside = root.AddComponent<InsideBro>();
        // The list handed over is the same shared blds list cleared at the start of the build.
        inside.List = blds;
        Lay(root);
        SkyBro.Apply(new Color(0.5f, 0.4f, 0.34f), 120, 2400, new Color(0.42f, 0.36f, 0.33f), new Color(0.38f, 0.30f, 0.25f));
        //0.5f for dim lighting
        var cast = root.AddComponent<DarkModeBro>();
        cast.Factor = 0.5f;
        cast.Tint = new Color(1f, 0.75f, 0.55f);

        // Hide, the runner and the later components are added only after every spawned object
        // exists under root.
        HideBro.Hide(scene, root);
        var run = root.AddComponent<RunnerBro>();
        run.Target = scene;
        run.Skip = root;

        root.AddComponent<TickTockBro>();
        var near = root.AddComponent<YallComeHere>();
        near.Engage = 40f;
        //long distance view
        var far = root.AddComponent<ZoomOutBro>();
        far.Far = 9000f;
        far.NearClip = 0.6f;
        far.LimitScale = 200f;
        far.MapHalfX = 2500f; far.MapHalfZ = 2500f;
        root.AddComponent<FreeCamBro>();

        PlsWorkBro.Log.LogInfo("OOOHHHH End Game is cooked");
    }

    /// <summary>
    /// Make with the second argument fixed at 0 and the last at false.
    /// </summary>
    static Material Mt(Color c, float sm, Texture t)
    {
        return MatsGoBrr.Make(c, 0f, sm, t, false);
    }

    static Mesh ProfMesh(float[] rh, int seg)
    {
        var prof = new ProfileBro();
        // rh is read as flat pairs, so {0,0, 1,2, 0,4} adds three points, and an odd trailing
        // value is ignored.
        for (int i = 0; i + 1 < rh.Length; i += 2) prof.Add(rh[i], rh[i + 1], false);
        return ShapeBro.Lathe(prof, seg);
    }

    static Mesh TorusM(float tube, float a0, float a1, int arcSeg, int seg)
    {
        // The arc is centred at (1, 0) with radius tube. Lathing it gives a ring of radius 1, just
        // as the sphere lathes an arc centred at 0.
        return ShapeBro.Lathe(new ProfileBro().Arc(1f, 0f, tube, a0, a1, arcSeg), seg);
    }

    static GameObject SpawnM(string name, Mesh m, Material mat, bool sh, Vector3 pos)
    {
        // The mesh is added to the shared meshes list. The object is parented with
        // worldPositionStays false and then given its world position.
        meshes.Add(m);
        var go = new GameObject(name);
        go.transform.SetParent(root.transform, false);
        go.transform.position = pos;
        go.AddComponent<MeshFilter>().sharedMesh = m;
        var mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = mat;
        if (!sh) mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        return go;
    }

    static void Seg(MeshBro mb, Vector3 a, Vector3 b, float r)
    {
        Vector3 d = b - a;
        float len = d.magnitude;
        if (len < 0.001f) return;
        // The cylinder is placed at a, not at the midpoint, and stretched by len along its Y.
        // Chained calls such as the palm trunk rely on its far end landing on b. A zero-length
        // segment is skipped, so the division by len stays valid.
        mb.AddMesh(CylMesh, Matrix4x4.TRS(a, Quaternion.FromToRotation(Vector3.up, d / len), new Vector3(r, len, r)));
    }

    static void Blade(MeshBro mb, Mesh cone, Vector3 a, Vector3 b, float w)
    {
        Vector3 d = b - a;
        float len = d.magnitude;
        if (len < 0.001f) return;
        Vector3 up = d / len;
        // side is perpendicular to both the world up and the segment. For a vertical segment the
        // cross product vanishes, so right is used instead. fwd then completes the frame, and the
        // cone is flattened to 20% depth to form a leaf.
        Vector3 side = Vector3.Cross(Vector3.up, up);
        if (side.sqrMagnitude < 0.0001f) side = Vector3.right;
        side.Normalize();
        Vector3 fwd = Vector3.Cross(side, up);
        mb.AddMesh(cone, Matrix4x4.TRS(a, Quaternion.LookRotation(fwd, up), new Vector3(w, len, w * 0.2f)));
    }

    static void PalmInto(MeshBro trunk, MeshBro leaf, MeshBro nut, Mesh cone, Vector3 p, float h, float ang, float lean, float leafLen, System.Random rng)
    {
        var dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
        float tr = h * 0.042f;
        Vector3 top = p;
        for (int i = 1; i <= 6; i++)
        {
            float t = i / 6f;
            // The lean grows with t², so the trunk curves more near the top: at t = 0.5 the offset
            // is lean × 0.25. The radius narrows from 1.1 to 0.6 of tr.
            Vector3 next = p + dir * (lean * t * t) + Vector3.up * (h * t);
            Seg(trunk, top, next, tr * (1.1f - 0.5f * t));
            top = next;
        }
        int fronds = 9;
        for (int k = 0; k < fronds; k++)
        {
            // Nine fronds are spaced evenly with up to 0.35 rad of jitter, using two rng draws
            // each. mid rises 0.3 of len and tip drops 0.4 from mid, so each tip ends 0.1 of len
            // below the crown.
            float a = (float)k / fronds * 6.2832f + (float)rng.NextDouble() * 0.35f;
            var fd = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            float len = leafLen * (0.85f + (float)rng.NextDouble() * 0.3f);
            Vector3 mid = top + fd * (len * 0.5f) + Vector3.up * (len * 0.3f);
            Vector3 tip = mid + fd * (len * 0.5f) - Vector3.up * (len * 0.4f);
            Blade(leaf, cone, top, mid, len * 0.15f);
            Blade(leaf, cone, mid, tip, len * 0.13f);
        }
        for (int s = 0; s < 3; s++)
        {
            // The nuts sit at angles 0.5, 2.6 and 4.7 rad, on a 0.55 ring hanging 0.5 below the
            // crown.
            float t = s * 2.1f + 0.5f;
            nut.AddMesh(SphMesh, Matrix4x4.TRS(top + new Vector3(Mathf.Cos(t) * 0.55f, -0.5f, Mathf.Sin(t) * 0.55f), Quaternion.identity, Vector3.one * (h * 0.04f)));
        }
    }

    /// <summary>
    /// Rejection sampling over [-half, half]² for at most 120 tries. A point is dropped when it
    /// lies inside minR, when extra refuses it, or when it sits within an entry's radius plus clr.
    /// On success the point is stored with radius clr, so two picks with clr 5 stay at least 10
    /// apart. On failure both outputs stay 0.
    /// </summary>
    static bool PickBox(System.Random rng, List<Vector4> occ, float half, float minR, float clr, Func<float, float, float, bool> extra, out float ox, out float oz)
    {
        ox = 0f;
        oz = 0f;
        for (int tries = 0; tries < 120; tries++)
        {
            float x = (float)(rng.NextDouble() * 2d - 1d) * half;
            float z = (float)(rng.NextDouble() * 2d - 1d) * half;
            if (x * x + z * z < minR * minR) continue;
            if (extra != null && !extra(x, z, clr)) continue;
            bool free = true;
            for (int i = 0; i < occ.Count; i++)
            {
                float dx = occ[i].x - x;
                float dz = occ[i].y - z;
                float rr = occ[i].z + clr;
                if (dx * dx + dz * dz < rr * rr) { free = false; break; }
            }
            if (!free) continue;
            ox = x;
            oz = z;
            occ.Add(new Vector4(x, z, clr, 0f));
            return true;
        }
        return false;
    }

    static float DistSeg(Vector2 p, Vector2 a, Vector2 b)
    {
        Vector2 ab = b - a;
        float len2 = ab.sqrMagnitude;
        // The projection is clamped to the segment, and a near-zero segment uses a. For a = (0,0),
        // b = (10,0) and p = (15,3), t clamps to 1 and the result is √34 ≈ 5.83.
        float t = len2 < 1e-06f ? 0f : Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2);
        return (p - (a + ab * t)).magnitude;
    }

    static float DistPoly(List<Vector2> pts, float x, float z)
    {
        // The polyline is open, with no closing segment; fewer than two points return 1e9.
        float best = 1e+09f;
        var p = new Vector2(x, z);
        for (int i = 0; i + 1 < pts.Count; i++)
        {
            float d = DistSeg(p, pts[i], pts[i + 1]);
            if (d < best) best = d;
        }
        return best;
    }

    static void RingWalls(float gy, float rad, int n, float h)
    {
        var ring = new GameObject("RingWalls");
        ring.transform.SetParent(root.transform, false);
        // Each wall is its share of the circumference plus 2, so neighbours overlap. For rad 100
        // and n 32 that is 19.63 + 2 = 21.63.
        float len = 6.2831855f * rad / n + 2f;
        for (int i = 0; i < n; i++)
        {
            float a = (float)i / n * Mathf.PI * 2f;
            var w = new GameObject("W");
            w.transform.SetParent(ring.transform, false);
            w.transform.position = new Vector3(Mathf.Cos(a) * rad, gy + h * 0.5f, Mathf.Sin(a) * rad);
            // The angle works out to -a degrees, which turns the box's local Z onto (-sin a, 0,
            // cos a), the tangent at that point. Only colliders are made here, no mesh.
            w.transform.rotation = Quaternion.Euler(0f, Mathf.Atan2(-Mathf.Sin(a), Mathf.Cos(a)) * Mathf.Rad2Deg, 0f);
            w.AddComponent<BoxCollider>().size = new Vector3(2f, h, len);
        }
    }

    /// <summary>
    /// Returns the ground height that the caller offsets everything from.
    /// </summary>
    static float InitWorld(Scene scene, string rootName, int mode, int cylSeg)
    {
        Mode = mode;
        var g = HideBro.Begin(scene);
        float gy = g.found ? g.y : 0f;
        Layer = g.layer;
        blds.Clear();
        root = new GameObject(rootName);
        if (scene.IsValid() && scene.isLoaded) SceneManager.MoveGameObjectToScene(root, scene);
        var cub = new MeshBro(1f, 1f);
        cub.Box(new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f), true, true, true);
        CubeMesh = cub.ToMesh("Cube"); meshes.Add(CubeMesh);
        CylMesh = ShapeBro.Cylinder(cylSeg); meshes.Add(CylMesh);
        SphMesh = ShapeBro.Lathe(new ProfileBro().Arc(0f, 0f, 1f, -90f, 90f, 6), 12); meshes.Add(SphMesh);
        mWarm = MatsGoBrr.Glow(new Color(1f, 0.92f, 0.7f), 3f);
        return gy;
    }

    public static void CookPool(Scene scene)
    {
        Stop();
        try
        {
            float gy = InitWorld(scene, "Level37World", 8, 12);
            var haze = new Color(0.36f, 0.47f, 0.42f);
            FinishWorld(scene, 30f, 4000f, haze, 8f, 110f, new Color(0.56f, 0.64f, 0.56f), haze);
            var cast = root.AddComponent<DarkModeBro>();
            cast.Factor = 0.55f;
            cast.Tint = new Color(0.92f, 0.98f, 0.88f);
            var pool = root.AddComponent<Level37Bro>();
            // GroundY is set before Init, so Init sees the real ground height.
            pool.GroundY = gy;
            pool.Init();
            // hide renderers with a broken shader or the magenta error colour
            foreach (Renderer rend in Object.FindObjectsOfType<Renderer>())
            {
                Material mat = rend.sharedMaterial;
                if (mat == null) continue;
                bool broken = mat.shader != null && (mat.shader.name.Contains("InternalError") || !mat.shader.isSupported);
                // HasProperty guards mat.color, which needs _Color. Pure (1, 0, 1) is hidden, and
                // so is (0.9, 0.3, 0.85).
                bool magenta = mat.HasProperty("_Color") && mat.color.r > 0.8f && mat.color.b > 0.8f && mat.color.g < 0.35f;
                if (broken || magenta) rend.enabled = false;
            }
        }
        catch (Exception e) { PlsWorkBro.Log.LogError("AMMMDDD Level37 faceplanted: " + e); }
    }
}
