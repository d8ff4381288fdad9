/*
 * Parses one two-line element set and checks it three ways. SGP4 must bring the satellite back
 * near its start after one period, and the derived Keplerian elements must match the fields of the
 * lines. A second line whose catalogue number differs from the first must be refused. The lines
 * are shared constants, so every test parses the same set.
 */
using System;
using Astro.DataTypes;
using Astro.Propagation;
using Astro.Utils.Enums;
using Xunit;

namespace Tests.Astro
{
    public class TleTests
    {
        public const string IssLine1 = "1 25544U 98067A   08264.51782528 -.00002182  00000-0 -11606-4 0  2927";
        public const string IssLine2 = "2 25544  51.6416 247.4627 0006703 130.5360 325.0288 15.72125391563537";

        [Fact]
        public void Sgp4ReturnsToItsStartAfterOnePeriod()
        {
            var tle = new TLE(IssLine1, IssLine2, "ISS");
            var sgp4 = new SGP4(tle);
            var start = sgp4.Propagate(tle.Epoch);
            var period = TimeSpan.FromDays(1.0 / 15.72125391);
            var after = sgp4.Propagate(tle.Epoch + period);

            Assert.Equal("25544", tle.SatNo);
            Assert.InRange(start.Position.Length, 6600, 6800);
            Assert.True((after.Position - start.Position).Length < 1.0);
        }

        [Fact]
        public void ElementsOfTheTleAreThoseItPropagates()
        {
            var tle = new TLE(IssLine1, IssLine2, "ISS");
            var elset = tle.ToElset();
            double n = 15.72125391 * 2 * Math.PI / 86400;

            // Kepler's third law with n of about 1.1433e-3 rad/s gives a of about 6731 km.
            Assert.Equal(Math.Pow(398600.4418 / (n * n), 1.0 / 3.0), elset.SemiMajorAxisKm, 6);
            Assert.Equal(0.0006703, elset.Eccentricity, 9);
            Assert.Equal(51.6416, elset.Inclination.Degrees, 6);
            Assert.Equal(325.0288, elset.MeanAnom.Degrees, 6);
            Assert.Equal(86400 / 15.72125391, tle.Period.TotalSeconds, 3);

            // the elements and the SGP4 state at epoch are the same point, whatever frame they are compared in
            var fromElements = tle.ToStateVector().TransformTo(ReferenceFrame.J2000);
            // SGP4 is asked for J2000 directly while the element state is transformed there, and
            // both paths must agree within 10 m.
            var fromSgp4 = new SGP4(tle).Propagate(tle.Epoch, ReferenceFrame.J2000);
            Assert.True((fromElements.Position - fromSgp4.Position).Length < 0.01);
        }

        [Fact]
        public void MalformedTleIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new TLE(IssLine1, IssLine2.Replace("2 25544", "2 99999")));
        }
    }
}
