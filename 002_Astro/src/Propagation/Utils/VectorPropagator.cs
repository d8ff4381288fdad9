using Astro.DataTypes;
using Astro.Utils;

namespace Astro.Propagation.Utils
{
    /// <summary>
    /// Abstract base for all vector based propagators
    /// </summary>
    public abstract class VectorPropagator : Propagator
    {
        /// <summary>
        /// Creates a default <see cref="VectorPropagator"/>
        /// </summary>
        /// <param name="sv"><see cref="StateVector"/> object</param>
        public VectorPropagator(StateVector sv)
        {
            // sv is stored as given. EpochUtc, ReferenceFrame and Elset all read from it, so it
            // must be non-null before they are used.
            BaseStateVector = sv;
        }

        /// <summary>
        /// Creates a default <see cref="VectorPropagator"/>
        /// </summary>
        /// <param name="elset"><see cref="Elset"/> object</param>
        public VectorPropagator(Elset elset)
        {
            // The elset is converted with Constants.MuKm, not with any Mu set later.
            BaseStateVector = elset.ToStateVector(Constants.MuKm);
        }


    }
}
