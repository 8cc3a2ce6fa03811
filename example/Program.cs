/*
 * The host example: plays BepInEx and the player on the stand-ins, and no more. It adds each
 * [BepInPlugin] class of the plug-in's assembly to a new GameObject as BepInEx does, opens the main
 * menu, prints the game's map list, loads the map named on the command line, places units, starts
 * the battle, runs frames with the keys asked for, prints what the plug-in built and what happened
 * to the units, then goes back to the main menu and prints what was restored.
 * Usage: dotnet run --project example -- "Hell Lava" --units 6 --frames 600 --keys F6@20,W@30-90,F8@40
 * (a key is held on one frame, or on a range of frames).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS;
using Landfall.TABS.GameState;
using Landfall.TABS.UnitPlacement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class PlayBro
{
    static bool started;

    /// <summary>
    /// What BepInEx does at start: every [BepInPlugin] class of the plug-in's assembly on its own
    /// kept GameObject. Only once per process, as the plug-in patches and hooks once.
    /// </summary>
    public static void StartPlugins()
    {
        if (started) return;
        started = true;
        foreach (Type t in typeof(PlsWorkBro).Assembly.GetTypes())
        {
            if (!Attribute.IsDefined(t, typeof(BepInEx.BepInPlugin))) continue;
            GameObject go = new GameObject(t.Name);
            Host.Keep(go);
            go.AddComponent(t);
        }
    }

    /// <summary>The map list as the game's menu asks for it.</summary>
    public static List<MapAsset> Maps()
    {
        return DM.ContentDatabase.Instance().GetAllMapAssetsOrdered().ToList();
    }

    public static string NameOf(MapAsset m)
    {
        return m.Entity != null && !string.IsNullOrEmpty(m.Entity.Name) ? m.Entity.Name : m.MapName;
    }

    /// <summary>Loads a map by its shown name, the way the menu does, and runs one frame.</summary>
    public static Scene Load(string name)
    {
        MapAsset map = Maps().FirstOrDefault(m => NameOf(m) == name);
        if (map == null) throw new ArgumentException("no map named " + name);
        TABSSceneManager.LoadMap(map);
        Host.Frame();
        return SceneManager.GetActiveScene();
    }

    public static void MainMenu()
    {
        TABSSceneManager.LoadMainMenu();
        Host.Frame();
    }

    /// <summary>
    /// Height of the highest collider under (x, z), units left out as the placement cursor leaves
    /// them out, or 0 when there is none.
    /// </summary>
    public static float GroundAt(float x, float z)
    {
        RaycastHit[] hits = Physics.RaycastAll(new Vector3(x, 3000f, z), Vector3.down, 6000f, -1, QueryTriggerInteraction.Ignore)
            .Where(h => h.collider.GetComponentInParent<Unit>() == null).ToArray();
        return hits.Length == 0 ? 0f : hits.Max(h => h.point.y);
    }

    /// <summary>Places one unit through the scene's brush, on whatever stands at (x, z).</summary>
    public static Unit Place(float x, float z, int team)
    {
        BrushBehaviourBase brush = Object.FindObjectsOfType<BrushBehaviourBase>().FirstOrDefault();
        return brush == null ? null : brush.PlaceUnit(new Vector3(x, GroundAt(x, z) + 0.05f, z), team);
    }

    /// <summary>n units in two teams facing each other 2·gap apart across x = cx, 3 m apart in z.</summary>
    public static List<Unit> PlaceArmies(int n, float cx, float cz, float gap)
    {
        var units = new List<Unit>();
        for (int i = 0; i < n; i++)
        {
            int team = i % 2;
            Unit u = Place(cx + (team == 0 ? -gap : gap), cz + (i / 2) * 3f, team);
            if (u != null) units.Add(u);
        }
        return units;
    }

    public static void Battle(bool on)
    {
        GameStateManager gsm = ServiceLocator.GetService<GameStateManager>();
        if (on) gsm.StartBattle(); else gsm.EndBattle();
    }

    /// <summary>Runs frames; keys[f] are held on frame f (counted from 1).</summary>
    public static void Run(int frames, Dictionary<int, List<KeyCode>> keys = null)
    {
        for (int f = 1; f <= frames; f++)
        {
            Host.Held.Clear();
            List<KeyCode> held;
            if (keys != null && keys.TryGetValue(f, out held)) Host.Held.UnionWith(held);
            Host.Frame();
        }
        Host.Held.Clear();
    }

    /// <summary>"F6@20,W@30-90" as frame → held keys.</summary>
    public static Dictionary<int, List<KeyCode>> ParseKeys(string spec)
    {
        var keys = new Dictionary<int, List<KeyCode>>();
        foreach (string part in spec.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] kf = part.Split('@');
            KeyCode k = (KeyCode)Enum.Parse(typeof(KeyCode), kf[0], true);
            string[] range = kf[1].Split('-');
            int a = int.Parse(range[0]), b = range.Length > 1 ? int.Parse(range[1]) : a;
            for (int f = a; f <= b; f++)
            {
                if (!keys.ContainsKey(f)) keys[f] = new List<KeyCode>();
                keys[f].Add(k);
            }
        }
        return keys;
    }

    /// <summary>Scene roots that hold a component of the plug-in: what it built.</summary>
    public static List<GameObject> Built(Scene scene)
    {
        var asm = typeof(PlsWorkBro).Assembly;
        return scene.GetRootGameObjects().Where(r => r.GetComponentsInChildren<Component>(true)
            .Any(c => c != null && c.GetType().Assembly == asm)).ToList();
    }

    /// <summary>Objects, components by type, renderers, triangles, colliders and lights under a root.</summary>
    public static string Describe(GameObject root)
    {
        Transform[] all = root.GetComponentsInChildren<Transform>(true);
        Renderer[] rs = root.GetComponentsInChildren<Renderer>(true);
        Collider[] cs = root.GetComponentsInChildren<Collider>(true);
        Light[] ls = root.GetComponentsInChildren<Light>(true);
        long tris = root.GetComponentsInChildren<MeshFilter>(true)
            .Where(f => f.sharedMesh != null).Sum(f => (long)f.sharedMesh.triangles.Length / 3);
        string types = string.Join(", ", root.GetComponentsInChildren<Component>(true)
            .Where(c => c != null && !(c is Transform)).GroupBy(c => c.GetType().Name)
            .OrderByDescending(g => g.Count()).Select(g => g.Key + " x" + g.Count()));
        return "root '" + root.name + "': " + all.Length + " objects, " + rs.Length + " renderers ("
            + rs.Count(r => r.enabled) + " on), " + tris + " triangles, " + cs.Length + " colliders, "
            + ls.Length + " lights\n  components: " + types;
    }

    /// <summary>The game's own scenery left showing: renderers and colliders still on.</summary>
    public static string DescribeScene(Scene scene, List<GameObject> built)
    {
        var roots = scene.GetRootGameObjects().Where(r => !built.Contains(r)).ToList();
        var rs = roots.SelectMany(r => r.GetComponentsInChildren<Renderer>(true)).ToList();
        var cs = roots.SelectMany(r => r.GetComponentsInChildren<Collider>(true)).ToList();
        return "game scene '" + scene.name + "': " + roots.Count + " roots, renderers " + rs.Count(r => r.enabled)
            + "/" + rs.Count + " on, colliders " + cs.Count(c => c.enabled) + "/" + cs.Count + " on";
    }

    /// <summary>Render and quality settings: what the plug-in changes and CleanupAll puts back.</summary>
    public static string Settings()
    {
        return "fog " + RenderSettings.fog + " " + RenderSettings.fogMode + " " + RenderSettings.fogColor + " "
            + RenderSettings.fogStartDistance + ".." + RenderSettings.fogEndDistance + ", ambient " + RenderSettings.ambientMode
            + " " + RenderSettings.ambientSkyColor + ", shadows " + QualitySettings.shadowDistance + " m x"
            + QualitySettings.shadowCascades + ", pixel lights " + QualitySettings.pixelLightCount;
    }

    /// <summary>The scene's sun and camera.</summary>
    public static string SunAndCamera()
    {
        Light sun = Object.FindObjectsOfType<Light>().FirstOrDefault(l => l.type == LightType.Directional);
        Camera cam = Camera.main;
        return "sun " + (sun != null ? sun.color + " x" + sun.intensity : "none")
            + ", camera far " + (cam != null ? cam.farClipPlane.ToString() : "none")
            + " clear " + (cam != null ? cam.clearFlags + " " + cam.backgroundColor : "none");
    }

    public static int Main(string[] args)
    {
        string mapName = args.Length > 0 && !args[0].StartsWith("--") ? args[0] : "City";
        int units = 6, frames = 600;
        var keys = new Dictionary<int, List<KeyCode>>();
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--units") units = int.Parse(args[i + 1]);
            else if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
            else if (args[i] == "--keys") keys = ParseKeys(args[i + 1]);
        }

        // Subscribed before the plug-in, so it sees each scene as the game built it.
        string sceneOwn = null;
        SceneManager.sceneLoaded += (sc, mode) => { if (sc.name != "MainMenu") sceneOwn = Settings(); };
        StartPlugins();
        MainMenu();
        Console.WriteLine("== map list");
        foreach (MapAsset m in Maps()) Console.WriteLine("  " + m.m_mapIndex + " " + NameOf(m) + " (scene " + m.MapName + ")");

        Console.WriteLine("== loading " + mapName);
        Scene scene = Load(mapName);
        List<Unit> placed = PlaceArmies(units, 0f, 0f, 70f);
        var start = placed.Select(u => UnitPos(u)).ToList();
        Console.WriteLine("== placed " + placed.Count + " units; battle starts; " + frames + " frames");
        Battle(true);
        Run(frames, keys);

        Console.WriteLine("== built");
        List<GameObject> built = Built(scene);
        foreach (GameObject r in built) Console.WriteLine(Describe(r));
        Console.WriteLine(DescribeScene(scene, built));
        Console.WriteLine("settings: " + Settings());
        Console.WriteLine("sun and camera: " + SunAndCamera());
        Console.WriteLine("labels: " + string.Join(" | ", Host.Labels));
        Console.WriteLine("== units");
        for (int i = 0; i < placed.Count; i++)
        {
            Unit u = placed[i];
            HealthHandler hp = u.GetComponent<HealthHandler>();
            Console.WriteLine("  unit " + i + " team " + u.Team + ": " + start[i] + " -> " + UnitPos(u)
                + ", health " + hp.Health + (u.Dead ? " (dead)" : ""));
        }

        Battle(false);
        Console.WriteLine("== main menu");
        MainMenu();
        Console.WriteLine("settings of the borrowed scene: " + sceneOwn);
        Console.WriteLine("settings now:                   " + Settings());
        Console.WriteLine("put back: " + (sceneOwn == Settings() ? "yes" : "no") + ", plug-in roots left: "
            + Built(SceneManager.GetActiveScene()).Count);
        Console.WriteLine("errors: " + Host.Errors.Count);
        return Host.Errors.Count == 0 ? 0 : 1;
    }

    /// <summary>Where a unit's body is: the average of its rigidbodies.</summary>
    public static Vector3 UnitPos(Unit u)
    {
        Rigidbody[] rbs = u.GetComponentsInChildren<Rigidbody>(true);
        Vector3 sum = Vector3.zero;
        foreach (Rigidbody rb in rbs) sum += rb.transform.position;
        return rbs.Length > 0 ? sum / rbs.Length : u.transform.position;
    }
}
