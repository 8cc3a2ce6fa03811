/// <summary>
/// Collects one floor's furniture into 26 mesh buckets plus a list of collision boxes. Every helper
/// adds Y to its heights, so callers set Y (and Hc for lamps) before placing pieces. The first
/// argument of B, Cyl and Sph picks the bucket, so pieces sharing a part index land in the same
/// MeshBro. Boxes go through B, and round pieces stamp the shared SkibidiWorld meshes through a
/// scale matrix. Only solid B boxes and the whole-object boxes added by Desk, Plant, Sofa and Rack
/// reach Cols.
/// </summary>
public sealed class FurnBro
{
    public float Y;
    /// <summary>
    /// Part indices must lie in 0..25; Lamp always writes to 12.
    /// </summary>
    public readonly MeshBro[] P = new MeshBro[26];
    /// <summary>
    /// Axis-aligned boxes in final heights, given as centre and full size.
    /// </summary>
    public readonly System.Collections.Generic.List<UnityEngine.Bounds> Cols = new System.Collections.Generic.List<UnityEngine.Bounds>();
    public float Hc = 3.3f;     // ceiling height for this floor's lamps

    public FurnBro()
    {
        // Every bucket exists from the start, so the helpers never check for null.
        for (int i = 0; i < P.Length; i++) P[i] = new MeshBro(1, 1);
    }

    /// <summary>
    /// Takes a centre in x/z, a bottom y0 above Y and full sizes: e.g. cx 2 with sx 1 spans x
    /// 1.5..2.5. A solid box is also added to Cols, centred half its height up.
    /// </summary>
    public void B(int part, float cx, float y0, float cz, float sx, float sh, float sz, bool solid)
    {
        float yy = Y + y0;
        P[part].Box(new UnityEngine.Vector3(cx - sx * .5f, yy, cz - sz * .5f),
                    new UnityEngine.Vector3(cx + sx * .5f, yy + sh, cz + sz * .5f), true, false, true);
        if (solid) Cols.Add(new UnityEngine.Bounds(new UnityEngine.Vector3(cx, yy + sh * .5f, cz),
                                                   new UnityEngine.Vector3(sx, sh, sz)));
    }

    public void Cyl(int part, float cx, float y0, float cz, float r, float h)
    {
        // Scales the shared cylinder by r, h, r at height Y + y0; it never adds a collider.
        P[part].AddMesh(SkibidiWorld.CylMesh,
            UnityEngine.Matrix4x4.TRS(new UnityEngine.Vector3(cx, Y + y0, cz),
                UnityEngine.Quaternion.identity, new UnityEngine.Vector3(r, h, r)));
    }

    public void Sph(int part, float cx, float cy, float cz, float rx, float ry, float rz)
    {
        // Ellipsoid from the shared sphere mesh, scaled per axis; like Cyl, it adds no collider.
        P[part].AddMesh(SkibidiWorld.SphMesh,
            UnityEngine.Matrix4x4.TRS(new UnityEngine.Vector3(cx, Y + cy, cz),
                UnityEngine.Quaternion.identity, new UnityEngine.Vector3(rx, ry, rz)));
    }

    // flush light panel against the ceiling
    public void Lamp(float cx, float cz, float w, float d)
    {
        // Thin slab between 0.08 and 0.02 below Hc, never solid.
        P[12].Box(new UnityEngine.Vector3(cx - w * .5f, Y + Hc - .08f, cz - d * .5f),
                  new UnityEngine.Vector3(cx + w * .5f, Y + Hc - .02f, cz + d * .5f), false, true, true);
    }

    // a desk, optionally with a monitor and keyboard
    public void Desk(float cx, float cz, float w, float d, int sign, bool pc)
    {
        // sign picks the sides: the modesty panel and monitor sit toward -sign, while the drawer
        // handles, keyboard and mouse sit toward +sign.
        B(3, cx, .72f, cz, w, .04f, d, false);
        B(5, cx, .25f, cz - sign * (d * .5f - .03f), w - .1f, .47f, .03f, false);
        B(5, cx - w * .5f + .03f, 0f, cz, .04f, .72f, d - .06f, false);
        B(3, cx + w * .5f - .22f, 0f, cz, .4f, .72f, d - .08f, false);
        // handle
        float fz = cz + sign * (d * .5f - .01f);
        B(9, cx + w * .5f - .22f, .52f, fz, .14f, .025f, .02f, false);
        B(9, cx + w * .5f - .22f, .22f, fz, .14f, .025f, .02f, false);
        // A single collider covers the whole desk up to 0.75, because every piece above was added
        // non-solid.
        Cols.Add(new UnityEngine.Bounds(new UnityEngine.Vector3(cx, Y + .375f, cz), new UnityEngine.Vector3(w, .75f, d)));

        if (!pc) return;
        float mx = cx - .15f, mz = cz - sign * d * .22f;
        Cyl(5, mx, .76f, mz, .11f, .02f);       // stand foot
        B(5, mx, .76f, mz, .05f, .16f, .04f, false);    // stand neck
        B(5, mx, .9f, mz, .58f, .34f, .035f, false);    // monitor
        B(10, mx, .92f, mz + sign * .02f, .54f, .29f, .012f, false);    // screen
        // keyboard
        B(9, mx, .76f, cz + sign * d * .2f, .44f, .02f, .15f, false);
        // mouse
        B(5, mx + .4f, .76f, cz + sign * d * .2f, .06f, .025f, .1f, false);
        // stray coffee cup on the side
        Cyl(4, cx + w * .5f - .2f, .76f, cz - sign * .15f, .045f, .1f);
        // notepad
        B(4, cx - w * .5f + .35f, .76f, cz + sign * .05f, .25f, .01f, .32f, false);
    }

