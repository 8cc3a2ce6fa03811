/// <summary>
/// Builds procedural surface materials. Each public method fills a texture through MatsGoBrr.TexN
/// with a per-pixel delegate that mixes Hash, Fbm or TNoise values with pattern arithmetic. TexN
/// also returns a companion texture through the out parameter, and the method passes both to Mk or
/// MkT, which create the material and attach the companion as its bump map. Wood, plaster, tiles,
/// metal, cloth, rock, grass and crops take the caller's tint through MkT. Water uses a fixed tint,
/// and asphalt, sidewalk, ground, lawn and the floors bake their colour into the pixels over a
/// white base. Floors fills eleven fixed slots and reuses one out variable, so each material must
/// be built before the next texture call overwrites it.
/// </summary>
public static class TexBro
{
    // ---------- builders ----------
    static UnityEngine.Material Mk(UnityEngine.Texture2D t, UnityEngine.Texture2D n, float smooth, float bump)
    {
        // The base colour is always white with zero metal, so callers of Mk must bake the final
        // colour into the texture pixels; the trailing false is passed unchanged to Make.
        var m = MatsGoBrr.Make(UnityEngine.Color.white, 0f, smooth, t, false);
        MatsGoBrr.Bump(m, n, bump);
        return m;
    }
    static UnityEngine.Material MkT(UnityEngine.Texture2D t, UnityEngine.Texture2D n,
        UnityEngine.Color tint, float smooth, float metal, float bump)
    {
        // Same as Mk, except the tint and metal value come from the caller; the tint multiplies
        // the greyscale or near-grey texture.
        var m = MatsGoBrr.Make(tint, metal, smooth, t, false);
        MatsGoBrr.Bump(m, n, bump);
        return m;
    }

