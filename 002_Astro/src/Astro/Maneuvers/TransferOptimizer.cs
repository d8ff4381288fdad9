using System;

using System.Linq;
using Astro.Conversions;
using Astro.DataTypes;
using Astro.Numerics.Optimization;
using Astro.OrbitDetermination;
using Astro.Utils.Enums;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using Astro.Utils;


namespace Astro.Maneuvers {

    /// <summary>
    /// Particle-swarm search over transfer parameters. After each swarm iteration, the best point
    /// is refined by L-BFGS.
    /// </summary>
    internal class TransferOptimizer {

        public PSO PSO { get; }
        public LBFGS LBFGS { get; }

        private double _η;
        private double _ζ;
        private double _ξ;

        // The problem set by InitializeProblem and read by the loss and the mapping.
        private StateVector _initialState, _finalState;
        private double _impulseLimitKms, _maxTimeSec;
        private bool _rendezvous;


        private struct ProblemMapper {
            public ProblemMapper(Vector<double> state) {
                State = state;
                var parts = (State.Count + 5) / 8;
                var N = parts / 2;
                var M = parts - 1;
                var intServicesWindow = 4 * N - 5;
            }

            public ProblemMapper(int n) {
                var N = n / 2;
                var M = n - 1;
                var intServicesWindow = 4 * N - 5;
                var numStateVariables = 8 * n - 5;
                var x0Vector = new double[numStateVariables];
                State = null;
            }

            public Vector<double> State { get; }
        }

        private struct Intermediate {
            public double SemiMajorAxis;
            public double Eccentricity;
            public double Inclination;
            public double RAAN;
            public double ArgOfPeriapsis;
            public double InitialTrueAnomaly;
            public double FinalTrueAnomaly;
        }

        private struct Transfer {
            public Vector3D InitialBurn;
            public Vector3D FinalBurn;
            public double InitialTrueAnomaly;
            public double FinalTrueAnomaly;
            public double StartTime;
            public double EndTime;
        }

        public TransferOptimizer() {
            // The lower bounds are all zero. Slot 1 is capped at 1, so the flight time never
            // exceeds maxTime. Slot 7 caps the departure delay at 86400 s.
            var lb = Vector<double>.Build.DenseOfArray(new double[8]);
            var ub = Vector<double>.Build.DenseOfArray(new[] {
                50e3,
                1,
                Math.PI, // π
                2 * Math.PI, // 2π
                2 * Math.PI, // 2π
                2 * Math.PI, // 2π
                2 * Math.PI, // 2π
                86400
            });
            PSO = new PSO(lb, ub) {
                C1 = 1.8,
                C2 = 2,
                W = 0.95
            };
            LBFGS = new LBFGS(lb, ub);
            // After every swarm iteration, the global best is replaced by the L-BFGS result
            // started from it.
            PSO.IterationComplete += RunLbfgs;
        }

        #region Class methods.

        public ManeuverSequence ComputeTransfer(StateVector initialState, StateVector finalState, double impulseLimitKms, TimeSpan maxTime, bool rendezvous = true) {
            // The target is moved into the chaser's frame so the coasts and Lambert arcs compare
            // positions in one frame.
            finalState = finalState.TransformTo(initialState.ReferenceFrame);
            // InitializeProblem runs as an argument, before Optimize starts. It must set the
            // problem fields that LossFunction and Evaluate read.
            var result = PSO.Optimize(LossFunction, InitializeProblem(initialState, finalState, impulseLimitKms, maxTime, rendezvous));
            return MapVectorToManeuverSequence(result.BestParameters, initialState.ReferenceFrame);
        }

        /// <summary>
        /// Lossfunction for PSO.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        private double LossFunction(Vector<double> state) {
            // Total Δv, plus 10 times what a burn exceeds the impulse limit by; 1e3 where there is no arc
            // (no flight time, ends 180° apart, through the Earth).
            try {
                var t = Evaluate(state);
                double dv0 = t.InitialBurn.Length, dv1 = t.FinalBurn.Length;
                // Example: with a limit of 1 km/s and burns of 1.5 and 0.5 km/s, the loss is 2 +
                // 10·0.5 = 7.
                var loss = dv0 + dv1 + 10 * (Math.Max(0, dv0 - _impulseLimitKms) + Math.Max(0, dv1 - _impulseLimitKms));
                // NaN, infinite losses and exceptions all score 1e3. The swarm then ranks such
                // points as poor instead of stopping.
                return double.IsFinite(loss) ? loss : 1e3;
            } catch (Exception) {
                return 1e3;
            }
        }
        
