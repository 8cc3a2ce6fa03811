/*
 * Drives an object along a fixed straight line during battle, wrapping to the start
 * after length. Any rigidbody it touches that has a health component is damaged and flung along
 * the travel direction, with a per-target cooldown.
 */
using System.Collections.Generic;
using UnityEngine;

public class VroomBro : MonoBehaviour
{
    Vector3 start;
    Vector3 dir;
    float length;
    float speed;
    float progress;
    float hp;
    bool dead;
    Rigidbody rb;
    Renderer rend;
    Material wreck;

    public void Setup(Vector3 s, Vector3 d, float len, float prog, float spd, Material wreckMat)
    {
        start = s;
        dir = d;
        length = len;
        progress = prog;
        speed = spd;
        wreck = wreckMat;
        rb = GetComponent<Rigidbody>();
        rend = GetComponent<Renderer>();
        // Position comes only from start + dir × progress, so prog lets several objects on one
        // line start at different offsets.
        hp = SkibidiWorld.CAR_HP;
    }

    void FixedUpdate()
    {
        if (dead || !SkibidiWorld.Battle || rb == null) return;
        progress += speed * Time.fixedDeltaTime;
        // Wraps rather than clamps, e.g. length 100, progress 99.8, speed 20 and step 0.02 give
        // 100.2, then 0.2, snapping back near start.
        if (progress > length) progress -= length;
        rb.MovePosition(start + dir * progress);
    }

    void OnCollisionEnter(Collision c) { Hit(c); }
    void OnCollisionStay(Collision c) { Hit(c); }

    readonly Dictionary<int, float> cooldown = new Dictionary<int, float>();

    void Hit(Collision c)
    {
        if (dead || !SkibidiWorld.Battle) return;
        if (c.rigidbody == null) return;
        Component h = DuctTapeBro.FindHealth(c.collider);
        if (h == null) return;
        int id = h.GetInstanceID();
        float last;
        // The cooldown is keyed by the health component, so OnCollisionStay triggers at most one
        // hit per target every 1.5 s.
        if (cooldown.TryGetValue(id, out last) && Time.time - last < 1.5f) return;
        // Clearing the whole table once it holds over 64 entries keeps it bounded, at the cost of
        // forgetting recent cooldowns.
        if (cooldown.Count > 64) cooldown.Clear();
        cooldown[id] = Time.time;
        Vector3 away = dir;
        // The push is horizontal only. VelocityChange ignores mass, capped at 25 (speed 30 gives
        // 36, so 25) plus 5 upward.
        away.y = 0f;
        away.Normalize();
        DuctTapeBro.Hurt(h, away, SkibidiWorld.UNIT_DAMAGE);
        c.rigidbody.AddForce(away * Mathf.Min(speed * 1.2f, 25f) + Vector3.up * 5f, ForceMode.VelocityChange);

        if (hp > 0f)
        {
            hp -= c.relativeVelocity.magnitude * 3f + 20f;
            if (hp <= 0f)
            {
                dead = true;
                if (rend != null && wreck != null)
                {
                    Material[] m = new Material[rend.sharedMaterials.Length];
                    for (int i = 0; i < m.Length; i++) m[i] = wreck;
                    rend.sharedMaterials = m;
                }
            }
        }
    }
}
