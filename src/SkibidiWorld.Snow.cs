/*
 * Builds a replacement landscape for a scene by attaching behaviour components to a shared root
 * object. Each entry point calls Stop first, then runs its build inside a try block that logs any
 * exception rather than throwing it. The snow path gets a ground height from InitWorld, then runs
 * FinishWorld for the common sky, hiding, runner and camera setup, then adds its own components.
 * Cloud and Lounger append primitive meshes to a MeshBro at a given position.
 */
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class SkibidiWorld
{
    public static void CookSnow(Scene scene, bool everest = false)
    {
        Stop();
        try
        {
            // The returned height is handed to both SnowValleyBro and MountainFogBro so they share
            // one ground level.
            float groundY = InitWorld(scene, "SnowWorld", 9, 12);
            HideBro.KillGround = true;
            Color fog = new Color(0.74f, 0.85f, 0.97f);
            // With everest set, the map half-size grows from 440 to 12000 and the fog range from
            // 30–750 to 150–9000; the same start and end values are repeated for MountainFogBro
            // below and must stay in step.
            FinishWorld(scene, 40f, everest ? 12000f : 440f, fog,
                everest ? 150f : 30f, everest ? 9000f : 750f,
                new Color(0.54f, 0.64f, 0.8f), fog);
            DarkModeBro dm = root.AddComponent<DarkModeBro>();
            dm.Factor = 0.95f;
            dm.Tint = new Color(0.92f, 0.96f, 1f);   // a tinge of winter
            SnowValleyBro sv = root.AddComponent<SnowValleyBro>();
            sv.GroundY = groundY;
            sv.Everest = everest;
            sv.Init();
            MountainFogBro fb = root.AddComponent<MountainFogBro>();
            fb.GroundY = groundY;
            fb.Start0 = everest ? 150f : 30f;
            fb.End0 = everest ? 9000f : 750f;
            // This replaces the 9000 Far set in FinishWorld, and GetComponent only finds
            // ZoomOutBro because FinishWorld has already added it.
            if (everest) root.GetComponent<ZoomOutBro>().Far = 40000f;
        }
        catch (Exception e)
        {
            PlsWorkBro.Log.LogError("AMMMDDD Snow faceplanted: " + e);
        }
    }

    /// <summary>
    /// The map is square: half sets both MapHalfX and MapHalfZ, and engage is passed on to
    /// YallComeHere.
    /// </summary>
    private static void FinishWorld(Scene scene, float engage, float half,
                                    Color fog, float fs, float fe, Color amb, Color sky)
    {
        InsideBro ib = root.AddComponent<InsideBro>();
        ib.List = blds;

        Lay(root);
        SkyBro.Apply(fog, fs, fe, amb, sky);
        HideBro.Hide(scene, root);

        RunnerBro runner = root.AddComponent<RunnerBro>();
        runner.Target = scene;
        runner.Skip = root;
        root.AddComponent<TickTockBro>();

        YallComeHere g = root.AddComponent<YallComeHere>();
        g.Engage = engage;

        ZoomOutBro z = root.AddComponent<ZoomOutBro>();
        z.Far = 9000f;
        z.NearClip = 0.6f;
        z.LimitScale = 200f;
        z.MapHalfX = half;
        z.MapHalfZ = half;
        root.AddComponent<FreeCamBro>();
    }

    // ----------------------------------------------------------------------
    // shared builders
    // ----------------------------------------------------------------------
    private static void Cloud(MeshBro mb, Vector3 c, float s, System.Random rng)
    {
        // Next's upper bound is exclusive, so each cloud gets 4 to 6 puffs.
        int puffs = 4 + rng.Next(0, 3);
        for (int p = 0; p < puffs; p++)
        {
            // With four puffs, along is 0, 0.25, 0.5 and 0.75, so x offsets run from -1.1s to
            // 0.55s and the radius factor runs from 0.6 at the ends to 1 in the middle.
            float along = (float)p / puffs;
            Vector3 off = new Vector3((along - 0.5f) * s * 2.2f,
                (float)rng.NextDouble() * s * 0.25f, ((float)rng.NextDouble() - 0.5f) * s * 0.8f);
            float r = s * (0.55f + (float)rng.NextDouble() * 0.45f) * (1f - Mathf.Abs(along - 0.5f) * 0.8f);
            mb.AddMesh(SphMesh, Matrix4x4.TRS(c + off, Quaternion.identity, new Vector3(r * 1.5f, r * 0.7f, r)));
        }
    }

    private static void Lounger(MeshBro frame, MeshBro mat, Vector3 c, float yaw)
    {
        // Every offset below is in local space and turned by yaw about the vertical axis.
        Quaternion qy = Quaternion.Euler(0f, yaw, 0f);
        RotBox(mat, c + qy * new Vector3(0f, 0.42f, 0.35f), qy,
            new Vector3(0.85f, 0.12f, 1.4f), true);                            // sagging mat
        RotBox(mat, c + qy * new Vector3(0f, 0.66f, -0.58f), qy * Quaternion.Euler(28f, 0f, 0f),
            new Vector3(0.85f, 0.12f, 0.95f), false);                          // backrest
        // s takes only -1 and 1, mirroring the legs and rails on both sides.
        for (int s = -1; s <= 1; s += 2)
        {
            RotBox(frame, c + qy * new Vector3(s * 0.38f, 0.2f, 0.95f), qy, new Vector3(0.07f, 0.4f, 0.07f), false); // front leg
            RotBox(frame, c + qy * new Vector3(s * 0.38f, 0.2f, -0.2f), qy, new Vector3(0.07f, 0.4f, 0.07f), false); // legrest leg
            RotBox(frame, c + qy * new Vector3(s * 0.44f, 0.34f, 0.3f), qy, new Vector3(0.05f, 0.06f, 1.5f), false);  // side rail
        }
    }

    public static void CookBeach(Scene scene)
    {
        Stop();
        try { CookBeachForReal(scene); }
        catch (Exception e)
        {
            PlsWorkBro.Log.LogError("AMMMDDD Beach faceplanted: " + e);
        }
    }
}
