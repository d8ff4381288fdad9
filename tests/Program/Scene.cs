using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Tests.Support;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Program
{
    /// <summary>The Unity stand-in's scene is shared by the whole process: each test of the "Player" collection starts from an empty one.</summary>
    internal static class Scene
    {
        /// <summary>The program reads its saved-data folder once (SaveDataPaths): the test run gets a folder of its own.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseTemporarySavedData() =>
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "evrafen-test-" + Guid.NewGuid().ToString("N"));

        internal static void Clear()
        {
            // ApiHandler reads EVRAFEN_API_URL once, when its type initializes: the server stand-in starts before any script runs
            _ = TestServer.Url;
            foreach (GameObject root in FrameRunner.Roots())
            {
                UnityEngine.Object.Destroy(root);
            }
            // In Unity, Destroy takes effect at the end of a frame. This zero-length step finishes
            // the destruction.
            FrameRunner.Step(0f);

            // The scripts' static events keep the destroyed objects of a scene loaded before: a test starts with none, as a run does
            foreach (Type type in typeof(MainCanvas).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                foreach (EventInfo e in type.GetEvents(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // The backing field of a field-like event has the event's name. Events without
                    // such a field give null and are left alone.
                    type.GetField(e.Name, BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
                }
            }
        }

        /// <summary>
        /// Starts from the login screen (scene 1), logs in as the server stand-in's user
        /// through the player's commands and runs until the main scene (scene 2) is up.
        /// </summary>
        internal static void LoadMain()
        {
            Clear();
            global::Player.Program.RegisterScenes();
            SceneManager.LoadScene(1);
            RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1);
            // 0.2 seconds in frames of 0.05 seconds gives the login screen 4 frames to set up.
            FrameRunner.Run(0.2f, 0.05f);
            global::Player.Program.Execute("type UserField " + TestServer.User);
            global::Player.Program.Execute("type PassField " + TestServer.Password);
            global::Player.Program.Execute("click LoginButton");
            RunUntil(() => SceneManager.GetActiveScene().buildIndex == 2);
            // RunUntil does not fail on a timeout, so this assert does.
            Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
            FrameRunner.Run(0.5f, 0.05f);
        }

        /// <summary>Runs frames of 50 ms, paced in real time, until the condition holds or 15 s passed.</summary>
        internal static void RunUntil(System.Func<bool> done)
        {
            // 300 frames of 50 ms make the 15-second limit.
            for (int i = 0; i < 300 && !done(); i++)
            {
                FrameRunner.Run(0.05f, 0.05f);
            }
        }
    }
}