    public static UnityEngine.Material Wood(UnityEngine.Color tint)
    {
        UnityEngine.Texture2D nrm;
        var t = MatsGoBrr.TexN(64, 64, delegate (int x, int y)
        {
            // Planks are 16 pixels wide. The hash of the strip index shifts the sine phase so each
            // plank shows its own grain, and the hash of (x/2, y/12) adds coarser wobble along the
            // board.
            int strip = x / 16;
            float g = 0.78f + 0.14f * UnityEngine.Mathf.Sin(x * 0.9f + MatsGoBrr.Hash(strip, 3) * 9f
                      + MatsGoBrr.Hash(x / 2, y / 12) * 2f);
            // Per-pixel hash is centred by subtracting 0.5, so it adds grit without shifting the
            // average brightness.
            g += (MatsGoBrr.Hash(x, y) - 0.5f) * 0.06f;
            if (x % 16 == 0) g *= 0.55f;                       // plank seam grooves -> bump in normal too
            return new UnityEngine.Color(g, g * 0.95f, g * 0.88f, 1f);
        }, 1.4f, out nrm);
        return MkT(t, nrm, tint, 0.2f, 0f, 0.6f);
    }
    public static UnityEngine.Material Plaster(UnityEngine.Color tint)
    {
        UnityEngine.Texture2D nrm;
        var t = MatsGoBrr.TexN(64, 64, delegate (int x, int y)
        {
            // Dividing by the texture size maps pixels to the 0..1 range that Fbm is sampled over
            // here; the third argument is the octave count, higher for rougher surfaces such as
            // rock (6) and grass (8).
            float n = MatsGoBrr.Fbm(x / 64f, y / 64f, 4);
            float g = 0.84f + n * 0.16f + (MatsGoBrr.Hash(x, y) - 0.5f) * 0.04f;
            return new UnityEngine.Color(g, g, g * 0.97f, 1f);
        }, 1.2f, out nrm);
        return MkT(t, nrm, tint, 0.12f, 0f, 0.5f);
    }
    public static UnityEngine.Material Tiles(UnityEngine.Color tint)
    {
        UnityEngine.Texture2D nrm;
        var t = MatsGoBrr.TexN(64, 64, delegate (int x, int y)
        {
            int row = y / 8;
            int u = (x + (row % 2) * 4) % 8;                   // 8 wide, 8 tall tiles, rows offset by half
            float joint = (y % 8 == 0) ? 0.45f : 1f;           // dark joints -> matching normal groove
            // Brightness peaks at the tile centre and falls toward the joint: at u = 4 shade is 1,
            // and at u = 1 it is 1 - 3/4 * 0.18 = 0.865.
            float shade = 1f - UnityEngine.Mathf.Abs(u - 4f) / 4f * 0.18f;   // rounded face, bright center
            // The hash key mixes column and row, so every tile gets its own base value between
            // roughly 0.8 and 1.0 before joints and shading apply.
            float g = (0.8f + MatsGoBrr.Hash((x + (row % 2) * 4) / 8 + row * 5, row) * 0.2f) * joint * shade;
            if (u == 0) g *= 0.7f;                             // vertical joint, shadowed side
            return new UnityEngine.Color(g, g, g, 1f);
        }, 2f, out nrm);
        return MkT(t, nrm, tint, 0.3f, 0f, 0.8f);
    }
    public static UnityEngine.Material Metal(UnityEngine.Color tint, float metal = 0.3f)
    {
        UnityEngine.Texture2D nrm;
        var t = MatsGoBrr.TexN(32, 64, delegate (int x, int y)
        {
            // Hashing y/16 gives brightness bands 16 pixels tall that differ per column, a brushed
            // streak look, and the per-pixel hash adds fine noise on top.
            float g = 0.78f + MatsGoBrr.Hash(x, y / 16) * 0.14f + (MatsGoBrr.Hash(x, y) - 0.5f) * 0.05f;
            return new UnityEngine.Color(g, g, g, 1f);
        }, 0.8f, out nrm);
        return MkT(t, nrm, tint, 0.55f, metal, 0.4f);
    }
    public static UnityEngine.Material Cloth(UnityEngine.Color tint)
    {
        UnityEngine.Texture2D nrm;
        var t = MatsGoBrr.TexN(16, 16, delegate (int x, int y)
        {
            // Alternating pixels on (x + y) parity form a one-pixel checker that reads as a weave;
            // the 16 by 16 size keeps the pattern even across the texture.
            float g = ((x + y) % 2 == 0 ? 0.88f : 0.78f);
            g += (MatsGoBrr.Hash(x, y) - 0.5f) * 0.06f;
            return new UnityEngine.Color(g, g, g, 1f);
        }, 1.5f, out nrm);
        return MkT(t, nrm, tint, 0.05f, 0f, 0.6f);
    }
    public static UnityEngine.Material Rock(UnityEngine.Color tint)
    {
        UnityEngine.Texture2D nrm;
        var t = MatsGoBrr.TexN(64, 64, delegate (int x, int y)
        {
            float n = MatsGoBrr.Fbm(x / 64f, y / 64f, 6);
            // A second, offset Fbm marks a crack only where its value lies within 0.02 of 0.5,
            // which traces thin contour lines; those pixels are darkened to 60 percent.
            float crack = UnityEngine.Mathf.Abs(MatsGoBrr.Fbm(x / 64f + 0.3f, y / 64f, 3) - 0.5f) < 0.02f ? 0.6f : 1f;
            float g = (0.62f + n * 0.38f) * crack;
            return new UnityEngine.Color(g, g, g, 1f);
        }, 2.2f, out nrm);
        return MkT(t, nrm, tint, 0.08f, 0f, 0.9f);
    }
    public static UnityEngine.Material Grass(UnityEngine.Color tint)
    {
        UnityEngine.Texture2D nrm;
        var t = MatsGoBrr.TexN(64, 64, delegate (int x, int y)
        {
            float n = MatsGoBrr.Fbm(x / 64f, y / 64f, 8);
            float g = 0.7f + n * 0.3f;
            // Scaling the hash inputs by 3 and 7 decorrelates this lookup from other hash calls;
            // values above 0.9 become scattered bright blades.
            if (MatsGoBrr.Hash(x * 3, y * 7) > 0.9f) g += 0.12f;
            return new UnityEngine.Color(g, g, g, 1f);
        }, 1.4f, out nrm);
        return MkT(t, nrm, tint, 0.04f, 0f, 0.5f);
    }
    public static UnityEngine.Material Crops(UnityEngine.Color tint)
    {
        UnityEngine.Texture2D nrm;
        var t = MatsGoBrr.TexN(32, 32, delegate (int x, int y)
        {
            // The sine completes four cycles across 32 rows, one every 8 pixels, so the furrows
            // line up when the texture repeats; at y = 2 the sine is 1 and g is about 0.94.
            float rows = 0.5f + 0.5f * UnityEngine.Mathf.Sin(y / 32f * UnityEngine.Mathf.PI * 8f);
            float g = 0.62f + rows * 0.32f + (MatsGoBrr.Hash(x, y) - 0.5f) * 0.1f;
            return new UnityEngine.Color(g, g, g, 1f);
        }, 2f, out nrm);
        return MkT(t, nrm, tint, 0.05f, 0f, 0.7f);
    }
    public static UnityEngine.Material Water()
    {
        UnityEngine.Texture2D nrm;
        var t = MatsGoBrr.TexN(64, 64, delegate (int x, int y)
        {
            float n = MatsGoBrr.Fbm(x / 64f, y / 64f, 4);
            float g = 0.62f + 0.38f * n;
            // Highlights fall on diagonal bands where the sine of (x + y) exceeds 0.92, and adding
            // n * 6 bends those bands with the noise so they read as ripples.
            if (UnityEngine.Mathf.Sin((x + y) * 0.4f + n * 6f) > 0.92f) g += 0.15f;
            return new UnityEngine.Color(g, g, g, 1f);
        }, 2.5f, out nrm);
        // Water is the only material given a fixed blue tint and a metal value, combined with the
        // highest smoothness here, 0.9.
        return MkT(t, nrm, new UnityEngine.Color(0.16f, 0.36f, 0.55f), 0.9f, 0.3f, 0.5f);
    }

