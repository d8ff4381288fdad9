/*
 * Checks scene files and notifications through the same command interface a user would use: a
 * legacy scene loaded, saved, cleared and reopened from the recent list, the default scene saved
 * on quit and loaded on the next start, the scene list's Keplerian and GEO-longitude searches, and
 * the newer-TLE notification. Fixed SatData and GSData objects feed scenes either through a
 * written file or through SatelliteManager.Load directly. Texts and Text locate UI text by the end
 * of an object's full hierarchy path, reading TMP_Text or legacy Text, so lists can be compared in
 * the order they appear. Because xUnit builds a new instance for each test and disposes it
 * afterwards, the constructor and Dispose remove the default and recent scene files and restore
 * the TLE auto-update setting both before and after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Tests.Program;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static global::Player.Program;

namespace Tests.Jobs
{
    /// <summary>Scene management and notifications, from the main scene as a user works them.</summary>
    [Collection("Player")]
    public class SceneAndNotificationTests : IDisposable
    {
        // The server stand-in's TLEs (stubs/Server/Data/catalogue.json): no newer TLE is found for them
        static SatData Iss => Sat("ISS (ZARYA)", "25544", "1 25544U 98067A   26342.54513889  .00012345  00000+0  22301-3 0  9995",
            "2 25544  51.6325 212.3456 0004213  78.1234 281.9988 15.49731256587123");

        /// <summary>
        /// Each of these properties builds a new object on every access, so a test may change its
        /// copy without affecting later uses.
        /// </summary>
        static SatData Hst => Sat("HST", "20580", "1 20580U 90037B   26342.21345678  .00004321  00000+0  15432-3 0  9994",
            "2 20580  28.4690  98.7654 0002145 145.6780 214.3456 15.30123456981236");

        static SatData Goes => Sat("GOES 16", "41866", "1 41866U 16071A   26342.50000000 -.00000278  00000+0  00000+0 0  9998",
            "2 41866   0.0567  87.6540 0000987 263.2100   9.8700  1.00271234 36781");

        /// <summary>
        /// The same catalogue number is written to both privedexID and noradID.
        /// </summary>
        static SatData Sat(string name, string norad, string line1, string line2) => new SatData { name = name, privedexID = norad, noradID = norad,
            line1 = line1, line2 = line2, objectType = "PAY", planet = 2, groundFOV = 30, spaceFOV = 30 };

        static GSData Kiruna => new GSData { name = "Kiruna", id = "kiruna", latitude = 67.857, longitude = 20.964, altitude = 0.4, fov = 10,
            maxAzimuth = 360, maxElevation = 90, planet = 2 };

        /// <summary>Each test starts without the default scene or recent scenes (the run's saved-data folder is shared), and leaves none.</summary>
        public SceneAndNotificationTests() => Dispose();

        /// <summary>
        /// Runs before each test through the constructor and after it through xUnit's disposal.
        /// </summary>
        public void Dispose()
        {
            foreach (string file in new[] { SaveDataPaths.SavedSceneDefault, SaveDataPaths.RecentScenes }.Where(File.Exists))
            {
                File.Delete(file);
            }
            // The notification test switches this setting off through the settings window; setting
            // it back and saving keeps later tests and starts from inheriting that change.
            EVRAFENSettings.AlwaysUpdateTLEOnSatelliteLoad = true;
            EVRAFENSettings.Save();
        }

        /// <summary>The texts of the active objects whose path ends so, as the player's tree shows them.</summary>
        static string[] Texts(string end) => FrameRunner.Roots().Where(r => r.activeSelf).SelectMany(r => r.GetComponentsInChildren<Transform>())
            .Where(t => PathOf(t).EndsWith("/" + end)).Select(t => t.GetComponent<TMP_Text>()?.text ?? t.GetComponent<Text>()?.text).ToArray();

        /// <summary>
        /// Null when nothing matches, which the asserts use to mean hidden; it throws when more
        /// than one object matches.
        /// </summary>
        static string Text(string end) => Texts(end).SingleOrDefault();

        /// <summary>
        /// Builds the path recursively from the root, as in "Canvas/Panel/title".
        /// </summary>
        static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        [Fact]
        public void LegacySceneLoadedSavedClearedThenReopenedFromRecentScenesBringsBackItsObjects()
        {
            Scene.LoadMain();
            string legacy = Path.Combine(Application.persistentDataPath, "Legacy.json"), saved = Path.Combine(Application.persistentDataPath, "Two satellites.json");
            // The scene is written directly in the old SceneV1 form, so the load goes through its
            // legacy path.
            File.WriteAllText(legacy, JsonConvert.SerializeObject(new SceneV1 { Satellite = new List<SatData> { Iss, Hst }, Groundstation = new List<GSData> { Kiruna } }));

            Execute("click sceneMenuToggle");
            Execute("click loadFrom");
            Assert.StartsWith("Answered", Execute("answer " + legacy));
            // The single ground station arriving signals that the load has finished.
            Scene.RunUntil(() => GroundStationManager.Instance.GroundStations.Count == 1);
            Execute("click sceneMenuToggle");
            // The list keeps the order of the file, ISS first.
            Assert.Equal(new[] { "ISS (ZARYA)", "HST" }, Texts("SatelliteList/content/SceneObjectButton(Clone)/title"));
            Execute("click saveTo");
            Assert.StartsWith("Answered", Execute("answer " + saved));
            // The saved file is indented JSON, hence the space after the colon.
            Assert.Contains("\"noradID\": \"20580\"", File.ReadAllText(saved));

            Execute("click sceneMenuToggle");
            Execute("click clear");
            // Clear asks for confirmation first, and nothing is removed until confirm is clicked.
            Assert.Equal("Confirm Clear Scene", Text("Confirmation/confirmationDialogue/title"));
            Execute("click confirm");
            Assert.Empty(SatelliteManager.Instance.Satellites);
            Assert.Empty(GroundStationManager.Instance.GroundStations);

            Execute("click sceneMenuToggle");
            // One frame lets the recent-scenes list be built.
            FrameRunner.Step(0.05f);
            // The most recent file comes first: the one just saved, then the legacy file it was
            // saved from.
            Assert.Equal(new[] { "Two satellites", "Legacy" }, Texts("sceneListContent/SceneFileButton(Clone)/Text"));
            // Both listed files hold the same two satellites and station, so reopening either
            // brings them back.
            Execute("click sceneListContent/SceneFileButton(Clone)#1");
            Scene.RunUntil(() => GroundStationManager.Instance.GroundStations.Count == 1);
            Assert.Equal(new[] { "ISS (ZARYA)", "HST" }, SatelliteManager.Instance.Satellites.Select(s => s.Name));
            Assert.Equal("Kiruna", GroundStationManager.Instance.GroundStations[0].Name);
        }

        [Fact]
        public void QuitPanelSavesTheDefaultSceneThatTheNextStartLoads()
        {
            Scene.LoadMain();
            // Loaded straight through the manager so the saved default scene has something in it.
            SatelliteManager.Instance.Load(Iss);
            Execute("key Escape");
            FrameRunner.Step(0.05f);
            // The quit panel's Yes saves, then quits (which would end the test run)
            UnityEngine.Object.FindObjectOfType<QuitFunction>().SaveApp();

            // Reloading the main scene is the next start, which loads the default scene written by
            // SaveApp.
            Scene.LoadMain();
            Scene.RunUntil(() => SatelliteManager.Instance.Satellites.Count == 1);
            Assert.Equal("ISS (ZARYA)", Assert.Single(SatelliteManager.Instance.Satellites).Name);
        }

        [Fact]
        public void KeplerianSearchFindsTheOrbitsInRangeThoughNoneIsTargeted()
        {
            Scene.LoadMain();
            SatelliteManager.Instance.Load(Iss);
            SatelliteManager.Instance.Load(Goes);
            // Frames let both satellites reach the scene list before it is filtered.
            FrameRunner.Run(0.2f, 0.05f);
            Execute("click sceneMenuToggle");
            Execute("click enableSearch");
            Execute("click filterKeplerian");
            // ISS's semimajor axis is about 6796 km, while GOES 16 at 1.00271234 rev/day comes to
            // about 42164 km, so only GOES passes a minimum of 7000.
            Execute("type semiMajorAxisMin 7000");

            Assert.Equal(new[] { "GOES 16" }, Texts("SatelliteList/content/SceneObjectButton(Clone)/title"));
            Assert.Equal("1 object", Text("satelliteResultsCount"));

            // The GEO longitude filter: a range around the untargeted GEO satellite's sub-point keeps it, one beside it does not
            Execute("click filterKeplerian");
            Execute("click filterGEOLongitude");
            Satellite goes = SatelliteManager.Instance.Satellites.Single(s => s.Name == "GOES 16");
            // Sub-point longitude is the ECI right ascension minus the Greenwich sidereal angle,
            // both in radians, converted to degrees.
            double longitude = (Math.Atan2(goes.EciPosition.y, goes.EciPosition.x) - JulianDate.Instance.LiveGmst()) * 180 / Math.PI;
            // Wraps into [-180, 180): for example 190 gives (730 % 360) - 180 = -170.
            longitude = (longitude + 540) % 360 - 180;
            // The "0.#" format writes one decimal at most, as a user would type it.
            Execute($"type longitudeFrom {longitude - 5:0.#}");
            Execute($"type longitudeTo {longitude + 5:0.#}");
            Assert.Equal("1 object", Text("satelliteResultsCount"));
            // A 10° range placed at least 10° from the sub-point, on whichever side stays inside
            // ±180.
            double beside = longitude > 0 ? longitude - 20 : longitude + 10;
            Execute($"type longitudeFrom {beside:0.#}");
            Execute($"type longitudeTo {beside + 10:0.#}");
            Assert.Equal("0 objects", Text("satelliteResultsCount"));
            // and the mini map (Earth targeted) shows no satellite's sub-point
            Assert.Null(GameObject.Find("satelliteIcon"));
        }

        [Fact]
        public void NotificationOfANewerTleIsListedUnreadAndCountedAndItsClickAddsTheSatellite()
        {
            Scene.LoadMain();
            Execute("click settingsMenuToggle");
            // This click switches the always-update setting off; Dispose switches it back on.
            Execute("click alwaysUpdateTLEOnSatelliteLoad");
            Execute("click xButton");
            SatData outdated = Iss;
            outdated.line1 = "1 25544U 98067A   20001.00000000";
            SatelliteManager.Instance.Load(outdated);
            // The unread counter reaching "1" shows that the notification was raised.
            Scene.RunUntil(() => Text("unreadCounter") == "1");

            Assert.Equal("Newer TLE Available", Text("temporaryToastNotification/title"));
            Execute("click openNotificationsPanel");
            FrameRunner.Run(0.1f, 0.05f);
            // Opening the panel marks the notification as read, and the hidden counter is then
            // absent.
            Assert.Null(Text("unreadCounter"));
            Assert.Equal("INFO", Text("contentPanel/NotificationItem(Clone)/severityReadout"));
            Assert.EndsWith("seconds ago", Text("contentPanel/NotificationItem(Clone)/timeOffset"));
            Assert.Equal("Unread", Text("contentPanel/NotificationItem(Clone)/readStatusIcon"));

            // Clicking the item acts on the notification; afterwards exactly one satellite, ISS
            // (ZARYA), is in the scene, and the unread icon is gone.
            Execute("click contentPanel/NotificationItem(Clone)/button");
            Assert.Equal("ISS (ZARYA)", Assert.Single(SatelliteManager.Instance.Satellites).Name);
            Assert.Null(Text("contentPanel/NotificationItem(Clone)/readStatusIcon"));
            Execute("click menuButton");
            Execute("click \"Clear Read Notifications menu item\"");
            // Unity destroys objects at the end of a frame, so a zero-length step lets the cleared
            // items disappear.
            FrameRunner.Step(0f);
            Assert.Empty(Texts("contentPanel/NotificationItem(Clone)/title"));
        }
    }
}