        private Vector<double> InitializeProblem(StateVector initialState, StateVector finalState, double impulseLimitKms, TimeSpan maxTime, bool rendezvous = true) {
            const double μ = Constants.MuKm;
            var initialElset = initialState.ToElset(μ, ReferenceFrame.J2000);
            var finalElset = finalState.ToElset(μ, ReferenceFrame.J2000);
            var maxDv = impulseLimitKms;
            // maximum number of revolutions
            var Nrev = 1;
            // time minima and maxima
            var tofMin = 0.0;
            var tofMax = 0.0;
            /* SOLVES LAMBERT's PROBLEM (given t0, r1, r2, and transfer direction) */
            var (initial, final) = 
                IOD.LambertBattin(initialState.EpochUtc, initialState.ReferenceFrame,
                initialState.Position, finalState.Position, maxTime.TotalSeconds, 0, true);
            var v0Diff = initial.Velocity - initialState.Velocity;
            var v1Diff = finalState.Velocity - final.Velocity;
            var totalDv = v0Diff.Length + v1Diff.Length;

            /* number of "local minima" in the pork-chop plot */
            var nEstim = 0.0;
            // Each burn counts as ceil(burn / limit) impulses. Example: Lambert burns of 2.5 and
            // 0.4 km/s with a 1 km/s limit give 3 + 1 = 4, so halfNest = 2.
            nEstim += Math.Ceiling(v0Diff.Length / maxDv);
            nEstim += Math.Ceiling(v1Diff.Length / maxDv);
            var halfNest = (int) Math.Ceiling(nEstim / 2);

            // Example: halfNest = 2 gives 20 particles and 40 iterations.
            PSO.NumParticles = 10 * halfNest;
            PSO.MaxIterations = 20 * halfNest;

            var totalSeedInfo = Math.Abs(initialElset.SemiMajorAxisKm - finalElset.SemiMajorAxisKm) / 3 / 6378.1366 +
                                Math.Abs(initialElset.Eccentricity - finalElset.Eccentricity) / 0.5 +
                                Math.Abs(initialElset.Inclination.Radians - finalElset.Inclination.Radians) /
                                Math.PI +
                                Math.Abs(initialElset.RAAN.Radians - finalElset.RAAN.Radians) / Math.PI +
                                Math.Abs(initialElset.ArgOfPeriapsis.Radians - finalElset.ArgOfPeriapsis.Radians) /
                                Math.PI;
            var semiIndPop = totalSeedInfo + Math.Log(nEstim);
            var adaptiveTof = maxTime.TotalSeconds;
            var x = 1 / adaptiveTof;

            var seedScale = Vector<double>.Build.DenseOfArray(new[] {
                100.0, 0.1, 100.0, 100.0, 100.0, 180.0, 5000.0
            });
            var decay = 0.1;
            var seedVariance = seedScale.Multiply(1 - Math.Exp(-decay * nEstim));
            var seedStdDev = seedVariance.PointwiseSqrt();

            (_initialState, _finalState, _impulseLimitKms, _maxTimeSec, _rendezvous) = (initialState, finalState, impulseLimitKms, adaptiveTof, rendezvous);
            // x[7]: departure delay (s); x[1]: flight time as a fraction of maxTime; the other slots are not used.
            // Seed: the Lambert arc above (leave now, take maxTime).
            return Vector<double>.Build.DenseOfArray(new[] { 0, 1.0, 0, 0, 0, 0, 0, 0 });
        }

        /// <summary>
        /// The discovery phase of the algorithm.
        /// </summary>
        /// <param name="medianVector">The vector for the mean values for the random variables sampled</param>
        /// <param name="stdDev">The standard deviaation vector for the sampled random variables.</param>
        /// <param name="epsilon">A weighting function for the sampled values. This ensures that
        /// the sampled variables are less than Δv limit.</param>
        /// <returns></returns>
        private Vector<double> Seeding(Vector<double> medianVector, Vector<double> stdDev, double epsilon = 0.4) {
            var count = medianVector.Count;
            if (count != stdDev.Count)
                throw new ArgumentException("Median vector and standard deviation vector must be the same size.");
            var samples = new double[count];
            for (var i = 0; i < count; i++) {
                var normalDistribution = new Normal(medianVector[i], stdDev[i]);
                samples[i] = normalDistribution.Sample();
            }

            return Vector<double>.Build.Dense(samples);
        }

