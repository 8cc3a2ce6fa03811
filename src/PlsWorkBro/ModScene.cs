/*
 * Hides a loaded scene's scenery so a custom map can replace it, and can turn it all back on.
 * Begin must run first for each scene: it restores anything hidden earlier, resets KillGround,
 * picks the ground collider with a downward raycast and logs a census of the scene. Hide then
 * disables renderers, colliders, keyword-matched behaviours and keyword-named objects under every
 * root but the skipped one, and records each in a static list so RestoreHidden can re-enable
 * exactly those. RunnerBro repeats Hide over several frame delays, and Hide consults the shared
 * Ground to spare the floor unless KillGround is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Landfall.TABS;

    public static class HideBro
    {
        /// <summary>
        /// One list per kind of thing Hide turned off; they hold the only record of what to
        /// re-enable, and RestoreHidden empties all four.
        /// </summary>
        private static readonly List<Renderer> hr = new List<Renderer>();
        private static readonly List<Collider> hc = new List<Collider>();
        private static readonly List<Behaviour> hb = new List<Behaviour>();
        private static readonly List<GameObject> ho = new List<GameObject>();

        /// <summary>
        /// Walks from t up through every ancestor and returns true if any one of them has one of
        /// the three names, carries the game's unit component, or has a MonoBehaviour whose type
        /// name starts with "Placement"; a mesh deep inside a unit is therefore spared because an
        /// ancestor holds the unit.
        /// </summary>
        private static bool IsGameplay(Transform t)
        {
            DuctTapeBro.Init();
            for (; t != null; t = t.parent)
            {
                string g = t.name;
                if (g == "CursorCollisionCheck" || g == "UnitBox" || g == "RaycastCube") return true;
                // UnitType stays null if the reflection lookup failed, and then only the name and
                // Placement checks apply.
                if (DuctTapeBro.UnitType != null && t.GetComponent(DuctTapeBro.UnitType) != null) return true;
                var bs = t.GetComponents<MonoBehaviour>();
                for (int i = 0; i < bs.Length; i++)
                    if (bs[i] != null && bs[i].GetType().Name.StartsWith("Placement")) return true;
            }
            return false;
        }

        public static GroundBro Begin(Scene scene)
        {
            // Restoring first keeps the lists from piling up across scenes, and it makes colliders
            // hidden earlier hittable again, since disabled colliders give no raycast hits.
            RestoreHidden();
            // Every Begin resets this to false, so letting Hide remove the ground has to be
            // switched on after Begin.
            KillGround = false;
            Ground = FindGround();
            MatsGoBrr.CaptureFallback(scene);
            Dump(scene, Ground);
            return Ground;
        }

        /// <summary>
        /// Matched as lowercase substrings, so a type named "WaterSurface" becomes "watersurface"
        /// and hits "water"; BehaviourKeys is tested against type names and trigger names,
        /// ObjectKeys against object names.
        /// </summary>
        private static readonly string[] BehaviourKeys = new string[]
        {
            "grass", "foliage", "vegetation", "terrain", "bush", "flower", "gpuinstanc", "speedtree", "meadow", "water",
            "kill", "death", "lava", "hazard", "outofbounds"
        };
        private static readonly string[] ObjectKeys = new string[]
        {
            "grass", "foliage", "vegetation", "bush", "flower", "weed", "fern", "water", "ocean", "lava", "killzone", "deathzone"
        };
        public static bool KillGround;

        public static void Hide(Scene scene, GameObject skip)
        {
            if (!scene.IsValid() || !scene.isLoaded) return;
            GroundBro g = Ground;
            GameObject[] roots = scene.GetRootGameObjects();
            for (int r = 0; r < roots.Length; r++)
            {
                GameObject root = roots[r];
                if (root == null || root == skip) continue;

                // draw stuff
                Renderer[] rs = root.GetComponentsInChildren<Renderer>(true);
                for (int i = 0; i < rs.Length; i++)
                {
                    Renderer rr = rs[i];
                    // Items that are already off are skipped, so they never enter the lists and
                    // restoring cannot switch on something that was off before Hide ran.
                    if (rr == null || !rr.enabled) continue;

                    // Skinned meshes and anything with a Rigidbody on itself or on an ancestor
                    // keep drawing.
                    if (rr is SkinnedMeshRenderer || IsGameplay(rr.transform)) continue;
                    if (rr.GetComponentInParent<Rigidbody>() != null) continue;

                    rr.enabled = false;
                    hr.Add(rr);
                }

                // collision colliders too 
                Collider[] cs = root.GetComponentsInChildren<Collider>(true);
                for (int i = 0; i < cs.Length; i++)
                {
                    Collider c = cs[i];
                    if (c == null || !c.enabled) continue;

                    if (IsGameplay(c.transform)) continue;
                    if (c.GetComponentInParent<Rigidbody>() != null) continue;

                    // A trigger is hidden only when its own name, or the type name of a behaviour
                    // on its own object, contains a key; for example, a trigger named "KillZone"
                    // hits "kill".
                    if (c.isTrigger)
                    {
                        bool kill = HasAny(c.name.ToLowerInvariant(), BehaviourKeys);
                        if (!kill)
                        {
                            Behaviour[] self = c.GetComponents<Behaviour>();
                            for (int j = 0; j < self.Length; j++)
                                if (self[j] != null && HasAny(self[j].GetType().Name.ToLowerInvariant(), BehaviourKeys)) { kill = true; break; }
                        }
                        if (!kill) continue;
                    }
                    else
                    {
                        // With KillGround off, a solid collider survives if it is the ground
                        // collider, a TerrainCollider, or low and flat. For example, with ground
                        // y=0, a box 3 tall whose top is at 1.2 stays, while a box whose top is at
                        // 2 is hidden.
                        if (!KillGround)
                        {
                            if (g != null && g.collider == c) continue;
                            if (c.GetType().Name == "TerrainCollider") continue;
                            if (g != null && g.found && c.bounds.max.y <= g.y + 1.5f && c.bounds.size.y <= 4f) continue;
                        }
                    }
                    c.enabled = false;
                    hc.Add(c);
                }

                // scripts that do extra
                Behaviour[] bs = root.GetComponentsInChildren<Behaviour>(true);
                for (int i = 0; i < bs.Length; i++)
                {
                    Behaviour b = bs[i];
                    if (b == null || !b.enabled) continue;
                    if (IsGameplay(b.transform)) continue;
                    // Behaviours are disabled only when their type name contains a key, whatever
                    // else is on the object.
                    if (!HasAny(b.GetType().Name.ToLowerInvariant(), BehaviourKeys)) continue;
                    b.enabled = false;
                    hb.Add(b);
                }

                // same junk just not named like it
                Transform[] ts = root.GetComponentsInChildren<Transform>(true);
                for (int i = 0; i < ts.Length; i++)
                {
                    Transform t = ts[i];
                    // activeSelf rather than activeInHierarchy, so children under an already
                    // inactive parent are still checked and recorded on their own.
                    if (t == null || !t.gameObject.activeSelf) continue;
                    if (IsGameplay(t)) continue;
                    if (!HasAny(t.name.ToLowerInvariant(), ObjectKeys)) continue;
                    t.gameObject.SetActive(false);
                    ho.Add(t.gameObject);
                }
            }
        }

        public static void RestoreHidden()
        {
            // The null checks skip objects destroyed since they were hidden; clearing afterwards
            // makes a second call do nothing.
            for (int i = 0; i < hr.Count; i++) if (hr[i] != null) hr[i].enabled = true;
            for (int i = 0; i < hc.Count; i++) if (hc[i] != null) hc[i].enabled = true;
            for (int i = 0; i < hb.Count; i++) if (hb[i] != null) hb[i].enabled = true;
            for (int i = 0; i < ho.Count; i++) if (ho[i] != null) ho[i].SetActive(true);
            hr.Clear();
            hc.Clear();
            hb.Clear();
            ho.Clear();
        }

        /// <summary>
        /// Plain case-sensitive Contains, so callers lowercase the input and every key is
        /// lowercase.
        /// </summary>
        private static bool HasAny(string s, string[] keys)
        {
            for (int i = 0; i < keys.Length; i++) if (s.Contains(keys[i])) return true;
            return false;
        }

        /// <summary>
        /// Result of the last Begin, read by Hide when deciding which solid colliders to keep.
        /// </summary>
        public static GroundBro Ground = new GroundBro();

        private static GroundBro FindGround()
        {
            GroundBro g = new GroundBro();
            // One ray straight down from (0,1000,0) for 2000 units, on all layers, ignoring
            // triggers.
            RaycastHit[] hits = Physics.RaycastAll(new Vector3(0f, 1000f, 0f), Vector3.down, 2000f, -1, QueryTriggerInteraction.Ignore);
            float best = -1f;
            RaycastHit pick = default(RaycastHit);
            bool got = false;
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].collider == null) continue;
                // The hit whose collider has the largest bounds diagonal wins, not the highest
                // hit. A 2×2×2 crate (sqrMagnitude 12) standing on a 500×1×500 floor loses to the
                // floor. With no hits, found stays false.
                float sz = hits[i].collider.bounds.size.sqrMagnitude;
                if (sz <= best) continue;
                best = sz;
                pick = hits[i];
                got = true;
            }
            if (got)
            {
                g.found = true;
                g.y = pick.point.y;
                g.layer = pick.collider.gameObject.layer;
                g.collider = pick.collider;
                // If reading the tag throws, the tag keeps its default.
                try { g.tag = pick.collider.tag; } catch { }
            }
            return g;
        }

        private static void Dump(Scene scene, GroundBro g)
        {
            if (!scene.IsValid() || !scene.isLoaded) return;
            Dictionary<string, int> comps = new Dictionary<string, int>();
            int r = 0, c = 0;
            GameObject[] rootlist = scene.GetRootGameObjects();
            for (int q = 0; q < rootlist.Length; q++)
            {
                GameObject r2 = rootlist[q];
                Behaviour[] bs = r2.GetComponentsInChildren<Behaviour>(true);
                for (int i = 0; i < bs.Length; i++)
                {
                    if (bs[i] == null) continue;
                    string n = bs[i].GetType().Name;
                    // TryGetValue leaves v at 0 for a name not seen yet, so the first sighting
                    // stores 1.
                    int v; comps.TryGetValue(n, out v);
                    comps[n] = v + 1;
                }
                r += r2.GetComponentsInChildren<Renderer>(true).Length;
                c += r2.GetComponentsInChildren<Collider>(true).Length;
            }
            // The 25 most frequent behaviour types, formatted as "Namexcount".
            string list = string.Join(", ", comps.OrderByDescending(kv => kv.Value).Take(25).Select(kv => kv.Key + "x" + kv.Value).ToArray());
            PlsWorkBro.Log.LogInfo("[Dump] scene=" + scene.name + " renderers=" + r + " colliders=" + c);
            PlsWorkBro.Log.LogInfo("[Dump] ground found=" + g.found + " y=" + g.y + " layer=" + g.layer + " tag=" + g.tag
                + " collider=" + (g.collider != null ? g.collider.GetType().Name + "/" + g.collider.name : "none"));
            PlsWorkBro.Log.LogInfo("[Dump] components: " + list);
        }
    }

    public class RunnerBro : MonoBehaviour
    {
        /// <summary>
        /// These must be assigned right after AddComponent, before Start runs on the next frame.
        /// </summary>
        public Scene Target;
        public GameObject Skip;

        private IEnumerator Start()
        {
            // hide at several moments cause scenes pokes back sometimes
            int[] waits = new int[] { 2, 8, 30, 60, 120, 240 };
            for (int w = 0; w < waits.Length; w++)
            {
                for (int i = 0; i < waits[w]; i++) yield return null;
                HideBro.Hide(Target, Skip);
                SkyBro.Reapply();
            }
        }
    }
