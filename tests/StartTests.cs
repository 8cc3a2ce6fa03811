/*
 * The plug-in's start and its map plumbing, run as the example host joins them: the start, the
 * nine maps in the game's list, a restart of the same map, the way back to the main menu, a game
 * map after an added one and the placement brush fix.
 */
using System;
using System.Linq;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.UnitPlacement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    public StartTests() { TestBro.Start(); }

    [Fact]
    public void PluginStartsPatchesAndHooksSceneLoaded()
    {
        Assert.Contains(TestBro.StartLog, l => l.Contains("PLS WORK BROOO map pack is alive"));
        var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
        Assert.Contains("ContentDatabase.GetAllMapAssetsOrdered", patched);
        Assert.Contains("TABSSceneManager.LoadMap", patched);
        Assert.Contains("BrushBehaviourBase.CanPlace", patched);
        var hook = (Delegate)TestBro.Static(typeof(SceneManager), "sceneLoaded");
        Assert.Contains(hook.GetInvocationList(), d => d.Method.DeclaringType == typeof(PlsWorkBro));
        Assert.Single(UnityEngine.Object.FindObjectsOfType<PlsWorkBro>());
    }

    [Fact]
    public void NineMapsFollowTheGamesOwnEachBorrowingAScene()
    {
        var own = DM.ContentDatabase.Instance().LandfallContentDatabase.GetMapAssetsOrdered().ToList();
        var all = PlayBro.Maps();
        Assert.Equal(own, all.Take(own.Count));
        var added = all.Skip(own.Count).ToList();
        Assert.Equal(new[] { "City", "Shibuya", "Walled City", "Beach", "Candy", "Space", "Snow Valley", "Snow Simulation", "Hell Lava" },
            added.Select(m => m.Entity.Name));
        // The simulation scene comes first, secret maps and the menu are never borrowed, and with
        // four scenes to borrow they are reused in turn.
        Assert.Equal(new[] { "Simulation", "Plains", "Desert", "Snowfield", "Simulation", "Plains", "Desert", "Snowfield", "Simulation" },
            added.Select(m => m.MapName));
        int top = own.Max(m => m.m_mapIndex);
        Assert.Equal(Enumerable.Range(top + 1, 9), added.Select(m => m.m_mapIndex));
        Assert.Same(added[4], PlayBro.Maps()[own.Count + 4]);
    }

    [Fact]
    public void AFailedLookupLeavesTheListAsItWas()
    {
        var assets = MapDealerBro.Assets;
        var failed = typeof(MapDealerBro).GetField("failed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        try
        {
            MapDealerBro.Assets = null;
            failed.SetValue(null, true);
            var own = DM.ContentDatabase.Instance().LandfallContentDatabase.GetMapAssetsOrdered();
            Assert.Equal(own, PlayBro.Maps());
        }
        finally { MapDealerBro.Assets = assets; failed.SetValue(null, false); }
    }

    [Fact]
    public void RestartOfTheSameMapRebuildsAtOnceAndOnlyOnce()
    {
        TestBro.Load("Candy");
        GameObject first = TestBro.Root();
        MapAsset candy = PlayBro.Maps().Single(m => m.Entity.Name == "Candy");
        TestBro.ClearLog();
        TABSSceneManager.LoadMap(candy);
        Assert.Equal(WhichMapBro.None, MapDealerBro.Wanted);
        Assert.Equal(1, TestBro.Log.Count(l => l.Contains("Candy") && l.Contains("cooked")));
        TestBro.Frames(1);
        Assert.True(first == null);
        Assert.NotEqual(first, TestBro.Root());
    }

    [Fact]
    public void MainMenuPutsEverythingBack()
    {
        // The borrowed scene's own settings, seen on the game's map itself.
        PlayBro.MainMenu();
        PlayBro.Load("Simulation");
        string own = PlayBro.Settings();
        Unit u = PlayBro.Place(5f, 5f, 0);
        Assert.NotNull(u);

        TestBro.Load("City");
        GameObject root = TestBro.Root();
        Material mat = root.GetComponentsInChildren<Renderer>(false).First().sharedMaterial;
        var hidden = SceneManager.GetActiveScene().GetRootGameObjects().Where(r => r != root)
            .SelectMany(r => r.GetComponentsInChildren<Renderer>(true)).Where(r => !r.enabled).ToList();
        Assert.NotEmpty(hidden);
        Assert.NotEqual(own, PlayBro.Settings());

        PlayBro.MainMenu();
        Assert.True(root == null);
        Assert.True(mat == null);
        Assert.Equal(own, PlayBro.Settings());
        Assert.Empty(PlayBro.Built(SceneManager.GetActiveScene()));
    }

    [Fact]
    public void GameMapAfterAnAddedOneClearsTheSceneryAndBuildsNothing()
    {
        TestBro.Load("City");
        GameObject root = TestBro.Root();
        Scene scene = SceneManager.GetActiveScene();
        var hidden = scene.GetRootGameObjects().Where(r => r != root)
            .SelectMany(r => r.GetComponentsInChildren<Renderer>(true)).Where(r => !r.enabled).ToList();
        Assert.NotEmpty(hidden);
        MapAsset desert = PlayBro.Maps().Single(m => m.MapName == "Desert" && m.Entity.Name == "Desert");
        // The prefix runs before the game unloads the old scene: what it hid shows again.
        TABSSceneManager.LoadMap(desert);
        Assert.All(hidden, r => Assert.True(r == null || r.enabled));
        PlayBro.Run(1);
        Assert.True(root == null);
        Assert.Empty(PlayBro.Built(SceneManager.GetActiveScene()));
    }

    [Fact]
    public void BrushCheckIsSwitchedBackOnBeforeCanPlace()
    {
        PlayBro.MainMenu();
        PlayBro.Load("Plains");
        BrushBehaviourBase brush = UnityEngine.Object.FindObjectsOfType<BrushBehaviourBase>().Single();
        var check = (BoxCollider)TestBro.Field(brush, "m_collisionCheckCollider");
        Assert.NotNull(PlayBro.Place(0f, 0f, 0));
        check.enabled = false;
        check.gameObject.SetActive(false);
        // Without the prefix the check could not run and a second unit would stand in the first.
        Assert.Null(PlayBro.Place(0f, 0f, 1));
        Assert.True(check.gameObject.activeSelf);
        Assert.True(check.enabled);
    }
}
