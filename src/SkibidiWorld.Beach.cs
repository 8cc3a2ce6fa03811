/*
 * Generates the beach arena into a scene from a fixed random seed, so every run builds the same
 * layout. The main method makes the textures and materials, then pushes geometry into one mesh
 * builder per material group. It also hangs box colliders under a shared parent. Every placed prop
 * records its footprint in a shared list, so later props picked through PickBox keep clear of
 * earlier ones. Each builder becomes one spawned object at the end, and FinishWorld closes the
 * build. RiverStrip is a standalone helper that turns a polyline into a flat ribbon on a builder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = System.Random;

public static partial class SkibidiWorld
{
    /// <summary>
    /// Builds the whole arena in one pass. Every prop first adds geometry to a builder, and only
    /// the Spawn calls near the end turn the builders into scene objects. Any builder filled after
    /// those calls would never be spawned.
    /// </summary>
    static void CookBeachForReal(Scene scene)
    {
        // The returned c is the ground height. Every vertical coordinate below is an offset from
        // it.
        var c = InitWorld(scene, "BeachWorld", 5, 12);
        // The fixed seed makes the rng sequence, and so the prop layout, the same on every run.
        // Inserting or removing any rng or rnd call shifts every later placement.
        Random rng = new Random(2468);
        // Maps the next double in [0,1) to [a,b). For example, rnd(2.5f, 5f) with a draw of 0.4
        // gives 3.5.
        Func<float, float, float> rnd = (a, b) => a + (float)rng.NextDouble() * (b - a);

        // A triangle profile lathed with 7 segments gives a low-poly cone. It is registered in
        // meshes like the other generated meshes here.
        var palBlade = ShapeBro.Flat(ShapeBro.Lathe(new ProfileBro().Corner(0f, 0f).Corner(1f, 0f).Corner(0f, 1f), 7));
        meshes.Add(palBlade);
        // The same cone with 8 segments. It serves as hut roofs, umbrella canopies and sand-castle
        // spires.
        var roofCone = ShapeBro.Flat(ShapeBro.Lathe(new ProfileBro().Corner(0f, 0f).Corner(1f, 0f).Corner(0f, 1f), 8));
        meshes.Add(roofCone);
        var mound = MakeMound();
        meshes.Add(mound);

        var colGO = new GameObject("BeachCols");
        // Parent of every box collider added below, so the colliders stay separate from the visual
        // meshes.
        colGO.transform.SetParent(root.transform, false);

        // ground
        var sand = MatsGoBrr.Tex(64, 64, (x, y) =>
        {
            // n is per-pixel noise. m samples the hash at one third resolution, which gives
            // coarser blotches. The two are combined into the sand brightness.
            float n = MatsGoBrr.Hash(x, y), m = MatsGoBrr.Hash(x / 3 + 7, y / 3 + 5);
            // Pixels where n exceeds 0.97 get a +0.06 bright speck. Otherwise brightness falls as
            // the noise rises, from 0.93 down to about 0.82.
            float l = 0.93f - 0.06f * n - 0.05f * m + (n > .97f ? 0.06f : 0f);
            return new Color(l, l * 0.9f, l * 0.7f);
        });
        var water = MatsGoBrr.Tex(64, 64, (x, y) =>
        {
            // 64 × 0.3927 ≈ 25.1 ≈ 8π, so the ripple makes four whole periods across the texture
            // and wraps seamlessly. The inner sine on y bends the bands.
            float caustic = 0.5f + 0.5f * Mathf.Sin(x * 0.3927f + Mathf.Sin(y * 0.19635f) * 1.5f);
            float l = 0.78f + 0.22f * caustic;
            return new Color(0.16f * l + 0.10f * caustic, 0.52f * l + 0.12f * caustic, 0.78f * l + 0.08f * caustic);
        });
        var plank = MatsGoBrr.Tex(16, 16, (x, y) =>
        {
            float l = 0.8f + 0.2f * MatsGoBrr.Hash(x / 2, 3);
            // Every 8th row is darkened to 70%, which draws the seam between two planks.
            if (y % 8 == 0) l *= 0.7f;
            return new Color(0.66f * l, 0.46f * l, 0.28f * l);
        });
        var rockTex = MatsGoBrr.Tex(32, 32, (x, y) =>
        {
            // Coarse 2×2 hash blocks plus fine per-pixel hash give a mottled grey-white, between
            // 0.5 and 0.87.
            float r = 0.5f + 0.25f * MatsGoBrr.Hash(x / 2, y / 2) + 0.12f * MatsGoBrr.Hash(x, y);
            return new Color(r, r * 0.97f, r * 0.92f);
        });
        var thatch = MatsGoBrr.Tex(24, 4, (x, y) =>
        {
            float l = 0.75f + 0.25f * MatsGoBrr.Hash(x, 1);
            return new Color(0.80f * l, 0.65f * l, 0.30f * l);
        });
        var stripeTex = MatsGoBrr.Tex(12, 2, (x, y) =>
        {
            var cs = new Color[] { new Color(1f, .25f, .25f), Color.white, new Color(.2f, .5f, 1f), Color.white, new Color(1f, .85f, .2f), Color.white };
            // x/2 gives each colour a 2-pixel band. The six entries cover the 12-pixel width
            // exactly once.
            return cs[(x / 2) % 6];
        });
        // Point filtering keeps the stripe edges hard instead of blending the colours.
        stripeTex.filterMode = FilterMode.Point;

        var gSand = Mt(Color.white, 0.05f, sand);
        var gWet = Mt(Color.white, 0.25f, MatsGoBrr.Grad(new Color(.58f, .48f, .36f), new Color(.93f, .84f, .65f)));
        var gLag = Mt(Color.white, 0.85f, MatsGoBrr.Grad(new Color(.10f, .50f, .72f), new Color(.42f, .90f, .86f)));
        var gSea = Mt(Color.white, 0.85f, water);
        var gFoam = Mt(new Color(.96f, .99f, 1f), 0.6f, null);
        var gBoard = Mt(Color.white, 0.1f, plank);
        var gRock = Mt(Color.white, 0.12f, rockTex);
        var gThatch = Mt(Color.white, 0.05f, thatch);
        var gTrunk = Mt(Color.white, 0.05f, MatsGoBrr.Grad(new Color(.40f, .27f, .16f), new Color(.62f, .45f, .28f)));
        var gLeaf = Mt(Color.white, 0.2f, MatsGoBrr.Grad(new Color(.10f, .42f, .14f), new Color(.48f, .80f, .28f)));
        var gNut = Mt(new Color(.36f, .24f, .14f), 0.3f, null);
        var gWhite = Mt(new Color(.96f, .96f, .94f), 0.3f, MatsGoBrr.Noise(16, .06f));
        var gRed = Mt(new Color(.88f, .18f, .16f), 0.3f, MatsGoBrr.Noise(16, .06f));
        var gStripe = Mt(Color.white, 0.7f, stripeTex);
        var gGlow = Mt(new Color(1f, 1f, 1f), 0f, null);
        var gIsle = Mt(new Color(.30f, .62f, .28f), 0.1f, MatsGoBrr.Noise(16, .12f));
        // Reuses the sand texture for the distant islands' lower body.
        var gIsleBody = Mt(Color.white, 0.05f, sand);

        // umbrella colours
        var umbCol = new[] { new Color(.95f, .22f, .22f), new Color(1f, .82f, .18f), new Color(.18f, .55f, .95f), new Color(1f, .52f, .18f) };
        var gUmbrella = new Material[4];
        var gMatt = new Material[4];
        var gBoardCol = new Material[4];
        var umb = new MeshBro[4];
        var mat = new MeshBro[4];
        var boardCol = new MeshBro[4];
        for (int i = 0; i < 4; i++)
        {
            // ii copies the loop index. The lambdas then capture a per-iteration value instead of
            // the shared loop variable.
            int ii = i;
            // Even columns take the umbrella colour and odd columns white, giving four stripes of
            // each across 8 pixels.
            var stripe2 = MatsGoBrr.Tex(8, 2, (x, y) => (x % 2 == 0 ? umbCol[ii] : Color.white));
            stripe2.filterMode = FilterMode.Point;
            gUmbrella[i] = Mt(Color.white, 0.2f, stripe2);
            // Alternates 4-row bands of the colour and off-white, giving two bands of each over 16
            // rows.
            var mattTex = MatsGoBrr.Tex(16, 16, (x, y) => (y / 4 % 2 == 0 ? umbCol[ii] : new Color(.97f, .97f, .95f)));
            gMatt[i] = Mt(Color.white, 0.1f, mattTex);
            gBoardCol[i] = Mt(umbCol[i], 0.6f, null);
            umb[i] = new MeshBro(1f, 1f);
            mat[i] = new MeshBro(.5f, .5f);
            boardCol[i] = new MeshBro(1f, 1f);
        }

        var sSand = new MeshBro(.13f, .13f);
        var sUnder = new MeshBro(.03f, .03f);
        var sWalk = new MeshBro(.5f, .5f);
        var sTrunk = new MeshBro(1f, 1f);
        var sLeaf = new MeshBro(1f, 1f);
        var sNut = new MeshBro(1f, 1f);
        var sRock = new MeshBro(1f, 1f);
        var sPole = new MeshBro(1f, 1f);
        var sFrame = new MeshBro(1f, 1f);
        var sThatch = new MeshBro(1f, 1f);
        var sHutWood = new MeshBro(.5f, .5f);
        var sTowerW = new MeshBro(1f, 1f);
        var sTowerR = new MeshBro(1f, 1f);
        var sCastle = new MeshBro(.2f, .2f);
        var sStripe = new MeshBro(1f, 1f);
        var sBall = new MeshBro(1f, 1f);
        var sLogs = new MeshBro(1f, 1f);
        var sBoat = new MeshBro(.5f, .5f);
        var sIsle = new MeshBro(1f, 1f);
        var sHill = new MeshBro(1f, 1f);

        #region ISLAND + WET ZONE + LAGOON + FOAM
        // rE is 184², the squared island radius used by the strip loop below.
        const float sandTop = 0f, rE = 33856f;
        for (float x = -184f; x < 184f; x += 4f)
        {
            // a takes whichever strip edge is farther from the centre, so the strip's half-length
            // z stays inside the circle. For the strip x=0..4, a=4 and z=√(33856−16)≈183.96. For
            // the strip −184..−180, a=184 and z=0, so it is skipped.
            float a = Mathf.Max(Mathf.Abs(x), Mathf.Abs(x + 4f));
            float z = Mathf.Sqrt(Mathf.Max(0f, rE - a * a));
            if (z > 1f) sSand.Plane(c + sandTop - 0.03f, -z, x, z, x + 4f, true);
        }

        // Radius and height pairs run outward. The shore drops from 0 at radius 174–184 to −3.2 at
        // 234, so the sand disc meets a sloping wet band.
        var wet = ProfMesh(new float[] { 234f, -3.2f, 220f, -2.2f, 212f, -1.5f, 202f, -0.7f, 194f, -0.2f, 184f, 0f, 174f, 0f }, 40);
        SpawnM("BeachWet", wet, gWet, false, new Vector3(0f, c, 0f));
        var lag = ProfMesh(new float[] { 320f, -1.4f, 260f, -1.4f, 208f, -1.4f }, 40);
        SpawnM("BeachLagoon", lag, gLag, false, new Vector3(0f, c, 0f));
        // At −1.36 the foam sits just above the lagoon's −1.4. It draws on top of the lagoon
        // without z-fighting.
        var fm = ProfMesh(new float[] { 217f, -1.36f, 210f, -1.36f }, 40);
        SpawnM("BeachFoam", fm, gFoam, false, new Vector3(0f, c, 0f));

        // One huge plane below the lagoon level fills the horizon in every direction.
        sUnder.Plane(c - 1.55f, -30000f, -30000f, 30000f, 30000f, true);
        var sea = Spawn("BeachSea", sUnder, gSea, false);
        // Animates gSea, shared by the whole sea plane, at a slow diagonal drift.
        var seaAnim = sea.AddComponent<SlideTexBro>();
        seaAnim.M = gSea;
        seaAnim.Speed = new Vector2(0.004f, 0.0025f);
        #endregion

        #region GROUND + RING WALLS + BOARDWALKS
        var gnd = new GameObject("BeachGround");
        gnd.transform.SetParent(root.transform, false);
        // The 2-high box is centred at c−1, so its top face lies exactly at ground height c.
        gnd.transform.position = new Vector3(0f, c - 1f, 0f);
        AddBox(gnd, Vector3.zero, new Vector3(390f, 2f, 390f));

        RingWalls(c, 191f, 48, 40f);

        // Planks are 1.15 wide on a 1.3 pitch, leaving 0.15 gaps. Together they form a 5.2-wide
        // walk along the x axis.
        for (float x = -174f; x < 174f; x += 1.3f)
            sWalk.Box(new Vector3(x, c + .02f, -2.6f), new Vector3(x + 1.15f, c + .05f, 2.6f), true, false, true);
        // Runs start at z=2.6, the edge of the x walk, so they never overlap it. For s=−1, z0 =
        // −z−1.15 mirrors each plank into [−z−1.15, −z].
        for (float z = 2.6f; z < 174f; z += 1.3f)
            for (int s = -1; s <= 1; s += 2) { float z0 = s > 0 ? z : -z - 1.15f; sWalk.Box(new Vector3(-2.6f, c + .02f, z0), new Vector3(2.6f, c + .05f, z0 + 1.15f), true, false, true); }
        #endregion

        // Each entry holds x, z and the clearance radius of a placed prop. PickBox consults it,
        // and the ring palms are pre-registered in it.
        var placed = new List<Vector4>();
        // Accepts a point only if a prop of radius rr at that point stays within radius 180. For
        // example, rr=10 allows distances up to 170.
        Func<float, float, float, bool> ok = (px, pz, rr) => px * px + pz * pz < (180f - rr) * (180f - rr);
        #region COCONUT PALMS (A RING + SCATTERED)
        // 18 in a ring
        for (int i = 0; i < 18; i++)
        {
            // Eighteen evenly spaced angles with ±0.12 rad jitter, on a radius of 175–181, put the
            // palms just inside the ring walls.
            float t = i / 18f * 6.2832f + rnd(-.12f, .12f), rr = 178f + rnd(-3f, 3f);
            float px = Mathf.Cos(t) * rr, pz = Mathf.Sin(t) * rr;
            placed.Add(new Vector4(px, pz, 4f, 0f));
            float trH = rnd(8f, 12f);
            PalmInto(sTrunk, sLeaf, sNut, palBlade, new Vector3(px, c, pz), trH, t, rnd(2.5f, 5f), rnd(5f, 6.5f), rng);
            // The collider spans the trunk from the ground to trunk height, centred at half
            // height.
            AddBox(colGO, new Vector3(px, c + trH * .5f, pz), new Vector3(.9f, trH, .9f));
        }
        // 30 scattered
        for (int i = 0; i < 30; i++)
        {
            // When no site is found the palm is skipped, so fewer than 30 may appear. The same
            // applies to every PickBox loop below.
            if (!PickBox(rng, placed, 190f, 55f, 4f, ok, out var px, out var pz)) continue;
            float trH = rnd(7f, 12f);
            PalmInto(sTrunk, sLeaf, sNut, palBlade, new Vector3(px, c, pz), trH, rnd(0f, 6.28f), rnd(1.5f, 4.5f), rnd(4.8f, 6.5f), rng);
            AddBox(colGO, new Vector3(px, c + trH * .5f, pz), new Vector3(.9f, trH, .9f));
        }
        #endregion

        #region BEACH HUTS (4)
        for (int i = 0; i < 4; i++)
        {
            if (!PickBox(rng, placed, 190f, 70f, 10f, ok, out var px, out var pz)) continue;
            float f = rnd(0f, 360f);
            var rot = Quaternion.Euler(0, f, 0);
            var p0 = new Vector3(px, c, pz);
            // A 7.5-square floor, rotated with the hut, lies just above the sand.
            sWalk.OBox(p0 + new Vector3(0, .04f, 0), f, new Vector3(7.5f, 0.08f, 7.5f), true, false, false);
            for (int a = -1; a <= 1; a += 2) for (int b2 = -1; b2 <= 1; b2 += 2)
            {
                // The four corner posts sit at (±3.4, ±3.4) in hut space. Each post gets its own
                // collider, so the space between posts stays walkable.
                var p = p0 + rot * new Vector3(a * 3.4f, 0f, b2 * 3.4f);
                Seg(sHutWood, p, p + Vector3.up * 3.4f, .22f);
                AddBox(colGO, p + Vector3.up * 1.7f, new Vector3(.5f, 3.4f, .5f));
            }
            // The cone is scaled to a wide 6.4 × 2.8 roof with its base just below the post tops
            // at 3.4.
            sThatch.AddMesh(roofCone, Matrix4x4.TRS(p0 + new Vector3(0, 3.3f, 0), Quaternion.Euler(0f, f, 0f), new Vector3(6.4f, 2.8f, 6.4f)));
            RotBox(sHutWood, p0 + rot * new Vector3(0f, .55f, 2.6f), rot, new Vector3(5.2f, 1.1f, .9f), true);
            for (int j = -1; j <= 1; j++) sHutWood.AddMesh(CylMesh, Matrix4x4.TRS(p0 + rot * new Vector3(j * 1.5f, 0f, 3.6f), Quaternion.identity, new Vector3(.35f, .7f, .35f)));
        }
        #endregion

        #region LIFEGUARD TOWERS ON STILTS + STAIRS
        for (int i = 0; i < 2; i++)
        {
            if (!PickBox(rng, placed, 190f, 80f, 8f, ok, out var px, out var pz)) continue;
            float f = rnd(0f, 360f);
            var rot = Quaternion.Euler(0, f, 0);
            var p0 = new Vector3(px, c, pz);
            for (int a = -1; a <= 1; a += 2) for (int b2 = -1; b2 <= 1; b2 += 2)
            {
                var p = p0 + rot * new Vector3(a * 1.3f, 0f, b2 * 1.3f);
                Seg(sHutWood, p, p + Vector3.up * 3.3f, .14f);
                AddBox(colGO, p + Vector3.up * 1.65f, new Vector3(.35f, 3.3f, .35f));
            }
            RotBox(sHutWood, p0 + new Vector3(0, 3.35f, 0), rot, new Vector3(3.6f, .25f, 3.6f), true);
            RotBox(sTowerW, p0 + new Vector3(0, 4.6f, 0), rot, new Vector3(2.6f, 2.2f, 2.6f), true);
            RotBox(sTowerR, p0 + new Vector3(0, 5.9f, 0), rot, new Vector3(3.6f, .3f, 3.6f), false);
            // The band is 2.66 wide against the cabin's 2.6, so it shows just outside the white
            // walls.
            RotBox(sTowerR, p0 + new Vector3(0, 4.3f, 0), rot, new Vector3(2.66f, .4f, 2.66f), false);
            // Six steps each rise 0.55 and step 0.06 farther out, forming a stair up the tower
            // face.
            for (int s = 0; s < 6; s++) RotBox(sHutWood, p0 + rot * new Vector3(0f, .5f + s * .55f, 1.9f + s * .06f), rot, new Vector3(1f, .07f, .12f), false);
        }
        #endregion

        #region BEACH CHAIRS (18)
        for (int i = 0; i < 18; i++)
        {
            if (!PickBox(rng, placed, 190f, 45f, 7f, ok, out var px, out var pz)) continue;
            // Cycles the four palettes, so umbrellas, mattresses and towels are shared across four
            // spawned objects.
            int col = i % 4;
            var p0 = new Vector3(px, c, pz);
            var top = p0 + new Vector3(rnd(-.5f, .5f), 3.8f, 0f);
            Seg(sPole, p0, top, .09f);
            sPole.AddMesh(SphMesh, Matrix4x4.TRS(top + new Vector3(0, .9f, 0), Quaternion.identity, Vector3.one * 0.14f));
            AddBox(colGO, new Vector3(px, c + 1.9f, pz), new Vector3(.4f, 3.8f, .4f));
            // The canopy is centred 0.9 below top and scaled 1.8 high. The knob at top+0.9
            // therefore sits at its peak.
            umb[col].AddMesh(roofCone, Matrix4x4.TRS(top - new Vector3(0, .9f, 0), Quaternion.Euler(0f, rnd(0f, 45f), 0f), new Vector3(2.7f, 1.8f, 2.7f)));
            // Odd-numbered umbrellas are turned 180° so their loungers face the other way.
            float f = rnd(-35f, 35f) + (i % 2 == 0 ? 0f : 180f);
            var rot = Quaternion.Euler(0, f, 0);
            for (int s = -1; s <= 1; s += 2)
            {
                var op = p0 + rot * new Vector3(s * 1.5f, 0f, .2f);
                // The left lounger takes the umbrella's colour and the right one the next palette
                // entry, mod 4.
                Lounger(sFrame, mat[(col + (s > 0 ? 1 : 0)) % 4], op, f);
            }
            // a towel in front of the loungers
            mat[(col + 2) % 4].OBox(p0 + rot * new Vector3(0f, .02f, 2.6f), f + rnd(-15f, 15f), new Vector3(1f, 0.03f, 1.8f), true, false, true);
        }
        #endregion

        #region ROCK CLUSTERS ON THE SAND (26)
        for (int i = 0; i < 26; i++)
        {
            if (!PickBox(rng, placed, 190f, 40f, 4f, ok, out var px, out var pz)) continue;
            // Next's upper bound is exclusive, so each cluster has 2 to 4 rocks.
            int n = rng.Next(2, 5);
            for (int k = 0; k < n; k++)
            {
                var o = new Vector3(rnd(-2f, 2f), 0f, rnd(-2f, 2f));
                float r = rnd(.8f, 2.8f);
                var p = new Vector3(px, c, pz) + o;
                // Each rock is a squashed, tilted sphere lifted by 0.15 r, so it sits partly
                // buried.
                sRock.AddMesh(SphMesh, Matrix4x4.TRS(p + Vector3.up * (r * .15f), Quaternion.Euler(rnd(-12f, 12f), rnd(0f, 360f), rnd(-12f, 12f)), new Vector3(r * rnd(.9f, 1.4f), r * rnd(.5f, .8f), r * rnd(.9f, 1.3f))));
                // Only rocks with r above 1.4 get a collider. Smaller rocks stay purely
                // visual.
                if (r > 1.4f) AddBox(colGO, p + Vector3.up * (r * .3f), new Vector3(r * 1.5f, r * .9f, r * 1.5f));
            }
        }
        #endregion

        #region SAND CASTLES ON RANDOM SITES (6)
        for (int i = 0; i < 6; i++)
        {
            if (!PickBox(rng, placed, 190f, 40f, 4f, ok, out var px, out var pz)) continue;
            var p = new Vector3(px, c, pz);
            sCastle.AddMesh(CylMesh, Matrix4x4.TRS(p, Quaternion.identity, new Vector3(2.6f, 1.2f, 2.6f)));
            // Only the base cylinder gets a collider. The upper tier, spires and turrets are
            // visual only.
            MeshColAt(CylMesh, p, 0f, new Vector3(2.6f, 1.2f, 2.6f));
            sCastle.AddMesh(CylMesh, Matrix4x4.TRS(p + new Vector3(0f, 1.2f, 0f), Quaternion.identity, new Vector3(1.5f, 1.0f, 1.5f)));
            sCastle.AddMesh(roofCone, Matrix4x4.TRS(p + new Vector3(0f, 2.2f, 0f), Quaternion.identity, new Vector3(1.6f, 1.2f, 1.6f)));
            for (int j = 0; j < 4; j++)
            {
                // Four turrets at 90° steps, offset by 0.4 rad, stand on a 2.9 radius around the
                // base.
                float f = j * 1.5708f + .4f;
                var tp = p + new Vector3(Mathf.Cos(f) * 2.9f, 0f, Mathf.Sin(f) * 2.9f);
                sCastle.AddMesh(CylMesh, Matrix4x4.TRS(tp, Quaternion.identity, new Vector3(.7f, 1.9f, .7f)));
                sCastle.AddMesh(roofCone, Matrix4x4.TRS(tp + new Vector3(0f, 1.9f, 0f), Quaternion.identity, new Vector3(.8f, .9f, .8f)));
            }
            Seg(sPole, p + new Vector3(0f, 3.4f, 0f), p + new Vector3(0f, 4.6f, 0f), .03f);
            // The red flag sits just right of the pole near its top.
            sTowerR.OBox(p + new Vector3(.28f, 4.4f, 0f), 0f, new Vector3(.5f, .3f, .02f), true, true, true);
        }
        #endregion

        #region SURFBOARDS, BEACH BALLS + DRIFTWOOD
        for (int i = 0; i < 10; i++)
        {
            if (!PickBox(rng, placed, 190f, 45f, 2f, ok, out var px, out var pz)) continue;
            var rot = Quaternion.Euler(rnd(-10f, 10f), rnd(0f, 360f), rnd(-8f, 8f));
            var p = new Vector3(px, c + 1.2f, pz);
            // A sphere squashed to 0.32 × 1.35 × 0.05 makes the board. It stands on end, lifted
            // 1.2 so it rests on its tip.
            boardCol[i % 4].AddMesh(SphMesh, Matrix4x4.TRS(p, rot, new Vector3(.32f, 1.35f, .05f)));
            // The stripe is pushed 0.03 along the board's local z, so it shows on one face instead
            // of hiding inside.
            sStripe.AddMesh(SphMesh, Matrix4x4.TRS(p + rot * new Vector3(0f, 0f, .03f), rot, new Vector3(.07f, 1.3f, .05f)));
        }
        for (int i = 0; i < 8; i++)
        {
            if (!PickBox(rng, placed, 190f, 40f, 1.5f, ok, out var px, out var pz)) continue;
            // The ball is scaled 0.65 and centred at 0.62, so it rests on the sand.
            sBall.AddMesh(SphMesh, Matrix4x4.TRS(new Vector3(px, c + .62f, pz), Quaternion.Euler(rnd(0f, 360f), rnd(0f, 360f), 0f), Vector3.one * .65f));
        }
        for (int i = 0; i < 8; i++)
        {
            if (!PickBox(rng, placed, 190f, 45f, 3f, ok, out var px, out var pz)) continue;
            float ff = rnd(0f, 6.28f);
            var p = new Vector3(px, c + .32f, pz);
            var q = p + new Vector3(Mathf.Cos(ff), 0, Mathf.Sin(ff)) * rnd(3f, 5.5f);
            Seg(sLogs, p, q, .32f);
            // The box is axis-aligned over the log's x/z extent plus 0.6. A diagonal log therefore
            // gets a box that also covers empty sand beside it.
            AddBox(colGO, (p + q) * .5f, new Vector3(Mathf.Abs(q.x - p.x) + .6f, .65f, Mathf.Abs(q.z - p.z) + .6f));
        }
        #endregion

        #region ROWBOATS (2)
        int nBoat = 0;
        while (nBoat < 2)
        {
            // A failed pick also counts toward the two, so the loop always ends after two
            // attempts.
            if (!PickBox(rng, placed, 190f, 70f, 5f, ok, out var px, out var pz)) { nBoat++; continue; }
            float f = rnd(0f, 360f);
            var rot = Quaternion.Euler(0, f, 0);
            var p = new Vector3(px, c, pz);
            // The flat bottom is drawn first. The sides at x ±0.8 and the ends at z ±2.05 then
            // close the hull, and a thin thwart crosses it.
            RotBox(sBoat, p + new Vector3(0f, .2f, 0), rot, new Vector3(1.6f, .15f, 4.2f), false);
            RotBox(sBoat, p + rot * new Vector3(.8f, .55f, 0f), rot, new Vector3(.14f, .7f, 4f), true);
            RotBox(sBoat, p + rot * new Vector3(-.8f, .55f, 0f), rot, new Vector3(.14f, .7f, 4f), true);
            RotBox(sBoat, p + rot * new Vector3(0f, .55f, 2.05f), rot, new Vector3(1.7f, .7f, .14f), true);
            RotBox(sBoat, p + rot * new Vector3(0f, .55f, -2.05f), rot, new Vector3(1.7f, .7f, .14f), true);
            RotBox(sBoat, p + rot * new Vector3(0f, .55f, .2f), rot, new Vector3(1.5f, .1f, .4f), false);
            nBoat++;
        }
        #endregion

        #region DISTANT ISLANDS
        for (int i = 0; i < 5; i++)
        {
            // 1.2566 rad is 72°, so five islands spread around the full circle at 650–950 units,
            // far beyond the ring walls.
            float t = i * 1.2566f + rnd(-.3f, .3f), rr = rnd(650f, 950f); // lumps angled away from each other
            var p = new Vector3(Mathf.Cos(t) * rr, c - 1.5f, Mathf.Sin(t) * rr);
            float w = rnd(45f, 80f);
            sIsle.AddMesh(mound, Matrix4x4.TRS(p, Quaternion.identity, new Vector3(w, rnd(10f, 20f), w * .8f)));
            // A narrower, taller mound raised by 6 forms the green hill on each island body.
            sHill.AddMesh(mound, Matrix4x4.TRS(p + new Vector3(0f, 6f, 0f), Quaternion.identity, new Vector3(w * .55f, rnd(18f, 34f), w * .45f)));
        }
        #endregion

        // Spawning happens only after all placement loops, because every loop above may still add
        // to any builder.
        Spawn("BeachSand", sSand, gSand, false);
        Spawn("BeachBoardwalk", sWalk, gBoard, false);
        Spawn("BeachTrunk", sTrunk, gTrunk, true);
        Spawn("BeachLeaf", sLeaf, gLeaf, true);
        Spawn("BeachNut", sNut, gNut, true);
        Spawn("BeachRock", sRock, gRock, true);
        Spawn("BeachPole", sPole, gWhite, true);
        Spawn("BeachFrame", sFrame, gWhite, true);
        Spawn("BeachThatch", sThatch, gThatch, true);
        Spawn("BeachHutWood", sHutWood, gBoard, true);
        Spawn("BeachTowerWhite", sTowerW, gWhite, true);
        Spawn("BeachTowerRed", sTowerR, gRed, true);
        Spawn("BeachCastle", sCastle, gSand, true);
        Spawn("BeachStripe", sStripe, gWhite, false);
        Spawn("BeachBall", sBall, gStripe, true);
        Spawn("BeachLogs", sLogs, gBoard, true);
        Spawn("BeachBoat", sBoat, gBoard, true);
        Spawn("BeachIsle", sIsle, gIsleBody, false);
        Spawn("BeachIsleHill", sHill, gIsle, false);
        // One object per palette colour for umbrellas, mattresses and boards, matching the four
        // parallel builder arrays.
        for (int i = 0; i < 4; i++)
        {
            Spawn("BeachUmbrella" + i, umb[i], gUmbrella[i], true);
            Spawn("BeachMattress"+ i, mat[i], gMatt[i], true);
            Spawn("BeachBoard" + i, boardCol[i], gBoardCol[i], true);
        }

        FinishWorld(scene, 35f, 330f, new Color(.78f, .90f, .97f), 350f, 2800f,
            new Color(.72f, .74f, .78f), new Color(.42f, .70f, .95f));
        PlsWorkBro.Log.LogInfo("OOOHHHH Beach is cooked");
    }

    #region RIVER STRIP
    /// <summary>
    /// Lays a flat ribbon of width w at height y along the points, read as (x, z). Fewer than two
    /// points give no strips, only the joint discs.
    /// </summary>
    static void RiverStrip(MeshBro mb, List<Vector2> pts, float w, float y)
    {
        for (int i = 0; i + 1 < pts.Count; i++)
        {
            var a = pts[i]; var b = pts[i + 1];
            // len is the segment length. Segments shorter than 0.01 are skipped, which avoids a
            // zero-length box with an undefined heading.
            var d = b - a; float len = d.magnitude;
            if (len < .01f) continue;
            var m = (a + b) * .5f;
            // Atan2(dx, dz) gives the yaw that aligns the box's local z with the segment. Each
            // strip is 1.5 longer than its segment so neighbours overlap at bends. For example,
            // (0,0)→(0,10) gives 0° and an 11.5-long strip centred at (0,5).
            mb.OBox(new Vector3(m.x, y, m.y), Mathf.Atan2(d.x, d.y) * Mathf.Rad2Deg, new Vector3(w, 0f, len + 1.5f), true, false, false);
        }
        // A nearly flat cylinder at every point fills the wedge-shaped gaps where strips of
        // different headings meet.
        for (int i = 0; i < pts.Count; i++) mb.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(pts[i].x, y, pts[i].y), Quaternion.identity, new Vector3(w * .5f, .001f, w * .5f)));
    }
    #endregion
}
