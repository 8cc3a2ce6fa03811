/* Host side of the engine stand-in (not Unity API): Host runs one frame at a time in Unity's
 * order, loads scenes, keeps objects alive across loads and feeds Input. Also here: Time, and
 * the MonoBehaviour machinery Unity keeps inside the engine: messages found by reflection and
 * cached per type, Awake/OnEnable/Start/OnDisable/OnDestroy bookkeeping, execution order,
 * coroutines, and the end-of-frame destroy queue. */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        internal static float frameTime, frameDelta, unscaled, unscaledDelta;
        internal static bool inFixed;
        internal static float fixedTime;

        // Inside FixedUpdate (and the physics step) time and deltaTime report the fixed step.
        public static float time => inFixed ? fixedTime : frameTime;
        public static float deltaTime => inFixed ? fixedDeltaTime : frameDelta;
        public static float fixedDeltaTime => 0.02f;
        public static float unscaledTime => unscaled;
        public static float unscaledDeltaTime => unscaledDelta;
    }

    public static class Host
    {
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static Vector3 MousePosition;
        public static Vector2 MouseDelta;
        public static Vector2 Scroll;
        public static readonly HashSet<int> MouseButtons = new HashSet<int>();
        public static int ScreenWidth = 1920, ScreenHeight = 1080;
        public static readonly List<string> Labels = new List<string>();
        public static readonly List<string> Errors = new List<string>();
        public static int FrameCount { get; private set; }

        static double clock, fixedClock;

        static readonly Ordered updates = new Ordered(), fixedUpdates = new Ordered(), lateUpdates = new Ordered(), guis = new Ordered();
        static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly HashSet<Object> destroyQueued = new HashSet<Object>();

        /// <summary>One frame: input, Starts, fixed steps, Update, coroutines, LateUpdate, pre-cull, OnGUI, destroys.</summary>
        public static void Frame(float dt = 1f / 60f)
        {
            FrameCount++;
            Labels.Clear();
            clock += dt;
            Time.frameTime = (float)clock;
            Time.frameDelta = dt;
            Time.unscaled = (float)clock;
            Time.unscaledDelta = dt;
            List<Event> events = Input.Advance();

            RunStarts();
            double step = Time.fixedDeltaTime;
            while (fixedClock + step <= clock + 1e-9)
            {
                fixedClock += step;
                Time.fixedTime = (float)fixedClock;
                Time.inFixed = true;
                try
                {
                    Run(fixedUpdates, m => m.FixedUpdate);
                    Physics.Step(Time.fixedDeltaTime);
                }
                finally { Time.inFixed = false; }
            }
            RunStarts();
            Run(updates, m => m.Update);
            StepRoutines();
            Run(lateUpdates, m => m.LateUpdate);

            foreach (Camera cam in Camera.allCameras)
            {
                Camera.CameraCallback pre = Camera.onPreCull;
                if (pre == null) break;
                try { pre(cam); } catch (Exception ex) { Report(ex); }
            }

            events.Add(new Event(EventType.Repaint));
            try
            {
                foreach (Event e in events)
                {
                    Event.current = e;
                    Run(guis, m => m.OnGUI);
                }
            }
            finally { Event.current = null; }

            FlushDestroys();
            MouseDelta = Vector2.zero;
            Scroll = Vector2.zero;
        }

        /// <summary>
        /// A single-mode load: every loaded scene but the keep-alive one is emptied and unloaded,
        /// the new scene becomes active, fill builds it, then sceneLoaded is raised.
        /// </summary>
        public static Scene LoadScene(string name, Action<Scene> fill)
        {
            FlushDestroys();
            foreach (SceneData old in SceneData.loaded.ToArray())
            {
                if (old.IsKeep) continue;
                foreach (GameObject root in old.roots.ToArray()) Object.DestroyImmediate(root);
                old.isLoaded = false;
                SceneData.loaded.Remove(old);
            }
            SceneData data = new SceneData(name);
            SceneData.active = data;
            Scene scene = new Scene(data);
            fill?.Invoke(scene);
            SceneManager.RaiseLoaded(scene, LoadSceneMode.Single);
            return scene;
        }

        /// <summary>DontDestroyOnLoad: moves a root object to the scene that loads never unload.</summary>
        public static void Keep(GameObject go)
        {
            if (go == null || go.transform.parent != null) return;
            SceneManager.MoveGameObjectToScene(go, new Scene(SceneData.Keep));
        }

        internal static void Report(Exception ex)
        {
            Console.Out.WriteLine("[Error  :Unity] " + ex);
            Errors.Add(ex.ToString());
        }

        // ---- MonoBehaviour lifetime ----

        internal static void Register(MonoBehaviour mb)
        {
            Messages m = Messages.Of(mb.GetType());
            mb.msgs = m;
            if (m.Update != null) updates.Add(mb);
            if (m.FixedUpdate != null) fixedUpdates.Add(mb);
            if (m.LateUpdate != null) lateUpdates.Add(mb);
            if (m.OnGUI != null) guis.Add(mb);
        }

        /// <summary>The object became active (or the behaviour enabled): Awake once, then OnEnable and a pending Start.</summary>
        internal static void Activate(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, mb.msgs.Awake);
            }
            if (mb.destroyed || !mb.go.hierActive || !mb.en || mb.live) return;
            mb.live = true;
            Call(mb, mb.msgs.OnEnable);
            if (!mb.started && !mb.startQueued)
            {
                mb.startQueued = true;
                startQueue.Add(mb);
            }
        }

        /// <summary>Disabled or deactivated: OnDisable, and its coroutines stop.</summary>
        internal static void Deactivate(MonoBehaviour mb)
        {
            if (!mb.live) return;
            mb.live = false;
            StopRoutines(mb);
            Call(mb, mb.msgs.OnDisable);
        }

        /// <summary>OnDestroy, only for behaviours that were ever awake.</summary>
        internal static void Destroyed(MonoBehaviour mb)
        {
            StopRoutines(mb);
            if (mb.awoken && !mb.destroyed) Call(mb, mb.msgs.OnDestroy);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (destroyQueued.Add(obj)) destroyQueue.Add(obj);
        }

        static void FlushDestroys()
        {
            // OnDestroy may queue more; those go in this same flush.
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                destroyQueued.Clear();
                foreach (Object o in batch) Object.DestroyImmediate(o);
            }
        }

        static void RunStarts()
        {
            if (startQueue.Count == 0) return;
            MonoBehaviour[] batch = startQueue.ToArray();
            startQueue.Clear();
            Array.Sort(batch, Ordered.Compare);
            foreach (MonoBehaviour mb in batch)
            {
                mb.startQueued = false;
                // Disabled before its Start: the next OnEnable queues it again.
                if (mb.destroyed || !mb.live || mb.started) continue;
                mb.started = true;
                MethodInfo start = mb.msgs.Start;
                if (start == null) continue;
                if (mb.msgs.StartIsRoutine)
                {
                    object e = Invoke(mb, start, null);
                    if (e is IEnumerator it) StartRoutine(mb, it);
                }
                else Call(mb, start);
            }
        }

        static void Run(Ordered list, Func<Messages, MethodInfo> pick)
        {
            // A snapshot: behaviours added during the pass wait for the next one.
            foreach (MonoBehaviour mb in list.Snapshot())
                if (!mb.destroyed && mb.live && mb.started) Call(mb, pick(mb.msgs));
        }

        internal static void Call(MonoBehaviour mb, MethodInfo m, object arg = null)
        {
            if (m == null) return;
            Invoke(mb, m, arg == null ? null : new[] { arg });
        }

        static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try { return m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception ex) { Report(ex); return null; }
        }

        // ---- coroutines ----

        static void StartRoutine(MonoBehaviour owner, IEnumerator e)
        {
            Routine r = new Routine { owner = owner };
            r.stack.Push(e);
            (owner.routines ?? (owner.routines = new List<Routine>())).Add(r);
            routines.Add(r);
            // It runs at once up to its first yield, as Unity does.
            Advance(r);
        }

        /// <summary>Runs a coroutine to its next plain yield; a yielded IEnumerator runs as a nested one first.</summary>
        static void Advance(Routine r)
        {
            r.lastFrame = FrameCount;
            while (!r.dead && r.stack.Count > 0)
            {
                IEnumerator top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Report(ex); r.dead = true; return; }
                if (r.dead) return;
                if (!more) { r.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { r.stack.Push(nested); continue; }
                return;
            }
            r.dead = true;
        }

        static void StepRoutines()
        {
            Routine[] all = routines.ToArray();
            foreach (Routine r in all)
            {
                if (r.dead || r.owner.destroyed) { r.dead = true; continue; }
                // Never twice in one frame: one started this frame waits for the next.
                if (r.lastFrame == FrameCount) continue;
                Advance(r);
            }
            routines.RemoveAll(r => r.dead);
        }

        static void StopRoutines(MonoBehaviour mb)
        {
            if (mb.routines == null) return;
            foreach (Routine r in mb.routines) r.dead = true;
            mb.routines.Clear();
        }

        /// <summary>Collision messages go to every MonoBehaviour on the object, enabled or not, as in Unity.</summary>
        internal static void SendCollision(GameObject target, bool enter, Collision c)
        {
            if (target.destroyed || !target.hierActive) return;
            foreach (Component comp in target.comps.ToArray())
            {
                if (comp is MonoBehaviour mb && !mb.destroyed)
                    Call(mb, enter ? mb.msgs.OnCollisionEnter : mb.msgs.OnCollisionStay, c);
            }
        }
    }

    /// <summary>A MonoBehaviour type's messages, looked up once: public or private, on it or a base type.</summary>
    sealed class Messages
    {
        internal MethodInfo Awake, OnEnable, OnDisable, Start, Update, FixedUpdate, LateUpdate, OnGUI, OnDestroy;
        internal MethodInfo OnCollisionEnter, OnCollisionStay;
        internal bool StartIsRoutine;
        internal int Order;

        static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

        internal static Messages Of(Type type)
        {
            if (cache.TryGetValue(type, out Messages m)) return m;
            m = new Messages();
            m.Awake = Find(type, "Awake", null);
            m.OnEnable = Find(type, "OnEnable", null);
            m.OnDisable = Find(type, "OnDisable", null);
            m.Start = Find(type, "Start", null);
            m.StartIsRoutine = m.Start != null && m.Start.ReturnType == typeof(IEnumerator);
            m.Update = Find(type, "Update", null);
            m.FixedUpdate = Find(type, "FixedUpdate", null);
            m.LateUpdate = Find(type, "LateUpdate", null);
            m.OnGUI = Find(type, "OnGUI", null);
            m.OnDestroy = Find(type, "OnDestroy", null);
            m.OnCollisionEnter = Find(type, "OnCollisionEnter", typeof(Collision));
            m.OnCollisionStay = Find(type, "OnCollisionStay", typeof(Collision));
            DefaultExecutionOrder attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
            m.Order = attr != null ? attr.order : 0;
            cache[type] = m;
            return m;
        }

        // The most derived declaration wins; the engine's own classes declare none of these.
        static MethodInfo Find(Type type, string name, Type arg)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = mi.GetParameters();
                    if (arg == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType == arg) return mi;
                }
            }
            return null;
        }
    }

    /// <summary>MonoBehaviours with one message, kept in execution order: by DefaultExecutionOrder, then creation.</summary>
    sealed class Ordered
    {
        readonly List<MonoBehaviour> items = new List<MonoBehaviour>();

        internal static int Compare(MonoBehaviour a, MonoBehaviour b)
        {
            int c = a.msgs.Order.CompareTo(b.msgs.Order);
            return c != 0 ? c : a.GetInstanceID().CompareTo(b.GetInstanceID());
        }

        internal void Add(MonoBehaviour mb)
        {
            int i = items.Count;
            while (i > 0 && Compare(items[i - 1], mb) > 0) i--;
            items.Insert(i, mb);
        }

        /// <summary>Sweeps out destroyed entries and returns a copy of the rest.</summary>
        internal MonoBehaviour[] Snapshot()
        {
            items.RemoveAll(m => m.destroyed);
            return items.ToArray();
        }
    }

    /// <summary>A running coroutine: its owner and the stack of nested enumerators.</summary>
    sealed class Routine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal int lastFrame;
        internal bool dead;
    }
}
