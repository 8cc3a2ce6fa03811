/*
 * Builds a procedural snow scene as child objects of this component and then keeps the sky and
 * snowfall placed around the camera each frame. Init runs everything in a fixed order from one
 * seeded random stream. Each builder fills SnowGeo batches that Part turns into one mesh per
 * material group, and adds plain colliders where players can touch. In the Everest mode a flat
 * snowfield and a large forest replace the valley, and only stream polylines count as ice. Every
 * mesh and unlit material is recorded so OnDestroy can free it, and the directional lights get
 * their rotations back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

// A snowy valley at sunset: a gradient sky dome, rocky mountains with snowy caps, a pine forest, frozen boulders,
// drifts and logs, a frozen pond in the middle, and snowfall carried in a box around the camera.
// One mesh per material group.
public class SnowValleyBro : MonoBehaviour
{
    /// <summary>
    /// Every height in the scene is built relative to this value, so it has to be assigned before
    /// Init or the whole layout sits at zero.
    /// </summary>
    public float GroundY;                        // set with the ground height before Init

    public const float ICE_X = 170f;             // half-axes of the ice ellipse
    public const float ICE_Z = 125f;

    /// <summary>
    /// Radius out to which Hill returns zero; the snow rises only beyond it.
    /// </summary>
    private const float FLAT = 430f;
    /// <summary>
    /// Flake count; the flake mesh holds four vertices and six indices per flake.
    /// </summary>
    private const int FLAKES = 700;
    /// <summary>
    /// Edge length of the cube the flakes wrap inside, in world units.
    /// </summary>
    private const float BOX = 70f;

    /// <summary>
    /// Chooses the Himalaya layout over the valley; read only inside Init, so it must be set
    /// before.
    /// </summary>
    public bool Everest;

    private System.Random rng;
    private readonly List<Mesh> meshes = new List<Mesh>();
    private readonly List<Material> mats = new List<Material>();
    private readonly List<Light> suns = new List<Light>();
    private readonly List<Quaternion> sunRot = new List<Quaternion>();

    private Transform sky;
    private Mesh flakes;
    private Vector3[] flakePos, flakeVerts;

    private Material mSnow, mIce, mRock, mStone, mNeedle, mTrunk, mGrass, mFrost;

    /// <summary>
    /// Uniform float in [a, b) drawn from the shared rng, so every call shifts all later draws.
    /// </summary>
    private float R(float a, float b) { return a + (float)rng.NextDouble() * (b - a); }

    public void Init()
    {
        // A fixed seed gives the same layout on every run, but only while the builders draw in
        // this order; adding or moving an R call changes every piece placed after it.
        rng = new System.Random(5150);

        // Must come first because Part and the builders read the material fields it fills.
        Materials();
        // Himalaya replaces the valley builders completely, yet both modes still get the sky and
        // the snowfall.
        if (Everest) Himalaya(); else
        {
        Colliders();
        Ground();
        Mountains();
        Forest();
        Rocks();
        Details();
        }
        Sky();
        Snowfall();

        // turn every directional light to a low evening angle; restored on destroy
        foreach (Light l in FindObjectsOfType<Light>())
        if (l != null && l.type == LightType.Directional) { suns.Add(l); sunRot.Add(l.transform.rotation); l.transform.rotation = Quaternion.Euler(22f, -35f, 0f); }

        // The slider gets the same ground height; in the valley mode OnIce is left as IceSlideBro
        // sets it.
        IceSlideBro slider = gameObject.AddComponent<IceSlideBro>();
        slider.GroundY = GroundY;
        if (Everest) slider.OnIce = OnStream;     // in this mode only the streams count as ice
        SkibidiWorld.Lay(gameObject);
    }

    // --- materials ---------------------------------------------------------------------------------

    private void Materials()
    {
        Texture2D nSmooth = MatsGoBrr.Noise(64, 0.07f);                     // drifted snow: low contrast
        Texture2D nGrain = MatsGoBrr.Noise(32, 0.35f);

        // ice texture: frosted perlin base with bright wandering cracks
        Color[] px = new Color[256 * 256];
        // Frosted base: brightness stays between 0.78 and 1.0, so the ice never reads as clear
        // glass.
        for (int y = 0; y < 256; y++)
        for (int x = 0; x < 256; x++)
        {
            float v = 0.78f + 0.22f * Mathf.PerlinNoise(x * 0.03f, y * 0.03f);   // frosted ice, not glass
            px[y * 256 + x] = new Color(v, v, v, 1f);
        }
        System.Random rc = new System.Random(9);
        // Twenty-six random walks of ninety one-pixel steps each, turning at most 0.25 rad per
        // step, which draws wandering crack lines.
        for (int c = 0; c < 26; c++)
        {
            float cx = rc.Next(256), cy = rc.Next(256), ang = (float)rc.NextDouble() * 6.28f;
            for (int s = 0; s < 90; s++)
            {
                ang += ((float)rc.NextDouble() - 0.5f) * 0.5f;
                cx += Mathf.Cos(ang); cy += Mathf.Sin(ang);
                // The double modulo wraps negative coordinates as well, so a crack leaving one
                // edge comes back on the other; for example, cx = -3 gives -3 % 256 = -3, then
                // +256 = 253.
                int xi = ((int)cx % 256 + 256) % 256, yi = ((int)cy % 256 + 256) % 256;
                px[yi * 256 + xi] = new Color(1.25f, 1.25f, 1.3f, 1f);  // cracks glint brighter than the base
            }
        }
        // The lambda reads the finished pixel array, so the cracks have to be drawn before this
        // call.
        Texture2D nIce = MatsGoBrr.Tex(256, 256, (x, y) => px[y * 256 + x]);

        mSnow = MatsGoBrr.Make(new Color(0.91f, 0.90f, 0.98f), 0f, 0.12f, nSmooth);            // bluish white snow
        mIce = MatsGoBrr.Make(new Color(0.40f, 0.34f, 0.60f), 0.3f, 0.92f, nIce);             // indigo glossy ice
        mRock = MatsGoBrr.Make(new Color(0.74f, 0.40f, 0.43f), 0f, 0.05f, nGrain);            // rusty cliff faces
        mStone = MatsGoBrr.Make(new Color(0.45f, 0.27f, 0.30f), 0f, 0.25f, nGrain);           // darker boulder rock
        mNeedle = MatsGoBrr.Make(new Color(0.16f, 0.20f, 0.30f), 0f, 0.05f);                  // dark pines
        mTrunk = MatsGoBrr.Make(new Color(0.22f, 0.15f, 0.16f), 0f, 0.05f);                   // bark
        mGrass = MatsGoBrr.Make(new Color(0.52f, 0.34f, 0.24f), 0f, 0.05f);                     // dead grass
        mFrost = MatsGoBrr.Make(new Color(0.80f, 0.76f, 0.95f), 0f, 0.30f);                   // frost on boughs and shoots
        // The emission colour is set only when the shader exposes the property, so the tint is
        // skipped on shaders without it.
        if (mRock.HasProperty("_EmissionColor"))
        {
            mRock.EnableKeyword("_EMISSION");
            mRock.SetColor("_EmissionColor", new Color(0.16f, 0.05f, 0.08f));      // faint warm glow on the cliffs
        }
    }

    // one mesh out as a child object with its own material
    private GameObject Part(string name, SnowGeo g, Material mat, bool shadows)
    {
        // When ToMesh gives null, no child object is made and null is returned; callers ignore the
        // result.
        Mesh m = g.ToMesh();
        if (m == null) return null;
        // Recorded so OnDestroy destroys the mesh; the child objects go away with this object.
        meshes.Add(m);
        GameObject go = new GameObject(name);
        go.transform.SetParent(transform, false);
        go.AddComponent<MeshFilter>().sharedMesh = m;
        MeshRenderer r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = mat;
        if (!shadows) r.shadowCastingMode = ShadowCastingMode.Off;
        return go;
    }

    /// <summary>
    /// Empty child under this transform, used to carry colliders and renderers.
    /// </summary>
    private GameObject Child(string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(transform, false);
        return go;
    }

    // --- terrain & mountains -----------------------------------------------------------------------

    // point on the ice ellipse (ICE_X along X, ICE_Z along Z) at the given angle, scaled outward by scale
    private Vector3 Edge(float ang, float scale)
    {
        // Scale 1 lies on the pond rim; for example, ang = 0 and scale 1 give (170, GroundY, 0),
        // and scale 1.5 gives (255, GroundY, 0).
        return new Vector3(Mathf.Cos(ang) * ICE_X * scale, GroundY, Mathf.Sin(ang) * ICE_Z * scale);
    }

    private void Colliders()
    {
        // snow floor everywhere
        BoxCollider floor = Child("SnowFloorCol").AddComponent<BoxCollider>();
        // The box top sits at GroundY, and the 4000-unit square covers the whole valley.
        floor.center = new Vector3(0, GroundY - 1f, 0);
        floor.size = new Vector3(4000, 2, 4000);

        // the pond: a convex 40-segment slab matching the ice ellipse, nearly frictionless
        Vector3[] hull = new Vector3[80];
        List<int> tri = new List<int>();
        // Vertices 0..39 make the top rim 0.02 above the ground and 40..79 the same rim 0.5 below,
        // so the slab is half a unit thick.
        for (int i = 0; i < 40; i++)
        {
            Vector3 e = Edge(i * Mathf.PI * 2f / 40, 1f);
            hull[i] = e + Vector3.up * 0.02f;
            hull[i + 40] = e + Vector3.down * 0.5f;
        }
        for (int i = 0; i < 40; i++)
        {
            // Wraps 39 back to 0 so the side wall closes.
            int j = (i + 1) % 40;
            tri.Add(i); tri.Add(j); tri.Add(j + 40);
            tri.Add(i); tri.Add(j + 40); tri.Add(i + 40);
            // Two fans from vertices 0 and 40 cap the top and bottom; i from 1 to 38 gives the 38
            // triangles a 40-gon needs.
            if (i > 0 && i < 39) { tri.Add(0); tri.Add(j); tri.Add(i); tri.Add(40); tri.Add(i + 40); tri.Add(j + 40); }
        }
        Mesh m = new Mesh();
        m.vertices = hull;
        m.triangles = tri.ToArray();
        meshes.Add(m);

        MeshCollider mc = Child("IceCol").AddComponent<MeshCollider>();
        mc.sharedMesh = m;
        mc.convex = true;
        PhysicMaterial pm = new PhysicMaterial("IceSlick");
        pm.dynamicFriction = 0.01f;
        pm.staticFriction = 0.01f;
        // Minimum combine means the 0.01 friction wins against any material that touches the ice.
        pm.frictionCombine = PhysicMaterialCombine.Minimum;
        mc.sharedMaterial = pm;
    }

    private float Hill(float x, float z)
    {
        float d = Mathf.Sqrt(x * x + z * z);
        // InverseLerp clamps, so d = 430 gives 0, d = 680 and beyond give 1, and d = 555 gives
        // 0.5.
        float f = Mathf.InverseLerp(FLAT, 680f, d);                    // flat out to FLAT, then rising
        // Full height ranges from 12 to 67 depending on the Perlin value; the +20 offset moves the
        // sample away from the noise origin.
        return f * (12f + 55f * Mathf.PerlinNoise(x * 0.006f + 20f, z * 0.006f + 20f));
    }

    private void Ground()
    {
        // Ring fractions between the pond rim (0) and the 1500-unit circle (1), packed close near
        // the shore where the ground is seen up close.
        float[] t = { 0f, 0.02f, 0.06f, 0.12f, 0.20f, 0.28f, 0.34f, 0.40f, 0.47f, 0.55f, 0.66f, 0.80f, 1f };
        SnowGeo snow = new SnowGeo();
        SnowGeo ice = new SnowGeo();
        ice.UvMeters = 45f;                         // crack texture spread wide over the pond

        // P blends each ray from the ice ellipse out to a circle, then lifts the point with Hill;
        // s = 96 gives the same angle as s = 0, so the ring closes with no gap.
        Func<int, float, Vector3> P = (s, k) =>
        {
            float a = s * Mathf.PI * 2f / 96f;
            Vector3 p = Vector3.Lerp(Edge(a, 1f), new Vector3(Mathf.Cos(a) * 1500f, GroundY, Mathf.Sin(a) * 1500f), k);
            p.y = GroundY + Hill(p.x, p.z);
            return p;
        };

        for (int s = 0; s < 96; s++)
        {
            for (int i = 0; i < t.Length - 1; i++)
            {
                // a and b sit on the inner ring and c and d on the outer one, so each pair of
                // triangles fills one cell between two rays.
                Vector3 a = P(s, t[i]), b = P(s + 1, t[i]), c = P(s + 1, t[i + 1]), d = P(s, t[i + 1]);
                snow.Tri(a, b, c, Vector3.up);
                snow.Tri(a, c, d, Vector3.up);
            }
            float ang0 = s * Mathf.PI * 2f / 96f, ang1 = (s + 1) * Mathf.PI * 2f / 96f;
            Vector3 up = Vector3.up * 0.03f;     // a hair higher than the flats so they don't z-fight
            // The pond is a fan of 96 triangles from the centre to the rim, using the same angles
            // as the snow rings so the edges meet.
            ice.Tri(new Vector3(0, GroundY, 0) + up, Edge(ang0, 1f) + up, Edge(ang1, 1f) + up, Vector3.up);
        }

        Part("SnowGround", snow, mSnow, false);
        Part("IcePond", ice, mIce, false);
    }

    // a faceted peak: rings of 30 vertices up to an apex. Every vertex is displaced per ray so no two outline
    // profiles align, and each face is split between rock and snow by its own slope.
    //   levels: pairs (height 0..1, radius scale) from the base ring (index 0) to just under the top.
    private void Mountain(SnowGeo rock, SnowGeo snow, float cx, float cz, float radius, float height,
                          float[] levels, float rough, int seed)
    {
        // 30 rays per ring; the tall profile gives 8 rings and squat gives 6.
        int n = 30, L = levels.Length / 2;
        Vector3[,] ring = new Vector3[L, n];
        for (int lv = 0; lv < L; lv++)
        for (int i = 0; i < n; i++)
        {
            float a = i * Mathf.PI * 2f / n;
            // per-ray terms so no two radial lines agree
            float h = 1f + rough * (MatsGoBrr.Hash(seed + i, 3) - 0.5f);
            float v = 1f + rough * 0.5f * (MatsGoBrr.Hash(seed + i, lv + 11) - 0.5f);
            float r = radius * levels[lv * 2 + 1] * h * v;
            // The base ring keeps its exact height so the foot stays even; higher rings get a
            // jitter of their own.
            float y = height * levels[lv * 2] * (lv == 0 ? 1f : 1f + rough * 0.25f * (MatsGoBrr.Hash(i + 5, seed + lv) - 0.5f));
            // The -5 offset sinks the base ring under the snow so no seam shows at the foot.
            ring[lv, i] = new Vector3(cx + Mathf.Cos(a) * r, GroundY - 5f + y, cz + Mathf.Sin(a) * r);
        }
        // The apex sits 4% above the nominal height.
        Vector3 apex = new Vector3(cx, GroundY + height * 1.04f, cz);
        for (int lv = 0; lv < L; lv++)
        for (int i = 0; i < n; i++)
        {
            int j = (i + 1) % n;
            // The top ring closes with single triangles to the apex; lower rings join the next
            // ring with two triangles for each cell.
            if (lv == L - 1)
            {
                Face(rock, snow, ring[lv, i], ring[lv, j], apex, cx, cz, seed + i);
            }
            else
            {
                Face(rock, snow, ring[lv, i], ring[lv, j], ring[lv + 1, j], cx, cz, seed + i * 3 + lv);
                Face(rock, snow, ring[lv, i], ring[lv + 1, j], ring[lv + 1, i], cx, cz, seed + i * 5 + lv);
            }
        }
    }

    // smooth normal points radially away from the axis and up; split between rock and snow per the actual slope
    private void Face(SnowGeo rock, SnowGeo snow, Vector3 a, Vector3 b, Vector3 c, float cx, float cz, int seed)
    {
        Vector3 cen = (a + b + c) / 3f;
        Vector3 rad = new Vector3(cen.x - cx, 0, cen.z - cz).normalized + Vector3.up;
        // The absolute y of the unit face normal: near 1 on flat faces and near 0 on walls.
        float slope = Mathf.Abs(Vector3.Cross(b - a, c - a).normalized.y);
        (slope > 0.5f + 0.2f * MatsGoBrr.Hash(seed, 41) ? snow : rock).Tri(a, b, c, rad);
    }

    private void Mountains()
    {
        SnowGeo rock = new SnowGeo(), snow = new SnowGeo();
        rock.UvMeters = 40f;                       // boulder texture on the faces

        // profiles: base flares out, then narrows toward the top
        float[] tall = { 0, 1.5f, .10f, 1.12f, .22f, .90f, .45f, .82f, .68f, .78f, .86f, .72f, .95f, .60f, 1, .36f };
        // A shorter profile with six levels that narrows faster toward the top.
        float[] squat = { 0, 1.35f, .18f, .98f, .35f, .74f, .52f, .55f, .70f, .36f, .85f, .20f };

        Mountain(rock, snow, -390, 640, 185, 360, tall, 0.3f, 100);     // the tallest peak
        Mountain(rock, snow, -560, 520, 130, 210, tall, 0.35f, 200);
        Mountain(rock, snow, 430, 610, 170, 300, squat, 0.45f, 300);
        Mountain(rock, snow, 300, 700, 120, 250, tall, 0.5f, 400);
        Mountain(rock, snow, 570, 520, 150, 240, squat, 0.5f, 500);

        // A ring of 26 peaks 850 to 1100 units out, evenly spaced with small angle jitter, closing
        // in the valley.
        for (int i = 0; i < 26; i++)
        {
            float a = i * Mathf.PI * 2f / 26f + R(-0.08f, 0.08f);
            float d = R(850, 1100);
            float x = Mathf.Cos(a) * d, z = Mathf.Sin(a) * d;
            // Peaks that fall in the +Z strip within 280 of the X centre are kept lower.
            float h = (z > 0 && Mathf.Abs(x) < 280) ? R(95, 160) : R(160, 300);   // lower peaks in the middle of the +Z side
            // Each peak seeds its hash 37 apart, so no two share a profile.
            Mountain(rock, snow, x, z, R(140, 210), h, squat, 0.45f, 600 + i * 37);
        }

        Part("Cliffs", rock, mRock, true);
        Part("CliffSnow", snow, mSnow, true);
    }

    // --- forest ------------------------------------------------------------------------------------

    // faceted evergreen: trunk + four tapering needle cones, each carrying a smaller snow cone on top
    private void Tree(SnowGeo needle, SnowGeo snow, SnowGeo trunk, Vector3 b, float h)
    {
        // The base width is 20 to 27% of the height; sp sets a random spin so the faceting changes
        // from tree to tree.
        float w = h * R(0.20f, 0.27f);
        float sp = R(0f, 6.28f);
        trunk.Cone(b, h * 0.04f, h * 0.55f, 5, sp);
        for (int k = 0; k < 4; k++)
        {
            // f runs 0, 0.25, 0.5, 0.75: the tiers narrow to 46% of w, and for h = 20 their bases
            // sit at 3.2, 7.1, 11 and 14.9.
            float f = k / 4f;
            float ww = w * (1f - f * 0.72f), hh = h * 0.34f * (1f - f * 0.2f);
            Vector3 at = b + Vector3.up * (h * (0.16f + f * 0.78f));
            needle.Cone(at, ww, hh, 8, sp + k);
            // Each snow cone sits one third of the way up its tier and is 76% as wide, so needles
            // show below its rim.
            snow.Cone(at + Vector3.up * (hh * 0.34f), ww * 0.76f, hh * 0.72f, 8, sp + k);
        }
    }

    private void Forest()
    {
        const int bands = 8;                         // angular bands so each part of the forest is its own mesh
        SnowGeo[] nd = new SnowGeo[bands], sn = new SnowGeo[bands], wd = new SnowGeo[bands];
        for (int i = 0; i < bands; i++) { nd[i] = new SnowGeo(); sn[i] = new SnowGeo(); wd[i] = new SnowGeo(); }

        int placed = 0, tries = 0;
        // At most 1100 trees; the 6000-try limit stops the loop when the filters below reject most
        // of the samples.
        while (placed < 1100 && tries < 6000)
        {
            tries++;
            float ang = R(0f, Mathf.PI * 2f), rad = R(150f, 640f);
            float x = Mathf.Cos(ang) * rad, z = Mathf.Sin(ang) * rad;
            // A value under 1.9 is inside the ice ellipse grown
            // by about 1.38, which keeps trees off the ice and the near shore.
            if ((x * x) / (ICE_X * ICE_X) + (z * z) / (ICE_Z * ICE_Z) < 1.9f) continue;     // keep off the ice and its shore
            if (Mathf.Abs(z) < 140 && Mathf.Abs(x) < 290) continue;                     // keep the sides of the pond open
            if (Mathf.PerlinNoise(x * 0.012f + 3, z * 0.012f + 7) < 0.36f) continue;    // clearings
            // Turns the angle into a band from 0 to 7; Min keeps an angle of exactly 2π from
            // making index 8.
            int band = Mathf.Min(bands - 1, (int)(ang / (Mathf.PI * 2f) * bands));

            // The base sits 0.3 below the hill surface so the trunk does not float on slopes.
            Vector3 at = new Vector3(x, GroundY + Hill(x, z) - 0.3f, z);
            float h = R(9f, 24f);
            Tree(nd[band], sn[band], wd[band], at, h);
            placed++;

            if (rad < 330f)                              // trees near the ice are solid
            {
                CapsuleCollider cc = Child("TreeCol").AddComponent<CapsuleCollider>();
                cc.center = at + Vector3.up * 3f;
                // The capsule is 7 tall with its centre 3 above the base, so it covers the trunk
                // with a radius of 5% of the tree height.
                cc.radius = h * 0.05f;
                cc.height = 7f;
            }
        }

        for (int i = 0; i < bands; i++)
        {
            // Each band gets three parts named by its index, so 24 tree meshes in all.
            Part("Pines" + i, nd[i], mNeedle, true);
            Part("PineSnow" + i, sn[i], mFrost, true);
            Part("PineTrunk" + i, wd[i], mTrunk, false);
        }
    }

    // --- rocks, drifts, props ----------------------------------------------------------------------

    // frozen boulder: a flat-shaded lump of rock with a snow cap fused right on top of it
    private void Rock(SnowGeo stone, SnowGeo cap, Vector3 at, float r, bool solid)
    {
        // A flattened ellipsoid: height is 55 to 80% of the radius and the footprint 90 to 130%.
        Vector3 s = new Vector3(r * R(0.9f, 1.3f), r * R(0.55f, 0.8f), r * R(0.9f, 1.3f));
        int seed = rng.Next(10000);
        stone.Lump(at + Vector3.up * (s.y * 0.25f), s, -0.6f, seed);
        // The cap reuses the boulder's seed plus one and sits higher and 2% wider, so it lies on
        // the stone's top.
        cap.Lump(at + Vector3.up * (s.y * 0.7f),
                 new Vector3(s.x * 1.02f, s.y * 0.85f, s.z * 1.02f), 0f, seed + 1);
        if (!solid) return;
        SphereCollider sc = Child("RockCol").AddComponent<SphereCollider>();
        // The sphere sits at the base point with 90% of the radius, so its lower half is under the
        // floor.
        sc.center = at;
        sc.radius = r * 0.9f;
    }

    private void Rocks()
    {
        SnowGeo stone = new SnowGeo(), cap = new SnowGeo();
        stone.UvMeters = 4f;

        // boulders strewn around the shore of the ice
        for (int i = 0; i < 150; i++)
        {
            float ang = R(0f, Mathf.PI * 2f);
            // 0.9 to 1.13 of the rim, so the boulders line both sides of the ice edge.
            float rad = R(0.9f, 1.13f);
            Rock(stone, cap, Edge(ang, rad), R(0.7f, 3.2f), true);
        }
        // a few clusters of bigger boulders out on the ice
        for (int i = 0; i < 9; i++)
        {
            // Angles step 0.7 rad across nine clusters (about 6.3 rad), spreading them around the
            // whole pond at 55 to 75% of the rim.
            Vector3 c = Edge(i * 0.7f + R(0f, 0.4f), R(0.55f, 0.75f));
            for (int k = 0; k < 3; k++) Rock(stone, cap, c + new Vector3(R(-5, 5), 0, R(-5, 5)), R(0.9f, 2.6f), true);
        }

        Part("Boulders", stone, mStone, true);
        Part("BoulderSnow", cap, mSnow, true);
    }

    // drifts, frosted shoots and nine snow-topped fallen logs around the pond
    private void Details()
    {
        SnowGeo drift = new SnowGeo(), grass = new SnowGeo();
        SnowGeo logs = new SnowGeo(), logtop = new SnowGeo();

        for (int i = 0; i < 260; i++)                          // drifts around the pond
        {
            float ang = R(0f, Mathf.PI * 2f);
            // From just outside the rim out to 2.4 times its size; each drift's lump is seeded by
            // its index.
            Vector3 at = Edge(ang, R(1.06f, 2.4f));
            drift.Lump(at, new Vector3(R(1.5f, 6f), R(0.25f, 0.9f), R(1.5f, 6f)), 0f, i);
        }

        for (int i = 0; i < 220; i++)                          // frost-tipped shoots in clumps near the shore
        {
            Vector3 c = Edge(R(0f, Mathf.PI * 2f), R(1.08f, 1.5f));
            // Seven thin four-sided cones per clump, each within one unit of the clump centre.
            for (int k = 0; k < 7; k++) grass.Cone(c + new Vector3(R(-1, 1), 0, R(-1, 1)),
                                                   R(0.08f, 0.2f), R(0.9f, 2.4f), 4, R(0f, 6f));
        }

        for (int i = 0; i < 9; i++)                            // fallen logs
        {
            Vector3 c = Edge(R(0f, Mathf.PI * 2f), R(1.15f, 1.6f));
            Quaternion rot = Quaternion.Euler(R(-5, 5), R(0f, 360f), 0);
            float len = R(6f, 13f);
            logs.Box(c + Vector3.up * 0.4f, new Vector3(0.8f, 0.8f, len), rot);      // the log
            // The snow box uses the log's rotation, sits 0.5 higher and is 92% as long, so it
            // rides the log's top.
            logtop.Box(c + Vector3.up * 0.9f, new Vector3(0.7f, 0.25f, len * 0.92f), rot);  // snow lying along its top
        }

        Part("Drifts", drift, mSnow, false);
        Part("Bushes", grass, mFrost, false);
        Part("Logs", logs, mTrunk, true);
        Part("LogSnow", logtop, mSnow, false);
    }

    // --- sky & snowfall ----------------------------------------------------------------------------

    private Material Unlit(Texture tex, int queue)
    {
        // Returns null when the shader is missing, and Sky and Snowfall then skip themselves;
        // materials made here are recorded so OnDestroy frees them.
        Shader shader = Shader.Find("Sprites/Default");
        if (shader == null) return null;
        Material m = new Material(shader);
        m.renderQueue = queue;
        if (tex != null) m.mainTexture = tex;
        mats.Add(m);
        return m;
    }

    private static Color SkyColor(Vector3 d)
    {
        Color warm = new Color(1f, 0.72f, 0.74f);
        Color peach = new Color(0.82f, 0.66f, 0.92f);
        Color lilac = new Color(0.58f, 0.56f, 0.9f);
        Color dusk = new Color(0.32f, 0.34f, 0.68f);

        // Directions below the horizon use the horizon colour; for example, h = 0.26 is (0.26 -
        // 0.12) / 0.28 = 0.5 of the way from peach to lilac.
        float h = Mathf.Max(0f, d.y);
        Color c = h < 0.12f ? Color.Lerp(warm, peach, h / 0.12f)
                : h < 0.40f ? Color.Lerp(peach, lilac, (h - 0.12f) / 0.28f)
                : Color.Lerp(lilac, dusk, (h - 0.40f) / 0.60f);

        // A glow toward a fixed sun direction just above the horizon; the power of 6 tightens it,
        // so a dot of 0.9 gives about 0.53 and a blend of about 0.45.
        float sun = Mathf.Pow(Mathf.Clamp01(Vector3.Dot(d, new Vector3(0.57f, 0.08f, -0.82f).normalized)), 6f);
        c = Color.Lerp(c, new Color(1f, 0.66f, 0.46f), sun * 0.85f);

        // thin pink cloud wisps in a band just above the horizon
        float noise = (Mathf.PerlinNoise(d.x * 3f + 10f, d.y * 17f) +
                       Mathf.PerlinNoise(d.z * 3f + 30f, d.y * 13f + 5f)) * 0.5f;
        // Rises from 0.02 to 0.10 in height and falls off again from 0.30 to 0.55, so the wisps
        // stay in a low band.
        float band = Mathf.InverseLerp(0.02f, 0.10f, d.y) * (1f - Mathf.InverseLerp(0.30f, 0.55f, d.y));
        c = Color.Lerp(c, new Color(1f, 0.74f, 0.86f), Mathf.InverseLerp(0.48f, 0.72f, noise) * band);

        c.a = 1f;
        return c;
    }

    private void Sky()
    {
        Material mat = Unlit(null, 2900);        // behind every opaque renderer in the scene
        if (mat == null) return;

        // lat/long dome, vertex-colored; viewer sits inside it
        const int rows = 48, cols = 64;
        Vector3[] v = new Vector3[(rows + 1) * (cols + 1)];
        Color[] c = new Color[v.Length];
        List<int> t = new List<int>();
        for (int r = 0; r <= rows; r++)
        {
            // Rows start 0.35 rad below the horizon, so the floor edge never shows a gap.
            float lat = Mathf.Lerp(-0.35f, Mathf.PI * 0.5f, r / (float)rows);     // a little dome bleeds under the floor
            for (int i = 0; i <= cols; i++)
            {
                float lon = i * Mathf.PI * 2f / cols;
                Vector3 d = new Vector3(Mathf.Cos(lat) * Mathf.Cos(lon), Mathf.Sin(lat), Mathf.Cos(lat) * Mathf.Sin(lon));
                int k = r * (cols + 1) + i;
                // The vertices lie on a 4000-unit sphere; LateUpdate moves the dome onto the
                // camera.
                v[k] = d * 4000f;
                c[k] = SkyColor(d);
                // The last row and the last column only close the grid; the column at i = cols
                // repeats longitude 0 so the seam gets its own vertices.
                if (r == rows || i == cols) continue;
                int a = k, b = k + cols + 1;                     // corners around this quad
                t.Add(a); t.Add(b); t.Add(b + 1);
                t.Add(a); t.Add(b + 1); t.Add(a + 1);
            }
        }

        Mesh m = new Mesh();
        m.vertices = v;
        m.colors = c;
        m.triangles = t.ToArray();
        m.RecalculateBounds();
        meshes.Add(m);

        GameObject go = Child("DawnSky");
        go.AddComponent<MeshFilter>().sharedMesh = m;
        MeshRenderer ren = go.AddComponent<MeshRenderer>();
        ren.sharedMaterial = mat;
        ren.shadowCastingMode = ShadowCastingMode.Off;
        ren.receiveShadows = false;
        sky = go.transform;
    }

    private void Snowfall()
    {
        // one texture: a soft round flake on transparent; unlit, drawn after the sky
        Texture2D flake = MatsGoBrr.Tex(16, 16, (x, y) =>
        {
            // dd is 0 at the texel centre and 1 at the edge; alpha is 1.3 - 1.3·dd clamped, so the
            // inner quarter is fully opaque and the rim fades out.
            float dd = new Vector2(x - 7.5f, y - 7.5f).magnitude / 7.5f;
            return new Color(1f, 1f, 1f, Mathf.Clamp01(1.3f - dd * 1.3f));
        });
        flake.wrapMode = TextureWrapMode.Clamp;
        // Queue 3100 draws the flakes after the sky dome's 2900.
        Material mat = Unlit(flake, 3100);
        if (mat == null) return;

        flakePos = new Vector3[FLAKES];
        // The vertices stay at zero until the first LateUpdate writes them.
        flakeVerts = new Vector3[FLAKES * 4];
        Vector2[] uv = new Vector2[FLAKES * 4];
        Color[] cols = new Color[FLAKES * 4];
        int[] tri = new int[FLAKES * 6];
        for (int i = 0; i < FLAKES; i++)
        {
            // Positions are free-running offsets in [0, BOX); LateUpdate maps them into the box
            // around the camera.
            flakePos[i] = new Vector3(R(0, BOX), R(0, BOX), R(0, BOX));
            int v = i * 4;
            uv[v] = new Vector2(0, 0); uv[v + 1] = new Vector2(0, 1); uv[v + 2] = new Vector2(1, 1); uv[v + 3] = new Vector2(1, 0);
            for (int k = 0; k < 4; k++) cols[v + k] = new Color(1f, 0.96f, 1f, 0.85f);
            int t = i * 6;
            tri[t] = v; tri[t + 1] = v + 1; tri[t + 2] = v + 2; tri[t + 3] = v; tri[t + 4] = v + 2; tri[t + 5] = v + 3;
        }

        flakes = new Mesh();
        // Marked dynamic because LateUpdate rewrites the vertices every frame.
        flakes.MarkDynamic();
        flakes.vertices = flakeVerts;
        flakes.uv = uv;
        flakes.colors = cols;
        flakes.triangles = tri;
        meshes.Add(flakes);

        GameObject go = Child("Snowfall");
        go.AddComponent<MeshFilter>().sharedMesh = flakes;
        MeshRenderer r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = mat;
        r.shadowCastingMode = ShadowCastingMode.Off;
    }

    private static float Wrap(float v, float center)
    {
        // Folds v into [center - 35, center + 35); for example, v = 10 and center = 100 give
        // Repeat(-55, 70) = 15, so the result is 80.
        return center - BOX * 0.5f + Mathf.Repeat(v - center + BOX * 0.5f, BOX);
    }

    private void LateUpdate()
    {
        Transform cam = DuctTapeBro.MainCamTransform();
        if (cam == null) return;

        // sky stays centered on the camera so it always reads as infinitely far
        if (sky != null) sky.position = cam.position;
        // In the Everest mode the snowfall is built too; flakes is null only when Unlit failed.
        if (flakes == null) return;

        float dt = Time.deltaTime, now = Time.time;
        // flakes live in a box centered ahead of the camera, so the snowfall is always in frame
        Vector3 center = cam.position + cam.forward * 31.5f;
        // Quads are 0.18 across, built on the camera axes so they always face the viewer.
        Vector3 right = cam.right * 0.09f, up = cam.up * 0.09f;

        for (int i = 0; i < FLAKES; i++)
        {
            Vector3 p = flakePos[i];
            p.x += Mathf.Sin(now * 0.7f + i) * 0.6f * dt;        // slow drift
            // i % 5 gives five fall speeds: 1.4, 1.6, 1.8, 2.0 and 2.2 units per second.
            p.y -= (1.4f + (i % 5) * 0.2f) * dt;                 // gentle fall, speed varied per flake
            p.z += 0.4f * dt;                                    // light wind along Z
            flakePos[i] = p;

            // Stored positions keep drifting without bound; only the wrapped copy is drawn, so
            // flakes never run out.
            Vector3 w = new Vector3(Wrap(p.x, center.x), Wrap(p.y, center.y), Wrap(p.z, center.z));
            int v = i * 4;
            flakeVerts[v] = w - right - up;
            flakeVerts[v + 1] = w - right + up;
            flakeVerts[v + 2] = w + right + up;
            flakeVerts[v + 3] = w + right - up;
        }
        flakes.vertices = flakeVerts;
        // Half-size 70 is twice the box half-size, so it covers the box whichever way the camera
        // turns.
        flakes.bounds = new Bounds(center, Vector3.one * 140f);   // covers the whole wrap box so the mesh is never culled
    }

    private void OnDestroy()
    {
        // suns and sunRot were filled in pairs in Init, so index i restores the rotation of the
        // same light.
        for (int i = 0; i < suns.Count; i++) if (suns[i] != null) suns[i].transform.rotation = sunRot[i];
        foreach (Mesh m in meshes) if (m != null) UnityEngine.Object.Destroy(m);
        foreach (Material m in mats) if (m != null) UnityEngine.Object.Destroy(m);
    }

    // ======== the alternate layout: a wide snowfield with a large forest ===============================================

    // a box collider on its own child, optionally rotated about Y
    private void Solid(Vector3 center, Vector3 size, float yaw, PhysicMaterial pm = null)
    {
        GameObject go = Child("XCol");
        // Sets the world position after parenting, so center is a world point.
        go.transform.position = center;
        go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        BoxCollider b = go.AddComponent<BoxCollider>();
        b.size = size;
        if (pm != null) b.sharedMaterial = pm;
    }

    private readonly List<Vector2[]> streams = new List<Vector2[]>();      // 2D polylines (world X/Z) that count as ice
    private const float STREAM_HALF = 4f;                                  // half-width of the ice band along one
    private const float FOREST_MIN = 60f;                                  // trees start this far from the center

    /// <summary>
    /// Smallest distance from (x, z) to any stream segment: the projection onto each segment is
    /// clamped to its ends; with no streams the result stays float.MaxValue.
    /// </summary>
    private float StreamDist(float x, float z)
    {
        Vector2 p = new Vector2(x, z);
        float best = float.MaxValue;
        foreach (Vector2[] poly in streams)
            for (int i = 0; i < poly.Length - 1; i++)
            {
                Vector2 d = poly[i + 1] - poly[i];
                float f = Mathf.Clamp01(Vector2.Dot(p - poly[i], d) / d.sqrMagnitude);
                best = Mathf.Min(best, (p - poly[i] - d * f).magnitude);
            }
        return best;
    }

    // within STREAM_HALF of a stream counts as slick ice
    private bool OnStream(Vector3 p)
    {
        // A point 3 units from a stream is on the ice; at 4 or more it is not.
        return StreamDist(p.x, p.z) < STREAM_HALF;
    }

    private SnowGeo G(Material m)
    {
        SnowGeo g;
        // Makes one SnowGeo per material when first asked, so all geometry for a material ends up
        // in one mesh.
        if (!bag.TryGetValue(m, out g)) bag[m] = g = new SnowGeo();
        return g;
    }

    private Material Col(float r, float g, float b) { return MatsGoBrr.Make(new Color(r, g, b), 0f, 0.1f); }
    private static Vector3 Polar(float deg, float r, float y)
    {
        // Degrees and radius on the XZ plane at a given height; 0° points along +X.
        float a = deg * Mathf.Deg2Rad;
        return new Vector3(Mathf.Cos(a) * r, y, Mathf.Sin(a) * r);
    }

    private readonly Dictionary<Material, SnowGeo> bag = new Dictionary<Material, SnowGeo>();

    private void Himalaya()
    {
        float ground = GroundY;
        Material spruce = Col(0.95f, 0.97f, 1f);   // near-white needles
        Material bark = Col(0.45f, 0.28f, 0.17f); // brown trunks

        // The collider covers the same 30000-square as the tiles below.
        Solid(new Vector3(0, ground - 1f, 0), new Vector3(30000, 2, 30000), 0f);
        // 60 × 60 tiles of 500 units cover -15000 to 15000 on both axes.
        for (int tx = -30; tx < 30; tx++) for (int tz = -30; tz < 30; tz++)        // the snow floor, 500 m tiles
        {
            Vector3 a = new Vector3(tx * 500f, ground, tz * 500f);
            Vector3 b = a + Vector3.right * 500f, c = b + Vector3.forward * 500f, d = a + Vector3.forward * 500f;
            G(mSnow).Tri(a, b, c, Vector3.up);
            G(mSnow).Tri(a, c, d, Vector3.up);
        }

        // one forest from FOREST_MIN out to 14 km, pooled per material; only trees within 2 km get colliders
        SnowGeo trunks = G(bark);
        // n rises on every pass, so this places exactly 2000 trees; the bound on i is never
        // reached first.
        for (int i = 0, n = 0; n < 2000 && i < 12000; i++)
        {
            Vector3 b = Polar(R(0f, 360f), R(FOREST_MIN, 14000f), ground);
            float d = new Vector2(b.x, b.z).magnitude;
            Tree(G(spruce), G(mFrost), trunks, b, R(7f, 15f));
            // Only trees within 2000 units of the centre get a 0.8 × 6 × 0.8 box for a trunk.
            if (d < 2000) Solid(b + Vector3.up * 3f, new Vector3(0.8f, 6f, 0.8f), 0f);
            n++;
        }
        // One part per pooled material, named by the material's instance id so names stay unique;
        // the pool is then cleared.
        foreach (KeyValuePair<Material, SnowGeo> kv in bag) Part("Xmas" + kv.Key.GetInstanceID(), kv.Value, kv.Key, true);
        bag.Clear();

        gameObject.AddComponent<SantaDeerBro>().GroundY = ground;
    }
}