    /// <summary>
    /// Scales an RGB colour by brightness k with alpha fixed at 1; for example C(0.82, 0.82, 0.84,
    /// 0.9) gives (0.738, 0.738, 0.756).
    /// </summary>
    static UnityEngine.Color C(float r, float g, float b, float k)
    {
        return new UnityEngine.Color(r * k, g * k, b * k, 1f);
    }

    public static UnityEngine.Material Asphalt()
    {
        UnityEngine.Texture2D nrm;
        var t = MatsGoBrr.TexN(128, 128, delegate (int x, int y)
        {
            float n = MatsGoBrr.Fbm(x / 128f, y / 128f, 4);
            float v = 0.19f + n * 0.11f;
            // The offsets and multipliers give this lookup its own hash pattern, independent of
            // the Fbm sampling.
            float s = MatsGoBrr.Hash(x * 3 + 7, y * 5 + 11);
            if (s > 0.93f) v += 0.13f;           // sharp aggregate sparkles (specular)
            else if (s < 0.07f) v -= 0.05f;       // slightly coarser void holes
            // Blue is raised by 8 percent and green by 2 percent, giving the dark grey a cool
            // cast, since Mk adds no tint.
            return new UnityEngine.Color(v, v * 1.02f, v * 1.08f, 1f);
        }, 1.6f, out nrm);
        return Mk(t, nrm, 0.12f, 0.7f);
    }

