/*
 * Propagates a stored base state to a requested UTC by flattening it to a six-element array,
 * passing it with the elapsed seconds since the base epoch to
 * BallisticPropagatorUtils.BallisticProp, and rebuilding a StateVector in the propagator's frame.
 */
using System;
using System.Linq;
using Astro.DataTypes;
using Astro.Propagation.Utils;

namespace Astro.Propagation
{
    /// <summary>
    /// Propagates a <see cref="StateVector"/> in a vacuum state using analytic equations.  First-Order J2-Perturbation accounted for.
    /// </summary>
    public class BallisticPropagator : VectorPropagator
    {
        public double PlanetEquatorialRadiusKm { get; set; } = 6378.1366;

        public BallisticPropagator(StateVector sv) : base(sv) { }
        public BallisticPropagator(Elset elset) : base(elset) { }

        public override StateVector Propagate(DateTime utc)
        {
            double[] state = BaseStateVector.ToVector().ToArray();
            // Elapsed time is signed seconds from the base epoch, so earlier times give a negative
            // interval; the radius, Mu and two fixed coefficients go to the helper unchanged.
            double[] temp = BallisticPropagatorUtils.BallisticProp(state, utc.Subtract(BaseStateVector.EpochUtc).TotalSeconds,
                PlanetEquatorialRadiusKm, Mu, 0.00108262999, -2.53215e-06);
            // The result is stamped with the requested time, not the base epoch.
            return new StateVector(temp[0], temp[1], temp[2], temp[3], temp[4], temp[5], utc, ReferenceFrame);
        }

    }
}
