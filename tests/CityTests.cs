/*
 * The two cities and what runs in them, as the example host joins them: City, Shibuya with its
 * subway, shops, bridges, signs and dark mode, cars that hit units, building interiors with their
 * door, lifts and furniture and the subway trains. Then the rules those rest on: the train's and
 * the lift's state machines and the sliding door, each driven through UnitsBro.Pos on a plain game
 * map, where nothing else refreshes it, and the keep-out tests KoHit and RoofHit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CityTests
{
    public CityTests() { TestBro.Start(); }

    /// <summary>Stands a unit with its feet at feet, at rest.</summary>
    static void Put(Unit u, Vector3 feet)
    {
        Rigidbody rb = u.GetComponentInChildren<Rigidbody>();
        rb.position = feet + (rb.position - PlayBro.UnitPos(u));
        rb.velocity = Vector3.zero;
    }

    static string State(Component c) { return TestBro.Field(c, "state").ToString(); }

    /// <summary>Runs seconds of frames, calling each before every frame.</summary>
    static void Run(float seconds, Action each = null)
    {
        for (int f = Mathf.RoundToInt(seconds * 60f); f > 0; f--) { if (each != null) each(); TestBro.Frames(1); }
    }

    /// <summary>Runs frames until done holds, at most seconds of them.</summary>
    static void Until(Func<bool> done, float seconds, Action each = null)
    {
        for (int f = Mathf.RoundToInt(seconds * 60f); f > 0 && !done(); f--) { if (each != null) each(); TestBro.Frames(1); }
        Assert.True(done());
    }

    static Transform Leaf(Transform parent)
    {
        Transform t = new GameObject("Leaf").transform;
        t.SetParent(parent, false);
        return t;
    }

    /// <summary>Height of the highest collider under p that is not on a body (car, lift, unit).</summary>
    static float FloorUnder(Vector3 p)
    {
        return Physics.RaycastAll(p, Vector3.down, 6000f, -1, QueryTriggerInteraction.Ignore)
            .Where(h => h.collider.attachedRigidbody == null).Max(h => h.point.y);
    }

    static Transform Named(Component c, string name)
    {
        return c.gameObject.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
    }

    static List<BldBro> Blds() { return (List<BldBro>)TestBro.Static(typeof(SkibidiWorld), "blds"); }

    /// <summary>A plain game map: no plug-in root, so only the test moves UnitsBro.Pos.</summary>
    static void Plain()
    {
        PlayBro.MainMenu();
        PlayBro.Load("Plains");
        Assert.Empty(UnitsBro.Pos);
    }

    [Fact]
    public void CityHasSolidBuildingsTreesClearOfThemAndCarsOnTheRoads()
    {
        TestBro.Load("City");
        GameObject root = TestBro.Root();
        Assert.True(TestBro.Logged("OOOHHHH city cooked: buildings=84"));
        Assert.Equal(0, SkibidiWorld.Mode);
        List<BldBro> blds = Blds();
        Assert.Equal(84, blds.Count);
        // A drop on any building lands on its roof, and its door filler stands in the doorway.
        Assert.All(blds, b => Assert.True(PlayBro.GroundAt(b.cx, b.cz) >= b.top + 0.8f));
        Assert.All(blds, b => Assert.True(b.filler.activeSelf && b.filler.transform.parent == root.transform));
        // No tree grows in a building or in front of its door.
        BoxCollider[] trunks = Named(root.transform, "TreeCols").GetComponents<BoxCollider>();
        Assert.True(trunks.Length > 500);
        foreach (BoxCollider t in trunks)
            foreach (BldBro b in blds)
            {
                Assert.False(t.center.x > b.x0 && t.center.x < b.x1 && t.center.z > b.z0 && t.center.z < b.z1);
                Vector3 door = new Vector3(b.cx, 0f, b.cz) + Quaternion.Euler(0f, b.yaw, 0f) * new Vector3(SkibidiWorld.DOOR_CX, 0f, -b.D * 0.5f - 2.5f);
                Assert.True(new Vector2(t.center.x - door.x, t.center.z - door.z).magnitude >= 5.8f);
            }
        // 48 cars, each on a lane that runs along a road, clear of every building and tree.
        VroomBro[] cars = root.GetComponentsInChildren<VroomBro>(true);
        Assert.Equal(SkibidiWorld.CAR_COUNT, cars.Length);
        foreach (VroomBro car in cars)
        {
            Vector3 s = (Vector3)TestBro.Field(car, "start"), d = (Vector3)TestBro.Field(car, "dir");
            float len = (float)TestBro.Field(car, "length");
            Assert.True(car.GetComponent<Rigidbody>().isKinematic);
            for (float k = 0f; k <= len; k += 8f) Assert.True(FloorUnder(s + d * k + Vector3.up * 3000f) < 0.5f);
        }
        Assert.NotNull(root.GetComponent<InsideBro>());
        Assert.Same(blds, root.GetComponent<InsideBro>().List);
        foreach (Type t in new[] { typeof(TickTockBro), typeof(RunnerBro), typeof(ZoomOutBro), typeof(FreeCamBro), typeof(YallComeHere) })
            Assert.NotNull(root.transform.GetComponent(t));
        Assert.Null(root.GetComponent<DarkModeBro>());
        Assert.Empty(root.GetComponentsInChildren<ChooChooBro>(true));
    }

    [Fact]
    public void ShibuyaAddsSubwayShopsBridgesJapaneseSignsAndDarkMode()
    {
        TestBro.Load("Shibuya");
        GameObject root = TestBro.Root();
        Assert.Equal(1, SkibidiWorld.Mode);
        Transform[] all = root.GetComponentsInChildren<Transform>(true);
        // Four stations 11 m down, neighbours joined by a train each.
        List<Transform> st = all.Where(t => t.name.StartsWith("Station")).OrderBy(t => t.name).ToList();
        Assert.Equal(4, st.Count);
        Assert.All(st, s => Assert.True(s.position.y < -10f));
        List<ChooChooBro> trains = root.GetComponentsInChildren<ChooChooBro>(true).OrderBy(t => t.name).ToList();
        Assert.Equal(3, trains.Count);
        for (int i = 0; i < 3; i++) Assert.Equal(new[] { st[i].position.x, st[i + 1].position.x }, trains[i].StX);
        // A stair down to each station, two flights up to each of the four bridges.
        List<Transform> ramps = all.Where(t => t.name == "StairRamp").ToList();
        Assert.Equal(4, ramps.Count(r => r.position.y < -1f));
        Assert.Equal(8, ramps.Count(r => r.position.y > 1f));
        Assert.True(all.Count(t => t.name == "JpShop") >= 20);
        TextMesh[] texts = root.GetComponentsInChildren<TextMesh>(true);
        Assert.True(texts.Length > 100);
        Assert.Contains(texts, t => t.text.StartsWith("コンビニ"));
        Assert.Equal(100, root.GetComponentsInChildren<VroomBro>(true).Length);
        Assert.True(root.GetComponentsInChildren<Light>(true).Length > 40);
        // Night: the sun dimmed to 0.3 and tinted blue, dark fog and sky.
        TestBro.Frames(2);
        Light sun = UnityEngine.Object.FindObjectsOfType<Light>().Single(l => l.type == LightType.Directional);
        Assert.Equal(0.3f, sun.intensity, 3);
        Assert.Equal(new Color(0.65f, 0.72f, 1f), sun.color);
        Assert.Equal(new Color(0.07f, 0.06f, 0.14f), RenderSettings.fogColor);
        Assert.NotNull(root.GetComponent<DarkModeBro>());
    }

    [Fact]
    public void CarsDriveInBattleAndHitAUnitFor350OncePerOneAndAHalfSeconds()
    {
        TestBro.Load("City");
        VroomBro car = TestBro.Root().GetComponentsInChildren<VroomBro>(true)[0];
        Vector3 d = (Vector3)TestBro.Field(car, "dir"), at = car.transform.position;
        Vector3 p = at + d * ((float)TestBro.Field(car, "speed") + 6f);
        Unit u = PlayBro.Place(p.x, p.z, 0);
        HealthHandler h = u.GetComponent<HealthHandler>();
        typeof(HealthHandler).GetField("health", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(h, 1000f);
        Run(0.5f);
        Assert.Equal(at, car.transform.position);
        PlayBro.Battle(true);
        Until(() => h.Health < 1000f, 3f);
        Assert.Equal(650f, h.Health);
        // Flung ahead of the car and up.
        Run(0.04f);
        Vector3 v = u.GetComponentInChildren<Rigidbody>().velocity;
        Assert.True(v.y > 2f && Vector3.Dot(v, d) > 5f);
        // It stays in touch with the car, but the next hit waits.
        Run(1.3f);
        Assert.Equal(650f, h.Health);
    }

    [Fact]
    public void AUnitNearABuildingBringsInFloorsDoorLiftsAndFurnitureThatGo4sAfterItLeaves()
    {
        TestBro.Load("City");
        BldBro b = Blds().First(x => !x.mart && x.floors >= 6);
        Vector3 c = new Vector3(b.cx, b.y0, b.cz);
        Quaternion q = Quaternion.Euler(0f, b.yaw, 0f);
        Func<float, Vector3> front = dz => c + q * new Vector3(SkibidiWorld.DOOR_CX, 0f, -b.D * 0.5f - dz);
        Unit u = PlayBro.Place(front(20f).x, front(20f).z, 0);
        // 20 m out is too far to bring one in.
        Run(1f);
        Assert.Null(b.interior);
        Put(u, front(6f));
        Run(0.6f);
        InteriorBro ib = b.interior;
        Assert.NotNull(ib);
        Assert.False(b.filler.activeSelf);
        float top = b.y0 + (b.floors - 1) * b.fh;
        Assert.Equal(top, FloorUnder(c + q * new Vector3(0f, (b.floors - 0.5f) * b.fh, b.D * 0.3f)), 3);
        Assert.NotEmpty(Named(ib, "Furn0").GetComponents<BoxCollider>());
        // The sliding door opens as the unit walks up to it.
        Transform[] leaves = ib.GetComponentInChildren<DoorBro>().GetComponentsInChildren<MeshRenderer>(true).Select(r => r.transform).ToArray();
        Assert.Equal(2f, Mathf.Abs(leaves[0].localPosition.x), 3);
        Put(u, front(2f));
        Run(0.8f);
        Assert.Equal(5.9f, Mathf.Abs(leaves[0].localPosition.x), 3);
        Assert.Equal(5.9f, Mathf.Abs(leaves[1].localPosition.x), 3);
        // Two lifts; the first carries the unit to the top floor.
        LiftBro[] lifts = ib.GetComponentsInChildren<LiftBro>(true);
        Assert.Equal(2, lifts.Length);
        Put(u, lifts[0].Body.position + Vector3.up * 0.05f);
        Until(() => State(lifts[0]) == "Dwell", 12f);
        Assert.Equal(b.floors - 1, lifts[0].CurLevel);
        Assert.InRange(PlayBro.UnitPos(u).y, top, top + 0.2f);
        // and back down with it.
        Until(() => State(lifts[0]) == "Dwell" && lifts[0].CurLevel == 0, 12f);
        Assert.InRange(PlayBro.UnitPos(u).y, b.y0, b.y0 + 0.2f);
        // Standing 20 m out keeps it; gone, it goes 4 s later and the filler is back.
        Put(u, front(20f));
        Run(5f);
        Assert.Same(ib, b.interior);
        UnityEngine.Object.Destroy(u.gameObject);
        Run(3.5f);
        Assert.NotNull(b.interior);
        Run(1.2f);
        Assert.Null(b.interior);
        Assert.True(ib == null);
        Assert.True(b.filler.activeSelf);
        Assert.False(TestBro.Logged("faceplanted"));
    }

    [Fact]
    public void SubwayTrainCarriesARiderToTheNextStationAndOpensThereWithThePlatformDoors()
    {
        TestBro.Load("Shibuya");
        ChooChooBro tr = TestBro.Root().GetComponentsInChildren<ChooChooBro>(true).OrderBy(t => t.name).First();
        Unit u = PlayBro.Place(0f, 0f, 0);
        Put(u, tr.Body.position + new Vector3(3f, 0.05f, 0f));
        Run(1f);
        Assert.Equal("Docked", State(tr));
        Assert.Equal(-8.75f, tr.DoorL[0].localPosition.x, 3);
        Assert.Equal(-8.75f, tr.PlatL[0][0].localPosition.x, 3);
        Assert.Equal(-7.6f, tr.PlatL[1][0].localPosition.x, 3);
        // The rider aboard: doors close and it runs, all doors shut.
        Run(3f);
        Assert.Equal("Moving", State(tr));
        Assert.Equal(-7.6f, tr.DoorL[0].localPosition.x, 3);
        Assert.Equal(-7.6f, tr.PlatL[0][0].localPosition.x, 3);
        Until(() => State(tr) == "Docked", 24f);
        Assert.Equal(tr.StX[1], tr.Body.position.x, 2);
        Assert.InRange(PlayBro.UnitPos(u).x, tr.StX[1] + 2.7f, tr.StX[1] + 3.3f);
        Assert.Equal(5.25f, tr.DoorL[2].localPosition.x, 3);
        Assert.Equal(-8.75f, tr.PlatL[1][0].localPosition.x, 3);
        Assert.Equal(-7.6f, tr.PlatL[0][0].localPosition.x, 3);
    }

    /// <summary>A train between x = 0 and x = 100 on z = 0, doors on +z, with door 0's leaves.</summary>
    static ChooChooBro Train()
    {
        GameObject g = new GameObject("Train");
        Rigidbody rb = g.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.useGravity = false;
        ChooChooBro c = g.AddComponent<ChooChooBro>();
        c.Body = rb;
        c.Sd = 1;
        c.StX = new[] { 0f, 100f };
        c.DoorL = new[] { Leaf(g.transform), null, null };
        c.DoorR = new[] { Leaf(g.transform), null, null };
        Transform s0 = new GameObject("S0").transform, s1 = new GameObject("S1").transform;
        c.PlatL = new[] { new[] { Leaf(s0), null, null }, new[] { Leaf(s1), null, null } };
        c.PlatR = new[] { new[] { Leaf(s0), null, null }, new[] { Leaf(s1), null, null } };
        return c;
    }

    [Fact]
    public void TrainWaitsFetchesFromTheOtherStationAndReopensForABlockedDoor()
    {
        Plain();
        ChooChooBro c = Train();
        Run(1f);
        Assert.Equal("Docked", State(c));
        // Nobody about, or people waiting at both stations: it stays.
        Run(4f);
        UnitsBro.Pos.Add(new Vector3(100f, 0f, 4f));
        UnitsBro.Pos.Add(new Vector3(-3f, 0f, 5f));
        Run(3f);
        Assert.Equal("Docked", State(c));
        // Only the other station waits: 1.5 s later the doors close.
        UnitsBro.Pos.RemoveAt(1);
        Run(1.3f);
        Assert.Equal("Docked", State(c));
        Until(() => State(c) == "Closing", 0.5f);
        // Someone steps into a platform door: they open again, and close once it is clear.
        Run(0.3f);
        UnitsBro.Pos.Add(new Vector3(-7f, 0f, 3f));
        Run(0.2f);
        Assert.Equal("Opening", State(c));
        UnitsBro.Pos.RemoveAt(1);
        Until(() => State(c) == "Moving", 4f);
        Assert.Equal(-7.6f, c.PlatL[0][0].localPosition.x, 3);
        Run(10f);
        Assert.InRange(c.Body.position.x, 48f, 52f);
        Until(() => State(c) == "Docked", 11f);
        Assert.Equal(100f, c.Body.position.x, 3);
        Assert.Equal(-8.75f, c.PlatL[1][0].localPosition.x, 3);
        Assert.Equal(-7.6f, c.PlatL[0][0].localPosition.x, 3);
    }

    [Fact]
    public void TrainLeavesWithRidersHeldByADoorwayAndHoldsOnArrivalForThemToGetOff()
    {
        Plain();
        ChooChooBro c = Train();
        Vector3 seat = new Vector3(3f, 0f, 0f), doorway = new Vector3(7f, 0f, 1.6f);
        Action ride = () => UnitsBro.Pos[0] = c.transform.position + seat;
        UnitsBro.Pos.Add(seat);
        UnitsBro.Pos.Add(doorway);
        // One aboard but another in a doorway: it waits.
        Run(4f, ride);
        Assert.Equal("Docked", State(c));
        UnitsBro.Pos.RemoveAt(1);
        Run(1.4f, ride);
        Assert.Equal("Docked", State(c));
        Until(() => State(c) == "Moving", 2f, ride);
        Until(() => State(c) == "Docked", 22f, ride);
        // Arrived with a rider: the doors stay open 7 s, then it goes back.
        Run(6.5f, ride);
        Assert.Equal("Docked", State(c));
        Until(() => State(c) == "Closing", 2.5f, ride);
        Until(() => State(c) == "Moving", 1f, ride);
        Assert.Equal(0, (int)TestBro.Field(c, "dest"));
    }

    /// <summary>A lift of 4 floors 4 m apart in a frame at the origin, landing doors at z = 2.9.</summary>
    static LiftBro Lift()
    {
        Transform frame = new GameObject("Frame").transform;
        GameObject cab = new GameObject("Cab");
        cab.transform.SetParent(frame, false);
        Rigidbody rb = cab.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.useGravity = false;
        LiftBro l = cab.AddComponent<LiftBro>();
        l.Floors = 4;
        l.FH = 4f;
        l.CabZ0 = -2.35f;
        l.CabZ1 = 2.35f;
        l.Zb = 2.9f;
        l.Frame = frame;
        l.Body = rb;
        l.LandL = new Transform[4];
        l.LandR = new Transform[4];
        for (int i = 0; i < 4; i++) { l.LandL[i] = Leaf(frame); l.LandR[i] = Leaf(frame); l.LandL[i].localPosition = Vector3.left * 0.8f; }
        l.Seg = new GameObject[14];
        for (int i = 0; i < 14; i++) l.Seg[i] = new GameObject("Seg");
        return l;
    }

    [Fact]
    public void LiftAnswersACallHoldsOpenForTheCallerAndGoesHomeWhenIdle()
    {
        Plain();
        LiftBro l = Lift();
        UnitsBro.Pos.Add(new Vector3(0f, 8f, 6f));
        Run(0.2f);
        Assert.Equal("Moving", State(l));
        Until(() => State(l) == "Dwell", 4f);
        Assert.Equal(8f, l.Body.position.y, 3);
        Assert.Equal(-1.7f, l.LandL[2].localPosition.x, 3);
        Assert.Equal(-0.8f, l.LandL[0].localPosition.x, 3);
        // The third floor shows 3: segments a, b, c, d and g of the ones digit, the tens dark.
        Assert.Equal(new[] { true, true, true, true, false, false, true }, l.Seg.Skip(7).Select(s => s.activeSelf));
        Assert.DoesNotContain(l.Seg.Take(7), s => s.activeSelf);
        Run(4f, () => Assert.Equal(-1.7f, l.LandL[2].localPosition.x, 3));
        // The caller gone: it shuts after 2 s and after 4 s idle goes back to the ground floor.
        UnitsBro.Pos.Clear();
        Until(() => State(l) == "Idle", 3f);
        Assert.Equal(-0.8f, l.LandL[2].localPosition.x, 3);
        Run(3.5f);
        Assert.Equal(8f, l.Body.position.y, 3);
        Until(() => l.Body.position.y == 0f, 4f);
        Run(0.5f);
        Assert.Equal("Idle", State(l));
        Assert.Equal(-0.8f, l.LandL[0].localPosition.x, 3);
    }

    [Fact]
    public void LiftTakesARiderToTheFarEndBackAgainStopsOnRequestAndReopensWhenBlocked()
    {
        Plain();
        LiftBro l = Lift();
        float z = -1.5f;
        UnitsBro.Pos.Add(Vector3.zero);
        Action ride = () => UnitsBro.Pos[0] = new Vector3(0f, l.Body.position.y, z);
        Until(() => State(l) == "Dwell", 6f, ride);
        Assert.Equal(3, l.CurLevel);
        Assert.Equal(-1.7f, l.LandL[3].localPosition.x, 3);
        // Someone in the doorway as the doors close: they open again.
        Until(() => State(l) == "Closing", 2f, ride);
        UnitsBro.Pos.Add(new Vector3(0f, 12f, 3f));
        Run(0.8f, ride);
        Assert.Equal("Dwell", State(l));
        Assert.Equal(3, l.CurLevel);
        UnitsBro.Pos.RemoveAt(1);
        // Down again, the far end being below now; the rider walks to the door on the way.
        Until(() => State(l) == "Moving", 3f, ride);
        z = -1f;
        Run(0.3f, ride);
        z = 2f;
        Until(() => State(l) == "Opening", 4f, ride);
        Assert.InRange(l.CurLevel, 1, 2);
        int stop = l.CurLevel;
        // Held while the rider stands at the door, at most 5 s.
        Run(4f, ride);
        Assert.Equal("Dwell", State(l));
        Assert.Equal(stop, l.CurLevel);
        Until(() => State(l) == "Moving", 4f, ride);
        Assert.Equal(0, (int)TestBro.Field(l, "target"));
    }

    [Fact]
    public void DoorSlidesOpenForAUnitInItsBoxAndShutsWhenItLeaves()
    {
        Plain();
        Transform wall = new GameObject("Wall").transform;
        wall.position = new Vector3(10f, 0f, 10f);
        wall.rotation = Quaternion.Euler(0f, 90f, 0f);
        Mesh cube = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>().sharedMesh;
        DoorBro door = DoorBro.Create(wall, new Vector3(2f, 0f, 0f), 4f, 3f, cube, null);
        Transform left = door.transform.GetChild(0), right = door.transform.GetChild(1);
        Func<float, float, float, Vector3> at = (x, y, zz) => door.transform.TransformPoint(new Vector3(x, y, zz));
        UnitsBro.Pos.Add(at(0f, 0f, -5.5f));
        Run(0.2f);
        Assert.InRange(left.localPosition.x, -2.85f, -1.05f);
        Run(0.3f);
        Assert.Equal(-2.9f, left.localPosition.x, 3);
        Assert.Equal(2.9f, right.localPosition.x, 3);
        // Out of the box sideways, behind or overhead: it shuts.
        foreach (Vector3 p in new[] { at(4.6f, 0f, 0f), at(0f, 0f, 6.2f), at(0f, 4.6f, 0f) })
        {
            UnitsBro.Pos[0] = p;
            Run(0.5f);
            Assert.Equal(-1f, left.localPosition.x, 3);
            UnitsBro.Pos[0] = at(4.4f, 1f, 5.9f);
            Run(0.5f);
            Assert.Equal(-2.9f, left.localPosition.x, 3);
        }
    }

    [Fact]
    public void KeepOutsBlockStrictlyInsideRectsAndCirclesAndRoofSpotsWithAMargin()
    {
        var rects = (List<Vector4>)TestBro.Static(typeof(SkibidiWorld), "koRects");
        var circles = (List<Vector3>)TestBro.Static(typeof(SkibidiWorld), "koCircles");
        Func<float, float, bool> ko = (x, z) => (bool)TestBro.Call(typeof(SkibidiWorld), "KoHit", x, z);
        try
        {
            rects.Clear(); circles.Clear();
            Assert.False(ko(5f, 5f));
            rects.Add(new Vector4(0f, 0f, 10f, 20f));
            circles.Add(new Vector3(30f, 0f, 5f));
            Assert.True(ko(5f, 15f));
            Assert.True(ko(9.9f, 19.9f));
            Assert.False(ko(10f, 5f));
            Assert.False(ko(5f, 20f));
            Assert.False(ko(-0.1f, 5f));
            Assert.False(ko(5f, -0.1f));
            Assert.True(ko(33f, 3.9f));
            Assert.False(ko(33f, 4f));
            Assert.False(ko(27f, -4f));
            Assert.True(ko(26f, 0f));
        }
        finally { rects.Clear(); circles.Clear(); }

        var used = new List<Vector4>();
        Func<float, float, float, float, bool> roof = (x0, z0, x1, z1) => (bool)TestBro.Call(typeof(SkibidiWorld), "RoofHit", used, x0, z0, x1, z1);
        Assert.False(roof(0f, 0f, 1f, 1f));
        used.Add(new Vector4(0f, 0f, 10f, 20f));
        Assert.True(roof(2f, 2f, 3f, 3f));
        Assert.True(roof(10.5f, 5f, 12f, 6f));
        Assert.False(roof(10.7f, 5f, 12f, 6f));
        Assert.True(roof(-3f, 5f, -0.5f, 6f));
        Assert.False(roof(-3f, 5f, -0.7f, 6f));
        Assert.True(roof(5f, 20.5f, 6f, 22f));
        Assert.False(roof(5f, 20.7f, 6f, 22f));
        Assert.True(roof(5f, -3f, 6f, -0.5f));
        Assert.False(roof(5f, -3f, 6f, -0.7f));
    }
}
