/* Stand-in for Unity's object model: UnityEngine.Object (names, instance ids, a destroyed object
 * equal to null, deferred and immediate destruction, FindObjectsOfType), ScriptableObject,
 * GameObject (components, activity, layer, tag, scene), Component, Behaviour, MonoBehaviour and
 * the DefaultExecutionOrder attribute. The message calls themselves live in Host.cs. */
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        string objName = "";
        internal bool destroyed;

        public string name { get => GetName(); set => SetName(value); }

        // Components share their GameObject's name, as in Unity.
        internal virtual string GetName() => objName;
        internal virtual void SetName(string value) => objName = value ?? "";

        public int GetInstanceID() => id;

        internal static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;

        // A destroyed object compares equal to null; two live objects are equal only when they are one.
        public static bool operator ==(Object a, Object b)
        {
            bool an = Dead(a), bn = Dead(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !Dead(o);

        // Identity-based so dictionaries keyed by objects keep working after a key is destroyed;
        // a destroyed object also equals null, which is what `key == null` scans rely on.
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && destroyed);

        public override int GetHashCode() => id;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Destroyed at the end of the current frame (or the next one when called between frames).</summary>
        public static void Destroy(Object obj)
        {
            if (!Dead(obj)) Host.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!Dead(obj)) obj.DestroyNow();
        }

        internal virtual void DestroyNow() { destroyed = true; }

        public static Object[] FindObjectsOfType(Type type) => Registry.Find(type).ToArray();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<Object> found = Registry.Find(typeof(T));
            T[] result = new T[found.Count];
            for (int i = 0; i < result.Length; i++) result[i] = (T)found[i];
            return result;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    /// <summary>Orders a MonoBehaviour's messages against others: lower runs first.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public int order { get; }

        public DefaultExecutionOrder(int order) { this.order = order; }
    }

    public sealed class GameObject : Object
    {
        // The object whose AddComponent is running, so a component's constructor already knows its owner.
        [ThreadStatic] internal static GameObject constructing;

        internal readonly List<Component> comps = new List<Component>();
        internal List<Collider> colliders;
        internal readonly Transform tr;
        internal SceneData home;          // meaningful for roots; children take their root's
        bool selfActive = true;
        internal bool hierActive = true;
        bool dying;
        int layerValue;
        string tagValue = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            tr = (Transform)Attach(typeof(Transform));
            home = SceneData.active;
            home.roots.Add(this);
        }

        public Transform transform => tr;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => hierActive;
        public int layer { get => layerValue; set => layerValue = value; }
        public string tag { get => tagValue; set => tagValue = value; }

        public Scene scene
        {
            get
            {
                Transform t = tr;
                while (t.par != null) t = t.par;
                return new Scene(t.go.home);
            }
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.UnitCube();
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.DefaultMaterial();
            go.AddComponent<BoxCollider>();
            return go;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (destroyed) throw new InvalidOperationException("AddComponent on a destroyed GameObject");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("Can't add component of type " + type);
            // A GameObject has exactly one Transform.
            if (type == typeof(Transform)) return null;
            Component c = Attach(type);
            if (c is MonoBehaviour mb)
            {
                Host.Register(mb);
                if (hierActive) Host.Activate(mb);
            }
            return c;
        }

        Component Attach(Type type)
        {
            Component c;
            GameObject previous = constructing;
            constructing = this;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { constructing = previous; }
            c.go = this;
            comps.Add(c);
            Registry.Add(c);
            c.OnAttached();
            return c;
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < comps.Count; i++)
                if (comps[i] is T t && !comps[i].destroyed) return t;
            return default(T);
        }

        internal Component GetComponent(Type type)
        {
            for (int i = 0; i < comps.Count; i++)
                if (type.IsInstanceOfType(comps[i]) && !comps[i].destroyed) return comps[i];
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            for (int i = 0; i < comps.Count; i++)
                if (comps[i] is T t && !comps[i].destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            List<T> list = new List<T>();
            Collect(tr, false, list, true);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(tr, includeInactive, list, false);
            return list.ToArray();
        }

        // Depth first, the object's own components before its children's, as Unity lists them.
        internal static bool Collect<T>(Transform t, bool includeInactive, List<T> into, bool firstOnly)
        {
            GameObject g = t.go;
            if (!includeInactive && !g.hierActive) return false;
            for (int i = 0; i < g.comps.Count; i++)
            {
                if (g.comps[i] is T c && !g.comps[i].destroyed)
                {
                    into.Add(c);
                    if (firstOnly) return true;
                }
            }
            for (int i = 0; i < t.kids.Count; i++)
                if (Collect(t.kids[i], includeInactive, into, firstOnly) && firstOnly) return true;
            return false;
        }

        public void SetActive(bool value)
        {
            if (destroyed || selfActive == value) return;
            selfActive = value;
            RefreshActive();
        }

        /// <summary>Recomputes activeInHierarchy after this object's activeSelf or parent changed.</summary>
        internal void RefreshActive()
        {
            bool want = selfActive && (tr.par == null || tr.par.go.hierActive);
            if (want != hierActive) ApplyActive(want);
        }

        void ApplyActive(bool on)
        {
            hierActive = on;
            // Snapshots: a message may add components or children while this runs.
            Component[] mine = comps.ToArray();
            for (int i = 0; i < mine.Length; i++)
            {
                if (hierActive != on) return;  // a message flipped the object back
                if (mine[i] is MonoBehaviour mb)
                {
                    if (on) Host.Activate(mb); else Host.Deactivate(mb);
                }
            }
            Transform[] kids = tr.kids.ToArray();
            for (int i = 0; i < kids.Length; i++)
            {
                if (hierActive != on) return;
                GameObject k = kids[i].go;
                if (!k.destroyed && k.selfActive && k.hierActive != on && k.tr.par == tr) k.ApplyActive(on);
            }
        }

        internal override void DestroyNow()
        {
            if (dying) return;
            dying = true;
            // OnDisable runs across the whole hierarchy first, then OnDestroy, as an object goes.
            if (hierActive) ApplyActive(false);
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            Collect(tr, true, behaviours, false);
            foreach (MonoBehaviour mb in behaviours) Host.Destroyed(mb);
            Transform parent = tr.par;
            if (parent != null) parent.kids.Remove(tr);
            else FindHome().roots.Remove(this);
            tr.par = null;
            TearDown();
            Physics.HierarchyChanged();
        }

        void TearDown()
        {
            dying = true;
            destroyed = true;
            foreach (Component c in comps)
            {
                if (c.destroyed) continue;
                c.destroyed = true;
                Registry.Dead(c);
                c.OnRemoved();
            }
            foreach (Transform k in tr.kids) k.go.TearDown();
        }

        internal SceneData FindHome()
        {
            Transform t = tr;
            while (t.par != null) t = t.par;
            return t.go.home;
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public Component() { go = GameObject.constructing; }

        public GameObject gameObject => go;
        public Transform transform => go.tr;
        public string tag => go.tag;

        internal override string GetName() => go != null ? go.name : base.GetName();
        internal override void SetName(string value) { if (go != null) go.name = value; else base.SetName(value); }

        /// <summary>Called once the component sits on its GameObject, before any message.</summary>
        internal virtual void OnAttached() { }

        /// <summary>Called when the component is destroyed, with its object or alone.</summary>
        internal virtual void OnRemoved() { }

        public T GetComponent<T>() => go.GetComponent<T>();

        public Component GetComponent(Type type) => go.GetComponent(type);

        /// <summary>By class name, as Unity matches it; a full name also matches.</summary>
        public Component GetComponent(string type)
        {
            foreach (Component c in go.comps)
            {
                Type t = c.GetType();
                if (!c.destroyed && (t.Name == type || t.FullName == type)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>() => go.GetComponents<T>();

        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);

        /// <summary>Itself first, then each ancestor; inactive objects are passed over.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = go.tr; t != null; t = t.par)
            {
                if (!t.go.hierActive) continue;
                T found = t.go.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = go.tr; t != null; t = t.par)
            {
                if (!t.go.hierActive) continue;
                Component found = t.go.GetComponent(type);
                if (found != null) return found;
            }
            return null;
        }

        internal override void DestroyNow()
        {
            // Unity refuses to destroy a Transform on its own; its GameObject must go instead.
            if (this is Transform) return;
            if (this is MonoBehaviour mb)
            {
                Host.Deactivate(mb);
                Host.Destroyed(mb);
            }
            destroyed = true;
            go.comps.Remove(this);
            Registry.Dead(this);
            OnRemoved();
        }
    }

    public class Behaviour : Component
    {
        internal bool en = true;

        public bool enabled
        {
            get => en;
            set
            {
                if (en == value) return;
                en = value;
                if (this is MonoBehaviour mb && !destroyed && go.hierActive)
                {
                    if (value) Host.Activate(mb); else Host.Deactivate(mb);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal Messages msgs;
        internal bool awoken, live, started, startQueued;
        internal List<Routine> routines;
    }

    /// <summary>
    /// Every live component by concrete type, so FindObjectsOfType looks only at the types asked
    /// for. Destroyed entries are counted and swept out lazily on the next lookup of their type.
    /// </summary>
    static class Registry
    {
        sealed class Bucket { public readonly List<Component> items = new List<Component>(); public int dead; }

        static readonly Dictionary<Type, Bucket> byType = new Dictionary<Type, Bucket>();
        static readonly List<Type> order = new List<Type>();
        static readonly Dictionary<Type, Bucket[]> matches = new Dictionary<Type, Bucket[]>();

        public static void Add(Component c)
        {
            Type t = c.GetType();
            if (!byType.TryGetValue(t, out Bucket b))
            {
                byType[t] = b = new Bucket();
                order.Add(t);
                matches.Clear();
            }
            b.items.Add(c);
        }

        public static void Dead(Component c) => byType[c.GetType()].dead++;

        /// <summary>Components of the type or a subclass on objects active in the hierarchy.</summary>
        public static List<Object> Find(Type type)
        {
            if (!matches.TryGetValue(type, out Bucket[] buckets))
            {
                List<Bucket> list = new List<Bucket>();
                foreach (Type t in order) if (type.IsAssignableFrom(t)) list.Add(byType[t]);
                matches[type] = buckets = list.ToArray();
            }
            List<Object> found = new List<Object>();
            foreach (Bucket b in buckets)
            {
                if (b.dead > 0) { b.items.RemoveAll(c => c.destroyed); b.dead = 0; }
                foreach (Component c in b.items) if (c.go.hierActive) found.Add(c);
            }
            return found;
        }
    }
}
