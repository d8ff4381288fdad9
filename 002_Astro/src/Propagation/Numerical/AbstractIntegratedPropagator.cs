using System.Collections.Generic;
using Astro.Propagation.Utils;
using Astro.DataTypes;
using Astro.Propagation.ForceModels;
using Astro.Numerics.Integration.Utils;
using Astro.Numerics.Integration;
using MathNet.Numerics.LinearAlgebra;
using Astro.Utils;

namespace Astro.Propagation.Numerical
{
    /// <summary>
    /// An abstract base for all propagator that use numerical integration.
    /// </summary>
    public abstract class AbstractIntegratedPropagator : VectorPropagator
    {
        /// <summary>
        /// <see cref="Integrator"/> to carry numerical integration. Default to new <see cref="DormandPrince853()"/>
        /// integrator
        /// </summary>
        public Integrator Integrator { get; }
        /// <summary>
        /// Perturbations to consider in numerical integration. Defaults to empty <see cref="List{T}"/>
        /// </summary>
        public List<IForceModel> Perturbations { get; set; }

        public AbstractIntegratedPropagator(StateVector sv, Integrator intr = null) : base(sv)
        {
            // The list starts empty, so integration uses only the central term until perturbations
            // are added.
            Perturbations = new List<IForceModel>();
            // The tolerance entries follow the state order: three position components, then three
            // velocity components.
            Integrator = intr ?? new DormandPrince853 { AbsoluteToleranceVec = Vector<double>.Build.DenseOfArray(new[] { 1e-6, 1e-6, 1e-6, 0.001, 0.001, 0.001 }), RelativeToleranceVec = Vector<double>.Build.DenseOfArray(new[] { 1e-6, 1e-6, 1e-6, 0.001, 0.001, 0.001 }) };
        }

        /// <summary>
        /// The elset is converted with Constants.MuKm, not with any Mu set later.
        /// </summary>
        public AbstractIntegratedPropagator(Elset elset, Integrator intr = null) : this(elset.ToStateVector(Constants.MuKm), intr) { }

    }
}
