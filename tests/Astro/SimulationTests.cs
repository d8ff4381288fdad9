using System;
using System.Linq;
using Astro.DataTypes;
using Astro.Simulation;
using Astro.Utils.Enums;
using MathNet.Spatial.Euclidean;
using Xunit;

namespace Tests.Astro
{
    using Satellite = global::Astro.Simulation.Satellite;

    // A solar-system simulation with a ground site and two satellites in 500 km circular orbits
    // that both pass straight over the site at the same time, 1 km apart in height.
    public class SimulationTests
    {
        private const double Mu = 398600.4418;

        [Fact]
        public void OverpassConjunctionAndOrbitLine()
        {
            var start = new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc);
            var overhead = start.AddMinutes(30);
            var sim = new SolarSystemSimulation(start);
            var site = new GroundSite(40, -75, 0);
            sim.Earth.AddChild(site);

            Vector3D sitePos = site.GetPosition(overhead, ReferenceFrame.J2000);
            UnitVector3D up = sitePos.Normalize();
            // Removing the part of z along up leaves a horizontal vector pointing toward the pole.
            UnitVector3D north = (new Vector3D(0, 0, 1) - up.ScaleBy(up.Z)).Normalize();
            // up × north completes a right-handed local frame.
            UnitVector3D east = up.CrossProduct(north);
            double r = sitePos.Length + 500;
            // The speed √(μ/r) makes the orbit circular at r, and at the overhead time the
            // satellite is straight above the site.
            var sat = new Satellite(new StateVector(up.ScaleBy(r), north.ScaleBy(Math.Sqrt(Mu / r)), overhead));
            // 0.35 rad (about 20°) east of north, so the two orbits cross above the site instead
            // of coinciding.
            var heading = (north.ScaleBy(Math.Cos(0.35)) + east.ScaleBy(Math.Sin(0.35))).Normalize();
            var other = new Satellite(new StateVector(up.ScaleBy(r + 1), heading.ScaleBy(Math.Sqrt(Mu / (r + 1))), overhead));
            sim.Earth.AddChild(sat, other);

            // one pass, straight overhead, as long as the satellite takes to cross the site's horizon circle
            var pass = Assert.Single(site.GetOverpasses(start, start.AddHours(1), TimeSpan.FromSeconds(10), sat));
            // Twice the horizon half-angle acos(Rsite/r), divided by the mean motion. With Rsite ≈
            // 6369 km this is about 0.77 rad / 1.11e-3 rad/s ≈ 695 s. The site's rotation is
            // ignored, which is why the tolerance is 20 s.
            double crossing = 2 * Math.Acos(sitePos.Length / r) / Math.Sqrt(Mu / (r * r * r));
            Assert.Equal(crossing, pass.Duration.TotalSeconds, 20.0);
            Assert.True(pass.AOS < overhead && overhead < pass.LOS);
            Assert.True(pass.LookAngles.All(l => l.Item2.Elevation.Degrees >= 0));
            Assert.True(pass.LookAngles.Max(l => l.Item2.Elevation.Degrees) > 89);

            // closest approach when both are overhead
            var conjunction = Assert.Single(sat.GetConjunctions(start, start.AddHours(1), TimeSpan.FromMinutes(1), 50, other));
            // The 1-minute search step lands exactly on the 30-minute overhead time.
            Assert.Equal(overhead, conjunction.TOCA);
            // Both are straight overhead then, 1 km apart in height.
            Assert.Equal(1, conjunction.POCA, 1e-6);

            // the orbit line covers one period around the simulation time
            sat.ToggleOrbitLine(true);
            sim.UpdateTime(overhead);
            var line = sat.OrbitLine;
            // The line spans at least one period and at most 300 s more.
            Assert.InRange((line.StopTime - line.StartTime).TotalSeconds, sat.Period.TotalSeconds, sat.Period.TotalSeconds + 300);
            Assert.True(line.StartTime < overhead && overhead < line.StopTime);
            var inLine = line.CachePropagator.Propagate(overhead.AddMinutes(10)).Position;
            Assert.True((inLine - sat.BasePropagator.Propagate(overhead.AddMinutes(10)).Position).Length < 0.01);
        }
    }
}
