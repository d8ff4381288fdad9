using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;

using Astro.Simulation;

namespace Astro.Maneuvers {
    /// <summary>
    /// Specialized attitude provider that handles Δv on a Satellite instance.
    /// </summary>
    public class ImpulsiveThruster : AttitudeProvider {

        /// <summary>
        /// Constructs a new ImpulsiveThruster instance.
        /// </summary>
        /// <param name="isp">The specific impluse of the spacecraft's thruster.</param>
        public ImpulsiveThruster(double isp) {
            ISP = isp;
            ManeuverSequence = new ManeuverSequence();
        }

        /// <summary>
        /// The specific impulse value of this spacecraft's thruster.
        /// </summary>
        public double ISP { get; set; }

        /// <summary>
        /// The maneuver sequence this thruster is configured to produce.
        /// </summary>
        public ManeuverSequence ManeuverSequence { get; }

    }
}
