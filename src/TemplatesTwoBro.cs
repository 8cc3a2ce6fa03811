/*
 * Places props for five room types into a FurnBro, given a room's x/z bounds and a shared
 * System.Random. Each method works out the room's width, depth and centre from the bounds. Most
 * methods return early below a minimum size. Repeated units get a count that is floor-divided from
 * the room size and capped, and they are spaced evenly and centred on the room. Every random pick
 * comes from r in code order, so adding, removing or reordering a draw shifts every later draw for
 * the same seed.
 */
using System;
using UnityEngine;

// Room layouts: garden, library, kitchen, lab, supermarket.
public static class TemplatesTwoBro
{
    /// <summary>
    /// These int arrays are always indexed with r.Next(Length), which returns 0 to Length-1, so a
    /// pick is always in range and every slot is equally likely; 8 appears twice here, making it
    /// twice as likely as the others.
    /// </summary>
    private static readonly int[] Gc = { 8,8,11,7,14,4 };   // leaf, leaf, berry, sunflower, cactus, tulip
    private static readonly int[] Pp = { 11,7,4,6,14,8 };   // berry, sunflower, tulip, dandelion, cactus, leaf
    private static readonly int[] Liq = { 10, 8, 11, 7 };    // liquid blue / leaf / berry / sunflower (lab fluids)
    /// <summary>
    /// NextDouble is in [0,1), so subtracting 0.5 and scaling gives a uniform value in [-a/2, a/2);
    /// for example, a=0.1 gives at most ±0.05.
    /// </summary>
    private static float Jit(System.Random r, float a) { return ((float)r.NextDouble()-0.5f)*a; }

    /// <summary>
    /// Needs at least 4 by 4. r.Next(3) picks one of three centrepieces, then every garden also
    /// gets the corner plant and the tool corner.
    /// </summary>
    public static void Garden(FurnBro f, System.Random r, float x0, float x1, float z0, float z1)
    {
        float w = x1-x0, d = z1-z0;
        if (w<4f || d<4f) return;
        float cx=(x0+x1)*0.5f, cz=(z0+z1)*0.5f;
        int centre = r.Next(3);
        if (centre==0)
        {
            // FLOWER BEDS: two long dirt strips, each edged with stone cap, planted with crops.
            for (int s=-1;s<=1;s+=2)
            {
                // s takes -1 then +1, so the two beds sit 1.3 either side of cz, 2.6 apart.
                float bz = cz + s*1.3f;
                f.B(3, cx, 0f, bz, 2.6f, 0.45f, 1.0f, true);
                f.B(5, cx, 0.45f, bz, 2.4f, 0.04f, 0.8f, false);
                for (int k=0;k<5;k++)
                {
                    // k=0..4 spaces the plants 0.5 apart, from cx-1 to cx+1, each moved by up to
                    // ±0.05.
                    float bx = cx - 1f + k*0.5f + Jit(r,0.1f);
                    // Each plant uses three draws from r, in order: the x jitter above, this z
                    // jitter, then the crop pick.
                    f.Sph(8, bx, 0.75f, bz+Jit(r,0.3f), 0.26f,0.3f,0.26f);          // a leaf puff
                    f.Sph(Gc[r.Next(Gc.Length)], bx, 1.0f, bz, 0.1f,0.1f,0.1f);     // crop on top
                }
            }
        }
        else if (centre==1)
        {
            // GAZEBO: a trunk + canopy and a raised landing with a railing.
            f.Cyl(3, cx, 0f, cz, 0.16f, 1.7f);
            f.Sph(8, cx, 2.1f, cz, 1.0f,0.75f,1.0f);                                // canopy
            f.Sph(8, cx+0.5f, 1.9f, cz-0.3f, 0.6f,0.5f,0.6f);
            // collider around the trunk
            f.Cols.Add(new Bounds(new Vector3(cx, f.Y+1f, cz), new Vector3(0.5f,2f,0.5f)));
            // The trunk collider above is centred at f.Y+1 and is 2 tall, so as a Unity Bounds it
            // spans f.Y to f.Y+2; the landing pieces below add nothing to f.Cols here.
            f.B(3, cx, 0.42f, cz+1.7f, 1.6f, 0.06f, 0.45f, true);                  // landing
            f.B(3, cx, 0.7f, cz+1.9f, 1.6f, 0.4f, 0.05f, false);                  // railing
            f.B(5, cx-0.65f, 0f, cz+1.7f, 0.06f, 0.42f, 0.4f, false);
            f.B(5, cx+0.65f, 0f, cz+1.7f, 0.06f, 0.42f, 0.4f, false);
        }
        else
        {
            // ZEN ROCK GARDEN: one big stone bed with a few tiny rock formations + sand.
            f.B(9, cx, 0f, cz, 2.8f, 0.18f, 1.8f, true);
            f.B(10, cx, 0.18f, cz, 2.5f, 0.02f, 1.5f, false);                       // sand layer
            // The three stones sit at cx-0.9, cx and cx+0.9, each with its z moved by up to ±0.25.
            for (int k=0;k<3;k++) f.Sph(9, cx-0.9f+k*0.9f, 0.2f, cz+Jit(r,0.5f), 0.18f,0.14f,0.18f);
            f.Plant(cx+1.8f, cz);                                                   // a flowerpot corner
        }
        // corners always get a plant — it's a garden
        f.Plant(x0+0.4f, z0+0.4f);
        // tool corner: a watering can + a hanging tool cylinder
        f.Cyl(5, x1-0.5f, 0f, z1-0.5f, 0.04f, 1.2f);                               // watering can
        f.Cyl(12, x1-0.5f, 1.2f, z1-0.5f, 0.12f, 0.2f);                            // hanging tool/torch
    }

