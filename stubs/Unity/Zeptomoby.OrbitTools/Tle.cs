// Stand-in for Zeptomoby.OrbitTools' Tle: a named two-line element set and the fields the scripts read from it.
using System;
using System.Globalization;

namespace Zeptomoby.OrbitTools
{
    public class Tle
    {
        public enum Line
        {
            Zero,
            One,
            Two
        }

        public enum Field
        {
            MeanAnomaly,
            MeanMotion
        }

        public enum Unit
        {
            Radians,
            Degrees,
            Native
        }

        public string Name { get; private set; }

        public string Line1 { get; private set; }

        public string Line2 { get; private set; }

        public Tle(string name, string line1, string line2)
        {
            TleUpdate(name, line1, line2);
        }

        /// <summary>Replaces the element set (the orbit that holds this Tle reads it again on UpdateOrbit).</summary>
        public void TleUpdate(string name, string line1, string line2)
        {
            Name = name;
            Line1 = line1;
            Line2 = line2;
        }

        /// <summary>The epoch written in columns 19-32 of line 1 (two-digit year, day of year with fraction).</summary>
        public Julian EpochJulian
        {
            get
            {
                int year = int.Parse(Line1.Substring(18, 2), CultureInfo.InvariantCulture);
                double day = double.Parse(Line1.Substring(20, 12), CultureInfo.InvariantCulture);
                var start = new DateTime(year < 57 ? 2000 + year : 1900 + year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return new Julian(start.AddDays(day - 1));
            }
        }

        /// <summary>A field of line 2: the mean anomaly (degrees, or radians) or the mean motion (revolutions a day).</summary>
        public double GetField(Field field, Unit unit = Unit.Native)
        {
            double value = field == Field.MeanAnomaly
                ? double.Parse(Line2.Substring(43, 8), CultureInfo.InvariantCulture)
                : double.Parse(Line2.Substring(52, 11), CultureInfo.InvariantCulture);
            return field == Field.MeanAnomaly && unit == Unit.Radians ? value * Math.PI / 180.0 : value;
        }

        /// <summary>Whether a line has the form of the given TLE line: a name of 1-24 characters, or a 69-character numbered line.</summary>
        public static bool IsValidFormat(string str, Line line)
        {
            if (line == Line.Zero)
            {
                return !string.IsNullOrWhiteSpace(str) && str.Trim().Length <= 24;
            }
            return str != null && str.TrimEnd().Length == 69 && str.StartsWith(line == Line.One ? "1 " : "2 ");
        }
    }
}
