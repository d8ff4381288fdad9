/*
 * Fixes Earth as the origin: its position and velocity are the zero vector for every time and
 * frame, and it carries its physical constants and zonal harmonic coefficients J2 to J14.
 */
using Astro.CelestialBodies;
using Astro.DataTypes;
using Astro.Simulation.Utils;
using Astro.Utils.Enums;
using MathNet.Spatial.Euclidean;
using MathNet.Numerics;
using System;
using Astro.CelestialBodies.SolarSystem;
using Newtonsoft.Json;
using Astro.Conversions;

namespace Astro.CelestialBodies.SolarSystem
{
    [Serializable]
    public class Earth : CelestialBody
    {
        public new const double MASS = 5.9724E24;

        public new const double EQUATORIAL_RADIUS = 6.3781366E3;

        public new const double POLAR_RADIUS = 6.356752E3;

        /// <summary>
        /// In radians per second; 2π divided by this gives about 86,164 s per turn.
        /// </summary>
        public new const double SPIN_RATE = 0.0000729211514670698;

        /// <summary>
        /// A fixed km^3/s^2 value; the inherited Mu property instead computes about 398,602.8 from
        /// MASS.
        /// </summary>
        public new const double MU = 398_600.4418;

        public const double J2 = 0.00108262999;

        public const double J3 = -2.53215e-06;

        public const double J4 = -1.61099e-06;

        public const double J5 = -2.1e-07;

        public const double J6 = 6.46e-07;

        public const double J7 = -3.33e-07;

        public const double J8 = -2.7e-07;

        public const double J9 = -5.3e-08;

        public const double J10 = -5.4e-08;

        public const double J11 = 3.02e-07;

        public const double J12 = -3.57e-07;

        public const double J13 = -1.14e-07;

        public const double J14 = 1.79e-07;

        public Earth() : base(MASS, EQUATORIAL_RADIUS, POLAR_RADIUS, SPIN_RATE)
        {
        }

        public override Astro.Utils.Enums.SolarSystem Name { get; protected set; }
            = Astro.Utils.Enums.SolarSystem.Earth;

        public override Vector3D GetPosition(DateTime utc, ReferenceFrame frame)
            => Zero;

        /// <summary>
        /// Replaces the base class's cached finite-difference velocity, so Earth keeps no
        /// CacheState.
        /// </summary>
        public override Vector3D GetVelocity(DateTime utc, ReferenceFrame frame)
            => Zero;
    }


}