    public static void Library(FurnBro f, System.Random r, float x0, float x1, float z0, float z1)
    {
        float w = x1-x0, d = z1-z0;
        if (w<4f || d<4f) return;
        float cx=(x0+x1)*0.5f, cz=(z0+z1)*0.5f;
        // BOOKCASES along the back wall (and front wall if deep), reusing the oversized assembler.
        int ncase = Mathf.Min(Mathf.FloorToInt(w/3.2f), 3);
        // ncase is floor(w/3.2) capped at 3, and it is at least 1 because w≥4; start centres the
        // cases 3.2 apart. Example w=10: ncase 3, start cx-3.2, cases at cx-3.2, cx and cx+3.2.
        float start = cx - (ncase-1)*1.6f;
        for (int n=0;n<ncase;n++) f.Bookcase(start + n*3.2f, z1-0.4f, 3f, -1, r);
        // Only rooms at least 7.5 deep get a front-wall row, at the same x positions and with the
        // opposite sign argument.
        if (d>=7.5f) for (int n=0;n<ncase;n++) f.Bookcase(start + n*3.2f, z0+0.4f, 3f, +1, r);
        // READING NOOK: a big table, four chairs, reading lamp + open book — only if there's room.
        if (d>=5f)
        {
            f.B(3, cx, 0.74f, cz, 2.2f, 0.05f, 1.0f, false);                      // table top
            f.B(5, cx, 0f, cz, 1.6f, 0.74f, 0.3f, true);                          // table frame
            // As a Unity Bounds, this spans f.Y to f.Y+0.8 over the whole 2.2 by 1.0 table top.
            f.Cols.Add(new Bounds(new Vector3(cx, f.Y+0.4f, cz), new Vector3(2.2f,0.8f,1.0f)));
            for (int s=-1;s<=1;s+=2)
            {
                // For s=-1 the chairs sit at cz-1.0 and for s=+1 at cz+1.0, and each pair is
                // passed its own side's sign.
                f.Chair(cx-0.55f, cz+s*1.0f, s, 7);                               // chairs face in
                f.Chair(cx+0.55f, cz+s*1.0f, s, 7);
            }
            f.Cyl(9, cx+0.8f, 0.79f, cz, 0.02f, 0.3f); f.Cyl(8, cx+0.8f, 1.05f, cz, 0.14f,0.14f); // reading lamp
            f.B(4, cx-0.4f, 0.79f, cz, 0.35f, 0.02f, 0.25f, false);                // open book
            // The three books start at 0.79 and step up 0.05 each; each gets a random pick from Pp
            // and an x jitter of up to ±0.025.
            for (int k=0;k<3;k++) f.B(Pp[r.Next(Pp.Length)], cx+0.2f+Jit(r,0.05f), 0.79f+k*0.05f, cz+0.2f, 0.28f,0.05f,0.2f, false); // small stack beside it
        }
        // CORNER ORNAMENT (half the time): a thin stand with a ball on top.
        if (r.NextDouble()<0.5)
        {
            // The coin flip above uses one draw from r even when the reading nook was skipped.
            f.Cyl(3, x1-0.6f, 0f, z0+0.6f, 0.05f, 0.9f);
            f.Sph(6, x1-0.6f, 1.15f, z0+0.6f, 0.25f,0.25f,0.25f);
        }
    }

