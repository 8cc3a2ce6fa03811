/* Stand-in for BepInEx's plug-in surface: the BepInPlugin attribute a plug-in class carries, the
 * BaseUnityPlugin MonoBehaviour it derives from (with a Logger named after the attribute's Name),
 * and the ManualLogSource that writes "[Level  :Source] message" lines to the console. */
using System;
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx
{
    /// <summary>Marks a class as a plug-in; the host finds plug-in classes by this attribute.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    /// <summary>Base class of every plug-in: a MonoBehaviour with its own log source.</summary>
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        private ManualLogSource logger;

        /// <summary>
        /// Made on first use rather than in a constructor, so it doesn't matter how the engine
        /// creates components; the source is the attribute's Name, or the class name without one.
        /// </summary>
        protected ManualLogSource Logger
        {
            get
            {
                if (logger == null)
                {
                    BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
                    logger = new ManualLogSource(info != null ? info.Name : GetType().Name);
                }
                return logger;
            }
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>A named log source; every line goes to Console.Out with its level and source.</summary>
    public class ManualLogSource
    {
        private readonly string source;

        public ManualLogSource(string sourceName) { source = sourceName; }

        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error", data); }

        /// <summary>The level is padded to the width of "Warning" so messages line up.</summary>
        private void Write(string level, object data)
        {
            Console.Out.WriteLine("[" + level.PadRight(7) + ":" + source + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Holds nothing: plug-in files import this namespace without using anything from it, and a
    /// namespace exists only while some type lives in it.
    /// </summary>
    internal static class NamespaceAnchor { }
}
