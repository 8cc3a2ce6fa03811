/*
 * Builds a building's whole interior when Init is called: one combined structure mesh of slabs,
 * shaft pillars, landing frames, floor numbers and skirting; one cabin rig per lift; and the
 * ground floor's furniture. Init must run before anything else, because it sets the dimensions,
 * the per-floor template list tl and the materials that every later builder reads. After that,
 * Update runs every 0.2 s. It keeps furniture on floors within three storeys of the ground floor,
 * of each lift's current level or of a nearby unit, drops furniture everywhere else, and builds at
 * most three missing floors per pass. Every mesh made is kept in meshes so OnDestroy can release
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Walk-in interior of a building: floor slabs and skirting on every storey,
// up to two lifts side by side in one shaft with a pair of landing doors on
// each floor, and per-floor furniture that is streamed in and out around
// the lifts and nearby units.
public class InteriorBro : MonoBehaviour
{
    /// <summary>
    /// zb is set to zf + SD, so the cabin, pillars and landing doors all fit between the front face
    /// and the lobby wall.
    /// </summary>
    public const float SD   = 5.6f;              // depth of the shaft band behind the front wall
    public const float PITCH = 5.4f;             // lift centre-to-centre
    public const int NE = 2;                     // lifts in the shaft

    /// <summary>
    /// Source building: its seed, mart and decor flags drive the template shuffle, the furniture
    /// RNG and the floor identity pattern.
    /// </summary>
    private BldBro B;
    private Material[] mats;
    private readonly List<LiftBro> elevs = new List<LiftBro>();
    private readonly List<Mesh> meshes = new List<Mesh>();

    /// <summary>
    /// Interior frame: the building centre is the origin, x runs across the width and z runs from
    /// -D/2 at the front to +D/2 at the back. H is n*fh, and T is the wall thickness, fixed at 1.
    /// </summary>
    private float W, D, T, zf, zb, shaftCx, H, fh;
    private int n, ne;
    /// <summary>
    /// Template index per floor, 0-9 from the shuffle or 10 for a supermarket; for a mart only
    /// tl[0] is set and the other floors stay 0.
    /// </summary>
    private int[] tl;

    /// <summary>
    /// furn and furnMesh are keyed by level; furnMesh lets DropFurn free the mesh, which is not
    /// destroyed with its GameObject. need is rebuilt from scratch on every Update pass.
    /// </summary>
    private readonly Dictionary<int, GameObject> furn = new Dictionary<int, GameObject>();
    private readonly Dictionary<int, Mesh> furnMesh = new Dictionary<int, Mesh>();
    private readonly HashSet<int> need = new HashSet<int>();
    private float tick;

    public void Init(BldBro b)
    {
        B = b;
        // Placing and rotating the root here makes every coordinate used later building-relative.
        transform.position = new Vector3(b.cx, b.y0, b.cz);
        transform.rotation = Quaternion.Euler(0f, b.yaw, 0f);
        W = b.W; D = b.D; n = b.floors; fh = b.fh;
        // A mart gets no lifts, so all the shaft, landing and lobby code below is skipped and work
        // floors span the full depth.
        ne = b.mart ? 0 : NE;
        T = SkibidiWorld.WALL_T;
        H = n * fh;
        // Example with D = 30: zf = -15 + 1 = -14 and zb = -14 + 5.6 = -8.4.
        zf = -D * 0.5f + T;                      // front glass face
        zb = zf + SD;                            // back elevator-lobby wall
        // Example with W = 40: shaftCx = 20 - 1 - 2.6 = 16.4, and the second lift sits at 16.4 -
        // 5.4 = 11.
        shaftCx = W * 0.5f - T - 2.6f;

        mats = SkibidiWorld.IMats;
        tl = new int[n];
        if (b.mart) tl[0] = 10;                  // supermarket template
        else
        {
            // Shuffled deck of all ten templates; a reshuffle never puts the
            // previous floor's template directly on top of it.
            System.Random rt = new System.Random(b.seed * 13 + 5);
            int[] deck = new int[10];
            // di starts at 10 so the very first floor triggers a shuffle; last = -1 never matches
            // a card, so the first deck is never adjusted.
            int di = 10, last = -1;
            for (int f = 0; f < n; f++)
            {
                if (di >= 10)
                {
                    for (int k = 0; k < 10; k++) deck[k] = k;
                    // Fisher-Yates shuffle: each position k swaps with a random position in 0..k.
                    for (int k = 9; k > 0; k--)
                    {
                        int s = rt.Next(k + 1);
                        int tn = deck[k]; deck[k] = deck[s]; deck[s] = tn;
                    }
                    // Example: the previous deck ended on 4 and the new deck starts with 4;
                    // swapping moves that 4 to the end, so it is drawn last in this deck.
                    if (deck[0] == last) { int tn = deck[0]; deck[0] = deck[9]; deck[9] = tn; }
                    di = 0;
                }
                tl[f] = deck[di++];
                last = tl[f];
            }
        }

        // CookStructure and CookElevator read zf, zb, shaftCx and tl, so they must follow the
        // set-up above; Lay then runs over everything built so far, and CookFurn calls Lay
        // separately on each furniture object it adds later.
        CookStructure();

        // The entrance door sits at x = -5.35 in the front wall; CookFurn uses the same x (qx) to
        // keep the way in clear on the ground floor.
        DoorBro.Create(transform, new Vector3(SkibidiWorld.DOOR_CX, 0f, -D * 0.5f + T * 0.5f),
            SkibidiWorld.DOOR_W, SkibidiWorld.DOOR_H, SkibidiWorld.CubeMesh, SkibidiWorld.mDoor);
        for (int e = 0; e < ne; e++)
            CookElevator(shaftCx - PITCH * e);

        SkibidiWorld.Lay(gameObject);

        CookFurn(0);                             // ground floor always present
    }

    /// <summary>
    /// Collects all static geometry into the 26 MeshBro buckets of P, which MeshBro.Build merges
    /// into one mesh drawn with mats. Matching box colliders are added under "Slabs" and
    /// "ShaftCol".
    /// </summary>
    private void CookStructure()
    {
        float fh = this.fh;
        MeshBro[] P = new MeshBro[26];
        // st is the thickness of the collider under each landing, and sb the thickness of each
        // upper slab.
        const float st = 0.3f, sb = 0.3f;
        for (int i = 0; i < P.Length; i++) P[i] = new MeshBro(0.25f, 0.25f);

        float x0 = -W * 0.5f + T, x1 = W * 0.5f - T;
        float ze = D * 0.5f - T;
        // Example: with shaftCx = 16.4 and two lifts, xe = 16.4 - 5.4 - 2.7 = 8.3, the x of the
        // westmost pillar.
        float xe = ne > 0 ? shaftCx - PITCH * (ne - 1) - 2.7f : x1;   // shaft block's east edge
        float czc = ne > 0 ? zb + 0.4f : zf;                          // where the work floors end

        GameObject cf = new GameObject("Slabs");
        cf.transform.SetParent(transform, false);

        for (int i = 0; i < n; i++)
        {
            // The ground slab is raised 0.01; the skirting here and fb.Y in CookFurn use the same
            // offset, so they stay level with it.
            float by = i * fh + (i == 0 ? 0.01f : 0f);
            // Slab buckets 15..25 follow the floor's template, so template 10 uses P[25], the last
            // entry; this is why P has 26 entries.
            MeshBro tp = P[15 + tl[i]];
            tp.Plane(by, x0, czc, x1, ze, true);                        // full footprint
            // The strip in front of czc stops at xe, so the band from xe to the east wall is left
            // open for the shaft except where the landing floors below are added.
            if (ne > 0)
                tp.Plane(by, x0, zf, xe, czc, true);                    // work floors up to the shaft
            for (int e = 0; e < ne; e++)
            {
                float ecx = shaftCx - PITCH * e;
                // Each landing floor is 3.4 wide, centred on its lift, and runs from zb - 0.25 to
                // czc.
                tp.Plane(by, ecx - 1.7f, zb - 0.25f, ecx + 1.7f, czc, true);   // landing floor in front of the lift
                if (i > 0)
                    SkibidiWorld.AddBox(cf, new Vector3(ecx, by - st * 0.5f, (zb - st * 0.5f + czc) * 0.5f), new Vector3(3.4f, st, czc - (zb - st * 0.5f)));
            }

            if (i > 0)
            {
                // On upper floors, cy is the underside of the slab, which forms the ceiling of the
                // storey below; the collider box fills the sb-thick slab between cy and by.
                float cy = by - sb;
                P[1].Plane(cy, x0, czc, x1, ze, false);
                SkibidiWorld.AddBox(cf, new Vector3((x0 + x1) * 0.5f, by - sb * 0.5f, (czc + ze) * 0.5f), new Vector3(x1 - x0, sb, ze - czc));
                if (ne > 0)
                {
                    P[1].Plane(cy, x0, zf, xe, czc, false);
                    SkibidiWorld.AddBox(cf, new Vector3((x0 + xe) * 0.5f, by - sb * 0.5f, (zf + czc) * 0.5f), new Vector3(xe - x0, sb, czc - zf));
                }
            }
        }
        // The top ceiling covers the whole interior, including the shaft band, because no slab
        // above provides an underside.
        P[1].Plane(H - sb, x0, zf, x1, ze, false);

        // Shaft pillars, door posts, headers and landing door frames.
        MeshBro frame = P[9], led = P[13], skirt = P[5];
        if (ne > 0)
        {
            MeshBro shaftCol = P[2];
            var holder = new GameObject("ShaftCol");
            holder.transform.SetParent(transform, false);

            // Pillar between each lift and the front wall.
            for (int e = 0; e < ne; e++)
            {
                float ecx = shaftCx - PITCH * e;
                // The pillar spans zf..zb at full height H, and the same box doubles as its
                // collider.
                shaftCol.OBox(new Vector3(ecx - 2.7f, H * 0.5f, (zf + zb) * 0.5f), 0f,
                    new Vector3(0.4f, H, zb - zf), false, false, true);
                SkibidiWorld.AddBox(holder, new Vector3(ecx - 2.7f, H * 0.5f, (zf + zb) * 0.5f),
                    new Vector3(0.4f, H, zb - zf));
            }

            float lobbyE = zb + 0.4f;
            for (int e = 0; e < ne; e++)
            {
                float ecx = shaftCx - PITCH * e;
                // Posts at ecx ± 2.1 that are 1 wide leave an opening from ecx - 1.6 to ecx + 1.6,
                // i.e. 3.2 wide, exactly filled by the two 1.6-wide landing panels at ±0.8.
                for (int s = -1; s <= 1; s += 2)
                {
                    Vector3 pc = new Vector3(ecx + s * 2.1f, H * 0.5f, zb);
                    shaftCol.OBox(pc, 0f, new Vector3(1f, H, 0.8f), false, false, true);
                    SkibidiWorld.AddBox(holder, pc, new Vector3(1f, H, 0.8f));
                }
                for (int i = 0; i < n; i++)
                {
                    float by = i * fh;
                    // The header spans 3.0-3.6 above each floor, over landing panels that are 3
                    // tall.
                    Vector3 hc = new Vector3(ecx, by + 3.3f, zb);
                    shaftCol.OBox(hc, 0f, new Vector3(3.2f, 0.6f, 0.8f), false, false, true);
                    SkibidiWorld.AddBox(holder, hc, new Vector3(3.2f, 0.6f, 0.8f));

                    // The posts are 0.8 deep and centred on zb, so lobbyE = zb + 0.4 is their
                    // lobby-side face; the frame strips sit on it.
                    frame.Box(new Vector3(ecx - 1.7f, by, lobbyE), new Vector3(ecx - 1.6f, by + 3.1f, lobbyE + 0.06f),
                        false, false, true);
                    frame.Box(new Vector3(ecx + 1.6f, by, lobbyE), new Vector3(ecx + 1.7f, by + 3.1f, lobbyE + 0.06f),
                        false, false, true);
                    frame.Box(new Vector3(ecx - 1.7f, by + 3f, lobbyE), new Vector3(ecx + 1.7f, by + 3.1f, lobbyE + 0.06f),
                        false, false, true);

                    // Floor numbers are 1-based: the ground floor (i = 0) shows 1.
                    Digits(led, i + 1, ecx, by + 3.35f, lobbyE + 0.02f, 0.6f, false);
                }
            }
        }

        // Skirting along the west, back and east walls of every floor.
        float pz = ne > 0 ? czc : zf;
        for (int i = 0; i < n; i++)
        {
            float by = i * fh + (i == 0 ? 0.01f : 0f);
            skirt.Box(new Vector3(x0, by, zf), new Vector3(x0 + 0.05f, by + 0.14f, ze), false, false, true);
            skirt.Box(new Vector3(x0, by, ze - 0.05f), new Vector3(x1, by + 0.14f, ze), false, false, true);
            // When there is a shaft, the east skirting starts at czc instead of zf, so it stays
            // out of the lift band.
            skirt.Box(new Vector3(x1 - 0.05f, by, pz), new Vector3(x1, by + 0.14f, ze), false, false, true);
        }

        // When Build yields no mesh, nothing is rendered and nothing is added to meshes.
        Mesh mesh = MeshBro.Build("IntStruct", P);
        if (mesh != null)
        {
            mesh.RecalculateTangents();
            meshes.Add(mesh);
            var go = new GameObject("Structure");
            go.transform.SetParent(transform, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterials = mats;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    // -- Rig: one landing door pair per floor, one cab for the whole run. ----
    private static readonly int[] SegMask = { 63, 6, 91, 79, 102, 109, 125, 7, 127, 111 };

    /// <summary>
    /// Builds one lift centred at x = scx: n landing door pairs fixed in the shaft wall, and one
    /// kinematic cabin that carries its own mesh, colliders, inner door panels and indicator
    /// segments. All of these are handed to a LiftBro that Update queries through CurLevel.
    /// </summary>
    private void CookElevator(float scx)
    {
        float fh = this.fh;

        // -- Landing doors, one pair per floor, in the shaft's back wall --
        GameObject run = new GameObject("Landing");
        run.transform.SetParent(transform, false);
        Transform[] ll = new Transform[n], lr = new Transform[n];
        for (int i = 0; i < n; i++)
        {
            // Each landing panel is centred 1.5 above its floor and is 3 tall, so a closed pair
            // fills the opening from the floor up to the frame head.
            ll[i] = SkibidiWorld.Panel(run.transform, SkibidiWorld.CubeMesh, mats[9], new Vector3(scx - 0.8f, i * fh + 1.5f, zb), new Vector3(1.6f, 3f, 0.3f));
            lr[i] = SkibidiWorld.Panel(run.transform, SkibidiWorld.CubeMesh, mats[9], new Vector3(scx + 0.8f, i * fh + 1.5f, zb), new Vector3(1.6f, 3f, 0.3f));
        }

        // -- Cabin --
        float fz0 = zf + 0.35f, fz1 = zb - 0.55f;
        // Example with zf = -14, zb = -8.4: fz0 = -13.65, fz1 = -8.95, z0 = -11.3, hh = -2.35, hd
        // = 2.35. The result depends only on SD, so the cabin is always 4.7 deep.
        float z0 = (fz0 + fz1) * 0.5f;
        float hh = fz0 - z0, hd = fz1 - z0;          // cab front and back, cab-local
        float zback = zb - 0.2f - z0;                 // back edge of the cab floor
        // Continuing the example: zback = -8.6 + 11.3 = 2.7, hdr = (-2.45 + 2.35) / 2 = -0.05, and
        // gd = 4.8, which spans hh - 0.1 to hd.
        float hdr = (hh - 0.1f + hd) * 0.5f, gd = (hd - hh + 0.1f);   // side walls: centre z, depth

        GameObject cab = new GameObject("Cabin");
        cab.transform.SetParent(transform, false);
        // All cabin geometry below is local to this origin, where y = 0 is the ground floor.
        cab.transform.localPosition = new Vector3(scx, 0, z0);
        Rigidbody crg = cab.AddComponent<Rigidbody>();
        // Kinematic, so physics never moves the cabin by itself; interpolation smooths its
        // rendered position between physics steps.
        crg.isKinematic = true;
        crg.useGravity = false;
        crg.interpolation = RigidbodyInterpolation.Interpolate;

        // The four buckets become sub-meshes in this order and pair one-to-one with the four
        // materials assigned below.
        MeshBro C0 = new MeshBro(1f, 1f), C1 = new MeshBro(1f, 1f), CG = new MeshBro(1f, 1f), CF = new MeshBro(1f, 1f);

        // Floor, then thin walls around the back door opening, each with
        // its own collider.
        C1.Box(new Vector3(-2.1f, -0.3f, hh), new Vector3(2.1f, 0.02f, zback), true, true, true);
        // The floor runs from hh to zback (2.7 in the example), past the cabin back at hd (2.35),
        // reaching toward the landing at zb - 0.2.
        SkibidiWorld.AddBox(cab, new Vector3(0f, -0.14f, (hh + zback) * 0.5f), new Vector3(4.2f, 0.32f, zback - hh));

        C0.Box(new Vector3(-2.2f, 0f, hh - 0.1f), new Vector3(2.2f, 3.2f, hh), false, false, true);      // front wall
        SkibidiWorld.AddBox(cab, new Vector3(0f, 1.6f, hh - 0.05f), new Vector3(4.4f, 3.2f, 0.1f));
        C0.Box(new Vector3(-2.2f, 0f, hh - 0.1f), new Vector3(-2.1f, 3.2f, hd), false, false, true);     // side walls
        SkibidiWorld.AddBox(cab, new Vector3(-2.15f, 1.6f, hdr), new Vector3(0.1f, 3.2f, gd));
        C0.Box(new Vector3(2.1f, 0f, hh - 0.1f), new Vector3(2.2f, 3.2f, hd), false, false, true);
        SkibidiWorld.AddBox(cab, new Vector3(2.15f, 1.6f, hdr), new Vector3(0.1f, 3.2f, gd));
        C0.Box(new Vector3(-2.2f, 3.2f, hh - 0.1f), new Vector3(2.2f, 3.25f, hd), true, true, true);     // roof
        SkibidiWorld.AddBox(cab, new Vector3(0f, 3.225f, hdr), new Vector3(4.4f, 0.05f, gd));
        // The jambs leave x from -1.6 to 1.6 open, the same 3.2 as the landing opening.
        C0.Box(new Vector3(-2.2f, 0f, hd - 0.1f), new Vector3(-1.6f, 3.2f, hd), false, false, true);     // door jambs
        SkibidiWorld.AddBox(cab, new Vector3(-1.9f, 1.6f, hd - 0.05f), new Vector3(0.6f, 3.2f, 0.1f));
        C0.Box(new Vector3(1.6f, 0f, hd - 0.1f), new Vector3(2.2f, 3.2f, hd), false, false, true);
        SkibidiWorld.AddBox(cab, new Vector3(1.9f, 1.6f, hd - 0.05f), new Vector3(0.6f, 3.2f, 0.1f));
        C0.Box(new Vector3(-1.6f, 3f, hd - 0.1f), new Vector3(1.6f, 3.2f, hd), false, false, true);      // door head
        SkibidiWorld.AddBox(cab, new Vector3(0f, 3.1f, hd - 0.05f), new Vector3(3.2f, 0.2f, 0.1f));

        float bmx = (hh + hd) * 0.5f;
        CG.Box(new Vector3(-0.6f, 3.14f, bmx - 0.6f), new Vector3(0.6f, 3.2f, bmx + 0.6f), false, true, true);   // ceiling light

        // The panel covers hh to hh + 0.06 on the inner face of the front wall; the segments at hh
        // + 0.075 sit just in front of it.
        C1.Box(new Vector3(-0.95f, 2.15f, hh), new Vector3(0.95f, 2.85f, hh + 0.06f), true, true, true);        // indicator panel

        // Handrails on the front and side walls, then the bottom and top rails.
        CF.Box(new Vector3(-2f, 0.95f, hh), new Vector3(2f, 1.01f, hh + 0.07f), true, true, true);
        CF.Box(new Vector3(-2.1f, 0.95f, hh + 0.07f), new Vector3(-2.03f, 1.01f, hd - 0.3f), true, true, true);
        CF.Box(new Vector3(2.03f, 0.95f, hh + 0.07f), new Vector3(2.1f, 1.01f, hd - 0.3f), true, true, true);
        CF.Box(new Vector3(-2f, 0.1f, hh), new Vector3(2f, 0.22f, hh + 0.02f), false, false, true);
        CF.Box(new Vector3(-2f, 3f, hh), new Vector3(2f, 3.08f, hh + 0.02f), false, false, true);

        MeshBro[] cabMb = new MeshBro[4];
        cabMb[0] = C0; cabMb[1] = C1; cabMb[2] = CG; cabMb[3] = CF;
        Mesh cabMesh = MeshBro.Build("Cabin", cabMb);
        if (cabMesh != null)
        {
            meshes.Add(cabMesh);
            cab.AddComponent<MeshFilter>().sharedMesh = cabMesh;
            MeshRenderer cmr = cab.AddComponent<MeshRenderer>();
            // Material order must match cabMb: C0 to mats[9], C1 to mats[5], CG to mWarm, CF to
            // mats[2].
            cmr.sharedMaterials = new[] { mats[9], mats[5], SkibidiWorld.mWarm, mats[2] };
            cmr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        // The cabin door panels use the same ±0.8 x offsets and size as the landing panels, so the
        // two pairs line up at any floor.
        Transform cab_l = SkibidiWorld.Panel(cab.transform, SkibidiWorld.CubeMesh, mats[9], new Vector3(-0.8f, 1.5f, hd - 0.15f), new Vector3(1.6f, 3f, 0.06f));
        Transform cab_r = SkibidiWorld.Panel(cab.transform, SkibidiWorld.CubeMesh, mats[9], new Vector3(0.8f, 1.5f, hd - 0.15f), new Vector3(1.6f, 3f, 0.06f));

        // Two seven-segment digits on the cabin's indicator panel, switched
        // by LiftBro.
        GameObject[] segs = new GameObject[14];
        // These are the same offset tables as in Digits, so segment index s here is laid out like
        // bit s there.
        float[] xo = { 0f, 0.16f, 0.16f, 0f, -0.16f, -0.16f, 0f };
        float[] yo = { 0.27f, 0.135f, -0.135f, -0.27f, -0.135f, 0.135f, 0f };
        for (int eg = 0; eg < 2; eg++)             // tens, then units
        {
            float u = eg == 0 ? -0.3f : 0.3f;
            for (int s = 0; s < 7; s++)
            {
                bool horiz = s == 0 || s == 3 || s == 6;
                GameObject go = new GameObject("Seg");
                go.transform.SetParent(cab.transform, false);
                // x = -(u + xo) matches Digits with back = false at scale 1: the tens digit
                // centres at x = +0.3 and the units at -0.3.
                go.transform.localPosition = new Vector3(-(u + xo[s]), 2.5f + yo[s], hh + 0.075f);
                go.transform.localScale = horiz ? new Vector3(0.24f, 0.07f, 0.02f) : new Vector3(0.07f, 0.24f, 0.02f);
                go.AddComponent<MeshFilter>().sharedMesh = SkibidiWorld.CubeMesh;
                MeshRenderer smr = go.AddComponent<MeshRenderer>();
                smr.sharedMaterial = SkibidiWorld.mNum;
                smr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                // segs holds the tens segments at 0-6 and the units segments at 7-13.
                segs[eg * 7 + s] = go;
            }
        }

        LiftBro lift = cab.AddComponent<LiftBro>();
        lift.Floors = n;
        lift.FH = fh;
        lift.ShaftCx = scx;
        lift.CabCz = z0;
        lift.CabZ0 = fz0;
        lift.CabZ1 = fz1;
        lift.Zb = zb;
        lift.Frame = transform;
        lift.LandL = ll;
        lift.LandR = lr;
        lift.CabL = cab_l;
        lift.CabR = cab_r;
        lift.Body = crg;
        lift.Seg = segs;
        // Update reads each lift's CurLevel from this list to decide which floors need furniture.
        elevs.Add(lift);
    }

    // Floor number (1-99) as seven-segment digits scaled by s; a single
    // digit is centred, and back mirrors the digits for the opposite face.
    public static void Digits(MeshBro mb, int num, float cx, float cy, float z, float s, bool back = false)
    {
        // Numbers above 99 show as 99. Example: 7 gives tn = 0, so the tens pass is skipped and
        // the units digit is centred at u = 0; 12 puts 1 at u = -0.3 and 2 at u = +0.3.
        num = Mathf.Min(num, 99);
        int tn = num / 10, un = num % 10;
        float[] xo = { 0f, 0.16f, 0.16f, 0f, -0.16f, -0.16f, 0f };
        float[] yo = { 0.27f, 0.135f, -0.135f, -0.27f, -0.135f, 0.135f, 0f };
        for (int d = 0; d < 2; d++)
        {
            if (d == 0 && tn == 0) continue;
            int dg = d == 0 ? tn : un;
            float u = d == 0 ? -0.3f : (tn == 0 ? 0f : 0.3f);
            for (int sg = 0; sg < 7; sg++)
            {
                // Bit sg of SegMask[dg] decides whether segment sg is drawn; dg is always 0-9,
                // which indexes the ten entries.
                if ((SegMask[dg] & (1 << sg)) == 0) continue;
                bool horiz = sg == 0 || sg == 3 || sg == 6;
                // thin and jut are half-extents: a horizontal bar is 0.24s wide and 0.07s tall,
                // and a vertical bar the reverse.
                float thin = (horiz ? 0.12f : 0.035f) * s;
                float jut  = (horiz ? 0.035f : 0.12f) * s;
                // Example with s = 0.6 and back = false: the tens centre is cx + 0.18; back = true
                // puts it at cx - 0.18.
                float xx = cx + (back ? 1f : -1f) * (u + xo[sg]) * s;
                float yy = cy + yo[sg] * s;
                mb.Box(new Vector3(xx - thin, yy - jut, z), new Vector3(xx + thin, yy + jut, z + 0.04f), false, false, true);
            }
        }
    }

    // -- Streaming ------------------------------------------------------------
    static bool Hit(float a0, float a1, float b0, float b1, float c0, float c1, float d0, float d1)
    {
        // Rectangles [a0,a1]x[b0,b1] and [c0,c1]x[d0,d1] overlap on closed intervals, so edges
        // that only touch still count as a hit.
        return !(a1 < c0 || a0 > c1 || b1 < d0 || b0 > d1);
    }

    /// <summary>
    /// Builds level lv's furniture once. The RNG is reseeded from the seed and lv each time, so the
    /// same random draws repeat when a dropped floor is rebuilt.
    /// </summary>
    void CookFurn(int lv)
    {
        if (furn.ContainsKey(lv)) return;
        // Seeded per building and floor.
        var r = new System.Random(B.seed * 31 + lv * 7919 + 17);
        FurnBro fb = new FurnBro();
        fb.Y = lv * fh + (lv == 0 ? 0.01f : 0f);
        fb.Hc = fh - 0.30f;

        // Short-circuit means a draw is consumed only when the building is not a mart and decor is
        // set; otherwise about 92% of floors are furnished.
        bool on = B.mart || (B.decor && r.NextDouble() > 0.08);
        float x0 = -W * 0.5f + T + 0.5f, x1 = W * 0.5f - T - 0.5f;
        float z0 = zf + 0.5f, z1 = D * 0.5f - T - 0.5f;
        float sp = (x1 - x0) * (z1 - z0);
        // Grid of equal cells, each at least 7 m across.
        float cell = Mathf.Max(7f, Mathf.Sqrt(sp / 26f));
        int gx = Mathf.Max(1, Mathf.FloorToInt((x1 - x0) / cell));
        int gz = Mathf.Max(1, Mathf.FloorToInt((z1 - z0) / cell));
        float cellX = (x1 - x0) / gx, cellZ = (z1 - z0) / gz;

        float qx = SkibidiWorld.DOOR_CX;
        float shaftEast = ne > 0 ? shaftCx - PITCH * (ne - 1) : W * 0.5f;
        // Lobby exclusion: from 3.8 west of the westmost lift to the east wall, and from 1 in
        // front of zf to 7 behind zb. With two lifts at shaftCx = 16.4, ex0 = 7.2.
        float ex0 = shaftEast - 3.8f, ex1 = W * 0.5f, ez0 = zf - 1f, ez1 = zb + 7f;

        for (int ix = 0; ix < gx; ix++)
        for (int iz = 0; iz < gz; iz++)
        {
            float cx0 = x0 + ix * cellX, cx1 = cx0 + cellX, cz0 = z0 + iz * cellZ, cz1 = cz0 + cellZ;
            float mx = (cx0 + cx1) * 0.5f, mzz = (cz0 + cz1) * 0.5f;

            // Two downlights per cell, left out where they would hang over
            // the lift shaft.
            for (int s = -1; s <= 1; s += 2)
            {
                // Lamps sit at ±22% of the cell width from the cell centre; a lamp is skipped when
                // its 1.6 x 0.5 footprint overlaps the shaft band.
                float plx = mx + s * cellX * 0.22f;
                if (ne == 0 || !Hit(plx - 0.8f, plx + 0.8f, mzz - 0.25f, mzz + 0.25f,
                    shaftEast - 3f, W * 0.5f, zf - 0.5f, zb + 0.6f))
                    fb.Lamp(plx, mzz, 1.6f, 0.5f);
            }

            // Lamps are placed before this check, so supermarket and bare floors still get
            // lighting.
            if (!on || B.mart)
                continue;

            // The lift lobby and, on the ground floor, the way in from the
            // entrance stay free of furniture.
            if (Hit(cx0, cx1, cz0, cz1, ex0, ex1, ez0, ez1))
                continue;
            // The ground-floor exclusion extends west to qx - 5 = -10.35, covering the entrance at
            // -5.35.
            if (lv == 0 && Hit(cx0, cx1, cz0, cz1, qx - 5f, ex1, ez0, ez1))
                continue;

            int t = tl[lv];
            // The cell is inset by 0.30 on each side before the template fills it.
            TemplatesBro.Fill(t, fb, r, cx0 + 0.30f, cx1 - 0.30f, cz0 + 0.30f, cz1 - 0.30f);
        }

        if (B.mart)
            TemplatesTwoBro.Supermarket(fb, r, x0, x1, z0, z1, qx);
        else
            FloorIdentity(fb, r, lv, x0, x1, z0, z1);

        var go = new GameObject("Furn" + lv);
        go.transform.SetParent(transform, false);
        // Colliders are added and the object is registered in furn even when no mesh results, so
        // the floor is not rebuilt every pass.
        Mesh mesh = MeshBro.Build("Furn" + lv, fb.P);
        if (mesh != null)
        {
            meshes.Add(mesh);
            furnMesh[lv] = mesh;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterials = mats;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        foreach (var bc in fb.Cols)
            SkibidiWorld.AddBox(go, bc.center, bc.size);
        SkibidiWorld.Lay(go);
        furn[lv] = go;
    }

    void FloorIdentity(FurnBro f, System.Random r, int lv,
        float ix0, float ix1, float iz0, float iz1)
    {
        // Each floor gets a wall stripe of its own pattern, its floor number
        // on the back wall and a row of framed pictures.
        int[] SIGN = { 6, 7, 8, 11, 14, 3 };
        // Example with seed = 10, lv = 2: (10 + 4) % 6 = 4, so SIGN[4] = 14. Each floor up steps
        // the index by 5 mod 6, so adjacent floors always differ.
        int sb = (lv * 5 + B.seed % 6) % SIGN.Length;
        float iw0 = -W * 0.5f + T, iw1 = W * 0.5f - T;
        float iz2 = D * 0.5f - T;
        // The side stripes start at the lobby wall when there is a shaft, otherwise at the front
        // face.
        float iz3 = ne > 0 ? zb + 0.4f : zf;
        float sy0 = f.Y + 1.15f, sy1 = f.Y + 1.5f;
        MeshBro sp = f.P[SIGN[sb]];
        sp.Box(new Vector3(iw0 + 0.05f, sy0, iz2 - 0.05f), new Vector3(iw1 - 0.05f, sy1, iz2 - 0.01f),
            true, false, true);
        sp.Box(new Vector3(iw0 + 0.01f, sy0, iz3), new Vector3(iw0 + 0.05f, sy1, iz2 - 0.05f),
            true, false, true);
        sp.Box(new Vector3(iw1 - 0.05f, sy0, iz3), new Vector3(iw1 - 0.01f, sy1, iz2 - 0.05f),
            true, false, true);
        // back = true mirrors the digits so they read correctly from the room side of the back
        // wall.
        Digits(f.P[13], lv + 1, (iw0 + iw1) * 0.5f, f.Y + 2.45f, iz2 - 0.07f, 1.5f, back: true);

        // Framed pictures along the back wall.
        int[] PHOTO = { 6, 7, 8, 11, 14, 4 };
        int cnt = 2 + r.Next(3);                 // 2-4 chips
        // This leaves 3 m clear at each end, and pictures are placed only when the interior is
        // wider than 10. Example: width 38 gives railSpan 32, and cnt = 3 centres pictures at 1/6,
        // 3/6 and 5/6 of it, ±0.4.
        float railSpan = iw1 - iw0 - 6f;
        for (int i = 0; i < cnt && railSpan > 4f; i++)
        {
            float x = iw0 + 3f + railSpan * ((i + 0.5f) / cnt) + (float)(r.NextDouble() - 0.5) * 0.8f;
            float w = 0.8f + (float)r.NextDouble() * 1.2f;
            float h = 0.6f + (float)r.NextDouble() * 0.8f;
            // A skipped picture has already consumed its x, w and h draws, so later pictures still
            // come from the same seeded sequence.
            if (Mathf.Abs(x - (iw0 + iw1) * 0.5f) < 1.6f) continue;  // not over the floor number
            float y = f.Y + 1.9f + (float)r.NextDouble() * 0.5f;
            // The frame is 0.05 larger on every side and sits behind the picture, which spans iz2
            // - 0.06 to iz2 - 0.04.
            f.P[5].Box(
                new Vector3(x - w * 0.5f - 0.05f, y - h * 0.5f - 0.05f, iz2 - 0.04f),
                new Vector3(x + w * 0.5f + 0.05f, y + h * 0.5f + 0.05f, iz2 - 0.005f),
                true, false, true);   // frame
            f.P[PHOTO[r.Next(PHOTO.Length)]].Box(
                new Vector3(x - w * 0.5f, y - h * 0.5f, iz2 - 0.06f),
                new Vector3(x + w * 0.5f, y + h * 0.5f, iz2 - 0.04f),
                true, false, true);
        }
    }

    /// <summary>
    /// Removes both entries for lv even if the GameObject is already gone; the mesh is also taken
    /// out of meshes so OnDestroy does not destroy it a second time.
    /// </summary>
    void DropFurn(int lv)
    {
        GameObject go;
        if (furn.TryGetValue(lv, out go) && go != null)
            Destroy(go);
        furn.Remove(lv);
        Mesh m;
        if (furnMesh.TryGetValue(lv, out m))
        {
            // The mesh is not destroyed together with its GameObject.
            if (m != null) Destroy(m);
            meshes.Remove(m);
            furnMesh.Remove(lv);
        }
    }

    void Need(int c)
    {
        // Example with c = 1, n = 5: levels -2..4 are clipped to 0..4.
        for (int lv = c - 3; lv <= c + 3; lv++)
            if (lv >= 0 && lv < n) need.Add(lv);
    }

    void Update()
    {
        // Unscaled time keeps streaming going when Time.timeScale is 0.
        tick -= Time.unscaledDeltaTime;
        if (tick > 0f) return;
        tick = 0.2f;
        need.Clear();
        // The ground floor is always needed, matching the CookFurn(0) call in Init.
        Need(0);
        for (int i = 0; i < elevs.Count; i++)
            if (elevs[i] != null) Need(elevs[i].CurLevel);
        for (int i = 0; i < UnitsBro.Pos.Count; i++)
        {
            Vector3 q = transform.InverseTransformPoint(UnitsBro.Pos[i]);
            // Only units within 3 m of the footprint and between 3 below the base and 5 above the
            // roof count.
            if (Mathf.Abs(q.x) > W * 0.5f + 3f || Mathf.Abs(q.z) > D * 0.5f + 3f || q.y < -3f || q.y > H + 5f)
                continue;
            // Example with fh = 4: q.y = 3.7 gives floor(4.1 / 4) = 1, so a unit up to 0.4 below a
            // floor already counts as on it.
            Need(Mathf.Clamp(Mathf.FloorToInt((q.y + 0.4f) / fh), 0, n - 1));
        }
        // Keys are copied first because removing from furn while enumerating it throws
        // InvalidOperationException.
        List<int> drop = null;
        foreach (int lv in furn.Keys)
            if (!need.Contains(lv))
            { if (drop == null) drop = new List<int>(); drop.Add(lv); }
        if (drop != null)
            for (int i = 0; i < drop.Count; i++) DropFurn(drop[i]);

        // At most three floors are built per pass; a full 7-floor window therefore fills over
        // three passes, about 0.4 s after the first.
        int built = 0;
        foreach (int lv in need)
        {
            if (furn.ContainsKey(lv)) continue;
            CookFurn(lv);
            if (++built >= 3) break;
        }
    }

    /// <summary>
    /// meshes holds the structure mesh, the cabin meshes and the furniture meshes still live, none
    /// of which Unity frees with their GameObjects.
    /// </summary>
    void OnDestroy()
    {
        for (int i = 0; i < meshes.Count; i++)
            if (meshes[i] != null) Destroy(meshes[i]);
        meshes.Clear();
    }
}
