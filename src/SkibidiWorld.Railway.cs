/*
 * Generates the whole underground railway into shared mesh builders and collider boxes. CookRail
 * first lays out every station from the list of stop positions and records each station's platform
 * screen-door leaves by platform side. It then builds one tunnel and one kinematic train between
 * each pair of neighbouring stations, and hands the train's door leaves and both stations'
 * matching platform leaves to a ChooChooBro. Geometry from all stations collects in the same
 * builders, so the Spawn calls must come last. WB pairs each visible box with a collider, RailLamp
 * adds shadowless point lights, StairZ builds a standalone stair, and CutRect splits a rectangle
 * around holes.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class SkibidiWorld
{
    // ==================================================== CUT RECT (holes)

    static void CutRect(float x0, float z0, float x1, float z1,
        List<Vector4> holes, int from, System.Action<float, float, float, float> emit)
    {
        // Splits the rectangle x0..x1 by z0..z1 into pieces that avoid every hole from index from
        // onward, and passes each surviving piece to emit. Each hole is packed as (minX, minZ,
        // maxX, maxZ). Pieces thinner than 0.001 on either axis are dropped, which also ends the
        // recursion on slivers.
        if (x1 - x0 < 0.001f || z1 - z0 < 0.001f) return;
        for (int i = from; i < holes.Count; i++)
        {
            var h = holes[i];
            // Holes that only touch or miss the rectangle are skipped; the first real overlap
            // decides the split.
            if (h.z <= x0 || h.x >= x1 || h.w <= z0 || h.y >= z1) continue;
            // The hole is clipped to the rectangle so the split pieces stay inside it.
            float hxa = Mathf.Max(x0, h.x), hxb = Mathf.Min(x1, h.z);
            float hza = Mathf.Max(z0, h.y), hzb = Mathf.Min(z1, h.w);
            // Makes four disjoint pieces around the clipped hole: full-height strips left and
            // right of it, then the parts below and above it within its x span. Example: rect
            // 0..10 by 0..10 with hole 4..6 by 4..6 gives 0..4 by 0..10, 6..10 by 0..10, 4..6 by
            // 0..4 and 4..6 by 6..10. Each piece checks only holes after i, since the earlier ones
            // missed the whole rectangle.
            CutRect(x0, z0, hxa, z1, holes, i + 1, emit);
            CutRect(hxb, z0, x1, z1, holes, i + 1, emit);
            CutRect(hxa, z0, hxb, hza, holes, i + 1, emit);
            CutRect(hxa, hzb, hxb, z1, holes, i + 1, emit);
            // The recursion has already emitted the pieces, so the unsplit rectangle must not be
            // emitted as well.
            return;
        }
        // Reached only when no remaining hole overlaps, so this piece is final.
        emit(x0, z0, x1, z1);
    }

    static void WB(MeshBro mb, GameObject col, float xa, float ya, float za, float xb, float yb, float zb)
    {
        // Adds one box to the mesh builder and a matching collider under col, given as min corner
        // (xa,ya,za) and max corner (xb,yb,zb). A box thinner than 0.01 on any axis adds nothing,
        // and so do corners given in the wrong order.
        if (xb - xa < 0.01f || yb - ya < 0.01f || zb - za < 0.01f) return;
        mb.Box(new Vector3(xa, ya, za), new Vector3(xb, yb, zb));
        // The collider centre is the corner midpoint and its size is the corner difference; for
        // example, x 0..2 gives centre 1 and size 2.
        AddBox(col, new Vector3((xa + xb) * .5f, (ya + yb) * .5f, (za + zb) * .5f),
                    new Vector3(xb - xa, yb - ya, zb - za));
    }

    static void RailLamp(Vector3 pos, float range, float inten, Color c)
    {
        // The shadowless point light is parented under root, and its position is set after
        // parenting, in world space.
        var go = new GameObject("RailLamp");
        go.transform.SetParent(root.transform, false);
        go.transform.position = pos;
        var L = go.AddComponent<Light>();
        L.type = LightType.Point;
        L.range = range;
        L.intensity = inten;
        L.color = c;
        L.shadows = LightShadows.None;
    }

    // ======================================================== THE RAILWAY

    static void CookRail(float gy, List<Vector3> st, float[] bx0, float[] bx1)
    {
        // railY is ground level for the stair tops and signs. floorY lies DEPTH below it and is
        // the base height for everything underground.
        float railY = gy + 0.14f;
        float floorY = railY - DEPTH;

        // The tile texture is a 32-pixel square with a darker first row and column, so repeated
        // tiles show grout lines.
        var matTile = MatsGoBrr.Make(Color.white, 0f, 0.55f, MatsGoBrr.Tex(32, 32,
            (x, y) => (x == 0 || y == 0) ? new Color(.78f, .80f, .84f) : new Color(.97f, .97f, .98f)), false);
        var matRail = TexBro.Plaster(new Color(.97f, .98f, 1f));
        var matDark = TexBro.Metal(new Color(.14f, .15f, .18f), .3f);
        var matGrav = TexBro.Rock(new Color(.34f, .34f, .36f));
        var matConc = TexBro.Plaster(new Color(.68f, .69f, .72f));
        var matYel = TexBro.Plaster(new Color(1f, .82f, .12f));
        var matRailMetal = TexBro.Metal(new Color(.8f, .82f, .86f), .8f);
        var matGlowOr = TexBro.Metal(new Color(1f, .56f, .12f), 0.4f);
        var matGlowGr = TexBro.Metal(new Color(.12f, .68f, .38f), 0.4f);
        var matYard = MatsGoBrr.Make(new Color(.18f, .30f, .42f), .8f, .9f, null, false);
        var matCar = TexBro.Cloth(new Color(.4f, .48f, .62f));
        var matGlowW = MatsGoBrr.Glow(new Color(1f, .55f, .10f), 3f);
        var matGlowG = MatsGoBrr.Glow(new Color(.20f, 1f, .50f), 3f);

        // There is one builder per material. Every station and tunnel adds into these same
        // builders, which become objects only at the end.
        var tile = new MeshBro(0.5f, 0.5f);
        var whitebro = new MeshBro();
        var darkbro = new MeshBro();
        var gravbro = new MeshBro();
        var yelbro = new MeshBro();
        var metalbro = new MeshBro();
        var concbro = new MeshBro();
        var grlor = new MeshBro();
        var grlgr = new MeshBro();
        var warmbro = new MeshBro();

        var cols = new GameObject("RailCols");
        cols.transform.SetParent(root.transform, false);
        int nStn = st.Count;
        // Indexed [station][platform side: 0 for -Z, 1 for +Z][door 0..2]. The station loop fills
        // it, and the tunnel loop reads it to give each train the door leaves of its two stations.
        var platL = new Transform[nStn][][];
        var platR = new Transform[nStn][][];

        // Prepare all station geometry
        for (int s = 0; s < nStn; s++)
        {
            float X = st[s].x, Z = st[s].z;
            // Stations alternate: even ones put the stair and its wall opening on the +Z side, odd
            // ones on -Z.
            int sd = (s % 2 == 0) ? 1 : -1;
            // shx is the x centre of the 5 m wide stair, its wall opening and its sign.
            float shx = X + STX_O;
            // The room interior is 7 m tall, and the roof slab adds 0.6 m on top.
            float ceilY = floorY + HALL_H + 0.6f;

            var sgo = new GameObject("Station" + s);
            sgo.transform.SetParent(root.transform, false);
            sgo.transform.position = new Vector3(X, floorY, Z);

            // station floor tiles one deck up
            tile.Plane(floorY + 0.02f, X - 35f, Z - 15f, X + 35f, Z + 15f, true);
            // The floor collider is 0.6 thick with its top at floorY. It is 1 m wider than the
            // tiled area on every side, so it reaches under the walls.
            AddBox(cols, new Vector3(X, floorY - 0.3f, Z), new Vector3(72f, 0.6f, 32f));

            // track beds, rails and yellow platform edges on both sides
            for (int side = -1; side <= 1; side += 2)
            {
                // There are two tracks at Z ± TRK, each with a 4.4 m gravel bed and two rails 1.5
                // m apart.
                float tz = Z + side * TRK;
                gravbro.Plane(floorY + .03f, X - 35f, tz - 2.2f, X + 35f, tz + 2.2f, true);
                for (int e = -1; e <= 1; e += 2)
                    metalbro.Box(new Vector3(X - 35f, floorY + .03f, tz + e * .75f - .06f),
                        new Vector3(X + 35f, floorY + .12f, tz + e * .75f + .06f), true, false, true);
                // The 0.6 m yellow strip always sits just inside z = ±4, the same line as the
                // platform screen doors built below.
                float edgeZ = side > 0 ? (Z + PLAT_HW - .6f) : (Z - PLAT_HW);
                yelbro.Box(new Vector3(X - 33f, floorY + .02f, edgeZ),
                    new Vector3(X + 33f, floorY + .035f, edgeZ + .6f), true, false, false);
            }

            // roof over the room
            WB(whitebro, cols, X - 36f, floorY + HALL_H, Z - 16f, X + 36f, ceilY, Z + 16f);

            // north and south walls, with an opening for the stair on one side
            for (int hx = -1; hx <= 1; hx += 2)
            {
                // The +Z wall spans Z+15..Z+16 and the -Z wall spans Z-16..Z-15, so both are 1 m
                // thick.
                float zn = hx > 0 ? Z + 15f : Z - 16f;
                float zo = zn + 1f;
                // On the stair side the wall is built as two pieces plus a lintel above floorY +
                // 4. This leaves a 5 m wide, 4 m high doorway that matches the stair width.
                if (hx == sd)
                {
                    // hole for the stair
                    WB(concbro, cols, X - 36f, floorY, zn, shx - 2.5f, ceilY, zo);
                    WB(concbro, cols, shx + 2.5f, floorY, zn, X + 36f, ceilY, zo);
                    WB(concbro, cols, shx - 2.5f, floorY + 4f, zn, shx + 2.5f, ceilY, zo);
                }
                else
                {
                    WB(concbro, cols, X - 36f, floorY, zn, X + 36f, ceilY, zo); // full wall
                }
            }

            // ENDCAPS!! and with hole
            // East at X+35: hole for the train
            for (int ex = -1; ex <= 1; ex += 2)
            {
                // The end walls occupy X+35..X+36 and X-36..X-35.
                float xe = ex > 0 ? X + 35f : X - 36f;
                float xf = xe + 1f;
                // The east wall of station s faces tunnel s, and the west wall faces tunnel s-1.
                // Only indices 0 to nStn-2 are real tunnels, so the first station's west wall and
                // the last station's east wall stay solid.
                int holeSide = ex > 0 ? s : s - 1;
                if (holeSide >= 0 && holeSide < nStn - 1)
                {
                    // This is an interior wall, so I add the track hole
                    float holeZ = Z + (holeSide % 2 == 0 ? -TRK : TRK);
                    WB(concbro, cols, xe, floorY, Z - 16f, xf, ceilY, holeZ - 2.9f);
                    WB(concbro, cols, xe, floorY, holeZ + 2.9f, xf, ceilY, Z + 16f);
                    WB(concbro, cols, xe, floorY + 5.6f, holeZ - 2.9f, xf, ceilY, holeZ + 2.9f);
                }
                else
                {
                    // Exterior end wall just a briq
                    WB(concbro, cols, xe, floorY, Z - 16f, xf, ceilY, Z + 16f);
                }
            }

            // ceiling light strips
            for (int ls = -1; ls <= 1; ls++)
                warmbro.Box(new Vector3(X - 32f, floorY + HALL_H - .18f, Z + ls * 9f - .5f),
                            new Vector3(X + 32f, floorY + HALL_H - .02f, Z + ls * 9f + .5f));

            // glowing panels along the long walls, kept clear of the stair opening
            for (int wz = -1; wz <= 1; wz += 2)
            {
                // Seven panels stand 10 m apart from X-30 to X+30. On the stair side any panel
                // within 6 m of shx is skipped, so the 5 m panels stay off the opening. Colours
                // cycle orange, warm, green by pn % 3.
                for (int pn = 0; pn < 7; pn++)
                {
                    float px = X - 30f + 10f * pn;
                    if (wz == sd && Mathf.Abs(px - shx) < 6f) continue;
                    MeshBro panel = pn % 3 == 0 ? grlor : pn % 3 == 1 ? warmbro : grlgr;
                    float pz = wz > 0 ? Z + 14.9f : Z - 14.9f;
                    panel.Box(new Vector3(px - 2.5f, floorY + 2f, pz - .05f),
                              new Vector3(px + 2.5f, floorY + 4.5f, pz + .05f));
                }
            }

            // pillars, switchboards
            for (int pp = 0; pp < 8; pp++)
            {
                // Eight pillars stand on the centre line from to X+24.5, 7 m apart, and
                // reach the ceiling.
                float px = X - 24.5f + 7f * pp;
                whitebro.Box(new Vector3(px - .25f, floorY, Z - .25f),
                            new Vector3(px + .25f, floorY + HALL_H, Z + .25f), true, false, true);
                AddBox(cols, new Vector3(px, floorY + 3.5f, Z), new Vector3(0.5f, HALL_H, 0.5f));

                // switchboards next to pillars every 2nd
                if (pp % 2 == 0)
                {
                    // Boards go on pillars 0, 2, 4 and 6. They are coloured by station parity and
                    // show the one-based station number on both faces.
                    MeshBro board = (s % 2 == 0) ? grlor : grlgr;
                    board.Box(new Vector3(px - .9f, floorY + 5.25f, Z - .07f),
                              new Vector3(px + .9f, floorY + 6.15f, Z + .07f));
                    // The digits sit just off each face of the 0.14 m board; the call for the -Z
                    // face passes true.
                    InteriorBro.Digits(darkbro, s + 1, px, floorY + 5.7f, Z + .08f, 1f, false);
                    InteriorBro.Digits(darkbro, s + 1, px, floorY + 5.7f, Z - .12f, 1f, true);
                }
            }

            // HAVE THE LIGHTS!!!
            for (int L = -2; L <= 2; L++)
                RailLamp(new Vector3(X + L * 12f, floorY + 6f, Z), 26f, 1.3f, new Color(1f, 0.96f, 0.88f));

            // the stair
            float zTop = Z + sd * 34f;
            // There are 58 steps, each with a 0.28 m run and a drop of DEPTH/58. The stair
            // therefore covers 16.24 m, and its last tread top lands exactly on floorY. It starts
            // 34 m out from the station centre and descends toward it.
            float yStep = DEPTH / 58f, runStep = 0.28f;
            for (int m = 0; m < 58; m++)
            {
                // zA and zC are the two z edges of step m; Min/Max keeps the box corners ordered
                // for either sign of sd.
                float zA = zTop - sd * m * runStep;
                float zC = zTop - sd * (m + 1) * runStep;
                float yM = railY - (m + 1) * yStep;
                concbro.Box(new Vector3(shx - 2.5f, yM - .3f, Mathf.Min(zA, zC)),
                          new Vector3(shx + 2.5f, yM, Mathf.Max(zA, zC)), true, false, true);
            }
            // ramp collider, same numbers as the walk mesh above
            float totalRun = 58 * runStep;
            float rise = DEPTH;
            float totalLen = Mathf.Sqrt(totalRun * totalRun + rise * rise);
            // fwd points down the slope and up is perpendicular to it: their dot product is
            // -rise·run + run·rise = 0.
            var fwd = new Vector3(0f, -rise, -sd * totalRun) / totalLen;  // downhill direction
            var up = new Vector3(0f, totalRun, -sd * rise) / totalLen;   // mesh-surface normal
            // upperEnd is at zTop and lowerEnd at the foot of the stair. Both sit
            // 0.1 above the middle of the first step's drop, so the slope follows the tread edges.
            var upperEnd = new Vector3(shx, railY + .1f - .5f * yStep, zTop);
            var lowerEnd = new Vector3(shx, railY + .1f - .5f * yStep - rise, zTop - sd * totalRun);
            var ramp = new GameObject("StairRamp");
            ramp.transform.SetParent(root.transform, false);
            // Moving the 0.4 m thick box down by half its thickness puts its top face on the slope
            // line. The extra 0.4 length overlaps both ends.
            ramp.transform.position = (upperEnd + lowerEnd) * .5f - up * .2f;
            ramp.transform.rotation = Quaternion.LookRotation(fwd, up);
            ramp.AddComponent<BoxCollider>().size = new Vector3(5f, 0.4f, totalLen + 0.4f);

            // guard rails bordering the stairs + under the platform for bottom landing
            float c0 = Mathf.Min(Z + sd * 16f, zTop), c1 = Mathf.Max(Z + sd * 16f, zTop);
            WB(concbro, cols, shx - 2.9f, floorY - .6f, c0, shx - 2.5f, railY + .9f, c1);
            WB(concbro, cols, shx + 2.5f, floorY - .6f, c0, shx + 2.9f, railY + .9f, c1);
            // just a tiny wall at end
            float endZ = sd > 0 ? Z + 16f : Z - 17.4f;
            WB(concbro, cols, shx - 2.5f, floorY - .6f, endZ, shx + 2.5f, floorY, endZ + 1.4f);

            // An extra lamp hangs over the lower stair, 19 m out from the station centre on the
            // stair side.
            RailLamp(new Vector3(shx, floorY + 3.2f, Z + sd * 19f), 14f, 1.1f, new Color(1f, 0.96f, 0.88f));

            // sign over the top of the stair
            float signZ = zTop + sd * .6f;
            var signBand = s % 2 == 0 ? grlor : grlgr;
            darkbro.Box(new Vector3(shx - 3.15f, railY, signZ - .1f), new Vector3(shx - 2.85f, railY + 4.6f, signZ + .1f), true, false, true);
            darkbro.Box(new Vector3(shx + 2.85f, railY, signZ - .1f), new Vector3(shx + 3.15f, railY + 4.6f, signZ + .1f), true, false, true);
            signBand.Box(new Vector3(shx - 3f, railY + 3.9f, signZ - .08f), new Vector3(shx + 3f, railY + 5.1f, signZ + .08f));
            InteriorBro.Digits(darkbro, s + 1, shx, railY + 4.5f, signZ + .1f, 1f, false);
            InteriorBro.Digits(darkbro, s + 1, shx, railY + 4.5f, signZ - .14f, 1f, true);

            platL[s] = new Transform[2][];
            platR[s] = new Transform[2][];
            // Four fixed screen sections in station-local x leave 2.4 m gaps centred at -7, 0 and
            // 7; for example, -8.2..-5.8 is centred at -7. Each gap is filled by two 1.2 m leaves,
            // one on either side of DoorXs[dr].
            float[] secX0 = { -30f, -5.8f, 1.2f, 8.2f }, secX1 = { -8.2f, -1.2f, 5.8f, 30f };
            for (int side_ = 0; side_ < 2; side_++)
            {
                // Positions are local to sgo, which sits at (X, floorY, Z). So dz = ±4 is the
                // yellow edge line, and y 1.07 centres the 2.1 m panels.
                float dz = (side_ == 0) ? -PLAT_HW : PLAT_HW;
                platL[s][side_] = new Transform[3];
                platR[s][side_] = new Transform[3];
                for (int e = 0; e < 4; e++)
                    Panel(sgo.transform, CubeMesh, matYard,
                        new Vector3((secX0[e] + secX1[e]) * .5f, 1.07f, dz), new Vector3(secX1[e] - secX0[e], 2.1f, 0.12f));
                for (int dr = 0; dr < 3; dr++)
                {
                    // The leaves are stored so that the train serving this platform side can drive
                    // them.
                    platL[s][side_][dr] = Panel(sgo.transform, CubeMesh, matRail,
                        new Vector3(DoorXs[dr] - 0.6f, 1.07f, dz), new Vector3(1.2f, 2.1f, 0.14f));
                    platR[s][side_][dr] = Panel(sgo.transform, CubeMesh, matRail,
                        new Vector3(DoorXs[dr] + 0.6f, 1.07f, dz), new Vector3(1.2f, 2.1f, 0.14f));
                }
            }
        }

        // tunnel between the two stations
        for (int a = 0; a < nStn - 1; a++)
        {
            // Tunnel a joins station a to station a+1, running between their outer end-wall faces.
            // If the stations are less than 72 m apart, xE is not past xW and WB adds no slabs.
            int sL = a, sR = a + 1;
            // Even tunnels take the -Z track and odd ones the +Z track, matching the end-wall
            // holes.
            float Z = st[sL].z + (a % 2 == 0 ? -TRK : TRK);
            float xW = st[sL].x + 36f;
            float xE = st[sR].x - 36f;
            MeshBro side = a % 2 == 0 ? grlor : grlgr;

            // floor slab, side walls and roof
            WB(concbro, cols, xW, floorY - .6f, Z - 3.3f, xE, floorY, Z + 3.3f);
            WB(concbro, cols, xW, floorY, Z - 3.3f, xE, floorY + 5.6f, Z - 2.9f);
            WB(concbro, cols, xW, floorY, Z + 2.9f, xE, floorY + 5.6f, Z + 3.3f);
            WB(concbro, cols, xW, floorY + 5.6f, Z - 3.3f, xE, floorY + 6f, Z + 3.3f);

            // track bed and rails
            gravbro.Plane(floorY + .03f, xW, Z - 2.2f, xE, Z + 2.2f, true);
            for (int e = -1; e <= 1; e += 2)
                metalbro.Box(new Vector3(xW, floorY + .03f, Z + e * .75f - .06f),
                    new Vector3(xE, floorY + .12f, Z + e * .75f + .06f), true, false, true);

            // colour-tagged band along the side walls
            side.Box(new Vector3(xW, floorY + 3.6f, Z - 2.9f), new Vector3(xE, floorY + 3.75f, Z - 2.82f));
            side.Box(new Vector3(xW, floorY + 3.6f, Z + 2.82f), new Vector3(xE, floorY + 3.75f, Z + 2.9f));

            // Lights
            for (float lx = xW + 10f; lx < xE - 5f; lx += 22f)
                RailLamp(new Vector3(lx, floorY + 5f, Z), 16f, 1.1f,
                    (a % 2 == 0) ? new Color(1f, .85f, .65f) : new Color(.8f, 1f, .85f));

            // THE TRAIN
            int sd = (a % 2 == 0) ? 1 : -1;
            var train = new GameObject("Train" + a);
            train.transform.SetParent(root.transform, false);
            // The train starts centred on the first station, at the rail height that Y0 below
            // repeats.
            train.transform.position = new Vector3(st[sL].x, floorY + .14f, Z);
            var body = train.AddComponent<Rigidbody>();
            // The body is kinematic with no gravity, so it is moved from code rather than by
            // physics; interpolation smooths that motion between physics steps.
            body.isKinematic = true;
            body.useGravity = false;
            body.interpolation = RigidbodyInterpolation.Interpolate;

            // There are five builders, one per submesh. Their order in Build must match the
            // material array given to the renderer.
            var carWhiteBro = new MeshBro(); // white exterior
            var carDarkBro = new MeshBro();  // couplers and ceiling light strip
            var carBand = new MeshBro(); // coloured band
            var carBogie = new MeshBro();     // bogie blocks
            var insideBro = new MeshBro();    // Metal interior wall

            // floor
            insideBro.Box(new Vector3(-11f, -.3f, -2.1f), new Vector3(11f, .02f, 2.1f));

            // roof
            carWhiteBro.Box(new Vector3(-11f, 3.2f, -2.2f), new Vector3(11f, 3.5f, 2.2f));

            // On the door side (wallSide == sd), SplitBox is told to leave the openings.
            for (int wallSide = -1; wallSide <= 1; wallSide += 2)
            {
                // split door holes pos.
                SplitBox(carWhiteBro, .02f, 1f, wallSide * 2f, wallSide * 2.1f, wallSide == sd);
                // tint
                SplitBox(carBand, .9f, 1.2f, wallSide * 2.1f, wallSide * 2.13f, wallSide == sd);
                // full-height upper sides (glass fix)
                insideBro.Box(new Vector3(-11f, 3f, Mathf.Min(wallSide * 2f, wallSide * 2.1f)),
                          new Vector3(11f, 3.2f, Mathf.Max(wallSide * 2f, wallSide * 2.1f)));

                // seat ribs in the lower part
                for (int e = 0; e < 11; e++)
                {
                    float ex = -11f + 2.2f * e;
                    // Ribs stand every 2.2 m from x = -11. On the door side, ribs within 1.5 m of
                    // -7, 0 or 7 are skipped, for example e = 2 at -6.6 and e = 5 at 0.
                    if (wallSide == sd && (Mathf.Abs(ex - -7f) < 1.5f || Mathf.Abs(ex) < 1.5f
                                       || Mathf.Abs(ex - 7f) < 1.5f))
                        continue;                   // keep the door openings clear
                    insideBro.Box(new Vector3(ex - .06f, 1f, Mathf.Min(wallSide * 2f, wallSide * 2.1f)),
                              new Vector3(ex + .06f, 3f, Mathf.Max(wallSide * 2f, wallSide * 2.1f)));
                }
            }

            // ends
            for (int hd = -1; hd <= 1; hd += 2)
            {
                carWhiteBro.Box(new Vector3(Mathf.Min(hd * 10.9f, hd * 11f), .02f, -2.1f),
                            new Vector3(Mathf.Max(hd * 10.9f, hd * 11f), 1f, 2.1f));
                insideBro.Box(new Vector3(Mathf.Min(hd * 10.9f, hd * 11f), 1f, -2.1f),
                          new Vector3(Mathf.Max(hd * 10.9f, hd * 11f), 3f, 2.1f));
                // coupler faces out
                for (int side_ = -1; side_ <= 1; side_ += 2)
                    carDarkBro.Box(new Vector3(Mathf.Min(hd * 11f, hd * 11.05f), .5f, side_ * 1.4f - .2f),
                               new Vector3(Mathf.Max(hd * 11f, hd * 11.05f), .8f, side_ * 1.4f + .2f));
            }

            // bogie blocks
            for (int b = 0; b < 2; b++)
            {
                float x0 = (b == 0) ? -9.8f : 1.4f;
                float x1 = (b == 0) ? -1.4f : 9.8f;
                // The bogie blocks sit on the -sd side, away from the doors.
                carBogie.Box(new Vector3(x0, .38f, Mathf.Min(-sd * 1.45f, -sd * 1.95f)),
                          new Vector3(x1, .48f, Mathf.Max(-sd * 1.45f, -sd * 1.95f)));
                carBogie.Box(new Vector3(x0, .48f, Mathf.Min(-sd * 1.95f, -sd * 2f)),
                          new Vector3(x1, 1f, Mathf.Max(-sd * 1.95f, -sd * 2f)));
            }

            // warm light strip along the ceiling
            carDarkBro.Box(new Vector3(-10f, 3.15f, -.3f), new Vector3(10f, 3.2f, .3f), false, true, true);

            // interior roof/grab rails / frames
            float[] gx = { -9f, -3.5f, 3.5f, 9f };
            for (int g = 0; g < 4; g++)
                insideBro.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(gx[g], .02f, 0f), Quaternion.identity,
                    new Vector3(.04f, 3.2f, .04f)));

            // Build may return null. In that case the train keeps its colliders, light and doors
            // but gets no renderer.
            var mesh = MeshBro.Build("Train" + a, new[] { carWhiteBro, insideBro, carBand, carBogie, carDarkBro });
            if (mesh != null)
            {
                meshes.Add(mesh);
                train.AddComponent<MeshFilter>().sharedMesh = mesh;
                var mr = train.AddComponent<MeshRenderer>();
                // Materials by submesh: white body, dark interior, parity glow band, car cloth,
                // warm strip.
                mr.sharedMaterials = new[] { matRail, matDark, a % 2 == 0 ? matGlowOr : matGlowGr, matCar, mWarm };
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }

            // train colliders
            AddBox(train, new Vector3(0f, -.14f, 0f), new Vector3(22f, .32f, 4.2f));
            AddBox(train, new Vector3(0f, 3.35f, 0f), new Vector3(22f, .3f, 4.4f));
            AddBox(train, new Vector3(-10.95f, 1.6f, 0f), new Vector3(.1f, 3.2f, 4.2f));
            AddBox(train, new Vector3(10.95f, 1.6f, 0f), new Vector3(.1f, 3.2f, 4.2f));
            AddBox(train, new Vector3(0f, 1.6f, -sd * 2.05f), new Vector3(22f, 3.2f, .1f));
            // The door side is four segments with the same gaps at -7, 0 and 7 as the platform
            // screens, plus a strip above them, so the openings line up at a station.
            float[] segX0 = { -11f, -5.8f, 1.2f, 8.2f }, segX1 = { -8.2f, -1.2f, 5.8f, 11f };
            for (int e = 0; e < 4; e++)
                AddBox(train, new Vector3((segX0[e] + segX1[e]) * .5f, 1.6f, sd * 2.05f),
                    new Vector3(segX1[e] - segX0[e], 3.2f, 0.1f));
            AddBox(train, new Vector3(0f, 3.1f, sd * 2.05f), new Vector3(22f, .2f, .1f));

            var lgo = new GameObject("CabLight");
            lgo.transform.SetParent(train.transform, false);
            lgo.transform.localPosition = new Vector3(0f, 2.6f, 0f);
            var L = lgo.AddComponent<Light>();
            L.type = LightType.Point;
            L.range = 16f;
            L.intensity = 1.2f;
            L.shadows = LightShadows.None;
            L.color = new Color(1f, .95f, .85f);

            // ChooChooBro gets the body, door side, track z, rail height, both station x positions
            // and the door leaves; A starts at 0.
            var cc = train.AddComponent<ChooChooBro>();
            cc.Body = body;
            cc.Sd = sd;
            cc.Z = Z;
            cc.Y0 = floorY + .14f;
            cc.A = 0f;
            cc.StX = new[] { st[sL].x, st[sR].x };
            cc.DoorL = new Transform[3];
            cc.DoorR = new Transform[3];
            for (int d = 0; d < 3; d++)
            {
                // The car door leaves sit just inside the door-side wall at sd·1.95, split on
                // either side of DoorXs like the platform leaves.
                cc.DoorL[d] = Panel(train.transform, CubeMesh, matYard,
                    new Vector3(DoorXs[d] - 0.6f, 1.55f, sd * 1.95f), new Vector3(1.2f, 3f, 0.1f));
                cc.DoorR[d] = Panel(train.transform, CubeMesh, matYard,
                    new Vector3(DoorXs[d] + 0.6f, 1.55f, sd * 1.95f), new Vector3(1.2f, 3f, 0.1f));
            }
            // a & 1 picks platform side 0 (-Z) for even tunnels and 1 (+Z) for odd ones, the same
            // side as the track. The entries are this tunnel's two stations, in order.
            cc.PlatL = new[] { platL[sL][a & 1], platL[sR][a & 1] };
            cc.PlatR = new[] { platR[sL][a & 1], platR[sR][a & 1] };
        }

        // Meshes
        Spawn("RailTile", tile, matTile, false);
        Spawn("RailWhite", whitebro, matRail, true);
        Spawn("RailDark", darkbro, matDark, false);
        Spawn("RailGravel", gravbro, matGrav, false);
        Spawn("RailYel", yelbro, matYel, false);
        Spawn("RailRail", metalbro, matRailMetal, false);
        Spawn("RailConc", concbro, matConc, true);
        Spawn("RailGlowOr", grlor, matGlowW, false);
        Spawn("RailGlowGr", grlgr, matGlowG, false);
        Spawn("RailGlowW", warmbro, mWarm, false);
    }

    /// <summary>A straight stair of n steps descending along (0,0,dir) from zTop, with a
    /// sloped ramp collider and rails on both sides.</summary>
    static void StairZ(MeshBro mb, MeshBro sideMb, float xc, float w, float zTop, int dir,
                       float yTop, float yBot, int n, float run)
    {
        // step is the drop per step, so n must be at least 1. The steps run from zTop along dir.
        // Example: yTop 0, yBot -4, n 20 and run 0.3 give a step of 0.2, a 6 m run and a 7.21 m
        // slope.
        float step = (yTop - yBot) / n;
        for (int m = 0; m < n; m++)
        {
            float zA = zTop + dir * m * run, zB = zTop + dir * (m + 1) * run;
            float y = yTop - (m + 1) * step;
            mb.Box(new Vector3(xc - w * .5f, y - .3f, Mathf.Min(zA, zB)),
                new Vector3(xc + w * .5f, y, Mathf.Max(zA, zB)), true, false, true);
        }
        float totalRun = n * run, rise = yTop - yBot;
        float len = Mathf.Sqrt(totalRun * totalRun + rise * rise);
        // This uses the same slope frame as the station stair in CookRail, but descends along +dir
        // instead of -sd.
        var dirVec = new Vector3(0f, -rise, dir * totalRun) / len;
        var normalVec = new Vector3(0f, totalRun, dir * rise) / len;
        var startPos = new Vector3(xc, yTop + .1f - .5f * step, zTop);
        var endPos = new Vector3(xc, yTop + .1f - .5f * step - rise, zTop + dir * totalRun);
        var rot = Quaternion.LookRotation(dirVec, normalVec);
        var mid = (startPos + endPos) * .5f;

        var ramp = new GameObject("StairRamp");
        ramp.transform.SetParent(root.transform, false);
        // The box is lowered by half its 0.4 thickness so its top face lies on the slope.
        ramp.transform.position = mid - normalVec * .2f;
        ramp.transform.rotation = rot;
        var col = ramp.AddComponent<BoxCollider>();
        col.size = new Vector3(w, .4f, len + .4f);

        for (int side = -1; side <= 1; side += 2)
        {
            // Each rail sits 0.05 m outside the stair edge and 0.55 m up the normal, tilted with
            // the slope. It has a visible mesh in sideMb and a matching collider.
            var p = mid + new Vector3(side * (w * .5f + .05f), 0f, 0f) + normalVec * .55f;
            sideMb.AddMesh(CubeMesh, Matrix4x4.TRS(p, rot, new Vector3(.08f, 1.3f, len)));
            var wall = new GameObject("StairRail");
            wall.transform.SetParent(root.transform, false);
            wall.transform.position = p;
            wall.transform.rotation = rot;
            var wc = wall.AddComponent<BoxCollider>();
            wc.size = new Vector3(.1f, 1.3f, len);
        }
    }
}
