/*
 * Checks the small features of the player one at a time: the downlinking window toggle, the F8
 * connectivity print, the build text shown from the splash through login, the R patcher key, the
 * HUD quit and the star field window's asteroid switch. Most tests load the main scene and send
 * commands through Do; those that need the splash or the login screen load scenes by index and run
 * frames until the active scene changes. Printed captures what scripts write to the console by
 * swapping Console.Out for the length of an action, and it can keep running frames until a
 * predicate finds the expected text.
 */
using System;
using System.IO;
using EVRAFEN.Build;
using EVRAFEN.Downlinking;
using Scene = Tests.Program.Scene;
using Tests.Support;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>The small jobs: the downlinking window, the internet check (F8), the build text ("="), the patcher key (R), quit; the star field window's asteroid switch (J16).</summary>
    [Collection("Player")]
    public class SmallJobsTests
    {
        static string Do(string command) => global::Player.Program.Execute(command);

        /// <summary>What the scripts print to the console while the action runs, then while frames run until the print is done (at most 10 s).</summary>
        static string Printed(Action action, Func<string, bool> done = null)
        {
            // Printed keeps the previous writer and puts it back in finally, even if the action or
            // the frames throw.
            TextWriter output = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
                // At most 200 frames of 0.05 s, or about 10 s; without a done predicate, no frames
                // run and only the action's immediate output is returned.
                for (int i = 0; i < 200 && done != null && !done(log.ToString()); i++)
                {
                    FrameRunner.Run(0.05f, 0.05f);
                }
            }
            finally
            {
                Console.SetOut(output);
            }
            return log.ToString();
        }

        [Fact]
        public void HudButtonOpensAndClosesTheDownlinkingWindow()
        {
            Scene.LoadMain();
            DownlinkingWindow window = MainCanvas.Instance.DownlinkingWindow;
            // The same button toggles the window, so the second click hides it again.
            Do("click openDownlinking");
            Assert.True(window.IsCurrentlyVisible && window.gameObject.activeInHierarchy);
            Assert.Contains("tabHeader \"Downlinks\"", Do("tree DownlinkingWindow"));
            Do("click openDownlinking");
            Assert.False(window.IsCurrentlyVisible);

            Do("click openDownlinking");
            // The window's own close button hides it as well.
            Do("click DownlinkingWindow/closeWindow");
            Assert.False(window.IsCurrentlyVisible);
        }

        [Fact]
        public void F8PrintsThatTheProgramIsNotOnline()
        {
            Scene.LoadMain();
            // The F8 check reports asynchronously, so frames run until a line containing "Internet
            // is" has been written.
            string printed = Printed(() => Do("key F8"), log => log.Contains("Internet is"));
            Assert.Contains("Internet is not connected...", printed);
        }

        [Fact]
        public void BuildTextStaysFromTheSplashAndEqualsAddsBuildNumberAndCommit()
        {
            Scene.Clear();
            global::Player.Program.RegisterScenes();
            // Scene 0 is the splash; unpaced frames of 0.1 s run, up to 200 of them, until the
            // player has moved on to the login scene (index 1).
            SceneManager.LoadScene(0);
            for (int i = 0; i < 200 && SceneManager.GetActiveScene().buildIndex != 1; i++)
            {
                FrameRunner.Run(0.1f, paced: false);
            }
            // The build text found at login is the same object still checked in the main scene
            // after login.
            TMP_InputField text = UnityEngine.Object.FindObjectOfType<BuildInfoText>().GetComponent<TMP_InputField>();
            Assert.Equal("P.I.G.I.™  v1.0.0  Casual", text.text);

            Do("type UserField " + TestServer.User);
            Do("type PassField " + TestServer.Password);
            Do("click LoginButton");
            Scene.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 2);
            // Equals adds the build number and commit before the base text, and pressing it a
            // second time restores the base text.
            Do("key Equals");
            FrameRunner.Step(0.05f);
            Assert.Equal("<color=white>Build no: 1\nCommit: ad91783</color>\nP.I.G.I.™  v1.0.0  Casual", text.text);
            Assert.True(text.interactable);
            Do("key Equals");
            FrameRunner.Step(0.05f);
            Assert.Equal("P.I.G.I.™  v1.0.0  Casual", text.text);
        }

        [Fact]
        public void PatcherKeySaysPlainlyThatThereIsNoPatcher()
        {
            Scene.Clear();
            global::Player.Program.RegisterScenes();
            SceneManager.LoadScene(1);
            Scene.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1);
            FrameRunner.Step(0.05f);
            string printed = Printed(() =>
            {
                Do("key R");
                FrameRunner.Step(0.05f);
            });
            // The patcher is looked for in a Patcher folder beside the data folder's parent
            // directory.
            string patcher = Path.Combine(Path.GetDirectoryName(Application.dataPath), "Patcher", "Patcher.exe");
            Assert.Contains("No patcher to start: " + patcher + " does not exist.", printed);
            // With no patcher, R leaves the player on the login scene.
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void HudQuitEndsThePlayer()
        {
            Scene.LoadMain();
            try
            {
                Do("key Escape");
                FrameRunner.Step(0.05f);
                // Escape only opens the quit panel; the request to quit comes from the Yes button.
                Assert.False(FrameRunner.QuitRequested);
                Do("click Hud/Quit/Yes");
                Assert.True(FrameRunner.QuitRequested);
            }
            finally
            {
                // QuitRequested is reset through reflection, so later tests in the shared player
                // do not see a quit still pending.
                typeof(FrameRunner).GetProperty(nameof(FrameRunner.QuitRequested)).SetValue(null, false);
            }
        }

        [Fact]
        public void AsteroidToggleOfTheStarFieldWindowHidesAndShowsTheAsteroids()
        {
            Scene.LoadMain();
            Do("click scienceMenuToggle");
            Do("click openStarCatalogueButton");
            FrameRunner.Step(0.05f);
            // Turning the toggle off deactivates the AsteroidManager's object, and turning it on
            // activates it again.
            Do("toggle AsteroidToggle off");
            Assert.False(AsteroidManager.Instance.gameObject.activeSelf);
            Do("toggle AsteroidToggle on");
            Assert.True(AsteroidManager.Instance.gameObject.activeSelf);
        }
    }
}
