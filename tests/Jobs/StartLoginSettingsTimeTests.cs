/*
 * Runs the program from its login scene and from its main scene through player commands, with a
 * test server behind login. The tests cover the login screen's indicators and panels, login with
 * and without remember-me, persisted settings, and the clock with its ruler and converter.
 * StartAtLogin restarts at scene 1 while keeping the saved files, so later starts read what
 * earlier steps wrote. Each test instance first points the saved-data folder at a fresh temporary
 * folder. Shared static state (tokens, settings, rememberMe) is restored in finally blocks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Player;
using Scene = Tests.Program.Scene;
using Tests.Support;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>Start-up, log in, settings and time, from the login screen or the main scene, through the player's commands.</summary>
    [Collection("Player")]
    public class StartLoginSettingsTimeTests
    {
        /// <summary>Opens ApiHandler's shared tokens to the tests.</summary>
        class Tokens : ApiHandler
        {
            /// <summary>
            /// Exposes the base class's access token so tests can read it, clear it and see it
            /// change.
            /// </summary>
            public static string Access { get => AccessToken; set => AccessToken = value; }
        }

        static string Do(string command) => global::Player.Program.Execute(command);

        /// <summary>
        /// The named object must exist, and its first component of type T is returned.
        /// </summary>
        static T Shown<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

        /// <summary>SaveDataPaths takes the saved-data folder once a process: a temporary one, never the user's, whichever test comes first.</summary>
        public StartLoginSettingsTimeTests() => Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "evrafen-jobs-" + Guid.NewGuid().ToString("N"));

        /// <summary>Starts the program at the login screen (scene 1), as a new start does; user.dat and settings.json stay where SaveDataPaths put them.</summary>
        static void StartAtLogin()
        {
            // The scene is cleared and scenes re-registered before loading index 1, so each call
            // is a fresh start. Frames then run so the login scripts can do their start-up work.
            Scene.Clear();
            global::Player.Program.RegisterScenes();
            SceneManager.LoadScene(1);
            Scene.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1);
            FrameRunner.Run(0.2f, 0.05f);
        }

        [Fact]
        public void LoginScreenShowsPatchNotesReachabilityRegistrationAndQuitPanel()
        {
            StartAtLogin();
            // The status and patch notes fill in asynchronously, so the test waits until both have
            // text.
            Scene.RunUntil(() => Shown<Text>("ServerStatus").text.Length > 0 && Shown<LoginPatch>("PatchNotes").patchNotesText.text.Length > 0);
            Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "PatchNotes.txt")), Shown<LoginPatch>("PatchNotes").patchNotesText.text);
            Assert.Equal("ServerStatus {PrivedexConnectionTest} \"EVRAFEN server reachable\"", Do("tree ServerStatus"));

            // The same indicator pointed at a closed port says so and shows its cross
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closed = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            GameObject copy = UnityEngine.Object.Instantiate(GameObject.Find("ServerStatus"));
            // Only the copy's test address is changed, so the original indicator keeps its
            // reachable state.
            SceneBuilder.Set(copy.GetComponent<PrivedexConnectionTest>(), "urlToTest", $"http://127.0.0.1:{closed}/");
            Scene.RunUntil(() => copy.GetComponent<Text>().text == "EVRAFEN server unreachable");
            Assert.Equal("EVRAFEN server unreachable", copy.GetComponent<Text>().text);
            // The cross icon is the first child of the indicator's first child.
            Assert.True(copy.transform.GetChild(0).GetChild(0).gameObject.activeSelf);
            UnityEngine.Object.Destroy(copy);

            TextWriter output = Console.Out;
            var log = new StringWriter();
            // Console output is captured so the URL the register button opens can be seen. The
            // original writer is restored even if the click throws.
            Console.SetOut(log);
            try
            {
                Do("click RegisterButton");
            }
            finally
            {
                Console.SetOut(output);
            }
            Assert.Contains("OpenURL: https://account.orbitdesk.example/", log.ToString());

            // The first Escape opens the quit panel and No closes it; the second Escape opens it
            // again.
            Do("key Escape");
            FrameRunner.Step(0.05f);
            Assert.StartsWith("Clicked", Do("click No"));
            Assert.Null(GameObject.Find("QuitPanel"));
            Do("key Escape");
            FrameRunner.Step(0.05f);
            Assert.NotNull(GameObject.Find("QuitPanel"));

            Do("click SatelliteCreator");
            // The SatelliteCreator button switches to scene 3.
            Scene.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 3);
            Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void WrongPasswordIsRefusedRememberMeGivesQuickLoginAndForgetMeClearsIt()
        {
            // Removing user.dat means the first start offers no quick login.
            File.Delete(SaveDataPaths.UserDatFile);
            try
            {
                StartAtLogin();
                Do("type UserField " + TestServer.User);
                Do("type PassField not-" + TestServer.Password);
                Do("click LoginButton");
                // The message reads "Logging In" while the request is pending, so the test waits
                // until it changes.
                Scene.RunUntil(() => Shown<Text>("LoginOutputMessage").text != "Logging In");
                Assert.Equal("Incorrect <color=red>Username & Password</color>", Shown<Text>("LoginOutputMessage").text);
                // After a refusal, the password field and login button must be usable again.
                Assert.True(Shown<InputField>("PassField").interactable && Shown<Button>("LoginButton").interactable);

                Do("type PassField " + TestServer.Password);
                Assert.StartsWith("Canvas/Login/LoginGroup/saveToggle is on", Do("toggle saveToggle on"));
                // Return submits the form with remember-me on, which must write user.dat and reach
                // scene 2.
                Do("key Return");
                Scene.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 2);
                Assert.True(File.Exists(SaveDataPaths.UserDatFile));

                // ApiRefresh, in the main scene, refreshes the access token on its period (600 s)
                FrameRunner.Run(1f, 0.05f);
                string token = Tokens.Access;
                // Unpaced frames advance 600 s of game time without waiting in real time.
                FrameRunner.Run(600f, 1f, paced: false);
                Scene.RunUntil(() => Tokens.Access != token);
                Assert.NotEqual(token, Tokens.Access);

                // The next start offers the quick login, which logs in through /refresh with the saved token
                Tokens.Access = null;
                StartAtLogin();
                Assert.Contains("quickLoginText \"operator\"", Do("tree QuickLogin"));
                Do("key Return");
                Scene.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 2);
                Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
                Assert.NotNull(Tokens.Access);

                StartAtLogin();
                // ForgetMe removes the saved login, so the next start shows no quick login and an
                // empty user field.
                Do("click ForgetMe");
                StartAtLogin();
                Assert.Null(GameObject.Find("QuickLogin"));
                Assert.Equal("", Shown<InputField>("UserField").text);
            }
            finally
            {
                // rememberMe is static and user.dat outlives the test, so both are reset here for
                // the tests that follow.
                ApiSplashScreen.rememberMe = false;
                File.Delete(SaveDataPaths.UserDatFile);
            }
        }

        [Fact]
        public void SettingsWindowChangesTheSceneRevertsAndKeepsItsSettingsAcrossAStart()
        {
            // Property names become JSON keys, so the finally block can restore each setting by
            // name.
            var defaults = JObject.FromObject(new { EVRAFENSettings.ShowAxis, EVRAFENSettings.ShowEarthCloudCover, EVRAFENSettings.IsolateSelectedPlanet, EVRAFENSettings.ToastNotificationLocation });
            try
            {
                Scene.LoadMain();
                Do("click settingsMenuToggle");
                // a single monitor's resolution wider than 1920 stays a single monitor's when the window shows it again
                Do("click tabButtonHolder/Video");
                // The window is closed and reopened, and showAxis toggled and reverted, before the
                // display mode is read back.
                Do("dropdown resolutionDropdown 2560 x 1440 @ 60Hz");
                Do("click settingsMenuToggle");
                Do("click settingsMenuToggle");
                Do("click tabButtonHolder/General");
                Do("toggle showAxis off");
                Do("click revertChangesButton");
                Do("click tabButtonHolder/Video");
                // Display mode must still read "Single Monitor".
                Assert.StartsWith("displayModeDropdown [dropdown 0 \"Single Monitor\"", Do("tree displayModeDropdown"));
                Do("click tabButtonHolder/General");
                Do("toggle showAxis off");
                Do("toggle showEarthCloudCover off");
                Assert.False(MainCanvas.Instance.AxisObject.activeSelf);
                // Turning the cloud cover off removes the Clouds object from the scene.
                Assert.Null(GameObject.Find("Clouds"));

                Do("click revertChangesButton");
                Assert.True(MainCanvas.Instance.AxisObject.activeSelf);
                Assert.NotNull(GameObject.Find("Clouds"));
                // Revert brings back the axis, the clouds and the toggle's on state.
                Assert.StartsWith("showAxis [toggle on]", Do("tree showAxis"));

                Do("toggle showAxis off");
                Do("toggle showEarthCloudCover off");
                Do("toggle isolateSelectedPlanet on");
                Do("dropdown toastNotificationLocationDropdown Bottom Left");
                // Isolating the selected planet removes the other planets' models.
                Assert.Null(GameObject.Find("SolarSystem/Mars/Model"));
                var json = JObject.Parse(File.ReadAllText(SaveDataPaths.UserSettings));
                // The settings file is written as soon as a toggle changes. Note that the file key
                // ShowEarthCloudLayer differs from the property name ShowEarthCloudCover.
                Assert.Equal(new[] { false, false, true }, new[] { (bool)json["ShowAxis"], (bool)json["ShowEarthCloudLayer"], (bool)json["IsolateSelectedPlanet"] });
                Assert.Equal("BottomLeft", (string)json["ToastNotificationLocation"]);

                // A new start reads them back (the login scene loads settings.json)
                EVRAFENSettings.ShowAxis = true;
                EVRAFENSettings.IsolateSelectedPlanet = false;
                EVRAFENSettings.ToastNotificationLocation = ToastNotification.Locations.TopRight;
                StartAtLogin();
                Assert.False(EVRAFENSettings.ShowAxis);
                Assert.True(EVRAFENSettings.IsolateSelectedPlanet);
                Assert.Equal(ToastNotification.Locations.BottomLeft, EVRAFENSettings.ToastNotificationLocation);
                // and the main scene starts from them: no clouds, only the targeted planet's model
                Scene.LoadMain();
                // The main scene must start from the loaded settings: no axis, no clouds, and only
                // Earth's model.
                Assert.False(MainCanvas.Instance.AxisObject.activeSelf);
                Assert.Null(GameObject.Find("Clouds"));
                Assert.Null(GameObject.Find("SolarSystem/Mars/Model"));
                Assert.NotNull(GameObject.Find("SolarSystem/Earth/Model"));
            }
            finally
            {
                // The resolution is reset and each setting returned to its snapshot, and the
                // snapshot is saved so later starts read it.
                Screen.SetResolution(1920, 1080, Screen.fullScreenMode);
                EVRAFENSettings.ShowAxis = (bool)defaults["ShowAxis"];
                EVRAFENSettings.ShowEarthCloudCover = (bool)defaults["ShowEarthCloudCover"];
                EVRAFENSettings.IsolateSelectedPlanet = (bool)defaults["IsolateSelectedPlanet"];
                EVRAFENSettings.ToastNotificationLocation = defaults["ToastNotificationLocation"].ToObject<ToastNotification.Locations>();
                EVRAFENSettings.Save();
            }
        }

        [Fact]
        public void CustomTimeMovesClockAndRulerLiveReturnsAndTheConverterWorksBothWays()
        {
            Scene.LoadMain();
            // The ruler must be built before the clock is changed so that it follows the new
            // times.
            GameObject ruler = Ruler();
            JulianDate clock = JulianDate.Instance;

            SetTime("2025", "3", "20", "12", "0", "0");
            Assert.Equal(new DateTime(2025, 3, 20, 12, 0, 0), clock.TimeNow());
            Assert.Equal("Thu  20-03-2025  12:00:00", Shown<TextMeshProUGUI>("timeText").text);
            Assert.Equal("SIMULATED", Shown<TextMeshProUGUI>("liveStatusText").text);
            // The offset between the simulated clock and the present starts with a minus sign.
            Assert.StartsWith("-", Shown<TextMeshProUGUI>("timeOffsetText").text);
            // The ruler (a day across its 100 units): midnight's tick at its right end at noon, a quarter further left six hours on
            FrameRunner.Step(0.05f);
            // The ruler spans a day over 100 units. At noon the next midnight is 12 hours away,
            // half of 100, so its tick sits at 50.
            Assert.Equal(50f, ruler.transform.Find("TickMark(Clone)").localPosition.x, 0.1f);
            SetTime("2025", "3", "20", "18", "0", "0");
            FrameRunner.Step(0.05f);
            // At 18:00 the same midnight tick is 6 hours away, a quarter of the day, so 25 units.
            Assert.Equal(25f, ruler.transform.Find("TickMark(Clone)").localPosition.x, 0.1f);

            Do("click setToLiveBtn");
            FrameRunner.Step(0.05f);
            Assert.Equal("LIVE", Shown<TextMeshProUGUI>("liveStatusText").text);
            Assert.False(clock.Simulated);
            // Live time must be within 2 seconds of the system's UTC.
            Assert.InRange((clock.TimeNow() - DateTime.UtcNow).TotalSeconds, -2, 2);

            Do("click openTimeConversion");
            FrameRunner.Step(0.05f);
            Do("type fromTime 2026-01-01T12:00:00Z");
            // Converting ISO 8601 to Unix time gives seconds since 1970-01-01 UTC.
            Assert.Equal("1767268800", Shown<TMP_InputField>("toTime").text);
            Do("dropdown toFormatDropdown Julian");
            // Julian days start at noon, so this noon time maps to a whole Julian day number.
            Assert.Equal("2461042", Shown<TMP_InputField>("toTime").text);
            Do("dropdown fromFormatDropdown Julian");
            Do("dropdown toFormatDropdown ISO 8601");
            Do("type fromTime 2461042.75");
            // A fraction of 0.75 is 18 hours past noon, which is 06:00 of the next calendar day.
            Assert.Equal("2026-01-02T06:00:00", Shown<TMP_InputField>("toTime").text);
            Do("dropdown fromFormatDropdown Unix");
            Do("type fromTime 1767268800");
            Assert.Equal("2026-01-01T12:00:00", Shown<TMP_InputField>("toTime").text);
            Assert.Null(GameObject.Find("invalidTimeInput"));
            Do("dropdown fromFormatDropdown ISO 8601");
            Do("type fromTime 2026-13-45T99:00");
            // An impossible date shows the invalid-input marker, and the output keeps the last
            // valid conversion.
            Assert.NotNull(GameObject.Find("invalidTimeInput"));
            Assert.Equal("2026-01-01T12:00:00", Shown<TMP_InputField>("toTime").text);
        }

        /// <summary>Sets the clock through TimeControls' date/time selector, field by field, as a user types them.</summary>
        static void SetTime(params string[] parts)
        {
            // The selector must be opened before its fields exist. The parts are typed in field
            // order (year to second), so each call needs all six.
            Do("click setCustomTimeBtn");
            string[] fields = { "yearInput", "monthInput", "dayInput", "hourInput", "minuteInput", "secondInput" };
            for (int i = 0; i < fields.Length; i++)
            {
                Do($"type {fields[i]} {parts[i]}");
            }
            Assert.StartsWith("Clicked", Do("click acceptCustomTimeBtn"));
        }

        /// <summary>A timeline ruler (TimeLine) on the main scene's clock: zoom label and controls, tick holders, the tick prefab (label, line).</summary>
        static GameObject Ruler()
        {
            // The ruler is built at runtime: a root with TimeLine, a zoom label, and a tick prefab
            // with a label and a line.
            GameObject ruler = SceneBuilder.Root("Ruler", typeof(RectTransform), typeof(TimeLine));
            SceneBuilder.Child(ruler, "ZoomLevelLabel", typeof(Text), typeof(Tooltip));
            GameObject tick = SceneBuilder.Prefab("TickMark", typeof(RectTransform));
            SceneBuilder.Child<TextMeshProUGUI>(tick, "Label");
            SceneBuilder.Child<Image>(tick, "Line");
            ruler.GetComponent<TimeLine>().TickMark = tick;
            SceneBuilder.Activate();
            FrameRunner.Step(0.05f);
            // The first tick, after one frame, must be labelled 00:00.
            Assert.Equal("00:00", ruler.transform.Find("TickMark(Clone)").GetChild(0).GetComponent<TMP_Text>().text);
            return ruler;
        }
    }
}
