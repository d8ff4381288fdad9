using System;

using MathNet.Numerics.LinearAlgebra.Double;
using Newtonsoft.Json;

using Astro.Utils;
using Astro.Utils.Enums;
using Astro.Conversions;
using Astro.DataTypes;
using Astro.Propagation;
using Astro.CelestialBodies;
using Astro.CelestialBodies.SolarSystem;
using Astro.Simulation.Utils;

namespace Astro.Simulation
{
    /// <summary>
    /// Solar System Simulation
    /// </summary>
    [Serializable]
    public class SolarSystemSimulation : Simulation<Sun>
    {
        #region Public Fields

        /// <summary>
        /// Reference to the Sun
        /// </summary>
        [JsonIgnore]
        public Sun Sun { get; }

        /// <summary>
        /// Reference to earth.
        /// </summary>
        [JsonIgnore]
        public Earth Earth { get; }

        /// <summary>
        /// Reference to the moon.
        /// </summary>
        [JsonIgnore]
        public Moon Moon { get; }

        /// <summary>
        /// Sun-Earth system.
        /// </summary>
        [JsonIgnore]
        public SunPlanetSystem SunEarthSystem { get; }

        /// <summary>
        /// Earth-Moon system.
        /// </summary>
        [JsonIgnore]
        public CR3BPSystem EarthMoonSystem { get; }

        #endregion

        #region Public Constructors

        public SolarSystemSimulation(DateTime utc) : base(new Sun(), utc, ReferenceFrame.J2000)
        {
            // Setup bodies
            Sun = Primary;
            Earth = new Earth();
            Moon = new Moon();
            Primary.AddChild(Earth);
            Earth.AddChild(Moon);

            // Setup systems
            SunEarthSystem = new SunPlanetSystem(Sun, Earth);
            EarthMoonSystem = new CR3BPSystem(Earth, Moon);
        }

        #endregion
    }
}
