// Stand-in for Zeptomoby.OrbitTools' EciTime: an Earth-centred inertial position (km) and velocity (km/s) at a time.
using System;

namespace Zeptomoby.OrbitTools
{
    public class EciTime
    {
        public Vector Position { get; set; } = new Vector();

        public Vector Velocity { get; set; } = new Vector();

        /// <summary>The UTC time of the state, set by Orbit.Propagate.</summary>
        public DateTime Date { get; set; }

        /// <summary>Distance from the Earth's centre (km); the scripts subtract the planet radius from it.</summary>
        public double AltitudeKm => Position.magnitude;
    }
}
