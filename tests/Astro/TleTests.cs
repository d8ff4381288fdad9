using System;
using Astro.DataTypes;
using Astro.Propagation;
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
        public void MalformedTleIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new TLE(IssLine1, IssLine2.Replace("2 25544", "2 99999")));
        }
    }
}
