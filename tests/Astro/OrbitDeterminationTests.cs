/*
 * Checks initial orbit determination and the sequential OrbitDeterminator against a truth orbit
 * from a tightly toleranced Cowell propagator. Observations are truth positions at chosen times,
 * so each recovered velocity or predicted state can be compared with the truth at the same epoch.
 * The spacing tests show which observation gaps and off-plane sets each method rejects.
 */
using System;
using Astro.DataTypes;
using Astro.Numerics.Integration;
using Astro.OrbitDetermination;
using Astro.Propagation.Numerical;
using Astro.Utils.Enums;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using Xunit;

namespace Tests.Astro
{
    // Gibbs, Herrick-Gibbs, Lambert and the OrbitDeterminator on a known two-body orbit.
    public class OrbitDeterminationTests
    {
        private static readonly DateTime Epoch = new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// A 7000 km orbit with e = 0.05, and Start is its state at periapsis since the true
        /// anomaly is 0.
        /// </summary>
        private static readonly StateVector Start = new Elset(7000, 0.05, 30, 20, 10, 0, Epoch).ToStateVector();
        private static readonly Cowell Truth = new Cowell(Start, new DormandPrince853 { AbsoluteTolerance = 1e-10, RelativeTolerance = 1e-12 });

        private static StateVector At(double t) => Truth.Propagate(Epoch.AddSeconds(t));

        /// <summary>
        /// Each observation is a truth position with a diagonal covariance of 1e-6 per axis.
        /// </summary>
        private static Observation Ob(double t) =>
            new Observation(Epoch.AddSeconds(t), At(t).Position, Matrix<double>.Build.DenseDiagonal(3, 3, 1e-6));

        [Fact]
        public void InitialOrbitDeterminationRecoversTheVelocity()
        {
            // Gibbs recovers the middle velocity from positions 10 min apart. Herrick-Gibbs uses
            // positions 30 s apart and is held to the looser 1e-5 km/s.
            Assert.True((IOD.Gibbs(Ob(0), Ob(600), Ob(1200)).Velocity - At(600).Velocity).Length < 1e-9);
            Assert.True((IOD.HerrickGibbs(Ob(0), Ob(30), Ob(60)).Velocity - At(30).Velocity).Length < 1e-5);

            // Both Lambert solvers must return the truth velocities at both ends of the 1800 s
            // arc.
            var (v1, v2) = IOD.LambertUniversal(Epoch, ReferenceFrame.J2000, At(0).Position, At(1800).Position, 1800, 0);
            Assert.True((v1.Velocity - At(0).Velocity).Length < 1e-9 && (v2.Velocity - At(1800).Velocity).Length < 1e-9);
            var (b1, b2) = IOD.LambertBattin(Epoch, ReferenceFrame.J2000, At(0).Position, At(1800).Position, 1800, 0);
            Assert.True((b1.Velocity - At(0).Velocity).Length < 1e-9 && (b2.Velocity - At(1800).Velocity).Length < 1e-9);
        }

        [Fact]
        public void ObservationSpacingChoosesTheMethod()
        {
            // Herrick-Gibbs must refuse 10 min gaps and Gibbs 10 s gaps, so the spacing alone
            // decides which method applies.
            Assert.Throws<ArgumentException>(() => IOD.HerrickGibbs(Ob(0), Ob(600), Ob(1200)));
            Assert.Throws<ArgumentException>(() => IOD.Gibbs(Ob(0), Ob(10), Ob(20)));
            foreach (double dz in new[] { 500.0, -500 })
            {
                // Lifting the third position 500 km out of the orbit plane, on either side, must
                // make both methods refuse the set.
                var offPlane = new Observation(Epoch.AddSeconds(1200), At(1200).Position + new Vector3D(0, 0, dz));
                Assert.Throws<ArgumentException>(() => IOD.Gibbs(Ob(0), Ob(600), offPlane));
                offPlane = new Observation(Epoch.AddSeconds(60), At(60).Position + new Vector3D(0, 0, dz));
                Assert.Throws<ArgumentException>(() => IOD.HerrickGibbs(Ob(0), Ob(30), offPlane));
            }
        }

        [Fact]
        public void DeterminatorFedWithObservationsConvergesOnTheOrbit()
        {
            // a priori 6 km and 6 m/s off
            var guess = new StateVector(Start.Position + new Vector3D(5, -3, 2), Start.Velocity + new Vector3D(0.005, 0, -0.003), Epoch);
            // The guess is sqrt(25 + 9 + 4), about 6.2 km, off in position and about 5.8 m/s off
            // in velocity.
            var od = new OrbitDeterminator<Observation>(new Cowell(guess));
            for (int i = 0; i < 5; i++)
                od.AddObs(Ob(60 * i));

            // After five observations one minute apart, a prediction to 15 min must already be
            // within 10 m.
            var (mid, _) = od.Predict(Epoch.AddMinutes(15));
            Assert.True((mid.Position - At(900).Position).Length < 0.01);

            for (int i = 5; i < 10; i++)
                od.AddObs(Ob(60 * i));
            // The base state moves to the epoch of the last observation, 9 min.
            Assert.Equal(Epoch.AddMinutes(9), od.BaseStateVector.EpochUtc);
            Assert.True((od.BaseStateVector.Velocity - At(540).Velocity).Length < 1e-5);

            var (later, cov) = od.Predict(Epoch.AddMinutes(30));
            Assert.True((later.Position - At(1800).Position).Length < 0.01);
            // The covariance covers the six-element state.
            Assert.Equal(6, cov.RowCount);
        }
    }
}
