/*
 * Covers orbit planning (rendezvous transfers and planned burns), measurement lines, camera
 * targeting and the placement of the Sun, stars and asteroids in the main scene. Load sets a fixed
 * simulation time, and Add creates satellites from TLE lines through the UI. The tests then act
 * through player commands and compare what the UI shows with the satellites' orbits, positions and
 * velocities. Time is moved forward with the speed multiplier and Run or RunUntil frames. The
 * results are then checked against orbital quantities computed in the test itself.
 */
using System;
using System.Linq;
using Tests.Program;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>Orbit planning, measure mode, camera and 3D view: typed through the player in the main scene.</summary>
    [Collection("Player")]
    public class PlanningMeasureViewTests
    {
        // The ISS, and a supply ship in its plane 30 degrees ahead and 14 km higher
        const string IssLine1 = "1 25544U 98067A   26342.54513889  .00012345  00000+0  22301-3 0  9995";
        const string IssLine2 = "2 25544  51.6325 212.3456 0004213  78.1234 281.9988 15.49731256587123";
        const string ShipLine1 = "1 25545U 98067B   26342.54513889  .00012345  00000+0  22301-3 0  9996";
        const string ShipLine2 = "2 25545  51.6325 212.3456 0004213  78.1234 311.9988 15.45000000587120";
        /// <summary>
        /// A fixed start makes the positions, passes and transfer tables repeatable from run to
        /// run.
        /// </summary>
        static readonly DateTime Start = new DateTime(2026, 12, 10, 21, 0, 0, DateTimeKind.Utc);

        static string Do(string command) => global::Player.Program.Execute(command);

        /// <summary>
        /// Unlike the other test classes, the expected reply here defaults to "Clicked", so typed,
        /// key and slider commands pass their own reply.
        /// </summary>
        static void Ok(string command, string said = "Clicked") => Assert.StartsWith(said, Do(command));

        /// <summary>
        /// Runs the given seconds in 0.05 s frames, unpaced.
        /// </summary>
        static void Run(float seconds) => FrameRunner.Run(seconds, 0.05f, paced: false);

        static DateTime Now => JulianDate.Instance.TimeNow();

        /// <summary>The main scene at a fixed simulation time.</summary>
        static void Load()
        {
            Scene.LoadMain();
            // The clock is set after the scene loads, so satellites added later start from this
            // time.
            JulianDate.Instance.SetToTime(Start);
        }

        static Satellite Add(string name, string line1, string line2)
        {
            Ok("click satelliteMenuToggle");
            Ok("click addSatelliteFromTLEButton");
            Ok("type AddSatTLE/nameInput " + name, "Typed");
            Ok("type AddSatTLE/lineOneInput " + line1, "Typed");
            Ok("type AddSatTLE/lineTwoInput " + line2, "Typed");
            Ok("click AddSatTLE/createSat");
            Run(0.2f);
            // Single fails if no satellite, or more than one, carries the name.
            return SatelliteManager.Instance.Satellites.Single(s => s.Name == name);
        }

        /// <summary>
        /// The quoted path lets the marker be found by a name containing slashes and parentheses.
        /// </summary>
        static string Marker(string target) => $"\"{target}/SceneObjectMarker(Clone)\"";

        /// <summary>The texts of the open context menu's items, in order.</summary>
        static string[] MenuItems() => GameObject.Find("MainCanvas/ContextMenu/EntityContextMenu").GetComponentsInChildren<TextMeshProUGUI>().Skip(1).Select(t => t.text).ToArray();

        static void RunUntil(Func<bool> done, float seconds)
        {
            // Polls in half-second runs up to the limit, then asserts once more, so a condition
            // still false at the limit fails with "Timed out".
            for (float t = 0; t < seconds && !done(); t += 0.5f)
            {
                Run(0.5f);
            }
            Assert.True(done(), "Timed out");
        }

        [Fact]
        public void RendezvousChosenInTheTransferTableTakesTheTargetsOrbitAtArrival()
        {
            Load();
            Satellite iss = Add("ISS", IssLine1, IssLine2);
            Satellite ship = Add("Progress", ShipLine1, ShipLine2);
            // A satellite deleted leaves the transfer window's buttons to the others
            Add("Spare", ShipLine1, ShipLine2);
            Ok("click " + Marker("SatelliteManager/Spare") + " right");
            // A satellite's menu holds the Show Velocity toggle and two buttons. The #2 suffix
            // picks the second button, Delete, as the same click does for the ISS later.
            Ok("click EntityContextMenu/ContextMenuButton(Clone)#2");
            Run(0.1f);
            Ok("click " + Marker("SatelliteManager/ISS"));
            Ok("click ManeuversTab/TabButton");
            Ok("click DockingManeuverBtn");
            Ok("click TransferWindow/SelectTargetBtn");
            Text heading = MainCanvas.Instance.TransferWindow.Heading;
            Assert.Equal("Select a target satellite", heading.text);
            Ok("click " + Marker("SatelliteManager/Progress"));
            // Up to 20 s of frames while the heading still reads the calculating message.
            RunUntil(() => heading.text != "Calculating transfer windows..", 20);
            Assert.Equal("Select your desired transfer window", heading.text);
            Transform row = MainCanvas.Instance.TransferWindow.TransferTableContent.GetChild(0);
            // The first row of the transfer table must have six filled cells.
            Assert.Equal(6, row.GetComponentsInChildren<Text>().Count(t => t.text.Length > 0));

            Ok("click TransferRow(Clone)#1");
            Ok("click ExecuteBtn");
            Assert.Equal("Awaiting transfer window", heading.text);
            Hohmann.TransferData transfer = iss.hohmannCalcs.currentTransfer;
            DateTime arrival = transfer.arrival;
            // The first burn is taken from the ISS's own velocity at the departure
            var departing = new Zeptomoby.OrbitTools.EciTime();
            iss.CalculateEciCoords(transfer.departure, departing);
            // The first burn is checked against the ISS's own velocity at departure: |departure
            // velocity − ISS velocity| must match deltaVStartMag to six decimals. The table cell
            // shows the same value rounded to two decimals.
            Assert.Equal((transfer.departureVelocity - departing.Velocity).magnitude, transfer.deltaVStartMag, 6);
            Assert.Equal(transfer.deltaVStartMag.ToString("f2"), row.GetChild(2).GetComponent<Text>().text);
            Assert.NotEqual(ship.Orbit.Period, iss.Orbit.Period);
            Ok("type speedMultiplierInputField 1000", "Typed");
            // At a speed of 1000, up to 60 s of frames are allowed to pass the arrival by a
            // minute.
            RunUntil(() => Now > arrival.AddMinutes(1), 60);
            Assert.Equal("Maneuever Completed", heading.text);
            Assert.Equal(ship.Orbit.Period.TotalSeconds, iss.Orbit.Period.TotalSeconds, 0.1);
            // The target's elements, its mean anomaly taken from where it is at the arrival
            Assert.Equal(ship.Orbit.TleLine2.Substring(0, 43), iss.Orbit.TleLine2.Substring(0, 43));
            Assert.Equal(ship.Orbit.TleLine2.Substring(52, 11), iss.Orbit.TleLine2.Substring(52, 11));
            // At arrival the two satellites must lie within 5 km of each other.
            Assert.InRange((iss.EciPosition - ship.EciPosition).magnitude, 0, 5);
        }

        [Fact]
        public void BurnPlannedWithinTheFuelRaisesTheOrbitAfterTheBurnTime()
        {
            Load();
            Satellite iss = Add("ISS", IssLine1, IssLine2);
            Ok("click " + Marker("SatelliteManager/ISS"));
            Ok("click ManeuversTab/TabButton");
            Ok("click OrbitPlannerButton");
            OrbitPlannerWindow planner = MainCanvas.Instance.OrbitPlannerWindow;
            // The engine's 10 kg of propellant give 0.29 km/s: the whole of the delta-v slider
            Assert.Equal("Burn dV: 0.29 km/s", planner.DVSlider.transform.GetChild(3).GetComponent<Text>().text);
            // The slider reply echoes the canvas path, so "MainCanvas" is the expected prefix.
            Ok("slider OrbitPlannerWindow/DVSlider 0.5", "MainCanvas");
            Ok("slider OrbitPlannerWindow/TimeSlider 0.25", "MainCanvas");
            // Half of the delta-v slider uses 5.11 of the 10 kg of propellant, a little more than
            // half the tank.
            Assert.StartsWith("Fuel used: 5.11 kg / 10 kg", planner.InfoLabel.text);
            // The third line of the info label, third word, with thousands separators removed. For
            // example, "a = 7,120.4 km" gives 7120.4.
            double previewed = double.Parse(planner.InfoLabel.text.Split('\n')[2].Split(' ')[2].Replace(",", ""));
            // The time slider at 0.25 places the burn a quarter of a period after now.
            DateTime departure = Now.AddSeconds(0.25 * iss.Orbit.Period.TotalSeconds);
            double period = iss.Orbit.Period.TotalMinutes;

            Ok("click OrbitPlannerWindow/ExecuteButton");
            Assert.False(planner.gameObject.activeSelf);
            Ok("type speedMultiplierInputField 100", "Typed");
            RunUntil(() => Now > departure.AddMinutes(-1), 30);
            // A minute before the burn the period is still the old one, to three decimals of a
            // minute.
            Assert.Equal(period, iss.Orbit.Period.TotalMinutes, 3);
            RunUntil(() => Now > departure.AddMinutes(1), 30);
            // Kepler's third law with Earth's μ = 398600.4418 km³/s² turns the new period into the
            // semi-major axis: a = ∛(μ·(T/2π)²) in km.
            double a = Math.Pow(398600.4418 * Math.Pow(iss.Orbit.Period.TotalSeconds / (2 * Math.PI), 2), 1.0 / 3);
            Assert.Equal(previewed, a, 0.5);
            // 7000 km is above the semi-major axis the ISS starts with.
            Assert.True(a > 7000, "The burn raised the orbit");
            // The tank lost the fuel that the plan showed, though the frames (5 s each) passed the burn within one
            Assert.Equal(10 - 5.11, iss.engines[Engine.DefaultEngines.MainPropulsion].Propellant_Kg, 0.02);
        }

        [Fact]
        public void MeasurementBetweenTwoSatellitesReadsTheirDistanceAsTimeRuns()
        {
            Load();
            Satellite iss = Add("ISS", IssLine1, IssLine2);
            Satellite ship = Add("Progress", ShipLine1, ShipLine2);
            Ok("click MeasureModeToggle");
            foreach (string target in new[] { "SatelliteManager/ISS", "SatelliteManager/Progress" })
            {
                Ok("key R", "Pressed");
                FrameRunner.Step(0.05f);
                // R is pressed before each marker click, and one frame is stepped between them.
                // The two clicks pick the ends of a single line.
                Ok("click " + Marker(target));
            }
            Run(0.2f);
            MeasurementLine line = UnityEngine.Object.FindObjectsOfType<MeasurementLine>().Single();
            TextMeshProUGUI text = line.Marker.GetComponentInChildren<TextMeshProUGUI>(true);
            Assert.True(text.gameObject.activeInHierarchy, "The line's marker shows its distance");
            for (int i = 0; i < 2; i++)
            {
                // The readout is checked twice, 10 s of frames at a speed of 100 apart, so the
                // distance must follow the satellites as they move.
                Assert.Equal((iss.EciPosition - ship.EciPosition).magnitude, line.Distance, 0.5);
                Assert.Equal(line.GetDistanceString(), text.text);
                bool approaching = Vector3.Dot((Vector3)(ship.EciPosition - iss.EciPosition), (Vector3)(ship.EciVelocity - iss.EciVelocity)) < 0;
                // The label is red when the two satellites approach each other and green
                // otherwise. Approach means their relative position and relative velocity point
                // against each other, i.e. their dot product is negative.
                Assert.Equal(approaching ? new Color(1f, 0.22f, 0.22f) : new Color(0.34f, 0.94f, 0f), text.color);
                Ok("type speedMultiplierInputField 100", "Typed");
                Run(10);
            }

            // Its context menu: a unit a toggle, copy and delete
            Ok($"click \"{line.name}/SceneObjectMarker(Clone)\" right");
            Assert.Equal(new[] { "Kilometers", "Meters", "Feet", "AstronomicalUnits", "Lightyears", "Copy value to clipboard", "Delete" }, MenuItems());
            // The unit entries are toggles, and #2 picks the second of them, Meters.
            Ok("click EntityContextMenu/ContextMenuToggle(Clone)#2");
            Assert.Equal(MeasurementLine.Unit.Meters, line.CurrentUnit);
            Ok($"click \"{line.name}/SceneObjectMarker(Clone)\" right");
            // The line's menu has two buttons, copy and delete. #2 picks the second one, Delete,
            // which removes the line.
            Ok("click EntityContextMenu/ContextMenuButton(Clone)#2");
            Run(0.1f);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<MeasurementLine>());

            // Earth and a satellite of it: the satellite's altitude
            Ok("click " + Marker("SolarSystem/Earth") + " middle");
            Ok("click " + Marker("SatelliteManager/ISS") + " middle");
            Run(0.2f);
            line = UnityEngine.Object.FindObjectsOfType<MeasurementLine>().Single();
            // Middle clicks on the Earth and then on its satellite make a line in altitude mode.
            Assert.Equal(MeasurementLine.DistanceMode.Altitude, line.CurrentDistanceMode);
            // In altitude mode the distance equals the satellite's altitude, to three decimals.
            Assert.Equal(iss.Altitude, line.Distance, 3);
        }

        [Fact]
        public void TargetedSatelliteIsFollowedAndItsContextMenuActs()
        {
            Load();
            Satellite iss = Add("ISS", IssLine1, IssLine2);
            Ok("click " + Marker("SatelliteManager/ISS"));
            Run(0.2f);
            Assert.Same(iss.transform, CameraControl.CurrentTarget);
            Assert.Equal("ISS", MainCanvas.Instance.HudManager.Entity_Name.text);
            // The axis gizmo must sit on the satellite to within 1e-4 units.
            Assert.True(Vector3.Distance(iss.transform.position, MainCanvas.Instance.AxisObject.transform.position) < 1e-4f);
            Assert.Equal("C+ C- R- R+ I+ I-", string.Join(" ", MainCanvas.Instance.AxisObject.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text)));
            Assert.Same(GameObject.Find("SolarSystem/Earth").transform.GetChild(0), MainCanvas.Instance.EquatorialPlane.transform.parent);
            Ok("hover Managers", "Pointer");
            Ok("scroll 1", "Turned");
            Run(0.05f);
            // One scroll step turns the scale from 1 to 1.05.
            Assert.Equal(1.05f, CameraControl.Scale, 4);
            // A drag with the right button held turns the view about its target
            Quaternion facing = Camera.main.transform.rotation;
            // The right button is held while the pointer moves, and a frame is run between each
            // step, so the drag registers as one rotation.
            Ok("down Mouse1", "Holding");
            Run(0.05f);
            Ok("mouse 1060 540", "Pointer");
            Run(0.05f);
            Ok("up Mouse1", "Released");
            Run(0.05f);
            // A turn of more than 1° counts as the camera having moved.
            Assert.True(Quaternion.Angle(facing, Camera.main.transform.rotation) > 1, "The camera turned");
            Ok("hover editToggle", "Pointer");
            // Half a second of hovering lets the tooltip appear.
            Run(0.5f);
            Assert.Equal("Edit this satellite", GameObject.Find("MainCanvas/Tooltips/tooltipTextField").GetComponent<Text>().text);

            Ok("click " + Marker("SatelliteManager/ISS") + " right");
            Assert.Equal(new[] { "Show Velocity", "Enter Exploded View", "Delete" }, MenuItems());
            // The unsuffixed toggle is the first item, Show Velocity.
            Ok("click EntityContextMenu/ContextMenuToggle(Clone)");
            Run(0.1f);
            Assert.True(iss.IsVelocityLineVisible);
            Ok("click " + Marker("SatelliteManager/ISS") + " right");
            Ok("click EntityContextMenu/ContextMenuButton(Clone)#2");
            Run(0.1f);
            Assert.Empty(SatelliteManager.Instance.Satellites);
            // Deleting the targeted satellite moves the camera's target back to the Earth.
            Assert.Equal("Earth", CameraControl.CurrentTarget.name);
        }

        [Fact]
        public void SunStarsAndAsteroidsStandWhereTheirDataPutThem()
        {
            Load();
            Run(0.1f);
            // The Sun seen from the Earth at the ecliptic longitude of the clock's date
            double d = JulianDate.Instance.JulianNumber() - 2451545.0, g = (357.528 + 0.9856003 * d) * Math.PI / 180;
            // The days since J2000 (Julian date 2451545.0) give the Sun's mean anomaly g and its
            // ecliptic longitude: mean longitude plus 1.915·sin g + 0.020·sin 2g, in degrees.
            double longitude = 280.460 + 0.9856474 * d + 1.915 * Math.Sin(g) + 0.020 * Math.Sin(2 * g);
            Vector3 sun = GameObject.Find("SolarSystem/Sun").transform.localPosition;
            // IEEERemainder wraps the angle difference into ±180°, so 359.8° against −0.2° counts
            // as equal. A precision of 0 decimal places allows an error of up to about half a
            // degree.
            Assert.Equal(0, Math.IEEERemainder(Math.Atan2(sun.z, sun.x) * 180 / Math.PI - longitude, 360), 0);

            Ok("click scienceMenuToggle");
            Ok("click openStarCatalogueButton");
            Transform orion = GameObject.Find("World/Starfield").transform.Find("Orion");
            StarFieldManager stars = UnityEngine.Object.FindObjectOfType<StarFieldManager>();
            // The test waits up to 10 s for the star catalogue to turn the skybox toggle off.
            RunUntil(() => !stars.SkyboxToggle.isOn, 10);
            // The stars of Orion are checked by name and in their hierarchy order.
            Assert.Equal(new[] { "Rigel", "Betelgeuse", "Bellatrix", "Alnilam", "Alnitak", "Saiph", "Mintaka" }, orion.Cast<Transform>().Select(s => s.name));
            Ok("toggle Constellations/Orion off", "MainCanvas");
            Assert.False(orion.gameObject.activeSelf);
            Ok("toggle Constellations/Orion on", "MainCanvas");
            Ok("hover Managers", "Pointer");
            Ok("mouse World/Starfield/Orion/Betelgeuse", "Pointer");
            // A left press with the pointer on Betelgeuse selects the star, so the HUD shows its
            // name and constellation.
            Ok("key Mouse0", "Pressed");
            Run(0.1f);
            Assert.Equal("Betelgeuse", MainCanvas.Instance.HudManager.Entity_Name.text);
            Assert.Contains("Orion", MainCanvas.Instance.HudManager.StarValues.text);

            Ok("click scienceMenuToggle");
            Ok("click openAsteroidCatalogueButton");
            // Up to 5 s are allowed for all 7 asteroids to load.
            RunUntil(() => AsteroidManager.Instance.AllAsteroids.Count == 7, 5);
            Ok("type Searchbar V", "Typed");
            Ok("click SearchList/Content/Vesta");
            Ok("click ShowOrHideButton");
            // Show puts Vesta on the whitelist as its only entry.
            Asteroid vesta = AsteroidManager.Instance.Whitelist.Single();
            Assert.Equal("Vesta", vesta.name);
            Ok("click " + Marker("AsteroidManager/Vesta"));
            Run(0.1f);
            Assert.Same(vesta, CameraControl.CurrentAsteroid);
            Transform cursor = MainCanvas.Instance.HudManager.TargetPointer.transform;
            Vector3 seen = Camera.main.WorldToScreenPoint(vesta.transform.position);
            // A negative screen z means the asteroid is behind the camera, so the cursor position
            // is only checked when it is in front; there it must be within a pixel.
            Assert.True(seen.z < 0 || Vector2.Distance(seen, cursor.position) < 1, "The target cursor stands on the asteroid");
            Ok("click " + Marker("AsteroidManager/Vesta") + " right");
            Assert.Equal(new[] { "Delete" }, MenuItems());
            Ok("click EntityContextMenu/ContextMenuButton(Clone)");
            // Deleting from the menu empties the whitelist, and the button label goes back to
            // "Show".
            Assert.Empty(AsteroidManager.Instance.Whitelist);
            Assert.Equal("Show", GameObject.Find("ShowOrHideButton").GetComponentInChildren<Text>().text);
        }
    }
}