    public static UnityEngine.Material Sidewalk()
    {
        UnityEngine.Texture2D nrm;
        var t = MatsGoBrr.TexN(128, 128, delegate (int x, int y)
        {
            int row = y / 16;
            int v = y % 16;
            // Odd rows shift by 8 pixels, half a 16-pixel slab, for a running bond. For example,
            // at row 1 and x = 120, u = 128 % 128 = 0, which lands on a grout column.
            int u = (x + ((row & 1) == 1 ? 8 : 0)) % 128;
            int col = u / 16;
            int w = u % 16;
            float g = 0.66f + MatsGoBrr.Hash(col, row) * 0.16f + (MatsGoBrr.Hash(x, y) - 0.5f) * 0.05f;
            // The first pixel column and row of each slab (w = 0 or v = 0) are grout; C returns
            // them at a fixed darker grey instead of the per-slab brightness.
            if (w < 1 || v < 1) return C(0.55f, 0.55f, 0.57f, 0.7f);        // grout joints dark
            return C(0.82f, 0.82f, 0.84f, g);
        }, 2f, out nrm);
        return Mk(t, nrm, 0.2f, 0.8f);
    }

    public static UnityEngine.Material Ground()
    {
        UnityEngine.Texture2D nrm;
        var t = MatsGoBrr.TexN(128, 128, delegate (int x, int y)
        {
            float n = MatsGoBrr.Fbm(x / 128f, y / 128f, 4);
            // The brightness factor ranges past 1, so bright noise can lift channels slightly
            // above the base colour before C scales it.
            float g = 0.82f + n * 0.22f + (MatsGoBrr.Hash(x * 5 + 2, y * 3 + 9) - 0.5f) * 0.05f;
            return C(0.82f, 0.84f, 0.86f, g);
        }, 1f, out nrm);
        return Mk(t, nrm, 0.1f, 0.5f);
    }

    public static UnityEngine.Material Lawn()
    {
        UnityEngine.Texture2D nrm;
        var t = MatsGoBrr.TexN(128, 128, delegate (int x, int y)
        {
            float n = MatsGoBrr.Fbm(x / 128f, y / 128f, 4);
            float s = MatsGoBrr.Hash(x * 7 + 3, y * 13 + 1);
            float b = 0.4f + n * 0.22f + (s > 0.85f ? 0.1f : 0f) - (s < 0.1f ? 0.08f : 0f);
            // The green lives in the base texture because Mk uses a white base colour; red is 55
            // percent and blue 42 percent of the green channel.
            return new UnityEngine.Color(b * 0.55f, b, b * 0.42f, 1f);   // green through base texture
        }, 1.8f, out nrm);
        return Mk(t, nrm, 0.08f, 0.7f);
    }

