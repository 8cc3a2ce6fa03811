/*
 * The snow and lava maps, run as the example host joins them: Snow Valley, Snow Simulation, Hell
 * Lava, sliding on the pond and lava that hurts, then the rules those rest on: IceSlideBro's ice,
 * speed and momentum branches, OuchZonesBro's hot, cold and near-ground rules on the hot-and-cold
 * world, and MountainFogBro's height blend.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SnowHellTests
{
    public SnowHellTests() { TestBro.Start(); }

    static Unit At(float x, float z)
    {
        Unit u = PlayBro.Place(x, z, 0);
        Assert.NotNull(u);
        return u;
    }

    static Rigidbody Body(Unit u) { return u.GetComponentsInChildren<Rigidbody>(true)[0]; }

    static float Speed(Unit u) { Vector3 v = Body(u).velocity; return new Vector2(v.x, v.z).magnitude; }

    static void Shove(Unit u, float vx) { Body(u).velocity = new Vector3(vx, 0f, 0f); }

    static T Part<T>(GameObject root, string name) where T : Component
    {
        return root.GetComponentsInChildren<T>(true).Single(c => c.name == name);
    }

    [Fact]
    public void SnowValleyHasItsPondFogAndSnowfallThatFollowsTheCamera()
    {
        TestBro.Load("Snow Valley");
        GameObject root = TestBro.Root();
        Assert.False(root.GetComponent<SnowValleyBro>().Everest);
        Assert.NotNull(root.GetComponent<IceSlideBro>());
        Assert.NotNull(root.GetComponent<MountainFogBro>());
        Assert.True(Part<MeshRenderer>(root, "IcePond").enabled);
        Assert.True(Part<MeshRenderer>(root, "Cliffs").enabled);
        Assert.Equal(8, root.GetComponentsInChildren<MeshRenderer>(true).Count(r => r.name.StartsWith("Pines")));
        // The pond is a slick slab over the snow floor, out to the ellipse's rim.
        foreach (float x in new[] { 0f, 160f })
        {
            RaycastHit top = Physics.RaycastAll(new Vector3(x, 50f, 0f), Vector3.down, 100f, -1, QueryTriggerInteraction.Ignore)[0];
            Assert.Equal("IceCol", top.collider.name);
            Assert.Equal(0.01f, top.collider.sharedMaterial.dynamicFriction);
        }
        TestBro.Frames(2);
        Assert.Equal(30f, RenderSettings.fogStartDistance);
        Assert.Equal(750f, RenderSettings.fogEndDistance);

        // Flakes fill a 70 m box 31.5 m ahead of the camera, and the sky dome sits on it, wherever it goes.
        Transform cam = Camera.main.transform;
        Vector3[] before = Part<MeshFilter>(root, "Snowfall").sharedMesh.vertices;
        foreach (Vector3 to in new[] { new Vector3(40f, 30f, -20f), new Vector3(-300f, 80f, 250f) })
        {
            cam.position = to;
            TestBro.Frames(1);
            Vector3 c = cam.position + cam.forward * 31.5f;
            Vector3[] flakes = Part<MeshFilter>(root, "Snowfall").sharedMesh.vertices;
            Assert.Equal(2800, flakes.Length);
            Assert.All(flakes, f => Assert.True(Mathf.Abs(f.x - c.x) < 35.2f && Mathf.Abs(f.y - c.y) < 35.2f && Mathf.Abs(f.z - c.z) < 35.2f));
            Assert.Equal(cam.position, Part<Transform>(root, "DawnSky").position);
            Assert.NotEqual(before[0], flakes[0]);
            before = flakes;
        }
    }

    [Fact]
    public void SnowSimulationHasTheWideSnowfieldForestAndFlyingDeer()
    {
        TestBro.Load("Snow Simulation");
        GameObject root = TestBro.Root();
        Assert.True(root.GetComponent<SnowValleyBro>().Everest);
        Assert.DoesNotContain(root.GetComponentsInChildren<Transform>(true), t => t.name == "IcePond");
        Assert.True(root.GetComponentsInChildren<MeshRenderer>(true).Count(r => r.name.StartsWith("Xmas") && r.enabled) >= 4);
        // Snow underfoot 14 km out, and solid trunks only near the middle.
        Assert.Contains(Physics.RaycastAll(new Vector3(14000f, 50f, -14000f), Vector3.down, 100f, -1, QueryTriggerInteraction.Ignore),
            h => h.collider.name == "XCol" && h.point.y == 0f);
        var trunks = root.GetComponentsInChildren<BoxCollider>(true).Where(b => b.name == "XCol" && b.size.x < 1f).ToList();
        Assert.InRange(trunks.Count, 20, 600);
        Assert.All(trunks, b => Assert.True(new Vector2(b.transform.position.x, b.transform.position.z).magnitude < 2000f));
        TestBro.Frames(20);
        Assert.Equal(150f, RenderSettings.fogStartDistance);
        Assert.Equal(9000f, RenderSettings.fogEndDistance);
        Assert.Equal(40000f, Camera.main.farClipPlane);

        // The herd waits minutes before its first flight; cut the wait short.
        SantaDeerBro deer = root.GetComponent<SantaDeerBro>();
        typeof(SantaDeerBro).GetField("wait", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(deer, 0f);
        Transform herd = Part<Transform>(root, "SantaDeer");
        Assert.False(herd.gameObject.activeSelf);
        TestBro.Frames(1);
        Assert.True(herd.gameObject.activeSelf);
        Vector3 a = herd.position;
        TestBro.Frames(60);
        Vector3 b = herd.position;
        Assert.InRange(new Vector2(b.x - a.x, b.z - a.z).magnitude, 17f, 18f);
        Assert.InRange(b.y, 117f, 123f);
        Assert.True(herd.GetComponent<MeshFilter>().sharedMesh.triangles.Length > 0);
    }

    [Fact]
    public void HellLavaHasLavaSpiresAndACaveWithHotZonesOnTheLava()
    {
        TestBro.Load("Hell Lava");
        GameObject root = TestBro.Root();
        Assert.Equal("HellWorld", root.name);
        foreach (string n in new[] { "HellLava", "HellCrust", "HellObsidian", "HellIron", "HellBone", "HellEmber" })
            Assert.True(Part<MeshRenderer>(root, n).enabled, n);
        Assert.NotNull(root.GetComponent<OuchZonesBro>());
        Assert.True(root.GetComponentsInChildren<Light>(true).Length >= 5);
        // Every hot zone lies on the drawn lava and burns at 5; the spawn stays clear.
        Bounds lava = Part<MeshRenderer>(root, "HellLava").bounds;
        Assert.True(OuchZonesBro.Hot.Count > 30);
        Assert.All(OuchZonesBro.Hot, h => { Assert.Equal(5f, h.w); Assert.True(lava.Contains(new Vector3(h.x, 0.12f, h.y))); });
        Assert.DoesNotContain(OuchZonesBro.Hot, h => new Vector2(h.x, h.y).magnitude < h.z + 20f);
        // The cave's stepped base, and spires standing on the floor.
        Assert.Equal(2f, PlayBro.GroundAt(12f, -240f), 3);
        Assert.Equal(4f, PlayBro.GroundAt(0f, -234f), 3);
        Assert.True(root.GetComponentsInChildren<MeshCollider>(true).Length >= 20);
    }

    [Fact]
    public void UnitsOnThePondAreCarriedAlongTheIce()
    {
        TestBro.Load("Snow Valley");
        var units = PlayBro.PlaceArmies(4, 0f, 0f, 15f);
        PlayBro.Battle(true);
        TestBro.Frames(31);
        // The two armies set off toward each other across the pond, and the ice carries them on.
        foreach (Unit u in units) Shove(u, u.Team == 0 ? 4f : -4f);
        Vector3 from = PlayBro.UnitPos(units[0]);
        TestBro.Frames(90);
        foreach (Unit u in units) Assert.InRange(Speed(u), 15f, 16.5f);
        Assert.True(PlayBro.UnitPos(units[0]).x - from.x > 15f);
    }

    [Fact]
    public void LavaBurnsUnitsStandingInItDuringBattleTillTheyDie()
    {
        TestBro.Load("Hell Lava");
        Vector4 pit = OuchZonesBro.Hot.OrderByDescending(h => h.z).First();
        Unit hot = At(pit.x, pit.y), cool = At(0f, 0f);
        TestBro.Frames(40);
        Assert.Equal(100f, TestBro.Health(hot));
        // 25 health per half second of battle on Hell's lava.
        PlayBro.Battle(true);
        TestBro.Frames(32);
        Assert.Equal(75f, TestBro.Health(hot));
        TestBro.Frames(30);
        Assert.Equal(50f, TestBro.Health(hot));
        TestBro.Frames(60);
        Assert.True(hot.Dead);
        Assert.Equal(100f, TestBro.Health(cool));
    }

    [Fact]
    public void IceSlidePushesOnlyOnTheIceOnTheGroundAndBelowTopSpeed()
    {
        TestBro.Load("Snow Valley");
        Unit fast = At(10f, 20f), air = At(0f, 40f);
        // Off the pond, past the boulders of its shore; a second unit keeps the armies from pulling it.
        Assert.Equal(0f, PlayBro.GroundAt(0f, -150f));
        Unit snow = At(0f, -150f);
        At(0f, -180f);
        PlayBro.Battle(true);
        TestBro.Frames(31);
        // Past top speed, and flung 9 m up over the pond: neither is pushed.
        Shove(fast, 20f); Shove(snow, 3f);
        Body(air).position = new Vector3(0f, 9f, 40f);
        Shove(air, 3f);
        TestBro.Frames(30);
        Assert.InRange(Speed(fast), 18f, 20f);
        Assert.InRange(Speed(air), 2.9f, 3.1f);
        Assert.True(Speed(snow) < 0.2f);

        // On the snowfield only the streams are ice, so a unit inside the valley's ellipse gets no push.
        TestBro.Load("Snow Simulation");
        Unit field = At(0f, 0f);
        At(0f, 10f);
        PlayBro.Battle(true);
        TestBro.Frames(31);
        Shove(field, 3f);
        TestBro.Frames(30);
        Assert.True(Speed(field) < 0.2f);
    }

    [Fact]
    public void IceKeepsTheMomentumOfSlidingBodiesUnlessTheyFlyTooFast()
    {
        TestBro.Load("Snow Valley");
        Unit kept = At(-60f, 0f), dropped = At(-60f, 10f), limp = At(-60f, 20f);
        foreach (Unit u in new[] { kept, dropped, limp }) u.GetComponent<HealthHandler>().TakeDamage(Vector3.forward, 1000f);
        PlayBro.Battle(true);
        TestBro.Frames(31);
        Shove(kept, 10f); Shove(dropped, 30f); Shove(limp, 3f);
        TestBro.Frames(12);
        // Something stops them short; the ice pulls the bodies back toward the speed they had.
        Shove(kept, 4f); Shove(dropped, 4f);
        TestBro.Frames(30);
        Assert.True(Speed(kept) > 6f);
        Assert.InRange(Speed(dropped), 3.8f, 4.01f);
        // The dead are not pushed along.
        Assert.InRange(Speed(limp), 2.5f, 3.01f);
    }

    [Fact]
    public void HotZonesBurnByStrengthNearTheGroundAndColdWaterSlows()
    {
        PlayBro.MainMenu();
        PlayBro.Load("Plains");
        TestBro.ClearLog();
        SkibidiWorld.CookHotCold(SceneManager.GetActiveScene());
        Assert.False(TestBro.Logged("faceplanted"));
        Vector4 pool = OuchZonesBro.Hot.First(h => h.w == 1f), cone = OuchZonesBro.Hot.First(h => h.w < 0f);
        Unit wade = At(pool.x, pool.y), hover = At(pool.x + 3f, pool.y);
        // Inside the volcano's circle but past its cone and mound, on the flat.
        Vector2 rim = Enumerable.Range(0, 16).Select(i => new Vector2(cone.x, cone.y) + (cone.z - 3f) * new Vector2(Mathf.Cos(i * 0.3927f), Mathf.Sin(i * 0.3927f)))
            .First(p => PlayBro.GroundAt(p.x, p.y) < 1f);
        Unit flank = At(rim.x, rim.y);
        Body(hover).isKinematic = true;
        Body(hover).position = new Vector3(pool.x + 3f, 3f, pool.y);

        // The water path and a spring, a hop platform 3 m over the path, and plain ground beside.
        Vector4 spring = OuchZonesBro.Cold.OrderBy(c => c.x).First();
        Assert.Equal(3f, PlayBro.GroundAt(0f, 0f), 3);
        Assert.Equal(0f, PlayBro.GroundAt(spring.x - spring.z - 5f, spring.y));
        Unit path = At(0f, -30f), well = At(spring.x, spring.y), deck = At(0f, 0f), dry = At(spring.x - spring.z - 5f, spring.y);

        PlayBro.Battle(true);
        TestBro.Frames(32);
        Assert.Equal(95f, TestBro.Health(wade));
        Assert.Equal(100f, TestBro.Health(hover));
        Assert.Equal(100f, TestBro.Health(flank));
        foreach (Unit u in new[] { path, well, deck, dry }) Shove(u, 5f);
        TestBro.Frames(6);
        Assert.True(Speed(path) < 0.8f * Speed(dry));
        Assert.True(Speed(well) < 0.8f * Speed(dry));
        Assert.Equal(Speed(dry), Speed(deck), 3);
    }

    [Fact]
    public void MountainFogTightensWithCameraHeightAtAnEasedPace()
    {
        TestBro.Load("Snow Simulation");
        // Once the camera's height limit is lifted.
        TestBro.Frames(20);
        Transform cam = Camera.main.transform;
        cam.position = new Vector3(0f, 3000f, 0f);
        TestBro.Frames(150);
        Assert.Equal(90f, RenderSettings.fogStartDistance, 2);
        Assert.Equal(6300f, RenderSettings.fogEndDistance, 1);
        // Halfway up the blend: half a second moves it a quarter, a second gets there.
        cam.position = new Vector3(0f, 1150f, 0f);
        TestBro.Frames(30);
        Assert.Equal(105f, RenderSettings.fogStartDistance, 1);
        TestBro.Frames(60);
        Assert.Equal(120f, RenderSettings.fogStartDistance, 2);
        Assert.Equal(7650f, RenderSettings.fogEndDistance, 1);
        cam.position = new Vector3(0f, 100f, 0f);
        TestBro.Frames(90);
        Assert.Equal(150f, RenderSettings.fogStartDistance);
        Assert.Equal(9000f, RenderSettings.fogEndDistance);
    }
}
