/*
 * Checks the simulation clock by working its time controls. A speed of 60 typed into the speed
 * field must move the clock ten minutes over ten one-second frames and show SIMULATED. A satellite
 * built from the ISS elements must move the expected angle over that span. Pausing then freezes
 * the clock. Each test starts from a cleared scene.
 */
using System;
using Player;
using TMPro;
using UnityEngine;
using Xunit;
using Zeptomoby.OrbitTools;
using Orbit = Zeptomoby.OrbitTools.Pro.Orbit;

namespace Tests.Program
{
    /// <summary>The simulation clock (JulianDate) run from its controls, and what it moves.</summary>
    [Collection("Player")]
    public class CoreTests
    {
        const string Line1 = "1 25544U 98067A   26342.54513889  .00012345  00000+0  22301-3 0  9995";
        const string Line2 = "2 25544  51.6325 212.3456 0004213  78.1234 281.9988 15.49731256587123";

        public CoreTests() => Scene.Clear();

        [Fact]
        public void SpeedSetInTimeControlsMovesTheClockAndTheSatellite()
        {
            GameObject time = SceneBuilder.Root("Time", typeof(JulianDate), typeof(TimeControls));
            SceneBuilder.Activate();
            // One short step lets the new components run through their first frame before speed is
            // set.
            FrameRunner.Step(0.1f);
            JulianDate clock = time.GetComponent<JulianDate>();

            global::Player.Program.Execute("type speedMultiplierInputField 60");
            DateTime start = clock.TimeNow();
            for (int i = 0; i < 10; i++)
            {
                FrameRunner.Step(1f);
            }
            // Speed 60 for ten steps of 1 s gives 600 s of simulated time, exactly 10 minutes.
            Assert.Equal(start.AddMinutes(10), clock.TimeNow());
            Assert.Equal("SIMULATED", time.transform.Find("liveStatusText").GetComponent<TextMeshProUGUI>().text);

            // The satellite, made as SatelliteManager makes it, moves 10 minutes along its orbit: 38.74 degrees at 15.497 revolutions a day
            var satellite = new GameObject("ISS", typeof(Satellite)).GetComponent<Satellite>();
            satellite.Orbit = new Orbit(new Tle("ISS", Line1, Line2), new Wgs72());
            EciTime before = new EciTime(), after = new EciTime();
            satellite.CalculateEciCoords(start, before);
            satellite.CalculateEciCoords(clock.TimeNow(), after);
            // The cosine of the angle between the two ECI positions is their dot product divided
            // by both magnitudes. Acos converts it to radians, and the line below turns that into
            // degrees with a 0.3 degree tolerance.
            double cos = before.Position.Dot(after.Position) / before.Position.magnitude / after.Position.magnitude;
            Assert.Equal(38.74, Math.Acos(cos) * 180 / Math.PI, 0.3);

            global::Player.Program.Execute("click playPauseBtn");
            DateTime paused = clock.TimeNow();
            FrameRunner.Step(1f);
            // A full one-second step after the pause leaves the clock exactly where it stopped.
            Assert.Equal(paused, clock.TimeNow());
        }
    }
}
