/*
 * Scrolls one material's main texture: every frame its offset moves by Speed per second of game
 * time. The Beach sea uses it for a slow diagonal drift of the water texture over the whole sea
 * plane, since every renderer sharing the material moves with it.
 */
using UnityEngine;

public class SlideTexBro : MonoBehaviour
{
    public Material M;
    /// <summary>
    /// Texture offset change per second, in texture repeats; (0.004, 0.0025) takes 250 s to slide
    /// one repeat along u.
    /// </summary>
    public Vector2 Speed;

    void Update()
    {
        if (M == null) return;
        Vector2 o = M.mainTextureOffset + Speed * Time.deltaTime;
        // Wrapped to one repeat, which looks the same and keeps the float precise in long battles.
        M.mainTextureOffset = new Vector2(Mathf.Repeat(o.x, 1f), Mathf.Repeat(o.y, 1f));
    }
}
