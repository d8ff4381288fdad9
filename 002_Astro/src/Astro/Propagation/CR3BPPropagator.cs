/*
 * Predicts motion in the circular restricted three-body problem. The starting state is mapped once
 * into the system's synodic frame and cached. Each call then integrates that synodic state over a
 * normalized interval using the rotating-frame equations and maps the result back to a
 * StateVector. The constructors accept a state vector, an Elset converted with Constants.MuKm, or
 * a raw synodic array with its epoch. For the raw array, the base state is rebuilt from it in
 * J2000.
 */
using Astro.CelestialBodies;
using Astro.DataTypes;
using Astro.Numerics.Integration.Utils;
using Astro.Propagation.Numerical;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using System;
using Astro.Utils.Enums;
using Astro.Utils;

namespace Astro.Propagation
{
	/// <summary>
	/// Circular Restricted Three Body Propagator enables prediction using the RK4(5) Runge-Kutta method.  Synodic reference frame used in algorithims.
	/// Separate functions for inertial frames available in <see cref="CR3BPSystem"/> and <seealso cref="CR3BPLagrangePoint"/> (see also <seealso cref="CR3BPLagrangePoint.LagrangePointStateVectors"/>)
	/// </summary>
	public class CR3BPPropagator : AbstractIntegratedPropagator
	{
		public CR3BPPropagator(StateVector sv, CR3BPSystem sys,
			Integrator intr = null) : base(sv, intr)
		{
			CR3BPSystem = sys;
			// Cached so that every propagation starts from the same synodic state.
			BaseStateVectorSynodic = sys.MapSVToSynodic(sv);
		}

		public CR3BPPropagator(Elset elset, CR3BPSystem sys,
			Integrator intr = null) :
			this(elset.ToStateVector(Constants.MuKm), sys, intr)
		{

		}

		public CR3BPPropagator(double[] synodicState, DateTime utc, CR3BPSystem sys,
			Integrator intr = null) :
			base(sys.MapSynodicToStateVector(Vector<double>.Build.DenseOfArray(synodicState), utc, ReferenceFrame.J2000),
				intr)
		{
			// The array is kept directly as the synodic base, so it must hold six values: position
			// in elements 0–2 and velocity in 3–5, as the derivative function reads them.
			BaseStateVectorSynodic = Vector<double>.Build.DenseOfArray(synodicState);
			CR3BPSystem = sys;
		}

		public CR3BPSystem CR3BPSystem { get; }


		public Vector<double> BaseStateVectorSynodic { get; }

		/// <summary>
		/// Elapsed time since the epoch is converted by NormalizeTime before integration, and the
		/// synodic result is mapped back at the requested UTC.
		/// </summary>
		public override StateVector Propagate(DateTime utc) =>
			CR3BPSystem.MapSynodicToStateVector(
				PropagateSynodic(CR3BPSystem.NormalizeTime(utc - EpochUtc, utc)), utc, ReferenceFrame);

        public Vector<double> PropagateSynodic(double step)
        {
            // Mass parameter from the ratio m: mu = m/(1+m); for example, m = 0.0123 gives mu ≈
            // 0.01215.
            double mu = CR3BPSystem.MassRatio / (1 + CR3BPSystem.MassRatio);
            return Integrator.Integrate((y, t) =>
            {
                Vector3D r = new Vector3D(y[0], y[1], y[2]);
                Vector3D v = new Vector3D(y[3], y[4], y[5]);
                // Offsets from the two primaries, which sit on the x-axis at -mu and 1-mu.
                Vector3D r13 = new Vector3D(r.X + mu, r.Y, r.Z);
                Vector3D r23 = new Vector3D(r.X - 1 + mu, r.Y, r.Z);
                double r133 = Math.Pow(r13.Length, 3);
                double r233 = Math.Pow(r23.Length, 3);
                // Pseudo-potential gradient: the x and y parts include the centrifugal term, while
                // z has none.
                double wx = r.X - (1 - mu) * (r.X + mu) / r133 - mu * (r.X - 1 + mu) / r233;
                double wy = r.Y - (1 - mu) * r.Y / r133 - mu * r.Y / r233;
                double wz = -(1 - mu) * r.Z / r133 - mu * r.Z / r233;
                // Derivative is velocity followed by acceleration, with Coriolis terms +2vy and
                // -2vx added to the gradient.
                return Vector<double>.Build.DenseOfArray(new[] { v.X, v.Y, v.Z, 2 * v.Y + wx, -2 * v.X + wy, wz });
            }, BaseStateVectorSynodic, step).Solution;


        }
    }
}
