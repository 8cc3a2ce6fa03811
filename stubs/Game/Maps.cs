/* Stand-in for the game's map database: the MapAsset records (scene name, display entity, index,
 * secret flag, song category), the content database that lists them in index order, and the
 * DM.ContentDatabase front the game asks for "all maps" (the call the plug-in extends). */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Landfall.TABS;
using Landfall.TABS.Workshop;
using UnityEngine;

namespace Landfall.TABS.Workshop
{
    /// <summary>Where a database entry comes from: the game itself or a mod.</summary>
    public enum WorkshopContentType { BuiltIn, MOD }
}

namespace Landfall.TABS
{
    /// <summary>The database identity of a piece of content: its display name and origin.</summary>
    public class DatabaseEntity
    {
        private readonly WorkshopContentType contentType;

        public string Name { get; set; }

        public DatabaseEntity(WorkshopContentType contentType) { this.contentType = contentType; }
    }

    /// <summary>
    /// One playable map. MapName is the scene the map loads; the display name lives in the entity,
    /// which is private and only reachable through Entity.
    /// </summary>
    public class MapAsset : ScriptableObject
    {
        public enum MapType { Vanilla }

        private DatabaseEntity m_entity;
        public string MapName;
        public MapType m_MapType;
        public bool m_isSecret;
        public int m_mapIndex;
        public string SongCategoryName;

        public DatabaseEntity Entity => m_entity;

        /// <summary>How the game makes its own maps; the display name is the scene name.</summary>
        internal static MapAsset Make(string sceneName, int index, bool secret, string song)
        {
            MapAsset map = CreateInstance<MapAsset>();
            map.name = sceneName;
            map.m_entity = new DatabaseEntity(WorkshopContentType.BuiltIn) { Name = sceneName };
            map.MapName = sceneName;
            map.m_MapType = MapType.Vanilla;
            map.m_isSecret = secret;
            map.m_mapIndex = index;
            map.SongCategoryName = song;
            return map;
        }
    }

    /// <summary>The game's own content: its maps, each with a scene that MapScenes can build.</summary>
    public class LandfallContentDatabase
    {
        private readonly List<MapAsset> maps = new List<MapAsset>
        {
            MapAsset.Make("MainMenu", 0, false, "Menu"),
            MapAsset.Make("Plains", 1, false, "Pastoral"),
            MapAsset.Make("Desert", 2, false, "Dunes"),
            MapAsset.Make("Simulation", 3, false, "Simulation"),
            MapAsset.Make("Snowfield", 4, false, "Frost"),
            MapAsset.Make("Hideout", 5, true, "Mystery"),
        };

        /// <summary>A fresh array in index order, so callers can't reorder the database.</summary>
        public IEnumerable<MapAsset> GetMapAssetsOrdered()
        {
            return maps.OrderBy(m => m.m_mapIndex).ToArray();
        }
    }
}

namespace DM
{
    /// <summary>The single entry point the game uses to reach its content.</summary>
    public class ContentDatabase
    {
        private static ContentDatabase instance;

        public static ContentDatabase Instance()
        {
            if (instance == null) instance = new ContentDatabase();
            return instance;
        }

        public LandfallContentDatabase LandfallContentDatabase { get; } = new LandfallContentDatabase();

        /// <summary>Every map the menu shows. Not inlined, so a patch on it always takes effect.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<MapAsset> GetAllMapAssetsOrdered()
        {
            return LandfallContentDatabase.GetMapAssetsOrdered();
        }
    }
}
