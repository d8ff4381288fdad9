/*
 * Computes the Sun's geocentric position from low-precision formulas. Mean longitude and mean
 * anomaly give the ecliptic longitude and a distance in astronomical units, and the obliquity
 * turns these into an equatorial vector in km. FK5 precession and a GCRF frame transform then
 * bring it into the requested frame. Like Moon, it caches the position per epoch.
 */
using Astro.CelestialBodies;
using Astro.DataTypes;
using Astro.Simulation.Utils;
using Astro.Utils.Enums;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using MathNet.Numerics;
using System;
using System.Linq;
using Astro.Conversions;
using Astro.CelestialBodies.SolarSystem;
using Newtonsoft.Json;

namespace Astro.CelestialBodies.SolarSystem
{
    [Serializable]
    public class Sun : CelestialBody
    {
        public new const double MASS = 1.9885E30;

        public new const double EQUATORIAL_RADIUS = 6.955701E5;

        public new const double POLAR_RADIUS = 6.955701E5;

        /// <summary>
        /// In radians per second; one turn takes about 2.19E6 s, roughly 25.4 days.
        /// </summary>
        public new const double SPIN_RATE = 2.865329649057472E-6;

        public Sun() : base(MASS, EQUATORIAL_RADIUS, POLAR_RADIUS, SPIN_RATE)
        {
        }

        public override Astro.Utils.Enums.SolarSystem Name { get; protected set; }
            = Astro.Utils.Enums.SolarSystem.Sun;

        public override Vector3D GetPosition(DateTime utc, ReferenceFrame frame)
        {
            if (CacheState.EpochUtc == utc)
                return CacheState.ReferenceFrame == frame
                    ? CacheState.Position
                    : CacheState.Position.TransformBy(GetFrameTransform(
                        CacheState.ReferenceFrame, frame, utc));
            else
            {
                // calculate time
                var converter = new TimeConverter(utc);
                double centsTT = TimeConverter.JulianToCenturiesTxxx(converter.JulianUT1);
                // Operator precedence applies % only to the rate term, so the degree value lies
                // between about −79.5 and 640.5 before sine and cosine use it.
                var meanLon = Angle.FromDegrees(280.46 + 36000.7710 * centsTT % 360.0);
                // The same century count serves as TDB, so no separate TDB conversion is done.
                double centsTDB = centsTT;
                var meanAnomalySun = Angle.FromDegrees((357.5291092 + 35999.05034 * centsTDB) % 360);

                // Equation of center: at a mean anomaly of 90° the correction is 1.9147°, and the
                // second term is zero.
                var eclipLon = Angle.FromDegrees(
                    meanLon.Degrees
                    + 1.914666471 * Math.Sin(meanAnomalySun.Radians) +
                    0.019994643 * Math.Sin(2.0 * meanAnomalySun.Radians)
                );

                // Distance in AU: at M = 0 it is 0.983292, and at M = 180° it is 1.016710.
                double radii = 1.000140612 - 0.016708617 * Math.Cos(meanAnomalySun.Radians)
                               - 0.000139589 * Math.Cos(2.0 * meanAnomalySun.Radians);

                var eclipObliq = Angle.FromDegrees((23.439291 - 0.0130042 * centsTDB) % 360);

                // derived from Meeus section 25
                var pos = new Vector3D(
                        radii * Math.Cos(eclipLon.Radians) * 1.495979E8,
                        radii * Math.Cos(eclipObliq.Radians) * Math.Sin(eclipLon.Radians) * 1.495979E8,
                        radii * Math.Sin(eclipObliq.Radians) * Math.Sin(eclipLon.Radians) * 1.495979E8
                    );

                // transform from mean ecliptic to gcrf, now need precession
                var M = FrameConverter.PrecessionFk5(centsTT);

                // transform into target frame
                var newpos = pos.TransformBy(M).TransformBy(GetFrameTransform(
                    ReferenceFrame.GCRF, frame, utc));

                // Cached with NaN velocity, in the requested frame, for reuse at the same epoch.
                CacheState = new StateVector(newpos, Vector3D.NaN, utc, frame);

                return newpos;
            }
        }
    }
}
