/*
 * Specialises the three-body system base with the Sun as primary and a planet as secondary. It
 * adds eclipse helpers that forward to OrbitUtils with those two bodies.
 */
using Astro.CelestialBodies.SolarSystem;
using Astro.Conversions;
using Astro.Simulation;
using Astro.Utils;
using Astro.Utils.Enums;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using Newtonsoft.Json;
using System;

namespace Astro.CelestialBodies
{
    public class SunPlanetSystem : CR3BPSystem
    {
        public SunPlanetSystem(Sun sun, CelestialBody planet)
            : base(sun, planet)
        {
        }

        #region Public Wrapper Properties/Methods

        /// <summary>
        /// Casts Primary with as, which yields null if the primary is not a Sun; the constructor
        /// passes a Sun.
        /// </summary>
        public Sun Sun => Primary as Sun;

        public CelestialBody Planet => Secondary;

        /// <summary>
        /// Propagates the satellite with its base propagator to t and converts the state into f
        /// before the shadow test.
        /// </summary>
        public ShadowType GetEclipseType(Satellite sat, DateTime t,
            ReferenceFrame f) => OrbitUtils.GetEclipseType(
                                    sat.BasePropagator.Propagate(t).TransformTo(f),
                                    Sun, Secondary);

        public ShadowType GetEclipseType(Satellite sat) =>
            GetEclipseType(sat, sat.SimTimeUtc, sat.SimFrame);

        public (Vector3D, double, double, Angle, Angle)
            GetEclipseGeometry(DateTime t, ReferenceFrame f) =>
            OrbitUtils.GetEclipseGeometry(t, f, Sun, Secondary);

        /// <summary>
        /// Uses the Sun's own simulation time and frame as defaults.
        /// </summary>
        public (Vector3D, double, double, Angle, Angle) GetEclipseGeometry() =>
            GetEclipseGeometry(Sun.SimTimeUtc, Sun.SimFrame);

        #endregion
    }
}
