using Astro.Simulation;
using MathNet.Spatial.Euclidean;
using Newtonsoft.Json;
using System;

namespace Astro.DataTypes
{
    public struct Conjunction
    {
        /// <summary>
        /// Gets the primary <see cref="Satellite"/> of this conjunction.
        /// </summary>
        public Satellite PrimarySat;

        /// <summary>
        /// Gets the secondary <see cref="Satellite"/> of this conjunction.
        /// </summary>
        public Satellite SecondarySat;

        /// <summary>
        /// Gets the conjunction proximity threshold. 
        /// </summary>
        public double ThresholdKm;

        /// <summary>
        /// Gets the point of closest approach in of this conjunction.
        /// </summary>
        public double POCA;

        /// <summary>
        /// Gets the time of closest approach of this conjunction in UTC.
        /// </summary>
        public DateTime TOCA;

        /// <summary>
        /// Gets the conjunction start time.
        /// </summary>
        public DateTime ConjunctionStartTime;

        /// <summary>
        /// Gets the conjunction end time.
        /// </summary>
        public DateTime ConjunctionEndTime;

        /// <summary>
        /// Gets the primary satellite <see cref="StateVector"/> at the TOCA in integration
        /// frame coordinates.
        /// </summary>
        public StateVector PrimaryStateAtTOCA;

        /// <summary>
        /// Gets the secondary satellite <see cref="StateVector"/> at the TOCA in integration
        /// frame coordinates.
        /// </summary>
        public StateVector SecondaryStateAtTOCA;
    }
}
