/*
 * Checks the propagators against two-body returns and analytic rates. Both numerical and ballistic
 * propagation must turn the node at the secular J2 rate from NodeRateDegDay. Drag must lower a
 * circular orbit, and solar pressure must push along the Sun-to-satellite line.
 */
using System;
using Astro.CelestialBodies.SolarSystem;
using Astro.DataTypes;
using Astro.Numerics.Integration;
using Astro.Propagation;
using Astro.Propagation.ForceModels;
using Astro.Propagation.Numerical;
using Astro.Utils.Enums;
using Xunit;

namespace Tests.Astro
{
    using Sun = global::Astro.CelestialBodies.SolarSystem.Sun;
    // Numerical (Cowell, DormandPrince853, force models), ballistic (Vinti) and Fukushima propagation.
    public class PropagationTests
    {
        /// <summary>
        /// Gravitational parameter in km^3/s^2, equatorial radius in km and the J2 coefficient,
        /// used only by the helpers below.
        /// </summary>
        private const double Mu = 398600.4418, Re = 6378.1366, J2 = 0.00108262999;
        private static readonly DateTime Epoch = new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Kepler period in seconds for a semi-major axis in km.
        /// </summary>
        private static double Period(double a) => 2 * Math.PI * Math.Sqrt(a * a * a / Mu);

        // Secular J2 regression of the node in degrees per day.
        private static double NodeRateDegDay(double a, double e, double incDeg)
        {
            double n = Math.Sqrt(Mu / (a * a * a)), p = a * (1 - e * e);
            // dOmega/dt = -1.5 n J2 (Re/p)^2 cos i, converted from rad/s to degrees per day. For a
            // = 7000, e = 0.01, i = 51.6 this is about -4.47 degrees per day.
            return -1.5 * n * J2 * Math.Pow(Re / p, 2) * Math.Cos(incDeg * Math.PI / 180) * 86400 * 180 / Math.PI;
        }

        [Fact]
        public void NumericalTwoBodyReturnsAfterOnePeriodAndJ2TurnsTheNode()
        {
            // the first step is sized from the problem (here y' = -y), not the smallest step allowed
            Assert.True(new DormandPrince853().Integrate((y, t) => -y, 1.0, 0, 1).Results[1].T > 0.01);

            var elset = new Elset(7000, 0.01, 51.6, 30, 40, 0, Epoch);
            var sv = elset.ToStateVector();

            var twoBody = new NumericalPropagator(sv);
            var back = twoBody.Propagate(Epoch.AddSeconds(Period(7000)));
            // After one full period a pure two-body orbit must close within 50 m in position and
            // 0.1 m/s in velocity.
            Assert.True((back.Position - sv.Position).Length < 0.05);
            Assert.True((back.Velocity - sv.Velocity).Length < 1e-4);

            var zonal = new NumericalPropagator(sv);
            zonal.Perturbations.Add(new SimplifiedSphericalHarmonics());
            // RAAN starts at 30 and drops only a few degrees in a day, so the difference does not
            // cross the 0/360 wrap.
            double dRaan = zonal.Propagate(Epoch.AddDays(1)).ToElset().RAAN.Degrees - 30;
            Assert.Equal(NodeRateDegDay(7000, 0.01, 51.6), dRaan, 0.1);

            var low = new NumericalPropagator(new Elset(6678, 0, 51.6, 30, 40, 0, Epoch));
            low.Perturbations.Add(new Drag());
            // Drag on a circular orbit at 6678 km must lower the semi-major axis in one day, but
            // by less than 8 km.
            Assert.InRange(low.Propagate(Epoch.AddDays(1)).ToElset().SemiMajorAxisKm, 6670, 6677.99);
        }

        [Fact]
        public void SolarPressurePushesAwayFromTheSun()
        {
            var sun = new Sun();
            var sv = new StateVector(7000, 0, 0, 0, 7.5, 0, Epoch);
            var a = new SolarRadPressure(1, 100, 1, sun).GetAcceleration(sv);
            var fromSun = sv.Position - sun.GetPosition(Epoch, ReferenceFrame.J2000);
            // 1367 W/m^2 / c on 1 m^2 per 100 kg, in km/s^2
            Assert.Equal(1367 / 299792458.0 / 100 / 1000, a.Length, 13);
            // The acceleration must point along the vector from the Sun to the satellite.
            Assert.True(a.AngleTo(fromSun).Degrees < 0.01);
        }

        [Fact]
        public void BallisticPropagatorRegressesTheNodeAtTheJ2Rate()
        {
            var elset = new Elset(7000, 0.01, 51.6, 30, 40, 0, Epoch);
            var ballistic = new BallisticPropagator(elset);
            double dRaan = ballistic.Propagate(Epoch.AddDays(1)).ToElset().RAAN.Degrees - 30;
            Assert.Equal(NodeRateDegDay(7000, 0.01, 51.6), dRaan, 0.1);
        }

        [Fact]
        public void FukushimaTwoBodyReturnsAfterOnePeriod()
        {
            var sv = new Elset(7000, 0, 51.6, 30, 40, 0, Epoch).ToStateVector();
            // Tolerances tighter than the defaults are passed to the integrator, and the closure
            // check is 10 m.
            var fukushima = new Fukushima(sv, new DormandPrince853 { AbsoluteTolerance = 1e-9, RelativeTolerance = 1e-9 });
            var back = fukushima.Propagate(Epoch.AddSeconds(Period(7000)));
            Assert.True((back.Position - sv.Position).Length < 0.01);
        }
    }
}
