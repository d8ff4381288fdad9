using System;
using MathNet.Spatial.Units;

namespace Astro.Conversions
{
    /// <summary>
    /// Converts a UTC epoch to the time scales used by the ephemeris and frame models.
    /// </summary>
    public class TimeConverter
    {
        /// <summary>
        /// Creates a converter for a UTC epoch.
        /// </summary>
        /// <param name="utc">Epoch in UTC.</param>
        public TimeConverter(DateTime utc)
        {
            _utc = utc;
        }

        private readonly DateTime _utc;

        /// <summary>
        /// Julian date of the epoch in UT1.
        /// </summary>
        public double JulianUT1 => _utc.UTCToUT1().DateTimeToJulian();

        /// <summary>
        /// Julian centuries since J2000.0 (JD 2451545.0) in the time scale of the given Julian date.
        /// </summary>
        public static double JulianToCenturiesTxxx(double jd) => (jd - 2451545.0) / 36525.0;

        /// <summary>
        /// Greenwich mean sidereal time (IAU-82) in [0, 360) degrees; UT1 is taken as UTC.
        /// </summary>
        /// <param name="jdUtc">Julian date in UTC.</param>
        public static Angle GetGMST(double jdUtc)
        {
            double t = JulianToCenturiesTxxx(jdUtc);
            double seconds = 67310.54841 + (876600.0 * 3600.0 + 8640184.812866) * t + 0.093104 * t * t - 6.2E-6 * t * t * t;
            double degrees = (seconds / 240.0) % 360.0;
            return Angle.FromDegrees(degrees < 0 ? degrees + 360.0 : degrees);
        }
    }
}
