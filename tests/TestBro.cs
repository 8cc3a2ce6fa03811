/*
 * What every test shares: the plug-in started once per process the way the example host starts
 * it, with the console teed so tests can read the plug-in's log lines, and small helpers to load a
 * map, step frames and reach the plug-in's private state. The tests run one at a time, because
 * the engine, the game and the plug-in are all static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class TestBro
{
    /// <summary>Log lines printed since the last Load or ClearLog.</summary>
    public static readonly List<string> Log = new List<string>();

    sealed class TeeBro : TextWriter
    {
        readonly TextWriter inner;
        readonly StringBuilder line = new StringBuilder();
        public TeeBro(TextWriter inner) { this.inner = inner; }
        public override Encoding Encoding => inner.Encoding;
        public override void Write(char c)
        {
            if (c == '\n') { lock (Log) Log.Add(line.ToString().TrimEnd('\r')); line.Clear(); }
            else line.Append(c);
        }
    }

    /// <summary>Log lines printed while the plug-in started.</summary>
    public static List<string> StartLog;

    public static void Start()
    {
        if (StartLog != null) return;
        Console.SetOut(new TeeBro(TextWriter.Null));
        PlayBro.StartPlugins();
        lock (Log) StartLog = Log.ToList();
    }

    public static void ClearLog() { lock (Log) Log.Clear(); }

    public static bool Logged(string part) { lock (Log) return Log.Any(l => l.Contains(part)); }

    /// <summary>From the main menu, loads an added map by name as the player does; fails on a build error.</summary>
    public static Scene Load(string name)
    {
        Start();
        PlayBro.MainMenu();
        ClearLog();
        Host.Errors.Clear();
        Scene s = PlayBro.Load(name);
        Xunit.Assert.False(Logged("faceplanted"), string.Join("\n", Log.Where(l => l.Contains("faceplanted"))));
        return s;
    }

    /// <summary>The root the plug-in built in the active scene.</summary>
    public static GameObject Root()
    {
        return PlayBro.Built(SceneManager.GetActiveScene()).Single();
    }

    public static void Frames(int n) { PlayBro.Run(n); }

    public static object Field(object o, string name)
    {
        return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    }

    public static object Static(Type t, string name)
    {
        return t.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
    }

    public static object Call(Type t, string name, params object[] args)
    {
        return t.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, args);
    }

    public static float Health(Unit u) { return u.GetComponent<HealthHandler>().Health; }
}
