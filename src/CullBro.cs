/*
 * Distance culling for one spawned chunk. SkibidiWorld.SpawnLod adds it with the chunk's centre C
 * and show distance R; every 0.25 unscaled seconds it turns the object's renderer on while the
 * camera is within R of C and off beyond, so far chunks of small props cost nothing to draw.
 */
using UnityEngine;

public class CullBro : MonoBehaviour
{
    /// <summary>Centre of the chunk in world space.</summary>
    public Vector3 C;
    /// <summary>Show distance: the renderer is on while the camera is at most R from C.</summary>
    public float R;

    Renderer rend;
    /// <summary>
    /// Starts at the check interval, so the first Update already decides visibility instead of
    /// drawing every chunk for a quarter second after the map loads.
    /// </summary>
    float t = 0.25f;

    void Update()
    {
        // Unscaled time: the camera moves and chunks must follow it while the game is paused.
        t += Time.unscaledDeltaTime;
        if (t < 0.25f) return;
        t = 0f;
        if (rend == null) rend = GetComponent<Renderer>();
        Transform cam = DuctTapeBro.MainCamTransform();
        // Without a renderer there is nothing to switch; without a camera the last state stays.
        if (rend == null || cam == null) return;
        // Squared distances spare the square root; the result is the same comparison.
        bool show = (cam.position - C).sqrMagnitude <= R * R;
        if (rend.enabled != show) rend.enabled = show;
    }
}
