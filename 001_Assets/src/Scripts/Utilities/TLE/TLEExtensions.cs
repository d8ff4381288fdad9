using System;
using System.Globalization;

namespace EVRAFEN.Utilities
{
    /// <summary>
    /// Checks and writes the lines of two-line element sets (TLE), with their modulo-10 checksums.
    /// </summary>
    public static class TLEExtensions
    {
        public const int LineLength = 69;

        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// Checks a two-line element set: line numbers, length, catalogue numbers, checksums and the values of
        /// the fields. The lines are given back without the white space around them.
        /// </summary>
        public static bool IsValidTLE(ref string line1, ref string line2, out string error)
        {
            line1 = line1?.Trim();
            line2 = line2?.Trim();
            error = CheckLine(line1, 1) ?? CheckLine(line2, 2);
            if (error != null)
            {
                return false;
            }

            if (line1.Substring(2, 5) != line2.Substring(2, 5))
            {
                error = "The catalogue numbers of line 1 and line 2 differ";
                return false;
            }

            error = CheckField(line1, 18, 2, "epoch year", 0, 99)
                ?? CheckField(line1, 20, 12, "epoch day", 1, 367)
                ?? CheckField(line2, 8, 8, "inclination", 0, 180)
                ?? CheckField(line2, 17, 8, "right ascension", 0, 360)
                ?? CheckField(line2, 26, 7, "eccentricity", 0, 9999999, NumberStyles.None)
                ?? CheckField(line2, 34, 8, "argument of perigee", 0, 360)
                ?? CheckField(line2, 43, 8, "mean anomaly", 0, 360)
                ?? CheckField(line2, 52, 11, "mean motion", double.Epsilon, 100);
            return error == null;
        }

        /// <summary>
        /// Line 1 of an element set of catalogue number 00000 at the given epoch, without drag terms.
        /// </summary>
        public static string CreateTLELine1(DateTime epoch)
        {
            double day = epoch.DayOfYear + epoch.TimeOfDay.TotalDays;
            string line = string.Format(Invariant, "1 00000U 00000A   {0:00}{1:000.00000000}  .00000000  00000-0  00000-0 0    1",
                epoch.Year % 100, day);
            return line + Checksum(line);
        }

        /// <summary>
        /// Line 2 of an element set from mean elements (angles in degrees, mean motion in revolutions a day).
        /// </summary>
        /// <param name="satelliteNumber">Catalogue number, padded with zeros to five characters.</param>
        /// <param name="revolutionNumber">Revolution number at epoch.</param>
        /// <param name="checksum">Checksum of the line the caller copied; the line's own checksum is computed and written instead.</param>
        public static string CreateTLELine2(string satelliteNumber, double inclination, double rightAscension, double eccentricity,
            double argPerigee, double meanAnomaly, double meanMotion, int revolutionNumber, int checksum)
        {
            long ecc = Math.Min(9999999, Math.Max(0, (long)Math.Round(eccentricity * 1E7)));
            string line = string.Format(Invariant, "2 {0,5} {1,8:0.0000} {2,8:0.0000} {3:0000000} {4,8:0.0000} {5,8:0.0000} {6,11:0.00000000}{7,5}",
                satelliteNumber.Trim().PadLeft(5, '0'), Math.Round(inclination, 4), Degrees360(rightAscension), ecc,
                Degrees360(argPerigee), Degrees360(meanAnomaly), meanMotion, Math.Abs(revolutionNumber) % 100000);
            return line + Checksum(line);
        }

        /// <summary>
        /// The modulo-10 sum of the digits of the first 68 characters, each minus sign counting 1.
        /// </summary>
        public static int Checksum(string line)
        {
            int sum = 0;
            for (int i = 0; i < Math.Min(line.Length, LineLength - 1); i++)
            {
                if (char.IsDigit(line[i]))
                {
                    sum += line[i] - '0';
                }
                else if (line[i] == '-')
                {
                    sum++;
                }
            }

            return sum % 10;
        }

        private static string CheckLine(string line, int number)
        {
            if (string.IsNullOrEmpty(line))
            {
                return $"Line {number} is empty";
            }

            if (line.Length != LineLength)
            {
                return $"Line {number} has {line.Length} characters, not {LineLength}";
            }

            if (line[0] != (char)('0' + number) || line[1] != ' ')
            {
                return $"Line {number} must start with \"{number} \"";
            }

            if (line[LineLength - 1] != (char)('0' + Checksum(line)))
            {
                return $"The checksum of line {number} is wrong (it should be {Checksum(line)})";
            }

            return null;
        }

        private static string CheckField(string line, int start, int length, string name, double min, double max,
            NumberStyles styles = NumberStyles.Float)
        {
            if (!double.TryParse(line.Substring(start, length), styles, Invariant, out double value)
                || value < min || value > max)
            {
                return $"The {name} \"{line.Substring(start, length).Trim()}\" is not valid";
            }

            return null;
        }

        // Degrees in [0, 360) after rounding to the 4 decimals of a TLE.
        private static double Degrees360(double degrees)
        {
            double d = Math.Round(degrees % 360, 4) % 360;
            return d < 0 ? d + 360 : d;
        }
    }
}
