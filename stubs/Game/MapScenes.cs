/* Stand-in for the game's scene files: each map scene (and the main menu) built in code when
 * TABSSceneManager loads it. Every map shares one routine: its fog and ambient light, a flat
 * ground on the ground layer, scenery (grass, water, trees, bushes, rocks), the sun, the player's
 * camera rig, the unit brush, and the scene's services. Only the look and the amounts differ. */
using System;
using Landfall.TABS.GameState;
using Landfall.TABS.UnitPlacement;
using TFBGames;
using UnityEngine;
using UnityEngine.Rendering;

namespace Landfall.TABS
{
    internal static class MapScenes
    {
        /// <summary>What tells one map from another.</summary>
        private sealed class Look
        {
            public Color Ground, Fog, Ambient, Sun;
            public float FogStart, FogEnd, SunIntensity;
            public int Grass, Trees, Bushes, Rocks, Seed;
            public bool Water;
        }

        private const int GroundLayer = 8;
        private const float GroundHalf = 300f;

        /// <summary>The builder for a scene name; throws for a scene the game doesn't have.</summary>
        internal static Action Builder(string sceneName)
        {
            switch (sceneName)
            {
                case "MainMenu": return MainMenu;
                case "Plains": return Plains;
                case "Desert": return Desert;
                case "Simulation": return Simulation;
                case "Snowfield": return Snowfield;
                case "Hideout": return Hideout;
                default: throw new ArgumentException("The game has no scene named '" + sceneName + "'.");
            }
        }

        private static void MainMenu()
        {
            RenderSettings.fog = false;
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientSkyColor = new Color(0.5f, 0.5f, 0.55f);
            Sun(new Color(1f, 0.96f, 0.9f), 1f);
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0f, 2f, -10f);
            Camera c = cam.AddComponent<Camera>();
            c.fieldOfView = 60f;
        }

        private static void Plains()
        {
            Map(new Look
            {
                Ground = new Color(0.35f, 0.55f, 0.25f), Fog = new Color(0.7f, 0.8f, 0.9f), FogStart = 150f, FogEnd = 600f,
                Ambient = new Color(0.55f, 0.6f, 0.65f), Sun = new Color(1f, 0.95f, 0.85f), SunIntensity = 1.1f,
                Grass = 8, Trees = 6, Bushes = 4, Rocks = 3, Water = true, Seed = 1,
            });
        }

        private static void Desert()
        {
            Map(new Look
            {
                Ground = new Color(0.85f, 0.72f, 0.45f), Fog = new Color(0.95f, 0.85f, 0.65f), FogStart = 100f, FogEnd = 500f,
                Ambient = new Color(0.7f, 0.62f, 0.5f), Sun = new Color(1f, 0.9f, 0.7f), SunIntensity = 1.4f,
                Grass = 0, Trees = 2, Bushes = 5, Rocks = 6, Water = false, Seed = 2,
            });
        }

        private static void Simulation()
        {
            Map(new Look
            {
                Ground = new Color(0.6f, 0.62f, 0.66f), Fog = new Color(0.8f, 0.82f, 0.86f), FogStart = 200f, FogEnd = 800f,
                Ambient = new Color(0.6f, 0.6f, 0.62f), Sun = Color.white, SunIntensity = 1f,
                Grass = 3, Trees = 3, Bushes = 2, Rocks = 2, Water = true, Seed = 3,
            });
        }

        private static void Snowfield()
        {
            Map(new Look
            {
                Ground = new Color(0.92f, 0.94f, 0.97f), Fog = new Color(0.85f, 0.88f, 0.93f), FogStart = 60f, FogEnd = 350f,
                Ambient = new Color(0.65f, 0.7f, 0.8f), Sun = new Color(0.9f, 0.93f, 1f), SunIntensity = 0.9f,
                Grass = 0, Trees = 8, Bushes = 2, Rocks = 4, Water = true, Seed = 4,
            });
        }

        private static void Hideout()
        {
            Map(new Look
            {
                Ground = new Color(0.25f, 0.3f, 0.2f), Fog = new Color(0.3f, 0.35f, 0.3f), FogStart = 40f, FogEnd = 250f,
                Ambient = new Color(0.3f, 0.32f, 0.3f), Sun = new Color(0.8f, 0.85f, 0.7f), SunIntensity = 0.6f,
                Grass = 6, Trees = 10, Bushes = 4, Rocks = 2, Water = true, Seed = 5,
            });
        }

