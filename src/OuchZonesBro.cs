/*
 * Hazard zones of the lava maps. The static lists are filled by the level builders before this
 * component is added to the root. During battle, every 0.5 s of game time, living units standing
 * in a hot circle near the ground take damage through DuctTapeBro.Hurt, again on every tick while
 * they stay. A hot circle's w is its burn strength, 10·w damage per second; circles with w of 0 or
 * below (the volcanoes' −1) burn nothing and only keep the builders' scenery clear. Units
 * wading in the cold zones (springs and the water path) are not hurt but slowed each physics step
 * by a drag on their horizontal velocity, like icy water. Units are found through
 * YallComeHere.Scan, and the per-unit map clears outside battle.
 */
using System.Collections.Generic;
using UnityEngine;

public class OuchZonesBro : MonoBehaviour
{
    /// <summary>
    /// Hot circles as (x, z, radius, w). The radius is read through Mathf.Abs, as the builders'
    /// own placement checks read it. w is the burn strength: a unit takes 5·w health per 0.5 s
    /// tick (10·w per second). A w of zero or below burns nothing; such a circle only keeps
    /// scenery clear, which is what the volcanoes' circles (w −1) do, since the builders read
    /// them to keep hills, pits, trees and houses off the solid cones. Pools burn at 1, and the
    /// small bright lava spots and Hell's lava at 5.
    /// </summary>
    public static readonly List<Vector4> Hot = new List<Vector4>();
    /// <summary>
    /// Cold circles as (x, z, radius, 0); the 0 in w is the same burn strength, so cold water
    /// never burns. It only slows.
    /// </summary>
    public static readonly List<Vector4> Cold = new List<Vector4>();
    /// <summary>
    /// Cold rectangles as (min x, min z, max x, max z), the water path between the two halves.
    /// </summary>
    public static readonly List<Vector4> ColdRect = new List<Vector4>();
    /// <summary>
    /// The map's ground height; only units whose body centre is within NEAR of it are touched.
    /// </summary>
    public static float GroundY;

    const float TICK = 0.5f;
    const float BURN = 10f;
    /// <summary>
    /// A standing unit's body centre sits about 1 m up; 2.5 m still counts a stumbling one but
    /// spares units on the hop platforms 3 m over the water path and on volcano flanks.
    /// </summary>
    const float NEAR = 2.5f;
    /// <summary>
    /// Horizontal drag in cold water, per second: each 0.02 s step takes 6% off the speed.
    /// </summary>
    const float CHILL = 3f;

    /// <summary>
    /// Keyed by unit root and kept by YallComeHere.Scan; units that are gone leave it on the next scan.
    /// </summary>
    readonly Dictionary<Transform, YallComeHere.GuyHp> map = new Dictionary<Transform, YallComeHere.GuyHp>();
    float t;

    void Update()
    {
        if (!DuctTapeBro.InBattle()) { map.Clear(); t = 0f; return; }
        // Game time, so nothing burns while the game is paused.
        t += Time.deltaTime;
        if (t < TICK) return;
        t -= TICK;
        YallComeHere.Scan(map);

        foreach (KeyValuePair<Transform, YallComeHere.GuyHp> kv in map)
        {
            YallComeHere.GuyHp s = kv.Value;
            if (!s.alive || s.hp == null) continue;
            s.u.Refresh();
            float w = Burn(s.u.pos);
            // The damage pushes up, away from the lava under the unit.
            if (w > 0f) DuctTapeBro.Hurt(s.hp, Vector3.up, w * BURN * TICK);
        }
    }

    void FixedUpdate()
    {
        if (map.Count == 0) return;
        foreach (KeyValuePair<Transform, YallComeHere.GuyHp> kv in map)
        {
            YallComeHere.GuyHp s = kv.Value;
            if (kv.Key == null || s.u.rbs == null) continue;
            s.u.Refresh();
            if (!InCold(s.u.pos)) continue;
            // Dead bodies are slowed too: the drag is the water's, not the unit's.
            foreach (Rigidbody rb in s.u.rbs)
            {
                if (rb == null || rb.isKinematic) continue;
                Vector3 v = rb.velocity;
                rb.AddForce(new Vector3(-v.x, 0f, -v.z) * CHILL, ForceMode.Acceleration);
            }
        }
    }

    /// <summary>
    /// The strongest burn among the hot circles holding p, or 0 off the ground or outside them.
    /// </summary>
    static float Burn(Vector3 p)
    {
        if (p.y - GroundY > NEAR) return 0f;
        float w = 0f;
        for (int k = 0; k < Hot.Count; k++)
        {
            Vector4 h = Hot[k];
            if (Vector2.Distance(new Vector2(p.x, p.z), new Vector2(h.x, h.y)) < Mathf.Abs(h.z)) w = Mathf.Max(w, h.w);
        }
        return w;
    }

    static bool InCold(Vector3 p)
    {
        if (p.y - GroundY > NEAR) return false;
        for (int k = 0; k < Cold.Count; k++)
            if (Vector2.Distance(new Vector2(p.x, p.z), new Vector2(Cold[k].x, Cold[k].y)) < Cold[k].z) return true;
        for (int k = 0; k < ColdRect.Count; k++)
        {
            Vector4 r = ColdRect[k];
            if (p.x >= r.x && p.x <= r.z && p.z >= r.y && p.z <= r.w) return true;
        }
        return false;
    }
}
