using Astro.Utils.Enums;
using MathNet.Spatial.Units;
using System;

namespace Astro.Simulation
{
    /// <summary>
    /// A parabolic antenna mounted on a simulation object, used by the link budget.
    /// </summary>
    [Serializable]
    public class Antenna : AttitudeProvider
    {
        /// <summary>
        /// No setter checks its range. An Efficiency outside 0..1, or a zero Diameter or Bandwidth,
        /// is stored as given. Units must follow the summaries below.
        /// </summary>
        public ModulationType Modulation { get; set; }

        public PolarizationType Polarization { get; set; }

        /// <summary>
        /// Angle between the boresight and the direction of the other end of the link.
        /// </summary>
        public Angle PointingError { get; set; }

        /// <summary>Transmit power in watts.</summary>
        public double Power { get; set; }

        /// <summary>Dish diameter in metres.</summary>
        public double Diameter { get; set; }

        /// <summary>Carrier frequency in GHz.</summary>
        public double Frequency { get; set; }

        /// <summary>Aperture efficiency (0..1).</summary>
        public double Efficiency { get; set; }

        /// <summary>System noise temperature in kelvin.</summary>
        public double SystemNoiseTemp { get; set; }

        /// <summary>Bandwidth in Hz.</summary>
        public double Bandwidth { get; set; }
    }
}
