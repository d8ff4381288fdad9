using System;
using System.Globalization;
using System.Linq;
using Astro.DataTypes;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;

namespace Astro.Conversions
{
    /// <summary>
    /// Conversions between Cartesian states, Keplerian elements (angles in degrees) and two-line element sets.
    /// </summary>
    public static class OrbitalElementConverter
    {
        private const double Tolerance = 1E-11;

        /// <summary>
        /// Converts a Cartesian state to Keplerian elements {a km, e, i°, Ω°, ω°, ν°}.
        /// Circular orbits get ω = 0 (ν is then the argument of latitude); equatorial orbits get Ω = 0.
        /// </summary>
        /// <param name="r">Position in km.</param>
        /// <param name="v">Velocity in km/s.</param>
        /// <param name="mu">Gravitational parameter in km^3/s^2.</param>
        public static double[] CartesianToKeplerian(Vector3D r, Vector3D v, double mu)
        {
            Vector3D h = OrbitUtils.GetAngularMomentum(r, v);
            Vector3D e = OrbitUtils.GetEccentricityVector(r, v, mu);
            UnitVector3D hHat = h.Normalize();
            // This is vis-viva solved for a. It is negative for hyperbolic orbits and infinite for
            // parabolic ones, where the denominator is 0.
            double a = 1.0 / (2.0 / r.Length - v.DotProduct(v) / mu);
            double inc = Math.Atan2(Math.Sqrt(h.X * h.X + h.Y * h.Y), h.Z);
            // The node vector is z × h = (-h.Y, h.X, 0), so Ω = atan2(h.X, -h.Y). The tolerance is
            // relative to |h|, so it does not depend on orbit size.
            double raan = Math.Sqrt(h.X * h.X + h.Y * h.Y) > Tolerance * h.Length ? Math.Atan2(h.X, -h.Y) : 0.0;
            var node = new Vector3D(Math.Cos(raan), Math.Sin(raan), 0);

            double argp = 0.0, nu;
            if (e.Length > Tolerance)
            {
                // Both angles are signed about hHat, so they are measured in the direction of
                // motion even on retrograde orbits.
                argp = Math.Atan2(node.CrossProduct(e).DotProduct(hHat), node.DotProduct(e));
                nu = Math.Atan2(e.CrossProduct(r).DotProduct(hHat), e.DotProduct(r));
            }
            else nu = Math.Atan2(node.CrossProduct(r).DotProduct(hHat), node.DotProduct(r));

            // Inclination stays in [0, 180]. The other angles are wrapped to [0, 360).
            return new[] { a, e.Length, inc * 180 / Math.PI, Deg360(raan), Deg360(argp), Deg360(nu) };
        }

        /// <summary>
        /// Converts Keplerian elements {a km, e, i°, Ω°, ω°, ν°} to a Cartesian position (km) and velocity (km/s).
        /// </summary>
        /// <param name="oe">Elements {a km, e, i°, Ω°, ω°, ν°}.</param>
        /// <param name="mu">Gravitational parameter in km^3/s^2.</param>
        public static (Vector3D, Vector3D) KeplerianToCartesian(double[] oe, double mu)
        {
            double a = oe[0], e = oe[1];
            // rad holds {i, Ω, ω, ν} in radians.
            double[] rad = oe.Skip(2).Select(d => d * Math.PI / 180).ToArray();
            double ci = Math.Cos(rad[0]), si = Math.Sin(rad[0]), cO = Math.Cos(rad[1]), sO = Math.Sin(rad[1]);
            double cw = Math.Cos(rad[2]), sw = Math.Sin(rad[2]), cNu = Math.Cos(rad[3]), sNu = Math.Sin(rad[3]);

            // p points to periapsis and q lies 90° ahead of it in the orbit plane.
            var p = new Vector3D(cO * cw - sO * sw * ci, sO * cw + cO * sw * ci, sw * si);
            var q = new Vector3D(-cO * sw - sO * cw * ci, -sO * sw + cO * cw * ci, cw * si);
            // slr is the semi-latus rectum a(1 − e²). For example, a = 7000 and e = 0.1 give slr =
            // 6930, and r = 6300 at ν = 0.
            double slr = a * (1 - e * e), r = slr / (1 + e * cNu), vScale = Math.Sqrt(mu / slr);
            return (p.ScaleBy(r * cNu) + q.ScaleBy(r * sNu), p.ScaleBy(-vScale * sNu) + q.ScaleBy(vScale * (e + cNu)));
        }

        /// <summary>
        /// Builds a two-line element set (catalogue number 00000, no drag terms) from mean elements.
        /// </summary>
        /// <param name="utc">Epoch.</param>
        /// <param name="inc">Inclination.</param>
        /// <param name="raan">Right ascension of the ascending node.</param>
        /// <param name="e">Eccentricity.</param>
        /// <param name="argPerigee">Argument of perigee.</param>
        /// <param name="meanAnom">Mean anomaly.</param>
        /// <param name="revDay">Mean motion in revolutions per day.</param>
        public static TLE CreateTLE(DateTime utc, Angle inc, Angle raan, double e, Angle argPerigee, Angle meanAnom, double revDay)
        {
            CultureInfo ic = CultureInfo.InvariantCulture;
            // This is the day of year with a fractional day. For example, 1 January at 12:00 gives
            // 1.5.
            double day = utc.DayOfYear + utc.TimeOfDay.TotalDays;
            // The eccentricity is written as seven digits with an implied leading decimal point,
            // so 0.0012345 becomes 0012345. The clamp keeps e near 1 from rounding to eight
            // digits.
            long ecc = Math.Min(9999999, (long)Math.Round(e * 1E7));
            string line1 = string.Format(ic, "1 00000U 00000A   {0:00}{1:000.00000000}  .00000000  00000-0  00000-0 0    1", utc.Year % 100, day);
            string line2 = string.Format(ic, "2 00000 {0,8:0.0000} {1,8:0.0000} {2:0000000} {3,8:0.0000} {4,8:0.0000} {5,11:0.00000000}    0",
                Deg(inc), Deg(raan), ecc, Deg(argPerigee), Deg(meanAnom), revDay);
            // Each checksum is appended as the final character of its line.
            return new TLE(line1 + Checksum(line1), line2 + Checksum(line2));
        }

        /// <summary>
        /// C# % keeps the sign of the dividend, so negative results are shifted up by 360.
        /// </summary>
        private static double Deg360(double radians)
        {
            double d = radians * 180 / Math.PI % 360;
            return d < 0 ? d + 360 : d;
        }

        // Degrees in [0, 360) after rounding to the TLE's 4 decimals.
        private static double Deg(Angle a) => Math.Round(Deg360(a.Radians), 4) % 360;

        // Modulo-10 sum of the digits, with 1 for each minus sign.
        private static int Checksum(string line) => line.Sum(c => char.IsDigit(c) ? c - '0' : c == '-' ? 1 : 0) % 10;
    }
}
