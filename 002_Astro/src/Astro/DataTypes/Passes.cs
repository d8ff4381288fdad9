using System;
using System.Collections.Generic;

using Astro.Simulation;
using Astro.Utils.Enums;

namespace Astro.DataTypes {
    /// <summary>
    /// Container class that represents a satellite pass over
    /// a ground site instance.
    /// </summary>
    public class Overpass {

        /// <summary>
        /// Constructs a new <see cref="Overpass"/> instance.
        /// </summary>
        /// <param name="site">The site instance to collect measurements of and from.</param>
        /// <param name="sat">The satellite instancee.</param>
        public Overpass(GroundSite site, Satellite sat) {
            GroundSite = site;
            Satellite = sat;
        }

        /// <summary>
        /// A collection of Az/El/Ranges as a function of time.
        /// </summary>
        public List<(DateTime, AzElRange)> LookAngles { get; } = new List<(DateTime, AzElRange)>();

        /// <summary>
        /// A piece-wise definition of when the satellite is visible as a function of time.
        /// </summary>
        public List<(DateTime, Visibility)> Visibilities { get; } = new List<(DateTime, Visibility)>();

        /// <summary>
        /// The site instance to gather the measurements.
        /// </summary>
        public GroundSite GroundSite { get; }

        /// <summary>
        /// The satellite instance which the ground site measures.
        /// </summary>
        public Satellite Satellite { get; }

        /// <summary>
        /// The start time of the satellite overpas, Acquisition of Signal.
        /// </summary>
        public DateTime AOS { get; set; }

        /// <summary>
        /// The end time of the satellite overpass, Loss of Signal.
        /// </summary>
        public DateTime LOS { get; set; }

        /// <summary>
        /// The duration of the satellite overpass.
        /// </summary>
        public TimeSpan Duration => (LOS - AOS).Duration();
    }
}
