/*
 * Finds the departure velocity that carries the start position to the target position by the
 * target epoch, using Newton single shooting. Each pass builds a T through its StateVector
 * constructor by reflection, propagates the guess and measures the position miss. A numerically
 * differenced 3×3 sensitivity of final position to initial velocity turns that miss into a
 * velocity correction. The result is the burns at both ends of the final arc.
 */
using System;

using Astro.DataTypes;
using Astro.Propagation.Utils;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;


namespace Astro.Maneuvers {
    /// <summary>
    /// Single-shooting targeter.
    /// </summary>
    public static class Targeting {
        /// <summary>
        /// Performs a <c>target</c> targeting solution via the single-shooting method.
        /// </summary>
        /// <typeparam name="T">Differential corrector propagator.</typeparam>
        /// <param name="start">Initial state time and position.</param>
        /// <param name="target">Target state time and position.</param>
        /// <param name="initialGuess">The initial velocity guess to use during targeting.</param>
        /// <param name="tol">Difference norm between the final and target states to consider convergence.</param>
        /// <returns>The initial and final Δv required.</returns>
        public static (Vector3D, Vector3D) SingleShooting<T>(StateVector start, StateVector target, StateVector initialGuess,
            double tol = 1e-7)
            where T : VectorPropagator {
            var frame = start.ReferenceFrame;
            var epoch = start.EpochUtc;
            // This is the target epoch passed to Propagate, not a duration.
            var tof = target.EpochUtc;
            var initialPos = start.Position;
            var finalPos = target.Position;
            // Starting at double.MaxValue keeps the divergence test from firing on the first pass.
            var lastRes = double.MaxValue;
            T propagator;
            Vector3D v0, vf, δv0, δvf;
            var lastGuess = initialGuess;
            do {
                propagator = (T) typeof(T).GetConstructor(new[] {typeof(StateVector)})?.Invoke(new object[] {initialGuess});
                var final = propagator.Propagate(tof);
                var finalPosGuess = final.Position;
                var v = initialGuess.Velocity;
                var r = finalPos - finalPosGuess;
                // A miss over ten times the previous one ends the loop on the previous guess, so
                // the returned arc may not meet tol.
                if (r.Length > lastRes * 10) {
                    initialGuess = lastGuess;
                    break;
                }
                lastRes = r.Length;
                // compute the differential correction
                var angles = new[] {5e-8, -(5e-8), 1e-8, -(1e-8)};
                var delVr = new Vector3D[4];
                var numPartials = new Vector3D[3];
                for (var i = 0; i < 3; i++) {
                    // This is rebuilt for each component so only component i is perturbed; each
                    // inner pass overwrites that slot.
                    var tmpVector = Vector<double>.Build.DenseOfArray(new double[3]);
                    // The partial below mixes central differences at steps 5e-8 and 1e-8. Scaling
                    // the larger by 0.2³ cancels the cubic error term and leaves 2e-8·(1 − 0.04)
                    // times the derivative, hence the divisor.
                    for (var j = 0; j < delVr.Length; j++) {
                        tmpVector[i] = angles[j];
                        var newVel = v + new Vector3D(tmpVector[0], tmpVector[1], tmpVector[2]);
                        var sv = new StateVector(initialPos, newVel, epoch, frame);
                        propagator = (T) typeof(T).GetConstructor(new[] {typeof(StateVector)})?.Invoke(new object[] {sv});
                        var fsv = propagator.Propagate(tof);
                        delVr[j] = fsv.Position;
                    }
                    /**
                     * x[i] = dr / dOe(i)
                     */
                    numPartials[i] = (delVr[2] - delVr[3] - (delVr[0] - delVr[1]).ScaleBy(Math.Pow(0.2, 3))).ScaleBy(1 /
                                                                                           (2e-8 *
                                                                                            (1 -
                                                                                             Math.Pow(0.2, 2))));
                }
                /* make a matrix with partial derivatives for columns */
                var partialMatrix =
                    Matrix<double>.Build.DenseOfColumnVectors(numPartials[0].ToVector(), numPartials[1].ToVector(),
                        numPartials[2].ToVector());

                // This is the Newton step: the inverse sensitivity maps the position miss to the
                // velocity change that should null it to first order.
                var corrVel = v + r.TransformBy(partialMatrix.Inverse());
                lastGuess = initialGuess;
                initialGuess = new StateVector(initialPos, corrVel, epoch, frame);
            } while (lastRes > tol);
            propagator = (T) typeof(T).GetConstructor(new[] {typeof(StateVector)})?.Invoke(new object[] {initialGuess});
            v0 = initialGuess.Velocity;
            vf = propagator.Propagate(tof).Velocity;
            δv0 = start.Velocity;
            δvf = target.Velocity;
            // The departure burn is the arc's start velocity minus the chaser's; the arrival burn
            // brings the arc's end velocity to the target's.
            return (v0 - δv0, δvf - vf);
        }
    }
}
