/*
 * The fog of the hot-and-cold map follows the camera's side. The map has a hot half (x < 0) and a
 * cold half (x > 0) under one SkyBro fog; each frame the fog colour eases from the shared mauve
 * toward a warm red over the hot half and an icy blue over the cold half, reaching the full tint
 * 100 m from the centre line. Distances and everything else stay with SkyBro, which restores the
 * scene's own fog on cleanup.
 */
using UnityEngine;

public class FoggyBro : MonoBehaviour
{
    /// <summary>
    /// Their midpoint is the map's SkyBro fog colour (0.58, 0.46, 0.58), so over the water path the
    /// fog is exactly the one SkyBro set.
    /// </summary>
    static readonly Color Hot = new Color(0.72f, 0.38f, 0.40f);
    static readonly Color Cold = new Color(0.44f, 0.54f, 0.76f);

    /// <summary>
    /// Blend from 0 (full hot) to 1 (full cold); it starts at the midpoint and moves at most 0.5
    /// per unscaled second, so crossing the map eases the colour over about 2 s.
    /// </summary>
    float k = 0.5f;

    void LateUpdate()
    {
        Transform cam = DuctTapeBro.MainCamTransform();
        if (cam == null) return;
        // x = -100 or less gives 0, the centre line 0.5, and x = 100 or more gives 1.
        float target = Mathf.InverseLerp(-100f, 100f, cam.position.x);
        k = Mathf.MoveTowards(k, target, Time.unscaledDeltaTime * 0.5f);
        // Written after Update, so it also wins over RunnerBro's SkyBro.Reapply in the same frame.
        RenderSettings.fogColor = Color.Lerp(Hot, Cold, k);
    }
}
