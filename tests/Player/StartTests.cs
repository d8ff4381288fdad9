/*
 * Runs the player from its first scene, through the login scene with the test user's credentials,
 * into the main scene. It then checks that the scene's main objects exist and that nothing wrote
 * an exception to the error stream. PlayerCollection makes every test in the "Player" collection
 * run one at a time and not alongside other collections. RunUntil steps frames until a condition
 * holds or its time runs out.
 */
using System;
using System.IO;
using EVRAFEN;
using Tests.Support;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Player
{
    /// <summary>The tests that drive the player's scenes: the Unity stand-in's state is process-wide, so they run one at a time, alone.</summary>
    [CollectionDefinition("Player", DisableParallelization = true)]
    public class PlayerCollection
    {
    }

    [Collection("Player")]
    public class StartTests
    {
        [Fact]
        public void SplashLeadsToLoginAndALoginLoadsTheMainScene()
        {
            // A null URL means the test server has not started, and login could not succeed.
            Assert.NotNull(TestServer.Url);
            Tests.Program.Scene.Clear();
            // A fresh directory under the temp path holds whatever the player saves. It is deleted
            // in finally, so runs do not see each other's files.
            string saved = Path.Combine(Path.GetTempPath(), "evrafen-start-" + Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = saved;
            // Standard error is captured into log, so the check at the end can find exceptions
            // written by the scenes. The original writer is put back in finally.
            TextWriter error = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            try
            {
                global::Player.Program.RegisterScenes();
                SceneManager.LoadScene(0);
                // The splash scene must hand over to scene 1, the login scene, within 20 seconds
                // of game time.
                RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, 20, paced: false);
                FrameRunner.Run(0.5f);

                Assert.StartsWith("Typed", global::Player.Program.Execute("type UserField " + TestServer.User));
                Assert.StartsWith("Typed", global::Player.Program.Execute("type PassField " + TestServer.Password));
                Assert.StartsWith("Clicked", global::Player.Program.Execute("click LoginButton"));
                RunUntil(() => SceneManager.GetActiveScene().buildIndex == 2, 20, paced: true);
                FrameRunner.Run(1);

                Assert.Equal("EvrafenScene", SceneManager.GetActiveScene().name);
                Assert.True(MainCanvas.Instance != null && MainCanvas.Instance.gameObject.scene == SceneManager.GetActiveScene());
                Assert.True(MainCanvas.Instance.CameraControl != null && MainCanvas.Instance.HudManager != null && MainCanvas.Instance.ControlPanel != null);
                Assert.True(SatelliteManager.Instance != null && GroundStationManager.Instance != null && JulianDate.Instance != null && Singletons.Instance != null);
                Assert.DoesNotContain("Exception", log.ToString());
            }
            finally
            {
                Console.SetError(error);
                Directory.Delete(saved, true);
            }
        }

        /// <summary>Runs frames until the condition holds, for at most the given seconds of game time.</summary>
        static void RunUntil(Func<bool> done, float seconds, bool paced)
        {
            // The condition is tested before each 0.1 s step. With 20 seconds, that allows at most
            // 200 steps.
            for (float t = 0; t < seconds && !done(); t += 0.1f)
            {
                FrameRunner.Run(0.1f, paced: paced);
            }
            // Checked once more after the loop, so a condition that first holds on the last step
            // still passes.
            Assert.True(done(), "Timed out");
        }
    }
}