        /// <summary>The routine every map shares.</summary>
        private static void Map(Look look)
        {
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogColor = look.Fog;
            RenderSettings.fogStartDistance = look.FogStart;
            RenderSettings.fogEndDistance = look.FogEnd;
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientSkyColor = look.Ambient;

            // A 600 × 600 slab whose top face is the battlefield at y = 0.
            GameObject ground = Block("Ground", null, new Vector3(0f, -1f, 0f), new Vector3(2f * GroundHalf, 2f, 2f * GroundHalf), look.Ground, true);
            ground.layer = GroundLayer;

            // Scenery stays off the middle of the field, where armies are placed.
            System.Random rng = new System.Random(look.Seed);
            Func<Vector3> spot = () =>
            {
                float a = (float)(rng.NextDouble() * 2.0 * Math.PI);
                float r = 40f + (float)rng.NextDouble() * 180f;
                return new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
            };

            if (look.Grass > 0)
            {
                Transform grass = new GameObject("Grass").transform;
                for (int i = 0; i < look.Grass; i++)
                    Block("GrassPatch_" + i, grass, spot() + new Vector3(0f, 0.1f, 0f), new Vector3(6f, 0.2f, 6f), look.Ground * 0.8f, false);
            }

            if (look.Water)
            {
                // A pond with a trigger volume, as water that units can wade into.
                GameObject water = Block("Water", null, spot() + new Vector3(0f, -0.2f, 0f), new Vector3(40f, 0.5f, 30f), new Color(0.2f, 0.4f, 0.7f), true);
                water.GetComponent<BoxCollider>().isTrigger = true;
            }

            Transform trees = new GameObject("Trees").transform;
            for (int i = 0; i < look.Trees; i++)
            {
                Transform tree = new GameObject("Tree_" + i).transform;
                tree.SetParent(trees, false);
                tree.localPosition = spot();
                Block("Trunk", tree, new Vector3(0f, 3f, 0f), new Vector3(0.6f, 6f, 0.6f), new Color(0.4f, 0.28f, 0.15f), true);
                Block("Foliage", tree, new Vector3(0f, 7f, 0f), new Vector3(3.5f, 3f, 3.5f), new Color(0.15f, 0.4f, 0.15f), false);
            }

            for (int i = 0; i < look.Bushes; i++)
                Block("Bush_" + i, null, spot() + new Vector3(0f, 0.5f, 0f), new Vector3(1.5f, 1f, 1.5f), new Color(0.2f, 0.45f, 0.2f), true);

            for (int i = 0; i < look.Rocks; i++)
                Block("Rock_" + i, null, spot() + new Vector3(0f, 0.5f, 0f), new Vector3(2f, 1f, 1.6f), new Color(0.5f, 0.5f, 0.5f), true);

            Sun(look.Sun, look.SunIntensity);

            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0f, 45f, -90f);
            cam.transform.rotation = Quaternion.LookRotation(Vector3.zero - cam.transform.position);
            Camera c = cam.AddComponent<Camera>();
            c.fieldOfView = 60f;
            c.nearClipPlane = 0.3f;
            c.farClipPlane = 1200f;
            c.clearFlags = CameraClearFlags.Skybox;
            cam.AddComponent<MainCam>();
            PlayerCamera player = cam.AddComponent<PlayerCamera>();
            cam.AddComponent<CameraMovement>().SetLimits(GroundHalf - 50f, 0.5f, 120f);

            new GameObject("UnitBrush").AddComponent<BrushBehaviourBase>();

            PlayerCamerasManager cameras = new PlayerCamerasManager();
            cameras.Cameras[Player.Me] = player;
            ServiceLocator.Register(cameras);
            ServiceLocator.Register(new GameStateManager());
        }

        private static void Sun(Color color, float intensity)
        {
            GameObject go = new GameObject("Directional Light");
            go.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
            Light sun = go.AddComponent<Light>();
            sun.type = LightType.Directional;
            sun.shadows = LightShadows.Soft;
            sun.color = color;
            sun.intensity = intensity;
        }

        /// <summary>A coloured box; without a collider when solid is false.</summary>
        private static GameObject Block(string name, Transform parent, Vector3 localPos, Vector3 size, Color color, bool solid)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            if (!solid) UnityEngine.Object.DestroyImmediate(go.GetComponent<BoxCollider>());
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = size;
            Material m = new Material(Shader.Find("Standard"));
            m.color = color;
            go.GetComponent<MeshRenderer>().sharedMaterial = m;
            return go;
        }
    }
}