    /// <summary>
    /// Needs at least 5 by 5. Kitchen never draws from r, so its layout depends only on the bounds.
    /// </summary>
    public static void Kitchen(FurnBro f, System.Random r, float x0, float x1, float z0, float z1)
    {
        float w = x1-x0, d = z1-z0;
        if (w<5f || d<5f) return;
        float cx=(x0+x1)*0.5f, cz=(z0+z1)*0.5f;
        // COUNTER RUN along the back wall — sink cluster / stove cluster / food prep, repeating.
        int units = Mathf.Min(Mathf.FloorToInt(w/1.4f), 6);
        // units is floor(w/1.4) capped at 6, and it is at least 3 because w≥5. Example w=6: 4
        // units at cx-2.1, cx-0.7, cx+0.7 and cx+2.1.
        float us = cx - (units-1)*0.7f;
        // The counter centre is 0.5 in from the back wall.
        float counterZ = z1-0.5f;
        for (int u=0;u<units;u++)
        {
            float ux = us + u*1.4f;
            // u%3 cycles sink, stove, prep, so every run starts with a sink; with 4 units the
            // kinds are 0,1,2,0.
            int kind = u%3;
            f.B(9, ux, 0f, counterZ, 1.4f, 0.9f, 0.7f, true);                          // base cabinet
            f.B(5, ux, 0.1f, counterZ-0.36f, 1.2f,0.7f,0.02f, false);                  // door
            if (kind==0)
            {
                // SINK: basin + taps (small cylinders) + backsplash
                for (int s=-1;s<=1;s+=2) for (int tt=-1;tt<=1;tt+=2) f.Cyl(5, ux+s*0.3f, 0.9f, counterZ+tt*0.15f, 0.13f,0.03f);
                // The nested loop above puts four small pieces at ux±0.3, counterZ±0.15; this and the
                // next line stack on the (-0.3, -0.15) one.
                f.Cyl(9, ux-0.3f, 0.93f, counterZ-0.15f, 0.17f,0.2f);
                f.Cyl(5, ux-0.3f, 1.13f, counterZ-0.15f, 0.18f,0.03f);               // bowl
                f.B(9, ux, 1.9f, counterZ, 1.4f, 0.3f, 0.7f, false);                   // backsplash
                f.B(9, ux, 2.2f, counterZ, 0.4f,1.0f,0.4f, false);                    // upper shelf
            }
            else if (kind==1)
            {
                // STOVE: hot plate + kettle
                f.B(5, ux, 0.9f, counterZ, 0.9f,0.02f,0.5f, false);                    // hot plate
                f.Cyl(9, ux+0.4f, 0.9f, counterZ+0.2f, 0.03f,0.3f);                  // kettle
                f.B(9, ux+0.4f, 1.15f, counterZ+0.12f, 0.04f,0.04f,0.2f, false);      // spout
            }
            else
            {
                // PREP: chopping board + veggies + a bowl
                f.B(3, ux, 0.9f, counterZ, 1.0f,0.05f,0.5f, false);                    // board
                f.B(8, ux-0.2f, 0.95f, counterZ, 0.25f,0.06f,0.2f, false);            // "veggie" (leaf)
                f.B(14, ux+0.15f,0.95f,counterZ, 0.2f,0.06f,0.2f, false);            // cactus bite
                f.Cyl(4, ux+0.4f, 0.95f, counterZ+0.15f, 0.1f,0.08f);               // bowl (cup)
            }
        }
        // CENTRE ISLAND when there's room
        if (d>=7f)
        {
            // The island is added only when d≥7, and it is centred on the room.
            f.B(9, cx, 0f, cz, 3f, 0.9f, 1.2f, true);                             // island base
            f.B(4, cx, 0.9f, cz, 3.1f, 0.04f, 1.3f, false);                       // counter
            // mug cluster on the island
            for (int k=0;k<3;k++) { f.Cyl(9, cx-1f+k*0.9f, 0.94f, cz, 0.17f,0.2f); f.Cyl(5, cx-1f+k*0.9f, 1.14f, cz, 0.18f,0.03f); }
            // The loop above puts three mug pairs at cx-1, cx-0.1 and cx+0.8.
            f.B(3, cx+1.1f, 0.94f, cz+0.3f, 0.4f,0.03f,0.3f, false);             // tray with a plate
            f.Sph(14, cx+1.1f, 1.02f, cz+0.3f, 0.07f,0.07f,0.07f);
        }
        // FRIDGE against the front wall: a tall cabinet with a door handle
        f.B(9, x1-0.5f, 0f, z0+0.6f, 0.9f, 2.0f, 0.8f, true);
        // The handle is at z0+1.02, just past the front face of the 0.8-deep unit centred at
        // z0+0.6.
        f.B(5, x1-0.2f, 0.9f, z0+1.02f, 0.04f,0.5f,0.04f, false);                 // fridge door handle
    }

