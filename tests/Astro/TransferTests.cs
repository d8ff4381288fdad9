/*
 * Checks impulsive transfer planning by flying the planned burns and comparing the end state with
 * the intended one. Fly walks a ManeuverSequence in its listed order, coasting to each burn time
 * with a tightly toleranced Cowell propagator and adding that burn's delta-v. Expected costs come
 * from the vis-viva equation. The targeter and optimizer tests build a known answer and check that
 * it is recovered.
 */
using System;
using Astro.DataTypes;
using Astro.Maneuvers;
using Astro.Numerics.Integration;
using Astro.Propagation;
using Astro.Propagation.Numerical;
using MathNet.Spatial.Euclidean;
using Xunit;

namespace Tests.Astro
{
    // Impulsive transfers flown through a two-body propagator, and the single-shooting targeter.
    public class TransferTests
    {
        private const double Mu = 398600.4418;
        private static readonly DateTime Epoch = new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Each coast builds a new Cowell from the given state, so no integrator state carries over
        /// between legs.
        /// </summary>
        private static StateVector Coast(StateVector s, DateTime utc) =>
            new Cowell(s, new DormandPrince853 { AbsoluteTolerance = 1e-10, RelativeTolerance = 1e-12 }).Propagate(utc);

        // Flies the burns of a sequence from a state and returns the state after the last one.
        private static StateVector Fly(StateVector s, ManeuverSequence seq)
        {
            foreach (var m in seq.Maneuvers)
            {
                s = Coast(s, m.DateTimeUtc);
                // A burn changes only the velocity; position, epoch and frame are kept.
                s = new StateVector(s.Position, s.Velocity + m.DeltaV, s.EpochUtc, s.ReferenceFrame);
            }
            return s;
        }

        private static double Circular(double r) => Math.Sqrt(Mu / r);

        [Fact]
        public void HohmannAndBiellipticTransfersEndOnTheTargetCircle()
        {
            double r1 = 6678, r2 = 42164;
            var leo = new Elset(r1, 0, 28.5, 0, 0, 0, Epoch).ToStateVector();
            var hohmann = Transfers.HohmannTransfer(leo, r2);
            // Vis-viva at both ends of the transfer ellipse. From 6678 to 42164 km this gives
            // about 2.43 + 1.47 = 3.89 km/s.
            double dv1 = Circular(r1) * (Math.Sqrt(2 * r2 / (r1 + r2)) - 1), dv2 = Circular(r2) * (1 - Math.Sqrt(2 * r1 / (r1 + r2)));
            Assert.Equal(dv1 + dv2, hohmann.TotalDv, 9);
            // The transfer takes half the period of the ellipse with a = 24421 km, about 5.27 h.
            Assert.Equal(Math.PI * Math.Sqrt(Math.Pow((r1 + r2) / 2, 3) / Mu), hohmann.TotalTime.TotalSeconds, 2);
            var geo = Fly(leo, hohmann).ToElset();
            Assert.Equal(r2, geo.SemiMajorAxisKm, 3);
            // The eccentricity is checked too, since a right semi-major axis alone would allow an
            // elliptic end orbit.
            Assert.True(geo.Eccentricity < 1e-8);

            // 7000 km to 15 times that, through an apoapsis of 30 times
            double ra = 7000, rb = 210000, rc = 105000;
            var start = new Elset(ra, 0, 0, 0, 0, 0, Epoch).ToStateVector();
            // The final radius rc is passed before the intermediate apoapsis rb.
            var bielliptic = Transfers.BiellipticTransfer(start, rc, rb);
            double a1 = (ra + rb) / 2, a2 = (rb + rc) / 2;
            // There are three burns: from the 7000 km circle onto the ellipse out to rb, then at
            // rb onto the ellipse down to rc, then circularising at rc.
            double expected = Math.Sqrt(2 * Mu / ra - Mu / a1) - Circular(ra)
                + Math.Sqrt(2 * Mu / rb - Mu / a2) - Math.Sqrt(2 * Mu / rb - Mu / a1)
                + Math.Sqrt(2 * Mu / rc - Mu / a2) - Circular(rc);
            Assert.Equal(expected, bielliptic.TotalDv, 9);
            var end = Fly(start, bielliptic).ToElset();
            Assert.Equal(rc, end.SemiMajorAxisKm, 2);
            Assert.True(end.Eccentricity < 1e-8);
        }

