/*
 * Builds candy-themed geometry into MeshBro builders for a newly loaded level. CookCandy is the
 * entry point: it calls Stop to tear down the previous level, then runs CookCandyForReal. Any
 * exception from that build is logged, so the scene load continues. CandyWindows and CandyBridge
 * add framed window boxes and railed decks to whichever builders they are given.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// AMMMDDD - candy-coloured world built from custom triangle meshes.
/// The previous level's candy is torn down first so nothing floats between maps.
/// </summary>
public static partial class SkibidiWorld
{
    /// <summary>Candy glowing windows punched into a long wall.</summary>
    private static void CandyWindows(MeshBro win, MeshBro frm,
                                     float x0, float z0, float x1, float z1, float y0, float y1)
    {
        // Walls shorter than 3.6 get no windows at all.
        if (y1 - y0 < 3.6f) return;
        // There is one window per 4.5 units of length, with at least one. For example, a width of
        // 10 gives (int)2.22 = 2 windows per face.
        int alongX = Mathf.Max(1, (int)((x1 - x0) / 4.5f));
        int alongZ = Mathf.Max(1, (int)((z1 - z0) / 4.5f));
        for (int i = 0; i < alongX; i++)
        {
            // Windows are centred in equal slots. With a width of 10 and 2 windows, they sit at
            // x0+2.5 and x0+7.5.
            float cx = x0 + (i + 0.5f) * (x1 - x0) / alongX;
            // north and south faces
            for (int side = -1; side <= 1; side += 2)
            {
                float z = side < 0 ? z0 : z1;
                // Both boxes reach 0.02 inside the wall and stick out along the face's outward
                // sign. The pane extends 0.12 and the frame 0.07, so the pane stands proud of the
                // frame. Min/Max order the corners for either face.
                float inner = z - side * 0.02f;
                float frmOuter = z + side * 0.07f;
                float winOuter = z + side * 0.12f;
                frm.Box(new Vector3(cx - 0.95f, y0 + 1.1f, Mathf.Min(inner, frmOuter)),
                        new Vector3(cx + 0.95f, y0 + 3.1f, Mathf.Max(inner, frmOuter)), true, true, true);
                win.Box(new Vector3(cx - 0.7f, y0 + 1.3f, Mathf.Min(inner, winOuter)),
                        new Vector3(cx + 0.7f, y0 + 2.9f, Mathf.Max(inner, winOuter)), true, true, true);
            }
        }
        for (int i = 0; i < alongZ; i++)
        {
            float cz = z0 + (i + 0.5f) * (z1 - z0) / alongZ;
            // east and west faces
            for (int side = -1; side <= 1; side += 2)
            {
                float x = side < 0 ? x0 : x1;
                float inner = x - side * 0.02f;
                float frmOuter = x + side * 0.07f;
                float winOuter = x + side * 0.12f;
                frm.Box(new Vector3(Mathf.Min(inner, frmOuter), y0 + 1.1f, cz - 0.95f),
                        new Vector3(Mathf.Max(inner, frmOuter), y0 + 3.1f, cz + 0.95f), true, true, true);
                win.Box(new Vector3(Mathf.Min(inner, winOuter), y0 + 1.3f, cz - 0.7f),
                        new Vector3(Mathf.Max(inner, winOuter), y0 + 2.9f, cz + 0.7f), true, true, true);
            }
        }
    }

    /// <summary>Candy-coloured bridge deck with striped posts and rails.</summary>
    private static void CandyBridge(MeshBro deck, MeshBro cR, MeshBro cW,
                                    Vector3 c, Vector2 tangent, float len, float wid)
    {
        Vector2 right = new Vector2(-tangent.y, tangent.x).normalized;
        // After this yaw, local +z points along right, so len and a0 run along right and wid runs
        // across it.
        float rot = Mathf.Atan2(right.x, right.y) * Mathf.Rad2Deg;
        Quaternion q = Quaternion.Euler(0f, rot, 0f);
        deck.OBox(c + new Vector3(0f, 0.25f, 0f), rot, new Vector3(wid, 0.36f, len), true, true, true);
        // There is one post interval per 3 units, and at least one. For example, len 9 gives 3
        // intervals and posts at -4.5, -1.5, 1.5 and 4.5 on each side.
        int rungs = Mathf.Max(1, (int)(len / 3f));
        for (int i = 0; i <= rungs; i++)
        {
            float a0 = -len * 0.5f + i * (len / rungs);
            for (int side = -1; side <= 1; side += 2)
            {
                Vector3 pt = c + q * new Vector3(side * (wid * 0.5f - 0.15f), 0.4f, a0);
                // Posts alternate between cR and cW by index, and each rail takes the colour of
                // the post it starts from.
                MeshBro m = i % 2 == 0 ? cR : cW;
                Seg(m, pt, pt + Vector3.up * 1.5f, 0.12f);// little candy posts
                if (i < rungs) // rail between posts
                {
                    // The rail is centred halfway to the next post, just under the post tops at
                    // 1.9, and is 0.05 longer than the gap so it overlaps.
                    Vector3 mid = c + q * new Vector3(side * (wid * 0.5f - 0.15f), 1.85f, a0 + len / rungs * 0.5f);
                    m.OBox(mid, rot, new Vector3(0.2f, 0.2f, len / rungs + 0.05f), true, true, true);
                }
            }
        }
    }

    public static void CookCandy(Scene scene)
    {
        Stop();// drop last level's candy & balloons first, no floating previous mesh
        // The error is logged and not rethrown.
        try { CookCandyForReal(scene); }
        catch (Exception e) { PlsWorkBro.Log.LogError("AMMMDDD Candy faceplanted: " + e); }
    }
}