    public static void Lab(FurnBro f, System.Random r, float x0, float x1, float z0, float z1)
    {
        float w = x1-x0, d = z1-z0;
        if (w<5f || d<5f) return;
        float cx=(x0+x1)*0.5f, cz=(z0+z1)*0.5f;
        // nbench is floor(w/3.4) capped at 2. When w is from 5 up to but not including 6.8 there
        // is one bench at cx; wider rooms get two, at cx-1.7 and cx+1.7.
        int nbench = Mathf.Min(Mathf.FloorToInt(w/3.4f), 2);
        float bs = cx - (nbench-1)*1.7f;
        for (int b=0;b<nbench;b++)
        {
            float bx = bs + b*3.4f;
            // ANALYSIS BENCH: dark countertop + a microscope + beakers in a row + reagent rack
            f.B(5, bx, 0f, cz, 3.0f, 0.85f, 0.9f, true);                          // bench base
            f.B(4, bx, 0.85f, cz, 3.1f, 0.05f, 1.0f, false);                       // dark countertop
            f.B(5, bx-1f, 0.9f, cz, 0.22f,0.03f,0.26f, false);                  // microscope base
            f.B(5, bx-1f, 0.93f, cz-0.08f, 0.06f,0.34f,0.06f, false);            // arm
            f.B(9, bx-1f, 1.08f, cz+0.02f, 0.07f,0.07f,0.22f, false);            // eyepiece
            // beaker row (upright cylinders with liquid)
            for (int k=0;k<4;k++)
            {
                f.Cyl(4, bx-0.3f+k*0.2f, 0.9f, cz+0.2f, 0.06f,0.12f);          // tube
                // The liquid shares the tube's x, z and base height but has smaller sizes; each
                // beaker uses one draw from r.
                f.Cyl(Liq[r.Next(Liq.Length)], bx-0.3f+k*0.2f, 0.9f, cz+0.2f, 0.05f,0.07f); // liquid
            }
            f.B(3, bx+0.7f, 0.9f, cz, 0.5f,0.03f,0.15f, false);                     // test tube rack
            // The five items are 0.1 apart, from bx+0.5 to bx+0.9, each with its own pick from
            // Liq.
            for (int k=0;k<5;k++) f.Cyl(Liq[r.Next(Liq.Length)], bx+0.5f+k*0.1f, 0.93f, cz, 0.02f,0.14f);
            f.B(5, bx+1.2f, 0.9f, cz-0.2f, 0.4f,0.3f,0.03f, false);                 // reagent rack
            f.B(10, bx+1.2f, 0.93f, cz-0.18f, 0.36f,0.24f,0.01f, false);            // test tubes base
            // stools beside the bench
            for (int s=-1;s<=1;s+=2) { f.Cyl(5, bx+s*0.6f, 0f, cz+0.95f, 0.04f,0.55f); f.Cyl(6, bx+s*0.6f, 0.55f, cz+0.95f, 0.2f,0.06f); }
        }
        // WORKBENCH at the back: tools on a peg board
        f.B(4, cx, 0f, z1-0.5f, 1.8f, 2.2f, 0.8f, true);
        // The pegboard and rail sit at z1-0.92, just in front of the workbench's face at z1-0.9.
        f.B(10, cx, 1.0f, z1-0.92f, 1.2f,0.8f,0.012f, false);                     // pegboard
        f.B(11, cx, 0.05f, z1-0.92f, 1.8f, 0.1f, 0.012f, false);                  // tool rail at the bottom
        // CHEM CUPBOARD against the side wall with a few jars
        f.B(9, x0+0.4f, 0f, cz, 0.5f, 1.9f, 2.0f, true);
        // 3 shelves × 6 jars makes 18 picks from r, at heights 0.3, 0.85 and 1.4, with z from
        // cz-0.85 to cz+0.85, inside the cupboard's cz±1.0.
        for (int k=0;k<3;k++) { for (int s=0;s<6;s++) f.Cyl(Liq[r.Next(Liq.Length)], x0+0.7f, 0.3f+k*0.55f, cz-0.85f+s*0.34f, 0.06f, 0.2f); }  // jars on each shelf
    }

