/*
 * Builds the whole town in one pass when a scene loads. It reads the game's ground height and
 * layer, lays out an N by N grid of lots separated by roads of random width, and then walks every
 * lot to add a sidewalk, a park or lawn, a station lot, or one to three buildings with their
 * decorations. Nothing is spawned per piece. Each kind of surface is appended to a shared MeshBro
 * batch, and only near the end does each batch become one object with one material. Buildings and
 * stair openings fill the shared koRects and koCircles before KoHit filters the tree spots, so
 * that order must hold. Mode 1 switches sizes, textures, extras and sky to the night variant.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;


public static partial class SkibidiWorld
{
    /// <summary>
    /// Everything created here hangs under a single root object, so the whole town can be found,
    /// hidden around or handed to components through that one reference.
    /// </summary>
    static void BuildInternal(Scene scene)
    {
        // the game's own ground: its height and layer, the whole town goes on that layer
        var groundBro = HideBro.Begin(scene);
        // When no game ground is found, the town sits at y = 0. The ground's layer is taken either
        // way.
        float gameY = groundBro.found ? groundBro.y : 0f;
        Layer = groundBro.layer;

        // blds is shared state that is filled once per building below and handed to InsideBro at
        // the end, so it starts empty for each build.
        blds.Clear();
        root = new GameObject("SkibidiWorld");
        // When the scene is not valid or not loaded, root stays wherever Unity put the new object,
        // which is the active scene.
        if (scene.IsValid() && scene.isLoaded) SceneManager.MoveGameObjectToScene(root, scene);

        // A fixed seed gives the same city on every build, but only while the draws happen in the
        // same order. Inserting or removing any rng call shifts every lot, height and sign after
        // it.
        System.Random rng = new System.Random(48271);
        // rf(a, b) returns a uniform float in [a, b). For example, rf(15, 26) gives a road width
        // between 15 and 26.
        System.Func<float, float, float> rf = (a, b) => a + (float)rng.NextDouble() * (b - a);

        // footprint plus the road rings around each block so the avenues are a grid
        float[] wx = new float[N]; float[] wz = new float[N];
        // gx and gz hold N+1 road widths, because roads also run along both outer edges. wx and wz
        // hold the N block sizes. tw and td accumulate both into the full width and depth.
        float[] gx = new float[N + 1]; float[] gz = new float[N + 1];
        float tw = 0f, td = 0f;
        // In Mode 1, blocks are 76 to 110 across. Otherwise they are 52 to 112.
        for (int i = 0; i < N; i++) { wx[i] = rf(Mode == 1 ? 76f : 52f, Mode == 1 ? 110f : 112f); wz[i] = rf(Mode == 1 ? 76f : 52f, Mode == 1 ? 110f : 112f); tw += wx[i]; td += wz[i]; }
        // The middle road is forced to 38 wide in Mode 1. rf is still called first, so the random
        // stream stays aligned between modes.
        for (int i = 0; i <= N; i++) { gx[i] = rf(15f, 26f); gz[i] = rf(15f, 26f); if (Mode == 1 && i == N / 2) { gx[i] = 38f; gz[i] = 38f; } tw += gx[i]; td += gz[i]; }
        // The start is chosen so the grid is centred on the origin. For example, tw = 800 gives
        // startX = -400.
        float startX = -tw / 2f, startZ = -td / 2f;

        float[] xs = new float[N + 1]; float[] zs = new float[N + 1];
        float[] px0 = new float[N]; float[] px1 = new float[N];
        float[] pz0 = new float[N]; float[] pz1 = new float[N];
        {
            // This walks road, block, road and so on, accumulating widths. xs[i] is the centre
            // line of road i, and px0 and px1 are the edges of block i. With startX = -100, gx[0]
            // = 20, wx[0] = 60 and gx[1] = 18, this gives xs[0] = -90, px0[0] = -80, px1[0] = -20
            // and xs[1] = -11.
            float c = startX;
            for (int i = 0; i <= N; i++)
            {
                xs[i] = c + gx[i] / 2f; c += gx[i];
                if (i < N) { px0[i] = c; c += wx[i]; px1[i] = c; }
            }
            // The same walk runs along z, filling zs, pz0 and pz1.
            c = startZ;
            for (int j = 0; j <= N; j++)
            {
                zs[j] = c + gz[j] / 2f; c += gz[j];
                if (j < N) { pz0[j] = c; c += wz[j]; pz1[j] = c; }
            }
        }

        // Tokyo centers the town on the middle crossroads instead
        if (Mode == 1)
        {
            // The middle road's centre becomes the origin. startX and startZ move by the same
            // offset while tw and td stay unchanged, so startX + tw is still the far edge. For
            // example, if xs[N/2] = 30, every x shifts by -30.
            float ox = xs[N / 2], oz = zs[N / 2];
            startX -= ox; startZ -= oz;
            for (int i = 0; i <= N; i++) { xs[i] -= ox; zs[i] -= oz; }
            for (int i = 0; i < N; i++) { px0[i] -= ox; px1[i] -= ox; pz0[i] -= oz; pz1[i] -= oz; }
        }

        // the glass office facade, one texture shared by every wall tint
        Texture2D facTex = MatsGoBrr.Tex(128, 128, (x, y) =>
        {
            // Hash gives a small darkening of up to 0.035, constant over each 2x2 texel cell, so
            // the plain wall is slightly mottled.
            float n = MatsGoBrr.Hash(x / 2, y / 2) * 0.035f;
            // The bottom 6 rows and the top 10 rows form plain floor and ceiling bands above and
            // below the window bays.
            if (y <= 5) return new Color(0.7f - n, 0.72f - n, 0.77f - n);
            if (y >= 118) return new Color(0.84f - n, 0.86f - n, 0.9f - n);
            // Each 128-wide texture holds two 64-texel bays side by side, so m is the column
            // within one bay.
            int m = x % 64; // narrower bays so there are more windows next to each other
            // A window occupies columns 8 to 55 and rows 22 to 100 of each bay. Everything else is
            // wall.
            bool bay = m >= 8 && m <= 55 && y >= 22 && y <= 100;
            if (!bay)
            {
                if (m >= 6 && m <= 57 && y >= 17 && y < 22) return new Color(0.8f, 0.82f, 0.86f); // raised sill under the window
                return new Color(0.94f - n, 0.95f - n, 0.97f - n);
            }
            // The frame is the outer three texels of the window, a mullion at columns 31 and 32,
            // and a transom at row 62, which splits each window into four panes.
            bool frame = m <= 10 || m >= 53 || y <= 24 || y >= 98 || m == 31 || m == 32 || (y == 62);
            if (frame) return new Color(0.26f, 0.29f, 0.34f);
            // The glass runs from dark blue at row 24 (t = 0) to pale blue at row 98 (t = 1). For
            // example, row 61 gives t = 0.5, halfway between the two colours.
            float t = (y - 24f) / 74f;
            Color g = Color.Lerp(new Color(0.14f, 0.25f, 0.4f), new Color(0.6f, 0.76f, 0.92f), t);
            // (m + y) % 44 < 5 selects thin diagonal stripes 5 texels wide every 44, brightened by
            // 20%.
            if ((m + y) % 44 < 5) g = Color.Lerp(g, Color.white, 0.2f); // the glare off the glass
            return g;
        });
        // Tokyo's buildings are warm and matte instead of the glass blocks the other maps have
        if (Mode == 1) facTex = JpFacadeTex();
        // Four tints are defined. The tint index is the group PickGroup returns for each building,
        // which also selects its wall batch.
        Color[] wallCols = Mode == 1
            ? new Color[] { new Color(0.95f, 0.9f, 0.82f), new Color(0.82f, 0.82f, 0.8f), new Color(0.66f, 0.58f, 0.5f), new Color(0.92f, 0.86f, 0.76f) }
            : new Color[] { new Color(0.9f, 0.92f, 0.95f), new Color(0.7f, 0.82f, 0.95f), new Color(0.22f, 0.28f, 0.45f), new Color(0.45f, 0.6f, 0.7f) };
        Material[] wallMat = new Material[4];
        // All four materials share the same facade texture. They differ only in colour and in the
        // per-tint third value taken from the inline array.
        for (int t = 0; t < 4; t++) wallMat[t] = MatsGoBrr.Make(wallCols[t], 0.10f, new float[] { 0.4f, 0.5f, 0.5f, 0.55f }[t], facTex, false);
        Material blueRoof = TexBro.Metal(new Color(0.12f, 0.34f, 0.74f), 0.15f);
        Material greyRoof = TexBro.Plaster(new Color(0.60f, 0.62f, 0.66f));
        Material darkRoof = TexBro.Metal(new Color(0.16f, 0.18f, 0.23f), 0.3f);   // tanks, masts, rails
        Material roadMat = TexBro.Asphalt();
        Material markMat = TexBro.Plaster(new Color(0.95f, 0.95f, 0.89f));
        Material walkMat = TexBro.Sidewalk();
        Material gndMat = TexBro.Ground();
        Material lawnMat = TexBro.Lawn();
        Material trunkMat = TexBro.Wood(new Color(0.42f, 0.28f, 0.17f));
        Material leafMat = TexBro.Grass(new Color(0.30f, 0.60f, 0.28f));
        MakeInteriorMats();
        // A 1x1 cube mesh so AddMesh can scale boxes straight off it
        MeshBro CubeBro = new MeshBro(1f, 1f);
        // A unit cube centred on the origin means any box can be drawn as a scale matrix on this
        // mesh, as the door fillers do with localScale further down.
        CubeBro.Box(new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f), true, true, true);
        CubeMesh = CubeBro.ToMesh("Cube");
        // The cube, cylinder and sphere go into the shared meshes list. The tree meshes made later
        // are destroyed at the end of this method instead.
        meshes.Add(CubeMesh);
        CylMesh = ShapeBro.Cylinder(12);
        meshes.Add(CylMesh);
        // The sphere is made by lathing a half-circle arc from -90 to 90 degrees with 8 steps,
        // swept around 14 sides.
        SphMesh = ShapeBro.Lathe(new ProfileBro().Arc(0f, 0f, 1f, -90f, 90f, 8), 14);
        meshes.Add(SphMesh);

        // per-tint walls, so one mesh + one material per tint covers the entire city
        MeshBro[] shellBro = new MeshBro[4];
        for (int t = 0; t < 4; t++) shellBro[t] = new MeshBro(1.0f / 6f, 1f / FLOOR_H);
        MeshBro roofBro = new MeshBro(1f, 1f);    // blue roofing
        MeshBro roofBro2 = new MeshBro(1f, 1f);   // grey roofing instead
        MeshBro roofStuffBro = new MeshBro(1f, 1f); // tanks, masts, rails, sign frames
        MeshBro roadBro = new MeshBro(1f / 4f, 1f / 4f); // the road asphalt
        // The stripe batch also collects the diagonal crossing stripes and whatever CookStreet
        // adds to it.
        MeshBro MarkStr = new MeshBro(1f, 1f);        // the road's white stripes
        MeshBro walk = new MeshBro(1f / 4f, 1f / 4f); // the sidewalk: its own material and batch
        MeshBro ground = new MeshBro(1f / 4f, 1f / 4f); // the ground around and under the town
        MeshBro lawn = new MeshBro(1f / 4f, 1f / 4f);    // the lawn
        MeshBro treeTrunkBro = new MeshBro(1f, 1f); // wooden pieces as one batch
        MeshBro treeLeafBro = new MeshBro(1f, 1f); // foliage as one batch
        // These two plain batches are reused for the convenience store board, the Tokyo posts, the
        // balcony units and the roof tank bodies.
        MeshBro SigRed = new MeshBro(1f, 1f), SigWhite = new MeshBro(1f, 1f);
        Material red = TexBro.Plaster(new Color(0.86f, 0.12f, 0.12f));
        Material white = TexBro.Plaster(new Color(1f, 1f, 0.98f));
        MeshBro[] nMesh = new MeshBro[6]; // the neon signs: 6 colours, 6 batches
        Material[] nMat = new Material[6];
        // Six glow colours are used, and index 3 is the red one. Text on a red board is drawn
        // white (see the sign code), while text on all others is drawn dark.
        for (int q = 0; q < 6; q++) { nMesh[q] = new MeshBro(1f, 1f); nMat[q] = MatsGoBrr.Glow(new Color[] { new Color(1f, 0.2f, 0.6f), new Color(0.2f, 0.9f, 1f), new Color(1f, 0.85f, 0.2f), new Color(1f, 0.2f, 0.2f), new Color(0.3f, 1f, 0.5f), new Color(0.95f, 0.97f, 1f) }[q], 3f); }
        // the awnings, 3 cloth colours
        MeshBro[] Awning = new MeshBro[3];
        Material[] Awmat = new Material[3];
        // Three cloth materials are created. Each Tokyo building picks one index and wraps its
        // whole awning in that colour.
        for (int q = 0; q < 3; q++) { Awning[q] = new MeshBro(1f, 1f); Awmat[q] = TexBro.Cloth(new Color[] { new Color(0.8f, 0.14f, 0.14f), new Color(0.14f, 0.32f, 0.6f), new Color(0.12f, 0.48f, 0.32f) }[q]); }
        // the station lots in Tokyo: one row of blocks, a few columns of it
        int railRow = 2;
        // The columns are spread across the grid. For N = 9 they are 1, 3, 6 and 7. For small N,
        // entries can repeat, which yields fewer station lots than entries.
        int[] stationCols = new int[] { 1, N / 3, (2 * N) / 3, N - 2 };
        List<Vector3> stations = new List<Vector3>();
        List<Vector4> stairHoles = new List<Vector4>();
        List<Vector4> shopCands = new List<Vector4>();
        if (Mode == 1)
        {
            for (int s = 0; s < stationCols.Length; s++)
            {
                // The rectangle is 5.8 wide around the column centre plus STX_O. In z it runs from
                // 16 to 34 units past the row's middle, on the +z side for even s and the -z side
                // for odd s.
                float ecx = (px0[stationCols[s]] + px1[stationCols[s]]) * 0.5f;
                float zc = (pz0[railRow] + pz1[railRow]) * 0.5f;
                int side = (s % 2 == 0) ? 1 : -1;
                float near = zc + side * 16f, far = zc + side * 34f;
                float z0 = Mathf.Min(near, far), z1 = Mathf.Max(near, far);
                float x0 = ecx + STX_O - 2.9f, x1 = ecx + STX_O + 2.9f;
                // Each entry is stored as (x0, z0, x1, z1). The ground and the station-lot
                // sidewalks are cut around it, and later it is added to koRects with a 2.5 margin.
                stairHoles.Add(new Vector4(x0, z0, x1, z1));
            }
        }
        // -------------- GROUND + ROADS ----------------
        // The ground is a wide skirt outside the city, so it shows in every direction
        float OUTER = 6000f;
        GameObject cityGround = new GameObject("CityGround");
        cityGround.transform.SetParent(root.transform, false);
        // The collider boxes are 2 tall and centred at local y = 0, so their tops sit at gameY -
        // 0.86 + 1 = gameY + 0.14, level with the sidewalk top.
        cityGround.transform.position = new Vector3(0f, gameY - 0.86f, 0f);
        // CutRect hands back the pieces of the big rectangle that avoid the stair openings. Each
        // piece gets a render plane just below gameY and a matching box collider.
        CutRect(startX - OUTER, startZ - OUTER, startX + tw + OUTER, startZ + td + OUTER, stairHoles, 0, (gx0, gz0, gx1, gz1) =>
        {
            ground.Plane(gameY - 0.01f, gx0, gz0, gx1, gz1, true);
            AddBox(cityGround, new Vector3((gx0 + gx1) * 0.5f, 0f, (gz0 + gz1) * 0.5f), new Vector3(gx1 - gx0, 2f, gz1 - gz0));
        });
        for (int bj = 0; bj <= N; bj++)
        {
            // Each north-south road is one strip running the whole depth of the grid at its full
            // width.
            roadBro.Plane(gameY + 0.05f, xs[bj] - gx[bj] / 2f, startZ, xs[bj] + gx[bj] / 2f, startZ + td, true); // north-south strips
            // The east-west roads are drawn only in the gaps between the north-south strips, so no
            // crossing gets two coplanar planes at the same height.
            float runStart = startX;
            for (int bi = 0; bi <= N; bi++)
            {
                float runEnd = xs[bi] - gx[bi] / 2f;
                if (runEnd > runStart) roadBro.Plane(gameY + 0.05f, runStart, zs[bj] - gz[bj] / 2f, runEnd, zs[bj] + gz[bj] / 2f, true);
                runStart = xs[bi] + gx[bi] / 2f;
            }
            // The last piece runs from the final north-south strip to the far edge. The check
            // skips it when it has zero length.
            if (startX + tw > runStart) roadBro.Plane(gameY + 0.05f, runStart, zs[bj] - gz[bj] / 2f, startX + tw, zs[bj] + gz[bj] / 2f, true);
        }
        // white dashes down the middle of the roads, kept clear of the crossings
        for (int bi = 0; bi <= N; bi++)
        {
            // Dashes are 3.5 long and start every 10 units, beginning 6 units in from each end of
            // the grid.
            for (float mz = startZ + 6f; mz < startZ + td - 6f; mz += 10f) // z-direction lanes
            {
                bool okc = true;
                // A dash is skipped when its middle lies within half a road's width plus 5.6 of
                // that road's centre. For example, with gz[k] = 20, any dash whose middle is
                // within 15.6 of zs[k] is dropped.
                for (int k = 0; k <= N; k++) if (Mathf.Abs(mz + 1.75f - zs[k]) < gz[k] * 0.5f + 5.6f) { okc = false; break; }
                if (!okc) continue;
                // The dash is 0.36 wide and rises to gameY + 0.13, above the asphalt at gameY +
                // 0.05.
                MarkStr.Box(new Vector3(xs[bi] - 0.18f, gameY + 0.02f, mz), new Vector3(xs[bi] + 0.18f, gameY + 0.13f, mz + 3.5f), true, false, false);
            }
            for (float mx = startX + 6f; mx < startX + tw - 6f; mx += 10f)
            {
                bool okc = true;
                for (int k = 0; k <= N; k++) if (Mathf.Abs(mx + 1.75f - xs[k]) < gx[k] * 0.5f + 5.6f) { okc = false; break; }
                if (!okc) continue;
                MarkStr.Box(new Vector3(mx, gameY + 0.02f, zs[bi] - 0.18f), new Vector3(mx + 3.5f, gameY + 0.13f, zs[bi] + 0.18f), true, false, false);
            }
        }

        // -------------- BUILDINGS ----------------------------------
        int idx = 0;
        // In Mode 0, towerBuilt makes sure that only the first building on lot (2, 2) becomes the
        // 640-tall tower.
        bool towerBuilt = false;
        // Both lists collect candidate spots. Trees come only from parks, while extra tree spots
        // come from lawns, station lots and lot edges. All are merged into one tree list later.
        List<Vector3> extraTrees = new List<Vector3>();
        List<Vector3> trees = new List<Vector3>();

        // The bi-outer, bj-inner order fixes both the rng sequence and the idx numbering that
        // decides marts and landmarks.
        for (int bi = 0; bi < N; bi++)
        for (int bj = 0; bj < N; bj++)
        {
            float x0 = px0[bi], x1 = px1[bi], z0 = pz0[bj], z1 = pz1[bj];

            // the sidewalk over the whole lot, cut around the stair openings on the station lots
            if (Mode == 1 && bj == railRow && System.Array.IndexOf(stationCols, bi) >= 0)
                CutRect(x0, z0, x1, z1, stairHoles, 0, (wx0, wz0, wx1, wz1) => walk.Box(new Vector3(wx0, gameY, wz0), new Vector3(wx1, gameY + 0.14f, wz1), true, false, true));
            else walk.Box(new Vector3(x0, gameY, z0), new Vector3(x1, gameY + 0.14f, z1), true, false, true);

            // the middle blocks are a park; Tokyo gets a few random lawns instead
            bool isPark = bi >= 3 && bi <= 6 && bj >= 3 && bj <= 6;
            bool isLawn = false, onRailRow = false, isStationLot = false;
            // In Mode 1, the lawn draw happens for every lot, station lots included, so the random
            // stream does not depend on which lots are stations.
            if (Mode == 1) { isPark = false; onRailRow = bj == railRow; isStationLot = onRailRow && System.Array.IndexOf(stationCols, bi) >= 0; isLawn = (rng.NextDouble() < 0.06); }

            // Station lots get no building. The continue also skips the posts and the edge spot
            // further down.
            if (isStationLot)
            {
                // no building, just the pad in the middle and a spot in each corner
                stations.Add(new Vector3((x0 + x1) * 0.5f, gameY + 0.14f, (z0 + z1) * 0.5f));
                // The four corner spots sit 5 units in from each lot edge.
                extraTrees.Add(new Vector3(x0 + 5f, gameY + 0.14f, z0 + 5f));
                extraTrees.Add(new Vector3(x1 - 5f, gameY + 0.14f, z0 + 5f));
                extraTrees.Add(new Vector3(x0 + 5f, gameY + 0.14f, z1 - 5f));
                extraTrees.Add(new Vector3(x1 - 5f, gameY + 0.14f, z1 - 5f));
                continue;
            }

            if (isPark || isLawn)
            {
                // The lawn is inset 3 units from the lot and stands slightly above the sidewalk.
                lawn.Box(new Vector3(x0 + 3f, gameY + 0.05f, z0 + 3f), new Vector3(x1 - 3f, gameY + 0.2f, z1 - 3f), true, false, false);
                // Parks get 7 trees. Lawns on the rail row get no spots, and other lawns get 5
                // extra tree spots. Since isPark is false in Mode 1, only Mode 1 lawns produce
                // extra tree spots here.
                int pts = isPark ? 7 : onRailRow ? 0 : 5;
                for (int k = 0; k < pts; k++)
                {
                    // Spots stay at least 8 units inside the lot edges.
                    Vector3 pt = new Vector3(rf(x0 + 8f, x1 - 8f), gameY + 0.2f, rf(z0 + 8f, z1 - 8f));
                    if (isPark) trees.Add(pt); else extraTrees.Add(pt);
                }
                continue;
            }

            // Tokyo splits most blocks into 2 or 3 buildings along the longer side
            bool splitX = x1 - x0 >= z1 - z0;
            int spans = 1;
            // In Mode 1, a lot stays whole only when idx % 17 == 11 and idx % 22 != 5, and that
            // whole lot becomes a mart. For example, idx = 45 gives 11 and 1, so lot 45 stays
            // whole.
            if (Mode == 1 && (idx % 17 != 11 || idx % 22 == 5))
                spans = ((splitX ? x1 - x0 : z1 - z0) >= 105f && rng.NextDouble() < 0.5) ? 3 : 2;
            for (int sp = 0; sp < spans; sp++)
            {
                float ax0 = x0, ax1 = x1, az0 = z0, az1 = z1;
                if (spans > 1)
                {
                    if (splitX)
                    {
                        // The slices are equal. For example, a 90-wide lot with 2 spans gives
                        // slices of 45 starting at x0 and x0 + 45.
                        float cs = (x1 - x0) / spans;
                        ax0 = x0 + cs * sp; ax1 = ax0 + cs;
                    }
                    else
                    {
                        float rs = (z1 - z0) / spans;
                        az0 = z0 + rs * sp; az1 = az0 + rs;
                    }
                }
                if (Mode == 1 && sp > 0)
                {
                    if (splitX)
                    {
                        // Each entry is stored as (x, z, facing angle, 0): a point on the boundary
                        // between two slices, 2.7 in from each lot edge. CookJpExtras reads these
                        // entries.
                        shopCands.Add(new Vector4(ax0, z0 + 2.7f, 0f, 0f));
                        shopCands.Add(new Vector4(ax0, z1 - 2.7f, 180f, 0f));
                    }
                    else
                    {
                        shopCands.Add(new Vector4(x0 + 2.7f, az0, 90f, 0f));
                        shopCands.Add(new Vector4(x1 - 2.7f, az0, -90f, 0f));
                    }
                }
                // The mart rule does not check Mode, so Mode 0 lots with the same idx pattern are
                // also single-storey marts.
                bool mart = (spans == 1) && (idx % 17 == 11) && (idx % 22 != 5);
                // R is the setback from the slice edges: 4 to 5 for a mart, 3.2 to 4.5 in Mode
                // 1, and 4 to 10 otherwise.
                float R = mart ? rf(4f, 5f) : (Mode == 1 ? rf(3.2f, 4.5f) : rf(4f, 10f));
                float pw = Mode == 1 ? 1.5f : 4f;
                // Non-mart buildings get a further random 0 to pw on each side. For example, a
                // 45-wide slice with R = 4 and extras of 1 and 0.5 leaves a footprint 35.5 wide.
                float sx = ax0 + R + (mart ? 0f : rf(0f, pw));
                float ex = ax1 - R - (mart ? 0f : rf(0f, pw));
                float sz = az0 + R + (mart ? 0f : rf(0f, pw));
                float ez = az1 - R - (mart ? 0f : rf(0f, pw));
                // Squaring the draw makes low buildings more common. In Mode 1, a draw of 0.5
                // gives 28 + 0.25 × 95 = 51.75, and the range runs from 28 to 123.
                float h2 = Mode == 1 ? 28f + Mathf.Pow((float)rng.NextDouble(), 2f) * 95f : 40f + Mathf.Pow((float)rng.NextDouble(), 2f) * 200f;
                // Every building whose idx % 22 == 5 becomes a landmark. In Mode 1 it is 130 to
                // 170 tall, and otherwise 280 to 340.
                if (idx % 22 == 5) h2 = Mode == 1 ? rf(130f, 170f) : rf(280f, 340f);
                float lh = mart ? 7.2f : FLOOR_H;
                if (mart) h2 = lh;
                if (Mode == 0 && !towerBuilt && bi == 2 && bj == 2) { h2 = 640f; towerBuilt = true; }
                int grp = PickGroup(rng);
                MeshBro roofM = rng.NextDouble() < 0.6 ? roofBro : roofBro2;
                // yg is the sidewalk top, so every building stands on the slab rather than on the
                // road level.
                float yg = gameY + 0.14f;
                bool big = h2 > 100f;
                // Every building has at least 3 floors. A tall one (h2 > 100) puts only 92% of its
                // height into floors and leaves the rest for the set-back upper block.
                int floors = mart ? 1 : Mathf.Max(3, Mathf.FloorToInt((big ? h2 * 0.92f : h2) / FLOOR_H));
                // The walls always end on a whole floor, so the trim bands and balconies line up
                // with floor lines.
                float ht = mart ? lh : floors * FLOOR_H;
                float topY = yg + ht;
                float cx = (sx + ex) * 0.5f, cz = (sz + ez) * 0.5f;
                int ang = rng.Next(4);
                // Turning by ±90 degrees swaps width and depth, so W is always the width across
                // the local front (local -z, where the door goes). For example, a 30 x 20
                // footprint with ang = 1 gives W = 20 and D = 30.
                float yaw = ang == 0 ? 0f : ang == 1 ? -90f : ang == 2 ? 180f : 90f;
                bool sideways = (ang == 1 || ang == 3);
                float W = sideways ? ez - sz : ex - sx;
                float D = sideways ? ex - sx : ez - sz;
                List<float[]> used = new List<float[]>(); // signs and balconies per face, so they never overlap
                // Each used entry is (face, a0, a1, y0, y1). Two entries clash when they share a
                // face and overlap, with 0.5 of padding, both along the facade and in height.
                bool Taken(int face, float a0, float a1, float yy0, float yy1)
                {
                    for (int k = 0; k < used.Count; k++)
                    {
                        var u = used[k];
                        if ((int)u[0] == face && a0 < u[2] + 0.5f && a1 > u[1] - 0.5f && yy0 < u[4] + 0.5f && yy1 > u[3] - 0.5f) return true;
                    }
                    return false;
                }
                // CookShell draws the walls into this building's tint batch, with the rotated
                // footprint centred at (cx, cz).
                CookShell(shellBro[grp], roofStuffBro, new Vector3(cx, 0f, cz), yaw, W, D, yg, ht);
                if (Mode == 1 && !mart)
                {
                    // the neon signs sticking out from the building walls
                    float PL = 4.5f;
                    // Two to five attempts are made. An attempt that does not fit is dropped, not
                    // retried.
                    int signs = 2 + rng.Next(4);
                    for (int sg = 0; sg < signs; sg++)
                    {
                        int cf = rng.Next(4); // 0..3 = south(sz), north(ez), west(sx), east(ex)
                        bool vert = rng.NextDouble() < 0.6;
                        // Vertical signs are narrow and 6 to 16 tall. Horizontal ones are 7 to 16
                        // wide and 2.5 to 5 tall.
                        float cw = vert ? rf(1.6f, 3.2f) : rf(7f, 16f), ch = vert ? rf(6f, 16f) : rf(2.5f, 5f);
                        // The height is capped 1.5 below the roof. If that leaves less than 2, the
                        // next check skips the sign.
                        ch = Mathf.Min(ch, ht - PL - 1.5f);
                        // Faces 0 and 1 run along world x from sx, and faces 2 and 3 along world z
                        // from sz, whatever the building's yaw.
                        float frw = cf < 2 ? ex - sx : ez - sz; // span of that facade
                        if (frw < cw + 4f || ch < 2f) continue;
                        // The sign centre keeps 1.5 of margin at each end. For example, frw = 30
                        // and cw = 10 give cc in [6.5, 23.5).
                        float cc = rf(cw * 0.5f + 1.5f, frw - cw * 0.5f - 1.5f);
                        // The bottom is at least PL above the base, and the rest of the room under
                        // the cap is random. The Max(0.1) keeps that range positive.
                        float spy = yg + PL + ch * 0.5f + rf(0f, Mathf.Max(0.1f, ht - PL - 1.5f - ch));
                        if (Taken(cf, cc - cw * 0.5f, cc + cw * 0.5f, spy - ch * 0.5f, spy + ch * 0.5f)) continue;
                        used.Add(new float[] { cf, cc - cw * .5f, cc + cw * .5f, spy - ch * .5f, spy + ch * .5f });
                        Vector3 outd = cf == 0 ? new Vector3(0, 0, -1) : cf == 1 ? new Vector3(0, 0, 1) : cf == 2 ? new Vector3(-1, 0, 0) : new Vector3(1, 0, 0);
                        Vector3 pole = cf == 0 ? new Vector3(sx + cc, spy, sz) : cf == 1 ? new Vector3(sx + cc, spy, ez) : cf == 2 ? new Vector3(sx, spy, sz + cc) : new Vector3(ex, spy, sz + cc);
                        // The frame is 0.5 deep, centred 0.25 out, so it spans the 0.5 in front of
                        // the wall.
                        Vector3 psz = cf < 2 ? new Vector3(cw, ch, 0.5f) : new Vector3(0.5f, ch, cw);
                        // The board is 0.3 smaller than the frame and 0.12 deep. Placed at 0.55,
                        // it sits just in front of the frame's outer face at 0.5.
                        Vector3 brc = cf < 2 ? new Vector3(cw - 0.3f, ch - 0.3f, 0.12f) : new Vector3(0.12f, ch - 0.3f, cw - 0.3f);
                        roofStuffBro.OBox(pole + outd * 0.25f, 0f, psz, true, true, true); // the frame out from the wall
                        int nm = rng.Next(6);
                        nMesh[nm].OBox(pole + outd * 0.55f, 0f, brc, true, true, true); // the sign board itself
                        // About 18% of the signs get text.
                        if (rng.NextDouble() < 0.18)
                        {
                            string word = JpWords.Neon[rng.Next(JpWords.Neon.Length)];
                            Color textCol = nm == 3 ? Color.white : new Color(0.05f, 0.05f, 0.1f);
                            Vector3 cp = pole + outd * 0.68f;
                            if (vert) // as many characters as fit, stacked top to bottom
                            {
                                // Characters are stacked in cells about cw × 0.9 tall. For
                                // example, ch = 10 and cw = 2 fit floor(9.6 / 1.8) = 5 characters,
                                // and the size is min(1.4, 9.6 / 6.25) = 1.4.
                                int cn = Mathf.Min(word.Length, Mathf.Max(1, Mathf.FloorToInt((ch - 0.4f) / (cw * 0.9f))));
                                JpText.Put(root.transform, JpText.Vert(word.Substring(0, cn)), cp, outd, Mathf.Min(cw * 0.7f, (ch - 0.4f) / (cn * 1.25f)), textCol);
                            }
                            else JpText.Put(root.transform, word, cp, outd, Mathf.Min(ch * 0.7f, (cw - 0.8f) / word.Length), textCol);
                        }
                    }
                }
                if (mart)
                {
                    // the convenience store's sign board over the door
                    Quaternion kq = Quaternion.Euler(0f, yaw, 0f);
                    // The board is centred at DOOR_CX along the front and 0.2 out from the front
                    // face, turned with the building's yaw.
                    Vector3 kp = new Vector3(cx, 0f, cz) + kq * new Vector3(DOOR_CX, 0f, -D * 0.5f - 0.2f);
                    kp.y = yg + DOOR_H + 1.9f;
                    SigRed.OBox(kp, yaw, new Vector3(18f, 2f, 0.3f), true, true, true);
                    // The red board is 0.3 deep, so its face is 0.15 out. The white strip, 0.17
                    // further forward, sits just proud of it.
                    SigWhite.OBox(kp + kq * new Vector3(0f, 0f, -0.17f), yaw, new Vector3(16.5f, 1.2f, 0.06f), false, false, true);
                    if (Mode == 1) JpText.Put(root.transform, "コンビニ\u300024時間", kp + kq * new Vector3(0f, 0f, -0.25f), kq * new Vector3(0f, 0f, -1f), 0.95f, new Color(0.75f, 0.05f, 0.05f));
                }
                // a trim band every 8 floors, then the roof slab
                for (int band = 8; band < floors; band += 8) Ring(roofM, sx, sz, ex, ez, yg + band * FLOOR_H - 0.2f, yg + band * FLOOR_H + 0.25f, 0.35f);
                // The roof slab overhangs 0.4 on each side and is 0.9 thick. The collider on the
                // next line matches it.
                roofM.Box(new Vector3(sx - 0.4f, topY, sz - 0.4f), new Vector3(ex + 0.4f, topY + 0.9f, ez + 0.4f), true, false, true);
                AddCollider(new Vector3(cx, topY + 0.45f, cz), new Vector3(ex - sx + 0.8f, 0.9f, ez - sz + 0.8f));
                float roofY = topY + 0.9f;
                float rx0 = sx, rx1 = ex, rz0 = sz, rz1 = ez;
                if (big)
                {
                    // tall ones get a set-back upper block on top of the floors
                    float sq = h2 - ht - 1.8f;
                    // The upper block is inset 14% on each side, leaving 72% of the footprint.
                    float sr = 0.14f * (ex - sx), ss = 0.14f * (ez - sz);
                    rx0 = sx + sr; rx1 = ex - sr; rz0 = sz + ss; rz1 = ez - ss;
                    shellBro[grp].Box(new Vector3(rx0, roofY, rz0), new Vector3(rx1, roofY + sq, rz1), false, false, true);
                    AddCollider(new Vector3((rx0 + rx1) * 0.5f, roofY + sq * 0.5f, (rz0 + rz1) * 0.5f), new Vector3(rx1 - rx0, sq, rz1 - rz0));
                    roofY += sq;
                    roofM.Box(new Vector3(rx0 - 0.3f, roofY, rz0 - 0.3f), new Vector3(rx1 + 0.3f, roofY + 0.9f, rz1 + 0.3f), true, false, true);
                    roofY += 0.9f;
                }
                List<Vector4> roofUsed = new List<Vector4>(); // taken spots on the roof, so nothing is stacked on anything else
                // Only buildings taller than 250 (the Mode 0 landmarks and the tower) reserve the
                // roof centre for the mast drawn below.
                if (h2 > 250f)
                {
                    float mcx = (rx0 + rx1) * 0.5f, mcz = (rz0 + rz1) * 0.5f;
                    roofUsed.Add(new Vector4(mcx - 1.5f, mcz - 1.5f, mcx + 1.5f, mcz + 1.5f));
                }
                // Two to four tanks are placed. Each gets up to 6 placements, and if none is free,
                // that tank is dropped.
                int tanks = rng.Next(2, 5);
                for (int tk = 0; tk < tanks; tk++)
                    for (int tries = 0; tries < 6; tries++)
                {
                    float rp = rf(2f, 6f), rh = rf(2f, 6f), rt = rf(1.5f, 3.5f);
                    // The Max keeps the range valid when the roof is narrower than the tank plus
                    // its margins.
                    float mx = rf(rx0 + 2f, Mathf.Max(rx0 + 2.1f, rx1 - 2f - rp)), mz = rf(rz0 + 2f, Mathf.Max(rz0 + 2.1f, rz1 - 2f - rh));
                    if (RoofHit(roofUsed, mx, mz, mx + rp, mz + rh)) continue;
                    roofUsed.Add(new Vector4(mx, mz, mx + rp, mz + rh));
                    roofStuffBro.Box(new Vector3(mx, roofY, mz), new Vector3(mx + rp, roofY + rt, mz + rh), true, false, true);
                    break;
                }
                if (h2 > 250f) // a mast in the middle of the very tall ones
                {
                    float pcx = (rx0 + rx1) * 0.5f, pcz = (rz0 + rz1) * 0.5f;
                    // The mast is 1.6 square and 30 tall, standing on the reserved centre.
                    roofStuffBro.Box(new Vector3(pcx - 0.8f, roofY, pcz - 0.8f), new Vector3(pcx + 0.8f, roofY + 30f, pcz + 0.8f), true, false, true);
                }
                if (Mode == 1 && !mart)
                {
                    // an awning all the way round above the ground floor
                    int aw = rng.Next(3);
                    // The north and south strips span the full width plus 1.3 of overhang. The
                    // west and east strips cover only sz to ez, so the corners are not doubled.
                    float awY = yg + DOOR_H + 0.5f;
                    Awning[aw].Box(new Vector3(sx - 1.3f, awY, sz - 1.3f), new Vector3(ex + 1.3f, awY + 0.22f, sz), true, true, true);
                    Awning[aw].Box(new Vector3(sx - 1.3f, awY, ez), new Vector3(ex + 1.3f, awY + 0.22f, ez + 1.3f), true, true, true);
                    Awning[aw].Box(new Vector3(sx - 1.3f, awY, sz), new Vector3(sx, awY + 0.22f, ez), true, true, true);
                    Awning[aw].Box(new Vector3(ex, awY, sz), new Vector3(ex + 1.3f, awY + 0.22f, ez), true, true, true);
                    // balconies with a rail and a unit on them
                    int balc = Mathf.Min(floors / 2, 10);
                    for (int bk = 0; bk < balc; bk++)
                    {
                        // The floor is from 2 to floors - 2. For example, 10 floors give 2 +
                        // Next(7), that is, 2 to 8. With 3 floors, Next(1) always gives floor 2.
                        int fl = 2 + rng.Next(Mathf.Max(1, floors - 3));
                        int face = rng.Next(4);
                        float bw = rf(3.5f, 6f);
                        float faceW = face < 2 ? ex - sx : ez - sz;
                        if (faceW < bw + 4f) continue;
                        float tx = rf(2f, faceW - bw - 2f);
                        float ty = yg + fl * FLOOR_H + 0.05f;
                        // The check is padded by 0.3, but the entry is recorded without the
                        // padding.
                        if (Taken(face, tx - 0.3f, tx + bw + 0.3f, ty, ty + 1.2f)) continue;
                        used.Add(new float[] { face, tx, tx + bw, ty, ty + 1.2f });
                        Vector3 deck0, deck1, rail0, rail1;
                        // Each deck sticks out 1.1 from its face. The rail is a 0.06-thick strip
                        // on the deck's outer edge, from the deck top up to 1 above the floor.
                        if (face == 0)
                        {
                            deck0 = new Vector3(sx + tx, ty, sz - 1.1f);
                            deck1 = new Vector3(sx + tx + bw, ty + 0.18f, sz);
                            rail0 = new Vector3(deck0.x, ty + 0.18f, deck0.z);
                            rail1 = new Vector3(deck1.x, ty + 1f, deck0.z + 0.06f);
                        }
                        else if (face == 1)
                        {
                            deck0 = new Vector3(sx + tx, ty, ez);
                            deck1 = new Vector3(sx + tx + bw, ty + 0.18f, ez + 1.1f);
                            rail0 = new Vector3(deck0.x, ty + 0.18f, deck1.z - 0.06f);
                            rail1 = new Vector3(deck1.x, ty + 1f, deck1.z);
                        }
                        else if (face == 2)
                        {
                            deck0 = new Vector3(sx - 1.1f, ty, sz + tx);
                            deck1 = new Vector3(sx, ty + 0.18f, sz + tx + bw);
                            rail0 = new Vector3(deck0.x, ty + 0.18f, deck0.z);
                            rail1 = new Vector3(deck0.x + 0.06f, ty + 1f, deck1.z);
                        }
                        else
                        {
                            deck0 = new Vector3(ex, ty, sz + tx);
                            deck1 = new Vector3(ex + 1.1f, ty + 0.18f, sz + tx + bw);
                            rail0 = new Vector3(deck1.x - 0.06f, ty + 0.18f, deck0.z);
                            rail1 = new Vector3(deck1.x, ty + 1f, deck1.z);
                        }
                        roofM.Box(deck0, deck1, true, true, true);
                        roofStuffBro.Box(rail0, rail1, true, false, true);
                        Vector3 plat = (deck0 + deck1) * 0.5f;
                        // A small box, 0.8 square and 0.62 tall, stands on the middle of the deck.
                        SigWhite.Box(new Vector3(plat.x - 0.4f, ty + 0.18f, plat.z - 0.4f), new Vector3(plat.x + 0.4f, ty + 0.8f, plat.z + 0.4f), true, false, true);
                    }
                    { // a round tank on four legs, somewhere free on the roof
                        float gxs = 0f, gzs = 0f; bool padok = false;
                        // Up to 6 tries are made to find a free 3.2-square pad at least 3 in from
                        // the roof edge. If none is found, there is no tank.
                        for (int tries = 0; tries < 6 && !padok; tries++)
                        {
                            gxs = rf(rx0 + 3f, Mathf.Max(rx0 + 3.1f, rx1 - 3f)); gzs = rf(rz0 + 3f, Mathf.Max(rz0 + 3.1f, rz1 - 3f));
                            padok = !RoofHit(roofUsed, gxs - 1.6f, gzs - 1.6f, gxs + 1.6f, gzs + 1.6f);
                        }
                        if (padok)
                        {
                        roofUsed.Add(new Vector4(gxs - 1.6f, gzs - 1.6f, gxs + 1.6f, gzs + 1.6f));
                        // Four 0.2-thick legs stand at ±1 from the centre, 1.4 tall. The
                        // cylinder body sits on top of them.
                        for (int dx = -1; dx <= 1; dx += 2) for (int dz = -1; dz <= 1; dz += 2)
                                roofStuffBro.Box(new Vector3(gxs + dx * 1f - 0.1f, roofY, gzs + dz * 1f - 0.1f), new Vector3(gxs + dx * 1f + 0.1f, roofY + 1.4f, gzs + dz * 1f + 0.1f), true, false, true);
                        SigWhite.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(gxs, roofY + 1.4f, gzs), Quaternion.identity, new Vector3(1.3f, 2.2f, 1.3f)));
                        roofStuffBro.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(gxs, roofY + 3.6f, gzs), Quaternion.identity, new Vector3(1.4f, 0.3f, 1.4f)));
                        }
                    }
                    // a neon billboard on legs along one roof edge
                    float boardW = rf(8f, 14f), boardH = rf(3f, 5f);
                    bool skySpace = (rx1 - rx0) > boardW + 2f;
                    if (rng.NextDouble() < 0.7 && skySpace)
                    {
                        float sxc = (rx0 + rx1) * 0.5f;
                        bool atMinZ = rng.NextDouble() < 0.5;
                        // The chosen edge is tried first, then the opposite one. If both are
                        // taken, there is no billboard.
                        float boardZ = atMinZ ? rz0 + 1.5f : rz1 - 1.5f;
                        if (RoofHit(roofUsed, sxc - boardW * 0.5f, boardZ - 0.6f, sxc + boardW * 0.5f, boardZ + 0.6f)) { atMinZ = !atMinZ; boardZ = atMinZ ? rz0 + 1.5f : rz1 - 1.5f; }
                        if (!RoofHit(roofUsed, sxc - boardW * 0.5f, boardZ - 0.6f, sxc + boardW * 0.5f, boardZ + 0.6f))
                        {
                            roofUsed.Add(new Vector4(sxc - boardW * 0.5f, boardZ - 0.6f, sxc + boardW * 0.5f, boardZ + 0.6f));
                            // The board runs from 1.5 to 1.5 + boardH above the roof, carried by
                            // two legs at its ends.
                            roofStuffBro.Box(new Vector3(sxc - boardW * 0.5f, roofY + 1.5f, boardZ - 0.15f), new Vector3(sxc + boardW * 0.5f, roofY + 1.5f + boardH, boardZ + 0.15f), true, true, true);
                            roofStuffBro.Box(new Vector3(sxc - boardW * 0.5f, roofY, boardZ - 0.12f), new Vector3(sxc - boardW * 0.5f + 0.25f, roofY + 1.5f, boardZ + 0.12f), true, false, true); // leg
                            roofStuffBro.Box(new Vector3(sxc + boardW * 0.5f - 0.25f, roofY, boardZ - 0.12f), new Vector3(sxc + boardW * 0.5f, roofY + 1.5f, boardZ + 0.12f), true, false, true); // leg
                            // The glowing face goes on the outward side. At the -z edge it spans
                            // boardZ - 0.27 to boardZ - 0.15, and at the +z edge boardZ + 0.15 to
                            // boardZ + 0.27.
                            float faceZ = atMinZ ? boardZ - 0.27f : boardZ + 0.15f;
                            int ni = rng.Next(6);
                            nMesh[ni].Box(new Vector3(sxc - boardW * 0.5f + 0.3f, roofY + 1.8f, faceZ), new Vector3(sxc + boardW * 0.5f - 0.3f, roofY + 1.2f + boardH, faceZ + 0.12f), true, true, true);
                            string kanji = JpWords.Neon[rng.Next(JpWords.Neon.Length)];
                            Vector3 out1 = atMinZ ? new Vector3(0, 0, -1) : new Vector3(0, 0, 1);
                            if (rng.NextDouble() < 0.4)
                                JpText.Put(root.transform, kanji, new Vector3(sxc, roofY + 1.5f + boardH * 0.5f, faceZ + 0.06f) + out1 * 0.12f, out1, Mathf.Min(boardH * 0.6f, (boardW - 1f) / kanji.Length), ni == 3 ? Color.white : new Color(0.05f, 0.05f, 0.1f));
                        }
                    }
                }
                // idx counts buildings, not lots. It drives the mart and landmark rules and the
                // final log.
                idx++;
                BldBro info = new BldBro();
                info.cx = cx;
                info.cz = cz;
                info.y0 = yg;
                info.yaw = yaw;
                info.W = W;
                info.D = D;
                info.floors = floors;
                info.mart = mart;
                info.fh = lh;
                // The template is random from 0 to 9, and a mart always gets 10. The seed and
                // decor draws still happen for marts, which keeps the stream aligned.
                info.tpl = mart ? 10 : rng.Next(10); // the convenience store is always template 10
                info.seed = rng.Next(1, 1000000);
                info.decor = (mart) || (rng.NextDouble() < 0.7);
                info.x0 = sx; info.x1 = ex; info.z0 = sz; info.z1 = ez; info.top = topY;
                Quaternion qw = Quaternion.Euler(0f, yaw, 0f);
                GameObject dfBro = new GameObject("DoorFill");
                dfBro.transform.SetParent(root.transform, false);
                // The filler is centred at DOOR_CX, 0.5 behind the front face and 1.6 above the
                // base. It is scaled on the unit cube to 8 wide, DOOR_H tall and 0.6 deep.
                dfBro.transform.position = new Vector3(cx, 0f, cz) + qw * new Vector3(DOOR_CX, 0f, -D * 0.5f + 0.5f) + Vector3.up * (yg + 1.6f);
                dfBro.transform.rotation = qw;
                dfBro.transform.localScale = new Vector3(DOOR_W, DOOR_H, 0.6f);
                dfBro.AddComponent<MeshFilter>().sharedMesh = CubeMesh;
                var dfMr = dfBro.AddComponent<MeshRenderer>(); dfMr.sharedMaterial = mDoor; dfMr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                info.filler = dfBro;
                // The footprint, grown by 1.6 on every side, and a 5.8-radius circle 2.5 in front
                // of the door go into the shared keep-out lists before KoHit filters the tree
                // spots below.
                koRects.Add(new Vector4(sx - 1.6f, sz - 1.6f, ex + 1.6f, ez + 1.6f));
                Vector3 kd = new Vector3(cx, 0, cz) + qw * new Vector3(DOOR_CX, 0f, -D * 0.5f - 2.5f);
                koCircles.Add(new Vector3(kd.x, kd.z, 5.8f));
                blds.Add(info);
            }

            // Tokyo's blocks get a few short posts along the lot edge, each with a glowing panel
            if (Mode == 1)
            {
                // Two to four posts are placed on each remaining Mode 1 lot.
                int vn = 2 + rng.Next(3);
                for (int k = 0; k < vn; k++)
                {
                    bool isX = rng.NextDouble() < 0.5;
                    bool psd = rng.NextDouble() < 0.5;
                    // A post sits either along a z edge at a random x, 6 units in from the lot
                    // ends, or along an x edge at a random z. Either way it is 1.6 in from the lot
                    // edge.
                    float vx = isX ? rf(x0 + 6f, x1 - 6f) : (psd ? (x0 + 1.6f) : (x1 - 1.6f));
                    float vz = isX ? (psd ? (z0 + 1.6f) : (z1 - 1.6f)) : rf(z0 + 6f, z1 - 6f);
                    Vector3 bp = new Vector3(vx, gameY + 0.14f, vz);
                    // Posts alternate red and white.
                    MeshBro poleM = (k % 2 == 0) ? SigRed : SigWhite;
                    poleM.Box(bp + new Vector3(-0.55f, 0f, -0.4f), bp + new Vector3(0.55f, 1.9f, 0.4f), true, false, true);
                    Vector3 sgn, sgl;
                    if (isX)
                    {
                        // The post is 0.8 deep, so the 0.03 panel goes just past its outer face:
                        // from -0.43 to -0.40 on the near edge, or from 0.40 to 0.43 on the far
                        // one.
                        float zz = psd ? bp.z - 0.43f : (bp.z + 0.4f);
                        sgn = new Vector3(bp.x - 0.4f, bp.y + 0.8f, zz); sgl = new Vector3(bp.x + 0.4f, bp.y + 1.7f, zz + 0.03f);
                    }
                    else
                    {
                        // On x edges the post is 1.1 wide, so the panel sits beyond ±0.55.
                        float xx = psd ? (bp.x - 0.58f) : (bp.x + 0.55f);
                        sgn = new Vector3(xx, bp.y + 0.8f, bp.z - 0.3f); sgl = new Vector3(xx + 0.03f, bp.y + 1.7f, bp.z + 0.3f);
                    }
                    nMesh[rng.Next(6)].Box(sgn, sgl, true, true, true);
                    AddCollider(bp + new Vector3(0f, 0.95f, 0f), new Vector3(1.1f, 1.9f, 0.8f));
                }
            }
            // About 60% of lots add one extra tree spot 1.7 in from a random edge. Parks, lawns and
            // station lots never reach this point.
            if (rng.NextDouble() < 0.6)
            {
                bool isX = rng.NextDouble() < 0.5;
                bool psd = rng.NextDouble() < 0.5;
                Vector3 tp = isX ? new Vector3(rf(x0 + 3f, x1 - 3f), gameY + 0.14f, psd ? z0 + 1.7f : z1 - 1.7f)
                                 : new Vector3((psd ? x0 + 1.7f : x1 - 1.7f), gameY + 0.14f, rf(z0 + 3f, z1 - 3f));
                extraTrees.Add(tp);
            }
        }

        // -------------- CROSSING, STREET, TREES ---------------------
        if (Mode == 1)
        {
            // diagonal stripes over the middle crossroads, both ways
            float RX0 = xs[N / 2], RZ0 = zs[N / 2];
            // The stripes cover 1.2 times half the narrower of the two middle roads. For example,
            // a width of 38 gives -22.8 to 22.8.
            float minSpan = Mathf.Min(gx[N / 2], gz[N / 2]) * 0.5f;
            for (int dir = 0; dir < 2; dir++)
            {
                Vector3 d = dir == 0 ? new Vector3(1f, 0f, 1f).normalized : new Vector3(1f, 0f, -1f).normalized;
                float yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
                float L = -minSpan * 1.2f;
                // Stripes are spaced 1.3 apart along each diagonal, each 3.6 long and 0.6 wide
                // and turned to the diagonal's yaw. With minSpan = 19, that is 36 stripes per
                // direction.
                while (L <= minSpan * 1.2f) { MarkStr.OBox(new Vector3(RX0, gameY + 0.065f, RZ0) + d * L, yaw, new Vector3(3.6f, 0.03f, 0.6f), true, false, false); L += 1.3f; }
            }
            // The pixel light count is raised to at least 16 and never lowered.
            QualitySettings.pixelLightCount = Mathf.Max(QualitySettings.pixelLightCount, 16);
            // CookRail runs only when every stationCols entry produced a pad, so repeated columns
            // for small N skip it.
            if (stations.Count == stationCols.Length) { CookRail(gameY, stations, px0, px1); }
            CookJpExtras(gameY, rng, shopCands, px0, px1, pz0, pz1, xs, zs, stations, railRow);
        }
        // CookStreet writes into the roof-stuff, trunk and stripe batches, so it must run before
        // those batches are spawned below.
        CookStreet(gameY, startX, startZ, tw, td, xs, zs, gx, gz, px0, px1, pz0, pz1, roofStuffBro, treeTrunkBro, MarkStr);
        // Trees come first, then extra tree spots, then edge spots. When two spots are close, the
        // earlier one wins.
        List<Vector3> spots = new List<Vector3>(); spots.AddRange(trees); spots.AddRange(extraTrees);
        // A separate seed means the edge spots do not shift when the building draws change.
        System.Random pr2 = new System.Random(4242);
        for (int i = 0; i < N; i++) for (int j = 0; j < N; j++) for (int d = 0; d < 4; d++)
            {
                // Edges 0 and 1 use the lot's x length, and edges 2 and 3 its z length.
                float len = d < 2 ? px1[i] - px0[i] : pz1[j] - pz0[j];
                // Spots start 12 plus 0 to 8 in, step 26 to 36, and stop before 12 from the
                // far end. About 85% are kept.
                for (float mr = 12f + (float)pr2.NextDouble() * 8f; mr < len - 12f; mr += 26f + (float)pr2.NextDouble() * 10f)
                    if (pr2.NextDouble() < 0.85) spots.Add(EdgePt(px0[i], px1[i], pz0[j], pz1[j], d, mr, 1.8f, gameY + 0.14f));
            }
        // The stair openings join koRects with a 2.5 margin, so no tree grows on or beside a
        // stair opening.
        for (int k = 0; k < stairHoles.Count; k++) koRects.Add(new Vector4(stairHoles[k].x - 2.5f, stairHoles[k].y - 2.5f, stairHoles[k].z + 2.5f, stairHoles[k].w + 2.5f));
        List<Vector3> spots2 = new List<Vector3>();
        for (int i = 0; i < spots.Count; i++)
        {
            Vector3 p = spots[i];
            if (KoHit(p.x, p.z)) { continue; }
            bool near = false;
            // A spot is dropped when it lies within sqrt(20), about 4.47, of one already kept.
            // This compares each spot with every kept one.
            for (int j = 0; j < spots2.Count && !near; j++) { float dx = p.x - spots2[j].x, dz = p.z - spots2[j].z; near = dx * dx + dz * dz < 20f; }
            if (!near) spots2.Add(p);
        }
        spots = spots2;
        // The surviving spots become 1.3-radius keep-out circles before the trim to TREE_MAX
        // below.
        for (int i = 0; i < spots.Count; i++) koCircles.Add(new Vector3(spots[i].x, spots[i].z, 1.3f));
        // Only the first TREE_MAX spots are kept, in the order they were listed.
        if (spots.Count > TREE_MAX) { spots.RemoveRange(TREE_MAX, spots.Count - TREE_MAX); }

        // at most TREE_MAX trees, batched into 8 strips along x
        Mesh foliageF = ShapeBro.Flat(ShapeBro.Lathe(new ProfileBro().Corner(0f, 0f).Corner(1f, 0f).Corner(0f, 1f), 7));   // cone for the conifer
        Mesh foliageL = ShapeBro.Flat(ShapeBro.Lathe(new ProfileBro().Arc(0f, 0f, 1f, -90f, 90f, 3), 7));  // low rounded mound for the round-topped one
        Mesh TrunkM = ShapeBro.Cylinder(6);  // thinner column for the trunks
        // Each of the 8 strips has one trunk batch and three leaf batches, one per foliage
        // material.
        MeshBro[] treeTrunkM = new MeshBro[8], treeLeafM1 = new MeshBro[8], treeLeafM2 = new MeshBro[8], treeLeafM3 = new MeshBro[8];
        for (int tt = 0; tt < 8; tt++) { treeTrunkM[tt] = new MeshBro(1f, 1f); treeLeafM1[tt] = new MeshBro(1f, 1f); treeLeafM2[tt] = new MeshBro(1f, 1f); treeLeafM3[tt] = new MeshBro(1f, 1f); }
        GameObject treeColsBro = new GameObject("TreeCols");
        treeColsBro.transform.SetParent(root.transform, false);
        System.Random trng = new System.Random(777); // separate stream so adding trees doesn't move the buildings
        for (int i = 0; i < spots.Count; i++)
        {
            Vector3 p = spots[i];
            // The strip comes from x across the full width. For example, tw = 800 and p.x - startX
            // = 250 give 2.5, which is strip 2. Out-of-range values clamp to 0 or 7.
            int strip = Mathf.Clamp(Mathf.FloorToInt((p.x - startX) / tw * 8f), 0, 7);
            // Tree scale ranges from 0.85 to 1.35, and every size below is multiplied by it.
            float s = 0.85f + (float)trng.NextDouble() * 0.5f;
            Quaternion yaw = Quaternion.Euler(0f, (float)trng.NextDouble() * 360f, 0f);
            if (trng.NextDouble() < 0.5)
            {
                // the straight conifer: a thin trunk with four stacked cones
                treeTrunkM[strip].AddMesh(TrunkM, Matrix4x4.TRS(p, yaw, new Vector3(0.2f * s, 2.4f * s, 0.2f * s)));
                // The four cones narrow going up. Each is placed at its height times s.
                float[] coneY = new float[] { 1.9f, 3.1f, 4.2f, 5.2f };
                float[] coneW = new float[] { 2f, 1.6f, 1.2f, 0.85f };
                float[] coneH = new float[] { 1.9f, 1.7f, 1.5f, 1.6f };
                for (int e = 0; e < 4; e++) treeLeafM3[strip].AddMesh(foliageF, Matrix4x4.TRS(p + Vector3.up * (coneY[e] * s), yaw, new Vector3(coneW[e] * s, coneH[e] * s, coneW[e] * s)));
            }
            else
            {
                // the round one on a lean, with a bent trunk and two branches
                float lean = 6f + (float)trng.NextDouble() * 6f;
                Quaternion qw = yaw * Quaternion.Euler(0f, 0f, lean);
                Quaternion qs = yaw * Quaternion.Euler(0f, 0f, -lean * 1.6f);
                // t1 lies 2.4 × s along the leaned axis, matching the lower trunk's length, so the
                // upper trunk starts where the lower one ends.
                Vector3 t1 = p + qw * new Vector3(0f, 2.4f * s, 0f);
                Vector3 t2 = t1 + qs * new Vector3(0f, 1.8f * s, 0f);
                treeTrunkM[strip].AddMesh(TrunkM, Matrix4x4.TRS(p, qw, new Vector3(0.3f * s, 2.4f * s, 0.3f * s)));
                treeTrunkM[strip].AddMesh(TrunkM, Matrix4x4.TRS(t1, qs, new Vector3(0.24f * s, 1.8f * s, 0.24f * s)));
                treeTrunkM[strip].AddMesh(TrunkM, Matrix4x4.TRS(p + qw * new Vector3(0f, 1.6f * s, 0f), yaw * Quaternion.Euler(0f, 0f, -55f), new Vector3(0.1f * s, 1.3f * s, 0.1f * s)));
                treeTrunkM[strip].AddMesh(TrunkM, Matrix4x4.TRS(p + qw * new Vector3(0f, 2.0f * s, 0f), yaw * Quaternion.Euler(0f, 90f, 50f), new Vector3(0.09f * s, 1.1f * s, 0.09f * s)));
                // About 30% of round trees use the lighter leaf batch.
                MeshBro fm = trng.NextDouble() < 0.3 ? treeLeafM2[strip] : treeLeafM1[strip];
                // The crown is centred 1.5 × s above the end of the upper trunk, with three
                // smaller mounds around and above it.
                Vector3 topc = t2 + Vector3.up * (1.5f * s);
                fm.AddMesh(foliageL, Matrix4x4.TRS(topc, yaw, new Vector3(2.5f * s, 1.9f * s, 2.5f * s)));
                fm.AddMesh(foliageL, Matrix4x4.TRS(topc + yaw * new Vector3(1.5f * s, -0.3f * s, 0.4f * s), yaw, new Vector3(1.7f * s, 1.4f * s, 1.7f * s)));
                fm.AddMesh(foliageL, Matrix4x4.TRS(topc + yaw * new Vector3(-1.4f * s, -0.2f * s, -0.5f * s), yaw, new Vector3(1.6f * s, 1.3f * s, 1.6f * s)));
                fm.AddMesh(foliageL, Matrix4x4.TRS(topc + yaw * new Vector3(0.2f * s, 1.0f * s, 0.2f * s), yaw, new Vector3(1.6f * s, 1.3f * s, 1.6f * s)));
            }
            // a bush or two at the foot of some trees
            if (trng.NextDouble() < 0.45)
            {
                int bushes = 1 + trng.Next(2);
                for (int b = 0; b < bushes; b++)
                {
                    // Bushes are offset within ±1.6 in the tree's turned frame and stay on
                    // the ground.
                    Vector3 b2 = yaw * new Vector3((float)(trng.NextDouble() - 0.5) * 3.2f, 0f, (float)(trng.NextDouble() - 0.5) * 3.2f);
                    float bs = 0.7f + (float)trng.NextDouble() * 0.5f;
                    MeshBro fm2 = trng.NextDouble() < 0.5 ? treeLeafM2[strip] : treeLeafM1[strip];
                    fm2.AddMesh(foliageL, Matrix4x4.TRS(p + b2 + Vector3.up * (0.35f * bs), yaw, new Vector3(1.1f * bs, 0.8f * bs, 1.1f * bs)));
                }
            }
            // The box is centred 2 up, so it spans from the ground to 4.
            AddBox(treeColsBro, p + Vector3.up * 2f, new Vector3(0.7f, 4f, 0.7f)); // one collider around the trunk, good enough
        }
        // These three meshes are used only for the trees and are not in the meshes list, so they
        // are destroyed once every tree has been added.
        GameObject.DestroyImmediate(foliageF);
        GameObject.DestroyImmediate(foliageL);
        GameObject.DestroyImmediate(TrunkM);

        // -------------- ONE MESH + ONE MATERIAL BATCH PER TINT ---------
        Material lfG = MatsGoBrr.Make(Color.white, 0.0f, 0.05f, MatsGoBrr.Grad(new Color(0.15f, 0.25f, 0.12f), new Color(0.4f, 0.54f, 0.22f)), false);
        Material lfY = MatsGoBrr.Make(Color.white, 0.0f, 0.05f, MatsGoBrr.Grad(new Color(0.36f, 0.52f, 0.14f), new Color(0.74f, 0.88f, 0.32f)), false);
        Material lfR = MatsGoBrr.Make(Color.white, 0.0f, 0.05f, MatsGoBrr.Grad(new Color(0.12f, 0.4f, 0.1f), new Color(0.46f, 0.86f, 0.2f)), false);
        Material trunkR = MatsGoBrr.Make(Color.white, 0.0f, 0.05f, MatsGoBrr.Grad(new Color(0.26f, 0.17f, 0.12f), new Color(0.52f, 0.34f, 0.24f)), false);
        // Each strip spawns four objects, so the trees become 32 objects however many there are.
        for (int k = 0; k < 8; k++)
        {
            Spawn("TreeTrunks" + k, treeTrunkM[k], trunkR, true);
            Spawn("TreeLeafD" + k, treeLeafM1[k], lfG, true);
            Spawn("TreeLeafL" + k, treeLeafM2[k], lfY, true);
            Spawn("TreeLeafP" + k, treeLeafM3[k], lfR, true);
        }
        // Every batch becomes one object with one material here, so every shape must be added
        // before this point.
        Spawn("Ground", ground, gndMat, false);
        Spawn("Roads", roadBro, roadMat, false);
        Spawn("Marks", MarkStr, markMat, false);
        Spawn("Walks", walk, walkMat, true);
        Spawn("Lawns", lawn, lawnMat, false);
        for (int t = 0; t < 4; t++) Spawn("Walls" + t, shellBro[t], wallMat[t], true);
        Spawn("RoofsBlue", roofBro, blueRoof, true);
        Spawn("RoofsGrey", roofBro2, greyRoof, true);
        Spawn("RoofStuff", roofStuffBro, darkRoof, true);
        Spawn("Trunks", treeTrunkBro, trunkMat, true);
        Spawn("Leaves", treeLeafBro, leafMat, true);
        Spawn("SignRed", SigRed, red, false);
        Spawn("SignWhite", SigWhite, white, false);
        for (int q = 0; q < 6; q++) Spawn("Neon" + q, nMesh[q], nMat[q], false);
        for (int q = 0; q < 3; q++) Spawn("Awn" + q, Awning[q], Awmat[q], true);

        // CookCars continues the main rng after every building draw, so its placement depends on
        // the whole city.
        CookCars(rng, rf, gameY, startX, startZ, tw, td, xs, zs, gx, gz);
        // hands the finished buildings to the interior handler
        InsideBro inside = root.AddComponent<InsideBro>();
        // InsideBro receives the same blds list that was filled above.
        inside.List = blds;

        // Lay runs after all children exist, so it sees the complete town under root.
        Lay(root);
        // Mode 1 gets a dark night palette with shorter distances than the day preset, plus a
        // DarkModeBro on root.
        if (Mode == 1) { SkyBro.Apply(new Color(0.07f, 0.06f, 0.14f), 250f, 2600f, new Color(0.34f, 0.37f, 0.52f), new Color(0.03f, 0.03f, 0.09f)); root.AddComponent<DarkModeBro>(); }
        else SkyBro.Apply(new Color(0.8f, 0.88f, 0.94f), 500f, 5500f, new Color(0.62f, 0.68f, 0.76f), new Color(0.45f, 0.72f, 0.95f));
        // HideBro.Hide runs only once the town is complete. It is given the root along with the
        // scene.
        HideBro.Hide(scene, root);
        RunnerBro rb = root.AddComponent<RunnerBro>(); rb.Target = scene; rb.Skip = root;
        root.AddComponent<TickTockBro>();
        ZoomOutBro ze = root.AddComponent<ZoomOutBro>();
        ze.Far = 9000f; ze.NearClip = 0.6f; ze.LimitScale = 200f;
        root.AddComponent<FreeCamBro>();
        // Each half-extent is the larger distance from the origin to either edge. For example,
        // startX = -420 and tw = 800 give max(420, 380) = 420. These differ in Mode 1, where the
        // grid is off-centre.
        ze.MapHalfX = Mathf.Max(-startX, startX + tw);
        ze.MapHalfZ = Mathf.Max(-startZ, startZ + td);
        root.AddComponent<YallComeHere>();

        // The building count is idx, and the tree count is the trimmed spot count.
        PlsWorkBro.Log.LogInfo("OOOHHHH city cooked: buildings=" + idx + " trees=" + spots.Count + " size=" + tw + "x" + td + " groundFound=" + groundBro.found);
    }

}
