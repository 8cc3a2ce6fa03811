/*
 * Draws the armies together on the big maps. During battle (SkibidiWorld.Battle) it rescans the
 * units every 0.5 s: one GuyBro per unit root, found from the game's health components the way
 * IceSlideBro and UnitsBro find them, with liveness read from the health value. Each living unit
 * whose nearest other living unit is farther than Engage gets that unit as its target, and
 * FixedUpdate pulls it toward the target through its rigidbodies until it is within Engage.
 * Distances are measured in 3D; the pull is horizontal only, so gravity and the ground keep
 * units on their feet. A unit whose health can't be read counts as living. Outside battle the
 * map is cleared, so the units of the next battle are found afresh.
 * Get and HpNames are shared: IceSlideBro reads unit health through them too, and OuchZonesBro
 * finds its units through Scan.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class YallComeHere : MonoBehaviour
{
    /// <summary>
    /// Reach in metres within which a unit counts as engaged and is left alone. Maps set 35 to 60;
    /// 50 is the default the City keeps.
    /// </summary>
    public float Engage = 50f;

    /// <summary>
    /// Names of the health value to try on the game's HealthHandler, in order; Get takes the first
    /// field or property that exists.
    /// </summary>
    public static string[] HpNames = { "health", "currentHealth", "m_health", "Health", "hp" };

    /// <summary>Acceleration of the pull in m/s².</summary>
    const float PULL = 8f;
    /// <summary>
    /// No pull once the unit already closes in faster than this, so units that keep being pulled
    /// without friction don't build up speed without end.
    /// </summary>
    const float TOP_SPEED = 6f;

    /// <summary>One unit found by Scan: its body parts, its health component and whether it lives.</summary>
    public sealed class GuyHp
    {
        public GuyBro u;
        public Component hp;
        public bool alive = true;
    }

    readonly Dictionary<Transform, GuyHp> map = new Dictionary<Transform, GuyHp>();
    /// <summary>Each unit to pull, keyed by root, with the nearest other living unit when it lies beyond Engage.</summary>
    readonly Dictionary<Transform, GuyHp> target = new Dictionary<Transform, GuyHp>();
    float t;

    void Update()
    {
        t += Time.deltaTime;
        // The scene-wide scan and the O(n²) nearest search run only every 0.5 s.
        if (t < 0.5f) return;
        t = 0f;
        if (!SkibidiWorld.Battle) { map.Clear(); target.Clear(); return; }
        Scan(map);
        PickTargets();
    }

    /// <summary>
    /// Brings map up to date with the game's units, found from their health components the way
    /// IceSlideBro and UnitsBro find them: one entry per unit root, made on first sight, with its
    /// health component and liveness read through Get. A unit with several health components is
    /// alive if any of them says so, and one whose health can't be read counts as living. Units
    /// whose health components are gone (destroyed roots included) leave the map.
    /// </summary>
    public static void Scan(Dictionary<Transform, GuyHp> map)
    {
        DuctTapeBro.Init();
        if (DuctTapeBro.HealthType == null) return;
        var seen = new HashSet<Transform>();
        foreach (UnityEngine.Object o in FindObjectsOfType(DuctTapeBro.HealthType))
        {
            Component hp = o as Component;
            if (hp == null) continue;
            Transform root = DuctTapeBro.UnitRoot(hp);
            if (root == null) continue;
            GuyHp g;
            if (!map.TryGetValue(root, out g)) map[root] = g = new GuyHp { u = new GuyBro(root) };
            bool first = seen.Add(root);
            bool alive = true;
            object hv = Get(hp, HpNames);
            if (hv != null) { try { alive = Convert.ToSingle(hv) > 0f; } catch { } }
            if (first || alive) g.hp = hp;
            g.alive = first ? alive : g.alive || alive;
        }
        List<Transform> gone = null;
        foreach (var kv in map)
            if (kv.Key == null || !seen.Contains(kv.Key)) { if (gone == null) gone = new List<Transform>(); gone.Add(kv.Key); }
        if (gone != null) for (int i = 0; i < gone.Count; i++) map.Remove(gone[i]);
    }

    void PickTargets()
    {
        target.Clear();
        var live = new List<KeyValuePair<Transform, GuyHp>>();
        foreach (var kv in map)
        {
            if (!kv.Value.alive) continue;
            kv.Value.u.Refresh();
            live.Add(kv);
        }
        for (int i = 0; i < live.Count; i++)
        {
            GuyHp best = null;
            float bd = float.MaxValue;
            for (int j = 0; j < live.Count; j++)
            {
                if (j == i) continue;
                float d = (live[j].Value.u.pos - live[i].Value.u.pos).sqrMagnitude;
                if (d < bd) { bd = d; best = live[j].Value; }
            }
            // Only a unit whose nearest neighbour is out of reach is pulled, and toward that one.
            if (best != null && bd > Engage * Engage) target[live[i].Key] = best;
        }
    }

    void FixedUpdate()
    {
        if (!SkibidiWorld.Battle) return;
        foreach (var kv in target)
        {
            GuyHp s, to = kv.Value;
            if (kv.Key == null || to.u.root == null || !map.TryGetValue(kv.Key, out s)) continue;
            s.u.Refresh();
            to.u.Refresh();
            Vector3 d = to.u.pos - s.u.pos;
            // Stops as soon as the target comes within reach, without waiting for the next scan.
            if (d.sqrMagnitude <= Engage * Engage) continue;
            d.y = 0f;
            float len = d.magnitude;
            // A target almost straight above or below gives no horizontal direction to pull in.
            if (len < 0.01f) continue;
            Vector3 dir = d / len;

            Vector3 vel = Vector3.zero;
            int n = 0;
            foreach (Rigidbody rb in s.u.rbs)
                if (rb != null && !rb.isKinematic) { vel += rb.velocity; n++; }
            if (n == 0) continue;
            if (Vector3.Dot(vel / n, dir) >= TOP_SPEED) continue;
            // Acceleration moves every body part alike, whatever its mass, so the ragdoll isn't
            // torn apart by the pull.
            foreach (Rigidbody rb in s.u.rbs)
                if (rb != null && !rb.isKinematic) rb.AddForce(dir * PULL, ForceMode.Acceleration);
        }
    }

    /// <summary>
    /// Value of the first instance field or readable property of target, public or not and
    /// declared on its type or any base type, whose name is in names (tried in order); null when
    /// none exists or target is null.
    /// </summary>
    public static object Get(object target, string[] names)
    {
        if (target == null || names == null) return null;
        // DeclaredOnly with a walk up the base types, since private members of a base class are
        // not returned through the derived type.
        const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (int i = 0; i < names.Length; i++)
        {
            for (Type ty = target.GetType(); ty != null; ty = ty.BaseType)
            {
                FieldInfo f = ty.GetField(names[i], F);
                if (f != null) return f.GetValue(target);
                PropertyInfo p = ty.GetProperty(names[i], F);
                if (p != null && p.CanRead && p.GetIndexParameters().Length == 0)
                {
                    // A getter that throws counts as no value under this name.
                    try { return p.GetValue(target, null); } catch { }
                }
            }
        }
        return null;
    }
}
