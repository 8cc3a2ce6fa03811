/*
 * Swaps a building's filler object for a generated interior when a unit comes close, and swaps
 * back after the units leave. Every 0.3 seconds, each building is checked against the positions in
 * UnitsBro.Pos.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class BldBro
{
    public float cx, cz, y0, yaw, W, D;
    public float x0, x1, z0, z1;
    public float top, fh = SkibidiWorld.FLOOR_H;
    public float lastKeep;
    public int floors, tpl, seed;
    public bool mart, decor;
    public GameObject filler;
    public InteriorBro interior;
}

public class InsideBro : MonoBehaviour
{
    public List<BldBro> List;
    float t;

    void Update()
    {
        if (List == null) return;
        t -= Time.unscaledDeltaTime;
        if (t > 0f) return;
        t = 0.3f;
        float now = Time.unscaledTime;
        for (int b = 0; b < List.Count; b++)
        {
            BldBro bd = List[b];
            bool inside = false, nearby = false;
            for (int i = 0; i < UnitsBro.Pos.Count; i++)
            {
                Vector3 c = UnitsBro.Pos[i];
                // Units more than 40 above top are ignored. The 14 margin creates an interior and
                // the wider 26 margin only keeps one; for x0 = 0, a unit at x = -20 holds an
                // existing interior but cannot start one.
                if (c.y > bd.top + 40f) continue;
                if (c.x > bd.x0 - 26f && c.x < bd.x1 + 26f && c.z > bd.z0 - 26f && c.z < bd.z1 + 26f)
                {
                    nearby = true;
                    if (c.x > bd.x0 - 14f && c.x < bd.x1 + 14f && c.z > bd.z0 - 14f && c.z < bd.z1 + 14f)
                        inside = true;
                }
            }
            if (bd.interior == null)
            {
                if (inside) Activate(bd);
            }
            else if (nearby) bd.lastKeep = now;
            else if (now - bd.lastKeep > 4f) Deactivate(bd);
        }
    }

    void Activate(BldBro b)
    {
        var g = new GameObject("Interior");
        g.transform.SetParent(transform, false);
        var ib = g.AddComponent<InteriorBro>();
        try { ib.Init(b); }
        catch (Exception e) { PlsWorkBro.Log.LogError("AMMMDDD Interior faceplanted: " + e); }
        // Assigned even when Init throws, so that building counts as active until it is
        // deactivated.
        b.interior = ib;
        b.lastKeep = Time.unscaledTime;
        if (b.filler != null) b.filler.SetActive(false);
    }

    void Deactivate(BldBro b)
    {
        if (b.interior != null) Destroy(b.interior.gameObject);
        b.interior = null;
        if (b.filler != null) b.filler.SetActive(true);
    }
}
