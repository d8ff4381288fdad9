/*
 * Computes the Moon's geocentric position from a short analytic series in Julian centuries.
 * Ecliptic longitude and latitude, horizontal parallax and obliquity give a distance and an
 * equatorial unit vector. That vector is then moved from GCRF into the requested frame. Results
 * are cached per epoch, and the base GetVelocity differences two GetPosition calls to get
 * velocity.
 */
using Astro.CelestialBodies;
using Astro.DataTypes;
using Astro.Simulation.Utils;
using Astro.Utils.Enums;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using MathNet.Numerics;
using System;
using Astro.Conversions;
using Astro.CelestialBodies.SolarSystem;
using Newtonsoft.Json;

namespace Astro.CelestialBodies.SolarSystem
{
    [Serializable]
    public class Moon : CelestialBody
    {
        public new const double MASS = 7.346E22;

        public new const double EQUATORIAL_RADIUS = 1738.1;

        public new const double POLAR_RADIUS = 1736.0;

        /// <summary>
        /// In radians per second; one turn takes about 2.36E6 s, roughly 27.3 days.
        /// </summary>
        public new const double SPIN_RATE = 2.6617E-6;

        public const double J2 = 0.0002027;

        public Moon() : base(MASS, EQUATORIAL_RADIUS, POLAR_RADIUS, SPIN_RATE)
        {
        }

        public override Astro.Utils.Enums.SolarSystem Name { get; protected set; }
            = Astro.Utils.Enums.SolarSystem.Moon;

        public override Vector3D GetPosition(DateTime utc, ReferenceFrame frame)
        {
            // A cache hit needs only the epoch to match, and a stored state in another frame is
            // rotated rather than recomputed. The sums in the else branch are reduced with C# %,
            // which keeps the sign, so angles can come out negative; sine and cosine are
            // unaffected.
            if (CacheState.EpochUtc == utc)
                return CacheState.ReferenceFrame == frame
                    ? CacheState.Position
                    : CacheState.Position.TransformBy(GetFrameTransform(
                        CacheState.ReferenceFrame, frame, utc));
            else
            {
                // section 5.1 Montenbruck
                double t = TimeConverter.JulianToCenturiesTxxx(
                    new TimeConverter(utc).JulianUT1);

                // mean longitude of moon, wrt vernal EQX/GCRF in mean earth
                // equatorial frame [deg]
                var lm = Angle.FromDegrees((
                        218.32 + 481267.8813 * t
                               + 6.29 * Math.Sin((134.9 + 477198.85 * t) * Constants.Degree)
                               - 1.27 * Math.Sin((259.2 - 413335.38 * t) * Constants.Degree)
                               + 0.66 * Math.Sin((235.7 + 890534.23 * t) * Constants.Degree)
                               + 0.21 * Math.Sin((269.9 + 954397.70 * t) * Constants.Degree)
                               - 0.19 * Math.Sin((357.5 + 35999.05 * t) * Constants.Degree)
                               - 0.11 * Math.Sin((186.6 + 966404.05 * t) * Constants.Degree))
                    % 360
                );

                // ecliptic latitude of moon
                var rm = Angle.FromDegrees((
                        5.13 * Math.Sin((93.3 + 483202.03 * t) * Constants.Degree)
                        + 0.28 * Math.Sin((228.2 + 960400.87 * t) * Constants.Degree)
                        - 0.28 * Math.Sin((318.3 + 6003.18 * t) * Constants.Degree)
                        - 0.17 * Math.Sin((217.6 - 407332.20 * t) * Constants.Degree))
                    % 360
                );

                // equatorial horizontal parallax of moon
                var pm = Angle.FromDegrees((
                        0.9508
                        + 0.0518 * Math.Cos((134.9 + 477198.85 * t) * Constants.Degree)
                        + 0.0095 * Math.Cos((259.2 - 413335.38 * t) * Constants.Degree)
                        + 0.0078 * Math.Cos((235.7 + 890534.23 * t) * Constants.Degree)
                        + 0.0028 * Math.Cos((269.9 + 954397.7 * t) * Constants.Degree))
                    % 360
                );

                // obliquity of ecliptic
                var e = Angle.FromDegrees((
                    23.439291 - 0.0130042 * t
                              - 1.64E-7 * Math.Pow(t, 2)
                              + 5.04E-7 * Math.Pow(t, 3)) % 360
                );

                // Gives the distance in km from parallax as Earth's equatorial radius over
                // sin(parallax); the constant 0.9508° term alone gives 6378.1366 / 0.016594 ≈
                // 384,360 km.
                var r = 6.3781366E3 / Math.Sin(pm.Radians);
                // Builds a unit vector from ecliptic longitude λ (lm) and latitude β (rm), rotated
                // about x by obliquity ε into the equatorial frame. The components are x = cosβ
                // cosλ, y = cosε cosβ sinλ − sinε sinβ and z = sinε cosβ sinλ + cosε sinβ, then
                // the vector is scaled to r km.
                var pos = new Vector3D(Math.Cos(rm.Radians) * Math.Cos(lm.Radians),
                        (Math.Cos(e.Radians) * Math.Cos(rm.Radians)
                                * Math.Sin(lm.Radians)) - (Math.Sin(e.Radians) * Math.Sin(rm.Radians)),
                        (Math.Sin(e.Radians) * Math.Cos(rm.Radians) * Math.Sin(lm.Radians))
                        + (Math.Cos(e.Radians) * Math.Sin(rm.Radians)))
                    .ScaleBy(r);

                // transform pos into target frame
                var newpos = pos.TransformBy(GetFrameTransform(ReferenceFrame.GCRF,
                    frame, utc));

                // The cache holds the position in the requested frame with NaN velocity, so the
                // next call at the same epoch returns or rotates it without rerunning the series.
                CacheState = new StateVector(newpos, Vector3D.NaN, utc, frame);

                return newpos;
            }
        }
    }
}
