/*
 * Dims the scene's directional lights for as long as an instance exists and puts them back when it
 * is destroyed, and animates small fires. DarkModeBro saves each directional light's intensity and
 * colour once in Start, re-applies the dimming every 1.5 s, and writes the saved values back in
 * OnDestroy. HotFlameBro makes three child cubes with one shared static glow material and drives
 * their scale, position and rotation from time every frame.
 */
using System.Collections.Generic;
using UnityEngine;

// Dims and tints the scene's directional lights. Puts them back on destroy
public class DarkModeBro : MonoBehaviour
{
    public float Factor = 0.3f;               // multiply every directional light by this
    public Color Tint = new Color(0.65f, 0.72f, 1f); // and tint them
    readonly List<Light> ls = new List<Light>();
    /// <summary>
    /// Indexed in step with ls, so entry k holds light k's original intensity and colour.
    /// </summary>
    readonly List<float> it = new List<float>();
    readonly List<Color> cs = new List<Color>();

    void Start()
    {
        foreach (var l in FindObjectsOfType<Light>())
        {
            if (l == null || l.type != LightType.Directional) continue; // point/spot - windows, lamps: leave them
            ls.Add(l); it.Add(l.intensity); cs.Add(l.color);
        }
        // Only lights that exist at Start are captured; lights made later are never dimmed.
        Dim();
    }

    void Dim()
    {
        for (int k = 0; k < ls.Count; k++)
        {
            if (ls[k] == null) continue;
            // Scales from the saved original rather than the current value, so repeated calls do
            // not compound: 1.2 always becomes 0.36.
            ls[k].intensity = it[k] * Factor;
            ls[k].color = Tint;
        }
    }

    float timer;
    void Update()
    {
        // Unscaled time keeps the re-dim running while game time is paused or slowed.
        timer += Time.unscaledDeltaTime;
        if (timer > 1.5f) { timer = 0; Dim(); } // re-apply in case something reset the lights
    }

    void OnDestroy()
    {
        for (int k = 0; k < ls.Count; k++)
        {
            if (ls[k] == null) continue;
            ls[k].intensity = it[k];
            ls[k].color = cs[k];
        }
    }
}

// A little animated fire: three glowing cubes, each scaled, wiggled and spun
// in Update. Each instance gets its own random phase offset
public class HotFlameBro : MonoBehaviour
{
    public static Material Mat; // all of them share one orange glow material
    readonly Transform[] f = new Transform[3];
    float t0;

    void Start()
    {
        // Made once by the first flame to start, then kept in the static field for every later
        // instance.
        if (Mat == null) Mat = MatsGoBrr.Glow(new Color(1f, 0.55f, 0.1f), 3f);
        // A phase offset between 0 and 10 s keeps separate fires from moving in step.
        t0 = UnityEngine.Random.value * 10f;
        for (int k = 0; k < 3; k++)
        {
            var g = new GameObject("flame");
            g.layer = gameObject.layer;
            g.transform.SetParent(transform, false);
            if (SkibidiWorld.CubeMesh != null) g.AddComponent<MeshFilter>().sharedMesh = SkibidiWorld.CubeMesh;
            var r = g.AddComponent<MeshRenderer>();
            r.sharedMaterial = Mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            f[k] = g.transform;
        }
    }

    void Update()
    {
        float t = Time.time + t0;
        for (int k = 0; k < 3; k++)
        {
            if (f[k] == null) continue;
            float s = 0.38f - k * 0.08f; // big at the bottom, each smaller above it
            // Widths are 0.38, 0.30 and 0.22 from the bottom up, and each height swings between
            // 0.4 and 1.0.
            f[k].localScale = new Vector3(s, 0.7f + 0.3f * Mathf.Sin(t * 11f + k * 2f), s);
            f[k].localPosition = new Vector3(0.14f * Mathf.Sin(t * 7f + k * 3f), 0.8f + k * 0.35f, 0.14f * Mathf.Cos(t * 6f + k)); // wiggle x/z only
            f[k].localRotation = Quaternion.Euler(0, t * 200f, 30f * Mathf.Sin(t * 5f + k)); // spin and wobble
        }
    }
}
