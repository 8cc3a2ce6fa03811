/*
 * CookJpExtras lays out the district's props in a fixed order: it shuffles the candidate shop
 * spots, reserves staircase keep-out rectangles, builds shops from candidates that avoid those
 * rectangles and each other, and then adds the four bridge staircases, the sakura trees and the
 * street lamps. Geometry for each material goes into its own MeshBro batch, and all batches are
 * spawned together at the end. Solid pieces get box colliders under their shop object or under a
 * shared JpCols object. Every prop also adds a keep-out shape to the shared koCircles or koRects
 * list. JpFacadeTex separately paints a 256-pixel square shopfront texture pixel by pixel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class SkibidiWorld
{
    // ---- JAPAN extras: shops, staircases, sakura, street lamps ----
    static void CookJpExtras(float gy, System.Random rng, List<Vector4> cand,
                             float[] bx0, float[] bx1, float[] bz0, float[] bz1,
                             float[] roadXc, float[] roadZc,
                             List<Vector3> stations, int railJ)
    {
        // Common ground height for every prop in this method, a little above gy.
        float c = gy + 0.14f;
        // Uniform random float between a and b drawn from rng; every random choice below shares
        // this generator, so reordering calls changes the whole layout.
        Func<float, float, float> rnd = (a, b) => a + (float)rng.NextDouble() * (b - a);

        // materials --------------------------------------------------------
        var cream = TexBro.Plaster(new Color(0.96f, 0.91f, 0.79f));
        var red = TexBro.Tiles(new Color(0.72f, 0.10f, 0.10f));
        var wood = TexBro.Wood(new Color(0.55f, 0.37f, 0.23f));
        var cloth = TexBro.Cloth(new Color(0.14f, 0.20f, 0.46f));
        var neonOr = MatsGoBrr.Glow(new Color(1f, 0.38f, 0.12f), 3f);
        var sakA = TexBro.Grass(new Color(1f, 0.86f, 0.92f));
        var sakB = TexBro.Grass(new Color(1f, 0.72f, 0.84f));
        var trunkM = TexBro.Wood(new Color(0.38f, 0.26f, 0.19f));
        var bridge = TexBro.Plaster(new Color(0.76f, 0.76f, 0.78f));
        var rail = TexBro.Metal(new Color(0.20f, 0.22f, 0.27f));
        var goodsCols = new[] { TexBro.Cloth(new Color(0.94f, 0.32f, 0.42f)),
                                TexBro.Cloth(new Color(0.32f, 0.76f, 0.38f)),
                                TexBro.Cloth(new Color(1.00f, 0.85f, 0.28f)),
                                TexBro.Cloth(new Color(0.98f, 0.98f, 0.95f)) };
        // glow palettes
        var neonC = MatsGoBrr.Glow(new Color(0.30f, 0.90f, 1f), 3f);
        var neonP = MatsGoBrr.Glow(new Color(1.00f, 0.25f, 0.65f), 3f);
        var neonY = MatsGoBrr.Glow(new Color(1.00f, 0.90f, 0.30f), 3f);

        // One geometry batch per material, filled by the sections below and turned into one object
        // by the Spawn calls at the end, so a new batch needs a matching Spawn.
        MeshBro mW = new MeshBro(), mRed = new MeshBro(), mBan = new MeshBro(), mNor = new MeshBro();
        MeshBro mLan = new MeshBro(), mSA = new MeshBro(), mSB = new MeshBro(), mTr = new MeshBro();
        MeshBro mBr = new MeshBro(), mBrR = new MeshBro(), mGb = new MeshBro(), mGp = new MeshBro();
        var mGy = new MeshBro();
        // Four goods batches, indexed in step with goodsCols.
        var mG = new[] { new MeshBro(), new MeshBro(), new MeshBro(), new MeshBro() };

        // Parent for the staircase, tree and lamp colliders; shop colliders go under each shop
        // object instead.
        var col = new GameObject("JpCols"); col.transform.SetParent(root.transform, false);

        // ---- shops -----------------------------------------------------------
        // shuffle the candidate spots
        for (int i = cand.Count - 1; i > 0; i--) { int k = rng.Next(i + 1); var t = cand[i]; cand[i] = cand[k]; cand[k] = t; }
        var koRectsJ = new List<Vector4>();   // x0,z0,x1,z1 per staircase (keep-outs)
        // Block column and row of each staircase; badJ2 below must hold the same pairs, or the
        // keep-outs and the built staircases part ways. Column i is clamped to at least 1 because
        // the bridge spans from block i-1 to block i.
        var badJ = new int[,] { { 3, 6 }, { 6, 4 }, { 9, 8 }, { 11, 5 } };
        for (int take = 0; take < 4; take++)
        {
            int i = Mathf.Clamp(badJ[take, 0], 1, N - 1), j = Mathf.Clamp(badJ[take, 1], 0, N - 1);
            // A staircase never sits on the rail row: it moves one row up, though when railJ is
            // N-1 the clamp leaves it there.
            if (j == railJ) j = Mathf.Min(N - 1, j + 1);
            // x0 is the right edge of column i-1 and x1 the left edge of column i, so x0..x1 is
            // the road gap the bridge crosses; zc is the middle of row j.
            float x0 = bx1[i - 1], x1 = bx0[i], zc = (bz0[j] + bz1[j]) * 0.5f;
            koRectsJ.Add(new Vector4(x0 - 3.4f, zc - 2.8f, x1 + 3.4f, zc + 2.8f));   // landing pad
            // Strip beside the flight that climbs from the x0 side towards +z; the next rectangle
            // covers the x1 flight towards -z, matching the two StairZ calls.
            koRectsJ.Add(new Vector4(x0 - 3.1f, zc + 0.7f, x0 + 1.3f, zc + 10.5f));   // up-flight
            koRectsJ.Add(new Vector4(x1 - 1.3f, zc - 10.5f, x1 + 3.1f, zc - 0.7f));
        }
        // Shared with other placement code, so later props also avoid the staircases.
        koRects.AddRange(koRectsJ);
        var placed = new List<Vector3>();
        // put caps how many candidates are examined, not how many shops are built: a rejected
        // candidate still advances shop, so fewer than 30 may appear.
        int put = Mathf.Min(cand.Count, 30), shop = 0;
        while (shop < put)
        {
            // A candidate holds world x in x, world z in y and the yaw in degrees in z.
            var c4 = cand[shop];
            bool hit = false;
            // Rejects a candidate within 2.5 units of any staircase rectangle.
            for (int k = 0; k < koRectsJ.Count && !hit; k++) hit = c4.x > koRectsJ[k].x - 2.5f && c4.x < koRectsJ[k].z + 2.5f && c4.y > koRectsJ[k].y - 2.5f && c4.y < koRectsJ[k].w + 2.5f;
            // Rejects a candidate closer than 6 units (36 is 6 squared) to a shop already placed.
            for (int k = 0; k < placed.Count && !hit; k++) hit = (placed[k].x - c4.x) * (placed[k].x - c4.x) + (placed[k].z - c4.y) * (placed[k].z - c4.y) < 36f;
            if (hit) { shop++; continue; }
            placed.Add(new Vector3(c4.x, 0, c4.y));
            // Circle stored as (x, z, radius).
            koCircles.Add(new Vector3(c4.x, c4.y, 3.8f));

            // Type and style follow the candidate index: indices 0 to 15 give big shops with arche
            // 0 to 2, later ones small shops with arche 3 to 5; index 20, for example, gives 3 + 4
            // % 3 = 4.
            bool big = shop < 16;
            int arche = big ? shop % 3 : 3 + (shop - 16) % 3;
            float yaw = c4.z;
            var rot = Quaternion.Euler(0, yaw, 0);
            var cpos = new Vector3(c4.x, c, c4.y);
            var shopGo = new GameObject("JpShop"); shopGo.transform.SetParent(root.transform, false);
            shopGo.transform.position = cpos; shopGo.transform.rotation = rot;
            // Adds a box from two opposite corners in shop-local space: their midpoint and
            // difference become centre and size, rotated by the shop yaw and moved to cpos; pc
            // also adds a collider for the same local box under shopGo.
            Action<MeshBro, float, float, float, float, float, float, bool> put4 =
                (pmb, pa0, pa1, pa2, pb0, pb1, pb2, pc) =>
                {
                    var a = new Vector3((pa0 + pb0) * 0.5f, (pa1 + pb1) * 0.5f, (pa2 + pb2) * 0.5f);
                    var b = new Vector3(pb0 - pa0, pb1 - pa1, pb2 - pa2);
                    pmb.OBox(cpos + rot * a, yaw, b, true, true, true);
                    if (pc) AddBox(shopGo, a, b);   // exact solid: wall IS its own collider
                };
            // Sign material by arche modulo 3: 0 red, 1 cloth, 2 wood.
            var zone = arche % 3; var sign = zone == 0 ? mRed : (zone == 1 ? mNor : mBan);

            if (big)  // 二階建 RESTAURANT: frame, sign band, noren, lanterns, planter box
            {
                // The front faces local -z, which is why the texts below face rot * Vector3.back.
                float fl = 4.6f, frW = 3.8f, h1 = 3f;
                var mesh = arche == 1 ? mBan : mW;
                // Back wall at +z, then both side walls, then the front wall in two pieces leaving
                // a doorway from x -1 to 1.
                put4(mesh, -fl / 2, 0, frW / 2 - 0.15f, fl / 2, h1, frW / 2, true);
                put4(mesh, -fl / 2, 0, -frW / 2, -fl / 2 + 0.15f, h1, frW / 2, true);
                put4(mesh, fl / 2 - 0.15f, 0, -frW / 2, fl / 2, h1, frW / 2, true);
                put4(mesh, -fl / 2, 0, -frW / 2, -1f, h1, -frW / 2 + 0.15f, true);
                put4(mesh, 1f, 0, -frW / 2, fl / 2, h1, -frW / 2 + 0.15f, true);
                // Lintel over the doorway from 2.4 to the wall top, then a roof slab overhanging
                // every side.
                put4(sign, -1f, 2.4f, -frW / 2, 1f, h1, -frW / 2 + 0.15f, true);
                put4(sign, -fl / 2 - 0.3f, h1, -frW / 2 - 0.5f, fl / 2 + 0.3f, h1 + 0.2f, frW / 2 + 0.2f, true);
                // Curtain just in front of the doorway, cloth for arche 0 and red otherwise, with
                // no collider.
                put4(arche == 0 ? mNor : mRed, -0.9f, 1.9f, -frW / 2 - 0.02f, 0.9f, 2.4f, -frW / 2 + .04f, false);
                put4(mLan, -1.8f, 2.5f, -frW / 2 - 0.06f, 1.8f, 2.9f, -frW / 2, false);
                put4(mLan, -1.55f, 1.9f, -frW / 2 - 0.2f, -1.25f, 2.4f, -frW / 2 + 0.1f, false);
                put4(mLan, 1.25f, 1.9f, -frW / 2 - 0.2f, 1.55f, 2.4f, -frW / 2 + 0.1f, false);
                // Planter along the inside of the back wall, then a small box just outside the
                // front.
                put4(mBan, -fl / 2 + 0.5f, 0, frW / 2 - 1f, fl / 2 - 0.5f, 0.95f, frW / 2 - .4f, true);
                put4(mBan, fl / 2 - 0.6f, 0, -frW / 2 - 0.9f, fl / 2 - 0.1f, 1.1f, -frW / 2 - .8f, true);
                // Three red cylinders inside and three outside the front, one for each t of -1, 0
                // and 1.
                for (int t = -1; t <= 1; t++)
                {
                    mRed.AddMesh(CylMesh, Matrix4x4.TRS(cpos + rot * new Vector3(t * 1.2f, 0, frW / 2 - 1.5f), Quaternion.identity, new Vector3(0.4f, 0.5f, 0.4f)));
                    mRed.AddMesh(CylMesh, Matrix4x4.TRS(cpos + rot * new Vector3(t * 1.4f, 0, -frW / 2 - 0.7f), Quaternion.identity, new Vector3(0.4f, 0.5f, 0.4f)));
                }
                RailLamp(cpos + rot * new Vector3(0, 2.3f, 0.3f), 9f, 1.2f, new Color(1f, .72f, .42f));
                // Text cycles through JpWords.Noren by candidate index and sits just in front of
                // the front face.
                JpText.Put(shopGo.transform, JpWords.Noren[shop % JpWords.Noren.Length], cpos + rot * new Vector3(0, 2.15f, -frW / 2 - .07f), rot * Vector3.back, .42f, Color.white);
                JpText.Put(shopGo.transform, "営業中", cpos + rot * new Vector3(0, 2.7f, -frW / 2 - .09f), rot * Vector3.back, .3f, new Color(.25f, .04f, 0));
            }
            else      // 小店: sun visor, counter, lanterns, goods shelf
            {
                // outW is the width across x and depN the depth along z.
                float outW = 3.2f, depN = 2.2f;
                // Back and side walls only; the front stays open.
                put4(mBan, -outW / 2, 0, depN / 2 - 0.1f, outW / 2, 2.6f, depN / 2, true);
                put4(mBan, -outW / 2, 0, -depN / 2, -outW / 2 + 0.1f, 2.6f, depN / 2, true);
                put4(mBan, outW / 2 - 0.1f, 0, -depN / 2, outW / 2, 2.6f, depN / 2, true);
                put4(sign, -outW / 2 - .2f, 2.6f, -depN / 2 - 0.7f, outW / 2 + .2f, 2.75f, depN / 2 + .2f, true);   // visor
                // Counter across the open front, 1 unit high.
                put4(mBan, -outW / 2 + 0.1f, 0, -depN / 2 + 0.2f, outW / 2 - 0.1f, 1f, -depN / 2 + .5f, true);
                put4(mLan, -1.2f, 2.25f, -depN / 2 - .72f, 1.2f, 2.6f, -depN / 2 - .68f, false);
                put4(mLan, -outW / 2 + .1f, 1.7f, -depN / 2 - .1f, -outW / 2 + .4f, 2.2f, -depN / 2 + .2f, false);
                put4(mLan, outW / 2 - .4f, 1.7f, -depN / 2 - .1f, outW / 2 - .1f, 2.2f, -depN / 2 + .2f, false);
                JpText.Put(shopGo.transform, JpWords.Shop[shop % JpWords.Shop.Length], cpos + rot * new Vector3(0, 2.43f, -depN / 2 - .76f), rot * Vector3.back, .28f, new Color(.25f, .04f, 0));
                // Six goods 0.48 apart from x -1.2 to 1.2 stand on the counter top with random
                // heights of 0.15 to 0.4; their batch rotates through the four goods colours,
                // offset by arche.
                for (int g = 0; g < 6; g++) { float gx = -1.2f + g * 0.48f; put4(mG[(g + arche) % 4], gx - 0.18f, 1f, -depN / 2 + .22f, gx + .18f, 1f + rnd(.15f, .4f), -depN / 2 + .48f, false); }
            }
            // Counted for built and rejected candidates alike.
            shop++;
        }

        // ---- staircases up to the 2F bridge -----------------------------------
        var badJ2 = new int[,] { { 3, 6 }, { 6, 4 }, { 9, 8 }, { 11, 5 } };
        // Same table, clamping and rail shift as the keep-out pass, so each staircase lands inside
        // its reserved rectangles.
        for (int take = 0; take < 4; take++)
        {
            int i = Mathf.Clamp(badJ2[take, 0], 1, N - 1), j = Mathf.Clamp(badJ2[take, 1], 0, N - 1);
            if (j == railJ) j = Mathf.Min(N - 1, j + 1);
            float x0 = bx1[i - 1], x1 = bx0[i], zc = (bz0[j] + bz1[j]) * 0.5f;
            // Deck top 6.4 above ground, with a 1.9-unit landing pad beyond each side of the gap.
            float y2 = c + 6.4f, pad = 1.9f;
            WB(mBr, col, x0 - pad, y2 - 0.35f, zc - 1.25f, x1 + pad, y2, zc + 1.25f);      // slab
            WB(mBr, col, x0 - pad, c, zc - 1.25f, x0, y2 - 0.35f, zc + 1.25f);              // L support
            WB(mBr, col, x1, c, zc - 1.25f, x1 + pad, y2 - 0.35f, zc + 1.25f);              // R support
            // Handrails along both long edges and across both ends of the deck.
            WB(mBrR, col, x0, y2, zc - 1.25f, x1, y2 + 1.1f, zc - 1.15f);                   // L handrail
            WB(mBrR, col, x0, y2, zc + 1.15f, x1, y2 + 1.1f, zc + 1.25f);                   // R handrail
            WB(mBrR, col, x0 - pad, y2, zc - 1.25f, x0 - pad + 0.1f, y2 + 1.1f, zc + 1.25f);// L end
            WB(mBrR, col, x1 + pad - 0.1f, y2, zc - 1.25f, x1 + pad, y2 + 1.1f, zc + 1.25f);// R end
            WB(mBrR, col, x0 - pad, y2, zc - 1.25f, x0, y2 + 1.1f, zc - 1.15f);             // 上がり側横
            WB(mBrR, col, x1, y2, zc + 1.15f, x1 + pad, y2 + 1.1f, zc + 1.25f);             // 下がり側横
            // Thin cyan strips under both long edges of the deck.
            mGb.Box(new Vector3(x0, y2 - 0.55f, zc - 1.3f), new Vector3(x1, y2 - 0.35f, zc - 1.2f));
            mGb.Box(new Vector3(x0, y2 - 0.55f, zc + 1.2f), new Vector3(x1, y2 - 0.35f, zc + 1.3f));
            // Handrail glow alternates pink and yellow between staircases, 8 units long and
            // centred on the gap.
            var mNeon = (take % 2 == 0 ? mGp : mGy); float cxr = (x0 + x1) * 0.5f;
            mNeon.Box(new Vector3(cxr - 4f, y2 + 0.15f, zc - 1.32f), new Vector3(cxr + 4f, y2 + 0.95f, zc - 1.26f));   // handrail glow
            mNeon.Box(new Vector3(cxr - 4f, y2 + 0.15f, zc + 1.26f), new Vector3(cxr + 4f, y2 + 0.95f, zc + 1.32f));
            // One flight per pad: from the x0 pad it runs towards +z, from the x1 pad towards -z,
            // matching the keep-out strips.
            StairZ(mBr, mBrR, x0 - pad * 0.5f, 1.5f, zc + 1.25f, +1, y2, c, 32, .27f);
            StairZ(mBr, mBrR, x1 + pad * 0.5f, 1.5f, zc - 1.25f, -1, y2, c, 32, .27f);
        }

        // ---- sakura: two beside each station, then random fill up to 20 -------
        var trees = new List<Vector3>();
        // Each station gets two trees 26 units along x and 24 either side in z, so ten or more
        // stations already reach the 20-tree cap before any random fill.
        for (int k = 0; k < stations.Count; k++)   // station-adjacent first
        { trees.Add(new Vector3(stations[k].x + 26f, c, stations[k].z + 24f)); trees.Add(new Vector3(stations[k].x + 26f, c, stations[k].z - 24f)); }
        int guard = 0;
        // guard caps all attempts at 200, rail-row rejections included, so the list can stay below
        // 20.
        while (trees.Count < 20 && guard++ < 200)
        {
            int i = rng.Next(N), j = rng.Next(N);
            if (j == railJ) continue;
            bool nz = rng.NextDouble() < 0.5;
            // Random x at least 10 inside the block, on a strip 1.3 inside the near or far edge of
            // row j.
            trees.Add(new Vector3(rnd(bx0[i] + 10, bx1[i] - 10), c, nz ? bz0[j] + 1.3f : bz1[j] - 1.3f));
        }
        for (int t = 0; t < trees.Count; t++)
        {
            var p = trees[t];
            koCircles.Add(new Vector3(p.x, p.z, 4f));
            // 桜 (Sakura): leaning trunk + 2 boughs + 4-lump canopy
            var turn = Quaternion.Euler(0, rnd(0f, 360f), 0);
            var q3 = turn * Quaternion.Euler(0, 0, 9f);               // trunk lean
            var q4 = turn * Quaternion.Euler(0, 0, -14f);             // canopy lean
            var top = p + q3 * new Vector3(0, 2.8f, 0);               // trunk top
            var canopy = top + q4 * new Vector3(0, 2.1f, 0);          // canopy center
            mTr.AddMesh(CylMesh, Matrix4x4.TRS(p, q3, new Vector3(0.45f, 2.8f, 0.45f)));
            mTr.AddMesh(CylMesh, Matrix4x4.TRS(top, q4, new Vector3(0.34f, 2.1f, 0.34f)));
            mTr.AddMesh(CylMesh, Matrix4x4.TRS(p + q3 * new Vector3(0, 1.9f, 0), turn * Quaternion.Euler(0, 0, -55f), new Vector3(0.16f, 1.8f, 0.16f)));
            mTr.AddMesh(CylMesh, Matrix4x4.TRS(p + q3 * new Vector3(0, 2.3f, 0), turn * Quaternion.Euler(0, 90f, 50f), new Vector3(0.14f, 1.5f, 0.14f)));
            // Centre of the canopy spheres, 1.6 above the end of the upper trunk.
            var crown = canopy + Vector3.up * 1.6f;
            var lumps = new[] { Vector3.zero, new Vector3(2f, -0.4f, 0.5f), new Vector3(-1.9f, -0.3f, -0.7f), new Vector3(0.3f, 1.3f, 0.3f) };
            var sizes = new[] { 3f, 2.1f, 2f, 2f };
            // Four canopy lumps with offsets turned by the tree yaw, squashed to three quarters
            // height and alternating the two blossom shades.
            for (int l = 0; l < 4; l++) (l % 2 == 0 ? mSA : mSB).AddMesh(SphMesh, Matrix4x4.TRS(crown + turn * lumps[l], turn, new Vector3(sizes[l], sizes[l] * .75f, sizes[l])));
            for (int k = 0; k < 22; k++)   // petal puffs around the canopy
            {
                float ang = rnd(0f, 6.28f), rr = rnd(2.2f, 3.6f), rs = rnd(.3f, .6f);
                (k % 2 == 0 ? mSB : mSA).AddMesh(SphMesh, Matrix4x4.TRS(crown + new Vector3(Mathf.Cos(ang) * rr, rnd(-1.6f, 1.2f), Mathf.Sin(ang) * rr), Quaternion.identity, Vector3.one * rs));
            }
            // fallen petals
            for (int k = 0; k < 30; k++) { float ang = rnd(0, 6.28f), rr = rnd(0.5f, 3.8f); (k % 2 == 0 ? mSA : mSB).AddMesh(CubeMesh, Matrix4x4.TRS(p + new Vector3(Mathf.Cos(ang) * rr, 0.03f, Mathf.Sin(ang) * rr), Quaternion.Euler(0, rnd(0, 360), 0), new Vector3(0.22f, .02f, .14f))); }
            // Collider covers the trunk only; the canopy has none.
            AddBox(col, p + new Vector3(0, 1.4f, 0), new Vector3(0.70f, 2.8f, 0.70f));
        }

        // ---- lamps: 46 pole lamps along the sidewalks, glow strips cycle three colours
        var mPoleG = new MeshBro(); var mGlow = new MeshBro();
        int lu = 0;
        // Every pass advances lu, skips on the rail row included, so at most 46 lamps are built.
        while (lu < 46)
        {
            int li = rng.Next(N), lj = rng.Next(N);
            // On the rail row, columns 1, N/3, 2N/3 and N-2 get no lamp.
            if (lj == railJ) { if (Array.IndexOf(new[] { 1, N / 3, 2 * N / 3, N - 2 }, li) >= 0) { lu++; continue; } }
            bool near = rng.NextDouble() < .5;
            // Random x at least 6 inside column li, 0.95 inside the near or far edge of row lj.
            var b = new Vector3(rnd(bx0[li] + 6, bx1[li] - 6), c, near ? bz0[lj] + 0.95f : bz1[lj] - 0.95f);
            koCircles.Add(new Vector3(b.x, b.z, 1.8f));
            mPoleG.AddMesh(CylMesh, Matrix4x4.TRS(b, Quaternion.identity, new Vector3(.14f, 4.6f, .14f)));
            // Cross arm with a glow sphere at each end.
            mPoleG.Box(b + new Vector3(-0.9f, 4.4f, -0.05f), b + new Vector3(0.9f, 4.5f, 0.05f));
            for (int side = -1; side <= 1; side += 2) mGlow.AddMesh(SphMesh, Matrix4x4.TRS(b + new Vector3(side * 0.9f, 4.65f, 0), Quaternion.identity, new Vector3(.38f, .38f, .38f)));
            // Glow strip colour cycles pink, cyan, yellow by lu.
            var mm = lu % 3 == 0 ? mGp : (lu % 3 == 1 ? mGb : mGy);
            mm.Box(b + new Vector3(.14f, 2.2f, -.3f), b + new Vector3(.2f, 3.9f, .3f));   // glow strip
            AddBox(col, b + new Vector3(0, 2.3f, 0), new Vector3(0.30f, 4.6f, 0.30f));
            lu++;
        }

        // Each batch becomes one object with its material; the last argument is false only for the
        // glowing batches and the goods.
        Spawn("JpCream", mW, cream, true);
        Spawn("JpRed", mRed, red, true);
        Spawn("JpWood", mBan, wood, true);
        Spawn("JpNoren", mNor, cloth, true);
        Spawn("JpLantern", mLan, neonOr, false);
        Spawn("JpSakuraA", mSA, sakA, true);
        Spawn("JpSakuraB", mSB, sakB, true);
        Spawn("JpTrunk", mTr, trunkM, true);
        Spawn("JpBridge", mBr, bridge, true);
        Spawn("JpBridgeRail", mBrR, rail, true);
        Spawn("JpGlowB", mGb, neonC, false);
        Spawn("JpGlowP", mGp, neonP, false);
        Spawn("JpGlowY", mGy, neonY, false);
        Spawn("JpLampPole", mPoleG, rail, true);
        Spawn("JpLampGlow", mGlow, mWarm, false);

        // ---- shop goods (render only) -------------------------------------------
        for (int k = 0; k < 4; k++)
            Spawn("JpGoods" + k, mG[k], goodsCols[k], false);
    }

    // 256x256 shopfront facade: plinth, parapet, two glazed shop bays with a band above
    static Texture2D JpFacadeTex()
    {
        // Colour is computed per pixel, and each test returns early, so earlier regions win over
        // later ones.
        return MatsGoBrr.Tex(256, 256, (x, y) =>
        {
            // Noise of up to 0.04 darkens every channel alike.
            float n = MatsGoBrr.Hash(x, y) * 0.04f;
            var plaster = new Color(0.94f - n, 0.94f - n, 0.92f - n);
            if (y < 10) return new Color(0.62f - n, 0.63f - n, 0.66f - n);           // plinth
            if (y > 244) return new Color(0.80f - n, 0.81f - n, 0.84f - n);          // parapet band
            // tx repeats every 128 pixels, so both halves draw the same bay; left is true for x
            // below 128.
            int tx = x % 128; bool left = x < 128;
            // Dark divider in columns 118 to 121 of each half.
            if (tx >= 118 && tx <= 121) return new Color(0.34f, 0.35f, 0.38f);       // mullion
            // Band in rows 44 to 53 over the bay, with a grey strip in rows 40 to 43 under it.
            if (tx >= 12 && tx <= 115 && y >= 44 && y <= 53) return new Color(0.86f, 0.85f, 0.82f);  // cream BAND
            if (tx >= 12 && tx <= 115 && y >= 40 && y < 44) return new Color(0.55f, 0.55f, 0.56f);
            // shutter on the left half
            if (left && tx >= 22 && tx <= 62 && y >= 12 && y <= 36)
                return (y % 4 == 0) ? new Color(0.55f, 0.57f, 0.6f) : new Color(0.84f, 0.86f, 0.88f);
            // Window frame spans rows 56 to 206; the glass is inset 5 pixels from it and crossed
            // by bars at columns 63-64 and rows 130-131.
            bool inFrame = y >= 56 && y <= 206 && tx >= 14 && tx <= 113;
            if (!inFrame) return plaster;
            bool glass = y >= 61 && y <= 201 && tx >= 19 && tx <= 108;
            if (!(glass && tx != 63 && tx != 64 && y != 130 && y != 131))
                return new Color(0.24f, 0.27f, 0.32f);                               // frame / mullion
            // Glass gradient from dark blue at row 61 to light blue at row 201; row 131 gives grad =
            // 70 / 140 = 0.5.
            float grad = (y - 61f) / 140f;
            Color inside = Color.Lerp(new Color(0.12f, 0.22f, 0.38f), new Color(0.62f, 0.78f, 0.94f), grad);
            // shelf display on the left + hanging plates on the right
            if (left && y > 140 && y < 201)
                inside = Color.Lerp(inside, new Color(0.95f, 0.9f, 0.78f), 0.75f - (y % 6 == 0 ? .1f : 0));
            // Above this, the shelf tint mixes in 75 percent cream, or 65 on every sixth row; here
            // plates fill 3 of every 8 rows above row 150 in columns 66 to 107 of the half where x
            // is 128 or more.
            if (!left && tx >= 66 && tx <= 107 && y % 8 < 3 && y > 150)
                inside = new Color(0.78f, 0.8f, 0.82f);
            // diagonal glare streaks
            if ((tx + y) % 70 < 6) inside = Color.Lerp(inside, Color.white, 0.18f);
            // The glare streaks run diagonally, 6 pixels wide in every 70.
            return inside;
        });
    }
}
