/*
 * The three worlds with no map entry (SkibidiWorld.CookEndGame, CookPool with its streamed
 * Level37Bro rooms, CookHotCold with OuchZonesBro and FoggyBro), each built on a game scene loaded
 * through the game, and the animated fire HotFlameBro. Then the rules they rest on: the pool
 * rooms' streaming, TileGeo's faces and FoggyBro's side blend.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class UnlistedTests
{
    public UnlistedTests() { TestBro.Start(); }

    static readonly Color Mid = new Color(0.58f, 0.46f, 0.58f), Hot = new Color(0.72f, 0.38f, 0.40f), Cold = new Color(0.44f, 0.54f, 0.76f);

    /// <summary>A game scene loaded from the main menu, as the unlisted worlds are meant to be built on.</summary>
    static Scene Plains()
    {
        TestBro.Load("Plains");
        return SceneManager.GetActiveScene();
    }

    static GameObject Kid(GameObject root, string name)
    {
        Transform t = root.GetComponentsInChildren<Transform>(true).FirstOrDefault(k => k.name == name);
        return t == null ? null : t.gameObject;
    }

    static List<GameObject> Rooms(GameObject root)
    {
        return root.GetComponentsInChildren<Level37Bro>(true).Single().GetComponentsInChildren<Transform>(true)
            .Where(t => t.name.StartsWith("Pool_")).Select(t => t.gameObject).ToList();
    }

    static Mesh MeshOf(GameObject room, string part) { return Kid(room, part).GetComponent<MeshFilter>().sharedMesh; }

    /// <summary>Everything a room is made of: its meshes' corners and its colliders' places.</summary>
    static string Sig(GameObject room)
    {
        return string.Join("|", room.GetComponentsInChildren<MeshFilter>(true).Select(f => f.name + ":" + string.Join(",", f.sharedMesh.vertices)))
            + string.Join("|", room.GetComponentsInChildren<Collider>(true).Select(c => c.GetType().Name + c.bounds.center + c.bounds.size));
    }

    static void Near(Color want, Color got)
    {
        Assert.True(Mathf.Abs(want.r - got.r) < 0.002f && Mathf.Abs(want.g - got.g) < 0.002f && Mathf.Abs(want.b - got.b) < 0.002f,
            "want " + want + ", got " + got);
    }

    /// <summary>Steps frames one at a time; the fog must come no farther from the colour it eases toward.</summary>
    static void Ease(Color toward, int frames)
    {
        for (int f = 0; f < frames; f++)
        {
            float was = Mathf.Abs(RenderSettings.fogColor.r - toward.r);
            TestBro.Frames(1);
            Assert.True(Mathf.Abs(RenderSettings.fogColor.r - toward.r) <= was + 1e-5f, "fog set back on a frame: " + RenderSettings.fogColor);
        }
    }

    static void Built(string name, string cooked)
    {
        if (cooked != null) Assert.True(TestBro.Logged(cooked), cooked);
        Assert.False(TestBro.Logged("faceplanted"), string.Join("\n", TestBro.Log.Where(l => l.Contains("faceplanted"))));
        Assert.Equal(name, TestBro.Root().name);
    }

    [Fact]
    public void EndGameBuildsItsWastelandOnALoadedScene()
    {
        Scene s = Plains();
        SkibidiWorld.CookEndGame(s);
        TestBro.Frames(1);
        Built("EndGameWorld", "End Game is cooked");
        GameObject root = TestBro.Root();
        var parts = root.GetComponentsInChildren<MeshRenderer>(true).Select(r => r.name).ToList();
        Assert.Equal(new[] { "EGMud", "EGOuter", "EGCrater", "EGDebris", "EGRust", "EGMetalA", "EGShip", "EGShipGlow", "EGShipLight", "EGHill", "EGSun", "EGEmber" }, parts);
        // The game's own scenery is hidden; the warm haze is the world's.
        Assert.All(s.GetRootGameObjects().Where(r => r != root).SelectMany(r => r.GetComponentsInChildren<Renderer>(true)), r => Assert.False(r.enabled));
        Near(new Color(0.5f, 0.4f, 0.34f), RenderSettings.fogColor);
        // A 70 m wall stands at each edge, 276 m out; the cliff's collidable step 15.5 m up at x = -208.
        Assert.Equal(65f, PlayBro.GroundAt(-276f, 0f), 3);
        Assert.Equal(65f, PlayBro.GroundAt(0f, 276f), 3);
        Assert.Equal(17f, PlayBro.GroundAt(-208f, 0f), 3);
        // The mud's slab reaches out under the far hills, past the game's own ground.
        Assert.Contains(Physics.RaycastAll(new Vector3(1000f, 50f, 1000f), Vector3.down, 100f, -1, QueryTriggerInteraction.Ignore), h => Mathf.Abs(h.point.y) < 0.01f);
        var units = PlayBro.PlaceArmies(4, 0f, 0f, 20f);
        PlayBro.Battle(true);
        TestBro.Frames(120);
        Assert.All(units, u => { Assert.InRange(PlayBro.UnitPos(u).y, -0.1f, 0.3f); Assert.Equal(100f, TestBro.Health(u)); });
        Assert.Empty(Host.Errors);
        // On a scene whose ground stands 100 m up, the edge walls stand on that ground too.
        s = Plains();
        s.GetRootGameObjects().Single(r => r.name == "Ground").transform.position += Vector3.up * 100f;
        SkibidiWorld.CookEndGame(s);
        TestBro.Frames(1);
        Assert.Equal(165f, PlayBro.GroundAt(-276f, 0f), 3);
    }

    [Fact]
    public void PoolBuildsItsRoomsAndStreamsOneUnderAFarUnit()
    {
        Scene s = Plains();
        SkibidiWorld.CookPool(s);
        TestBro.Frames(1);
        Built("Level37World", null);
        GameObject root = TestBro.Root();
        // The 6 x 6 rooms round the middle, each 48 m with its floor, water and ceiling.
        var rooms = Rooms(root);
        Assert.Equal(36, rooms.Count);
        GameObject room = Kid(root, "Pool_-2_1");
        Assert.Equal(new Vector3(-96f, 0f, 48f), room.transform.position);
        foreach (string part in new[] { "Floor", "Water", "Ceiling", "Walls" }) Assert.NotNull(Kid(room, part));
        // One unit in the rooms, one 400 m out, past the game's own ground, on the pool's floor slab.
        Unit near = PlayBro.Place(10f, 10f, 0), far = PlayBro.Place(400f, 10f, 1);
        Assert.NotNull(far);
        PlayBro.Battle(true);
        TestBro.Frames(150);
        Assert.NotNull(Kid(root, "Pool_8_0"));
        Assert.All(new[] { near, far }, u => { Assert.InRange(PlayBro.UnitPos(u).y, -0.1f, 0.3f); Assert.Equal(100f, TestBro.Health(u)); });
        // The green haze closes in to the load radius: 3 rooms past the camera's 45 m height.
        Near(new Color(0.36f, 0.47f, 0.42f), RenderSettings.fogColor);
        Assert.Equal(45f + 3 * 48f, RenderSettings.fogEndDistance, 2);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void HotColdBuildsBothHalvesWhereLavaBurnsAndWaterDoesNot()
    {
        Scene s = Plains();
        SkibidiWorld.CookHotCold(s);
        TestBro.Frames(1);
        Built("HotColdWorld", "Hot&Cold is cooked");
        GameObject root = TestBro.Root();
        Assert.NotNull(root.GetComponent<OuchZonesBro>());
        foreach (string part in new[] { "HCGroundHot", "HCGroundCold", "HCVolcano", "HCIce", "HCLava", "HCWater", "HCFence" })
            Assert.NotNull(Kid(root, part));
        // A unit in a lava pool (w 1), one on a bright lava spot (w 5), one inside a volcano's keep-clear
        // circle (w -1) and one in a cold spring.
        Vector4 pool = OuchZonesBro.Hot.First(h => h.w == 1f), spot = OuchZonesBro.Hot.First(h => h.w == 5f);
        Vector4 volcano = OuchZonesBro.Hot.First(h => h.w < 0f), spring = OuchZonesBro.Cold.First();
        Unit inPool = PlayBro.Place(pool.x, pool.y, 0), onSpot = PlayBro.Place(spot.x, spot.y, 1);
        Unit byVolcano = PlayBro.Place(volcano.x + volcano.z - 3f, volcano.y, 0), inSpring = PlayBro.Place(spring.x, spring.y, 1);
        PlayBro.Battle(true);
        TestBro.Frames(61);
        // Two 0.5 s ticks: 5 per tick in the pool, 25 on the spot.
        Assert.Equal(90f, TestBro.Health(inPool));
        Assert.Equal(50f, TestBro.Health(onSpot));
        Assert.Equal(100f, TestBro.Health(byVolcano));
        Assert.Equal(100f, TestBro.Health(inSpring));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void HotFlameGivesThreeGlowingCubesThatMoveEveryFrame()
    {
        TestBro.Load("Space");
        GameObject fire = new GameObject("Fire");
        fire.transform.position = new Vector3(3f, 2f, 4f);
        fire.AddComponent<HotFlameBro>();
        TestBro.Frames(1);
        Transform[] f = fire.GetComponentsInChildren<MeshRenderer>(true).Select(r => r.transform).ToArray();
        Assert.Equal(3, f.Length);
        foreach (Transform k in f)
        {
            Assert.Same(SkibidiWorld.CubeMesh, k.GetComponent<MeshFilter>().sharedMesh);
            Material m = k.GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Equal("Unlit/Color", m.shader.name);
            Near(new Color(1f, 0.55f, 0.1f), m.color);
        }
        for (int n = 0; n < 3; n++)
        {
            var was = f.Select(k => (k.localPosition, k.localScale, k.localRotation)).ToArray();
            TestBro.Frames(1);
            for (int k = 0; k < 3; k++)
            {
                // Stacked 0.35 m apart from 0.8 m up, narrower upward, each wiggling, stretching and spinning.
                Assert.Equal(2.8f + k * 0.35f, f[k].position.y, 3);
                Assert.Equal(0.38f - k * 0.08f, f[k].localScale.x, 3);
                Assert.InRange(f[k].localScale.y, 0.4f, 1f);
                Assert.InRange(Vector3.Distance(f[k].position, new Vector3(3f, f[k].position.y, 4f)), 0f, 0.2f);
                Assert.NotEqual(was[k].localPosition, f[k].localPosition);
                Assert.NotEqual(was[k].localScale, f[k].localScale);
                Assert.True(Quaternion.Angle(was[k].localRotation, f[k].localRotation) > 1f);
            }
        }
        UnityEngine.Object.Destroy(fire);
    }

    [Fact]
    public void PoolRoomsBuildThreeAPassNearestFirstDropFarOnesAndComeBackTheSame()
    {
        Scene s = Plains();
        SkibidiWorld.CookPool(s);
        GameObject root = TestBro.Root();
        var before = Rooms(root).ToDictionary(r => r.name, Sig);
        PlayBro.Place(400f, 10f, 0);
        // The camera wants 13 more rooms round its focus, the unit 9 round itself (cells 7..9 by -1..1).
        var steps = new List<int>();
        int n = 36;
        bool unitWaited = false;
        for (int f = 0; f < 150; f++)
        {
            TestBro.Frames(1);
            int m = Rooms(root).Count;
            if (m == n) continue;
            steps.Add(m - n);
            n = m;
            if (n == 48) unitWaited = Kid(root, "Pool_8_0") == null;
        }
        Assert.Equal(new[] { 3, 3, 3, 3, 3, 3, 3, 1 }, steps);
        Assert.True(unitWaited, "the rooms nearest the focus come first");
        // The camera flies far off: the rooms round it go, the unit's stay.
        Transform cam = Camera.main.transform;
        Vector3 home = cam.position;
        cam.position = new Vector3(0f, 20f, 2000f);
        TestBro.Frames(10);
        Assert.DoesNotContain(Rooms(root), r => before.ContainsKey(r.name));
        Assert.Equal(9, Rooms(root).Count(r => r.transform.position.x >= 7 * 48f));
        // Back home every room comes back as it was.
        cam.position = home;
        TestBro.Frames(200);
        Assert.All(before, kv => Assert.Equal(kv.Value, Sig(Kid(root, kv.Key))));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PoolRoomFacesTurnTheWayTheyAreSeen()
    {
        Scene s = Plains();
        SkibidiWorld.CookPool(s);
        GameObject root = TestBro.Root();
        GameObject hub = Kid(root, "Pool_0_0"), stair = Kid(root, "Pool_0_1");
        // Floors face up, ceilings down, the stair room's ring of ceiling quads too.
        Assert.All(MeshOf(hub, "Floor").normals, v => Assert.True(v.y > 0.99f));
        Assert.All(MeshOf(hub, "Ceiling").normals, v => Assert.True(v.y < -0.99f));
        Assert.All(MeshOf(stair, "Ceiling").normals, v => Assert.True(v.y < -0.99f));
        // The stairwell shaft over the ceiling (radius 9 round the room's middle) faces its axis.
        Mesh walls = MeshOf(stair, "Walls");
        Vector3[] vs = walls.vertices, ns = walls.normals;
        var axis = new Vector2(24f, 24f);
        var shaft = Enumerable.Range(0, vs.Length).Where(i => vs[i].y > 14.01f && Mathf.Abs((new Vector2(vs[i].x, vs[i].z) - axis).magnitude - 9f) < 0.01f).ToList();
        Assert.NotEmpty(shaft);
        Assert.All(shaft, i => Assert.True(Vector2.Dot(new Vector2(ns[i].x, ns[i].z), (axis - new Vector2(vs[i].x, vs[i].z)).normalized) > 0.95f));
        // The water carries its tint; rooms with no lamp strips get no empty Lamps object.
        Mesh water = MeshOf(stair, "Water");
        Assert.Equal(Enumerable.Repeat(new Color(0.05f, 0.55f, 0.5f, 0.38f), water.vertexCount), water.colors);
        var rooms = Rooms(root);
        Assert.InRange(rooms.Count(r => Kid(r, "Lamps") != null), 1, rooms.Count - 1);
        Assert.All(root.GetComponentsInChildren<MeshFilter>(true), mf => Assert.True(mf.sharedMesh.vertexCount > 0));
    }

    [Fact]
    public void TileGeoFacesTheAskedWayWhateverTheCornerOrder()
    {
        var g = new TileGeo();
        Assert.Null(g.ToMesh());
        // Corners in either order along x still face the asked way.
        g.Up(4f, 0f, 0f, 4f, 1f);
        Assert.All(g.ToMesh().normals, v => Assert.True(v.y > 0.99f));
        g = new TileGeo();
        g.Down(0f, 0f, 4f, 4f, 1f);
        Assert.All(g.ToMesh().normals, v => Assert.True(v.y < -0.99f));
        // A quad's front is along Cross(b - a, c - a): the same corners the other way round flip it.
        Vector3 a = Vector3.zero, b = new Vector3(0f, 1f, 0f), c = new Vector3(1f, 1f, 0f), d = new Vector3(1f, 0f, 0f);
        g = new TileGeo();
        g.Quad(a, b, c, d);
        g.Quad(a, d, c, b);
        Vector3[] q = g.ToMesh().normals;
        Assert.All(q.Take(4), v => Assert.Equal(-1f, v.z, 3));
        Assert.All(q.Skip(4), v => Assert.Equal(1f, v.z, 3));
        // A column faces out, with a lid facing up; a box faces out on every side.
        g = new TileGeo();
        g.Cylinder(5f, 5f, 2f, 0f, 3f, false);
        Mesh col = g.ToMesh();
        Vector3[] cv = col.vertices, cn = col.normals;
        for (int i = 0; i < cv.Length; i++)
        {
            if (Mathf.Abs(cn[i].y) > 0.99f) Assert.True(cn[i].y > 0f && cv[i].y == 3f);
            else Assert.True(Vector3.Dot(cn[i], new Vector3(cv[i].x - 5f, 0f, cv[i].z - 5f)) > 1.9f);
        }
        g = new TileGeo { Tint = Color.red };
        g.Box(new Vector3(1f, 1f, 1f), new Vector3(3f, 2f, 4f));
        Mesh box = g.ToMesh();
        Vector3 mid = new Vector3(2f, 1.5f, 2.5f);
        Vector3[] bv = box.vertices, bn = box.normals;
        Assert.Equal(24, bv.Length);
        for (int i = 0; i < bv.Length; i++) Assert.True(Vector3.Dot(bn[i], bv[i] - mid) > 0.49f);
        Assert.All(box.colors, k => Assert.Equal(Color.red, k));
        // Each call gives a new mesh from the same buffers.
        Mesh again = g.ToMesh();
        Assert.NotSame(box, again);
        Assert.Equal(bv, again.vertices);
    }

    [Fact]
    public void HotColdFogTakesTheColourOfTheCamerasSide()
    {
        Scene s = Plains();
        SkibidiWorld.CookHotCold(s);
        Transform cam = Camera.main.transform;
        TestBro.Frames(5);
        // Over the water path it is the world's own mauve, halfway between the two sides.
        Near(Mid, RenderSettings.fogColor);
        // It eases at half the way per second: a quarter second over the hot half goes an eighth,
        // frame by frame, never set back by the sky's own re-applying.
        cam.position = new Vector3(-150f, 45f, -90f);
        Ease(Hot, 15);
        Near(Color.Lerp(Hot, Cold, 0.375f), RenderSettings.fogColor);
        Ease(Hot, 60);
        Near(Hot, RenderSettings.fogColor);
        cam.position = new Vector3(150f, 45f, -90f);
        TestBro.Frames(150);
        Near(Cold, RenderSettings.fogColor);
        // Inside 100 m of the centre line the blend follows x.
        cam.position = new Vector3(-50f, 45f, -90f);
        TestBro.Frames(120);
        Near(Color.Lerp(Hot, Cold, 0.25f), RenderSettings.fogColor);
    }
}
