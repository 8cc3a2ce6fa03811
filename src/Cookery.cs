/*
 * Adds nine extra maps to the game, builds each map's scenery when its borrowed scene loads, and
 * holds two scenery pieces: a shuttle train controller and shop interior fillers. The plugin's
 * Awake applies the Harmony patches and hooks sceneLoaded, and the AddMapsBro postfix appends the
 * assets from MapDealerBro.Get to the game's ordered map list. Before any map loads, LoadSnoopBro
 * clears old scenery and stores the chosen added map in Wanted. OnSceneLoaded then builds it once
 * the borrowed scene arrives, or LoadSnoopBro builds it at once if that scene is already current.
 * Reaching the main menu resets Wanted and undoes everything through CleanupAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Shuttles Body along x between StX[0] and StX[1] at fixed Y0 and Z, cycling Opening, Docked,
/// Closing and Moving. Door leaves on the train and on both platforms slide by an eased form of
/// door, but platform doors only open at the station the train is at. Every decision reads unit
/// positions sampled by Scan every 0.1 s.
/// </summary>
public class ChooChooBro : MonoBehaviour
{
    /// <summary>
    /// Seconds per trip; with S5 the speed is zero at both stations.
    /// </summary>
    const float TRIP_T = 20f;
    /// <summary>
    /// Seconds for a full open or a full close.
    /// </summary>
    const float DOOR_T = 0.8f;
    static readonly float[] DX = { -7f, 0f, 7f }; // door centers local to segment
    enum TS { Opening, Docked, Closing, Moving }

    public Rigidbody Body;
    public Transform[] DoorL, DoorR;               // length 3, segment-local
    public Transform[][] PlatL, PlatR;             // [station][3], we move them
    public float[] StX;                            // world x of each station
    /// <summary>
    /// Z is the track's world z and Y0 the body height; Sd is expected to be 1 or -1 and flips
    /// which z side counts as the door and platform side in Scan.
    /// </summary>
    public float Z, Y0, A;
    public int Sd;

    TS state = TS.Opening;
    /// <summary>
    /// end is the station the train is at or just left, and dest is where it is heading; both are
    /// only ever 0 or 1.
    /// </summary>
    int end, dest;
    /// <summary>
    /// door runs from 0 (shut) to 1 (open); t is trip time, timer counts dwell in Docked, hold is a
    /// grace period after arrival, and scanT counts down to the next Scan.
    /// </summary>
    float door, t, timer, hold, scanT;
    float x, yOff;
    int riders;
    bool blocked;
    /// <summary>
    /// wait[k] is true when some unit stands on station k's waiting strip outside the car.
    /// </summary>
    readonly bool[] wait = new bool[2];

    /// <summary>
    /// Quintic smoothstep 6v^5-15v^4+10v^3 on a clamped v, with zero slope at both ends: v=0.25
    /// gives about 0.104, v=0.5 gives 0.5.
    /// </summary>
    static float S5(float v) { v = Mathf.Clamp01(v); return v * v * v * (v * (v * 6f - 15f) + 10f); }

    void Start()
    {
        // The train starts at station 0 in Opening, so its doors open on the first steps.
        x = StX[0]; Body.position = new Vector3(x, Y0, Z);
    }

    /// <summary>
    /// Each unit position in UnitsBro.Pos is either inside the car box (train-local |x|&lt;10.6,
    /// |z|&lt;2, y from -0.5 to 3.4) and counted as a rider, or tested against both stations'
    /// waiting strips. blocked is set when anyone stands in a doorway, and it holds the doors open.
    /// </summary>
    void Scan()
    {
        // Reset on every scan so the results reflect only the latest positions.
        riders = 0; blocked = false; wait[0] = wait[1] = false;
        for (int i = 0; i < UnitsBro.Pos.Count; i++)
        {
            Vector3 w = UnitsBro.Pos[i];
            // Using train-local space makes the car box follow the train while it moves.
            Vector3 l = transform.InverseTransformPoint(w);
            if (Mathf.Abs(l.x) < 10.6f && Mathf.Abs(l.z) < 2f && l.y > -0.5f && l.y < 3.4f)
            {
                riders++;
                // A rider more than 1.3 out on the door side and within 1.5 of a door centre is in
                // a doorway; e.g. l.x=6.2 and l.z*Sd=1.5 give |6.2-7|=0.8, which blocks.
                if (l.z * Sd > 1.3f) for (int d = 0; d < 3; d++) if (Mathf.Abs(l.x - DX[d]) < 1.5f) { blocked = true; break; }
            }
            else for (int k = 0; k < 2; k++)
            {
                // dxs is the offset along the track from station k; dzs is the distance out from
                // the track on the door side after Sd fixes the sign.
                float dxs = w.x - StX[k], dzs = (w.z - Z) * Sd;
                // Waiting strip: within 12 of the station along x, 2.3 to 6 out from the track,
                // and near platform height.
                if (Mathf.Abs(dxs) < 12f && dzs > 2.3f && dzs < 6f && w.y > Y0 - 0.5f && w.y < Y0 + 3f)
                {
                    wait[k] = true;
                    // Only the station the train stands at can block, and not while it moves:
                    // someone within 3.4 of the track and within 1.4 of a door centre is at a
                    // platform door.
                    if (k == end && state != TS.Moving && dzs < 3.4f)
                        for (int d = 0; d < 3; d++) if (Mathf.Abs(dxs - DX[d]) < 1.4f) { blocked = true; break; }
                }
            }
        }
    }

    void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        // Scan runs at most every 0.1 s, not every physics step; the states use its last result in
        // between.
        scanT -= dt; if (scanT <= 0f) { scanT = 0.1f; Scan(); }

        switch (state)
        {
            case TS.Opening:
                // Because the step is dt/DOOR_T, a full open from shut takes 0.8 s.
                door = Mathf.MoveTowards(door, 1f, dt / DOOR_T);
                if (door >= 1f) { state = TS.Docked; timer = 0f; }
                break;
            case TS.Docked:
                // After an arrival with riders, hold keeps the doors open for up to 7 s so riders
                // can leave; it ends early once the car is empty.
                if (hold > 0f) { hold -= dt; if (riders == 0) hold = 0f; break; }
                // Riders aboard with clear doorways depart after 1.6 s of that state. An empty car
                // with people waiting only at the other station goes to fetch them after 1.5 s.
                // Any other case resets timer, so each countdown must run unbroken.
                if (riders > 0 && !blocked) { timer += dt; if (timer > 1.6f) { state = TS.Closing; timer = 0f; } }
                else if (riders == 0 && wait[1 - end] && !wait[end]) { timer += dt; if (timer > 1.5f) { state = TS.Closing; timer = 0f; } }
                else timer = 0f;
                break;
            case TS.Closing:
                // Anyone in a doorway reverses the close; Opening continues from the current door
                // value rather than from 0.
                if (blocked) { state = TS.Opening; break; }
                door = Mathf.MoveTowards(door, 0f, dt / DOOR_T);
                // The train leaves only once the doors are fully shut.
                if (door <= 0f) { dest = 1 - end; t = 0f; state = TS.Moving; }
                break;
            case TS.Moving:
                t += dt;
                // d is eased progress; at t=10 of 20, d=0.5 and x is halfway between the stations.
                float d = S5(t / TRIP_T);
                x = Mathf.Lerp(StX[end], StX[dest], d);
                yOff = SkibidiWorld.TrainBump(d, A) * 0f; // unused now
                if (t >= TRIP_T)
                {
                    // Snaps to the exact station x so no interpolation remainder is left.
                    end = dest; x = StX[end]; yOff = 0f;
                    state = TS.Opening;
                    // hold uses the rider count from the last scan at the moment of arrival.
                    hold = riders > 0 ? 7f : 0f;
                    timer = 0f;
                }
                break;
        }

        // Smoothstep of door for the leaf motion: door=0.25 gives 0.15625, door=0.5 gives 0.5.
        float open = door * door * (3f - 2f * door);
        for (int k = 0; k < 3; k++) Slide(DoorL[k], DoorR[k], DX[k], open);
        for (int s = 0; s < 2; s++)
        {
            // The far station's platform doors always stay shut.
            float o = s == end && state != TS.Moving ? open : 0f;
            for (int k = 0; k < 3; k++) Slide(PlatL[s][k], PlatR[s][k], DX[k], o);
        }

        // The position goes through Body.MovePosition every physics step instead of being set on
        // the transform.
        Body.MovePosition(new Vector3(x, Y0 + yOff, Z));
    }

    /// <summary>
    /// When shut, each leaf sits 0.6 either side of cx, and it slides out a further 1.15 when fully
    /// open, so open=1 puts the leaves at cx-1.75 and cx+1.75. Only x changes, and a null leaf
    /// skips the pair.
    /// </summary>
    static void Slide(Transform l, Transform r, float cx, float open)
    {
        if (l == null || r == null) return;
        l.localPosition = new Vector3(cx - 0.6f - 1.15f * open, l.localPosition.y, l.localPosition.z);
        r.localPosition = new Vector3(cx + 0.6f + 1.15f * open, r.localPosition.y, r.localPosition.z);
    }
}

// JP interior templates
public static class TemplatesJpBro
{
    /// <summary>
    /// Picks a layout by tpl for the rectangle x0..x1 by z0..z1; values 0 to 4 pick one layout
    /// each, and every other value, negatives included, falls to the last. Rooms under 4 on either
    /// side get nothing. All random choices come from r, so a seeded r repeats them.
    /// </summary>
    public static void Fill(int tpl, FurnBro f, System.Random r, float x0, float x1, float z0, float z1)
    {
        float w = x1 - x0, d = z1 - z0;
        if (w < 4f || d < 4f) return;
        float cx = (x0 + x1) * 0.5f, cz = (z0 + z1) * 0.5f;
        switch (tpl)
        {
            case 0: Konbini(f, r, x0, x1, z0, z1, cx); break;
            case 1: Ramen(f, r, x0, x1, cx, cz); break;
            case 2: Arcade(f, r, x0, x1, z0, z1); break;
            case 3: Tatami(f, r, x0, x1, z0, z1, cx, cz); break;
            case 4: Boutique(f, r, x0, x1, cx, cz); break;
            default: Izakaya(f, r, x0, x1, z1, cx, cz); break;
        }
    }

    /// <summary>
    /// Pool that small items draw their first argument to f.B from at random.
    /// </summary>
    static readonly int[] Pr = { 11, 7, 4, 6, 14, 8 };

    /// <summary>
    /// Puts a counter along the back edge z1, up to three shelf rows from the front, and an island
    /// near the front.
    /// </summary>
    static void Konbini(FurnBro f, System.Random r, float x0, float x1, float z0, float z1, float cx)
    {
        float w = x1 - x0, d = z1 - z0;
        f.B(4, cx, 0, z1 - 0.4f, w - 1f, 2f, 0.7f, true); // counter
        f.B(10, cx, 0.3f, z1 - 0.76f, w - 1.4f, 1.5f, 0.03f, false);
        // floor((d-3.5)/2.2) clamped to 1..3; d=10 gives 2 rows, at z0+2.2 and z0+4.4.
        int rows = Mathf.Clamp(Mathf.FloorToInt((d - 3.5f) / 2.2f), 1, 3);
        for (int rw = 0; rw < rows; rw++)
        {
            float zc = z0 + 2.2f + rw * 2.2f;
            // This also removes the clamped row in shallow rooms: d=4 gives zc=z0+2.2, which is
            // past z1-2.2=z0+1.8, so there are no shelves.
            if (zc > z1 - 2.2f) break;
            f.B(9, cx, 0, zc, w - 2.2f, 1.5f, 0.5f, true); // shelf
            // Items go every 0.45 along x in three tiers 0.45 apart, on both faces of the shelf
            // (±0.26 in z), and each draws from r.
            for (float xx = x0 + 1.3f; xx < x1 - 1.5f; xx += 0.45f)
                for (int s = 0; s < 3; s++)
                {
                    f.B(Pr[r.Next(Pr.Length)], xx, 0.2f + s * 0.45f, zc + 0.26f, 0.38f, 0.3f, 0.03f, false);
                    f.B(Pr[r.Next(Pr.Length)], xx, 0.2f + s * 0.45f, zc - 0.26f, 0.38f, 0.3f, 0.03f, false);
                }
        }
        f.B(3, cx + w * 0.25f, 0, z0 + 0.9f, 2.4f, 1f, 0.7f, true); // seating island
        f.B(5, cx + w * 0.25f, 1f, z0 + 0.9f, 0.5f, 0.25f, 0.3f, false); // microwave
    }

    /// <summary>
    /// Puts one run across the middle, and every 1.1 along x places two pieces on the cz+1 side and
    /// two at cz+0.2 up at counter height, plus a board behind and three lanterns 2 apart.
    /// </summary>
    static void Ramen(FurnBro f, System.Random r, float x0, float x1, float cx, float cz)
    {
        float w = x1 - x0;
        f.B(3, cx, 0, cz, w - 2f, 1f, 0.9f, true);
        f.B(5, cx, 1f, cz, w - 2f, 0.05f, 0.95f, false);
        for (float xx = x0 + 1.4f; xx < x1 - 1.4f; xx += 1.1f)
        {
            f.Cyl(9, xx, 0, cz + 1f, 0.04f, 0.45f);
            f.Cyl(14, xx, 0.45f, cz + 1f, 0.24f, 0.08f); // bowl
            f.Cyl(4, xx, 1.05f, cz + 0.2f, 0.16f, 0.1f);
            f.Cyl(11, xx, 1.15f, cz + 0.2f, 0.14f, 0.02f);
        }
        f.B(7, cx, 2f, cz - 2.2f, 2f, 0.9f, 0.04f, false); // menu board
        for (int s = -1; s <= 1; s++) f.Sph(14, cx + s * 2f, 2.5f, cz, 0.22f, 0.3f, 0.22f); // lanterns
    }

    static void Arcade(FurnBro f, System.Random r, float x0, float x1, float z0, float z1)
    {
        float d = z1 - z0;
        // Rows are 3 apart, starting 1.8 in; floor((d-2)/3) clamped to 1..3, so d=8 gives rows at
        // z0+1.8 and z0+4.8, and any row within 1.2 of the back is dropped.
        int n = Mathf.Clamp(Mathf.FloorToInt((d - 2f) / 3f), 1, 3);
        for (int s = 0; s < n; s++)
        {
            float zc = z0 + 1.8f + s * 3f;
            if (zc > z1 - 1.2f) break;
            for (float xx = x0 + 1.2f; xx < x1 - 1.2f; xx += 1f)
            {
                f.B(5, xx, 0, zc, 0.8f, 1.7f, 0.7f, true); // cab
                f.B(10, xx, 0.9f, zc + 0.36f, 0.6f, 0.4f, 0.02f, false);
                f.B(Pr[r.Next(Pr.Length)], xx, 1.5f, zc + 0.36f, 0.7f, 0.2f, 0.03f, false); // marquee
                f.B(9, xx, 0.85f, zc + 0.4f, 0.7f, 0.05f, 0.25f, false); // stick
            }
        }
    }

    static void Tatami(FurnBro f, System.Random r, float x0, float x1, float z0, float z1, float cx, float cz)
    {
        float w = x1 - x0;
        // Wider than 9 gets two table sets 4.4 apart, otherwise one centred set; four pieces sit
        // at (±1, ±0.75) around each, each randomly 6 or 7.
        int n = w > 9f ? 2 : 1;
        for (int s = 0; s < n; s++)
        {
            float px = n == 1 ? cx : cx + (s == 0 ? -2.2f : 2.2f);
            f.B(3, px, 0, cz, 1.4f, 0.38f, 0.9f, true); // table
            f.Cyl(11, px, 0.38f, cz, 0.08f, 0.1f);
            for (int sx = -1; sx <= 1; sx += 2) for (int sz = -1; sz <= 1; sz += 2)
                f.B(r.NextDouble() < 0.5 ? 6 : 7, px + sx * 1f, 0, cz + sz * 0.75f, 0.6f, 0.08f, 0.6f, false); // cushions
        }
        f.B(4, cx, 0, z1 - 0.2f, w - 1f, 2.2f, 0.06f, false); // shoji
        // Upright strips every 1 along the back panel.
        for (float xx = x0 + 0.5f; xx < x1 - 0.4f; xx += 1f) f.B(3, xx, 0, z1 - 0.24f, 0.05f, 2.2f, 0.07f, false);
    }

    static void Boutique(FurnBro f, System.Random r, float x0, float x1, float cx, float cz)
    {
        float w = x1 - x0;
        // floor((w-2)/2.2) clamped to 1..5; w=9 gives 3 racks at x0+1.6, x0+3.8 and x0+6.0, while
        // w=4 rounds to 0 and is raised to 1.
        int n = Mathf.Clamp(Mathf.FloorToInt((w - 2f) / 2.2f), 1, 5);
        for (int k = 0; k < n; k++)
        {
            float rx = x0 + 1.6f + k * 2.2f;
            f.B(9, rx, 1.5f, cz - 1.6f, 1.6f, 0.04f, 0.04f, false); // bar
            f.B(9, rx - 0.78f, 0, cz - 1.6f, 0.04f, 1.5f, 0.04f, false);
            f.B(9, rx + 0.78f, 0, cz - 1.6f, 0.04f, 1.5f, 0.04f, false);
            for (int j = 0; j < 8; j++)
                f.B(Pr[r.Next(Pr.Length)], rx - 0.7f + j * 0.2f, 0.7f, cz - 1.6f, 0.15f, 0.8f, 0.12f, false); // shirts
            // Adds one Bounds per rack to f.Cols, placed relative to f.Y.
            f.Cols.Add(new Bounds(new Vector3(rx, f.Y + 0.8f, cz - 1.6f), new Vector3(1.7f, 1.6f, 0.6f)));
        }
        f.Cyl(4, cx, 0, cz + 1.5f, 0.28f, 0.05f); // stand
        f.Cyl(4, cx, 0.05f, cz + 1.5f, 0.06f, 1f);
        f.B(7, cx, 0.8f, cz + 1.5f, 0.4f, 0.6f, 0.22f, false);
        f.Sph(4, cx, 1.62f, cz + 1.5f, 0.1f, 0.12f, 0.1f);
        f.B(9, x1 - 0.3f, 0.2f, cz, 0.05f, 1.8f, 1.2f, false); // mirror
    }

    /// <summary>
    /// Puts a counter run down the middle with seats every 1.1 on the cz-1 side, a back shelf at z1
    /// with three tiers of items every 0.3, and lanterns every 1.6.
    /// </summary>
    static void Izakaya(FurnBro f, System.Random r, float x0, float x1, float z1, float cx, float cz)
    {
        float w = x1 - x0;
        f.B(3, cx, 0, cz, w - 2f, 1f, 0.8f, true); // counter run
        for (float xx = x0 + 1.4f; xx < x1 - 1.4f; xx += 1.1f)
        {
            f.Cyl(9, xx, 0, cz - 1f, 0.04f, 0.45f);
            f.Cyl(5, xx, 0.45f, cz - 1f, 0.22f, 0.08f); // stool
        }
        f.B(3, cx, 0, z1 - 0.3f, w - 1.5f, 2f, 0.35f, true); // back shelf
        // A separate pool from Pr, used only for the shelf items.
        int[] bottle = { 8, 11, 4, 14 };
        for (float xx = x0 + 1.2f; xx < x1 - 1.2f; xx += 0.3f)
            for (int s = 0; s < 3; s++)
                f.Cyl(bottle[r.Next(bottle.Length)], xx, 0.5f + s * 0.5f, z1 - 0.52f, 0.06f, 0.28f);
        for (float xx = x0 + 1.5f; xx < x1 - 1.5f; xx += 1.6f)
            f.Sph(14, xx, 2.5f, cz, 0.22f, 0.3f, 0.22f);
    }
}

/// <summary>
/// Builds the nine added map assets once, each pointing at an existing scene, and maps between
/// those assets and WhichMapBro values.
/// </summary>
public static class MapDealerBro
{
    public const int COUNT = 9;
    /// <summary>
    /// Templates[k] is the scene name borrowed by added map k; scene names are checked against it
    /// to know when to build.
    /// </summary>
    public static string[] Templates = new string[COUNT];
    public static Landfall.TABS.MapAsset[] Assets;
    /// <summary>
    /// The added map chosen by the last LoadMap that is still waiting for its scene; None when
    /// nothing is pending.
    /// </summary>
    public static WhichMapBro Wanted = WhichMapBro.None;
    static readonly string[] Names = { "City", "Shibuya", "Walled City", "Beach", "Candy", "Space", "Snow Valley", "Snow Simulation", "Hell Lava" };
    /// <summary>
    /// Once set, Get stops retrying and always returns null.
    /// </summary>
    static bool failed;

    /// <summary>
    /// True when the map name or the entity name contains "simulation", case-insensitively; any
    /// exception counts as false.
    /// </summary>
    static bool IsSim(Landfall.TABS.MapAsset m)
    {
        try
        {
            if (m == null) return false;
            if (m.MapName != null && m.MapName.IndexOf("simulation", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return m.Entity != null && m.Entity.Name != null && m.Entity.Name.IndexOf("simulation", StringComparison.OrdinalIgnoreCase) >= 0;
        }
        catch { return false; }
    }

    public static Landfall.TABS.MapAsset[] Get()
    {
        // Cached, so every caller gets the same instances, which KindOf's reference comparison
        // relies on.
        if (Assets != null) return Assets;
        if (failed) return null;
        try
        {
            var maps = DM.ContentDatabase.Instance().LandfallContentDatabase.GetMapAssetsOrdered()
                .Where(m => m != null).ToList();

            // Leaves out the menu and loader scene names and secret maps, with vanilla maps first;
            // OrderBy is stable, so the list order holds within each group.
            var candidates = maps.Where(m => m.MapName != "LevelScene" && m.MapName != "GameScene"
                && m.MapName != "MainMenu" && !m.m_isSecret)
                .OrderBy(m => m.m_MapType == Landfall.TABS.MapAsset.MapType.Vanilla ? 0 : 1).ToList();

            var pick = new List<Landfall.TABS.MapAsset>();
            // simulation scene first so City is actually the simulation
            var sim = maps.FirstOrDefault(m => IsSim(m));
            var used = new HashSet<string>();
            if (sim != null) { pick.Add(sim); used.Add(sim.MapName); }
            else PlsWorkBro.Log.LogWarning("WHERE IS SIMULATION BRUH using other scenes");
            // used.Add returns false for a scene name already taken, so each scene is borrowed at
            // most once, up to COUNT.
            foreach (var m in candidates) if (pick.Count < COUNT && used.Add(m.MapName)) pick.Add(m);
            if (pick.Count == 0) { PlsWorkBro.Log.LogError("NO MAPS TO COPY BRUH"); failed = true; return null; }

            FieldInfo fe = typeof(Landfall.TABS.MapAsset).GetField("m_entity",
                BindingFlags.NonPublic | BindingFlags.Instance);
            if (fe == null) { PlsWorkBro.Log.LogError("m_entity went to buy milk"); failed = true; return null; }

            // New indices go above the highest existing one: a maximum of 40 gives 41 to 49.
            int baseIdx = maps.Max(m => m.m_mapIndex);
            var arr = new Landfall.TABS.MapAsset[COUNT];
            for (int k = 0; k < COUNT; k++)
            {
                // With fewer than nine scenes, they are reused in turn: 4 picked gives scenes
                // 0,1,2,3,0,1,2,3,0. When the simulation scene is found, it is always map 0.
                Landfall.TABS.MapAsset tpl = pick[k % pick.Count];
                Templates[k] = tpl.MapName;
                var mine = ScriptableObject.CreateInstance<Landfall.TABS.MapAsset>();
                // The entity field is private, so a new MOD-type DatabaseEntity is put in through
                // reflection before Entity.Name can be set.
                fe.SetValue(mine, new Landfall.TABS.DatabaseEntity(
                    Landfall.TABS.Workshop.WorkshopContentType.MOD));
                mine.Entity.Name = Names[k];
                // Taking the borrowed scene's name means that loading this asset loads that scene.
                mine.MapName = tpl.MapName;
                mine.m_MapType = Landfall.TABS.MapAsset.MapType.Vanilla;
                mine.m_mapIndex = baseIdx + 1 + k;
                mine.SongCategoryName = tpl.SongCategoryName;
                arr[k] = mine;
                PlsWorkBro.Log.LogInfo("Map '" + Names[k] + "' is borrowing scene: " + tpl.MapName);
            }
            return Assets = arr;
        }
        catch (Exception e) { failed = true; PlsWorkBro.Log.LogError("AMMMDDD map dealer exploded: " + e); return null; }
    }

    /// <summary>
    /// Assets[k] maps to enum value k+1, and Templates is indexed with value-1, so None must be 0
    /// and the kinds must follow the Names order. Only the exact instances from Get match.
    /// </summary>
    public static WhichMapBro KindOf(Landfall.TABS.MapAsset map)
    {
        if (map == null || Assets == null) return WhichMapBro.None;
        for (int k = 0; k < Assets.Length; k++) if (Assets[k] == map) return (WhichMapBro)(k + 1);
        return WhichMapBro.None;
    }

    // vanished, grass and clouds back to how they were
    public static void CleanupAll()
    {
        SkibidiWorld.Stop();
        HideBro.RestoreHidden();
        HideBro.KillGround = false;
        SkyBro.Restore();
        MatsGoBrr.Free();
    }

    /// <summary>
    /// City and Shibuya share Build with different Mode and N set first; Snow and Everest share
    /// CookSnow, told apart by the flag. None does nothing.
    /// </summary>
    public static void CookNow(WhichMapBro kind, UnityEngine.SceneManagement.Scene scene)
    {
        if (kind == WhichMapBro.City) { SkibidiWorld.Mode = 0; SkibidiWorld.N = 10; SkibidiWorld.Build(scene); }
        else if (kind == WhichMapBro.Shibuya) { SkibidiWorld.Mode = 1; SkibidiWorld.N = 13; SkibidiWorld.Build(scene); }
        else if (kind == WhichMapBro.Walled) SkibidiWorld.CookWalled(scene);
        else if (kind == WhichMapBro.Beach) SkibidiWorld.CookBeach(scene);
        else if (kind == WhichMapBro.Candy) SkibidiWorld.CookCandy(scene);
        else if (kind == WhichMapBro.Space) SkibidiWorld.CookSpace(scene);
        else if (kind == WhichMapBro.Snow) SkibidiWorld.CookSnow(scene, false);
        else if (kind == WhichMapBro.Everest) SkibidiWorld.CookSnow(scene, true);
        else if (kind == WhichMapBro.Hell) SkibidiWorld.CookHell(scene);
    }
}

[BepInEx.BepInPlugin("com.yourname.tabs.threemaps", "MORE MAPS BROOO", "9.0.0")]
public class PlsWorkBro : BepInEx.BaseUnityPlugin
{
    internal static BepInEx.Logging.ManualLogSource Log;

    /// <summary>
    /// Stores Logger for static use elsewhere, patches every Harmony class in this assembly, and
    /// subscribes to sceneLoaded.
    /// </summary>
    void Awake()
    {
        Log = Logger;
        new HarmonyLib.Harmony("com.yourname.tabs.threemaps").PatchAll();
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        Log.LogInfo("PLS WORK BROOO map pack is alive");
    }

    /// <summary>
    /// Only a scene whose name matches the pending map's borrowed scene triggers a build; other
    /// scenes leave Wanted pending. Wanted is cleared before CookNow so a later load of the same
    /// scene does not rebuild.
    /// </summary>
    static void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        if (scene.name == "MainMenu") { MapDealerBro.Wanted = WhichMapBro.None; MapDealerBro.CleanupAll(); return; }
        if (MapDealerBro.Wanted == WhichMapBro.None) return;
        // Templates is already filled here, because Wanted is only non-None after KindOf found
        // Assets.
        if (scene.name != MapDealerBro.Templates[(int)MapDealerBro.Wanted - 1]) return;
        var k = MapDealerBro.Wanted;
        MapDealerBro.Wanted = WhichMapBro.None;
        MapDealerBro.CookNow(k, scene);
    }
}

[HarmonyLib.HarmonyPatch(typeof(DM.ContentDatabase), "GetAllMapAssetsOrdered")]
internal static class AddMapsBro
{
    /// <summary>
    /// Appends the added assets after the game's list; if Get fails, the list is left as it was.
    /// </summary>
    static void Postfix(ref System.Collections.Generic.IEnumerable<Landfall.TABS.MapAsset> __result)
    {
        var m = MapDealerBro.Get();
        if (m != null) __result = __result.Concat(m);
    }
}

[HarmonyLib.HarmonyPatch(typeof(TABSSceneManager), "LoadMap")]
internal static class LoadSnoopBro
{
    /// <summary>
    /// Runs before every LoadMap, so scenery is always cleared when switching maps, including to
    /// maps this mod did not add.
    /// </summary>
    static void Prefix(Landfall.TABS.MapAsset map)
    {
        if (TABSSceneManager.IsLoading) return; // restart path: our scene is already loaded, don't rebuild
        var k = MapDealerBro.KindOf(map);
        MapDealerBro.CleanupAll();
        MapDealerBro.Wanted = k;
        // countdown restart same map: scene already loaded, no sceneLoaded coming
        if (k != WhichMapBro.None && TABSSceneManager.GetCurrentMap() == MapDealerBro.Templates[(int)k - 1])
        {
            MapDealerBro.Wanted = WhichMapBro.None;
            // Wanted is cleared first so that no later sceneLoaded for the same scene builds it a
            // second time.
            MapDealerBro.CookNow(k, UnityEngine.SceneManagement.SceneManager.GetSceneByName(MapDealerBro.Templates[(int)k - 1]));
        }
    }
}

// Make sure the brush's collision check collider is active and enabled before CanPlace runs
[HarmonyLib.HarmonyPatch]
internal static class NoDoubleUnitBro
{
    /// <summary>
    /// The type is resolved by name when patching; if it is not found, Harmony gets no method to
    /// patch.
    /// </summary>
    static System.Reflection.MethodBase TargetMethod()
    {
        Type t = HarmonyLib.AccessTools.TypeByName("Landfall.TABS.UnitPlacement.BrushBehaviourBase");
        return HarmonyLib.AccessTools.Method(t, "CanPlace");
    }
    static void Prefix(object __instance)
    {
        // The private field is read by name; a null result leaves the prefix doing nothing.
        var col = HarmonyLib.Traverse.Create(__instance).Field("m_collisionCheckCollider").GetValue<UnityEngine.BoxCollider>();
        if (col == null) return;
        if (!col.gameObject.activeSelf) col.gameObject.SetActive(true);
        if (!col.enabled) col.enabled = true;
    }
}
