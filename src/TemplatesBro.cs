/// <summary>
/// Places a room layout chosen by template number into a FurnBro, inside a given x/z rectangle.
/// When SkibidiWorld.Mode is 1, numbers below 6 go to TemplatesJpBro. Otherwise 0-5 use the layouts
/// here, 6-8 go to TemplatesTwoBro, and any other number goes to its Lab. Each layout works out
/// from the rect size how many desks, rows, sofa groups, shelf units or racks fit, caps that count,
/// and centres the grid. When not even one fits it returns without placing anything, except that
/// Lounge still places one plant. The random source only drops chairs and picks optional pieces and
/// buckets, so grid size depends on the rect alone.
/// </summary>
public static class TemplatesBro
{
    // Each template fills its own rect [x0,x1]x[z0,z1].
    public static void Fill(int tpl, FurnBro f, System.Random r, float x0, float x1, float z0, float z1)
    {
        if (SkibidiWorld.Mode == 1 && tpl < 6) { TemplatesJpBro.Fill(tpl, f, r, x0, x1, z0, z1); return; }
        switch (tpl)
        {
            case 0: Office(f, r, x0, x1, z0, z1); break;
            case 1: Classroom(f, r, x0, x1, z0, z1); break;
            case 2: Meeting(f, r, x0, x1, z0, z1); break;
            case 3: Lounge(f, r, x0, x1, z0, z1); break;
            case 4: Retail(f, r, x0, x1, z0, z1); break;
            case 5: Warehouse(f, r, x0, x1, z0, z1); break;
            case 6: TemplatesTwoBro.Garden(f, r, x0, x1, z0, z1); break;
            case 7: TemplatesTwoBro.Library(f, r, x0, x1, z0, z1); break;
            case 8: TemplatesTwoBro.Kitchen(f, r, x0, x1, z0, z1); break;
            default: TemplatesTwoBro.Lab(f, r, x0, x1, z0, z1); break;
        }
    }

    // ---------------------------------------------------------------- office
    // Two facing rows of desks down the middle, a partition between them.
    static void Office(FurnBro f, System.Random r, float x0, float x1, float z0, float z1)
    {
        float w = x1 - x0, d = z1 - z0;
        // Desks sit on a 2.2 pitch, at most 5 per row: w 9 gives floor(4.09) = 4 columns. Depth
        // 4.2 is needed for two rows plus their chairs.
        int cols = UnityEngine.Mathf.Min(UnityEngine.Mathf.FloorToInt(w / 2.2f), 5);
        if (cols < 1 || d < 4.2f) return;
        float cx = (x0 + x1) * .5f, cz = (z0 + z1) * .5f;
        // First column offset that centres the grid: 4 columns start 3.3 left of centre.
        float x = cx - (cols - 1) * 1.1f;
        for (int row = 0; row < 2; row++)
        {
            int sign = row == 0 ? -1 : 1;
            // Rows sit 0.5 either side of centre, back to back across the partition, with each
            // chair 0.95 further out.
            float dz = cz + sign * .5f;
            for (int c = 0; c < cols; c++)
            {
                float dx = x + c * 2.2f;
                f.Desk(dx, dz, 1.6f, .8f, sign, true);
                // About 15% of desks get no chair.
                if (r.NextDouble() > .15) f.Chair(dx, dz + sign * .95f, sign, 6);
            }
        }
        f.B(4, cx, 0, cz, cols * 2.2f, 1.25f, .05f, true);      // partition between the rows
        if (r.NextDouble() < .5) f.Plant(x0 + .4f, z0 + .4f);
        // A solid 0.35 square block stands in the x1/z1 corner 40% of the time.
        if (r.NextDouble() < .4) f.B(4, x1 - .4f, 0, z1 - .4f, .35f, 1f, .35f, true);
    }

