/*
 * Provides a fallback fly camera that takes over the game camera while it is on. It puts the
 * camera back when it is turned off or when a battle ends. Update turns keys and mouse into yaw,
 * pitch and pos, and Apply writes them to the camera in LateUpdate and again from the
 * Camera.onPreCull hook. Input comes from the legacy Input class until a call first throws; after
 * that, OnGUI events fill held, downs, look and wheel, and Update drains them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The high execution order runs this LateUpdate after scripts with a lower order, so Apply sets
/// the camera pose last in the frame.
/// </summary>
[DefaultExecutionOrder(32000)]
public class FreeCamBro : MonoBehaviour
{
    public KeyCode ToggleKey = KeyCode.F6;
    bool legacyOk = true;
    bool on, lookOn = true, rmb, hasLast, prevBattle;
    Vector3 origPos;
    Quaternion origRot;
    Vector3 pos;
    Vector3 lastMouse;
    float yaw, pitch, wheel, age;
    Vector2 look;
    float baseSpeed = 80f;
    readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
    /// <summary>
    /// Keys first pressed this frame. OnGUI fills this set and LateUpdate clears it, so each press
    /// reads as down for one frame only.
    /// </summary>
    readonly HashSet<KeyCode> downs = new HashSet<KeyCode>();
    Camera cam;
    GUIStyle style;

    void OnEnable() { Camera.onPreCull += PreCull; }
    void OnDisable() { Camera.onPreCull -= PreCull; SetCursor(false); }

    Camera FindCam()
    {
        // Prefers a Camera on the transform from DuctTapeBro.MainCamTransform or on one of its
        // children, and falls back to Camera.main, which may also be null.
        Transform t = DuctTapeBro.MainCamTransform();
        if (t != null)
        {
            var cc = t.GetComponent<Camera>();
            if (cc == null) cc = t.GetComponentInChildren<Camera>();
            if (cc != null) return cc;
        }
        return Camera.main;
    }

    bool KeyDown(KeyCode k)
    {
        if (legacyOk) { try { return Input.GetKeyDown(k); } catch { legacyOk = false; } }
        return downs.Contains(k);
    }

    bool KeyHeld(KeyCode k)
    {
        if (legacyOk) { try { return Input.GetKey(k); } catch { legacyOk = false; } }
        return held.Contains(k);
    }

    void Toggle()
    {
        on = !on;
        // Restores the pose saved when the camera was switched on; cam still refers to that same
        // camera here.
        if (!on && cam != null)
            cam.transform.SetPositionAndRotation(origPos, origRot);
        if (on)
        {
            cam = FindCam();
            lookOn = true;
            SetCursor(true);
            if (cam != null)
            {
                origPos = cam.transform.position;
                origRot = cam.transform.rotation;
                pos = cam.transform.position;
                Vector3 e = cam.transform.eulerAngles;
                yaw = e.y;
                // Euler angles come back in 0..360, so pitch is mapped to -180..180; for example,
                // 350 becomes -10, which keeps the ±89 clamp in Update meaningful.
                pitch = (e.x > 180f) ? e.x - 360f : e.x;
            }
        }
        if (!on) SetCursor(false);
        PlsWorkBro.Log.LogInfo("[FreeCam] " + (on ? "ON" : "OFF") + " cam=" + (cam != null ? cam.name : "none")
            + " legacyInput=" + legacyOk);
    }

    void Update()
    {
        age += Time.unscaledDeltaTime;
        if (KeyDown(ToggleKey)) Toggle();
        bool b = SkibidiWorld.Battle;
        if (prevBattle && !b && on) Toggle();
        prevBattle = b;
        if (!on) return;

        float dt = Time.unscaledDeltaTime;
        Vector2 mv = Vector2.zero;
        bool looking = false;
        float wh = 0f;

        if (legacyOk)
        {
            try
            {
                looking = lookOn;
                Vector3 m = Input.mousePosition;
                bool viaRaw = false;
                // Raw axes are preferred, and the mouse position difference is used only if
                // reading them throws. hasLast stops the first frame from jumping by a whole
                // screen position.
                try { mv = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y")) * 16.666666f; viaRaw = true; } catch { }
                if (!viaRaw && looking && hasLast) mv = new Vector2(m.x - lastMouse.x, m.y - lastMouse.y);
                lastMouse = m; hasLast = true;
                wh = Input.mouseScrollDelta.y;
            }
            catch { legacyOk = false; }
        }
        if (!legacyOk)
        {
            looking = lookOn; mv = look; wh = wheel;
        }
        look = Vector2.zero; wheel = 0f;
        if (looking)
        {
            // Turns 0.15 degrees per unit of mouse delta, and pitch stays within ±89 so the view
            // never flips over the vertical.
            yaw += mv.x * 0.15f;
            pitch = Mathf.Clamp(pitch - mv.y * 0.15f, -89f, 89f);
        }
        Quaternion q = Quaternion.Euler(pitch, yaw, 0f);
        if (Mathf.Abs(wh) > 0.01f)
            pos += q * Vector3.forward * (wh * baseSpeed * 0.12f);

        Vector3 d = Vector3.zero;
        if (KeyHeld(KeyCode.W) || KeyHeld(KeyCode.UpArrow)) d += q * Vector3.forward;
        if (KeyHeld(KeyCode.S) || KeyHeld(KeyCode.DownArrow)) d -= q * Vector3.forward;
        if (KeyHeld(KeyCode.D) || KeyHeld(KeyCode.RightArrow)) d += q * Vector3.right;
        if (KeyHeld(KeyCode.A) || KeyHeld(KeyCode.LeftArrow)) d -= q * Vector3.right;
        if (KeyHeld(KeyCode.E) || KeyHeld(KeyCode.Space)) d += Vector3.up;
        if (KeyHeld(KeyCode.Q) || KeyHeld(KeyCode.LeftControl)) d += Vector3.down;
        if (d.sqrMagnitude > 0.0001f)
        {
            float s = baseSpeed;
            if (KeyHeld(KeyCode.LeftShift) || KeyHeld(KeyCode.RightShift)) s *= 4f;
            if (KeyHeld(KeyCode.LeftAlt)) s *= 0.2f;
            // Normalizing keeps diagonal moves at the same speed. With Shift the speed is 80 × 4 =
            // 320 units per second, with Alt it is 16, and with both it is 64.
            pos += d.normalized * (s * dt);
        }
    }

    static void SetCursor(bool look)
    {
        try { Cursor.lockState = look ? CursorLockMode.Locked : CursorLockMode.None; Cursor.visible = !look; } catch { }
    }

    void Apply()
    {
        if (!on) return;
        if (cam == null) cam = FindCam();
        if (cam == null) return;
        cam.transform.SetPositionAndRotation(pos, Quaternion.Euler(pitch, yaw, 0f));
        if (cam.farClipPlane < 9000f) cam.farClipPlane = 9000f;
    }

    void LateUpdate() { Apply(); downs.Clear(); }

    void PreCull(Camera c)
    {
        // Applies the pose again just before this camera culls, which overrides any pose set after
        // LateUpdate.
        if (on && c == cam) Apply();
    }

    void OnGUI()
    {
        Event e = Event.current;
        if (e != null && !legacyOk)
        {
            if (e.type == EventType.KeyDown && e.keyCode != KeyCode.None)
            { if (held.Add(e.keyCode)) downs.Add(e.keyCode); }
            else if (e.type == EventType.KeyUp) held.Remove(e.keyCode);
            else if (e.type == EventType.MouseDown && e.button == 1) rmb = true;
            else if (e.type == EventType.MouseUp && e.button == 1) rmb = false;
            else if ((e.type == EventType.MouseDrag || e.type == EventType.MouseMove) && lookOn)
                look += new Vector2(e.delta.x, -e.delta.y);
            else if (e.type == EventType.ScrollWheel) wheel += -e.delta.y;
        }
        // Only Repaint events draw. The style is built lazily because GUI.skin can only be used
        // inside OnGUI.
        if (e == null || e.type != EventType.Repaint) return;
        if (style == null)
        {
            style = new GUIStyle(GUI.skin.label);
            style.fontSize = 14;
            style.normal.textColor = Color.white;
        }
        if (on)
            GUI.Label(new Rect(10, 10, 900, 26),
                "FREE CAM  [F6] off   [F6] exit (back to original view)   WASD move   Q/E down/up   Shift fast   wheel zoom"
                + "   speed=" + Mathf.RoundToInt(baseSpeed), style);
        else if (age < 15f)
            GUI.Label(new Rect(10, 10, 600, 26), "[F6] = backup free camera (game camera: F / Tab)", style);
    }
}
