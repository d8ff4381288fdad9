using Astro.DataTypes;
using Astro.Utils.Enums;
using MathNet.Spatial.Euclidean;
using System;

namespace Astro.Propagation.ForceModels
{
    /// <summary>
    /// Interface for implementing force models.
    /// </summary>
    public interface IForceModel
    {
        /// <summary>
        /// Gets the acceleration as a <seealso cref="Vector3D"/> given the
        /// <see cref="StateVector"/>.
        /// </summary>
        /// <param name="sv">The current state vector.</param>
        /// <returns>The acceleration term on the position vector in units
        /// KM/s^2.</returns>
        Vector3D GetAcceleration(StateVector sv);

        /// <param name="t">Time of the state vector.</param>
        /// <param name="r">Position vector of the state.</param>
        /// <param name="v">Velocity vector of the state.</param>
        /// <param name="f">Reference frame of the state.</param>
        Vector3D GetAcceleration(DateTime t, Vector3D r, Vector3D v, 
            ReferenceFrame f);
    }
}