    // ---------------------------------------------------------------- classroom
    // Teacher's desk at the front wall, student rows filling the rest.
    static void Classroom(FurnBro f, System.Random r, float x0, float x1, float z0, float z1)
    {
        float w = x1 - x0, d = z1 - z0;
        int cols = UnityEngine.Mathf.Min(UnityEngine.Mathf.FloorToInt(w / 1.7f), 6);
        // A 1.7 pitch both ways, with 2.4 of depth kept for the teacher's area: d 8 gives
        // floor(3.29) = 3 rows, the cap.
        int rows = UnityEngine.Mathf.Min(UnityEngine.Mathf.FloorToInt((d - 2.4f) / 1.7f), 3);
        if (cols < 1 || rows < 1) return;
        float cx = (x0 + x1) * .5f;
        float x = cx - (cols - 1) * .85f;

        // whiteboard on the front wall behind the teacher
        f.B(5, cx, .85f, z0 + .1f, UnityEngine.Mathf.Min(w - .4f, 4.2f), 1.32f, .04f, false);
        f.B(4, cx, .9f, z0 + .14f, UnityEngine.Mathf.Min(w - .6f, 4f), 1.2f, .03f, false);
        // The teacher's desk faces -1, with its chair between it and the front wall.
        f.Desk(cx, z0 + 1.3f, 1.8f, .8f, -1, true);
        f.Chair(cx, z0 + .35f, -1, 7);

        for (int row = 0; row < rows; row++)
        {
            // Student rows start 2.7 in from the front wall, each chair 0.75 behind its desk.
            float dz = z0 + 2.7f + row * 1.7f;
            for (int c = 0; c < cols; c++)
            {
                float dx = x + c * 1.7f;
                f.Desk(dx, dz, 1.2f, .6f, 1, false);    // no screens in this one
                // Chair buckets alternate between 6 and 7 by row.
                if (r.NextDouble() > .1) f.Chair(dx, dz + .75f, 1, (row & 1) == 0 ? 6 : 7);
            }
        }
    }

    // ---------------------------------------------------------------- meeting
    static void Meeting(FurnBro f, System.Random r, float x0, float x1, float z0, float z1)
    {
        float w = x1 - x0, d = z1 - z0;
        // Needs 4.5 each way. The table leaves 1.2 clear at each end and is capped at length 6.
        if (w < 4.5f || d < 4.5f) return;
        float cx = (x0 + x1) * .5f, cz = (z0 + z1) * .5f;

        float tw = UnityEngine.Mathf.Min(w - 2.4f, 6f), td = 1.5f;
        f.B(3, cx, .7f, cz, tw, .06f, td, false);
        f.B(5, cx, 0, cz, tw * .7f, .7f, .35f, true);
        // One collider spans the table, on top of the solid pedestal box.
        f.Cols.Add(new UnityEngine.Bounds(new UnityEngine.Vector3(cx, f.Y + .4f, cz), new UnityEngine.Vector3(tw, .8f, td)));

        // Chairs go on a 0.95 pitch along both long sides: tw 6 gives 6 per side, about 10% of
        // them left out.
        int nc = UnityEngine.Mathf.Max(1, UnityEngine.Mathf.FloorToInt(tw / .95f));
        float cxp = cx - (nc - 1) * .95f * .5f;
        for (int i = 0; i < nc; i++)
        {
            float x = cxp + i * .95f;
            if (r.NextDouble() > .1) f.Chair(x, cz - td * .5f - .45f, -1, 6);
            if (r.NextDouble() > .1) f.Chair(x, cz + td * .5f + .45f, 1, 6);
        }

        // display screen on the front wall
        float sw = UnityEngine.Mathf.Min(tw, 3.2f);
        // The solid screen panel stands at the z1 wall, with a non-solid stand beneath it.
        f.B(4, cx, .7f, z1 - .2f, sw, 1.2f, .05f, true);
        f.B(10, cx, .9f, z1 - .235f, sw * .7f, .8f, .012f, false);
        f.B(5, cx, 0, z1 - .2f, .1f, .7f, .3f, false);
    }

    // ---------------------------------------------------------------- lounge
    static void Lounge(FurnBro f, System.Random r, float x0, float x1, float z0, float z1)
    {
        float w = x1 - x0, d = z1 - z0;
        float cx = (x0 + x1) * .5f, cz = (z0 + z1) * .5f;

        // This first plant is placed even when the rect is too small for anything else.
        f.Plant(x0 + .4f, z0 + .4f);
        if (w < 3.4f || d < 3.2f) return;
        f.Plant(x1 - .4f, z1 - .4f);

        // Sofa groups sit on a 3.4 pitch, at most 3; with d under 5 the second sofa is left out.
        int pairs = UnityEngine.Mathf.Min(UnityEngine.Mathf.FloorToInt(w / 3.4f), 3);
        float x = cx - (pairs - 1) * 1.7f;
        for (int i = 0; i < pairs; i++)
        {
            float sx = x + i * 3.4f;
            int part = r.Next(2) == 0 ? 6 : 7;
            // two sofas facing over a rug
            f.B(part == 6 ? 7 : 6, sx, 0, cz, 2.8f, .02f, UnityEngine.Mathf.Min(d - .6f, 3.8f), false);
            // The rug takes the other of buckets 6 and 7 from its sofas.
            f.Sofa(sx, cz - 1.4f, 2.4f, 1, part);
            if (d >= 5f) f.Sofa(sx, cz + 1.4f, 2.4f, -1, part);
            f.B(3, sx, 0, cz, 1.2f, .4f, .6f, true);        // low table
            // floor lamp beside it
            f.Cyl(9, sx + 1.6f, 0, cz - 1.4f, .03f, 1.5f);
            f.Cyl(5, sx + 1.6f, 0, cz - 1.4f, .15f, .03f);
            f.Cyl(12, sx + 1.6f, 1.45f, cz - 1.4f, .17f, .28f);
        }
    }