    public static UnityEngine.Material[] Floors()
    {
        // Slot order is the public contract for the returned array: index 0 through 10 match the
        // floor styles below in sequence.
        var m = new UnityEngine.Material[11];
        UnityEngine.Texture2D nrm;

        var a = MatsGoBrr.TexN(256, 256, delegate (int x, int y)      // soft palette planks, subtle
        {
            int strip = x / 32;
            int u = x % 32;
            // The joint factor alternates direction by 32-pixel cell parity, using x in one cell
            // and y in the next, so faint 2-pixel lines run across the planks in a checker.
            float joint = ((((strip + y / 32) & 1) == 0 ? x : y) % 8 < 2) ? 0.95f : 1f;
            float h = MatsGoBrr.Hash(x * 2 + 1, y * 3 + 5);
            float v = (0.85f + MatsGoBrr.Hash(strip, y / 32) * 0.22f) * (0.92f + h * 0.14f) * joint;
            // Seams are the first column of each 32-pixel strip and every 32nd row, darkened to 55
            // percent.
            if (u < 1 || y % 32 < 1) v *= 0.55f;                 // plank seam grooves
            return C(0.36f, 0.44f, 0.58f, v);
        }, 1.2f, out nrm);
        m[0] = Mk(a, nrm, 0.04f, 0.6f);                           // matte plank

        a = MatsGoBrr.TexN(256, 256, delegate (int x, int y)       // chessboard: bright panels + sparkle + seams
        {
            int tx = x / 16;
            int ty = y / 16;
            int u = x % 16;                                      // u,v = panel position: seams
            int v = y % 16;
            // Addition binds tighter than bitwise AND, so this tests (tx + ty) & 1, a checkerboard
            // of 16-pixel panels.
            bool panel = (tx + ty & 1) == 0;
            float s = MatsGoBrr.Hash(x * 3 + 5, y * 7 + 1);
            float baseShade = 0.96f + MatsGoBrr.Fbm(x / 256f, y / 256f, 4) * 0.08f;
            UnityEngine.Color col;
            // The hash sorts pixels into bands: the highest values become bluish flecks, the next
            // grey and then rust-brown, and everything else takes the panel colour.
            if (s > 0.985f) col = new UnityEngine.Color(0.30f, 0.38f, 0.48f, 1f);
            else if (s > 0.955f) col = new UnityEngine.Color(0.52f, 0.52f, 0.50f, 1f);
            else if (s > 0.945f) col = new UnityEngine.Color(0.6f, 0.45f, 0.35f, 1f);
            else col = panel ? new UnityEngine.Color(0.91f, 0.89f, 0.8f, 1f) : new UnityEngine.Color(0.76f, 0.79f, 0.8f, 1f);
            // Each 16-pixel panel gets its own hashed brightness between 0.95 and about 1.03,
            // multiplied onto the low-frequency Fbm shading.
            float shade = baseShade * (0.95f + MatsGoBrr.Hash(tx * 3 + 1, ty * 5 + 2) * 0.08f);
            if (u == 0 || v == 0) shade *= 0.78f;                // thin seam darker
            return new UnityEngine.Color(col.r * shade, col.g * shade, col.b * shade, 1f);
        }, 0.7f, out nrm);
        m[1] = Mk(a, nrm, 0.5f, 0.3f);                            // glossy, slight seam bump

        a = MatsGoBrr.TexN(256, 256, delegate (int x, int y)       // hardwood strips + course breaks
        {
            int strip = x / 64;
            int u = x % 64;
            // Grain runs diagonally, reversed on odd strips. For example, at strip 0 with u = 10
            // and y = 6, grainY = 16, so the course is 1 and that pixel sits on a course joint.
            int grainY = y + ((strip & 1) == 0 ? u : 63 - u);    // board direction per strip
            int course = grainY / 16 % 16;
            float cv = 0.78f + MatsGoBrr.Hash(course * 3 + strip, 17) * 0.34f;
            float grain = MatsGoBrr.TNoise(x / 256f * 4f, grainY % 256 / 256f * 48f, 4, 48);
            float v = cv * (0.84f + grain * 0.32f);
            // The hashed phase offsets each course's end joint within the 64-pixel strip, so board
            // ends do not line up across courses.
            int phase = (int)(MatsGoBrr.Hash(course, strip + 40) * 64);
            if (grainY % 16 == 0 || u == 0 || (u + phase) % 64 == 0) v *= 0.42f;   // course, strip, end joints
            return C(0.40f, 0.25f, 0.15f, v);
        }, 1.6f, out nrm);
        m[2] = Mk(a, nrm, 0.55f, 0.7f);                           // polished, heavy joint grooves

        a = MatsGoBrr.TexN(256, 256, delegate (int x, int y)       // parquet blocks + groove frames
        {
            int bx = x / 32;
            int by = y / 32;
            int u = x % 32;
            int v = y % 32;
            bool horiz = (bx + by & 1) == 0;
            // Horizontal blocks split into four 8-pixel boards by v, vertical ones by u; nn ranges
            // from 0 to 3 and gives each board its own hashed shade.
            int nn = horiz ? v / 8 : u / 8;
            float w = 0.78f + MatsGoBrr.Hash(bx * 5 + nn, by * 7 + (horiz ? 1 : 2)) * 0.30f;
            // The noise is stretched along the board direction by swapping the 8 and 64
            // frequencies, so grain follows each block's orientation.
            float grain = horiz ? MatsGoBrr.TNoise(x / 256f * 8f, y / 256f * 64f, 8, 64)
                                : MatsGoBrr.TNoise(x / 256f * 64f, y / 256f * 8f, 64, 8);
            float v2 = w * (0.86f + grain * 0.28f);
            bool joint = (horiz ? v % 8 == 0 : u % 8 == 0) || u == 0 || v == 0;  // groove frame + cell edges dark
            if (joint) v2 *= 0.45f;
            return C(0.64f, 0.42f, 0.25f, v2);
        }, 1.5f, out nrm);
        m[3] = Mk(a, nrm, 0.4f, 0.7f);                            // polished, grooves bump

        a = MatsGoBrr.TexN(256, 256, delegate (int x, int y)       // checkered tiles + grout lines
        {
            int tx = x / 32;
            int ty = y / 32;
            // Grout pixels return early at a fixed colour, skipping the tile noise.
            if (x % 32 == 0 || y % 32 == 0) return new UnityEngine.Color(0.5f, 0.5f, 0.52f, 1f);   // grout
            float g = (tx + ty & 1) == 0 ? 0.96f : 0.84f;
            float s = MatsGoBrr.Hash(x * 3 + 1, y * 5 + 2);
            // A few hashed pixels are darkened to 55 percent as specks, and a few are lightened by
            // 8 percent.
            if (s > 0.985f) g *= 0.55f;
            else if (s < 0.01f) g *= 1.08f;
            g *= 0.94f + MatsGoBrr.TNoise(x / 256f * 8f, y / 256f * 8f, 8, 8) * 0.1f;
            return C(0.93f, 0.94f, 0.96f, g);
        }, 0.8f, out nrm);
        m[4] = Mk(a, nrm, 0.6f, 0.4f);                            // smooth

        a = MatsGoBrr.TexN(256, 256, delegate (int x, int y)       // concrete slab
        {
            float fx = x / 256f, fy = y / 256f;
            float v = 0.78f + MatsGoBrr.Fbm(fx, fy, 4) * 0.4f;
            // Low-frequency TNoise above 0.62 darkens broad patches to 82 percent.
            if (MatsGoBrr.TNoise(fx * 3f, fy * 3f, 3, 3) > 0.62f) v *= 0.82f;   // blotchy patches
            float s = MatsGoBrr.Hash(x * 3 + 1, y * 7 + 3);
            if (s > 0.96f) v *= 1.15f;            // sparkling mica grains
            else if (s < 0.04f) v *= 0.8f;        // crevice pinpricks
            // hairline cracks
            if (UnityEngine.Mathf.Abs(MatsGoBrr.TNoise(fx * 6f, fy * 6f, 6, 6) - 0.5f) < 0.006f
                && MatsGoBrr.TNoise(fx * 2f, fy * 2f, 2, 2) > 0.5f) v *= 0.5f;
            // The frame darkens x below 2 or x of 127 or 128, and the same values of y.
            if (x < 2 || x >= 127 && x <= 128 || y < 2 || y >= 127 && y <= 128) v *= 0.55f;   // tile-edge dark frame
            return C(0.50f, 0.51f, 0.52f, v);
        }, 1.8f, out nrm);
        m[5] = Mk(a, nrm, 0.1f, 0.9f);                            // rough, gritty

        a = MatsGoBrr.TexN(256, 256, delegate (int x, int y)       // interlocking brick: staggered rows + chips
        {
            int row = y / 32;
            int v = y % 32;
            int u = (x + ((row & 1) == 1 ? 16 : 0)) % 256;
            int col = u / 32;
            int w = u % 32;
            int dw = w - 16;
            int dv = v - 16;
            // A cubed-distance test from the cell centre gives bricks rounded corners. At w = v =
            // 16 the distance is 0 and the pixel is brick; at w = 0 the distance is at least 1, so
            // the pixel falls to the weed colour.
            float dist = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Abs(dw / 16f), 3f)
                         + UnityEngine.Mathf.Pow(UnityEngine.Mathf.Abs(dv / 16f), 3f);
            if (dist < 0.78f)
            {
                float chip = 0.62f + MatsGoBrr.Hash(col, row) * 0.30f;
                float b = 0.90f + MatsGoBrr.Hash(x * 3 + 1, y * 5 + 2) * 0.2f;
                return C(0.58f, 0.55f, 0.50f, chip * b);
            }
            return C(0.25f, 0.38f, 0.2f, 0.7f + MatsGoBrr.Hash(x * 7, y * 3) * 0.3f);   // recessed dark green weeds
        }, 2.2f, out nrm);
        m[6] = Mk(a, nrm, 0.15f, 0.9f);                           // rough

