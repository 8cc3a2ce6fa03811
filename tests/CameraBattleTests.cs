/*
 * The battle state and unit positions, the camera reach, the backup free camera and the sky, fog,
 * light and hidden scenery, run as the example joins them: a map loaded by name, units placed, a
 * battle started, frames stepped and keys pressed. Then the rules they rest on:
 * MapDealerBro.KindOf, HideBro's ground pick and what Hide spares, UnitsBro.AnyIn and LightBro's
 * once-per-object undo.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CameraBattleTests
{
    public CameraBattleTests() { TestBro.Start(); }

    static readonly string[] Added = { "City", "Shibuya", "Walled City", "Beach", "Candy", "Space", "Snow Valley", "Snow Simulation", "Hell Lava" };

    static bool Near(Vector3 a, Vector3 b, float tol) { return (a - b).magnitude <= tol; }

    static void Keys(int frames, string spec) { PlayBro.Run(frames, PlayBro.ParseKeys(spec)); }

    static CameraMovement Move() { return Object.FindObjectsOfType<CameraMovement>().Single(); }

    static float Get(object o, string name) { return (float)TestBro.Field(o, name); }

    static void Set(object o, string name, float v)
    {
        o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, v);
    }

    static Light Sun() { return Object.FindObjectsOfType<Light>().Single(l => l.type == LightType.Directional); }

    /// <summary>A plain box on the active scene: a renderer, and a collider (a trigger or not) unless trigger is null.</summary>
    static GameObject Box(string name, Vector3 pos, Vector3 size, bool? trigger)
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.transform.position = pos;
        go.transform.localScale = size;
        if (trigger == null) Object.DestroyImmediate(go.GetComponent<BoxCollider>());
        else go.GetComponent<BoxCollider>().isTrigger = trigger.Value;
        return go;
    }

    sealed class KillVolume : MonoBehaviour { }
    sealed class PlacementMarker : MonoBehaviour { }

    // ---- the jobs, as a player runs them ----

    [Fact]
    public void EveryMapFollowsTheBattleAndTracksOnePositionPerUnit()
    {
        List<Unit> units = null;
        foreach (string map in Added)
        {
            TestBro.Load(map);
            units = PlayBro.PlaceArmies(2, 0f, 0f, 20f);
            Assert.Equal(2, units.Count);
            // A second health component on a unit's body is still the same unit.
            units[0].GetComponentInChildren<Rigidbody>().gameObject.AddComponent<HealthHandler>();
            TestBro.Frames(20);
            Assert.False(SkibidiWorld.Battle, map);
            PlayBro.Battle(true);
            TestBro.Frames(20);
            Assert.True(SkibidiWorld.Battle, map);
            Assert.Equal(2, UnitsBro.Pos.Count);
            foreach (Unit u in units) Assert.Contains(UnitsBro.Pos, p => Near(p, PlayBro.UnitPos(u), 1f));
            // The camera helpers are there on every map: far clip raised, the hint shown.
            Assert.True(Camera.main.farClipPlane >= 9000f, map);
            Assert.Contains(Host.Labels, l => l.Contains("[F6] = backup free camera"));
        }
        // Moved and removed units show in the next refresh; the flag drops when the battle ends.
        Rigidbody body = units[1].GetComponentInChildren<Rigidbody>();
        body.transform.position += new Vector3(0f, 0f, 30f);
        Object.Destroy(units[0].gameObject);
        PlayBro.Battle(false);
        TestBro.Frames(20);
        Assert.False(SkibidiWorld.Battle);
        Assert.Single(UnitsBro.Pos);
        Assert.True(Near(UnitsBro.Pos[0], PlayBro.UnitPos(units[1]), 1f));
    }

    [Fact]
    public void CameraReachIsRaisedHeldScaledByF8ResetByF7AndRestoredOnDestroy()
    {
        TestBro.Load("Space");
        PlayBro.PlaceArmies(2, 0f, 0f, 20f);
        PlayBro.Battle(true);
        TestBro.Frames(20);
        Camera cam = Camera.main;
        CameraMovement mv = Move();
        Assert.Equal(9000f, cam.farClipPlane);
        Assert.Equal(0.6f, cam.nearClipPlane);
        Assert.Equal(120f * 200f, Get(mv, "m_maxHeight"));
        // Map half 300: 300 × 1.6 + 400.
        Assert.Equal(880f, Get(mv, "m_mapRadius"));
        Assert.Equal(880f * 880f, Get(mv, "m_mapRadiusSqr"));
        Assert.Equal(1f, Get(mv, "mapRadiusYMultiplier"));
        // The game's camera now goes where it was pulled back from before.
        Vector3 far = new Vector3(0f, 600f, -850f);
        cam.transform.position = far;
        TestBro.Frames(1);
        Assert.True(Near(cam.transform.position, far, 0.01f));

        // The game writes its own limits back; they are pushed out again (before the next scan).
        Set(mv, "m_maxHeight", 120f);
        TestBro.Frames(7);
        Assert.Equal(24000f, Get(mv, "m_maxHeight"));
        Set(mv, "m_mapRadius", 250f);
        cam.farClipPlane = 1000f;
        TestBro.Frames(16);
        Assert.Equal(880f, Get(mv, "m_mapRadius"));
        Assert.Equal(9000f, cam.farClipPlane);

        // F8 scales from the original again, not from the scaled value.
        Keys(1, "F8@1");
        Assert.Equal(120f * 500f, Get(mv, "m_maxHeight"));
        Keys(2, "F9@1,F10@2");
        Assert.True(TestBro.Logged("[Probe] hits="));
        Assert.True(TestBro.Logged("[CamDump] done"));
        Keys(1, "F7@1");
        Assert.True(TestBro.Logged("[Cam] reset limits"));
        Assert.Equal(120f, Get(mv, "m_maxHeight"));
        // The next scan takes the field up again, at the raised scale.
        TestBro.Frames(190);
        Assert.Equal(120f * 500f, Get(mv, "m_maxHeight"));

        Object.Destroy(TestBro.Root().GetComponent<ZoomOutBro>());
        TestBro.Frames(1);
        Assert.Equal(120f, Get(mv, "m_maxHeight"));
        Assert.Equal(1200f, cam.farClipPlane);
        Assert.Equal(0.3f, cam.nearClipPlane);
    }

    [Fact]
    public void F6FliesTheCameraAndGivesItBackOnF6AndAtTheBattlesEnd()
    {
        TestBro.Load("Space");
        PlayBro.PlaceArmies(2, 0f, 0f, 20f);
        PlayBro.Battle(true);
        TestBro.Frames(20);
        Transform cam = Camera.main.transform;
        Vector3 p0 = cam.position;
        Quaternion r0 = cam.rotation;

        // F6, then W for half a second at 80 m/s: 40 m straight ahead.
        Keys(31, "F6@1,W@2-31");
        Assert.True(Near(cam.position, p0 + r0 * Vector3.forward * 40f, 0.05f));
        Assert.Contains(Host.Labels, l => l.StartsWith("FREE CAM"));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        // Shift is four times as fast: E for a quarter second lifts it 80 m; Alt is a fifth.
        Vector3 p1 = cam.position;
        Keys(15, "LeftShift@1-15,E@1-15");
        Assert.True(Near(cam.position, p1 + Vector3.up * 80f, 0.05f));
        p1 = cam.position;
        Keys(15, "LeftAlt@1-15,LeftArrow@1-15");
        Assert.True(Near(cam.position, p1 - r0 * Vector3.right * 4f, 0.05f));
        // The mouse turns it: 0.15° per unit of raw axis × 16.67.
        Host.MouseDelta = new Vector2(12f, 0f);
        TestBro.Frames(1);
        Assert.True(Near(cam.forward, Quaternion.Euler(0f, 30f, 0f) * (r0 * Vector3.forward), 0.01f));

        Keys(1, "F6@1");
        Assert.True(Near(cam.position, p0, 0.01f));
        Assert.True(cam.rotation == r0);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        // On again, then the battle ends: the camera is given back.
        Keys(20, "F6@2,S@3-20");
        Assert.False(Near(cam.position, p0, 1f));
        PlayBro.Battle(false);
        TestBro.Frames(20);
        Assert.True(Near(cam.position, p0, 0.01f));
        Assert.DoesNotContain(Host.Labels, l => l.StartsWith("FREE CAM"));
    }

    [Fact]
    public void SkyFogLightsAndHiddenSceneryAreSetHeldAndPutBack()
    {
        PlayBro.MainMenu();
        PlayBro.Load("Simulation");
        string own = PlayBro.Settings(), ownSun = PlayBro.SunAndCamera();

        TestBro.Load("Hell Lava");
        PlayBro.PlaceArmies(2, 0f, 0f, 20f);
        PlayBro.Battle(true);
        TestBro.Frames(2);
        GameObject root = TestBro.Root();
        Scene scene = SceneManager.GetActiveScene();
        Assert.True(RenderSettings.fogColor == new Color(0.3f, 0.07f, 0.03f));
        Assert.Equal(90f, RenderSettings.fogStartDistance, 3);
        Assert.Equal(1950f, RenderSettings.fogEndDistance, 3);
        Assert.True(RenderSettings.ambientLight == new Color(0.45f, 0.2f, 0.12f));
        Assert.Equal(CameraClearFlags.Color, Camera.main.clearFlags);
        Assert.True(Camera.main.backgroundColor == new Color(0.2f, 0.04f, 0.02f));
        Assert.Equal(600f, QualitySettings.shadowDistance);
        // The sun is changed, then dimmed and tinted by the map.
        Light sun = Sun();
        Assert.Equal(0.55f, sun.intensity, 4);
        Assert.True(sun.color == new Color(1f, 0.55f, 0.35f));
        // The borrowed scene's scenery is hidden; units keep showing.
        var mine = root.GetComponentsInChildren<Renderer>(true).Concat(Object.FindObjectsOfType<Unit>()
            .SelectMany(u => u.GetComponentsInChildren<Renderer>(true))).ToList();
        var theirs = scene.GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<Renderer>(true))
            .Where(r => !mine.Contains(r)).ToList();
        Assert.All(theirs, r => Assert.False(r.enabled && r.gameObject.activeInHierarchy, r.name));
        Assert.All(mine, r => Assert.True(r.enabled));

        // Something resets the fog, the sun and a tree: all taken back on the next passes.
        RenderSettings.fogColor = Color.white;
        sun.intensity = 1f;
        Renderer trunk = theirs.First(r => r.name == "Trunk");
        trunk.enabled = true;
        TestBro.Frames(100);
        Assert.True(RenderSettings.fogColor == new Color(0.3f, 0.07f, 0.03f));
        Assert.Equal(0.55f, sun.intensity, 4);
        Assert.False(trunk.enabled);

        // The game's own map on the same scene: everything as it was.
        PlayBro.Load("Simulation");
        TestBro.Frames(1);
        Assert.True(root == null);
        Assert.Equal(own, PlayBro.Settings());
        Assert.Equal(ownSun, PlayBro.SunAndCamera());
        Assert.All(theirs, r => Assert.True(r.enabled && r.gameObject.activeInHierarchy, r.name));
    }

    // ---- the rules they rest on ----

    [Fact]
    public void KindOfKnowsOnlyTheAddedAssetsInTheirOrder()
    {
        var all = PlayBro.Maps();
        var added = all.Skip(all.Count - 9).ToList();
        Assert.Equal(new[] { WhichMapBro.City, WhichMapBro.Shibuya, WhichMapBro.Walled, WhichMapBro.Beach, WhichMapBro.Candy,
            WhichMapBro.Space, WhichMapBro.Snow, WhichMapBro.Everest, WhichMapBro.Hell }, added.Select(MapDealerBro.KindOf));
        // The game's map on the same scene, a look-alike asset and no asset at all are none of them.
        Assert.Equal(WhichMapBro.None, MapDealerBro.KindOf(all.First(m => m.MapName == "Simulation")));
        MapAsset copy = ScriptableObject.CreateInstance<MapAsset>();
        copy.MapName = added[0].MapName;
        Assert.Equal(WhichMapBro.None, MapDealerBro.KindOf(copy));
        Assert.Equal(WhichMapBro.None, MapDealerBro.KindOf(null));
        var assets = MapDealerBro.Assets;
        try { MapDealerBro.Assets = null; Assert.Equal(WhichMapBro.None, MapDealerBro.KindOf(added[0])); }
        finally { MapDealerBro.Assets = assets; }
    }

    [Fact]
    public void GroundIsTheLargestSolidColliderUnderTheOrigin()
    {
        PlayBro.MainMenu();
        Scene scene = PlayBro.Load("Plains");
        Collider ground = scene.GetRootGameObjects().Single(r => r.name == "Ground").GetComponent<Collider>();
        // A crate on top is hit first and a cellar box last; a wide trigger is no ground.
        Box("Crate", new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 2f), false);
        Box("Cellar", new Vector3(0f, -20f, 0f), new Vector3(2f, 2f, 2f), false);
        Box("Mist", new Vector3(0f, 20f, 0f), new Vector3(3000f, 5f, 3000f), true);
        GroundBro g = HideBro.Begin(scene);
        Assert.True(g.found);
        Assert.Same(ground, g.collider);
        Assert.Equal(0f, g.y, 3);
        Assert.Equal(8, g.layer);
        // A wider slab lower down wins over the ground.
        GameObject deep = Box("Deep", new Vector3(0f, -5f, 0f), new Vector3(1000f, 1f, 1000f), false);
        g = HideBro.Begin(scene);
        Assert.Same(deep.GetComponent<Collider>(), g.collider);
        Assert.Equal(-4.5f, g.y, 3);
        // Nothing solid under the origin: no ground.
        foreach (Collider c in Object.FindObjectsOfType<Collider>()) c.enabled = false;
        Assert.False(HideBro.Begin(scene).found);
    }

    [Fact]
    public void HideSparesGameplayTheGroundLowFlatCollidersAndPlainTriggers()
    {
        PlayBro.MainMenu();
        Scene scene = PlayBro.Load("Plains");
        // A thick ground: being the ground spares it, not being low and flat.
        GameObject ground = scene.GetRootGameObjects().Single(r => r.name == "Ground");
        ground.transform.position = new Vector3(0f, -5f, 0f);
        ground.transform.localScale = new Vector3(600f, 10f, 600f);
        HideBro.Begin(scene);
        // Gameplay by name, by the unit component, by a body, by a placement behaviour; a unit.
        var kept = new[] { "UnitBox", "Guard", "Crate", "Marker" }
            .Select((n, i) => Box(n, new Vector3(5f + 3f * i, 3f, 5f), new Vector3(1f, 6f, 1f), false)).ToList();
        kept[1].AddComponent<Unit>();
        kept[2].AddComponent<Rigidbody>();
        kept[3].AddComponent<PlacementMarker>();
        kept.Add(PlayBro.Place(0f, 0f, 0).gameObject);
        GameObject slab = Box("Slab", new Vector3(20f, 0.5f, 5f), new Vector3(4f, 1f, 4f), false);
        GameObject wall = Box("Wall", new Vector3(25f, 1.5f, 5f), new Vector3(4f, 3f, 1f), false);
        GameObject zone = Box("Zone", new Vector3(30f, 1f, 5f), new Vector3(4f, 2f, 4f), true);
        GameObject kill = Box("Zone", new Vector3(35f, 1f, 5f), new Vector3(4f, 2f, 4f), true);
        KillVolume kv = kill.AddComponent<KillVolume>();
        GameObject water = scene.GetRootGameObjects().Single(r => r.name == "Water");

        HideBro.Hide(scene, null);
        foreach (GameObject k in kept)
        {
            Assert.All(k.GetComponentsInChildren<Renderer>(true), r => Assert.True(r.enabled, k.name));
            Assert.All(k.GetComponentsInChildren<Collider>(true), c => Assert.True(c.enabled, k.name));
        }
        Assert.False(slab.GetComponent<Renderer>().enabled);
        foreach (GameObject spared in new[] { ground, slab, zone }) Assert.True(spared.GetComponent<Collider>().enabled, spared.name);
        foreach (GameObject gone in new[] { wall, kill }) Assert.False(gone.GetComponent<Collider>().enabled, gone.name);
        Assert.False(kv.enabled);
        Assert.False(water.activeSelf);

        // With KillGround the ground and the low colliders go too.
        HideBro.KillGround = true;
        HideBro.Hide(scene, null);
        Assert.False(ground.GetComponent<Collider>().enabled);
        Assert.False(slab.GetComponent<Collider>().enabled);
        Assert.True(zone.GetComponent<Collider>().enabled);

        HideBro.RestoreHidden();
        HideBro.KillGround = false;
        foreach (GameObject back in new[] { ground, slab, wall, kill })
        {
            Assert.True(back.GetComponent<Renderer>().enabled, back.name);
            Assert.True(back.GetComponent<Collider>().enabled, back.name);
        }
        Assert.True(kv.enabled);
        Assert.True(water.activeSelf);
    }

    [Fact]
    public void AnyInTestsTheBoxInTheTransformsOwnSpace()
    {
        PlayBro.MainMenu();
        Transform t = new GameObject("Door").transform;
        t.position = new Vector3(10f, 0f, 0f);
        t.rotation = Quaternion.Euler(0f, 90f, 0f);
        Vector3 c = new Vector3(0f, 1f, 0f), h = new Vector3(2f, 1f, 6f);
        UnitsBro.Pos.Clear();
        Assert.False(UnitsBro.AnyIn(t, c, h));
        // Local z runs along world x here: 5 m along it is inside, 5 m along world z is not.
        UnitsBro.Pos.Add(new Vector3(10f, 1f, 5f));
        Assert.False(UnitsBro.AnyIn(t, c, h));
        UnitsBro.Pos.Add(new Vector3(15f, 1f, 0f));
        Assert.True(UnitsBro.AnyIn(t, c, h));
        // The faces count as inside; above the box does not.
        UnitsBro.Pos.Clear();
        UnitsBro.Pos.Add(new Vector3(16f, 2f, -2f));
        Assert.True(UnitsBro.AnyIn(t, c, h));
        UnitsBro.Pos[0] = new Vector3(15f, 2.5f, 0f);
        Assert.False(UnitsBro.AnyIn(t, c, h));
        UnitsBro.Pos.Clear();
    }

    [Fact]
    public void LightBroChangesEachLightOnceAndUndoesEachToItsOwn()
    {
        PlayBro.MainMenu();
        PlayBro.Load("Plains");
        Light sun = Sun();
        Color sun0 = sun.color;
        float i0 = sun.intensity;
        Light lamp = new GameObject("Lamp").AddComponent<Light>();
        lamp.color = Color.red;
        SkyBro.Apply(Color.grey, 100f, 400f, Color.grey, Color.black);
        Assert.True(sun.color == LightBro.SunColor);
        Assert.Equal(1f, sun.intensity);
        Assert.True(lamp.color == Color.red);
        Assert.Equal(600f, QualitySettings.shadowDistance);

        // Changed again by someone else: left alone. A sun that shows up later is changed too.
        sun.intensity = 5f;
        Light late = new GameObject("Late Sun").AddComponent<Light>();
        late.type = LightType.Directional;
        late.color = Color.green;
        late.intensity = 2f;
        LightBro.Hold();
        Assert.True(late.color == Color.green);
        TestBro.Frames(61);
        LightBro.Hold();
        Assert.Equal(5f, sun.intensity);
        Assert.True(late.color == LightBro.SunColor);

        SkyBro.Restore();
        Assert.True(sun.color == sun0);
        Assert.Equal(i0, sun.intensity);
        Assert.True(late.color == Color.green);
        Assert.Equal(2f, late.intensity);
        Assert.Equal(150f, QualitySettings.shadowDistance);
        // The undo ran once: a second restore changes nothing, and the next round (begun twice)
        // keeps what it finds then.
        sun.intensity = 7f;
        SkyBro.Restore();
        Assert.Equal(7f, sun.intensity);
        SkyBro.Apply(Color.grey, 100f, 400f, Color.grey, Color.black);
        LightBro.Begin();
        Assert.Equal(1f, sun.intensity);
        SkyBro.Restore();
        Assert.Equal(7f, sun.intensity);
        Assert.Equal(150f, QualitySettings.shadowDistance);
    }
}
