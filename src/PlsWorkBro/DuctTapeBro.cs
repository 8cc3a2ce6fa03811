/*
 * Finds the game's health and unit types by name, through reflection on the assembly that holds
 * MapAsset, and wraps them in helpers: damage a health component, list unit positions, find a
 * unit's root, get the player camera and tell whether a battle is running. Init runs once, and
 * every helper that needs the types calls it first, so call order doesn't matter; if the lookup
 * fails, the helpers return null or an empty list, or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Landfall.TABS;

    // bro just uses the games own fight stuff 
    public static class DuctTapeBro
    {
        private static bool inited;
        private static bool warned;
        public static Type HealthType;
        public static Type UnitType;
        private static MethodInfo hurt;

        public static void Init()
        {
            if (inited) return;
            // The flag is set before the try, so a failed lookup is not retried on every call and
            // the types simply stay null.
            inited = true;
            try
            {
                HealthType = typeof(MapAsset).Assembly.GetType("HealthHandler");
                UnitType = typeof(MapAsset).Assembly.GetType("Unit");
                if (HealthType != null)
                    hurt = HealthType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic)
                        .FirstOrDefault(m => m.Name == "TakeDamage" && m.GetParameters().Length >= 2);
                PlsWorkBro.Log.LogInfo("Bridge: pls work HealthHandler=" + (HealthType != null) + " TakeDamage=" + (hurt != null));
            }
            catch (Exception e) { PlsWorkBro.Log.LogWarning("AMMMDDD bridge init flopped: " + e.Message); }
        }

        // unit health thing if a unit owns the collider
        public static Component FindHealth(Collider c)
        {
            Init();
            if (HealthType == null || c == null) return null;
            return c.GetComponentInParent(HealthType);
        }

        public static void Hurt(Component h, Vector3 dir, float dmg)
        {
            Init();
            if (h == null || hurt == null) return;
            try
            {
                ParameterInfo[] pars = hurt.GetParameters();
                object[] args = new object[pars.Length];
                // Arguments are filled by type: every float gets dmg, every Vector3 gets dir,
                // other value types get their default, and references get null. A signature
                // (Vector3, float, bool) receives (dir, dmg, false).
                for (int i = 0; i < pars.Length; i++)
                {
                    Type t = pars[i].ParameterType;
                    if (t == typeof(float)) args[i] = dmg;
                    else if (t == typeof(Vector3)) args[i] = dir;
                    else if (t.IsValueType) args[i] = Activator.CreateInstance(t);
                    else args[i] = null;
                }
                hurt.Invoke(h, args);
            }
            catch (Exception e)
            {
                // Only the first failure is logged.
                if (!warned) { warned = true; PlsWorkBro.Log.LogWarning("AMMMDDD TakeDamage flopped: " + e); }
            }
        }

        // where battle guys stand now ase
        public static List<Vector3> UnitPositions()
        {
            List<Vector3> list = new List<Vector3>();
            Init();
            if (HealthType == null) return list;
            UnityEngine.Object[] objs = UnityEngine.Object.FindObjectsOfType(HealthType);
            // Stops at 300 positions.
            for (int i = 0; i < objs.Length && list.Count < 300; i++)
            {
                Component c = objs[i] as Component;
                if (c != null) list.Add(c.transform.position);
            }
            return list;
        }

        // the unit that owns the health thing, else the health thing itself
        public static Transform UnitRoot(Component health)
        {
            if (health == null) return null;
            Init();
            Component u = UnitType != null ? health.GetComponentInParent(UnitType) : null;
            return u != null ? u.transform : health.transform;
        }

        public static Transform MainCamTransform()
        {
            try
            {
                // Tries the game's camera manager for the local player first; a throw or null
                // falls back to Camera.main.
                TFBGames.PlayerCamerasManager m = ServiceLocator.GetService<TFBGames.PlayerCamerasManager>();
                if (m != null)
                {
                    MainCam cam = m.GetMainCam(TFBGames.Player.Me);
                    if (cam != null) return cam.transform;
                }
            }
            catch { }
            return Camera.main != null ? Camera.main.transform : null;
        }

        // simstuff only runs while the fight acc happends
        public static bool InBattle()
        {
            try
            {
                Landfall.TABS.GameState.GameStateManager gsm = ServiceLocator.GetService<Landfall.TABS.GameState.GameStateManager>();
                return gsm != null && gsm.GameState == Landfall.TABS.GameState.GameState.Gameplay;
            }
            catch { return true; }
        }
    }
