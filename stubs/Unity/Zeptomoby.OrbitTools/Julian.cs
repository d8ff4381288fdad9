// Stand-in for Zeptomoby.OrbitTools' Julian: a UTC instant as a Julian date.
using System;

namespace Zeptomoby.OrbitTools
{
    public class Julian
    {
        static readonly DateTime J2000 = new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>The Julian date (days).</summary>
        public double Date { get; }

        public Julian(DateTime utc)
        {
            Date = 2451545.0 + (utc - J2000).TotalDays;
        }

        public DateTime ToTime() => J2000.AddDays(Date - 2451545.0);
    }
}