        a = MatsGoBrr.TexN(256, 256, delegate (int x, int y)       // vinyl woodstock: clean plank strips
        {
            int row = y / 8;
            // Each 8-pixel row gets a hashed horizontal offset, so its 128-pixel plank seams land
            // at a different x than its neighbours'.
            int off = (int)(MatsGoBrr.Hash(row, 5) * 256f);
            int xd = (x + off) % 256;
            int strip = xd / 128;
            float mod = 0.78f + MatsGoBrr.Hash(row * 2 + strip, 11) * 0.30f;
            float grain = MatsGoBrr.TNoise(x / 256f * 4f, y / 256f * 48f, 4, 48);
            float v = mod * (0.84f + grain * 0.30f);
            if (y % 8 == 0 || xd % 128 == 0) v *= 0.42f;          // sharp end joints + rhythm seams
            return C(0.42f, 0.27f, 0.16f, v);
        }, 1.5f, out nrm);
        m[7] = Mk(a, nrm, 0.4f, 0.7f);                            // polished, sharp joint bump

        a = MatsGoBrr.TexN(256, 256, delegate (int x, int y)       // poured rubber tiles + contact seams
        {
            int tx = x / 16;
            int ty = y / 16;
            // Seams are the first column and row of each 16-pixel tile; other pixels get a
            // per-tile hashed shade plus slight per-pixel mottling.
            if (x % 16 == 0 || y % 16 == 0) return C(0.45f, 0.42f, 0.40f, 1f);   // thin contact seam
            float c = 0.82f + MatsGoBrr.Hash(tx, ty) * 0.28f + (MatsGoBrr.Hash(x * 3, y * 5) - 0.5f) * 0.06f;
            return C(0.64f, 0.30f, 0.20f, c);
        }, 1.2f, out nrm);
        m[8] = Mk(a, nrm, 0.35f, 0.5f);                           // soft mottled

