/*
 * Builds the whole hot-and-cold level under one new root object in the given scene, using a
 * fixed-seed random source so the same layout comes out every run. It places the ground, edge
 * walls and fences, then the volcanoes and ice peaks. Around and between those it places lava
 * pools, springs, a water path, hills, pits, trees and houses. Each candidate position is checked
 * against the hazard circles in OuchZonesBro and a local list of occupied circles, and those lists
 * only grow as placement goes on. Shapes collect in mesh builders during placement and become
 * objects only at the end, after which runtime components, sky and camera limits are set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class SkibidiWorld {
    private static void CookHotColdForReal(Scene scene) {
        // Left = HOT (volcanoes, lava pools), right = COLD (ice peaks, snow, springs), a water path between.
        Mode = 3;
        // HideBro.Begin reports the scene's ground; when no ground is found, the level is built at
        // height 0 and the found layer is still taken as it comes.
        GroundBro g0 = HideBro.Begin(scene);
        float gy = g0.found ? g0.y : 0f;
        Layer = g0.layer;
        blds.Clear();
        root = new GameObject("HotColdWorld");
        // The root is moved into the target scene only when that scene is loaded; otherwise it
        // stays in whatever scene Unity created it in.
        if (scene.IsValid() && scene.isLoaded) SceneManager.MoveGameObjectToScene(root, scene);
        // Every random value below comes from this single generator, so adding, removing or
        // reordering any R call shifts every later placement.
        System.Random rng = new System.Random(31337);
        // R returns a uniform float from a up to b, e.g. R(9, 22) with a draw of 0.5 gives 15.5.
        Func<float, float, float> R = (a, b) => a + (float)rng.NextDouble() * (b - a);
        // The unit cube spans -0.5..0.5 on each axis, so a TRS scale gives its full size and the
        // position is its centre.
        MeshBro cub = new MeshBro(1, 1);
        cub.Box(new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f), true, true, true);
        CubeMesh = cub.ToMesh("Cube"); meshes.Add(CubeMesh);
        CylMesh = ShapeBro.Cylinder(16); meshes.Add(CylMesh);
        SphMesh = ShapeBro.Lathe(new ProfileBro().Arc(0, 0, 1, -90, 90, 8), 14); meshes.Add(SphMesh);
        mWarm = MatsGoBrr.Glow(new Color(1.0f, 0.92f, 0.70f), 3.0f);
        Mesh cone = MakeCone(16), vmesh = MakeMound();
        meshes.Add(vmesh);
        Mesh rim = MakeRim();
        meshes.Add(rim);
        // The hazard lists are static and shared with the OuchZonesBro component added later, so
        // they are emptied before this level fills them again.
        OuchZonesBro.Hot.Clear(); OuchZonesBro.Cold.Clear(); OuchZonesBro.ColdRect.Clear();
        OuchZonesBro.GroundY = gy;
        // Materials
        Material mRock = MatsGoBrr.Make(Color.white, 0f, 0.1f, MatsGoBrr.Tex(32, 32, (x, y) => {
            float n = MatsGoBrr.Hash(x, y);
            if (n > 0.94f) return new Color(0.75f, 0.28f, 0.08f);
            float b = MatsGoBrr.Hash(x / 2, y / 2) * 0.08f;
            return new Color(0.20f - b, 0.14f - b, 0.12f - b);
        }));
        Material mSnow = MatsGoBrr.Make(Color.white, 0f, 0.35f, MatsGoBrr.Tex(32, 32, (x, y) => {
            float n = MatsGoBrr.Hash(x, y) * 0.07f;
            return new Color(0.93f - n, 0.96f - n, 1f - n * 0.5f);
        }));
        Material mCharred = MatsGoBrr.Make(new Color(0.30f, 0.17f, 0.12f), 0f, 0.1f, null);
        Material mIce = MatsGoBrr.Make(new Color(0.72f, 0.88f, 1f), 0.3f, 0.8f, null);
        Material mSnowC = MatsGoBrr.Make(new Color(0.97f, 0.98f, 1f), 0f, 0.3f, null);
        Material mLava = MatsGoBrr.Glow(new Color(1f, 0.36f, 0.05f), 3.0f);
        Material mLavaC = MatsGoBrr.Glow(new Color(1f, 0.85f, 0.25f), 3.5f);
        Material mLavaR = MatsGoBrr.Glow(new Color(1f, 0.55f, 0.10f), 3.0f);
        Material mWater = MatsGoBrr.Make(new Color(0.30f, 0.62f, 0.85f), 0.2f, 0.9f, null);
        Material mDirt = MatsGoBrr.Make(new Color(0.16f, 0.12f, 0.11f), 0f, 0.1f, null);
        Material mStone = MatsGoBrr.Make(new Color(0.62f, 0.62f, 0.64f), 0f, 0.1f, null);
        Material mFenceM = MatsGoBrr.Make(new Color(0.20f, 0.20f, 0.22f), 0.3f, 0.4f, null);
        Material mCliffHot = MatsGoBrr.Make(new Color(0.18f, 0.11f, 0.09f), 0f, 0.1f, null);
        Material mCliffCold = MatsGoBrr.Make(new Color(0.65f, 0.80f, 0.92f), 0.2f, 0.6f, null);
        Material mSeaHot = MatsGoBrr.Glow(new Color(0.55f, 0.16f, 0.45f), 2.2f);
        Material mColdWater = MatsGoBrr.Make(new Color(0.12f, 0.36f, 0.62f), 0.2f, 0.9f, null);
        // Each builder collects geometry for one material and is turned into an object only at the
        // very end by Spawn.
        MeshBro hSurf = new MeshBro(0.125f, 0.125f), cSurf = new MeshBro(0.125f, 0.125f);
        MeshBro hVolcano = new MeshBro(1, 1), cIce = new MeshBro(1, 1), cSnow = new MeshBro(1, 1), hLava = new MeshBro(1, 1), hSpot = new MeshBro(1, 1), hFlame = new MeshBro(1, 1);
        MeshBro cWater = new MeshBro(1, 1), gStone = new MeshBro(1, 1), gFence = new MeshBro(1, 1), hCliff = new MeshBro(1, 1), cCliff = new MeshBro(1, 1), hSea = new MeshBro(1, 1);
        MeshBro cSea = new MeshBro(1, 1), hHill = new MeshBro(1, 1), cHill = new MeshBro(1, 1), hPit = new MeshBro(1, 1), cPit = new MeshBro(1, 1);
        // Occupied circles as (x, z, radius, unused) from mounds, hills and pits; later hills,
        // pits, trees and houses keep clear of them.
        List<Vector4> others = new List<Vector4>();
        ChunkyMeshBro rockChunk = new ChunkyMeshBro(70f, 1, 1), spikeChunk = new ChunkyMeshBro(70f, 1, 1), driftChunk = new ChunkyMeshBro(70f, 1, 1);
        GameObject colsP = new GameObject("HCCols"); colsP.transform.SetParent(root.transform, false);
        // The hot surface covers x -350..0 and the cold one 0..350, both 0.01 below ground
        // so they do not flicker against other flat geometry placed at ground height.
        hSurf.Plane(gy - 0.01f, -350f, -250f, 0f, 250f, true);
        cSurf.Plane(gy - 0.01f, 0f, -250f, 350f, 250f, true);
        GameObject gGrp = new GameObject("HCGround"); gGrp.transform.SetParent(root.transform, false);
        // The slab is 2 tall with its centre 1 below ground, so its top sits exactly at gy.
        gGrp.transform.position = new Vector3(0, gy - 1f, 0);
        AddBox(gGrp, Vector3.zero, new Vector3(700f, 2f, 500f)); // 700x500 slab
        // These planes and the cliff boxes beside them hang 3.2 below the ground level, filling
        // the view past the map edge.
        hSea.Plane(gy - 3.2f, -30000f, -30000f, 0f, 30000f, true);        // HOT "sea" plane (decorative)
        cSea.Plane(gy - 3.2f, 0f, -30000f, 30000f, 30000f, true);         // COLD "sea" plane
        hCliff.Box(new Vector3(-350f, gy - 3.2f, -250f), new Vector3(0f, gy - 0.02f, 250f), false, false, true);
        cCliff.Box(new Vector3(0f, gy - 3.2f, -250f), new Vector3(350f, gy - 0.02f, 250f), false, false, true);
        // World-rim walls
        AddBox(colsP, new Vector3(-351f, 25f, 0), new Vector3(2f, 60f, 504f));
        // The walls are 2 thick and centred at ±351 and ±251, so their inner faces sit at ±350 and
        // ±250, the slab edges; at centre 25 and height 60 they span y -5 to 55.
        AddBox(colsP, new Vector3(351f, 25f, 0), new Vector3(2f, 60f, 504f));
        AddBox(colsP, new Vector3(0, 25f, -251f), new Vector3(704f, 60f, 2f));
        AddBox(colsP, new Vector3(0, 25f, 251f), new Vector3(704f, 60f, 2f));
        // Fence posts + rails around the edge
        for (float fx = -350f; fx <= 350f; fx += 14f) {
            // Posts every 14 units along both long edges at z ±249.6, just inside the walls, each
            // 0.3 square and 3 tall.
            for (int side = -1; side <= 1; side += 2) gFence.Box(new Vector3(fx - 0.15f, gy, side * 249.6f - 0.15f), new Vector3(fx + 0.15f, gy + 3f, side * 249.6f + 0.15f), true, false, true);
        }
        for (float fz = -250f; fz <= 250f; fz += 14f) {
            for (int side = -1; side <= 1; side += 2) gFence.Box(new Vector3(side * 349.6f - 0.15f, gy, fz - 0.15f), new Vector3(side * 349.6f + 0.15f, gy + 3f, fz + 0.15f), true, false, true);
        }
        // Rails are 0.2 tall bars at 2.4–2.6 above ground, running the full length of each edge.
        for (int side = -1; side <= 1; side += 2) gFence.Box(new Vector3(-350f, gy + 2.4f, side * 249.6f - 0.05f), new Vector3(350f, gy + 2.6f, side * 249.6f + 0.05f), true, true, true);
        for (int side = -1; side <= 1; side += 2) gFence.Box(new Vector3(side * 349.6f - 0.05f, gy + 2.4f, -250f), new Vector3(side * 349.6f + 0.05f, gy + 2.6f, 250f), true, true, true);
        // Flame cones along the hot edges
        for (float bz = -250f; bz <= 250f; bz += 12f) hFlame.AddMesh(cone, Matrix4x4.TRS(new Vector3(-351.5f, gy - 0.5f, bz), Quaternion.identity, new Vector3(3f, R(2.5f, 6f), 3f)));
        for (float bx = -350f; bx <= 0f; bx += 12f) {
            // Flames along the north and south edges run only from x -350 to 0, so only the hot
            // half gets them.
            for (int side = -1; side <= 1; side += 2) hFlame.AddMesh(cone, Matrix4x4.TRS(new Vector3(bx, gy - 0.5f, side * 251.5f), Quaternion.identity, new Vector3(3f, R(2.5f, 6f), 3f)));
        }
        // === VOLCANOES (HOT) ===
        float[,] hotEx = { { -300, -170, 40, 60 }, { -250, 120, 35, 55 }, { -170, -60, 45, 70 }, { -110, 190, 30, 45 }, { -120, -190, 30, 50 }, { -290, 0, 38, 58 }, { -60, 60, 26, 38 } };
        for (int i = 0; i < hotEx.GetLength(0); i++) {
            float fx = hotEx[i, 0], fz = hotEx[i, 1], rr = hotEx[i, 2], hh = hotEx[i, 3];
            // The cone is scaled to diameter rr*2 and height hh, and ConeCol is given the same
            // centre and size.
            hVolcano.AddMesh(cone, Matrix4x4.TRS(new Vector3(fx, gy, fz), Quaternion.identity, new Vector3(rr * 2f, hh, rr * 2f)));
            ConeCol(cone, new Vector3(fx, gy, fz), rr * 2f, hh);
            // A small lava cone starts at 84% of the volcano's height to read as a glowing crater.
            hLava.AddMesh(cone, Matrix4x4.TRS(new Vector3(fx, gy + hh * 0.84f, fz), Quaternion.identity, new Vector3(rr * 0.4f, hh * 0.22f, rr * 0.4f)));
            for (int h = 0; h < 4; h++) { // lava streams — out from the crater, down the flank
                // Four streams about a quarter turn apart with up to 1 radian of random twist; for
                // rr 40 and hh 60 each runs from 6.8 out at height 50.4 to 40 out just above
                // ground.
                float a = h * 1.57f + R(0f, 1f);
                Vector3 p0 = new Vector3(fx + Mathf.Cos(a) * rr * 0.17f, gy + hh * 0.84f, fz + Mathf.Sin(a) * rr * 0.17f);
                Vector3 p1 = new Vector3(fx + Mathf.Cos(a + 0.2f) * rr * 1.0f, gy + 0.2f, fz + Mathf.Sin(a + 0.2f) * rr * 1.0f);
                Vector3 d = p1 - p0; Vector3 up = new Vector3(Mathf.Cos(a), 0.5f, Mathf.Sin(a)).normalized;
                // A cube stretched to the segment's length and aimed along it, tilted by the
                // outward up vector and lifted 0.6 so it lies on the flank instead of inside it.
                hLava.AddMesh(CubeMesh, Matrix4x4.TRS((p0 + p1) * 0.5f + up * 0.6f, Quaternion.LookRotation(d.normalized, up), new Vector3(R(2.2f, 3.6f), 0.5f, d.magnitude)));
            }
            // Hot circles are (x, z, radius, w); a volcano's circle reaches 8 past its base.
            OuchZonesBro.Hot.Add(new Vector4(fx, fz, rr + 8f, -1f));
            hFlame.AddMesh(cone, Matrix4x4.TRS(new Vector3(fx, gy + hh * 0.98f, fz), Quaternion.identity, new Vector3(rr * 0.25f, hh * 0.3f, rr * 0.25f)));
            RailLamp(new Vector3(fx, gy + hh + 6f, fz), 90f, 2.2f, new Color(1f, 0.50f, 0.15f));
        }
        // === LAVA POOLS (HOT) ===
        int placed = 0, guard = 0;
        // Up to 12 pools within 400 tries; if tries run out, fewer pools are placed.
        while (placed < 12 && guard++ < 400) {
            float cx = R(-325f, -22f), cz = R(-225f, 225f), rr = R(9f, 22f);
            bool bad = false;
            // A pool must clear every volcano by 1.8 base radii plus its own radius plus 2; a 10
            // radius pool near a 40 radius volcano needs 84 between centres.
            for (int k = 0; k < hotEx.GetLength(0); k++) if (Vector2.Distance(new Vector2(cx, cz), new Vector2(hotEx[k, 0], hotEx[k, 1])) < hotEx[k, 2] * 1.8f + rr + 2f) bad = true;
            if (bad) continue;
            placed++;
            hLava.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(cx, gy + 0.05f, cz), Quaternion.identity, new Vector3(rr, 0.1f, rr)));
            // The hazard circle is 95% of the pool radius, slightly inside its visible edge.
            OuchZonesBro.Hot.Add(new Vector4(cx, cz, rr * 0.95f, 1f));
            for (int n = 0; n < 3; n++) { float a = R(0f, 6.28f); hFlame.AddMesh(cone, Matrix4x4.TRS(new Vector3(cx + Mathf.Cos(a) * rr * 0.85f, gy, cz + Mathf.Sin(a) * rr * 0.85f), Quaternion.identity, new Vector3(1.8f, R(2.5f, 5f), 1.8f))); }
            // Only every second pool gets a lamp.
            if (placed % 2 == 0) RailLamp(new Vector3(cx, gy + 5f, cz), 45f, 1.6f, new Color(1f, 0.45f, 0.12f));
        }
        for (int l = 0; l < 16; l++) { // small glowing lava spots
            float lx = R(-330f, -25f), lz = R(-230f, 230f);
            // Up to 30 redraws to clear volcanoes; if all fail the last drawn position is used
            // unchecked, so all 16 spots are always placed.
            for (int tries = 0; tries < 30; tries++) {
                bool bad = false;
                for (int k = 0; k < hotEx.GetLength(0); k++) if (Vector2.Distance(new Vector2(lx, lz), new Vector2(hotEx[k, 0], hotEx[k, 1])) < hotEx[k, 2] * 1.8f + 3f) bad = true;
                if (!bad) break;
                lx = R(-330f, -25f); lz = R(-230f, 230f);
            }
            hSpot.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(lx, gy + 0.07f, lz), Quaternion.identity, new Vector3(2.2f, 0.1f, 2.2f)));
            OuchZonesBro.Hot.Add(new Vector4(lx, lz, 2.1f, 5f));
        }
        for (int i = 0; i < 80; i++) { // rocks (crushables)
            float rx = R(-340f, -20f), rz = R(-240f, 240f), s = R(1.2f, 3.2f);
            // Rocks are grouped through At by their own x and z and are not checked against any
            // other placement.
            rockChunk.At(rx, rz).AddMesh(SphMesh, Matrix4x4.TRS(new Vector3(rx, gy, rz), Quaternion.Euler(0, R(0, 360), 0), new Vector3(s, s * 0.6f, s * R(0.7f, 1.2f))));
        }
        // === ICE PEAKS (COLD): a main peak with two smaller ones beside it, each with a snow cap ===
        float[,] coldEx = { { 300, -160, 45, 80 }, { 240, 140, 40, 70 }, { 160, -70, 38, 60 }, { 110, 190, 30, 50 }, { 130, -200, 30, 48 }, { 310, 10, 42, 75 }, { 70, 60, 25, 34 }, { 320, 200, 28, 45 } };
        for (int i = 0; i < coldEx.GetLength(0); i++) {
            float fx = coldEx[i, 0], fz = coldEx[i, 1], rr = coldEx[i, 2], hh = coldEx[i, 3];
            for (int j = 0; j < 3; j++) {
                // Part 0 is the main peak; parts 1 and 2 sit off to the side at 55% of its radius
                // and 68% of its height; for rr 45 they are offset by (-17.1, 11.25) and (15.3,
                // -13.5).
                float ox = j == 0 ? 0f : (j == 1 ? -0.38f : 0.34f) * rr;
                float oz = j == 0 ? 0f : (j == 1 ? 0.25f : -0.3f) * rr;
                float pr = j == 0 ? rr : rr * 0.55f;
                float ph = j == 0 ? hh : hh * 0.68f;
                Vector3 pos = new Vector3(fx + ox, gy, fz + oz);
                cIce.AddMesh(cone, Matrix4x4.TRS(pos, Quaternion.identity, new Vector3(pr * 2f, ph, pr * 2f)));
                ConeCol(cone, pos, pr * 2f, ph);
                // The snow cap starts at 78% of each peak's height.
                cSnow.AddMesh(cone, Matrix4x4.TRS(pos + new Vector3(0f, ph * 0.78f, 0f), Quaternion.identity, new Vector3(pr * 0.62f, ph * 0.26f, pr * 0.62f)));
            }
            RailLamp(new Vector3(fx, gy + hh * 0.6f, fz), 90f, 1.5f, new Color(0.65f, 0.82f, 1f));
        }
        // === COLD SPRINGS ===
        placed = 0; guard = 0;
        while (placed < 12 && guard++ < 400) {
            // Springs reuse the pool method on the cold side, checked against ice peaks instead of
            // volcanoes.
            float cx = R(47f, 325f), cz = R(-225f, 225f), rr = R(9f, 24f);
            bool bad = false;
            for (int k = 0; k < coldEx.GetLength(0); k++) if (Vector2.Distance(new Vector2(cx, cz), new Vector2(coldEx[k, 0], coldEx[k, 1])) < coldEx[k, 2] * 1.8f + rr + 2f) bad = true;
            if (bad) continue;
            placed++;
            cWater.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(cx, gy + 0.05f, cz), Quaternion.identity, new Vector3(rr, 0.1f, rr)));
            // Cold circles store w as 0.
            OuchZonesBro.Cold.Add(new Vector4(cx, cz, rr * 0.95f, 0f));
            if (placed % 2 == 0) RailLamp(new Vector3(cx, gy + 5f, cz), 45f, 1.2f, new Color(0.55f, 0.8f, 1f));
        }
        // the PATH between the two halves
        cWater.Plane(gy + 0.05f, -12f, -250f, 12f, 250f, true);
        // The path is stored as a rectangle (min x, min z, max x, max z), matching the water plane
        // just drawn.
        OuchZonesBro.ColdRect.Add(new Vector4(-12f, -250f, 12f, 250f));
        float[] hopZs = { -150f, 0f, 150f };
        // At z -150, 0 and 150 a raised slab spans the path at 2.2–3 above ground, with 0.2 deep
        // lips at both z ends rising to 3.9; a ramp from x ±28 at ground climbs to each slab end
        // at height 3.
        for (int ti = 0; ti < 3; ti++) { // hop platforms across the path, with ramps on both sides
            float hopZ = hopZs[ti];
            WB(gStone, colsP,
                -12f, gy + 2.2f, hopZ - 4f, 12f, gy + 3f, hopZ + 4f);
            WB(gStone, colsP,
                -12f, gy + 3f, hopZ - 4f, 12f, gy + 3.9f, hopZ - 3.8f);
            WB(gStone, colsP,
                -12f, gy + 3f, hopZ + 3.8f, 12f, gy + 3.9f, hopZ + 4f);
            RampSlab(gStone, new Vector3(-28f, gy, hopZ), new Vector3(-12f, gy + 3f, hopZ), 8f);
            RampSlab(gStone, new Vector3(28f, gy, hopZ), new Vector3(12f, gy + 3f, hopZ), 8f);
        }
        // Pass 0 handles volcanoes, pass 1 ice peaks, each adding a wide flat mound under the
        // feature.
        for (int pass = 0; pass < 2; pass++) { // mounds under the peaks, both sides
            float[,] exx = pass == 0 ? hotEx : coldEx; MeshBro sm = pass == 0 ? hHill : cHill;
            for (int h = 0; h < exx.GetLength(0); h++) {
                float fx = exx[h, 0], fz = exx[h, 1], rr = exx[h, 2], hh = exx[h, 3];
                // room keeps the mound 3 inside the nearest map edge in x or z, and gap keeps it
                // 30 clear of the centre line.
                float room = Mathf.Min(350f - Mathf.Abs(fx), 250f - Mathf.Abs(fz)) - 3f, gap = Mathf.Abs(fx) - 30f;
                // Example: a peak at x 70 with rr 25 has gap 40, so the mound radius is at most 40
                // instead of 43.75, still above the 28 needed.
                float rr2 = Mathf.Min(rr * 1.75f, Mathf.Min(room, gap));
                // A mound narrower than 1.12 radii is skipped, and the feature still reserves rr +
                // 2 so later placements keep away.
                if (rr2 > rr * 1.12f) {
                    Vector3 pp = new Vector3(fx, gy, fz); Vector3 sc = new Vector3(rr2, hh * 0.12f, rr2 * R(0.9f, 1.05f));
                    float yrot = R(0f, 360f); sm.AddMesh(vmesh, Matrix4x4.TRS(pp, Quaternion.Euler(0, yrot, 0), sc));
                    MeshColAt(vmesh, pp, yrot, sc);
                    others.Add(new Vector4(fx, fz, rr2, 0));
                } else others.Add(new Vector4(fx, fz, rr + 2f, 0));
                if (pass == 0) { // two smaller cones beside each volcano
                    for (int h3 = 1; h3 <= 2; h3++) {
                        // Two extra cones at half the volcano's radius, 55% and 42% of its height,
                        // on opposite sides.
                        float hx2 = (h3 == 1 ? -0.55f : 0.5f) * rr, hz = (h3 == 1 ? 0.45f : -0.5f) * rr, r2 = rr * 0.5f, hh3 = hh * (h3 == 1 ? 0.55f : 0.42f);
                        Vector3 ctr = new Vector3(fx + hx2, gy, fz + hz);
                        hVolcano.AddMesh(cone, Matrix4x4.TRS(ctr, Quaternion.identity, new Vector3(r2 * 2f, hh3, r2 * 2f)));
                        ConeCol(cone, ctr, r2 * 2f, hh3);
                    }
                }
            }
        }
        // === HILLS, both sides, clear of the hazard zones and each other ===
        for (int side = 0; side < 2; side++) {
            // Hot side wants 16 hills, cold 18, each within 600 tries.
            int want = side == 0 ? 16 : 18, got = 0, tries = 0;
            while (got < want && tries++ < 600) {
                // x is drawn so the hill stays r + 6 inside the outer edge and r + 36 away from
                // the centre line.
                float r = R(14f, 34f), fx = side == 0 ? R(-350f + r + 6f, -(36f + r)) : R(36f + r, 350f - r - 6f), fz = R(-250f + r + 6f, 250f - r - 6f);
                bool bad = false;
                // Hot radii are read through Mathf.Abs, and both hazard lists are checked
                // whichever side the hill is on.
                for (int k = 0; k < OuchZonesBro.Hot.Count; k++) if (Vector2.Distance(new Vector2(fx, fz), new Vector2(OuchZonesBro.Hot[k].x, OuchZonesBro.Hot[k].y)) < Mathf.Abs(OuchZonesBro.Hot[k].z) + r + 5f) bad = true;
                for (int k = 0; k < OuchZonesBro.Cold.Count; k++) if (Vector2.Distance(new Vector2(fx, fz), new Vector2(OuchZonesBro.Cold[k].x, OuchZonesBro.Cold[k].y)) < OuchZonesBro.Cold[k].z + r + 5f) bad = true;
                for (int k = 0; k < others.Count; k++) if (Vector2.Distance(new Vector2(fx, fz), new Vector2(others[k].x, others[k].y)) < others[k].z + r + 3f) bad = true;
                if (bad) continue; got++;
                float hh = R(2.2f, 5.5f), yrot = R(0f, 360f);
                Vector3 pp = new Vector3(fx, gy, fz), sc = new Vector3(r, hh, r * R(0.7f, 1.15f));
                (side == 0 ? hHill : cHill).AddMesh(vmesh, Matrix4x4.TRS(pp, Quaternion.Euler(0, yrot, 0), sc));
                MeshColAt(vmesh, pp, yrot, sc);
                // Each placed hill is reserved so later hills, pits, trees and houses keep clear
                // of it.
                others.Add(new Vector4(fx, fz, r, 0));
            }
        }
        // === PITS (rims with a floor), both sides ===
        for (int side = 0; side < 2; side++) {
            int want = side == 0 ? 10 : 9, got = 0, tries = 0;
            while (got < want && tries++ < 600) {
                // Pits use the hill method with smaller radii, 8 from the edges and 4 from
                // hazards.
                float r = R(8f, 17f), fx = side == 0 ? R(-350f + r + 8f, -(36f + r)) : R(36f + r, 350f - r - 8f), fz = R(-250f + r + 8f, 250f - r - 8f);
                bool bad = false;
                for (int k = 0; k < OuchZonesBro.Hot.Count; k++) if (Vector2.Distance(new Vector2(fx, fz), new Vector2(OuchZonesBro.Hot[k].x, OuchZonesBro.Hot[k].y)) < Mathf.Abs(OuchZonesBro.Hot[k].z) + r + 4f) bad = true;
                for (int k = 0; k < OuchZonesBro.Cold.Count; k++) if (Vector2.Distance(new Vector2(fx, fz), new Vector2(OuchZonesBro.Cold[k].x, OuchZonesBro.Cold[k].y)) < OuchZonesBro.Cold[k].z + r + 4f) bad = true;
                for (int k = 0; k < others.Count; k++) if (Vector2.Distance(new Vector2(fx, fz), new Vector2(others[k].x, others[k].y)) < others[k].z + r + 3f) bad = true;
                if (bad) continue; got++;
                float hh = R(0.9f, 1.6f); Vector3 pp = new Vector3(fx, gy, fz), sc = new Vector3(r, hh, r);
                (side == 0 ? hHill : cHill).AddMesh(rim, Matrix4x4.TRS(pp, Quaternion.identity, sc)); MeshColAt(rim, pp, 0, sc);
                (side == 0 ? hPit : cPit).AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(fx, gy + 0.04f, fz), Quaternion.identity, new Vector3(r * 0.76f, 0.05f, r * 0.76f)));
                // The pit reserves one unit beyond its rim.
                others.Add(new Vector4(fx, fz, r + 1f, 0));
            }
        }
        Material mHillHot = MatsGoBrr.Make(new Color(0.27f, 0.17f, 0.13f), 0f, 0.1f, null);
        Material mHillCold = MatsGoBrr.Make(new Color(0.84f, 0.91f, 0.98f), 0f, 0.25f, null);
        Material mPitHot = MatsGoBrr.Make(new Color(0.07f, 0.05f, 0.05f), 0f, 0.05f, null);
        Material mPitCold = MatsGoBrr.Make(new Color(0.58f, 0.70f, 0.82f), 0.1f, 0.5f, null);
        // Spikes and drifts are not checked against hazards or other features and may overlap
        // them.
        for (int i = 0; i < 60; i++) { // ice spikes (crushables)
            float sx = R(30f, 340f), sz = R(-240f, 240f), h = R(3f, 7f);
            spikeChunk.At(sx, sz).AddMesh(cone, Matrix4x4.TRS(new Vector3(sx, gy, sz), Quaternion.identity, new Vector3(R(1.4f, 2.4f), h, R(1.4f, 2.4f))));
        }
        for (int i = 0; i < 50; i++) { // snow drifts (crushables)
            float dx = R(26f, 340f), dz = R(-240f, 240f), s = R(2f, 5f);
            driftChunk.At(dx, dz).AddMesh(SphMesh, Matrix4x4.TRS(new Vector3(dx, gy, dz), Quaternion.identity, new Vector3(s, s * 0.4f, s)));
        }
        // === TREES ===
        List<Vector3> coldTrees = new List<Vector3>(), hotTrees = new List<Vector3>();
        guard = 0;
        // Up to 55 cold trees within 800 tries; trees are not added to others, so they do not
        // block each other or later houses.
        while (coldTrees.Count < 55 && guard++ < 800) {
            float tx = R(30f, 340f), tzv = R(-240f, 240f);
            bool bad = false;
            for (int k = 0; k < OuchZonesBro.Cold.Count; k++) if (Vector2.Distance(new Vector2(tx, tzv), new Vector2(OuchZonesBro.Cold[k].x, OuchZonesBro.Cold[k].y)) < OuchZonesBro.Cold[k].z + 3f) bad = true;
            for (int k = 0; k < coldEx.GetLength(0); k++) if (Vector2.Distance(new Vector2(tx, tzv), new Vector2(coldEx[k, 0], coldEx[k, 1])) < coldEx[k, 2] + 6f) bad = true;
            for (int k = 0; k < others.Count; k++) if (Vector2.Distance(new Vector2(tx, tzv), new Vector2(others[k].x, others[k].y)) < others[k].z + 2f) bad = true;
            if (!bad) coldTrees.Add(new Vector3(tx, gy, tzv));
        }
        guard = 0;
        // Hot trees skip the peak check because the volcanoes already lie inside hot circles that
        // are radius + 8.
        while (hotTrees.Count < 45 && guard++ < 800) {
            float tx = R(-340f, -30f), tzv = R(-240f, 240f);
            bool bad = false;
            for (int k = 0; k < OuchZonesBro.Hot.Count; k++) if (Vector2.Distance(new Vector2(tx, tzv), new Vector2(OuchZonesBro.Hot[k].x, OuchZonesBro.Hot[k].y)) < Mathf.Abs(OuchZonesBro.Hot[k].z) + 4f) bad = true;
            for (int k = 0; k < others.Count; k++) if (Vector2.Distance(new Vector2(tx, tzv), new Vector2(others[k].x, others[k].y)) < others[k].z + 2f) bad = true;
            if (!bad) hotTrees.Add(new Vector3(tx, gy, tzv));
        }
        Material mColdTreeA = MatsGoBrr.Make(Color.white, 0f, 0.05f, MatsGoBrr.Grad(new Color(0.45f, 0.66f, 0.86f), new Color(0.76f, 0.93f, 1f)));
        Material mColdTreeB = MatsGoBrr.Make(Color.white, 0f, 0.05f, MatsGoBrr.Grad(new Color(0.60f, 0.82f, 0.95f), new Color(0.90f, 0.98f, 1f)));
        Material mColdTreeC = MatsGoBrr.Make(Color.white, 0f, 0.05f, MatsGoBrr.Grad(new Color(0.40f, 0.62f, 0.85f), new Color(0.80f, 0.95f, 1f)));
        Material mColdTreeD = MatsGoBrr.Make(Color.white, 0f, 0.05f, MatsGoBrr.Grad(new Color(0.45f, 0.45f, 0.52f), new Color(0.75f, 0.76f, 0.82f)));
        Material mHotTreeA = MatsGoBrr.Make(Color.white, 0f, 0.05f, MatsGoBrr.Grad(new Color(0.45f, 0.08f, 0.06f), new Color(0.88f, 0.24f, 0.12f)));
        Material mHotTreeB = MatsGoBrr.Make(Color.white, 0f, 0.05f, MatsGoBrr.Grad(new Color(0.70f, 0.15f, 0.08f), new Color(1f, 0.45f, 0.20f)));
        Material mHotTreeC = MatsGoBrr.Make(Color.white, 0f, 0.05f, MatsGoBrr.Grad(new Color(0.35f, 0.06f, 0.05f), new Color(0.75f, 0.18f, 0.10f)));
        Material mHotTreeD = MatsGoBrr.Make(Color.white, 0f, 0.05f, MatsGoBrr.Grad(new Color(0.10f, 0.08f, 0.08f), new Color(0.30f, 0.22f, 0.20f)));
        // Both sets pass the same ground height and the same 380 value, differing only in
        // materials, names and the int argument.
        CookTreeSet(coldTrees, mColdTreeA, mColdTreeB, mColdTreeC, mColdTreeD, "HCColdTree", 501, true, 380f, gy);
        CookTreeSet(hotTrees, mHotTreeA, mHotTreeB, mHotTreeC, mHotTreeD, "HCHotTree", 502, true, 380f, gy);
        // === HOUSES, both sides ===
        MakeRoofMeshes();
        hdStone = null;
        hdWood = null;
        // Hot and cold houses get separate wall and roof builders so each side can use its own
        // materials.
        MeshBro hHouseWall = new MeshBro(1, 1), hHouseRoof = new MeshBro(1, 1), cHouseWall = new MeshBro(1, 1), cHouseRoof = new MeshBro(1, 1);
        GameObject hcols = new GameObject("HCHouseCols"); hcols.transform.SetParent(root.transform, false);
        for (int side = 0; side < 2; side++) {
            int built = 0; guard = 0;
            // Up to 8 houses per side within 600 tries, each checked against its own side's
            // hazards and against others.
            while (built < 8 && guard++ < 600) {
                float x3 = side == 0 ? R(-325f, -35f) : R(35f, 325f);
                float z3 = R(-225f, 225f);
                bool bad = false;
                if (side == 0) { for (int k = 0; k < OuchZonesBro.Hot.Count; k++) if (Vector2.Distance(new Vector2(x3, z3), new Vector2(OuchZonesBro.Hot[k].x, OuchZonesBro.Hot[k].y)) < Mathf.Abs(OuchZonesBro.Hot[k].z) + 9f) bad = true; }
                else { for (int k = 0; k < OuchZonesBro.Cold.Count; k++) if (Vector2.Distance(new Vector2(x3, z3), new Vector2(OuchZonesBro.Cold[k].x, OuchZonesBro.Cold[k].y)) < OuchZonesBro.Cold[k].z + 9f) bad = true;
                    for (int k = 0; k < coldEx.GetLength(0); k++) if (Vector2.Distance(new Vector2(x3, z3), new Vector2(coldEx[k, 0], coldEx[k, 1])) < coldEx[k, 2] + 10f) bad = true; }
                for (int k = 0; k < others.Count; k++) if (Vector2.Distance(new Vector2(x3, z3), new Vector2(others[k].x, others[k].y)) < others[k].z + 10f) bad = true;
                if (bad) continue; built++;
                float hw = R(6f, 9f), hd = R(6f, 9f);
                // The final flag is a coin flip, true on about half of the houses.
                if (side == 0) PlaceHouse(hHouseWall, hHouseRoof, hHouseWall, hcols, x3, z3, hw, hd, R(4f, 5.5f), R(2.5f, 3.5f), rng.NextDouble() < 0.5, gy);
                else PlaceHouse(cHouseWall, cHouseRoof, cHouseWall, hcols, x3, z3, hw, hd, R(4f, 5.5f), R(2.8f, 3.8f), rng.NextDouble() < 0.5, gy);
            }
        }
        Material mHouseWall = MatsGoBrr.Make(new Color(0.30f, 0.20f, 0.17f), 0f, 0.1f, null);
        Material mRoof = MatsGoBrr.Make(new Color(0.12f, 0.08f, 0.08f), 0f, 0.1f, null, false);
        Material mHouseWallCold = MatsGoBrr.Make(new Color(0.85f, 0.92f, 0.98f), 0f, 0.2f, null, false);
        Material mRoofCold = MatsGoBrr.Make(new Color(0.96f, 0.98f, 1f), 0f, 0.3f, null, false);
        // All builders become objects here, after every placement is done, so a builder filled
        // after this point would never appear.
        Spawn("HCHouseHotWall", hHouseWall, mHouseWall, true); Spawn("HCHouseHotRoof", hHouseRoof, mRoof, true);
        Spawn("HCHouseColdWall", cHouseWall, mHouseWallCold, true); Spawn("HCHouseColdRoof", cHouseRoof, mRoofCold, true);
        Spawn("HCGroundHot", hSurf, mRock, false); Spawn("HCGroundCold", cSurf, mSnow, false);
        Spawn("HCSeaHot", hSea, mSeaHot, false); Spawn("HCSeaCold", cSea, mColdWater, false);
        Spawn("HCCliffHot", hCliff, mCliffHot, false); Spawn("HCCliffCold", cCliff, mCliffCold, false);
        Spawn("HCVolcano", hVolcano, mCharred, true); Spawn("HCIce", cIce, mIce, true);
        Spawn("HCSnow", cSnow, mSnowC, true); Spawn("HCLava", hLava, mLava, false);
        Spawn("HCSpot", hSpot, mLavaC, false); Spawn("HotFlameBro", hFlame, mLavaR, false);
        // Chunked builders take their own spawn call with a material, a flag, a value and the
        // ground height.
        Spawn("HCWater", cWater, mWater, false); rockChunk.Spawn("HCRock", mDirt, true, 260f, gy);
        spikeChunk.Spawn("HCSpike", mIce, true, 300f, gy); driftChunk.Spawn("HCDrift", mSnowC, true, 260f, gy);
        Spawn("HCHillHot", hHill, mHillHot, true); Spawn("HCHillCold", cHill, mHillCold, true); Spawn("HCPitHot", hPit, mPitHot, false);
        Spawn("HCPitCold", cPit, mPitCold, false); Spawn("HCStone", gStone, mStone, true); Spawn("HCFence", gFence, mFenceM, true);
        // OuchZonesBro is added only after the static hazard lists are complete.
        root.AddComponent<OuchZonesBro>(); root.AddComponent<FoggyBro>(); var yc0 = root.AddComponent<YallComeHere>();
        // InsideBro shares the same blds list that was cleared at the start.
        yc0.Engage = 45f; var inside = root.AddComponent<InsideBro>(); inside.List = blds;
        Lay(root);
        SkyBro.Apply(new Color(0.58f, 0.46f, 0.58f), 800f, 8000f, new Color(0.5f, 0.46f, 0.55f), new Color(0.32f, 0.28f, 0.5f));
        var dm = root.AddComponent<DarkModeBro>(); dm.Factor = 0.6f; dm.Tint = new Color(0.95f, 0.88f, 1f);
        // HideBro.Hide is given the finished root, ending the sequence begun with Begin at the
        // start.
        HideBro.Hide(scene, root);
        // RunnerBro is pointed at the scene and told to skip the new root.
        var r0 = root.AddComponent<RunnerBro>(); r0.Target = scene; r0.Skip = root;
        root.AddComponent<TickTockBro>();
        var zo = root.AddComponent<ZoomOutBro>();
        // Camera limits: far plane 9000, near clip 0.6, and map half-extents of 900 by 700, larger
        // than the 350 by 250 playable area.
        zo.Far = 9000f; zo.NearClip = 0.6f; zo.LimitScale = 200f; zo.MapHalfX = 900f; zo.MapHalfZ = 700f;
        root.AddComponent<FreeCamBro>();
        PlsWorkBro.Log.LogInfo("OOOHHHH Hot&Cold is cooked");
    }
}
