using System;
using Astro.Conversions;
using Astro.CelestialBodies.SolarSystem;
using Astro.DataTypes;
using Astro.Propagation.ForceModels.Utils;
using Astro.Utils.Enums;
using MathNet.Spatial.Euclidean;

namespace Astro.Propagation.ForceModels
{
    /// <summary>
    /// Solar Radiation Pressure force perturbation model.
    /// </summary>
    public class SolarRadPressure : ForceModel, ITimeDependentArea, ITimeDependentMass
    {
        /// <summary>
        /// Speed of light (distance / time)
        /// </summary>
        public const double C = 3e8;

        /// <summary>
        /// Solar Flux (energy / (area * time))
        /// </summary>
        public const double SF = 1367;

        public double Reflectivity { get; }
        public Func<DateTime, double> MassFunction { get; }
        public Func<DateTime, double> AreaFunction { get; }
        public Sun Sun { get; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="reflectivity">Area reflectivity: ratio of the reflected radiation to incident radiation (dimensionless)</param>
        /// <param name="massFcn">Mass <see cref="Func{T, TResult}"/> taking a date/time as input parameter and returning the spacecraft's mass at the given time</param>
        /// <param name="areaFcn">Area <see cref="Func{T, TResult}"/> taking a date/time as input parameter and returning the spacecraft's area at the given time</param>
        /// <param name="sun">Sun as <see cref="CelestialBody"/></param>
        public SolarRadPressure(double reflectivity, Func<DateTime, double> massFcn, Func<DateTime, double> areaFcn, Sun sun)
        {
            Reflectivity = reflectivity;
            MassFunction = massFcn;
            AreaFunction = areaFcn;
            Sun = sun;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="reflectivity">Area reflectivity: ratio of the reflected radiation to incident radiation (dimensionless)</param>
        /// <param name="mass">Spacecraft's mass (mass)</param>
        /// <param name="area">Spacecraft's effective area (area)</param>
        /// <param name="sun">Sun as <see cref="CelestialBody"/></param>
        public SolarRadPressure(double reflectivity, double mass, double area, Sun sun) : this(reflectivity, _ => mass, _ => area, sun) { }

        protected override bool IsFrameIndependent => true;
        protected override Vector3D ComputeForceModel(DateTime t, Vector3D r, Vector3D v)
        {
            Vector3D r_t = r - Sun.GetPosition(t, ForceModelFrame);
            return r_t.ScaleBy(SF / C * Reflectivity * AreaFunction(t) / MassFunction(t) / r_t.Length / 1000);
        }
    }
}