        a = MatsGoBrr.TexN(256, 256, delegate (int x, int y)       // epoxy: glossy flat + grind scratches
        {
            float g = 0.9f + MatsGoBrr.Fbm(x / 256f, y / 256f, 4) * 0.1f;
            float s = MatsGoBrr.Hash(x * 3 + 1, y * 5 + 2);
            if (s > 0.97f) g *= 0.75f;            // fine grind scratch sheen
            else if (s < 0.02f) g *= 1.1f;
            if (x % 128 < 2 || y % 128 < 2) g *= 0.7f;  // few faint divider lines
            return C(0.80f, 0.86f, 0.84f, g);
        }, 0.6f, out nrm);
        m[9] = Mk(a, nrm, 0.7f, 0.3f);                            // highly polished, subtle grind grooves

        a = MatsGoBrr.TexN(256, 256, delegate (int x, int y)       // terrazzo: speckled matrix + divider strips
        {
            int cx = x / 32;
            int cy = y / 32;
            // Divider strips sit on every 32nd row and column; alternating cells shift brightness
            // by +0.03 or -0.02 so the grid reads faintly.
            if (x % 32 == 0 || y % 32 == 0) return C(0.72f, 0.70f, 0.66f, 1f);
            float speckle = MatsGoBrr.TNoise(x / 256f * 6f, y / 256f * 6f, 6, 6);
            float b = 0.9f + speckle * 0.12f + ((cx + cy & 1) == 0 ? 0.03f : -0.02f);
            return C(0.93f, 0.90f, 0.82f, b);
        }, 0.7f, out nrm);
        // The array is fully populated before return, with each slot holding a distinct material.
        m[10] = Mk(a, nrm, 0.65f, 0.4f);                           // smooth
        return m;
    }
}
