/*
 * Builds terrain pieces under the shared root object: ramp slabs are added to a mesh builder for
 * visuals and paired with box colliders, while cone and lathed mound meshes get placed mesh
 * colliders. The public entry point calls Stop before the hot-and-cold setup and logs any
 * exception instead of rethrowing it.
 */
using BepInEx.Logging;
using System;
using UnityEngine;

public static partial class SkibidiWorld
{
    static void RampSlab(MeshBro mb, Vector3 lo, Vector3 hi, float width)
    {
        Vector3 v = (hi - lo).normalized;
        Vector3 p = Vector3.Cross(Vector3.up, v).normalized;
        Vector3 n = Vector3.Cross(v, p).normalized;
        // Flipping the normal upward keeps the slab on the walkable side whichever end is higher.
        if (n.y < 0) n = -n;
        Quaternion rot = Quaternion.LookRotation(v, n);
        // The extra 0.4 makes neighbouring slabs overlap at their ends.
        float len = (hi - lo).magnitude + 0.4f;
        // Shifting down by half the 0.8 thickness puts the top face on the lo-to-hi line.
        Vector3 c = (lo + hi) * 0.5f - n * 0.4f;
        mb.AddMesh(CubeMesh, Matrix4x4.TRS(c, rot, new Vector3(width, 0.8f, len)));
        var go = new GameObject("Ramp"); go.transform.SetParent(root.transform, false);
        go.transform.position = c; go.transform.rotation = rot;
        go.AddComponent<BoxCollider>().size = new Vector3(width, 0.8f, len);
    }
    static void ConeCol(Mesh cone, Vector3 basePos, float dia, float h)
    {
        var go = new GameObject("ConeCol"); go.transform.SetParent(root.transform, false);
        go.transform.position = basePos;
        go.transform.localScale = new Vector3(dia, h, dia);
        go.AddComponent<MeshCollider>().sharedMesh = cone;
    }
    static Mesh MakeMound()
    {
        ProfileBro p = new ProfileBro();
        int steps = 10;
        for (int i = 0; i <= steps; i++)
        {
            float t = 1 - i / (float)steps;
            // The radius runs from 0 at t=1 through 0.5 at t=0.5 to 1 at t=0, a smooth cosine
            // bulge.
            float radius = 0.5f * (1 + Mathf.Cos(Mathf.PI * t));
            p.Add(t, radius, false);
        }
        return ShapeBro.Lathe(p, 22);
    }
    static Mesh MakeRim()
    {
        ProfileBro p = new ProfileBro();
        p.Add(1.0f, 0.00f, false).Add(0.95f, 0.50f, false).Add(0.88f, 1.00f, false).Add(0.8f, 0.6f, false).Add(0.72f, 0, false);
        return ShapeBro.Lathe(p, 24);
    }
    static void MeshColAt(Mesh m, Vector3 p, float yaw, Vector3 sc)
    {
        var go = new GameObject("MoundCol"); go.transform.SetParent(root.transform, false);
        go.transform.position = p; go.transform.rotation = Quaternion.Euler(0, yaw, 0);
        go.transform.localScale = sc;
        go.AddComponent<MeshCollider>().sharedMesh = m;
    }
    public static void CookHotCold(UnityEngine.SceneManagement.Scene scene)
    {
        Stop();
        try { CookHotColdForReal(scene); }
        catch (Exception e) { PlsWorkBro.Log.LogError("AMMMDDD Hot&Cold faceplanted: " + e); }
    }
}