    /// <summary>
    /// There is no minimum-size return here. Each section sizes itself from the bounds and dcx, and
    /// a count of zero or below makes its loop do nothing.
    /// </summary>
    public static void Supermarket(FurnBro f, System.Random r, float x0, float x1, float z0, float z1, float dcx)
    {
        float w = x1-x0, d = z1-z0;
        // ROW A  (front, just behind the entrance): shelf units with price tags and overhead signs
        float aRow = z0+5f;
        // Example x1-dcx=27: 20/3.4 floors to 5, so units stand at dcx+8, 11.4, 14.8, 18.2 and
        // 21.6.
        int rows = Mathf.Min(6, Mathf.FloorToInt((x1-(dcx+7f))/3.4f));
        for (int k=0;k<rows;k++)
        {
            float sx = dcx + 8f + k*3.4f;
            f.B(9, sx, 0f, aRow, 0.9f, 0.85f, 2.4f, true);                         // tallish shelf unit
            f.B(5, sx, 0.85f, aRow+0.3f, 0.7f, 0.04f, 1.6f, false);                 // tray shelf
            f.B(5, sx+0.55f, 0.85f, aRow-0.9f, 0.3f,0.2f,0.3f, false);          // price tag
            f.B(10, sx+0.55f, 1.02f, aRow-0.76f, 0.26f,0.16f,0.01f, false);    // label face
            f.B(12, sx, 2.6f, aRow, 0.6f,0.35f,0.08f, false);                     // overhead sign bar
            f.B(11, sx-0.55f, 0f, aRow+0.5f, 0.3f,0.7f,0.5f, false);              // floor basket
        }
        // LEFT: crates with produce
        for (int k=0;k<4;k++)
        {
            float sx = dcx - 8f - k*3f;
            // The crates step left by 3 from dcx-8 and stop at the first one that would be within
            // 2 of x0.
            if (sx < x0+2f) break;
            float sz = z0+4f;
            f.B(3, sx, 0f, sz, 2.4f, 0.8f, 1.2f, true);                           // crate stack
            for (int s=0;s<8;s++) f.Sph(Pp[r.Next(Pp.Length)], sx-0.9f+s*0.25f+Jit(r,0.05f), 0.9f, sz+Jit(r,0.6f), 0.1f,0.1f,0.1f); // produce
            f.B(3, sx, 0.8f, sz-0.5f, 2.4f, 0.12f, 0.2f, false);               // front lip
        }
        // CHECKOUTS (front wall side): a line of counters
        for (int k=0;k<6;k++)
        {
            // cx here is a checkout position, not a room centre. Counters step left by 0.7 from
            // dcx-6.5 and stop before x0+1.
            float cx = dcx - 6.5f - k*0.7f;
            if (cx < x0+1f) break;
            float cz = z0+1.5f;
            f.B(9, cx, 0.2f, cz, 0.55f,0.05f,0.9f, false);                         // counter
            f.B(9, cx, 0.45f, cz, 0.55f,0.4f,0.9f, false);                         // its cabinet
            f.B(5, cx, 0.9f, cz-0.45f, 0.55f,0.04f,0.04f, false);                  // scanner screen
        }
        // STOCK AISLES (centre): rows of double-face shelves stocked on both sides
        float aisle = z0+12f;
        // Rows are 4.5 apart from z0+12, and the +1 counts the first row, so the last row lands at
        // or before z1-8. Example d=40: floor(20/4.5)=4, giving 5 rows, the last at z0+30.
        int maxSh = Mathf.FloorToInt((z1-8f - aisle)/4.5f)+1;
        int shelves = Mathf.Min(14, maxSh);
        // Example w=40: (40-6)/3.1 floors to 10 slots, at x0+3.5 plus multiples of 3.1.
        int perAisle = Mathf.FloorToInt((w-6f)/3.1f);
        for (int rr=0;rr<shelves;rr++)
        {
            float rz = aisle + rr*4.5f;
            for (int s=0; s<perAisle; s++)
            {
                // Slots 8, 17, 26 and so on stay empty; with 10 slots only slot 8 is skipped,
                // leaving 9 shelves.
                if (s%9==8) continue;                                              // leave a gap every 9th slot
                float sx = x0+3.5f + s*3.1f;
                // Each shelf is stocked with 2 sides × 2 layers × 4 items, which is 16 draws from
                // r, at rz±0.5.
                f.B(9, sx, 0f, rz, 3.0f, 1.7f, 0.9f, true);                       // double-face shelf
                for (int side=-1;side<=1;side+=2)
                    for (int lay=0;lay<2;lay++)
                        for (int k=0;k<4;k++) f.B(Pp[r.Next(Pp.Length)], sx-1.1f+k*0.72f, 0.28f+lay*0.65f, rz+side*0.5f, 0.5f,0.32f,0.12f, false);
            }
        }
        // BACK WALL: fridges / cold cases along a row
        int fridges = Mathf.FloorToInt((w-4f)/2.6f);
        // fridges is floor((w-4)/2.6), with units 2.6 apart from x0+2.5; w=30 gives 10.
        for (int k=0;k<fridges;k++)
        {
            float sx = x0+2.5f + k*2.6f;
            f.B(9, sx, 0f, z1-0.6f, 2.5f, 2.0f, 0.9f, true);                      // fridge unit
            f.B(4, sx, 0.15f, z1-1.07f, 2.3f, 1.7f, 0.02f, false);                 // glass front panel
            // 3 rows × 6 items sit at z1-1.1, just behind the glass panel at z1-1.07, spanning
            // sx-1 to sx+1.
            for (int s=0;s<3;s++) for (int k2=0;k2<6;k2++) f.B(Pp[r.Next(Pp.Length)], sx-1f+k2*0.4f, 0.3f+s*0.5f, z1-1.1f, 0.3f,0.3f,0.1f, false); // drinks/fruits behind glass
            f.B(12, sx, 1.85f, z1-1.05f, 2.2f,0.06f,0.06f, false);                  // status strip
        }
    }
}
