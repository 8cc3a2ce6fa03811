/*
 * Builds a two-panel sliding door and eases the panels apart while any tracked unit is inside a
 * box around the doorway.
 */
using UnityEngine;

public class DoorBro : MonoBehaviour
{
    Transform left, right;
    float width, slide, open;
    Vector3 zc, zh;

    public static DoorBro Create(Transform parent, Vector3 localPos, float w, float h, Mesh cube, Material mat)
    {
        var g = new GameObject("EntranceDoor");
        g.transform.SetParent(parent, false);
        g.transform.localPosition = localPos;
        var d = g.AddComponent<DoorBro>();
        d.width = w;
        // Each panel is half the door width. For w = 4 the panels sit at ±1 and slide 1.9 outward,
        // ending at ±2.9.
        d.slide = w * 0.5f - 0.1f;
        d.left = SkibidiWorld.Panel(g.transform, cube, mat, new Vector3(-w * 0.25f, h * 0.5f, 0f), new Vector3(w * 0.5f, h, 0.5f));
        d.right = SkibidiWorld.Panel(g.transform, cube, mat, new Vector3(w * 0.25f, h * 0.5f, 0f), new Vector3(w * 0.5f, h, 0.5f));
        d.zc = new Vector3(0f, h * 0.5f, 0f);
        d.zh = new Vector3(w * 0.5f + 2.5f, h * 0.5f + 1.5f, 6f);
        return d;
    }

    void Update()
    {
        bool p = UnitsBro.AnyIn(transform, zc, zh);
        // open takes 0.45 seconds to travel fully between 0 and 1, and the smoothstep u turns 0.25
        // into 0.156.
        open = Mathf.MoveTowards(open, p ? 1f : 0f, Time.deltaTime / 0.45f);
        float u = open * open * (3f - 2f * open);
        left.localPosition = new Vector3(-width * 0.25f - u * slide, left.localPosition.y, 0f);
        right.localPosition = new Vector3(width * 0.25f + u * slide, right.localPosition.y, 0f);
    }
}
