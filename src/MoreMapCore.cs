/*
 * Three battle-map behaviours share a scene, plus the map-kind enum and slot constants.
 * MountainFogBro eases the scene's fog distances each frame from the camera's height above
 * GroundY. SantaDeerBro builds one silhouette mesh in Start, then loops between a random wait and
 * a 40 s straight flight. IceSlideBro fills its unit map in Update every half second with liveness
 * taken from health components; FixedUpdate then reads the map to push ice-bound rigidbodies, and
 * clears it outside battle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class MountainFogBro : MonoBehaviour
{
    public float GroundY;
    public float Start0;
    public float End0;

    /// <summary>
    /// Blend factor from 0 to 1. It moves at most 0.5 per unscaled second, so a full change takes
    /// at least 2 s.
    /// </summary>
    private float k;

    void LateUpdate()
    {
        Transform cam = DuctTapeBro.MainCamTransform();
        if (cam == null) return;
        // Height above ground maps linearly: 300 or less gives 0, 2000 or more gives 1, and 1150
        // gives 0.5.
        float target = Mathf.InverseLerp(300f, 2000f, cam.position.y - GroundY);
        k = Mathf.MoveTowards(k, target, Time.unscaledDeltaTime * 0.5f);
        // At k = 1 the fog starts at 60% of Start0 and ends at 70% of End0, so the fog band
        // tightens as the camera climbs.
        RenderSettings.fogStartDistance = Start0 * Mathf.Lerp(1f, 0.6f, k);
        RenderSettings.fogEndDistance = End0 * Mathf.Lerp(1f, 0.7f, k);
    }
}
public class SantaDeerBro : MonoBehaviour
{
    public float GroundY;

    const float FLIGHT = 40f;
    const float SPAN = 700f;

    float wait;
    float t;
    Transform herd;
    Material mat;
    Mesh mesh;
    Vector3 from;
    Vector3 dir;

    void Start()
    {
        // The first flight waits 420–600 s of unscaled time.
        wait = UnityEngine.Random.Range(420f, 600f);

        Shader sh = Shader.Find("Sprites/Default");
        if (sh == null)
        {
            // Disabling stops Update from ever running while herd is still null.
            enabled = false;
            return;
        }

        mat = new Material(sh);
        mat.color = new Color(0.04f, 0.04f, 0.10f, 1f);
        // Queue 2950 comes after opaque geometry and just before Unity's transparent queue at
        // 3000.
        mat.renderQueue = 2950;

        SnowGeo g = new SnowGeo();
        Quaternion id = Quaternion.identity;

        for (int i = 0; i < 4; i++)
        {
            // The four deer sit 6 units apart along +z, and every second one is raised 1.2 units.
            Vector3 o = new Vector3(0f, (i % 2) * 1.2f, i * 6f);
            g.Box(o, new Vector3(0.8f, 1.0f, 2.6f), id);
            g.Box(o + new Vector3(0f, 0.9f, 1.4f), new Vector3(0.4f, 1.4f, 0.5f), Quaternion.Euler(30f, 0f, 0f));
            g.Box(o + new Vector3(0f, 1.6f, 2.0f), new Vector3(0.45f, 0.5f, 1.0f), id);
            g.Box(o + new Vector3(0f, 2.4f, 1.7f), new Vector3(0.12f, 1.2f, 0.12f), Quaternion.Euler(-30f, 0f, 0f));
            g.Box(o + new Vector3(0f, 2.8f, 1.8f), new Vector3(0.1f, 0.1f, 0.9f), id);
            for (int s = -1; s <= 1; s += 2)
            {
                g.Box(o + new Vector3(s * 0.25f, -0.9f, 1.4f), new Vector3(0.2f, 1.6f, 0.2f), Quaternion.Euler(-50f, 0f, 0f));
                g.Box(o + new Vector3(s * 0.25f, -0.9f, -1.4f), new Vector3(0.2f, 1.6f, 0.2f), Quaternion.Euler(50f, 0f, 0f));
            }
        }

        g.Box(new Vector3(0f, 0.2f, -7f), new Vector3(2.0f, 1.6f, 4.0f), id);
        g.Box(new Vector3(0f, -1f, -7f), new Vector3(2.2f, 0.2f, 5.5f), id);
        g.Box(new Vector3(0f, 1.8f, -7.5f), new Vector3(1.4f, 1.8f, 1.2f), id);
        g.Lump(new Vector3(0f, 3.2f, -7.5f), Vector3.one * 0.7f, -1f, 3);
        g.Box(new Vector3(0f, 0.6f, 5f), new Vector3(0.10f, 0.10f, 20.0f), id);

        mesh = g.ToMesh();

        GameObject h = new GameObject("SantaDeer");
        h.transform.SetParent(transform, false);
        h.AddComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer r = h.AddComponent<MeshRenderer>();
        r.sharedMaterial = mat;
        r.shadowCastingMode = ShadowCastingMode.Off;
        herd = h.transform;
        herd.localScale = Vector3.one * 2.5f;

        // Kept hidden until Update starts a flight.
        h.SetActive(false);
    }

    void Update()
    {
        if (!herd.gameObject.activeSelf)
        {
            wait -= Time.unscaledDeltaTime;
            if (wait > 0f) return;

            float a = UnityEngine.Random.Range(0f, 6.28f);
            dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            // The start point lies half a span behind the world origin, 60–160 units to one side
            // of the heading and 120 above GroundY.
            from = -dir * SPAN * 0.5f + Vector3.Cross(Vector3.up, dir) * UnityEngine.Random.Range(60f, 160f)
                 + Vector3.up * (GroundY + 120f);
            t = 0f;
            herd.rotation = Quaternion.LookRotation(dir);
            herd.gameObject.SetActive(true);
        }

        t += Time.unscaledDeltaTime;
        // The herd moves SPAN / FLIGHT = 17.5 units per second and bobs ±3 units with a period of
        // π seconds.
        herd.position = from + dir * (SPAN * t / FLIGHT) + Vector3.up * (Mathf.Sin(t * 2f) * 3f);

        // By now the herd is about 350 units past the origin. It hides and draws a new 420–600 s
        // wait.
        if (t > FLIGHT)
        {
            herd.gameObject.SetActive(false);
            wait = UnityEngine.Random.Range(420f, 600f);
        }
    }

    void OnDestroy()
    {
        // The mesh and material were made at runtime in Start, so they are destroyed here with the
        // component.
        if (mesh != null) Destroy(mesh);
        if (mat != null) Destroy(mat);
    }
}
public class IceSlideBro : MonoBehaviour
{
    public float GroundY;
    /// <summary>
    /// Optional ice test. When it is null, FixedUpdate uses an ellipse around the origin with x
    /// semi-axis 170 and z semi-axis 125.
    /// </summary>
    public Func<Vector3, bool> OnIce;

    const float PUSH = 14f;
    const float TOP_SPEED = 16f;
    const float GRIP = 2.5f;
    const float DECAY = 0.3f;

    sealed class Slider
    {
        public GuyBro u;
        public Component hp;
        public Vector3 momentum;
        public bool alive = true;
    }
    /// <summary>
    /// Keyed by unit root. Entries are never removed one by one; the whole map clears outside
    /// battle.
    /// </summary>
    readonly Dictionary<Transform, Slider> map = new Dictionary<Transform, Slider>();
    float t;

    void Update()
    {
        t += Time.deltaTime;
        // The scene-wide FindObjectsOfType scan runs only once per 0.5 s of scaled time.
        if (t < 0.5f) return;
        t = 0f;
        DuctTapeBro.Init();
        if (DuctTapeBro.HealthType == null) return;
        foreach (UnityEngine.Object o in FindObjectsOfType(DuctTapeBro.HealthType))
        {
            Component hp = o as Component;
            if (hp == null) continue;
            Transform root = DuctTapeBro.UnitRoot(hp);
            if (root == null) continue;
            Slider slot;
            if (!map.TryGetValue(root, out slot))
            {
                slot = new Slider();
                slot.u = new GuyBro(root);
                map[root] = slot;
            }
            slot.hp = hp;
            object hv = YallComeHere.Get(hp, YallComeHere.HpNames);
            // If the health value is missing or won't convert, alive keeps its previous value.
            if (hv != null) { try { slot.alive = Convert.ToSingle(hv) > 0f; } catch { } }
        }
    }

    void FixedUpdate()
    {
        if (!DuctTapeBro.InBattle()) { map.Clear(); return; }
        float dt = Time.fixedDeltaTime;

        foreach (KeyValuePair<Transform, Slider> kv in map)
        {
            Slider s = kv.Value;
            // Skips roots Unity has destroyed.
            if (kv.Key == null || s.u.rbs == null) continue;
            s.u.Refresh();

            Vector3 p = s.u.pos;
            float ex = p.x / SnowValleyBro.ICE_X;
            float ez = p.z / SnowValleyBro.ICE_Z;
            // For example, p = (85, 0, 62.5) gives 0.25 + 0.25 = 0.5, so it is on ice. Being more
            // than 5 above GroundY counts as off ice, and momentum resets.
            if ((OnIce != null ? !OnIce(p) : ex * ex + ez * ez > 1f) || p.y > GroundY + 5f)
            {
                s.momentum = Vector3.zero;
                continue;
            }

            Vector3 vel = Vector3.zero;
            int n = 0;
            foreach (Rigidbody rb in s.u.rbs)
                if (rb != null && !rb.isKinematic) { vel += rb.velocity; n++; }
            if (n == 0) continue;
            vel /= n;
            vel.y = 0f;
            float speed = vel.magnitude;

            // Horizontal speed above 25 drops the momentum instead of sliding with it.
            if (speed > 25f) { s.momentum = Vector3.zero; continue; }

            // Momentum fades by about 30% per second. A faster current velocity replaces it at
            // once; a slower one is eased toward by a dt fraction per step.
            s.momentum *= 1f - DECAY * dt;
            if (speed >= s.momentum.magnitude) s.momentum = vel;
            else s.momentum = Vector3.Lerp(s.momentum, vel, dt);

            // Pulls the velocity back toward the remembered momentum, so stopping units keep
            // sliding. Momentum (10,0,0) with velocity (4,0,0) gives 15, clamped to 10.
            Vector3 f = Vector3.ClampMagnitude((s.momentum - vel) * GRIP, 10f);
            // Only living units moving between 0.6 and 16 get an extra 14 along their direction of
            // travel.
            if (s.alive && speed > 0.6f && speed < TOP_SPEED)
                f += vel / speed * PUSH;

            foreach (Rigidbody rb in s.u.rbs)
                if (rb != null && !rb.isKinematic) rb.AddForce(f, ForceMode.Acceleration);
        }
    }
}
/// <summary>
/// None is the first member, so it is the default value of any WhichMapBro field.
/// </summary>
public enum WhichMapBro
{
    None, City, Shibuya, Walled, Beach, Candy, Space, Snow, Everest, Hell,
}

public static class PartBro
{
    public const int Floor = 0, Ceil = 1, Shaft = 2, Wood = 3, White = 4, Dark = 5,
                     FabA = 6, FabB = 7, Green = 8, Metal = 9, Screen = 10, Acc = 11,
                     Light = 12, Num = 13, Red = 14, FloorMat0 = 15;
    public const int NumTemplates = 11;
    public const int Count = 26;
}
