/*
 * The walled city, the beach and its sliding sea, the candy land with its distance-culled chunks,
 * space and its gravity, and the armies drawn together on every map, each run as the example host
 * runs it: the map loaded by name, units placed through the brush, the battle started, frames
 * stepped. Then the rules they rest on: how a unit's health reads as alive, dead or unknown, and
 * which grid cell a chunked prop falls in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS;
using UnityEngine;
using Xunit;

public class WorldTests
{
    public WorldTests() { TestBro.Start(); }

    static List<GameObject> Named(string prefix)
    {
        return TestBro.Root().GetComponentsInChildren<Transform>(true)
            .Where(t => t.name.StartsWith(prefix)).Select(t => t.gameObject).ToList();
    }

    static float Gap(Unit a, Unit b)
    {
        Vector3 d = PlayBro.UnitPos(a) - PlayBro.UnitPos(b);
        d.y = 0f;
        return d.magnitude;
    }

    [Fact]
    public void WalledCityStandsWallsGatesMoatKeepHousesTreesAndHills()
    {
        TestBro.Load("Walled City");
        Assert.True(TestBro.Logged("walled city is cooked"));
        // Four gatehouses on each of the three walls, each solid, each with its sign on both faces.
        var gates = Named("Gatehouse");
        Assert.Equal(12, gates.Count);
        Assert.All(gates, g => Assert.NotEmpty(g.GetComponents<BoxCollider>()));
        Assert.All(gates, g => Assert.Equal(2, g.GetComponentsInChildren<TextMesh>(true).Length));
        foreach (float r in new[] { 220f, 430f, 660f })
            Assert.Contains(gates, g => (g.transform.position - new Vector3(0f, 0f, r)).magnitude < 1f);
        // The wall between the gates stands 50 high; the keep in the middle 34.
        Assert.InRange(PlayBro.GroundAt(220f * Mathf.Cos(0.6f), 220f * Mathf.Sin(0.6f)), 49.9f, 54f);
        Unit u = PlayBro.Place(0f, 0f, 0);
        Assert.InRange(u.transform.position.y, 33.9f, 34.2f);
        // The moat's water rings radius 280; houses, trees and hills are drawn.
        Bounds water = Named("WWater").Single().GetComponent<MeshFilter>().sharedMesh.bounds;
        Assert.InRange(water.extents.x, 280f, 290f);
        // A bridge crosses it on each axis, with no bank wall across the road.
        float gy = PlayBro.GroundAt(0f, 250f);
        foreach (Vector2 p in new[] { new Vector2(280f, 0f), new Vector2(0f, 280f), new Vector2(-280f, 0f), new Vector2(0f, -280f) })
            Assert.InRange(PlayBro.GroundAt(p.x, p.y) - gy, 0.2f, 0.3f);
        Assert.InRange(PlayBro.GroundAt(275.6f, 0f) - gy, -0.1f, 0.3f);
        Assert.True(Named("WPlaster").Count > 50);
        Assert.True(Named("WRoofH").Count > 50);
        Assert.True(Named("WTreeTrunks").Count > 50);
        Assert.NotEmpty(Named("WHill"));
        Assert.True(Named("HouseCols").Single().GetComponents<BoxCollider>().Length > 500);
    }

    [Fact]
    public void BeachLaysSandLagoonPalmsHutsTowersAndItsSeaSlides()
    {
        TestBro.Load("Beach");
        foreach (string part in new[] { "BeachSand", "BeachLagoon", "BeachWet", "BeachTrunk", "BeachLeaf", "BeachThatch", "BeachTowerWhite" })
            Assert.NotEmpty(Named(part));
        // The island's sand holds units at ground height.
        Unit u = PlayBro.Place(0f, 100f, 0);
        Assert.InRange(u.transform.position.y, -0.1f, 0.2f);
        GameObject sea = Named("BeachSea").Single();
        Material m = sea.GetComponent<MeshRenderer>().sharedMaterial;
        Vector2 before = m.mainTextureOffset;
        TestBro.Frames(120);
        Vector2 moved = m.mainTextureOffset - before;
        // Two seconds at (0.004, 0.0025) a second.
        Assert.InRange(moved.x, 0.0075f, 0.0085f);
        Assert.InRange(moved.y, 0.0045f, 0.0055f);
    }

    [Fact]
    public void CandyBuildsHousesRiversBridgesAndOneChunkPerOccupiedCell()
    {
        TestBro.Load("Candy");
        Assert.NotEmpty(Named("CandyBlock"));
        Assert.NotEmpty(Named("CandyRiverA"));
        Assert.NotEmpty(Named("CandyRiverB"));
        // A bridge's waffle deck spans rivA at x = 15, its top 0.43 up.
        float bz = 50f * Mathf.Sin(15f / 60f + 0.4f) - 30f;
        Assert.Contains(Named("CandyBlock6").Single().GetComponent<MeshFilter>().sharedMesh.vertices,
            v => Mathf.Abs(v.y - 0.43f) < 0.01f && (new Vector2(v.x - 15f, v.z - bz)).magnitude < 16f);
        // 150 kisses over ±169 in 70 m cells: one object per cell that got any, named by its
        // cell, its geometry inside that cell, culled around the cell's centre.
        var kisses = Named("CandyKiss_");
        Assert.InRange(kisses.Count, 20, 36);
        Assert.Equal(kisses.Count, kisses.Select(k => k.name).Distinct().Count());
        foreach (GameObject k in kisses)
        {
            string[] ix = k.name.Split('_');
            int cx = int.Parse(ix[1]), cz = int.Parse(ix[2]);
            Bounds b = k.GetComponent<MeshFilter>().sharedMesh.bounds;
            Assert.InRange(b.min.x, cx * 70f - 1f, cx * 70f + 70f);
            Assert.InRange(b.max.x, cx * 70f, cx * 70f + 71f);
            Assert.InRange(b.min.z, cz * 70f - 1f, cz * 70f + 70f);
            Assert.InRange(b.max.z, cz * 70f, cz * 70f + 71f);
            CullBro cull = k.GetComponent<CullBro>();
            Assert.Equal(new Vector3(cx * 70f + 35f, 0f, cz * 70f + 35f), cull.C);
        }
        Assert.Equal(5, Named("CandyDrop").Select(d => d.name.Split('_')[0]).Distinct().Count());
        // A bridge shorter than one 3 m post interval still gets a post at each end.
        MeshBro deck = new MeshBro(), red = new MeshBro(), white = new MeshBro();
        TestBro.Call(typeof(SkibidiWorld), "CandyBridge", deck, red, white, Vector3.zero, new Vector2(1f, 0f), 2f, 6f);
        Assert.All(red.ToMesh("r").vertices.Concat(white.ToMesh("w").vertices), v => Assert.InRange(v.z, -1.2f, 1.2f));
    }

    [Fact]
    public void CandyChunkHidesWhenTheCameraGoesFarAndShowsWhenItComesBack()
    {
        TestBro.Load("Candy");
        Transform cam = DuctTapeBro.MainCamTransform();
        var chunks = TestBro.Root().GetComponentsInChildren<CullBro>(true);
        CullBro near = chunks.OrderBy(c => (c.C - cam.position).sqrMagnitude).First();
        Renderer r = near.GetComponent<Renderer>();
        Vector3 home = cam.position;
        TestBro.Frames(20);
        Assert.True(r.enabled);
        cam.position = near.C + new Vector3(0f, 40f, near.R + 30f);
        TestBro.Frames(20);
        Assert.False(r.enabled);
        cam.position = home;
        TestBro.Frames(20);
        Assert.True(r.enabled);
    }

    [Fact]
    public void SpaceHoldsItsBoxStarsPlanetsAndAsteroids()
    {
        TestBro.Load("Space");
        foreach (string part in new[] { "SpaceSun", "SpaceEarth", "SpaceMoon", "SpaceStarW", "SpaceAsteroid", "SpaceDebris" })
            Assert.NotEmpty(Named(part));
        Assert.Equal(1100 * 12, Named("SpaceStar").Sum(s => s.GetComponent<MeshFilter>().sharedMesh.triangles.Length / 3));
        Assert.NotEmpty(Named("MoundCol"));
        // The box: a floor at the ground and walls at ±241 up to the lid at 410.
        var hits = Physics.RaycastAll(new Vector3(0f, 300f, 0f), Vector3.down, 400f, -1, QueryTriggerInteraction.Ignore);
        Assert.Contains(hits, h => Mathf.Abs(h.point.y) < 0.01f);
        var side = Physics.RaycastAll(new Vector3(0f, 5f, 0f), Vector3.right, 400f, -1, QueryTriggerInteraction.Ignore);
        Assert.Contains(side, h => Mathf.Abs(h.point.x - 240f) < 0.01f);
        Assert.Single(TestBro.Root().GetComponents<NoGravBro>());
    }

    [Fact]
    public void SpaceUnitsFloatAndGravityComesBackWhenTheMapGoes()
    {
        PlayBro.MainMenu();
        Vector3 g = Physics.gravity;
        TestBro.Load("Space");
        Unit u = PlayBro.Place(10f, 10f, 0);
        float y0 = u.transform.position.y;
        PlayBro.Battle(true);
        // Flung up at 5 m/s: on earth it lands in about a second, in space after four.
        u.GetComponentInChildren<Rigidbody>().velocity = new Vector3(0f, 5f, 0f);
        TestBro.Frames(150);
        Assert.True(PlayBro.UnitPos(u).y > y0 + 2f);
        TestBro.Frames(150);
        Assert.InRange(PlayBro.UnitPos(u).y, y0 - 0.1f, y0 + 0.1f);
        // A restart keeps it floaty, the menu brings earth's pull back, and so does a game map.
        MapAsset space = PlayBro.Maps().Single(m => m.Entity.Name == "Space");
        TABSSceneManager.LoadMap(space);
        TestBro.Frames(1);
        Assert.Equal(g * 0.25f, Physics.gravity);
        PlayBro.MainMenu();
        Assert.Equal(g, Physics.gravity);
        TestBro.Load("Space");
        PlayBro.Load("Desert");
        Assert.Equal(g, Physics.gravity);
    }

    [Fact]
    public void ArmiesFarApartAreDrawnTogetherDuringBattleOnly()
    {
        TestBro.Load("Candy");
        Unit a = PlayBro.Place(-100f, -150f, 0), b = PlayBro.Place(100f, -150f, 1);
        float gap = Gap(a, b);
        TestBro.Frames(120);
        Assert.Equal(gap, Gap(a, b), 2);
        PlayBro.Battle(true);
        TestBro.Frames(300);
        float closer = Gap(a, b);
        Assert.True(closer < gap - 5f, gap + " -> " + closer);
        // Both head straight at each other, along x.
        Assert.True(PlayBro.UnitPos(a).x > -100f && PlayBro.UnitPos(b).x < 100f);
        Assert.InRange(PlayBro.UnitPos(a).z, -150.5f, -149.5f);
        PlayBro.Battle(false);
        TestBro.Frames(60);
        float stopped = Gap(a, b);
        TestBro.Frames(120);
        Assert.Equal(stopped, Gap(a, b), 2);
        // Every added map draws its armies in from 35 to 60 m.
        foreach (string map in new[] { "City", "Shibuya", "Walled City", "Beach", "Space", "Snow Valley", "Snow Simulation", "Hell Lava" })
        {
            TestBro.Load(map);
            Assert.InRange(TestBro.Root().GetComponents<YallComeHere>().Single().Engage, 35f, 60f);
        }
    }

    [Fact]
    public void HealthReadsAliveDeadOrUnknownAndOnlyTheLivingDrawEachOtherIn()
    {
        TestBro.Load("Candy");
        Unit a = PlayBro.Place(-100f, -150f, 0), b = PlayBro.Place(100f, -150f, 1), dead = PlayBro.Place(-100f, 0f, 1);
        HealthHandler hp = dead.GetComponent<HealthHandler>();
        Assert.Equal(100f, Convert.ToSingle(YallComeHere.Get(hp, YallComeHere.HpNames)));
        hp.TakeDamage(Vector3.forward, 500f);
        Assert.Equal(0f, Convert.ToSingle(YallComeHere.Get(hp, YallComeHere.HpNames)));
        Assert.Null(YallComeHere.Get(a.transform, YallComeHere.HpNames));
        Assert.Null(YallComeHere.Get(null, YallComeHere.HpNames));
        TestBro.Frames(30);
        Vector3 lies = PlayBro.UnitPos(dead);
        PlayBro.Battle(true);
        TestBro.Frames(300);
        // The dead one, nearer to a than b is, neither pulls a toward it nor is pulled.
        Assert.Equal(lies.x, PlayBro.UnitPos(dead).x, 2);
        Assert.Equal(lies.z, PlayBro.UnitPos(dead).z, 2);
        Assert.InRange(PlayBro.UnitPos(a).z, -150.5f, -149.5f);
        Assert.True(PlayBro.UnitPos(a).x > -95f);
    }

    [Fact]
    public void ChunkCellsAreFlooredSoNegativeAndPositiveSidesSplitAtZero()
    {
        var ch = new ChunkyMeshBro(70f, 1f, 1f);
        Assert.Same(ch.At(0f, 0f), ch.At(69.9f, 69.9f));
        Assert.NotSame(ch.At(0f, 0f), ch.At(70f, 0f));
        Assert.NotSame(ch.At(0f, 0f), ch.At(-0.1f, 0f));
        Assert.NotSame(ch.At(0f, 0f), ch.At(0f, -0.1f));
        Assert.Same(ch.At(-0.1f, -0.1f), ch.At(-69.9f, -69.9f));
    }
}
