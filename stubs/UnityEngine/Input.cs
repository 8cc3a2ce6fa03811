/* Stand-in for Unity's input and immediate-mode GUI: Input (keys, mouse buttons, the raw mouse
 * axes, position and wheel, read from what the host set in Host.Held/MouseButtons/MousePosition/
 * MouseDelta/Scroll), KeyCode, Cursor, Event/EventType (the GUI events of a frame), and GUI.Label
 * with GUISkin/GUIStyle, which records drawn texts in Host.Labels. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Tab, Escape, Space, A, D, E, F, Q, S, W,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        F6, F7, F8, F9, F10,
        RightShift, LeftShift, LeftControl, LeftAlt,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
        static readonly HashSet<int> buttons = new HashSet<int>(), lastButtons = new HashSet<int>();
        static Vector3 mouse, lastMouse;
        static Vector2 axes, scroll;

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !lastKeys.Contains(key);
        public static Vector3 mousePosition => mouse;
        public static Vector2 mouseScrollDelta => scroll;

        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return axes.x;
                case "Mouse Y": return axes.y;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        /// <summary>
        /// Takes this frame's state from the host and returns the GUI events it implies: key and
        /// button edges against the last frame, a mouse move (a drag while a button is held) and
        /// the wheel. GUI space has y pointing down, so vertical deltas are flipped there.
        /// </summary>
        internal static List<Event> Advance()
        {
            lastKeys.Clear(); lastKeys.UnionWith(keys);
            keys.Clear(); keys.UnionWith(Host.Held);
            lastButtons.Clear(); lastButtons.UnionWith(buttons);
            buttons.Clear(); buttons.UnionWith(Host.MouseButtons);
            lastMouse = mouse;
            mouse = Host.MousePosition;
            axes = Host.MouseDelta;
            scroll = Host.Scroll;

            List<Event> events = new List<Event>();
            foreach (KeyCode k in Sorted(keys, lastKeys)) events.Add(new Event(EventType.KeyDown) { keyCode = k });
            foreach (KeyCode k in Sorted(lastKeys, keys)) events.Add(new Event(EventType.KeyUp) { keyCode = k });
            foreach (int b in Sorted(buttons, lastButtons)) events.Add(new Event(EventType.MouseDown) { button = b });
            foreach (int b in Sorted(lastButtons, buttons)) events.Add(new Event(EventType.MouseUp) { button = b });
            Vector3 moved = mouse - lastMouse;
            if (moved.x != 0f || moved.y != 0f)
                events.Add(new Event(buttons.Count > 0 ? EventType.MouseDrag : EventType.MouseMove) { delta = new Vector2(moved.x, -moved.y) });
            if (scroll.x != 0f || scroll.y != 0f)
                events.Add(new Event(EventType.ScrollWheel) { delta = new Vector2(scroll.x, -scroll.y) });
            return events;
        }

        // Members of a not in b, in a fixed order so event order doesn't depend on hashing.
        static List<T> Sorted<T>(HashSet<T> a, HashSet<T> b)
        {
            List<T> list = new List<T>();
            foreach (T x in a) if (!b.Contains(x)) list.Add(x);
            list.Sort();
            return list;
        }
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
    }

    public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint }

    public sealed class Event
    {
        internal Event(EventType type) { this.type = type; }

        /// <summary>The event OnGUI is handling; null outside OnGUI.</summary>
        public static Event current { get; internal set; }

        public EventType type { get; }
        public KeyCode keyCode { get; internal set; }
        public Vector2 delta { get; internal set; }
        public int button { get; internal set; }
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>Drawing happens on Repaint, so that is when the text is recorded.</summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Event e = Event.current;
            if (e == null || e.type == EventType.Repaint) Host.Labels.Add(text);
        }
    }

    public sealed class GUISkin
    {
        internal GUISkin() { }

        public GUIStyle label { get; } = new GUIStyle();
    }

    public sealed class GUIStyle
    {
        internal GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            normal.textColor = other.normal.textColor;
        }

        public int fontSize { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public sealed class GUIStyleState
    {
        internal GUIStyleState() { }

        public Color textColor { get; set; } = Color.black;
    }
}
