/*
 * Builds one scene per test on a fresh temporary copy of the data folder, runs the test's commands
 * through the player's Commands and collects its log. The constructor's order matters: the engine
 * is reset, the data copied and then edited by prepare, a free UDP port found, and only then is
 * the Scene made, so it reads the edited files and listens on that port. Dispose undoes the same
 * steps in reverse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The scene as the player builds it, on a copy of data/ that a test may change first, driven by
    /// the player's own commands. One at a time: the engine stand-in is one per process.
    /// </summary>
    public sealed class Kiosk : IDisposable
    {
        public readonly string Data;
        public readonly int Port;
        public readonly List<string> Log = new List<string>();
        public readonly StringWriter Output = new StringWriter();
        public Scene Scene;
        Commands _commands;

        public Kiosk(Action<string> prepare = null, bool generate = false)
        {
            Engine.Reset();
            Data = Path.Combine(Path.GetTempPath(), "kiosk-" + Guid.NewGuid().ToString("N"));
            Copy(Scene.DefaultDataFolder(), Data);
            prepare?.Invoke(Data);
            // Binding to port 0 lets the system pick a free port, and the probe is closed before
            // the Scene opens it.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                Port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            Application.logMessageReceived += OnLog;
            Scene = new Scene(Data, Port, generate);
            _commands = new Commands(Scene, Output);
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        void OnLog(string text, string stack, LogType type)
        {
            // Log is locked here and in Logged so a read never meets an add half done.
            lock (Log) Log.Add(type + ": " + text);
        }

        public void Run(params string[] lines)
        {
            foreach (var line in lines) _commands.Execute(line);
        }

        /// <summary>Changes a JSON data file in place.</summary>
        public static void Edit(string data, string file, string from, string to)
        {
            var path = Path.Combine(data, file);
            var text = File.ReadAllText(path);
            // Fails the test when the text to replace is absent, rather than letting the scene
            // start from unedited data; every occurrence is replaced.
            Assert.Contains(from, text);
            File.WriteAllText(path, text.Replace(from, to));
        }

        public static GameObject Find(string name, int index = 0) =>
            Engine.SceneObjects().Where(g => g.activeInHierarchy && g.name == name).ElementAtOrDefault(index);

        public static T Find<T>(string name, int index = 0) where T : Component => Find(name, index)?.GetComponent<T>();

        public static int Count(string name) => Engine.SceneObjects().Count(g => g.activeInHierarchy && g.name == name);

        public static string TextOf(string name, int index = 0) => Find<Text>(name, index)?.text;

        public bool Logged(string part)
        {
            lock (Log) return Log.Any(l => l.Contains(part));
        }

        /// <summary>The menu, then product line gammeIndex opened on its screen with its themes out.</summary>
        public void OpenProductLine(int gammeIndex)
        {
            // Ends 6 s after the tap, later than the 4.6 s at which DisplayTests finds the themes
            // and the universe button all out.
            Run("key Space", "wait 2", "click Gamme_" + gammeIndex, "wait 6");
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            Engine.Reset();
            // A copy that cannot be removed is left behind instead of failing the test.
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
