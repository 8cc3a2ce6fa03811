/*
 * Builds the whole candy level in one pass, driven by a fixed-seed random generator. It first
 * makes the shared meshes, procedural textures and materials, and sets up one builder per
 * material. Then it runs the placement loops, which add geometry to those builders and colliders
 * under cols. Solid pieces get their spots from PickBox, which shares the placed list and the
 * clear river test, so each category avoids what earlier loops placed. After every loop has
 * finished, each builder is spawned with its material, and FinishWorld runs last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class SkibidiWorld
{
    /// <summary>
    /// Every height below is measured from the groundY that InitWorld returns. Geometry is only
    /// collected into builders here; nothing visible exists until the Spawn block near the end.
    /// </summary>
    static void CookCandyForReal(Scene scene)
    {
        float groundY = InitWorld(scene, "CandyWorld", 6, 14);
        // The fixed seed 777 gives the same layout on every run. PickBox and PalmInto also receive
        // rng, so adding, removing or reordering any draw shifts every piece placed after it.
        System.Random rng = new System.Random(777);
        // Maps NextDouble's [0,1) onto [min,max). For example, range(-7, 7) with a draw of 0.25
        // gives -7 + 0.25 × 14 = -3.5.
        Func<float, float, float> range = (min, max) => min + (float)rng.NextDouble() * (max - min);

        // The same three-corner profile is lathed twice, once with 7 and once with 8 as the second
        // argument; cone7 goes to the palms and cone8 to the tower hats and kisses.
        Mesh cone7 = ShapeBro.Flat(ShapeBro.Lathe(new ProfileBro().Corner(0f, 0f).Corner(1f, 0f).Corner(0f, 1f), 7));
        meshes.Add(cone7);
        Mesh cone8 = ShapeBro.Flat(ShapeBro.Lathe(new ProfileBro().Corner(0f, 0f).Corner(1f, 0f).Corner(0f, 1f), 8));
        meshes.Add(cone8);
        Mesh mound = MakeMound();
        meshes.Add(mound);
        Mesh torus = TorusM(0.38f, 0f, 360f, 12, 24);
        meshes.Add(torus);
        Mesh torusIcing = TorusM(0.4f, -8f, 188f, 8, 24);
        meshes.Add(torusIcing);
        Mesh ring = TorusM(0.07f, 0f, 360f, 6, 18);
        meshes.Add(ring);
        // The profile starts at (1, 0), swells to 1.04 early and ends at (0, 1). Placement below
        // treats scale.y as the dome's height and puts its cream at 0.98 of it.
        Mesh jellyMesh = ProfMesh(new float[] { 1f, 0f, 1.04f, 0.15f, 1f, 0.35f, 0.9f, 0.55f, 0.76f, 0.74f, 0.55f, 0.9f, 0.28f, 0.98f, 0f, 1f }, 16);
        meshes.Add(jellyMesh);
        // Every pair in this profile starts with 1. Towers scale it by (rad, tall, rad) and place
        // their crown at basePos plus tall.
        Mesh towerMesh = ProfMesh(new float[] { 1f, 0f, 1f, 0.2f, 1f, 0.4f, 1f, 0.6f, 1f, 0.8f, 1f, 1f }, 16);
        meshes.Add(towerMesh);

        // Receives the four border walls and the box colliders of the palms, lollipops and canes.
        // It is also handed to every WB call.
        GameObject cols = new GameObject("CandyCols");
        cols.transform.SetParent(root.transform, false);

        Color[] sparkles = { Color.white, new Color(1f, 0.9f, 0.2f), new Color(0.3f, 0.6f, 1f), new Color(0.3f, 0.85f, 0.4f), new Color(1f, 0.25f, 0.3f) };
        Texture2D groundTex = MatsGoBrr.Tex(64, 64, (x, y) =>
        {
            float grain = MatsGoBrr.Hash(x, y);
            // About 1.2% of texels, those whose hash is above 0.988, become sparkles. For a hash
            // in [0,1], multiplying by 4.99 and truncating gives an index from 0 to 4, within the
            // five sparkles entries.
            if (grain > 0.988f) return sparkles[(int)(MatsGoBrr.Hash(x + 5, y + 9) * 4.99f)];
            // Hashing x/2 and y/2 shares one value across each 2×2 block of texels. The pink
            // therefore varies in blotches by up to 5%, plus up to 2% of per-texel grain.
            float shade = 1f - 0.05f * MatsGoBrr.Hash(x / 2, y / 2) - 0.02f * grain;
            return new Color(0.99f * shade, 0.8f * shade, 0.89f * shade);
        });
        Texture2D waffleTex = MatsGoBrr.Tex(32, 32, (x, y) =>
        {
            // A 2-texel line every 8 texels makes a 4 by 4 grid on the 32-texel tile. chocoTex
            // uses 1-texel lines for a thinner groove.
            bool line = x % 8 < 2 || y % 8 < 2;
            float shade = 0.92f + 0.08f * MatsGoBrr.Hash(x, y);
            return line ? new Color(0.62f * shade, 0.4f * shade, 0.18f * shade) : new Color(0.93f * shade, 0.72f * shade, 0.4f * shade);
        });
        Texture2D chocoTex = MatsGoBrr.Tex(32, 32, (x, y) =>
        {
            bool line = x % 8 < 1 || y % 8 < 1;
            float shade = 0.9f + 0.1f * MatsGoBrr.Hash(x, y);
            return line ? new Color(0.2f * shade, 0.11f * shade, 0.08f * shade) : new Color(0.34f * shade, 0.19f * shade, 0.13f * shade);
        });
        Texture2D doughTex = MatsGoBrr.Tex(32, 32, (x, y) =>
        {
            float shade = 0.88f + 0.12f * MatsGoBrr.Hash(x, y);
            return new Color(0.88f * shade, 0.62f * shade, 0.3f * shade);
        });
        Texture2D pretzelTex = MatsGoBrr.Tex(32, 32, (x, y) =>
        {
            float grain = MatsGoBrr.Hash(x, y);
            if (grain > 0.95f) return Color.white;
            float shade = 0.85f + 0.15f * MatsGoBrr.Hash(x / 2, y / 2);
            return new Color(0.66f * shade, 0.38f * shade, 0.16f * shade);
        });
        Texture2D noiseTex = MatsGoBrr.Noise(16, 0.1f);
        Texture2D stripeTex = MatsGoBrr.Tex(8, 2, (x, y) => x % 2 == 0 ? new Color(0.95f, 0.18f, 0.25f) : Color.white);
        // The 8 columns alternate red and white. Point filtering keeps each stripe a hard edge
        // instead of blending neighbouring texels.
        stripeTex.filterMode = FilterMode.Point;
        // Each call creates a new texture, so the cream and each of the four frostings own
        // separate ones. The scrambled hash inputs give a sprinkle layout unlike the ground's,
        // with about 4.5% of texels sprinkled.
        Func<Color, Texture2D> sprinkled = tint => MatsGoBrr.Tex(64, 32, (x, y) =>
        {
            float grain = MatsGoBrr.Hash(x * 3 + 1, y * 5 + 2);
            if (grain > 0.955f) return sparkles[(int)(MatsGoBrr.Hash(x + 11, y + 3) * 4.99f)];
            float shade = 0.95f + 0.05f * MatsGoBrr.Hash(x, y);
            return new Color(tint.r * shade, tint.g * shade, tint.b * shade);
        });

        Material groundMat = Mt(Color.white, 0.1f, groundTex);
        Material waffleMat = Mt(Color.white, 0.1f, waffleTex);
        Material chocoMat = Mt(Color.white, 0.35f, chocoTex);
        Material doughMat = Mt(Color.white, 0.3f, doughTex);
        Material pretzelMat = Mt(Color.white, 0.2f, pretzelTex);
        Material creamMat = Mt(Color.white, 0.4f, sprinkled(new Color(1f, 0.96f, 0.88f)));
        Material riverMat = Mt(new Color(0.28f, 0.68f, 0.98f), 0.92f, null);
        Material streakMat = Mt(new Color(0.72f, 0.92f, 1f), 0.9f, null);
        Material foamMat = Mt(new Color(0.97f, 0.99f, 1f), 0.5f, null);
        Material caneRedMat = Mt(new Color(0.95f, 0.15f, 0.25f), 0.7f, null);
        Material caneWhiteMat = Mt(new Color(0.98f, 0.98f, 0.98f), 0.7f, null);
        Material cherryMat = Mt(new Color(0.9f, 0.05f, 0.15f), 0.95f, null);
        Material hatMat = Mt(Color.white, 0.4f, stripeTex);
        Material trunkMat = Mt(Color.white, 0.1f, MatsGoBrr.Grad(new Color(0.86f, 0.4f, 0.62f), new Color(1f, 0.74f, 0.86f)));
        Material leafMat = Mt(Color.white, 0.3f, MatsGoBrr.Grad(new Color(0.55f, 0.2f, 0.65f), new Color(0.95f, 0.5f, 0.85f)));
        Material nutMat = Mt(new Color(1f, 0.88f, 0.4f), 0.6f, null);
        Material kissMat = Mt(Color.white, 0.5f, MatsGoBrr.Grad(new Color(0.22f, 0.12f, 0.08f), new Color(0.48f, 0.3f, 0.22f)));

        Color[] blockColors = { new Color(1f, 0.62f, 0.78f), new Color(0.62f, 0.95f, 0.82f), new Color(0.55f, 0.8f, 1f), new Color(1f, 0.93f, 0.55f), new Color(1f, 0.75f, 0.55f), new Color(0.78f, 0.65f, 0.98f) };
        Material[] blockMats = new Material[8];
        MeshBro[] blocks = new MeshBro[8];
        // Slots 0 to 5 are the pastel wall colours, 6 is waffle and 7 is chocolate. The last two
        // reuse waffleMat and chocoMat and get 0.5 instead of 0.25 as MeshBro arguments.
        for (int i = 0; i < 6; i++)
        {
            blockMats[i] = Mt(blockColors[i], 0.35f, noiseTex);
            blocks[i] = new MeshBro(0.25f, 0.25f);
        }
        blockMats[6] = waffleMat;
        blocks[6] = new MeshBro(0.5f, 0.5f);
        blockMats[7] = chocoMat;
        blocks[7] = new MeshBro(0.5f, 0.5f);

        Color[] frostColors = { new Color(1f, 0.62f, 0.8f), new Color(0.5f, 0.3f, 0.2f), new Color(0.98f, 0.95f, 0.92f), new Color(0.55f, 0.78f, 1f) };
        Material[] frostMats = new Material[4];
        MeshBro[] frosts = new MeshBro[4];
        for (int i = 0; i < 4; i++)
        {
            frostMats[i] = Mt(Color.white, 0.6f, sprinkled(frostColors[i]));
            frosts[i] = new MeshBro(1f, 1f);
        }

        Color[] jellyColors = { new Color(0.25f, 0.85f, 0.4f), new Color(0.95f, 0.18f, 0.25f), new Color(1f, 0.55f, 0.12f), new Color(0.62f, 0.3f, 0.9f), new Color(0.2f, 0.6f, 1f), new Color(1f, 0.88f, 0.15f) };
        Material[] jellyMats = new Material[6];
        MeshBro[] jellies = new MeshBro[6];
        for (int i = 0; i < 6; i++)
        {
            // The gradient runs from 70% to 115% of the base colour. Unity's Color multiplication
            // does not clamp, so the bright end can pass 1 in a channel.
            jellyMats[i] = Mt(Color.white, 0.92f, MatsGoBrr.Grad(jellyColors[i] * 0.7f, jellyColors[i] * 1.15f));
            jellies[i] = new MeshBro(1f, 1f);
        }

        Color[] lolColors = { new Color(1f, 0.3f, 0.6f), new Color(0.25f, 0.6f, 1f), new Color(1f, 0.8f, 0.15f) };
        Material[] lolMats = new Material[3];
        MeshBro[] lols = new MeshBro[3];
        for (int i = 0; i < 3; i++)
        {
            lolMats[i] = Mt(lolColors[i], 0.8f, null);
            lols[i] = new MeshBro(1f, 1f);
        }

        Color[] dropColors = { new Color(1f, 0.45f, 0.7f), new Color(0.35f, 0.65f, 1f), new Color(1f, 0.85f, 0.2f), new Color(0.35f, 0.85f, 0.5f), new Color(1f, 0.55f, 0.15f) };
        Material[] dropMats = new Material[5];
        ChunkyMeshBro[] drops = new ChunkyMeshBro[5];
        for (int i = 0; i < 5; i++)
        {
            dropMats[i] = Mt(dropColors[i], 0.85f, null);
            drops[i] = new ChunkyMeshBro(70f, 1f, 1f);
        }

        Color[] farColors = { new Color(1f, 0.78f, 0.88f), new Color(0.75f, 0.97f, 0.88f), new Color(0.82f, 0.76f, 1f), new Color(1f, 0.85f, 0.7f) };
        Material[] farMats = new Material[4];
        MeshBro[] fars = new MeshBro[4];
        for (int i = 0; i < 4; i++)
        {
            farMats[i] = Mt(farColors[i], 0.1f, noiseTex);
            fars[i] = new MeshBro(1f, 1f);
        }

        MeshBro ground = new MeshBro(0.1f, 0.1f);
        MeshBro foam = new MeshBro(1f, 1f);
        MeshBro riverA = new MeshBro(1f, 1f);
        MeshBro riverB = new MeshBro(1f, 1f);
        MeshBro streaks = new MeshBro(1f, 1f);
        // This is the same builder as blocks[6], so the bridges and the waffle-style houses end up
        // in one spawned mesh with waffleMat.
        MeshBro waffle = blocks[6];
        MeshBro cream = new MeshBro(1f, 1f);
        MeshBro dough = new MeshBro(1f, 1f);
        MeshBro pretzel = new MeshBro(1f, 1f);
        MeshBro caneRed = new MeshBro(1f, 1f);
        MeshBro caneWhite = new MeshBro(1f, 1f);
        MeshBro cherry = new MeshBro(1f, 1f);
        MeshBro hat = new MeshBro(1f, 1f);
        MeshBro trunk = new MeshBro(1f, 1f);
        MeshBro leaf = new MeshBro(1f, 1f);
        MeshBro nut = new MeshBro(1f, 1f);
        MeshBro lolStick = new MeshBro(1f, 1f);
        MeshBro window = new MeshBro(1f, 1f);
        MeshBro frame = new MeshBro(1f, 1f);
        MeshBro tower = new MeshBro(1f, 1f);
        MeshBro band = new MeshBro(1f, 1f);
        MeshBro fenceBall = new MeshBro(1f, 1f);
        ChunkyMeshBro kisses = new ChunkyMeshBro(70f, 1f, 1f);

        // ground plate with its collider and the four border walls
        ground.Plane(groundY - 0.02f, -6000f, -6000f, 6000f, 6000f, true);
        // The drawn plane reaches ±6000 and sits 0.02 under groundY, below the river strips at
        // +0.04 and up. The solid floor is this separate object.
        GameObject groundObj = new GameObject("CandyGround");
        groundObj.transform.SetParent(root.transform, false);
        groundObj.transform.position = new Vector3(0f, groundY - 1f, 0f);
        // AddBox takes a centre, as the palm collider shows (centred at half its height). A box 2
        // high centred one unit below groundY therefore has its top at groundY.
        AddBox(groundObj, Vector3.zero, new Vector3(354f, 2f, 354f));
        // Each wall is 2 thick and centred at ±176, so it covers 175 to 177. Their 354 lengths
        // reach ±177, closing the corners. The 60-high boxes centred at 25 span from -5 to 55.
        AddBox(cols, new Vector3(-176f, 25f, 0f), new Vector3(2f, 60f, 354f));
        AddBox(cols, new Vector3(176f, 25f, 0f), new Vector3(2f, 60f, 354f));
        AddBox(cols, new Vector3(0f, 25f, -176f), new Vector3(354f, 60f, 2f));
        AddBox(cols, new Vector3(0f, 25f, 176f), new Vector3(354f, 60f, 2f));

        // candy cane fence around the border
        for (float along = -175f; along <= 175f; along += 10f)
        {
            // along takes 36 values, from -175 to 175. Integer steps keep the float sum exact, so
            // 175 is included. Each value places four posts, one per side, at 174.5, just inside
            // the walls.
            for (int side = -1; side <= 1; side += 2)
            {
                // The post index sets the colour: -175 gives index 0 (red) and -165 gives index 1
                // (white). All four posts at one along value share a colour.
                MeshBro cane = (int)((along + 175f) / 10f) % 2 == 0 ? caneRed : caneWhite;
                Vector3 postA = new Vector3(along, groundY, side * 174.5f);
                Vector3 postB = new Vector3(side * 174.5f, groundY, along);
                Seg(cane, postA, postA + Vector3.up * 2.6f, 0.22f);
                Seg(cane, postB, postB + Vector3.up * 2.6f, 0.22f);
                // The balls sit 0.1 above the ends of the 2.6-high posts.
                fenceBall.AddMesh(SphMesh, Matrix4x4.TRS(postA + Vector3.up * 2.7f, Quaternion.identity, Vector3.one * 0.4f));
                fenceBall.AddMesh(SphMesh, Matrix4x4.TRS(postB + Vector3.up * 2.7f, Quaternion.identity, Vector3.one * 0.4f));
            }
        }

        // two winding rivers
        List<Vector2> rivA = new List<Vector2>();
        List<Vector2> rivB = new List<Vector2>();
        // rivA runs along x with z taken from its sine, and rivB runs along z with x taken from
        // its sine. Both span -375 to 375, past the walls at ±177, with points spaced 12 apart.
        for (float along = -375f; along <= 375f; along += 12f) rivA.Add(new Vector2(along, 50f * Mathf.Sin(along / 60f + 0.4f) - 30f));
        for (float along = -375f; along <= 375f; along += 12f) rivB.Add(new Vector2(60f * Mathf.Sin(along / 55f + 2f) + 40f, along));
        // The foam strips are wider (27 and 25, against 22 and 20) and lower, so a foam band shows
        // on each bank. rivB lies 0.005 above rivA, so where they cross one surface wins instead
        // of fighting. Streaks at +0.1 sit over both.
        RiverStrip(foam, rivA, 27f, groundY + 0.04f);
        RiverStrip(foam, rivB, 25f, groundY + 0.04f);
        RiverStrip(riverA, rivA, 22f, groundY + 0.07f);
        RiverStrip(riverB, rivB, 20f, groundY + 0.075f);
        for (int i = 0; i < 60; i++)
        {
            // Even i uses rivA and odd i uses rivB, giving 30 streaks each.
            List<Vector2> riv = i % 2 == 0 ? rivA : rivB;
            // Next excludes its upper bound, so seg is at most Count - 2 and seg + 1 is always a
            // valid point. The river must have at least two points.
            int seg = rng.Next(0, riv.Count - 1);
            Vector2 dir = (riv[seg + 1] - riv[seg]).normalized;
            // Turning the unit direction by 90 degrees gives the cross-river axis. Streaks are
            // offset up to 7 either side of the centreline.
            Vector2 across = new Vector2(-dir.y, dir.x);
            Vector2 at = riv[seg] + across * range(-7f, 7f);
            // Atan2(x, y) measures yaw from +z toward +x, the same sense as Unity's Y rotation. A
            // river heading +x gives Atan2(1, 0) = 90 degrees.
            streaks.OBox(new Vector3(at.x, groundY + 0.1f, at.y), Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg, new Vector3(0.5f, 0f, range(3f, 7f)), true, false, false);
        }

        // bridges across both rivers
        foreach (float bx in new float[] { -115f, 15f, 120f })
        {
            // bz uses rivA's formula, so each of these bridges is centred on that river's
            // centreline at bx.
            float bz = 50f * Mathf.Sin(bx / 60f + 0.4f) - 30f;
            float slope = 0.8333333f * Mathf.Cos(bx / 60f + 0.4f);
            CandyBridge(waffle, caneRed, caneWhite, new Vector3(bx, groundY, bz), new Vector2(1f, slope).normalized, 30f, 6f);
        }
        foreach (float bz in new float[] { -95f, 85f })
        {
            float bx = 60f * Mathf.Sin(bz / 55f + 2f) + 40f;
            // Because 60/55 = 1.0909091, slope is the derivative of rivB's x = 60 sin(z/55 + 2) +
            // 40, and (slope, 1) follows the river's local direction at bz. The rivA bridges above
            // use a cosine with the same phase as their curve in the same way.
            float slope = 1.0909091f * Mathf.Cos(bz / 55f + 2f);
            CandyBridge(waffle, caneRed, caneWhite, new Vector3(bx, groundY, bz), new Vector2(slope, 1f).normalized, 28f, 6f);
        }

        // Every PickBox call below shares this list. Houses choose first, then towers, jellies,
        // donuts, pretzels, palms, lollipops and canes. The scattered kisses and drops never
        // consult it.
        List<Vector4> placed = new List<Vector4>();
        // A spot passes only if its distance to each river polyline exceeds a margin plus 0.6 of
        // the footprint rr. The margin is 11 for rivA and 10 for rivB.
        Func<float, float, float, bool> clear = (px, pz, rr) => DistPoly(rivA, px, pz) > 11f + rr * 0.6f && DistPoly(rivB, px, pz) > 10f + rr * 0.6f;

        // houses with an upper floor, roof balls, a flag and sometimes a ramp
        for (int house = 0; house < 14; house++)
        {
            float hx, hz;
            // If PickBox finds no spot, the whole house is skipped along with every draw it would
            // have made, so 14 is only a maximum.
            if (!PickBox(rng, placed, 145f, 55f, 21f, clear, out hx, out hz)) continue;
            float wide = range(11f, 20f);
            float deep = range(11f, 20f);
            float high = range(4f, 7f);
            int style = rng.Next(0, 7);
            // Waffle (style 6) can stay only on houses 0, 3, 6, 9 and 12; on any other house a 6
            // is redrawn from 0 to 5. Slot 7 is never chosen here.
            if (style == 6 && house % 3 != 0) style = rng.Next(0, 6);
            float x0 = hx - wide * 0.5f, x1 = hx + wide * 0.5f, z0 = hz - deep * 0.5f, z1 = hz + deep * 0.5f;
            WB(blocks[style], cols, x0, groundY, z0, x1, groundY + high, z1);
            // The cream cap overhangs the walls by 0.45 and is 0.5 thick. roof, below, is the top
            // of this cap, where the upper floor starts.
            WB(cream, cols, x0 - 0.45f, groundY + high, z0 - 0.45f, x1 + 0.45f, groundY + high + 0.5f, z1 + 0.45f);
            CandyWindows(window, frame, x0, z0, x1, z1, groundY, groundY + high);
            // The frame is 2.6 wide on the +z face. The door, 2 wide and drawn with window's
            // material, reaches further out (z1 + 0.14 against 0.09), so it shows in front of the
            // frame.
            frame.Box(new Vector3(hx - 1.3f, groundY, z1 - 0.02f), new Vector3(hx + 1.3f, groundY + 3.2f, z1 + 0.09f), true, true, true);
            window.Box(new Vector3(hx - 1f, groundY, z1 - 0.02f), new Vector3(hx + 1f, groundY + 2.9f, z1 + 0.14f), true, true, true);

            float roof = groundY + high + 0.5f;
            float upWide = wide * range(0.5f, 0.7f);
            float upDeep = deep * range(0.5f, 0.7f);
            float upHigh = range(3f, 5f);
            // The offset is limited to half the spare width and depth, so the upper floor stays on
            // the roof. For example, wide 16 with upWide 10 allows offsets within ±3.
            float offX = range(-(wide - upWide) * 0.5f, (wide - upWide) * 0.5f);
            float offZ = range(-(deep - upDeep) * 0.5f, (deep - upDeep) * 0.5f);
            // Adding 1 to 5, modulo 6, always gives an upper colour different from a pastel base.
            // For example, style 2 with a draw of 3 gives (2 + 1 + 3) % 6 = 0. A waffle base gives
            // 1 to 5.
            int upStyle = (style + 1 + rng.Next(0, 5)) % 6;
            float ux = hx + offX, uz = hz + offZ;
            WB(blocks[upStyle], cols, ux - upWide * 0.5f, roof, uz - upDeep * 0.5f, ux + upWide * 0.5f, roof + upHigh, uz + upDeep * 0.5f);
            WB(cream, cols, ux - upWide * 0.5f - 0.4f, roof + upHigh, uz - upDeep * 0.5f - 0.4f, ux + upWide * 0.5f + 0.4f, roof + upHigh + 0.45f, uz + upDeep * 0.5f + 0.4f);
            CandyWindows(window, frame, ux - upWide * 0.5f, uz - upDeep * 0.5f, ux + upWide * 0.5f, uz + upDeep * 0.5f, roof, roof + upHigh);

            float top = roof + upHigh + 0.45f;
            for (int ball = 0; ball < 4; ball++)
            {
                float size = range(0.5f, 0.9f);
                Vector3 spot = new Vector3(ux + range(-upWide * 0.4f, upWide * 0.4f), top + size * 0.4f, uz + range(-upDeep * 0.4f, upDeep * 0.4f));
                // Balls 0 and 2 are cherries; balls 1 and 3 use frosts[1] and frosts[3].
                MeshBro into = ball % 2 == 0 ? cherry : frosts[ball % 4];
                into.AddMesh(SphMesh, Matrix4x4.TRS(spot, Quaternion.identity, new Vector3(size, size * 0.85f, size)));
            }
            // The flag is a 2.2 red pole followed by a white piece that slants 0.7 toward +x,
            // ending 3.2 above top.
            Seg(caneRed, new Vector3(ux, top, uz), new Vector3(ux, top + 2.2f, uz), 0.16f);
            Seg(caneWhite, new Vector3(ux, top + 2.2f, uz), new Vector3(ux + 0.7f, top + 3.2f, uz), 0.16f);

            // Houses 1, 4, 7, 10 and 13 get no ramp, and the face draw is made only for the other
            // houses.
            if (house % 3 == 1) continue;
            int face = rng.Next(0, 4);
            // The run grows with wall height: high 5 gives 15. The head meets the cap's top just
            // outside its 0.45 overhang, and the foot lies run further out on the ground.
            float run = high * 2.4f + 3f;
            Vector3 foot, head;
            // Faces 0 to 3 are +x, -x, +z and -z. Along the chosen side, the ramp is shifted 0.3
            // of the house's width or depth away from the middle.
            if (face == 0)
            {
                foot = new Vector3(x1 + 0.45f + run, groundY, hz + deep * 0.3f);
                head = new Vector3(x1 + 0.45f, roof, hz + deep * 0.3f);
            }
            else if (face == 1)
            {
                foot = new Vector3(x0 - 0.45f - run, groundY, hz - deep * 0.3f);
                head = new Vector3(x0 - 0.45f, roof, hz - deep * 0.3f);
            }
            else if (face == 2)
            {
                foot = new Vector3(hx - wide * 0.3f, groundY, z1 + 0.45f + run);
                head = new Vector3(hx - wide * 0.3f, roof, z1 + 0.45f);
            }
            else
            {
                foot = new Vector3(hx + wide * 0.3f, groundY, z0 - 0.45f - run);
                head = new Vector3(hx + wide * 0.3f, roof, z0 - 0.45f);
            }
            // The ramp goes into the same block builder as the lower walls, so it takes the
            // house's colour.
            RampSlab(blocks[style], foot, head, 4.5f);
        }

        // waffle towers with banded sides and a cream top
        for (int tw = 0; tw < 7; tw++)
        {
            float rad = range(4f, 5.5f);
            float tall = range(14f, 22f);
            float tx, tz;
            // The footprint passed is rad + 6, larger than the tower itself, since the cream crown
            // reaches 1.2 × rad.
            if (!PickBox(rng, placed, 159f, 50f, rad + 6f, clear, out tx, out tz)) continue;
            Vector3 basePos = new Vector3(tx, groundY, tz);
            Vector3 scale = new Vector3(rad, tall, rad);
            tower.AddMesh(towerMesh, Matrix4x4.TRS(basePos, Quaternion.identity, scale));
            MeshColAt(towerMesh, basePos, 0f, scale);
            // The bands sit at a quarter, a half and three quarters of the height; tall 20 gives
            // 5, 10 and 15. Each is scaled 2% wider than the tower.
            for (int n = 1; n <= 3; n++)
                band.AddMesh(ring, Matrix4x4.TRS(basePos + new Vector3(0f, tall * n * 0.25f, 0f), Quaternion.identity, new Vector3(rad * 1.02f, rad * 1.02f, rad * 1.02f)));
            Vector3 crown = basePos + new Vector3(0f, tall, 0f);
            cream.AddMesh(CylMesh, Matrix4x4.TRS(crown, Quaternion.identity, new Vector3(rad * 1.2f, 0.7f, rad * 1.2f)));
            // Even towers get three shrinking frosting spheres, stepping through frosts from tw %
            // 4, plus a cherry. Odd towers get the striped hat, with the cherry 0.1 × rad above
            // the hat's 2.4 × rad scale.
            if (tw % 2 == 0)
            {
                frosts[tw % 4].AddMesh(SphMesh, Matrix4x4.TRS(crown + new Vector3(0f, 0.7f, 0f), Quaternion.identity, new Vector3(rad * 1.1f, rad * 0.8f, rad * 1.1f)));
                frosts[(tw + 1) % 4].AddMesh(SphMesh, Matrix4x4.TRS(crown + new Vector3(0f, 0.7f + rad * 0.9f, 0f), Quaternion.identity, new Vector3(rad * 0.85f, rad * 0.65f, rad * 0.85f)));
                frosts[(tw + 2) % 4].AddMesh(SphMesh, Matrix4x4.TRS(crown + new Vector3(0f, 0.7f + rad * 1.6f, 0f), Quaternion.identity, new Vector3(rad * 0.55f, rad * 0.5f, rad * 0.55f)));
                cherry.AddMesh(SphMesh, Matrix4x4.TRS(crown + new Vector3(0f, 0.7f + rad * 2.25f, 0f), Quaternion.identity, Vector3.one * (rad * 0.28f)));
            }
            else
            {
                hat.AddMesh(cone8, Matrix4x4.TRS(crown + new Vector3(0f, 0.6f, 0f), Quaternion.identity, new Vector3(rad * 1.35f, rad * 2.4f, rad * 1.35f)));
                cherry.AddMesh(SphMesh, Matrix4x4.TRS(crown + new Vector3(0f, 0.6f + rad * 2.5f, 0f), Quaternion.identity, Vector3.one * (rad * 0.25f)));
            }
        }

        // jelly domes
        for (int j = 0; j < 12; j++)
        {
            float size = range(6f, 13f);
            float jx, jz;
            if (!PickBox(rng, placed, 159f, 45f, size + 3f, clear, out jx, out jz)) continue;
            float tall = size * range(1f, 1.4f);
            Vector3 spot = new Vector3(jx, groundY, jz);
            Vector3 scale = new Vector3(size, tall, size);
            // j % 6 cycles the six colours, so with all twelve placed each colour appears twice.
            // Every third dome also gets cream and a cherry at 0.98 of its height.
            jellies[j % 6].AddMesh(jellyMesh, Matrix4x4.TRS(spot, Quaternion.identity, scale));
            MeshColAt(jellyMesh, spot, 0f, scale);
            if (j % 3 == 0)
            {
                cream.AddMesh(SphMesh, Matrix4x4.TRS(spot + new Vector3(0f, tall * 0.98f, 0f), Quaternion.identity, new Vector3(size * 0.45f, size * 0.25f, size * 0.45f)));
                cherry.AddMesh(SphMesh, Matrix4x4.TRS(spot + new Vector3(0f, tall * 0.98f + size * 0.28f, 0f), Quaternion.identity, Vector3.one * (size * 0.16f)));
            }
        }

        // donuts, the big ones are solid
        for (int dn = 0; dn < 16; dn++)
        {
            // The first eight donuts are big (4 to 8) and are the only ones that get colliders;
            // the other eight are small (1.5 to 3).
            bool big = dn < 8;
            float size = big ? range(4f, 8f) : range(1.5f, 3f);
            float dx, dz;
            if (!PickBox(rng, placed, 161f, big ? 40f : 25f, size * 1.5f, clear, out dx, out dz)) continue;
            float yaw = range(0f, 360f);
            // The lift is 0.38, the first TorusM argument used for torus, times the vertical
            // scale. For example, size 5 gives 0.38 × 4 = 1.52.
            Vector3 spot = new Vector3(dx, groundY + 0.38f * size * 0.8f, dz);
            Vector3 scale = new Vector3(size, size * 0.8f, size);
            Quaternion turn = Quaternion.Euler(0f, yaw, 0f);
            dough.AddMesh(torus, Matrix4x4.TRS(spot, turn, scale));
            // The icing is its own torus (first argument 0.4, swept -8 to 188). It takes the same
            // turn and scale and sits 0.01 × size higher.
            frosts[dn % 4].AddMesh(torusIcing, Matrix4x4.TRS(spot + new Vector3(0f, 0.01f * size, 0f), turn, scale));
            if (big) MeshColAt(torus, spot, yaw, scale);
        }

        // pretzels
        for (int pr = 0; pr < 8; pr++)
        {
            float size = range(6f, 9f);
            float prx, prz;
            if (!PickBox(rng, placed, 161f, 40f, size * 1.3f, clear, out prx, out prz)) continue;
            float yaw = range(0f, 360f);
            Quaternion turn = Quaternion.Euler(0f, yaw, 0f);
            float loop = size * 0.55f;
            float thick = 0.38f * loop;
            // The bars use 0.38 of the loop scale as their thickness, and the centre is lifted by
            // that same amount.
            Vector3 center = new Vector3(prx, groundY + thick, prz);
            for (int side = -1; side <= 1; side += 2)
            {
                // With side -1 and 1, the loops sit at ±0.62 × size across and 0.25 × size
                // forward, turned by the yaw. For example, size 8 gives (±4.96, 0, 2) before
                // turning. Only the loops get MeshColAt colliders here.
                Vector3 at = center + turn * new Vector3(side * 0.62f * size, 0f, 0.25f * size);
                pretzel.AddMesh(torus, Matrix4x4.TRS(at, turn, Vector3.one * loop));
                MeshColAt(torus, at, yaw, Vector3.one * loop);
            }
            // The two bars run from each outer side to the far opposite corner at -1.4 × size,
            // crossing each other. For example, size 8 runs from (-6.4, 0) to (5.6, -11.2).
            Seg(pretzel, center + turn * new Vector3(-0.8f * size, 0f, 0f), center + turn * new Vector3(0.7f * size, 0f, -1.4f * size), thick);
            Seg(pretzel, center + turn * new Vector3(0.8f * size, 0f, 0f), center + turn * new Vector3(-0.7f * size, 0f, -1.4f * size), thick);
        }

        // palms
        for (int palm = 0; palm < 38; palm++)
        {
            float palmX, palmZ;
            if (!PickBox(rng, placed, 167f, 35f, 3.5f, clear, out palmX, out palmZ)) continue;
            float tall = range(7f, 12f);
            PalmInto(trunk, leaf, nut, cone7, new Vector3(palmX, groundY, palmZ), tall, range(0f, 6.28f), range(1.5f, 4f), range(4.5f, 6.5f), rng);
            // The box is 0.9 wide and centred at half the trunk height, so it spans exactly from
            // groundY to groundY + tall.
            AddBox(cols, new Vector3(palmX, groundY + tall * 0.5f, palmZ), new Vector3(0.9f, tall, 0.9f));
        }

        // lollipops
        for (int lp = 0; lp < 36; lp++)
        {
            float lx, lz;
            if (!PickBox(rng, placed, 167f, 30f, 2.5f, clear, out lx, out lz)) continue;
            float stick = range(5f, 8f);
            float size = range(1.4f, 2.2f);
            float yaw = range(0f, 360f);
            Seg(lolStick, new Vector3(lx, groundY, lz), new Vector3(lx, groundY + stick, lz), 0.13f);
            AddBox(cols, new Vector3(lx, groundY + stick * 0.5f, lz), new Vector3(0.4f, stick, 0.4f));
            // Euler(90, 0, 0) first tips the cylinder's local y, the axis its thickness is scaled
            // along, to horizontal. The yaw then turns it, so the discs stand upright facing a
            // random direction.
            Quaternion turn = Quaternion.Euler(0f, yaw, 0f) * Quaternion.Euler(90f, 0f, 0f);
            Vector3 head = new Vector3(lx, groundY + stick, lz);
            float[] widths = { 1f, 0.78f, 0.56f, 0.34f };
            float[] thicks = { 0.3f, 0.34f, 0.38f, 0.42f };
            // The four discs shrink in width (1 down to 0.34 of size) and grow in thickness (0.3
            // up to 0.42), so inner discs stand proud of outer ones. Even layers take the lollipop
            // colour, and odd layers go into lolStick, which is drawn with caneWhiteMat.
            for (int layer = 0; layer < 4; layer++)
            {
                MeshBro into = layer % 2 == 0 ? lols[lp % 3] : lolStick;
                into.AddMesh(CylMesh, Matrix4x4.TRS(head + turn * new Vector3(0f, -thicks[layer] * 0.5f, 0f), turn, new Vector3(size * widths[layer], thicks[layer], size * widths[layer])));
            }
        }

        // big candy canes with a hooked top
        for (int cn = 0; cn < 10; cn++)
        {
            float cx, cz;
            if (!PickBox(rng, placed, 167f, 30f, 3f, clear, out cx, out cz)) continue;
            float tall = range(5f, 7f);
            float angle = range(0f, 6.28f);
            float hook = 1.4f;
            Vector3 dir = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
            Vector3 foot = new Vector3(cx, groundY, cz);
            Vector3 top = foot + Vector3.up * tall;
            // The three shaft pieces run red, white, red, each a third of the height.
            for (int seg = 0; seg < 3; seg++)
                Seg(seg % 2 == 0 ? caneRed : caneWhite, foot + Vector3.up * (tall * seg / 3f), foot + Vector3.up * (tall * (seg + 1) / 3f), 0.35f);
            AddBox(cols, foot + Vector3.up * (tall * 0.5f), new Vector3(0.8f, tall, 0.8f));
            Vector3 hookCenter = top + dir * hook;
            Vector3 prev = top;
            for (int seg = 1; seg <= 7; seg++)
            {
                // arc falls from 5π/6 to 0, so the points trace the upper half circle of radius
                // hook around hookCenter. The curve starts next to top (arc π would be top itself)
                // and ends 2 × hook out along dir; seg 3, at π/2, is the apex. Segment 7 drops 0.9
                // straight down from that end.
                float arc = Mathf.PI * (1f - seg / 6f);
                Vector3 next = seg <= 6
                    ? hookCenter + dir * (hook * Mathf.Cos(arc)) + Vector3.up * (hook * Mathf.Sin(arc))
                    : hookCenter + dir * hook - Vector3.up * 0.9f;
                // Colours alternate starting with white at seg 1, which follows the red top piece
                // of the shaft.
                Seg(seg % 2 == 0 ? caneRed : caneWhite, prev, next, 0.35f);
                prev = next;
            }
        }

        // scattered kisses, drops and the far hills
        for (int i = 0; i < 150; i++)
        {
            // Kisses and drops are spread over ±169, inside the posts at 174.5, without PickBox or
            // clear, so they can land on rivers or other pieces.
            float kx = range(-169f, 169f);
            float kz = range(-169f, 169f);
            float size = range(0.35f, 0.8f);
            kisses.At(kx, kz).AddMesh(cone8, Matrix4x4.TRS(new Vector3(kx, groundY, kz), Quaternion.identity, new Vector3(size, size * range(1.6f, 2.4f), size)));
        }
        for (int i = 0; i < 120; i++)
        {
            float dx = range(-169f, 169f);
            float dz = range(-169f, 169f);
            float size = range(0.5f, 1.4f);
            // i % 5 spreads the 120 drops evenly, 24 per colour. At is given the same x and z as
            // the drop's position.
            drops[i % 5].At(dx, dz).AddMesh(SphMesh, Matrix4x4.TRS(new Vector3(dx, groundY, dz), Quaternion.Euler(0f, range(0f, 360f), 0f), new Vector3(size, size * 0.8f, size)));
        }
        for (int i = 0; i < 24; i++)
        {
            float angle = range(0f, 6.28f);
            // The hills stand 750 to 2000 from the centre, far beyond the walls at ±177, and sit 1
            // below groundY. An angle up to 6.28 covers just under a full turn.
            float dist = range(750f, 2000f);
            float size = range(160f, 420f);
            fars[i % 4].AddMesh(mound, Matrix4x4.TRS(new Vector3(Mathf.Cos(angle) * dist, groundY - 1f, Mathf.Sin(angle) * dist), Quaternion.Euler(0f, range(0f, 360f), 0f), new Vector3(size, range(40f, 140f), size * range(0.7f, 1.1f))));
        }

        // These calls come after every loop, so each builder is spawned with all its pieces. The
        // last argument is false for the ground, river strips, streaks, windows, frames, fence
        // balls and hills, and true for the rest.
        Spawn("CandyGround", ground, groundMat, false);
        Spawn("CandyFoam", foam, foamMat, false);
        Spawn("CandyRiverA", riverA, riverMat, false);
        Spawn("CandyRiverB", riverB, riverMat, false);
        Spawn("CandyStreak", streaks, streakMat, false);
        for (int i = 0; i < 8; i++) Spawn("CandyBlock" + i.ToString(), blocks[i], blockMats[i], true);
        Spawn("CandyCream", cream, creamMat, true);
        Spawn("CandyWindow", window, chocoMat, false);
        Spawn("CandyFrame", frame, creamMat, false);
        Spawn("CandyTower", tower, waffleMat, true);
        Spawn("CandyBand", band, creamMat, true);
        Spawn("CandyHat", hat, hatMat, true);
        Spawn("CandyCherry", cherry, cherryMat, true);
        for (int i = 0; i < 4; i++) Spawn("CandyFrost" + i.ToString(), frosts[i], frostMats[i], true);
        for (int i = 0; i < 6; i++) Spawn("CandyJelly" + i.ToString(), jellies[i], jellyMats[i], true);
        Spawn("CandyDough", dough, doughMat, true);
        Spawn("CandyPretzel", pretzel, pretzelMat, true);
        Spawn("CandyCaneRed", caneRed, caneRedMat, true);
        Spawn("CandyCaneWhite", caneWhite, caneWhiteMat, true);
        Spawn("CandyFenceBall", fenceBall, cherryMat, false);
        Spawn("CandyTrunk", trunk, trunkMat, true);
        Spawn("CandyLeaf", leaf, leafMat, true);
        Spawn("CandyNut", nut, nutMat, true);
        Spawn("CandyLolStick", lolStick, caneWhiteMat, true);
        for (int i = 0; i < 3; i++) Spawn("CandyLol" + i.ToString(), lols[i], lolMats[i], true);
        for (int i = 0; i < 4; i++) Spawn("CandyFar" + i.ToString(), fars[i], farMats[i], false);
        kisses.Spawn("CandyKiss", kissMat, true, 220f, groundY);
        for (int i = 0; i < 5; i++) drops[i].Spawn("CandyDrop" + i.ToString(), dropMats[i], true, 200f, groundY);

        // FinishWorld runs only after every candy object has been spawned.
        FinishWorld(scene, 40f, 260f, new Color(1f, 0.82f, 0.92f), 220f, 2200f, new Color(0.82f, 0.74f, 0.8f), new Color(0.6f, 0.82f, 1f));
        PlsWorkBro.Log.LogInfo("OOOHHHH Candy is cooked");
    }
}
