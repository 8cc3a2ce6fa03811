/*
 * Widens the game's camera limits at run time and puts them back when the component is destroyed.
 * Scan runs on a staggered schedule and then every 3 seconds. It finds float, vector and bounds
 * fields on camera-related game components whose names suggest a limit, and multiplies them by
 * LimitScale through Apply. Every touched field is recorded in kept with its original and scaled
 * value. LateUpdate uses that record to push back any value the game resets, and F8, F7 and
 * OnDestroy use it to rescale or restore. Update separately raises camera clip planes and the
 * CameraMovement map radius, and F9/F10 only log diagnostics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using TFBGames;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class KeyBro
{
    /// <summary>
    /// Latches on the first input exception, so every later Down call returns false without
    /// touching Input again.
    /// </summary>
    static bool bad;

    public static bool Down(KeyCode k)
    {
        if (bad) return false;
        try { return Input.GetKeyDown(k); }
        catch (Exception e) { Fail(e); return false; }
    }

    public static Vector3 Mouse()
    {
        try { return Input.mousePosition; }
        catch { return Vector3.zero; }
    }

    static void Fail(Exception e)
    {
        bad = true;
        PlsWorkBro.Log.LogWarning("Legacy Input ghosted us bro, keys disabled: " + e.Message);
    }
}

public class ZoomOutBro : MonoBehaviour
{
    public float Far = 9000f;
    public float NearClip = 0.6f;

    /// <summary>
    /// Float fields match on any of these words; vector and bounds fields only match the narrower
    /// vecWords.
    /// </summary>
    static readonly string[] okWords = { "max", "limit", "bound", "clamp", "range", "far", "zoomout", "extent", "edge" };
    static readonly string[] vecWords = { "max", "limit", "bound", "clamp" };
    /// <summary>
    /// Vetoes a name hit, e.g. "maxZoomSpeed" contains "max" but also "speed" and is skipped.
    /// </summary>
    static readonly string[] noWords = { "min", "speed", "sens", "smooth", "time", "damp", "fov", "angle", "rot", "pitch", "yaw", "health", "damage", "force", "fall" };
    static readonly string[] nameWords = { "cameraboun", "cameralimit", "camlimit", "cambound", "camerabox", "camerawall" };
    static readonly string[] minWords = { "min" };
    /// <summary>
    /// A "min" field is only a candidate when its value is negative and none of these words appear,
    /// which targets lower edge coordinates such as a negative minimum X.
    /// </summary>
    static readonly string[] minNoWords = { "zoom", "speed", "sens", "smooth", "time", "damp", "fov", "angle", "rot", "pitch", "yaw", "health", "damage", "force", "fall" };

    public float LimitScale = 200f;
    public float MapHalfX = 600f;
    public float MapHalfZ = 600f;
    float timer;
    float rescanT;

    /// <summary>
    /// comp, field and original are needed to restore a value; scaled is what LateUpdate keeps
    /// reasserting.
    /// </summary>
    sealed class Kept { public Component comp; public FieldInfo field; public object original; public object scaled; }
    readonly Dictionary<string, Kept> kept = new Dictionary<string, Kept>();
    readonly List<KeyValuePair<Transform, Vector3>> scaledObjs = new List<KeyValuePair<Transform, Vector3>>();
    readonly Dictionary<Camera, Vector2> camOrig = new Dictionary<Camera, Vector2>();
    float holdT;
    bool dumped;

    static bool HasAny(string s, string[] keys)
    {
        for (int i = 0; i < keys.Length; i++) if (s.Contains(keys[i])) return true;
        return false;
    }

    static bool IsNegative(object v)
    {
        if (v is float) return (float)v < 0f;
        if (v is Vector2) { Vector2 a = (Vector2)v; return a.x < 0f || a.y < 0f; }
        if (v is Vector3) { Vector3 a = (Vector3)v; return a.x < 0f || a.y < 0f || a.z < 0f; }
        return false;
    }
    static bool IsClose(object a, object b)
    {
        if (a == null || b == null) return false;
        // Five percent relative tolerance plus 0.001, e.g. 9.6 is close to 10 (difference 0.4,
        // limit 0.501) but 9.4 is not.
        if (a is float && b is float) { float x = (float)a, y = (float)b; return Mathf.Abs(x - y) <= Mathf.Abs(y) * 0.05f + 1e-3f; }
        if (a is Vector2 && b is Vector2) return ((Vector2)a - (Vector2)b).magnitude <= ((Vector2)b).magnitude * 0.05f + 1e-3f;
        if (a is Vector3 && b is Vector3) return ((Vector3)a - (Vector3)b).magnitude <= ((Vector3)b).magnitude * 0.05f + 1e-3f;
        // Bounds are compared by size only, so a moved box of the same size still counts as close.
        if (a is Bounds && b is Bounds) return (((Bounds)a).size - ((Bounds)b).size).magnitude <= ((Bounds)b).size.magnitude * 0.05f + 1e-3f;
        return a.Equals(b);
    }

    IEnumerator Start()
    {
        // Waits are relative, so scans land about 1, 31, 181 and 781 frames after start, catching
        // camera components created late. Named objects are scaled only once, after the first
        // wait, because repeated scaling would compound.
        int[] waits = { 1, 30, 150, 600 };
        for (int w = 0; w < waits.Length; w++)
        {
            for (int i = 0; i < waits[w]; i++) yield return null;
            Scan();
            if (w == 0) ScaleNamedObjects();
        }
    }

    void Update()
    {
        timer += Time.unscaledDeltaTime;
        // Clip planes and map radius are pushed every 0.25 s of unscaled time, so they keep
        // working while the game is paused or slowed.
        if (timer >= 0.25f)
        {
            timer = 0f;
            LiftMapRadius();
            Camera[] cams = Camera.allCameras;
            for (int c = 0; c < cams.Length; c++)
            {
                Camera cam = cams[c];
                if (cam == null || cam.orthographic || cam.targetTexture != null) continue;
                // The first-seen clip planes are stored before any change, so OnDestroy can
                // restore them.
                if (!camOrig.ContainsKey(cam)) camOrig[cam] = new Vector2(cam.nearClipPlane, cam.farClipPlane);
                if (cam.farClipPlane < Far) cam.farClipPlane = Far;
                // The near plane is only raised when the far plane is very large. This keeps the
                // far-to-near ratio, and with it depth precision, in check.
                if (Far > 3000f && cam.nearClipPlane < NearClip) cam.nearClipPlane = NearClip;
            }
        }
        rescanT += Time.unscaledDeltaTime;
        if (rescanT >= 3f) { rescanT = 0f; Scan(); }

        if (KeyBro.Down(KeyCode.F8))
        {
            // Rescales from each original rather than the current value, so 200 becomes 500 and an
            // original 3 becomes 1500, not 3 × 200 × 500.
            LimitScale *= 2.5f;
            foreach (Kept k in kept.Values)
            {
                if (k.comp == null) continue;
                object sc = Scale(k.original);
                if (sc == null) continue;
                k.scaled = sc;
                try { k.field.SetValue(k.comp, sc); } catch { }
            }
            PlsWorkBro.Log.LogInfo("[Cam] LimitScale x2.5 -> " + LimitScale);
        }
        if (KeyBro.Down(KeyCode.F7))
        {
            foreach (Kept k in kept.Values)
            {
                if (k.comp == null) continue;
                try { k.field.SetValue(k.comp, k.original); } catch { }
            }
            // After the clear, the next periodic Scan finds the same fields at their original
            // values and scales them again.
            kept.Clear();
            PlsWorkBro.Log.LogInfo("[Cam] reset limits");
        }
        if (KeyBro.Down(KeyCode.F9)) Probe();
        if (KeyBro.Down(KeyCode.F10)) DumpCam();
    }

    void LateUpdate()
    {
        holdT += Time.unscaledDeltaTime;
        // Runs every 0.1 s after the game's own Update, undoing any limit the game wrote back.
        if (holdT < 0.1f) return;
        holdT = 0f;
        foreach (Kept k in kept.Values)
        {
            if (k.comp == null || k.scaled == null) continue;
            try
            {
                object cur = k.field.GetValue(k.comp);
                if (!IsClose(cur, k.scaled)) k.field.SetValue(k.comp, k.scaled);
            }
            catch { }
        }
    }

    void Scan()
    {
        try
        {
            List<Transform> roots = new List<Transform>();
            PlayerCamerasManager pcm = ServiceLocator.GetService<PlayerCamerasManager>();
            if (pcm != null && pcm.Cameras != null)
                foreach (PlayerCamera pc in pcm.Cameras.Values)
                    if (pc != null) roots.Add(pc.transform);
            Transform mc = DuctTapeBro.MainCamTransform();
            if (mc != null) roots.Add(mc);
            Camera[] cams = Camera.allCameras;
            for (int i = 0; i < cams.Length; i++) if (cams[i] != null) roots.Add(cams[i].transform);

            HashSet<Component> set = new HashSet<Component>();
            for (int r = 0; r < roots.Count; r++)
            {
                MonoBehaviour[] kids = roots[r].GetComponentsInChildren<MonoBehaviour>(true);
                for (int i = 0; i < kids.Length; i++) if (kids[i] != null) set.Add(kids[i]);
                Transform up = roots[r];
                // Also takes components on the root itself and its direct parent (u = 0 and 1),
                // since camera controllers may sit above the camera.
                for (int u = 0; u < 2 && up != null; u++) { MonoBehaviour[] ups = up.GetComponents<MonoBehaviour>(); for (int i = 0; i < ups.Length; i++) if (ups[i] != null) set.Add(ups[i]); up = up.parent; }
            }
            Assembly tabs = typeof(MapAsset).Assembly; // TABS game code only, not some random fuckass mod up above
            foreach (Component c in set)
            {
                if (c == null) continue;
                if (c.GetType().Assembly != tabs) continue;
                ScanComp(c);
            }
            // Set only after a full scan, so the per-field [CamDump] lines in ScanComp are logged
            // during the first scan alone.
            dumped = true;
        }
        catch (Exception e) { PlsWorkBro.Log.LogWarning("AMMMDDD camera scan flopped: " + e.Message); }
    }

    void ScanComp(Component c)
    {
        BindingFlags fl = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        // Walks the type chain with DeclaredOnly so private fields of base classes are also seen,
        // stopping at MonoBehaviour.
        for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
        {
            FieldInfo[] fields = t.GetFields(fl);
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo f = fields[i];
                Type ft = f.FieldType;
                bool isFloat = ft == typeof(float);
                if (!isFloat && ft != typeof(Vector2) && ft != typeof(Vector3) && ft != typeof(Bounds)) continue;
                object val;
                try { val = f.GetValue(c); } catch { continue; }
                string nm = f.Name.ToLowerInvariant();
                if (!dumped) PlsWorkBro.Log.LogInfo("[CamDump] " + t.Name + "." + f.Name + " = " + val);

                bool hit = isFloat ? HasAny(nm, okWords) : HasAny(nm, vecWords);
                // negHit never passes the noWords check below, because that check only applies to
                // name hits, so "min" in noWords does not block it.
                bool negHit = !hit && HasAny(nm, minWords) && !HasAny(nm, minNoWords) && IsNegative(val);
                if (!hit && !negHit) continue;
                if (hit && HasAny(nm, noWords)) continue;
                Apply(c, f, val);
            }
        }
    }

    void Apply(Component c, FieldInfo f, object val)
    {
        // The key uses instance ID plus declaring type and field name, so the same field on two
        // components, or same-named fields in a type chain, get separate entries.
        string key = c.GetInstanceID() + ":" + f.DeclaringType.Name + "." + f.Name;
        Kept k;
        if (kept.TryGetValue(key, out k))
        {
            // The value is still ours, so nothing is done; a different value means the game set a
            // new base, which becomes the original and is scaled again.
            if (IsClose(val, k.scaled)) return;
            k.original = val;
        }
        else
        {
            k = new Kept();
            k.comp = c;
            k.field = f;
            k.original = val;
            kept[key] = k;
        }
        object sc = Scale(val);
        // Zero, infinite or NaN floats are left alone, since scaling would be meaningless or still
        // infinite.
        if (sc == null) return;
        k.scaled = sc;
        try
        {
            f.SetValue(c, sc);
            PlsWorkBro.Log.LogInfo("[Cam] " + f.DeclaringType.Name + "." + f.Name + ": " + val + " -> " + sc);
        }
        catch { }
    }

    object Scale(object val)
    {
        if (val is float)
        {
            float f = (float)val;
            if (f == 0f || float.IsInfinity(f) || float.IsNaN(f)) return null;
            return f * LimitScale;
        }
        if (val is Vector2) return (Vector2)val * LimitScale;
        if (val is Vector3) return (Vector3)val * LimitScale;
        if (val is Bounds)
        {
            Bounds b = (Bounds)val;
            Vector3 size = b.size * LimitScale;
            // Bounds are widened to at least cover the map plus margin around their centre, e.g.
            // centre x 100 with MapHalfX 600 gives (100 + 600) × 2 + 400 = 1800, so a box of size
            // 5 × 200 = 1000 grows to 1800.
            size.x = Mathf.Max(size.x, (Mathf.Abs(b.center.x) + MapHalfX) * 2f + 400f);
            size.z = Mathf.Max(size.z, (Mathf.Abs(b.center.z) + MapHalfZ) * 2f + 400f);
            return new Bounds(b.center, size);
        }
        return null;
    }

    void ScaleNamedObjects()
    {
        Scene sc = gameObject.scene;
        if (!sc.IsValid()) return;
        GameObject[] roots = sc.GetRootGameObjects();
        for (int i = 0; i < roots.Length; i++)
        {
            // Objects under this component's own root are skipped, since their names can match
            // nameWords.
            if (roots[i] == gameObject) continue; // our boundary masters carry the same words by accident bro, test caught em
            Transform[] all = roots[i].GetComponentsInChildren<Transform>(true);
            for (int t = 0; t < all.Length; t++)
            {
                if (!HasAny(all[t].name.ToLowerInvariant(), nameWords)) continue;
                // The original local scale is stored first, so OnDestroy can restore it.
                scaledObjs.Add(new KeyValuePair<Transform, Vector3>(all[t], all[t].localScale));
                all[t].localScale = all[t].localScale * LimitScale;
                PlsWorkBro.Log.LogInfo("[Cam] scaled object " + all[t].name);
            }
        }
    }

    void OnDestroy()
    {
        // Undoes everything in reverse categories: fields, object scales, then clip planes,
        // skipping targets Unity has already destroyed.
        foreach (Kept k in kept.Values)
        {
            if (k.comp == null) continue;
            try { k.field.SetValue(k.comp, k.original); } catch { }
        }
        kept.Clear();
        for (int i = 0; i < scaledObjs.Count; i++) if (scaledObjs[i].Key != null) scaledObjs[i].Key.localScale = scaledObjs[i].Value;
        scaledObjs.Clear();
        foreach (KeyValuePair<Camera, Vector2> kv in camOrig)
        {
            if (kv.Key == null) continue;
            kv.Key.nearClipPlane = kv.Value.x;
            kv.Key.farClipPlane = kv.Value.y;
        }
        camOrig.Clear();
    }

    // native map limit, CameraMovement m_mapRadius bro
    readonly List<Component> moveComps = new List<Component>();
    /// <summary>
    /// Starts above 3, so the first call searches for CameraMovement components immediately.
    /// </summary>
    float moveScanT = 99f;
    static FieldInfo fRad, fRadSqr, fYMul;
    /// <summary>
    /// Field lookups are resolved once, from the first CameraMovement found, and reused for every
    /// instance.
    /// </summary>
    static bool fInit;

    void LiftMapRadius()
    {
        try
        {
            // Adds a fixed 0.25 because Update calls this once per 0.25 s tick, so a rescan
            // happens every 12 calls, or about 3 seconds.
            moveScanT += 0.25f;
            if (moveScanT >= 3f)
            {
                moveScanT = 0f;
                moveComps.Clear();
                MonoBehaviour[] all = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>();
                for (int i = 0; i < all.Length; i++) if (all[i] != null && all[i].GetType().Name == "CameraMovement") moveComps.Add(all[i]);
            }
            // With both halves at 600 this gives 600 × 1.6 + 400 = 1360.
            float want = Mathf.Max(MapHalfX, MapHalfZ) * 1.6f + 400f;
            for (int i = 0; i < moveComps.Count; i++)
            {
                Component c = moveComps[i];
                if (c == null) continue;
                Type t = c.GetType();
                if (!fInit)
                {
                    fInit = true;
                    BindingFlags fl = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                    fRad = t.GetField("m_mapRadius", fl);
                    fRadSqr = t.GetField("m_mapRadiusSqr", fl);
                    fYMul = t.GetField("mapRadiusYMultiplier", fl);
                    PlsWorkBro.Log.LogInfo("[Cam] CameraMovement radius fields: " + (fRad != null) + " " + (fRadSqr != null) + " " + (fYMul != null));
                }
                if (fRad == null) continue;
                float cur = (float)fRad.GetValue(c);
                // Only raises the radius, so a larger value or an uninitialised zero radius is
                // left untouched.
                if (cur <= 0f || cur >= want) continue;
                fRad.SetValue(c, want);
                // The squared radius is kept in step with the radius.
                if (fRadSqr != null) fRadSqr.SetValue(c, want * want);
                if (fYMul != null && (float)fYMul.GetValue(c) < 1f) fYMul.SetValue(c, 1f);
                PlsWorkBro.Log.LogInfo("[Cam] map radius " + cur + " -> " + want);
            }
        }
        catch (Exception e) { PlsWorkBro.Log.LogWarning("[Cam] LiftMapRadius failed: " + e.Message); }
    }

    void DumpCam()
    {
        try
        {
            HashSet<Component> set = new HashSet<Component>();
            List<Component> list = new List<Component>();
            Transform cam = DuctTapeBro.MainCamTransform();
            if (cam != null)
            {
                Transform root = cam;
                while (root.parent != null) root = root.parent;
                // Takes every behaviour under the main camera's top-level root, plus below any
                // component whose type name mentions cam, bound or limit.
                list.AddRange(root.GetComponentsInChildren<MonoBehaviour>(true));
            }
            MonoBehaviour[] all = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>();
            for (int i = 0; i < all.Length; i++)
            {
                string tn = all[i].GetType().Name.ToLower();
                if (tn.Contains("cam") || tn.Contains("bound") || tn.Contains("limit")) list.Add(all[i]);
            }
            int n = 0;
            for (int i = 0; i < list.Count; i++)
            {
                Component c = list[i];
                // set.Add fails on repeats, so a component reached through both paths is printed
                // once.
                if (c == null || !set.Add(c)) continue;
                Type t = c.GetType();
                if (t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) continue;
                PlsWorkBro.Log.LogInfo("[CamDump] === " + t.FullName + " on " + c.gameObject.name);
                FieldInfo[] fs = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                for (int j = 0; j < fs.Length; j++)
                {
                    Type ft = fs[j].FieldType;
                    // Only values whose ToString is readable are printed.
                    if (!ft.IsPrimitive && !ft.IsEnum && ft != typeof(Vector2) && ft != typeof(Vector3) && ft != typeof(Bounds) && ft != typeof(Rect)) continue;
                    object v = null;
                    try { v = fs[j].GetValue(c); } catch { }
                    PlsWorkBro.Log.LogInfo("[CamDump]   " + fs[j].Name + " (" + ft.Name + ") = " + v);
                    n++;
                }
            }
            PlsWorkBro.Log.LogInfo("[CamDump] done, fields=" + n);
        }
        catch (Exception e) { PlsWorkBro.Log.LogWarning("[CamDump] failed: " + e.Message); }
    }

    void Probe()
    {
        try
        {
            Camera cam = Camera.main;
            if (cam == null) { Camera[] cams = Camera.allCameras; if (cams.Length > 0) cam = cams[0]; }
            if (cam == null) return;
            Ray ray = cam.ScreenPointToRay(KeyBro.Mouse());
            RaycastHit[] hits = Physics.RaycastAll(ray, 500000f, ~0, QueryTriggerInteraction.Ignore);
            // RaycastAll returns hits in no set order, so they are sorted nearest first before the
            // first four are logged.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            PlsWorkBro.Log.LogInfo("[Probe] hits=" + hits.Length);
            for (int i = 0; i < hits.Length && i < 4; i++)
            {
                Collider c = hits[i].collider;
                PlsWorkBro.Log.LogInfo("[Probe] #" + i + " " + c.GetType().Name + "/" + c.name + " layer=" + c.gameObject.layer + " point=" + hits[i].point + " dist=" + hits[i].distance);
            }
            if (hits.Length > 0)
            {
                int near = 0;
                // A squared distance below 6 is a radius of about 2.45, which the log rounds to
                // 2.5.
                foreach (Vector3 u in DuctTapeBro.UnitPositions()) if ((u - hits[0].point).sqrMagnitude < 6f) near++;
                PlsWorkBro.Log.LogInfo("[Probe] units within 2.5 of first hit: " + near);
            }
        }
        catch (Exception e) { PlsWorkBro.Log.LogWarning("AMMMDDD probe flopped: " + e.Message); }
    }
}