    // ---------------------------------------------------------------- retail
    static void Retail(FurnBro f, System.Random r, float x0, float x1, float z0, float z1)
    {
        float w = x1 - x0, d = z1 - z0;
        // Shelf units sit on a 3.4 by 2.6 pitch, at most 2 columns by 3 rows.
        int cols = UnityEngine.Mathf.Min(UnityEngine.Mathf.FloorToInt(w / 3.4f), 2);
        int rows = UnityEngine.Mathf.Min(UnityEngine.Mathf.FloorToInt(d / 2.6f), 3);
        if (cols < 1 || rows < 1) return;
        float cx = (x0 + x1) * .5f, cz = (z0 + z1) * .5f;
        float x = cx - (cols - 1) * 1.7f, z = cz - (rows - 1) * 1.3f;

        int[] prod = { 11, 7, 4, 6 };
        for (int row = 0; row < rows; row++)
            for (int c = 0; c < cols; c++)
            {
                float sx = x + c * 3.4f, sz = z + row * 2.6f;
                // Solid unit, then 2 shelves of 5 non-solid products along its +z face.
                f.B(9, sx, 0, sz, 3f, 1.8f, .5f, true);     // shelving unit
                // stocked shelves
                for (int shelf = 0; shelf < 2; shelf++)
                    for (int i = 0; i < 5; i++)
                        f.B(prod[r.Next(prod.Length)], sx - 1.2f + i * .6f, .45f + shelf * .7f,
                            sz + .31f, .42f, .3f, .12f, false);
            }

        // till at the back wall
        if (w > 6f && d > 6f && r.NextDouble() < .5)
        {
            // The till appears only when the rect is over 6 each way, half the time, in the x1/z1
            // corner.
            f.B(3, x1 - 1.2f, 0, z1 - .6f, 2f, 1f, .7f, true);
            f.B(5, x1 - 1.6f, 1f, z1 - .6f, .35f, .25f, .3f, false);
            f.B(10, x1 - 1.6f, 1.12f, z1 - .74f, .3f, .2f, .01f, false);
        }
    }

    // ---------------------------------------------------------------- warehouse
    static void Warehouse(FurnBro f, System.Random r, float x0, float x1, float z0, float z1)
    {
        float w = x1 - x0, d = z1 - z0;
        // Racks sit on a 3.2 by 3 pitch, at most 2 columns by 3 rows.
        int cols = UnityEngine.Mathf.Min(UnityEngine.Mathf.FloorToInt(w / 3.2f), 2);
        int rows = UnityEngine.Mathf.Min(UnityEngine.Mathf.FloorToInt(d / 3f), 3);
        if (cols < 1 || rows < 1) return;
        float cx = (x0 + x1) * .5f, cz = (z0 + z1) * .5f;
        float x = cx - (cols - 1) * 1.6f, z = cz - (rows - 1) * 1.5f;

        for (int row = 0; row < rows; row++)
            for (int c = 0; c < cols; c++)
                f.Rack(x + c * 3.2f, z + row * 3f, r);

        // loose crates on a wide strip
        if (cols == 1 && w > 5.5f)
        {
            // With a single column over 5.5 wide, up to 2 stacks of 1 to 3 crates go near the
            // x1/z0 corner.
            int boxes = r.Next(0, 3);
            for (int i = 0; i < boxes; i++)
                for (int h = r.Next(1, 4), k = 0; k < h; k++)
                    f.B(3, x1 - .8f, k * 1.1f, z0 + .8f + i * 1.4f, 1.1f, 1.1f, 1.1f, k == 0);
        }
    }
}
