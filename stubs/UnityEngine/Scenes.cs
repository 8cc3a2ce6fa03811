/* Stand-in for Unity's scene API: the Scene handle struct, SceneManager (sceneLoaded,
 * GetSceneByName, GetActiveScene, MoveGameObjectToScene), LoadSceneMode, and the UnityAction
 * delegate sceneLoaded is typed with. Loading itself is host-side: Host.LoadScene. */
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>One scene's record: its roots in order and whether it is still loaded.</summary>
    sealed class SceneData
    {
        static int lastHandle;
        internal static readonly Dictionary<int, SceneData> all = new Dictionary<int, SceneData>();
        internal static readonly List<SceneData> loaded = new List<SceneData>();
        internal static SceneData active = new SceneData("");
        static SceneData keep;

        internal readonly int handle = ++lastHandle;
        internal readonly string name;
        internal bool isLoaded = true;
        internal readonly List<GameObject> roots = new List<GameObject>();

        internal SceneData(string name)
        {
            this.name = name;
            all[handle] = this;
            loaded.Add(this);
        }

        /// <summary>The scene DontDestroyOnLoad objects live in; no load ever unloads it.</summary>
        internal static SceneData Keep => keep ?? (keep = new SceneData("DontDestroyOnLoad"));

        internal bool IsKeep => ReferenceEquals(this, keep);
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly int handle;

        internal Scene(SceneData data) { handle = data == null ? 0 : data.handle; }

        internal SceneData Data => handle != 0 && SceneData.all.TryGetValue(handle, out SceneData d) ? d : null;

        public string name => Data?.name;
        public bool isLoaded => Data != null && Data.isLoaded;
        public bool IsValid() => Data != null;

        /// <summary>Only the scene's root objects, in the order they became roots there.</summary>
        public GameObject[] GetRootGameObjects()
        {
            SceneData d = Data;
            if (d == null || !d.isLoaded) return new GameObject[0];
            return d.roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>A loaded scene by name (not the keep-alive one), or an invalid Scene.</summary>
        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData s in SceneData.loaded)
                if (!s.IsKeep && s.name == name) return new Scene(s);
            return default(Scene);
        }

        public static Scene GetActiveScene() => new Scene(SceneData.active);

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            SceneData target = scene.Data;
            if (go == null) throw new ArgumentException("The GameObject is null.");
            if (target == null || !target.isLoaded) throw new ArgumentException("The target scene is not valid or not loaded.");
            if (go.transform.parent != null) throw new ArgumentException("Only root GameObjects can be moved to another scene.");
            if (ReferenceEquals(go.home, target)) return;
            go.home.roots.Remove(go);
            go.home = target;
            target.roots.Add(go);
        }

        /// <summary>Each handler on its own, so one that throws doesn't keep the rest from hearing.</summary>
        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode)
        {
            Events.UnityAction<Scene, LoadSceneMode> handlers = sceneLoaded;
            if (handlers == null) return;
            foreach (Delegate d in handlers.GetInvocationList())
            {
                try { ((Events.UnityAction<Scene, LoadSceneMode>)d)(scene, mode); }
                catch (Exception ex) { Host.Report(ex); }
            }
        }
    }
}