        [Fact]
        public void PhasingBurnMeetsTheTargetAfterOneLap()
        {
            // The target leads the chaser by 30 deg on the same 7000 km circle.
            var chase = new Elset(7000, 0, 0, 0, 0, 0, Epoch).ToStateVector();
            var target = new Elset(7000, 0, 0, 0, 0, 30, Epoch).ToStateVector();
            var burn = Transfers.PhasingManeuver(chase, target);

            // the target has 330 deg to go to the burn point; the chaser one lap of the phasing orbit
            var meet = Epoch.AddSeconds(11.0 / 12 * 2 * Math.PI / Math.Sqrt(Mu / Math.Pow(7000, 3)));
            var phasing = new StateVector(chase.Position, chase.Velocity + burn.DeltaV, Epoch);
            Assert.True(burn.DeltaV.Length < 0.3);
            Assert.True((Coast(phasing, meet).Position - Coast(target, meet).Position).Length < 0.01);
        }

        [Fact]
        public void SingleShootingFindsTheVelocityThatReachesTheTarget()
        {
            var start = new Elset(7000, 0, 28.5, 0, 0, 0, Epoch).ToStateVector();
            // 20 m/s along track and 10 m/s outward reach this point 40 min later
            var needed = start.Velocity.Normalize().ScaleBy(0.02) + start.Position.Normalize().ScaleBy(0.01);
            var arrival = new BallisticPropagator(new StateVector(start.Position, start.Velocity + needed, Epoch)).Propagate(Epoch.AddMinutes(40));
            // The target keeps the arrival position with 10 m/s added along x, so that is the
            // final delta-v the targeter must return.
            var target = new StateVector(arrival.Position, arrival.Velocity + new Vector3D(0.01, 0, 0), arrival.EpochUtc);

            // The returned pair is the departure and arrival delta-v, each checked to 1e-7 km/s,
            // or 0.1 mm/s.
            var (dv0, dvf) = Targeting.SingleShooting<BallisticPropagator>(start, target, start);
            Assert.True((dv0 - needed).Length < 1e-7);
            Assert.True((dvf - new Vector3D(0.01, 0, 0)).Length < 1e-7);
        }

        [Fact]
        public void TransferOptimizerRendezvousesWithAHigherTargetForAboutTheHohmannDv()
        {
            double r1 = 6678, r2 = 7378;
            var chaser = new Elset(r1, 0, 28.5, 0, 0, 0, Epoch).ToStateVector();
            // The target is 700 km higher and 60 deg ahead in the same 28.5 deg plane.
            var target = new Elset(r2, 0, 28.5, 0, 0, 60, Epoch).ToStateVector();
            var seq = new TransferOptimizer().ComputeTransfer(chaser, target, 1, TimeSpan.FromHours(2));
            // The Hohmann cost between the two circles, about 0.375 km/s, is the floor less 1e-4,
            // and up to 25 % more is accepted.
            double hohmann = Circular(r1) * (Math.Sqrt(2 * r2 / (r1 + r2)) - 1) + Circular(r2) * (1 - Math.Sqrt(2 * r1 / (r1 + r2)));
            Assert.Equal(2, seq.Maneuvers.Count);
            Assert.InRange(seq.TotalDv, hohmann - 1e-4, 1.25 * hohmann);
            var end = Fly(chaser, seq);
            // The target coasts alone to the epoch of the last burn, where the chaser must meet
            // it.
            var met = Coast(target, end.EpochUtc);
            // The best arc lies near 180°, where Lambert's problem is ill-conditioned: the swarm's best may end a few km off
            Assert.True((end.Position - met.Position).Length < 10);
            Assert.True((end.Velocity - met.Velocity).Length < 1e-2);
        }
    }
}
