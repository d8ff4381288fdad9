/*
 * Abstract base for solar-system bodies. It stores mass (kg), equatorial and polar radii (km) and
 * spin rate, and derives flattening, ellipsoid eccentricity and gravitational parameter for JSON
 * export. Subclasses supply GetPosition and fill the shared CacheState. GetVelocity reuses that
 * cache when the epoch matches and otherwise differences two positions. A new body starts in the
 * J2000 frame at the current UTC time.
 */
using System;
using System.Security.Cryptography;
using Astro.Utils;
using Astro.Utils.Enums;
using Astro.DataTypes;
using Astro.Simulation.Utils;
using MathNet.Spatial.Euclidean;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Spatial.Units;
using Astro.Conversions;
using Newtonsoft.Json;

namespace Astro.CelestialBodies
{
    [Serializable]
    public abstract class CelestialBody : SimObject<CelestialBody, SimObject>
    {
        #region JSON Exports/Properties


        [JsonProperty("name")]
        public abstract Astro.Utils.Enums.SolarSystem Name { get; protected set; }

        [JsonProperty("mass_kg")]
        public double Mass { get; }

        [JsonProperty("equatorial_radius_km")]
        public double EquatorialRadius { get; }

        [JsonProperty("polar_radius_km")]
        public double PolarRadius { get; }

        [JsonProperty("flattening")]
        public double Flattening => CalcFlattening(EquatorialRadius, PolarRadius);

        [JsonProperty("ellipsoid_eccentricity")]
        public double EllipsoidEccentricity =>
            CalcEllipsoidEccentricity(EquatorialRadius, PolarRadius);

        [JsonProperty("spin_rate_per_sec")]
        public Angle SpinRate { get; }

        /// <summary>
        /// Multiplies mass by the gravitational constant in m^3/(kg s^2), then by 1E-9 to turn
        /// m^3/s^2 into km^3/s^2; Earth's 5.9724E24 kg gives about 398,602.8.
        /// </summary>
        [JsonProperty("gravitational_parameter_km3_s2")]
        public double Mu => Mass * 6.67408E-11 * 1E-9;

        #endregion

        public CelestialBody(double massKg, double majorRadiusKm,
            double minorRadiusKm, double spinRadSec)
        {
            Mass = massKg;
            EquatorialRadius = majorRadiusKm;
            PolarRadius = minorRadiusKm;
            SpinRate = Angle.FromRadians(spinRadSec);

            SetFrame(ReferenceFrame.J2000);
            SetTime(DateTime.UtcNow);
        }

        #region Protected Fields

        /// <summary>
        /// Last computed state, shared with subclasses. Its epoch and frame decide whether a call
        /// can reuse it instead of recomputing.
        /// </summary>
        protected StateVector CacheState { get; set; }

        #endregion

        #region Overrides

        public override Vector3D GetVelocity(DateTime utc, ReferenceFrame frame)
        {
            // check the cached state value, if the epoch is the same return
            // this value, otherwise do a finite different velocity calc and 
            // store this value for a cache hit next time

            Vector3D pos;
            Vector3D vel;

            if (CacheState.EpochUtc == utc &&
                CacheState.Velocity != Vector3D.NaN)
            {
                return CacheState.ReferenceFrame == frame
                    ? CacheState.Velocity
                    : CacheState.Velocity
                        .TransformBy(GetFrameTransform(
                            CacheState.ReferenceFrame, frame,
                            utc));
            }
            else
            {
                pos = GetPosition(utc, frame);
                // Backward difference over one second: positions are in km, so the difference over
                // a 1 s step is already km/s and needs no division.
                vel = pos - GetPosition(utc.AddSeconds(-1), frame);

                // Stored only after both GetPosition calls, because subclasses overwrite
                // CacheState inside GetPosition.
                CacheState = new StateVector(
                    pos, vel, utc, frame);

                return vel;
            }
        }

        #endregion

        #region Static Methods

        public static double CalcFlattening(double major, double minor)
        {
            // Earth example: (6378.1366 − 6356.752) / 6378.1366 ≈ 0.003353.
            return (major - minor) / major;
        }

        public static double CalcEllipsoidEccentricity(double major, double minor)
        {
            // Computes sqrt(1 − b²/a²); Earth's radii give about 0.0818, and equal radii give 0.
            return Math.Sqrt(1 - Math.Pow(minor, 2) / Math.Pow(major, 2));
        }

        #endregion
    }
}
