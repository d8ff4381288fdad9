using System;
using System.Collections.Generic;
using Astro.DataTypes;
using Astro.Maneuvers;
using Xunit;

namespace Tests.Astro
{
    // A daily TLE history whose orbit is raised by 10 km between the TLEs of day 19 and day 20.
    public class ManeuverDetectionTests
    {
        [Fact]
        public void RaisedOrbitIsFoundBetweenTheTlesAroundIt()
        {
            var epoch = new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc);
            var history = new List<TLE>();
            // Days 0 to 19 sit at 7000 km and days 20 to 39 at 7010 km. The mean anomaly advances
            // 10° a day, so no two TLEs are alike.
            for (int day = 0; day < 40; day++)
                history.Add(new Elset(day < 20 ? 7000 : 7010, 0.001, 51.6, 30, 40, 10 * day, epoch.AddDays(day)).ToTLE());

            // lag and lead filters of one length centre the window on the change; only the semi-major axis is watched
            var detector = new ManeuverDetectorSGP4
            {
                LagFilterLength = 10,
                LeadFilterLength = 10,
                InclinationSigmaMultiplier = 1e3,
                EnergySigmaMultiplier = 1e3,
            };
            detector.Update(history);

            Assert.Equal(40, detector.TLEs.Count);
            // One manoeuvre is expected, dated at the midpoint of the two TLE epochs that bracket
            // the jump: day 19.5, i.e. 12:00 UTC on day 19.
            Assert.Equal(new[] { epoch.AddDays(19.5) }, detector.Maneuvers);
        }
    }
}
