using System;
using Astro.DataTypes;
using Astro.Numerics.Integration;
using Astro.Propagation;
using Astro.Simulation;
using Astro.Utils.Enums;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using Xunit;

namespace Tests.Astro
{
    using Satellite = global::Astro.Simulation.Satellite;
    using Sun = global::Astro.CelestialBodies.SolarSystem.Sun;

    // The Earth-Moon CR3BP system of a solar-system simulation, and the Sun-Earth eclipse.
    public class Cr3bpTests
    {
        private static readonly DateTime Epoch = new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void EarthMoonLagrangePointsMappingsAndPropagation()
        {
            var sim = new SolarSystemSimulation(Epoch);
            var system = sim.EarthMoonSystem;
            Vector3D moon = sim.Moon.GetPosition(Epoch, ReferenceFrame.J2000);
            double d = moon.Length;

            // L1 lies the Hill radius, (m2 / 3 m1)^(1/3) of the distance, short of the Moon, measured from the Earth;
            // L4 and L5 make equilateral triangles with the Earth and the Moon
            var points = system.FindLagrangePoints(ReferenceFrame.J2000, Epoch);
            // L1 lies 1 - cbrt(MassRatio / 3) of the Earth-Moon distance from the Earth. A ratio
            // near 0.0123 gives 1 - 0.160, about 0.84. The 1e-9 tolerance only passes if
            // FindLagrangePoints uses this same Hill approximation.
            Assert.Equal(1 - Math.Cbrt(system.MassRatio / 3), points.L1.Length / d, 1e-9);
            Assert.True(points.L1.AngleTo(moon).Degrees < 1e-6);
            foreach (var l in new[] { points.L4, points.L5 })
            {
                Assert.Equal(1, l.Length / d, 1e-3);
                Assert.Equal(1, (l - moon).Length / d, 1e-3);
            }

            // the Moon sits at (1 - mu, 0, 0) of the synodic frame; mappings go both ways
            double mu = system.MassRatio / (1 + system.MassRatio);
            var synodicMoon = Vector<double>.Build.DenseOfArray(new[] { 1 - mu, 0, 0, 0, 0, 0 });
            var mapped = system.MapSynodicToStateVector(synodicMoon, Epoch, ReferenceFrame.J2000);
            Assert.True((mapped.Position - moon).Length < 1e-3);
            Vector3D moonVelocity = sim.Moon.GetVelocity(Epoch, ReferenceFrame.J2000);
            // The mapped velocity is held only to within 10 % of the Moon's speed, while the
            // position is held to 1 m.
            Assert.True((mapped.Velocity - moonVelocity).Length < 0.1 * moonVelocity.Length);
            Assert.True((system.MapSVToSynodic(mapped) - synodicMoon).L2Norm() < 1e-9);

            // one sidereal month is one revolution (2 pi) at the mean distance; the distance of the day moves it by < 12 %
            Assert.InRange(system.NormalizeTime(TimeSpan.FromDays(27.321661), Epoch), 2 * Math.PI * 0.88, 2 * Math.PI * 1.12);

            // a body at rest at L4 of the synodic equations stays at L4
            var atL4 = new CR3BPPropagator(new[] { 0.5 - mu, Math.Sqrt(3) / 2, 0, 0, 0, 0 }, Epoch, system);
            var later = Epoch.AddDays(5);
            Assert.True((atL4.Propagate(later).Position - system.FindLagrangePoints(ReferenceFrame.J2000, later).L4).Length < 1);

            // elsewhere it moves and keeps its Jacobi constant
            double Jacobi(Vector<double> s)
            {
                // r1 is the distance to the Earth at (-mu, 0, 0) and r2 the distance to the Moon
                // at (1 - mu, 0, 0).
                double r1 = Math.Sqrt(Math.Pow(s[0] + mu, 2) + s[1] * s[1] + s[2] * s[2]), r2 = Math.Sqrt(Math.Pow(s[0] - 1 + mu, 2) + s[1] * s[1] + s[2] * s[2]);
                return s[0] * s[0] + s[1] * s[1] + 2 * (1 - mu) / r1 + 2 * mu / r2 - (s[3] * s[3] + s[4] * s[4] + s[5] * s[5]);
            }
            // The tolerances of 1e-10 are needed for the Jacobi constant to hold to 1e-8.
            var free = new CR3BPPropagator(new[] { 0.5, 0.3, 0.05, 0, 0.2, 0 }, Epoch, system,
                new DormandPrince853 { AbsoluteTolerance = 1e-10, RelativeTolerance = 1e-10 });
            // Two synodic time units are 2 / (2 pi) of a month, about 8.7 days.
            var end = free.PropagateSynodic(2);
            // This checks that the body really moved, so that a constant Jacobi value is not met
            // trivially.
            Assert.True((end - free.BaseStateVectorSynodic).L2Norm() > 0.1);
            Assert.Equal(Jacobi(free.BaseStateVectorSynodic), Jacobi(end), 1e-8);
        }

        [Fact]
        public void EarthShadowHasItsUmbraAndPenumbra()
        {
            var sim = new SolarSystemSimulation(Epoch);
            UnitVector3D toSun = sim.Sun.GetPosition(Epoch, ReferenceFrame.J2000).Normalize();
            // The cross product needs toSun to be off the z axis. In March the Sun is near the
            // equator, so that holds.
            UnitVector3D across = toSun.CrossProduct(UnitVector3D.ZAxis);
            ShadowType At(Vector3D r) =>
                sim.SunEarthSystem.GetEclipseType(new Satellite(new StateVector(r, across.ScaleBy(3), Epoch)), Epoch, ReferenceFrame.J2000);

            // The point is 7000 km from the Earth's centre on the night side, then on the day
            // side.
            Assert.Equal(ShadowType.Umbra, At(toSun.ScaleBy(-7000)));
            Assert.Equal(ShadowType.None, At(toSun.ScaleBy(7000)));
            // 42164 km behind the Earth the umbra reaches 6182 km from the axis and the penumbra 6578 km
            Assert.Equal(ShadowType.Umbra, At(toSun.ScaleBy(-42164) + across.ScaleBy(6000)));
            Assert.Equal(ShadowType.Penumbra, At(toSun.ScaleBy(-42164) + across.ScaleBy(6400)));
            Assert.Equal(ShadowType.None, At(toSun.ScaleBy(-42164) + across.ScaleBy(6700)));
        }
    }
}
