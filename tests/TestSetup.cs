using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using BRITENEX.App.States;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one process-wide world driven by UnityEngine.Player: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BriteNex.Tests
{
    static class TestSupport
    {
        // What the program saves (PlayerPrefs, favourites, log) goes to a folder of this run's own, so nothing left by another run takes part.
        [ModuleInitializer]
        internal static void UseOwnDataFolder() =>
            Environment.SetEnvironmentVariable("BRITENEX_DATA_PATH", Path.Combine(Path.GetTempPath(), "britenex-tests-" + Guid.NewGuid().ToString("N")));

        static FieldInfo FieldOf(Type t, string name) =>
            t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) ?? FieldOf(t.BaseType, name);

        /// <summary>A field of the program's scene data, as the engine's inspector sets and reads it.</summary>
        public static T Field<T>(object o, string name) => (T)FieldOf(o.GetType(), name).GetValue(o);

        public static void SetField(object o, string name, object value) => FieldOf(o.GetType(), name).SetValue(o, value);

        /// <summary>Undoes Host.Boot and the world it made, for tests that share the process.</summary>
        public static void StopHost()
        {
            SceneManager.sceneLoaded -= (UnityAction<Scene, LoadSceneMode>)typeof(Host).GetMethod("OnSceneLoaded", BindingFlags.NonPublic | BindingFlags.Static)
                .CreateDelegate(typeof(UnityAction<Scene, LoadSceneMode>));
            BRITENEX.StateManager.StateManager.Instance.ClearStates();
            // The next boot may log to another data folder and sign in afresh.
            CustomDebug.EchoToFile = false;
            Player.Reset();
            // After the reset: components disabled by it may make a NetworkManager again, whose sign-in listener would stay.
            WebViewState.OnWebPageLoaded.RemoveAllListeners();
            PhotonRemote.Reset();
            Player.Frame();
        }

        /// <summary>A copy of the example data folder with some files replaced, for the loopback servers.</summary>
        public static string DataWith(params (string File, string Text)[] files)
        {
            string from = Path.Combine(LoopbackServers.RepoRoot(), "example", "data"), dir = Path.Combine(Path.GetTempPath(), "britenex-data-" + Guid.NewGuid().ToString("N"));
            foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(dir, Path.GetRelativePath(from, f));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            foreach (var (file, text) in files) File.WriteAllText(Path.Combine(dir, file), text);
            return dir;
        }
    }
}
