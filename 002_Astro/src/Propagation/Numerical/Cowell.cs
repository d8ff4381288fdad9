/*
 * Propagates BaseStateVector to a requested UTC time by numerically integrating two-body gravity
 * plus every entry in Perturbations. A base state in a non-inertial frame is first moved to J2000,
 * integrated there, and transformed back to the base frame at the end. The derivative callback
 * rebuilds a StateVector at each evaluation, so each force model sees the current epoch and frame.
 */
using System;
using Astro.Propagation.Utils;
using Astro.DataTypes;
using MathNet.Spatial.Euclidean;
using Astro.Numerics.Integration.Utils;
using Astro.Conversions;
using MathNet.Numerics.LinearAlgebra;
using Astro.Utils.Enums;
using Astro.Utils;

namespace Astro.Propagation.Numerical
{
    /// <summary>
    /// Cowell's orbit propagation technique that directly integrates the equations of motion. It is general and can be applied to 
    /// any force model. On the negative side it is inefficient because it requires many function evaluations to process each step.
    /// </summary>
    public class Cowell : AbstractIntegratedPropagator
    {
        public Cowell(StateVector sv, Integrator intr = null) : base(sv, intr) { }
        public Cowell(Elset elset, Integrator intr = null) : base(elset, intr) { }

        public override StateVector Propagate(DateTime utc)
        {
            bool isInertial = FrameConverter.CheckIfInertial(ReferenceFrame, false);
            StateVector sv = isInertial ? BaseStateVector : BaseStateVector.TransformTo(ReferenceFrame.J2000);
            DateTime t0 = EpochUtc;

            // Span in seconds from the base epoch; for example, one hour ahead gives 3600, and an
            // earlier utc gives a negative value.
            IntegrationSpan span = new IntegrationSpan(utc.Subtract(t0).TotalSeconds);

            Vector<double> init = sv.ToVector();

            Integral ode = Integrator.Integrate((y, t) =>
            {
                Vector3D a = new Vector3D(0,0,0);
                
                // The callback's t is seconds since t0, so the epoch is rebuilt from it for
                // time-dependent force models.
                sv = new StateVector(y[0], y[1], y[2], y[3], y[4], y[5], t0.AddSeconds(t), isInertial ? ReferenceFrame : ReferenceFrame.J2000);

                foreach (var pert in Perturbations)
                {
                    // Each ForceModel returns its acceleration already expressed in sv's frame, so
                    // the contributions can be summed directly.
                    a += pert.GetAcceleration(sv);
                }
                Vector3D r = sv.Position;
                Vector3D rd = sv.Velocity;
                // Central term of magnitude Mu/|r|^2 pointing toward the origin; doubling |r|
                // quarters it.
                Vector3D rdd = r.ScaleBy(-Mu / Math.Pow(r.Length, 3)) + a;
                // Derivative order is velocity then acceleration, matching the
                // position-then-velocity layout read back from the solution below.
                return Vector<double>.Build.DenseOfArray(new double[] { rd.X, rd.Y, rd.Z, rdd.X, rdd.Y, rdd.Z });

            }, init, span);

            Vector<double> s = ode.Solution;

            Vector3D rs = new Vector3D(s[0], s[1], s[2]);
            Vector3D vs = new Vector3D(s[3], s[4], s[5]);

            // Returns the state in the base frame, undoing the J2000 detour if one was taken.
            return isInertial ? new StateVector(rs, vs, utc, ReferenceFrame) : new StateVector(rs, vs, utc, ReferenceFrame.J2000).TransformTo(ReferenceFrame);
        }
    }
}
