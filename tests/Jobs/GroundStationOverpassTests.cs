/*
 * Adds, filters, edits and deletes ground stations, and computes, marks, tables and exports
 * satellite passes over them. Everything goes through player commands in the main scene, and the
 * tests read the UI texts and manager state afterwards. Do runs a command and steps one frame. Ok
 * also checks the reply's prefix. Text reads a named UI label. The first test follows created
 * stations through the manager's static creation event. The second checks each computed pass
 * against the elevation that OverpassCalculations gives around its AOS and LOS times.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EVRAFEN.Core.Data.Overpass;
using Tests.Program;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>Ground stations and overpasses, typed through the player in the main scene.</summary>
    [Collection("Player")]
    public class GroundStationOverpassTests
    {
        /// <summary>A command, then a frame, as the player runs them.</summary>
        static string Do(string command)
        {
            string said = global::Player.Program.Execute(command);
            // A single 0.05 s frame lets the UI react before the next command or check.
            FrameRunner.Step(0.05f);
            return said;
        }

        /// <summary>
        /// With no expected reply given, "click" must answer "Clicked" and "type" must answer
        /// "Typed". Any other verb expects "", which every reply starts with, so a verb such as
        /// "key" only gets checked when its reply is passed, as in "Pressed".
        /// </summary>
        static void Ok(string command, string said = null) => Assert.StartsWith(said ?? command.Split(' ')[0] switch
        {
            "click" => "Clicked",
            "type" => "Typed",
            _ => "",
        }, Do(command));

        static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;

        /// <summary>
        /// The manager's live list, read again at each use, so assertions see stations as they are
        /// added and deleted.
        /// </summary>
        static List<GroundStation> Stations => GroundStationManager.Instance.GroundStations;

        static void OpenCustom()
        {
            Ok("click groundStationMenuToggle");
            Ok("click addGroundStationFromParametersButton");
        }

        /// <summary>Creates a station in the open AddCustomGS form (name, latitude, longitude, FOV).</summary>
        static void AddCustom(string name, string latitude, string longitude, string fov)
        {
            Ok("type AddCustomGS/nameInput " + name);
            Ok("type AddCustomGS/latitudeInput " + latitude);
            Ok("type AddCustomGS/longitudeInput " + longitude);
            Ok("type AddCustomGS/fovInput " + fov);
            Ok("click createStation");
            // A fifth of a second of frames lets the new station appear before it is looked up.
            FrameRunner.Run(0.2f, 0.05f);
        }

        [Fact]
        public void StationsFromTheFormAndTheServersCatalogueAreEditedAndDeletedEverywhere()
        {
            Scene.LoadMain();
            var created = new List<GroundStation>();
            Action<GroundStation, bool> onCreated = (station, _) => created.Add(station);
            // The handler is removed in finally, so later tests do not keep adding stations to
            // this test's list.
            GroundStationManager.AfterGroundStationCreated += onCreated;
            try
            {
                // A latitude out of range is refused: the create button stays off
                OpenCustom();
                Ok("type AddCustomGS/latitudeInput 95");
                // The create button stays off, so the click reports it as not interactable and no
                // station is created yet.
                Assert.EndsWith("not interactable.", Do("click createStation"));
                AddCustom("Madrid", "40.4", "-3.95", "170");
                GroundStation madrid = Assert.Single(Stations);
                Assert.Equal(new[] { madrid }, created);
                // The tuple compares the stored latitude, longitude and FOV with the typed texts
                // 40.4, -3.95 and 170.
                Assert.Equal((40.4, -3.95, 170.0), (madrid.Lat, madrid.Long, madrid.FOV));

                // The catalogue from the server stand-in (the control panel hides its button: the test presses it as its listener does)
                var button = typeof(EVRAFEN.ControlPanel).GetField("addGroundStationFromCatalogueButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                ((Button)button.GetValue(MainCanvas.Instance.ControlPanel)).onClick.Invoke();
                FrameRunner.Run(0.1f, 0.05f);
                Ok("click UpdateCatalogueButton");
                // The 8 catalogue entries arrive asynchronously, so the test waits for the count
                // rather than a fixed number of frames.
                Scene.RunUntil(() => Text("ResultsCount") == "8 results");
                Ok("click \"Band Ku\"");
                // Clicking the band once narrows the list to one entry, and clicking it again
                // clears the filter before the latitude filter is tried.
                Assert.Equal("1 result", Text("ResultsCount"));
                Ok("click \"Band Ku\"");
                Ok("type filterLatitudeStart 0");
                Ok("type filterLatitudeEnd 60");
                Ok("click filterLatitude");
                // Latitudes from 0 to 60 leave 4 of the 8 entries.
                Assert.Equal("4 results", Text("ResultsCount"));
                Ok("click \"Goldstone DSS-14\"");
                Ok("click AddItemButton");
                FrameRunner.Run(0.2f, 0.05f);
                GroundStation goldstone = created.Last();
                // The catalogue station keeps its catalogue ID, latitude and name from the
                // catalogue data.
                Assert.Equal(("gs-dss14", 35.4259, "Goldstone DSS-14"), (goldstone.ID, goldstone.Lat, goldstone.ApiData.gs_name));
                Assert.Equal(new[] { madrid, goldstone }, Stations);

                // The info window, opened from the station's button in the overpass panel, edits its position and FOV
                Ok("click OverpassStation(Clone)#1");
                FrameRunner.Run(0.1f, 0.05f);
                Assert.Equal("40.4°", Text("Value 0"));
                Ok("click editToggle");
                Ok("type LatitudeInput 41");
                Ok("type FOVInput 120");
                Ok("click saveButton");
                FrameRunner.Run(0.1f, 0.05f);
                Assert.Equal((41.0, 120.0), (madrid.Lat, madrid.FOV));
                // Latitude and FOV are shown in different formats: the whole 41 without decimals,
                // the FOV of 120 with three decimals.
                Assert.Equal(("41°", "120.000°"), (Text("Value 0"), Text("Value 3")));
                // Its azimuth/elevation readout follows the station's antenna, slewed down by the K key
                Assert.Equal("90.00°", Text("Value 5"));
                Ok("key K", "Pressed");
                FrameRunner.Run(0.1f, 0.05f);
                // The degree sign is trimmed and the number parsed invariantly, so the check does
                // not depend on the current culture.
                Assert.True(float.Parse(Text("Value 5").TrimEnd('°'), CultureInfo.InvariantCulture) < 90);

                // Deleted from its marker's context menu: gone from the manager, the globe, the overpass panel and the overpass info lists
                Ok("click \"Madrid/SceneObjectMarker(Clone)\" right");
                // The context menu's button is clicked while the menu opened by the right click is
                // still showing.
                Ok("click \"EntityContextMenu/ContextMenuButton(Clone)\"");
                FrameRunner.Run(0.1f, 0.05f);
                Assert.Equal(new[] { goldstone }, Stations);
                // Unity's == treats a destroyed object as null even though this variable still
                // holds the reference.
                Assert.True(madrid == null);
                Assert.Single(GameObject.Find("GSHolder").GetComponentsInChildren<OverpassStationButton>());
                Assert.Single(GameObject.Find("overpassHolder").GetComponentsInChildren<OverpassTextureGroup>());
                // Toggles are searched including inactive ones, so the list is checked even if the
                // info window is closed.
                var info = MainCanvas.Instance.OverPassInfo.GetComponentsInChildren<Toggle>(true).Where(t => t.transform.parent.name == "GsList");
                Assert.Equal("Goldstone DSS-14", Assert.Single(info).transform.GetChild(2).GetComponent<Text>().text);
            }
            finally
            {
                // Unsubscribing runs even when an assertion fails.
                GroundStationManager.AfterGroundStationCreated -= onCreated;
            }
        }

        [Fact]
        public void PassesOfASatelliteOverAStationAreComputedMarkedTabledAndExported()
        {
            // This test starts with no stations. Stations.Single below therefore finds only the
            // one added here.
            Scene.LoadMain();
            Ok("click satelliteMenuToggle");
            Ok("click addSatelliteFromTLEButton");
            Ok("type AddSatTLE/nameInput ISS");
            Ok("type lineOneInput 1 25544U 98067A   26342.54513889  .00012345  00000+0  22301-3 0  9995");
            Ok("type lineTwoInput 2 25544  51.6325 212.3456 0004213  78.1234 281.9988 15.49731256587123");
            Ok("click createSat");
            // Passes bounded by the station's FOV only: 170° leaves 5° above the horizon
            Ok("click constrainBySatelliteFOVToggle");
            // The form is opened and the station created after the satellite, so both exist when
            // the passes are computed.
            OpenCustom();
            AddCustom("Madrid", "40.4", "-3.95", "170");
            Satellite iss = SatelliteManager.Instance.Satellites.Single();
            GroundStation madrid = Stations.Single();
            Button calculate = GameObject.Find("OverPassInfo").GetComponentsInChildren<Button>(true).Single(b => b.name == "CalculateButton");
            // The calculate button is polled until it can be pressed. The marks on the timeline
            // are read after it becomes interactable.
            Scene.RunUntil(() => calculate.interactable);
            OverpassMark[] marks = GameObject.Find("overpassHolder").GetComponentsInChildren<OverpassMark>();
            Assert.NotEmpty(marks);

            // A day from midnight of the clock's day; a "to" before "from" is refused
            DateTime day = JulianDate.Instance.TimeNow().Date;
            Ok("click ShowOverpassInfoBtn");
            Ok("click SetDateTimeButton");
            // A year before the clock's year puts "to" before "from". The Confirm click is then
            // refused and the invalid-input icon shows.
            Ok("type ToTimeSelector/yearInput " + (day.Year - 1));
            Assert.EndsWith("not interactable.", Do("click Confirm"));
            Assert.NotNull(GameObject.Find("invalidInputIcon"));
            foreach (var (selector, time) in new[] { ("FromTimeSelector", day), ("ToTimeSelector", day.AddDays(1)) })
            {
                // Each date is split into six text fields. Midnight of the clock's day, for
                // example, gives "yyyy MM dd 00 00 00" for the From selector and the next midnight
                // for To.
                string[] parts = time.ToString("yyyy MM dd HH mm ss").Split(' ');
                string[] fields = { "yearInput", "monthInput", "dayInput", "hourInput", "minuteInput", "secondInput" };
                for (int i = 0; i < fields.Length; i++)
                {
                    Ok($"type {selector}/{fields[i]} {parts[i]}");
                }
            }
            Ok("click Confirm");
            Ok("click CalculateButton");
            // The results text fills asynchronously after Calculate, so the test waits until the
            // satellite column is not empty.
            Scene.RunUntil(() => Text("SatText").Length > 0);

            string[] Column(string name) => Text(name).Split('\n', StringSplitOptions.RemoveEmptyEntries);
            // The table's times are parsed with the current culture's month names, in the format
            // "dd-MMM-yyyy HH:mm:ss".
            DateTime Time(string text) => DateTime.ParseExact(text, "dd-MMM-yyyy HH:mm:ss", CultureInfo.CurrentCulture);
            // GetSatelliteElevation is multiplied by 180/π to turn its radians into degrees for
            // the 5° comparisons.
            double Elevation(DateTime time) => OverpassCalculations.GetSatelliteElevation(time, madrid, iss) * 180 / Math.PI;
            string[] aos = Column("AOStext"), los = Column("LOStext");
            // One day over one station is expected to hold between 2 and 12 passes.
            Assert.InRange(aos.Length, 2, 12);
            Assert.All(Column("SatText").Concat(Column("GSText")), name => Assert.Contains(name, new[] { "ISS", "Madrid" }));
            for (int i = 0; i < aos.Length; i++)
            {
                DateTime rise = Time(aos[i]), set = Time(los[i]);
                // A rise up to an hour before the window's start is accepted.
                Assert.InRange(rise, day.AddHours(-1), day.AddDays(1));
                // The elevation crosses 5° upwards at AOS and downwards at LOS
                Assert.True(Elevation(rise.AddSeconds(-10)) < 5 && Elevation(rise.AddSeconds(10)) > 5, aos[i]);
                Assert.True(Elevation(set.AddSeconds(-10)) > 5 && Elevation(set.AddSeconds(10)) < 5, los[i]);
                // The timeline's row holds a mark for the pass
                Assert.Contains(marks, mark => Math.Abs((mark.AOS - rise).TotalSeconds) < 5 && mark.MaxElevation > 5);
            }

            // Exported to the CSV file answered in the save dialog: the header and a row a pass
            string csv = Path.Combine(Path.GetTempPath(), "evrafen-passes-" + Guid.NewGuid().ToString("N") + ".csv");
            Ok("click ExportButton");
            Ok("answer " + csv, "Answered");
            // The file is read and deleted before any assertion, so a failing check does not leave
            // it behind.
            string[] rows = File.ReadAllLines(csv);
            File.Delete(csv);
            Assert.Equal("Satellite, AOS, LOS, Ground Station, Duration (seconds)", rows[0]);
            // Each row is cut after its last ", ", so the duration column is not compared. For
            // example, "ISS, a, l, Madrid, 612" becomes "ISS, a, l, Madrid, ".
            Assert.Equal(aos.Select((a, i) => $"ISS, {a}, {los[i]}, Madrid, ").ToArray(), rows.Skip(1).Select(r => r.Substring(0, r.LastIndexOf(", ") + 2)).ToArray());
        }
    }
}
