using System;

namespace Astro.Conversions
{
    /// <summary>
    /// Time scale and Julian date extension methods.
    /// </summary>
    public static class TimeExtensions
    {
        /// <summary>
        /// Converts UTC to UT1. No UT1-UTC (DUT1) data is available, so UT1 is taken as UTC (|DUT1| &lt; 0.9 s).
        /// </summary>
        public static DateTime UTCToUT1(this DateTime utc) => utc;

        /// <summary>
        /// Converts a DateTime to a Julian date.
        /// </summary>
        public static double DateTimeToJulian(this DateTime dateTime) => dateTime.ToOADate() + 2415018.5;

        /// <summary>
        /// Converts a Julian date to a UTC DateTime.
        /// </summary>
        public static DateTime JulianToDateTime(this double jd) => DateTime.SpecifyKind(DateTime.FromOADate(jd - 2415018.5), DateTimeKind.Utc);
    }
}