        private void RunLbfgs(Vector<double> state, double error, Func<Vector<double>, double> f) {
            PSO.BestGlobalPosition = LBFGS.Optimize(f, state).BestParameters;
        }
        #endregion Class methods.

        #region Helper functions

        private ManeuverSequence MapVectorToManeuverSequence(Vector<double> v, ReferenceFrame frame) {
            var t = Evaluate(v);
            var sequence = new ManeuverSequence();
            sequence.Add(new Maneuver(_initialState.EpochUtc.AddSeconds(t.StartTime), t.InitialBurn, frame),
                new Maneuver(_initialState.EpochUtc.AddSeconds(t.EndTime), t.FinalBurn, frame));
            return sequence;
        }

        // The prograde Lambert arc from the chaser x[7] s after its epoch to the target x[1] * maxTime later; the arrival
        // burn matches the target's velocity for a rendezvous and is zero for an intercept.
        private Transfer Evaluate(Vector<double> x) {
            // Example: x[7] = 600, x[1] = 0.5 and maxTime = 7200 s give start 600 s, end 4200 s,
            // and 3600 s of flight.
            double start = x[7], end = x[7] + x[1] * _maxTimeSec;
            var s0 = Coast(_initialState, _initialState.EpochUtc.AddSeconds(start));
            // Both coasts are timed from the chaser's epoch, so departure and arrival share one
            // clock.
            var s1 = Coast(_finalState, _initialState.EpochUtc.AddSeconds(end));
            // The arc is prograde when the transfer-plane normal r0×r1 points along the chaser's
            // angular momentum r0×v0.
            var prograde = s0.Position.CrossProduct(s1.Position).DotProduct(s0.Position.CrossProduct(s0.Velocity)) >= 0;
            var (arc0, arc1) = IOD.LambertBattin(s0.EpochUtc, s0.ReferenceFrame, s0.Position, s1.Position, end - start, 0, prograde);
            // For an intercept, the arrival burn is the zero vector and adds nothing to the loss.
            return new Transfer {
                InitialBurn = arc0.Velocity - s0.Velocity, FinalBurn = _rendezvous ? s1.Velocity - arc1.Velocity : new Vector3D(),
                StartTime = start, EndTime = end
            };
        }

        // Two-body coast of an elliptic orbit: advances the mean anomaly and solves Kepler's equation by Newton.
        private static StateVector Coast(StateVector s, DateTime utc) {
            const double μ = Constants.MuKm;
            var oe = OrbitalElementConverter.CartesianToKeplerian(s.Position, s.Velocity, μ);
            // This reads oe[0] as semi-major axis, oe[1] as eccentricity and oe[5] as true anomaly
            // in degrees. The factor π/360 turns ν in degrees into ν/2 in radians for the
            // half-angle formula.
            double e = oe[1], E0 = 2 * Math.Atan(Math.Sqrt((1 - e) / (1 + e)) * Math.Tan(oe[5] * Math.PI / 360));
            // IEEERemainder wraps the mean anomaly into [−π, π].
            double M = Math.IEEERemainder(E0 - e * Math.Sin(E0) + Math.Sqrt(μ / Math.Pow(oe[0], 3)) * (utc - s.EpochUtc).TotalSeconds, 2 * Math.PI);
            // The Newton solve starts at M for e < 0.8 and at π otherwise. It runs a fixed 30
            // steps with no convergence test. For e ≥ 1 the square roots give NaN.
            double E = e < 0.8 ? M : Math.PI;
            for (var i = 0; i < 30; i++) E -= (E - e * Math.Sin(E) - M) / (1 - e * Math.Cos(E));
            // 360/π·atan(...) is 2·atan in degrees, which gives the true anomaly back in the unit
            // oe[5] was read in.
            oe[5] = 360 / Math.PI * Math.Atan(Math.Sqrt((1 + e) / (1 - e)) * Math.Tan(E / 2));
            var (r, v) = OrbitalElementConverter.KeplerianToCartesian(oe, μ);
            return new StateVector(r, v, utc, s.ReferenceFrame);
        }

        #endregion Helper functions
    }
}
