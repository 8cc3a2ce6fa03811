/* Stand-in for the game's scene loading and service registry: TABSSceneManager loads a map's scene
 * (built in code by MapScenes) through the engine host, and ServiceLocator hands out the services
 * the current scene registered (game state, player cameras). */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Landfall.TABS;
using UnityEngine;

namespace Landfall.TABS
{
    /// <summary>
    /// The current scene's services by type. A scene load empties it before the new scene
    /// registers its own, so nothing outlives the scene that made it.
    /// </summary>
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>The registered service of type T, or null when the current scene has none.</summary>
        public static T GetService<T>()
        {
            object s;
            return services.TryGetValue(typeof(T), out s) ? (T)s : default(T);
        }

        internal static void Register<T>(T service) { services[typeof(T)] = service; }

        internal static void Clear() { services.Clear(); }
    }
}

/// <summary>Loads maps and the main menu, one scene at a time.</summary>
public static class TABSSceneManager
{
    private static string currentMap;

    /// <summary>True from the start of a scene load until its sceneLoaded handlers have run.</summary>
    public static bool IsLoading { get; private set; }

    /// <summary>The scene name of the map now loaded, or null before the first load.</summary>
    public static string GetCurrentMap() { return currentMap; }

    /// <summary>
    /// Loads the scene named by map.MapName. Asking for the map already loaded reloads nothing,
    /// so its scene and units stay as they are. Not inlined, so a patch on it always runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LoadMap(MapAsset map)
    {
        if (map == null) throw new ArgumentNullException(nameof(map));
        if (map.MapName == currentMap) return;
        Load(map.MapName);
    }

    /// <summary>Loads the main menu scene: a camera and a light.</summary>
    public static void LoadMainMenu() { Load("MainMenu"); }

    private static void Load(string sceneName)
    {
        // A load asked for from inside another load (a sceneLoaded handler) is dropped: the
        // running one wins. The builder is looked up first, so an unknown scene name throws
        // before the current scene is unloaded.
        if (IsLoading) return;
        Action build = MapScenes.Builder(sceneName);
        IsLoading = true;
        try
        {
            Host.LoadScene(sceneName, scene =>
            {
                currentMap = sceneName;
                ServiceLocator.Clear();
                build();
            });
        }
        finally { IsLoading = false; }
    }
}
