/*
 * Drives the main scene through the player's text commands (click, type, answer) and checks both
 * the replies and the live satellite list. The helpers open a window of the add-satellite menu,
 * fill its fields and run frames so the UI can react. The tests cover the catalogue cache and its
 * updates, each add window including refused input, a satellite moving with the clock and being
 * edited and deleted, and a decayed orbit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Astro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.Program;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>The satellite catalogue, adding satellites, satellites in the scene: typed through the player in the main scene.</summary>
    [Collection("Player")]
    public class SatelliteJobsTests
    {
        const string Line1 = "1 25544U 98067A   26342.54513889  .00012345  00000+0  22301-3 0  9995";
        const string Line2 = "2 25544  51.6325 212.3456 0004213  78.1234 281.9988 15.49731256587123";

        /// <summary>
        /// Each command returns the player's reply text, which the assertions match by prefix or
        /// suffix.
        /// </summary>
        static string Do(string command) => global::Player.Program.Execute(command);

        static void Ok(string command, string said) => Assert.StartsWith(said, Do(command));

        /// <summary>
        /// Finds the named object in the scene, which must exist, and returns its UI text.
        /// </summary>
        static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;

        /// <summary>
        /// This is the manager's live list, so it reflects additions and deletions made during the
        /// test.
        /// </summary>
        static List<Satellite> Satellites => SatelliteManager.Instance.Satellites;

        /// <summary>Opens a window of the control panel's add-satellite menu.</summary>
        static void Open(string button)
        {
            Ok("click satelliteMenuToggle", "Clicked");
            Ok("click " + button, "Clicked");
            // Frames must run before the window's fields exist and can be typed into.
            FrameRunner.Run(0.1f, 0.05f);
        }

        static Satellite AddFromTle(string name, string line2 = Line2)
        {
            Open("addSatelliteFromTLEButton");
            Ok("type nameInput " + name, "Typed");
            Ok("type lineOneInput " + Line1, "Typed");
            Ok("type lineTwoInput " + line2, "Typed");
            Ok("click createSat", "Clicked");
            FrameRunner.Run(0.2f, 0.05f);
            // Single fails unless exactly one satellite with that name was created.
            return Satellites.Single(s => s.Name == name);
        }

        [Fact]
        public void CatalogueUnpackedSearchedUpdatedAndItsSatelliteAddedWithTheServersTle()
        {
            Scene.LoadMain();
            // The cached catalogue is removed, so opening the window has to rebuild it; the 12
            // entries are then read back from the file.
            if (File.Exists(SaveDataPaths.SatelliteCatalogue))
            {
                File.Delete(SaveDataPaths.SatelliteCatalogue);
            }
            Open("addSatelliteFromCatalogueButton");
            List<SatTleResult> Cached() => JsonConvert.DeserializeObject<List<SatTleResult>>(File.ReadAllText(SaveDataPaths.SatelliteCatalogue));
            Assert.Equal(12, Cached().Count);
            Assert.Equal("12 results", Text("ResultsCount"));

            // Typing into the search bar filters the list, narrowing it to one result.
            Ok("type Searchbar IS", "Typed");
            Assert.Equal("1 result", Text("ResultsCount"));
            Ok("click \"Content/ISS (ZARYA)\"", "Clicked");
            Assert.Contains("26338.54513889", Text("infoTle"));
            Ok("click AddItemButton", "Clicked");
            Scene.RunUntil(() => Satellites.Count == 1 && Satellites[0].TLELine1 == Line1);
            Assert.Equal("ISS (ZARYA)", Satellites.Single().Name);
            Assert.Equal(Line2, Satellites[0].TLELine2);

            Ok("click searchByID", "Clicked");
            Ok("type Searchbar 205", "Typed");
            Ok("click Content/HST", "Clicked");
            Ok("click updateTLE", "Clicked");
            Scene.RunUntil(() => Text("updateMessage") == "TLE for HST updated");
            string served = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "catalogue.json")))
                .Single(s => (int)s["norad_cat_id"] == 20580)["tle_line_1"].ToString();
            Assert.Equal(served, Cached().Single(t => t.norad_cat_id == 20580).tle_line_1);
        }

        [Fact]
        public void WindowsAddFromTleElementsWalkerAndEphemerisAndRefuseWrongInput()
        {
            Scene.LoadMain();
            Open("addSatelliteFromTLEButton");
            Ok("type lineOneInput " + Line1, "Typed");
            Ok("type lineTwoInput " + Line2.Remove(68) + "4", "Typed");
            Assert.Equal("The checksum of line 2 is wrong (it should be 3)", Text("errorMessage"));
            Assert.EndsWith("is not interactable.", Do("click createSat"));
            Assert.Empty(Satellites);
            // After the refused entry, a correct TLE still adds a satellite.
            AddFromTle("MYSAT");

            Open("addSatelliteFromKeplerianButton");
            Ok("type nameInput KEPSAT", "Typed");
            Ok("type semimajorInput 6000", "Typed");
            Ok("type inclinationInput 45", "Typed");
            // With semi-major axis 6000 and no eccentricity entered, the create button stays
            // disabled.
            Assert.EndsWith("is not interactable.", Do("click createSat"));
            // a lone sign is refused like any entry out of range, and keeps the button off while the others are mended
            Ok("type eccentricityInput -", "Typed");
            Ok("type semimajorInput 7000", "Typed");
            Assert.EndsWith("is not interactable.", Do("click createSat"));
            Ok("type eccentricityInput 0", "Typed");
            Ok("click createSat", "Clicked");
            Satellite kep = Satellites.Single(s => s.Name == "KEPSAT");
            // Inclination is stored in radians, so it is converted for comparison.
            Assert.Equal(45, kep.Orbit.Inclination * 180 / Math.PI, 3);
            // 1440 divided by the period in minutes gives revolutions per day, matching the mean
            // motion for a = 7000 km.
            Assert.Equal(OrbitUtils.GetMeanMotionRevDay(7000, 398600.4418), 1440 / kep.Orbit.Period.TotalMinutes, 6);

            Open("addSatelliteConstellationButton");
            Ok("type constellationNameInput WALK", "Typed");
            Ok("type numPlanesInput 3", "Typed");
            Ok("type numSatsInput 12", "Typed");
            Ok("click create", "Clicked");
            // Creation may take frames, so the test waits until all 12 members exist.
            Scene.RunUntil(() => Satellites.Count(s => s.Name.StartsWith("WALK-")) == 12);
            var walker = Satellites.Where(s => s.Name.StartsWith("WALK-")).ToList();
            Assert.Equal(12, walker.Count);
            // Grouping by RAAN rounded to 3 decimals must give 3 planes of 4 satellites each.
            Assert.Equal(new[] { 4, 4, 4 }, walker.GroupBy(s => Math.Round(s.Orbit.RAAN, 3)).Select(g => g.Count()));

            Open("addSatelliteFromEphemerisButton");
            Ok("click pathButton", "Clicked");
            // The answer command replies to the file dialog with the path of the test ephemeris
            // file.
            Ok("answer " + Path.Combine(AppContext.BaseDirectory, "Astro", "Data", "circular.oem"), "Answered");
            Assert.Equal("TESTSAT", Text("nameText"));
            Ok("click createButton", "Clicked");
            FrameRunner.Run(0.2f, 0.05f);
            Assert.Equal(Satellite.Propagation.Ephemeris, Satellites.Single(s => s.Name == "TESTSAT (Ephemeris)").PropagationType);
            // Adding the ephemeris satellite must leave the clock within this 10-second window.
            Assert.InRange(JulianDate.Instance.TimeNow(), new DateTime(2024, 3, 1, 0, 5, 0), new DateTime(2024, 3, 1, 0, 5, 10));
        }

        [Fact]
        public void SatelliteMovesWithTheClockShowsItsPartsIsEditedAndDeleted()
        {
            Scene.LoadMain();
            Satellite sat = AddFromTle("MYSAT");
            Transform earth = GameObject.Find("SolarSystem/Earth").transform;
            GameObject orbit = earth.Find("MYSATOrbit").gameObject;
            // The orbit mesh has one vertex for each whole second of the period.
            Assert.Equal((int)sat.OrbitPeriod, orbit.GetComponent<MeshFilter>().mesh.vertexCount);
            Assert.NotNull(sat.Sensors[0].sensorConeTransform.GetChild(0).GetComponent<FOVCone>());
            // Selecting the marker produces a trace line with at least one vertex.
            Ok("click \"MYSAT/SceneObjectMarker(Clone)\"", "Clicked");
            FrameRunner.Run(0.2f, 0.05f);
            Assert.True(GameObject.Find("traceLine").GetComponent<MeshFilter>().mesh.vertexCount > 0);

            // Between two clock times it moves along its orbit by the chord two-body motion gives (near-circular orbit)
            Ok("type speedMultiplierInputField 60", "Typed");
            DateTime t1 = sat.SatTime;
            var p1 = new Zeptomoby.OrbitTools.Vector(sat.EciPosition);
            Vector3 u1 = sat.transform.position;
            FrameRunner.Run(2f, 0.05f);
            // Mean motion in rev/day is turned into rad/s, and a comes from n^2 a^3 = mu.
            double n = 15.49731256 * 2 * Math.PI / 86400, a = Math.Pow(398600.4418 / (n * n), 1.0 / 3);
            // For a near-circular orbit, the straight-line distance after angle n*dt is 2a sin(n
            // dt / 2).
            double chord = 2 * a * Math.Sin(n * (sat.SatTime - t1).TotalSeconds / 2);
            // Two seconds of frames at speed 60 should advance satellite time by about 120 s, so
            // more than 100 s.
            Assert.True(sat.SatTime - t1 > TimeSpan.FromSeconds(100));
            // The position change is compared with the chord to 2 decimals of their ratio.
            Assert.Equal(1, (sat.EciPosition - p1).magnitude / chord, 2);
            Assert.NotEqual(u1, sat.transform.position);
            string altitude = GameObject.Find("Altitude").transform.Find("Value").GetComponent<Text>().text;
            // (the window shows the altitude of the frame before)
            Assert.Equal(sat.Altitude, double.Parse(altitude.Replace(" km", "")), 0.5);

            Ok("click eciEcefToggle", "Clicked");
            // Switching to the Earth-fixed view re-parents the orbit under Earth's first child.
            Assert.Equal(earth.GetChild(0), orbit.transform.parent);

            // Sensors and engine: out-of-range values are refused with their message
            Ok("click HardwareTab/TabButton", "Clicked");
            Ok("click fovEditToggle", "Clicked");
            Ok("type fovInput 200", "Typed");
            Assert.Equal("FOV must be between 1 and 179 degrees", Text("ErrorText"));
            // An FOV of 200 is refused with a message, and the value ends at 179.
            Assert.Equal(179, sat.Sensors[0].FOV);
            Ok("type thrustInput 2000", "Typed");
            // A thrust of 2000 ends at 1000.
            Assert.Equal(1000, sat.engines[0].Thrust_KN);

            // Elements edited rebuild its TLE
            Ok("click editToggle", "Clicked");
            Ok("type SemiMajor 7000", "Typed");
            Ok("type Inc 98", "Typed");
            Ok("click saveButton", "Clicked");
            Assert.Equal("98.0000", sat.TLELine2.Substring(8, 8).Trim());
            Assert.Equal(OrbitUtils.GetMeanMotionRevDay(7000, 398600.4418), double.Parse(sat.TLELine2.Substring(52, 11)), 6);

            Ok("click \"MYSAT/SceneObjectMarker(Clone)\" right", "Clicked");
            // The second button of the marker's context menu deletes the satellite; it runs frames
            // so the objects get destroyed.
            Ok("click \"EntityContextMenu/ContextMenuButton(Clone)#2\"", "Clicked");
            FrameRunner.Run(0.1f, 0.05f);
            Assert.Empty(Satellites);
            // Unity's overloaded == reports destroyed objects as null.
            Assert.True(sat == null && orbit == null);
        }

        [Fact]
        public void SatelliteWhoseOrbitEnteredTheEarthSinceItsEpochIsFoundCrashed()
        {
            Scene.LoadMain();
            // Perigee 263 km under the surface; half a revolution a day brings it there one day after its epoch (at apogee)
            Satellite sat = AddFromTle("LOW", "2 25544  51.6325 212.3456 1000000  78.1234 180.0000 15.50000000587126");
            // The satellite must come out crashed, classified as decayed, and positioned inside
            // the planet's radius.
            Assert.True(sat.Crashed);
            Assert.Equal(Regime.Decayed, sat.OrbitRegime);
            Assert.True(sat.EciPosition.magnitude < sat.Planet.Radius);
        }
    }
}
