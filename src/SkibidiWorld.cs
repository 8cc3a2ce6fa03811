/*
 * Generates and tears down a procedural city made of merged meshes, box colliders and shared
 * materials, all parented under one root object. Build always calls Stop first, so static state
 * from a previous city (root, generated meshes, building and keep-out lists, pixel-light setting,
 * unit registry) is cleared before new geometry is made. Spawn turns an accumulated MeshBro into a
 * renderer under root and records the mesh for later destruction. CookShell and ShellBox emit
 * building walls with a front door gap and an awning, and add matching axis-aligned colliders.
 * MakeInteriorMats fills the shared interior material table used elsewhere.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class SkibidiWorld
{
    public static int Mode;
    public const int CAR_COUNT = 48;
    public const float UNIT_DAMAGE = 350f;
    public const float CAR_HP = 0f;
    public const float CAR_SCALE = 1.4f;
    public const int TREE_MAX = 1400;
    public const float TRAIN_H = 0f;
    public const float FLOOR_H = 3.6f;
    public const float WALL_T = 1f;
    public const float DOOR_W = 8f;
    public const float DOOR_H = 3.2f;
    public const float DOOR_CX = -5.35f;
    public static bool Battle;
    public static int Layer;
    public static Mesh CubeMesh, CylMesh, SphMesh;
    public static Material[] IMats;
    public static Material[] FloorMats;
    public static Material mDoor, mNum, mWarm;
    /// <summary>
    /// Parent of every spawned renderer and collider; Spawn and AddCollider require it to be
    /// non-null, and Stop destroys it together with all of its children.
    /// </summary>
    static GameObject root;

    const float TRK = 6.6f;
    const float PLAT_HW = 4f;
    const float STX_O = -20f;

    public const float DEPTH = 11f;
    const float HALL_H = 7f;
    const float W_RIN = 220f, W_RMID = 430f, W_ROUT = 660f, W_HT = 50f, W_TH = 12f;
    static Mesh roofMeshW, endsMeshW;
    static MeshBro hdStone, hdWood;

    /// <summary>
    /// Tests a candidate rectangle against stored rectangles packed as (x0, z0, x1, z1) in x, y, z,
    /// w, padded by 0.6 on every side. Example: a stored (0,0,10,10) rejects a candidate starting
    /// at x0 = 10.5, because 10.5 &lt; 10.6.
    /// </summary>
    static bool RoofHit(List<Vector4> used, float x0, float z0, float x1, float z1)
    {
        for (int i = 0; i < used.Count; i++)
        {
            Vector4 u = used[i];
            if (x0 < u.z + 0.6f && x1 > u.x - 0.6f && z0 < u.w + 0.6f && z1 > u.y - 0.6f) return true;
        }
        return false;
    }

    /// <summary>
    /// Rectangles are (minX, minZ, maxX, maxZ) and circles are (centerX, centerZ, radius), and both
    /// use strict comparisons, so points on an edge are not blocked. Example: with circle (0,0,5),
    /// point (3,4) gives 25, which is not &lt; 25, so it passes.
    /// </summary>
    static bool KoHit(float x, float z)
    {
        for (int i = 0; i < koRects.Count; i++)
        {
            Vector4 r = koRects[i];
            if (x > r.x && x < r.z && z > r.y && z < r.w) return true;
        }
        for (int i = 0; i < koCircles.Count; i++)
        {
            Vector3 c = koCircles[i];
            float dx = x - c.x, dz = z - c.y;
            if (dx * dx + dz * dz < c.z * c.z) return true;
        }
        return false;
    }

    public static void Stop()
    {
        if (root != null) UnityEngine.Object.DestroyImmediate(root);
        root = null;
        // Destroying root does not free meshes created in code, so each generated mesh is
        // destroyed explicitly here.
        foreach (Mesh m in meshes) { if (m != null) UnityEngine.Object.Destroy(m); }
        meshes.Clear();
        blds.Clear();
        // The first call, with a negative sentinel, records the current pixel light count; later
        // calls restore that recorded value.
        if (savedPixelLights < 0) savedPixelLights = QualitySettings.pixelLightCount;
        else QualitySettings.pixelLightCount = savedPixelLights;
        koRects.Clear();
        koCircles.Clear();
        JpText.Reset();
        UnitsBro.Clear();
        CubeMesh = null; CylMesh = null; SphMesh = null;
        Battle = false;
    }

    public static void Build(Scene scene)
    {
        // Stop runs first so that a rebuild never stacks on an older city. If generation throws,
        // the error is only logged and the partly built objects stay in place until the next Stop.
        Stop();
        try
        {
            BuildInternal(scene);
        }
        catch (Exception ex)
        {
            PlsWorkBro.Log.LogError("AMMMDDD City faceplanted: " + ex);
        }
    }

    public static void Lay(GameObject go)
    {
        // Passing true includes inactive children, so hidden parts also get Layer.
        foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = Layer;
    }

    public static void AddBox(GameObject g, Vector3 center, Vector3 size)
    {
        BoxCollider bc = g.AddComponent<BoxCollider>();
        bc.center = center;
        bc.size = size;
    }

    public static Transform Panel(Transform parent, Mesh cube, Material mat, Vector3 pos, Vector3 scale)
    {
        GameObject p = new GameObject("Panel");
        p.transform.SetParent(parent, false);
        p.transform.localPosition = pos;
        p.transform.localScale = scale;
        p.AddComponent<MeshFilter>().sharedMesh = cube;
        MeshRenderer mr = p.AddComponent<MeshRenderer>();
        mr.sharedMaterial = mat;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        // The collider is added after the mesh filter, so Unity sizes it to the cube mesh's
        // bounds, and the local scale then stretches it along with the panel.
        p.AddComponent<BoxCollider>();
        return p.transform;
    }

    static GameObject Spawn(string name, MeshBro mb, Material mat, bool shadows)
    {
        Mesh m = mb.ToMesh(name);
        // A null result means nothing was generated, so callers must handle a null GameObject.
        if (m == null) return null;
        if (name == "Ground" || name == "Roads" || name == "Walks" || name == "Lawns") m.RecalculateTangents();
        meshes.Add(m);
        GameObject go = new GameObject(name);
        go.transform.SetParent(root.transform, false);
        go.AddComponent<MeshFilter>().sharedMesh = m;
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = mat;
        if (!shadows) mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        return go;
    }

    static void AddCollider(Vector3 center, Vector3 size)
    {
        GameObject go = new GameObject("BuildingCol");
        go.transform.SetParent(root.transform, false);
        // Position is set in world space and no rotation is applied, so the collider stays
        // axis-aligned.
        go.transform.position = center;
        go.AddComponent<BoxCollider>().size = size;
    }

    static int PickGroup(System.Random rng)
    {
        // The thresholds give groups 0 to 3 weights of 35%, 30%, 20% and 15%. Example: r = 0.7
        // falls through to group 2.
        double r = rng.NextDouble();
        if (r < 0.35) return 0;
        if (r < 0.65) return 1;
        if (r < 0.85) return 2;
        return 3;
    }

    static void ShellBox(MeshBro mb, Vector3 c, Quaternion q, float yaw, bool odd, float y0, float x0, float x1, float yy0, float yy1, float z0, float z1)
    {
        // The extents are in the building's local frame. The center offset is rotated by q, while
        // height is set absolutely from y0. For yaws near ±90 the collider's x and z sizes are
        // swapped, because the collider itself is not rotated.
        Vector3 off = new Vector3((x0 + x1) * 0.5f, 0f, (z0 + z1) * 0.5f);
        Vector3 wc = c + q * off;
        wc.y = y0 + (yy0 + yy1) * 0.5f;
        Vector3 sz = new Vector3(x1 - x0, yy1 - yy0, z1 - z0);
        mb.OBox(wc, yaw, sz, false, false, true);
        AddCollider(wc, odd ? new Vector3(sz.z, sz.y, sz.x) : sz);
    }

    static void CookShell(MeshBro mb, MeshBro dk, Vector3 c, float yaw, float W, float D, float y0, float Hb)
    {
        Quaternion q = Quaternion.Euler(0f, yaw, 0f);
        bool odd = Mathf.Abs(Mathf.Abs(yaw) - 90f) < 1f;
        const float vt = WALL_T;
        float hx = W * 0.5f, hz = D * 0.5f;
        const float doorGap = 4f;
        float dcx = DOOR_CX;
        // The side walls span the full depth. The back wall fits between them, and the front wall
        // is split around a door opening from dcx−4 to dcx+4 (DOOR_W wide), with a lintel from
        // DOOR_H up to Hb. Example: W = 30 gives front segments from −14 to −9.35 and from −1.35
        // to 14.
        ShellBox(mb, c, q, yaw, odd, y0, -hx, -hx + vt, 0f, Hb, -hz, hz);
        ShellBox(mb, c, q, yaw, odd, y0, hx - vt, hx, 0f, Hb, -hz, hz);
        ShellBox(mb, c, q, yaw, odd, y0, -hx + vt, hx - vt, 0f, Hb, hz - vt, hz);
        ShellBox(mb, c, q, yaw, odd, y0, -hx + vt, dcx - doorGap, 0f, Hb, -hz, -hz + vt);
        ShellBox(mb, c, q, yaw, odd, y0, dcx + doorGap, hx - vt, 0f, Hb, -hz, -hz + vt);
        ShellBox(mb, c, q, yaw, odd, y0, dcx - doorGap, dcx + doorGap, DOOR_H, Hb, -hz, -hz + vt);
        float rw = 10.4f;
        // The awning is 3.2 deep and centered 1.6 in front of the front face, so it spans from
        // −hz−3.2 to −hz, flush with the wall. Its center sits at y0 + 3.75.
        Vector3 rc = c + q * new Vector3(dcx, 0f, -hz - 1.6f);
        rc.y = y0 + DOOR_H + 0.55f;
        dk.OBox(rc, yaw, new Vector3(rw, 0.28f, 3.2f), true, true, true);
        AddCollider(rc, odd ? new Vector3(3.2f, 0.28f, rw) : new Vector3(rw, 0.28f, 3.2f));
        for (int s = -1; s <= 1; s += 2)
        {
            // The posts stand ±4.9 from the door center, 0.3 inside the awning's outer edge. They
            // are 3.75 tall and centered at 1.875, so they rise from y0 to the awning's
            // mid-height. Their square footprint needs no axis swap.
            Vector3 ft = c + q * new Vector3(dcx + s * (rw * 0.5f - 0.3f), 0f, -hz - 2.9f);
            ft.y = y0 + 1.875f;
            dk.OBox(ft, yaw, new Vector3(0.3f, 3.75f, 0.3f), true, false, true);
            AddCollider(ft, new Vector3(0.3f, 3.75f, 0.3f));
        }
    }

    static void Ring(MeshBro mb, float x0, float z0, float x1, float z1, float y0, float y1, float o)
    {
        // The front and back bars include the corners (x0−o to x1+o), and the side bars fill only
        // z0 to z1, giving a frame of width o with no overlap.
        mb.Box(new Vector3(x0 - o, y0, z0 - o), new Vector3(x1 + o, y1, z0), true, true, true);
        mb.Box(new Vector3(x0 - o, y0, z1), new Vector3(x1 + o, y1, z1 + o), true, true, true);
        mb.Box(new Vector3(x0 - o, y0, z0), new Vector3(x0, y1, z1), true, true, true);
        mb.Box(new Vector3(x1, y0, z0), new Vector3(x1 + o, y1, z1), true, true, true);
    }

    static void MakeInteriorMats()
    {
        FloorMats = TexBro.Floors();
        // Slots 0 to 14 are fixed, and floor materials start at 15, so the 26 slots hold at most
        // 11 entries from FloorMats. Slot 0 and slot 15 refer to the same material.
        IMats = new Material[26];
        IMats[0] = FloorMats[0];
        IMats[1] = MatsGoBrr.Make(new Color(0.94f, 0.95f, 0.97f), 0f, 0.15f, MatsGoBrr.Noise(16, 0.05f), false);
        IMats[2] = TexBro.Metal(new Color(0.45f, 0.47f, 0.52f), 0.6f);
        Texture2D wood = MatsGoBrr.Tex(64, 64, (x, y) =>
        {
            // x / 6 is integer division, so the stripe phase changes in bands six pixels wide, and
            // the sine along y draws the grain lines.
            float v = 0.9f + 0.08f * Mathf.Sin(y * 0.55f + MatsGoBrr.Hash(0, x / 6) * 6f) + (MatsGoBrr.Hash(x / 2, y) - 0.5f) * 0.05f;
            return new Color(v, v * 0.97f, v * 0.93f, 1f);
        });
        Texture2D fab = MatsGoBrr.Noise(16, 0.1f);
        IMats[3] = MatsGoBrr.Make(new Color(0.58f, 0.4f, 0.24f), 0f, 0.45f, wood, false);
        IMats[4] = TexBro.Plaster(new Color(0.97f, 0.98f, 1f));
        IMats[5] = TexBro.Metal(new Color(0.16f, 0.17f, 0.21f), 0.25f);
        IMats[6] = MatsGoBrr.Make(new Color(0.2f, 0.36f, 0.62f), 0f, 0.1f, fab, false);
        IMats[7] = MatsGoBrr.Make(new Color(0.85f, 0.4f, 0.18f), 0f, 0.1f, fab, false);
        IMats[8] = TexBro.Grass(new Color(0.26f, 0.58f, 0.28f));
        IMats[9] = TexBro.Metal(new Color(0.8f, 0.82f, 0.86f), 0.85f);
        IMats[10] = MatsGoBrr.Glow(new Color(0.35f, 0.8f, 1f), 3f);
        IMats[11] = TexBro.Cloth(new Color(1f, 0.82f, 0.18f));
        mDoor = TexBro.Metal(new Color(0.4f, 0.6f, 0.78f), 0.8f);
        mNum = MatsGoBrr.Glow(new Color(1f, 0.5f, 0.05f), 3f);
        mWarm = MatsGoBrr.Glow(new Color(1f, 0.92f, 0.7f), 3f);
        // Slots 12 and 13 hold the same instances as mWarm and mNum, so a change made through
        // either reference affects both.
        IMats[12] = mWarm;
        IMats[13] = mNum;
        IMats[14] = TexBro.Plaster(new Color(0.82f, 0.14f, 0.11f));
        for (int i = 0; i < FloorMats.Length; i++) IMats[15 + i] = FloorMats[i];
    }
}
