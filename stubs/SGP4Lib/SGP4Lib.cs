// Stand-in for the SGP4 library (SGP4Lib, ElsetRec) that Astro calls: it reads a TLE's fields and moves the orbit
// by two-body motion from the mean elements. It is not SGP4: no drag, no J2, no deep-space terms.
using System;
using System.Globalization;

namespace Astro.Utils.Norad
{
    /// <summary>
    /// The element set read from a two-line element, with the gravity model chosen for it.
    /// </summary>
    public class ElsetRec
    {
        public string SatNum;
        public DateTime EpochUtc;
        /// <summary>Mean motion in rad/min.</summary>
        public double No;
        public double Ecco, Inclo, Nodeo, Argpo, Mo, Bstar;
        /// <summary>Gravitational parameter in km^3/s^2 and equatorial radius in km.</summary>
        public double Mu, RadiusEarthKm;
    }

    public class SGP4Lib
    {
        /// <summary>
        /// Reads a two-line element into <paramref name="satrec"/>; throws when a field can't be read or is out of range.
        /// </summary>
        public void TwoLine2RV(string line1, string line2, char typerun, char typeinput, Enum whichconst,
            out double startmfe, out double stopmfe, out double deltamin, out ElsetRec satrec)
        {
            startmfe = stopmfe = deltamin = 0;
            if (line1 == null || line2 == null || line1.Length < 64 || line2.Length < 63)
                throw new FormatException("TLE lines are too short.");
            if (!line1.StartsWith("1 ") || !line2.StartsWith("2 "))
                throw new FormatException("TLE lines must start with 1 and 2.");
            if (line1.Substring(2, 5) != line2.Substring(2, 5))
                throw new FormatException("TLE lines name different satellites.");

            int year = (int)Field(line1, 18, 2);
            double dayOfYear = Field(line1, 20, 12);
            satrec = new ElsetRec
            {
                SatNum = line1.Substring(2, 5).Trim(),
                EpochUtc = new DateTime(year < 57 ? 2000 + year : 1900 + year, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddDays(dayOfYear - 1),
                Bstar = Exponent(line1.Substring(53, 8)),
                Inclo = Field(line2, 8, 8) * Math.PI / 180,
                Nodeo = Field(line2, 17, 8) * Math.PI / 180,
                Ecco = Field(line2, 26, 7) * 1e-7,
                Argpo = Field(line2, 34, 8) * Math.PI / 180,
                Mo = Field(line2, 43, 8) * Math.PI / 180,
                No = Field(line2, 52, 11) * 2 * Math.PI / 1440.0,
            };
            (satrec.Mu, satrec.RadiusEarthKm) = whichconst.ToString() switch
            {
                "WGS72Old" => (398600.79964, 6378.135),
                "WGS72" => (398600.8, 6378.135),
                _ => (398600.5, 6378.137),
            };
            if (satrec.No <= 0 || satrec.Ecco >= 1 || satrec.Inclo < 0 || satrec.Inclo > Math.PI)
                throw new FormatException("TLE elements are out of range.");
        }

        /// <summary>
        /// Position (km) and velocity (km/s) in TEME, <paramref name="tsince"/> minutes after the element set's epoch.
        /// </summary>
        public (double[] r, double[] v) SGP4(ref ElsetRec satrec, double tsince)
        {
            if (satrec == null || satrec.No <= 0 || satrec.Ecco < 0 || satrec.Ecco >= 1)
                throw new InvalidOperationException("Element set is not valid for propagation.");

            double n = satrec.No / 60.0, e = satrec.Ecco;
            double a = Math.Pow(satrec.Mu / (n * n), 1.0 / 3.0);
            double m = satrec.Mo + satrec.No * tsince;
            double ea = m;
            for (int k = 0; k < 50; k++)
            {
                double step = (ea - e * Math.Sin(ea) - m) / (1 - e * Math.Cos(ea));
                ea -= step;
                if (Math.Abs(step) < 1e-12) break;
            }
            double r = a * (1 - e * Math.Cos(ea));
            double nu = 2 * Math.Atan2(Math.Sqrt(1 + e) * Math.Sin(ea / 2), Math.Sqrt(1 - e) * Math.Cos(ea / 2));
            double p = a * (1 - e * e), vScale = Math.Sqrt(satrec.Mu / p);
            double[] pqr = { r * Math.Cos(nu), r * Math.Sin(nu) };
            double[] pqv = { -vScale * Math.Sin(nu), vScale * (e + Math.Cos(nu)) };
            if (r < satrec.RadiusEarthKm * 0.5)
                throw new InvalidOperationException("Orbit passes through the Earth.");
            return (Rotate(satrec, pqr), Rotate(satrec, pqv));
        }

        private static double[] Rotate(ElsetRec s, double[] pq)
        {
            double cO = Math.Cos(s.Nodeo), sO = Math.Sin(s.Nodeo), cw = Math.Cos(s.Argpo), sw = Math.Sin(s.Argpo);
            double ci = Math.Cos(s.Inclo), si = Math.Sin(s.Inclo);
            return new[]
            {
                (cO * cw - sO * sw * ci) * pq[0] + (-cO * sw - sO * cw * ci) * pq[1],
                (sO * cw + cO * sw * ci) * pq[0] + (-sO * sw + cO * cw * ci) * pq[1],
                sw * si * pq[0] + cw * si * pq[1],
            };
        }

        private static double Field(string line, int start, int length) =>
            double.Parse(line.Substring(start, length).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);

        // Reads the assumed-decimal form " 12345-3" = 0.12345e-3.
        private static double Exponent(string field)
        {
            field = field.Trim();
            if (field.Length < 2) return 0;
            int split = field.LastIndexOfAny(new[] { '-', '+' });
            if (split <= 0) return double.Parse("0." + field.TrimStart('+', '-'), CultureInfo.InvariantCulture);
            double mantissa = double.Parse("0." + field.Substring(0, split).TrimStart('+', '-'), CultureInfo.InvariantCulture);
            return (field[0] == '-' ? -mantissa : mantissa) * Math.Pow(10, int.Parse(field.Substring(split), CultureInfo.InvariantCulture));
        }
    }
}