    /// <summary>
    /// part chooses the bucket for the seat and backrest only, and the backrest goes on the +sign
    /// side. Chairs add no collider.
    /// </summary>
    public void Chair(float cx, float cz, int sign, int part)
    {
        Cyl(5, cx, .02f, cz, .24f, .03f);   // 5-star base
        Cyl(9, cx, .05f, cz, .035f, .36f);  // stem
        B(part, cx, .41f, cz, .48f, .08f, .48f, false);
        B(part, cx, .52f, cz + sign * .22f, .46f, .46f, .07f, false);
        B(5, cx - .26f, .58f, cz, .05f, .03f, .3f, false);  // armrests
        B(5, cx + .26f, .58f, cz, .05f, .03f, .3f, false);
    }

    public void Plant(float cx, float cz)
    {
        Cyl(3, cx, 0f, cz, .22f, .4f);              // pot
        Cyl(5, cx, .4f, cz, .2f, .02f);             // soil
        Sph(8, cx, .95f, cz, .38f, .5f, .38f);      // bush
        Sph(8, cx + .12f, 1.35f, cz - .08f, .26f, .3f, .26f);
        // Collider 0.5 square and 1.6 tall, standing on the floor.
        Cols.Add(new UnityEngine.Bounds(new UnityEngine.Vector3(cx, Y + .8f, cz), new UnityEngine.Vector3(.5f, 1.6f, .5f)));
    }

    public void Sofa(float cx, float cz, float w, int sign, int part)
    {
        // base
        B(part, cx, .1f, cz, w, .28f, .9f, false);
        // cushion count depends on width
        int n = UnityEngine.Mathf.Max(2, UnityEngine.Mathf.RoundToInt(w / .8f));
        // Cushions share the width left after the two 0.18 arms: w 2.4 gives 3 cushions 0.68 wide,
        // and narrow sofas still get 2.
        float iw = w - .36f, sw = iw / n;
        for (int i = 0; i < n; i++)
        {
            float sx = cx - iw * .5f + sw * (i + .5f);
            B(part, sx, .38f, cz + sign * .06f, sw - .03f, .14f, .72f, false);
            B(part, sx, .52f, cz - sign * .3f, sw - .03f, .48f, .2f, false);
        }
        B(part, cx - w * .5f + .09f, .1f, cz, .18f, .5f, .92f, false);
        B(part, cx + w * .5f - .09f, .1f, cz, .18f, .5f, .92f, false);
        // Back panel on the -sign edge, behind the back cushions.
        B(part, cx, .38f, cz - sign * .43f, w, .3f, .1f, false);
        // legs
        for (int x = -1; x <= 1; x += 2)
            for (int z = -1; z <= 1; z += 2)
                B(5, cx + x * (w * .5f - .1f), 0f, cz + z * .35f, .06f, .1f, .06f, false);
        Cols.Add(new UnityEngine.Bounds(new UnityEngine.Vector3(cx, Y + .4f, cz), new UnityEngine.Vector3(w, .8f, .92f)));
    }

    /// <summary>
    /// Only the frame is solid. The order of draws from r sets each book's width, height, gap and
    /// bucket, so the same seed rebuilds the same shelves.
    /// </summary>
    public void Bookcase(float cx, float cz, float w, int sign, System.Random r)
    {
        const float depth = .4f, h = 2.2f;
        B(3, cx, 0, cz, w, h, depth, true);     // frame
        // shelves, each filled with books standing at varying heights and colours
        int[] bc = { 6, 7, 8, 11, 4, 5, 14 };
        float bz = cz + sign * .23f;
        for (int shelf = 0; shelf < 4; shelf++)
        {
            float x = cx - w * .5f + .1f;
            while (x < cx + w * .5f - .25f)
            {
                // Widths range 0.18..0.48, and a book that would end within 0.08 of the right edge
                // ends the shelf.
                float bw = .18f + (float)r.NextDouble() * .3f;
                if (x + bw > cx + w * .5f - .08f) break;
                float bh = .3f + (float)r.NextDouble() * .1f;
                // About one slot in eight is left empty; the skip advances without the 0.01
                // spacer.
                if (r.NextDouble() < .12) { x += bw; continue; }   // gap on the shelf
                B(bc[r.Next(bc.Length)], x + bw * .5f, .25f + shelf * .5f, bz, bw, bh, .12f, false);
                x += bw + .01f;
            }
        }
    }

    /// <summary>
    /// Four posts and three shelves. Each shelf gets up to two boxes, each drawn with 0.8 chance
    /// and jittered by up to ±0.1 in x. One collider covers the whole rack.
    /// </summary>
    public void Rack(float cx, float cz, System.Random r)
    {
        // 2.6 wide open rack: three shelves with up to two boxes each
        for (int x = -1; x <= 1; x += 2)
            for (int z = -1; z <= 1; z += 2)
                B(11, cx + x * 1.25f, 0, cz + z * .4f, .08f, 2.4f, .08f, false);
        float[] ys = { .3f, 1.1f, 1.9f };
        for (int shelf = 0; shelf < 3; shelf++)
        {
            B(9, cx, ys[shelf], cz, 2.6f, .05f, .9f, false);
            for (int i = 0; i < 2; i++)
                if (r.NextDouble() < .8)
                    B(r.NextDouble() < .5 ? 3 : 7, cx - .6f + i * 1.2f + (float)(r.NextDouble() - .5) * .2f,
                      ys[shelf] + .05f, cz, .9f, .7f, .7f, false);
        }
        Cols.Add(new UnityEngine.Bounds(new UnityEngine.Vector3(cx, Y + 1.2f, cz), new UnityEngine.Vector3(2.6f, 2.4f, .9f)));
    }
}
