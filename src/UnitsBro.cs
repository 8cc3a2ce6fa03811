/*
 * Collects one world position per unit on each refresh and answers whether any of them lies inside
 * a box. Refresh finds components of DuctTapeBro.HealthType, reduces each one to its unit root,
 * and keeps a GuyBro per root so later refreshes reuse it.
 */
using System.Collections.Generic;
using UnityEngine;

public static class UnitsBro
{
    public static readonly List<Vector3> Pos = new List<Vector3>();
    static readonly Dictionary<Transform, GuyBro> cache = new Dictionary<Transform, GuyBro>();

    public static void Clear() { Pos.Clear(); cache.Clear(); }

    public static void Refresh()
    {
        Pos.Clear();
        DuctTapeBro.Init();
        if (DuctTapeBro.HealthType == null) return;
        var all = Object.FindObjectsOfType(DuctTapeBro.HealthType);
        var seen = new HashSet<Transform>();
        // Stops at 400 positions. seen skips roots already counted when a unit has several such
        // components.
        for (int i = 0; i < all.Length && Pos.Count < 400; i++)
        {
            var c = all[i] as Component;
            if (c == null) continue;
            var root = DuctTapeBro.UnitRoot(c);
            if (root == null || !seen.Add(root)) continue;
            GuyBro g;
            if (!cache.TryGetValue(root, out g) || g.rbs == null || g.rbs.Length == 0)
            {
                g = new GuyBro(root);
                cache[root] = g;
            }
            else g.Refresh();
            Pos.Add(g.pos);
        }
        List<Transform> dead = null;
        foreach (var kv in cache)
            if (kv.Key == null) { if (dead == null) dead = new List<Transform>(); dead.Add(kv.Key); }
        if (dead != null) for (int i = 0; i < dead.Count; i++) cache.Remove(dead[i]);
    }

    public static bool AnyIn(Transform t, Vector3 c, Vector3 h)
    {
        for (int i = 0; i < Pos.Count; i++)
        {
            // Box test in t's local space, where c is the centre and h the half-extents; for
            // example, h = (2,1,6) accepts a point 1.5 to the side.
            Vector3 d = t.InverseTransformPoint(Pos[i]) - c;
            if (Mathf.Abs(d.x) <= h.x && Mathf.Abs(d.y) <= h.y && Mathf.Abs(d.z) <= h.z) return true;
        }
        return false;
    }
}
