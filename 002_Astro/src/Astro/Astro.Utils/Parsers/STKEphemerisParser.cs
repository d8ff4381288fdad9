/*
 * Reads an STK ephemeris text file and returns one Ephemeris per BEGIN Ephemeris … END Ephemeris
 * block. Header keywords set the version, scenario epoch, interpolation settings, central body and
 * coordinate system as they are met. Each data line of seven decimal numbers becomes a
 * StateVector. Its time is the scenario epoch plus the first number in seconds, and its other six
 * values are divided by 1000. States collect in one buffer that a BEGIN line resets and an END
 * line hands to the current Ephemeris before the index moves on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Astro.DataTypes;
using Astro.Utils.Enums;
using Newtonsoft.Json;

namespace Astro.Utils.Parsers
{
    /// <summary>
    /// A concrete implementation of the <see cref="EphemerisParser"/> class, that creates an
    /// <see cref="Ephemeris"/> from a * .e file produced by the <em>STK</em>
    /// application.
    /// </summary>
    [Serializable]
    class STKEphemerisParser : EphemerisParser
    {
        /// <summary>
        /// The interpolation method used by STK, as provided by the parser.
        /// </summary>
        [JsonProperty("interpolation_method")]
        public string InterpolationMethod { get; set; }

        /// <summary>
        /// The interpolation step size, as provided by the STK ephemeris file.
        /// </summary>
        [JsonProperty("interpolation_sample_m1")]
        public int InterpolationSamplesM1 { get; set; }
        
        /// <summary>
        /// The origin of the Ephemeris Data handled by this parser.
        /// </summary>
        public override EphemerisSource EphemSource => EphemerisSource.STK;

        /// <inheritdoc />
        public override List<Ephemeris> Parse(TextReader reader)
        {
            var eVector = new List<Ephemeris>();
            var pVector = new List<StateVector>();

            ReferenceFrame frame = ReferenceFrame.GCRF;
            SolarSystem central  = SolarSystem.Earth;

            // This is the time origin for data lines if no ScenarioEpoch line has been read.
            DateTime dtZeroSecond = DateTime.UtcNow;

            // Index of the block being filled; it advances only when an END line flushes a
            // non-empty buffer.
            int totalSpacecraft = 0;
            
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // From * END Ephemeris * we need to append the vector to the Ephemeris 
                if (line.Contains("END Ephemeris") && pVector.Count > 0)
                {
                    // With blocks in order, BEGIN adds Ephemeris n and this END moves the index to
                    // n + 1, ready for the next BEGIN.
                    eVector[totalSpacecraft].Add(pVector.ToArray());
                    totalSpacecraft++;
                }
                
                if (line.Contains("BEGIN Ephemeris"))
                {
                    // The new Ephemeris gets the frame and central body read before this line.
                    eVector.Add(new Ephemeris(frame, central, EphemSource));
                    pVector  = new List<StateVector>();
                }

                // Pattern match on everything until we get ephemeris data
                if (VersionRegex.IsMatch(line)) Version = VersionRegex.Match(line).Groups[1].Value;
                if (ScenarioEpochRegex.IsMatch(line)) dtZeroSecond = ParseDateTime(line);
                if (InterpolationMethodRegex.IsMatch(line)) InterpolationMethod = InterpolationMethodRegex.Match(line).Groups[1].Value;
                if (InterpolationSamplesM1Regex.IsMatch(line)) InterpolationSamplesM1 = int.Parse(InterpolationSamplesM1Regex.Match(line).Groups[1].Value);
                if (CentralBodyRegex.IsMatch(line))  central = GetCentralBodyFromString(CentralBodyRegex.Match(line).Groups[1].Value);
                if (CoordinateReferenceFrameRegex.IsMatch(line)) frame = GetReferenceFrameFromString(CoordinateReferenceFrameRegex.Match(line).Groups[1].Value);
                
                //Everything after could be ephemeris data
                if (!EphemerisRegex.IsMatch(line)) { continue; }
                
                var ms = EphemerisRegex.Match(line).Groups;
                // A CoordinateSystem line read after BEGIN would not otherwise reach this
                // Ephemeris, so its frame is reset to the latest value on every data line.
                eVector[totalSpacecraft].Frame = frame;
                // With an epoch of 1 Jan 2020 00:00:00.000 and a first field of "3.600000e+03",
                // the state is stamped 01:00:00. The remaining fields are divided by 1000, so
                // 6678137.0 becomes 6678.137.
                pVector.Add(new StateVector(
                        double.Parse(ms[2].Value, CultureInfo.InvariantCulture) / 1000.0,
                        double.Parse(ms[3].Value, CultureInfo.InvariantCulture) / 1000.0,
                        double.Parse(ms[4].Value, CultureInfo.InvariantCulture) / 1000.0,
                        double.Parse(ms[5].Value, CultureInfo.InvariantCulture) / 1000.0, 
                        double.Parse(ms[6].Value, CultureInfo.InvariantCulture) / 1000.0,
                        double.Parse(ms[7].Value, CultureInfo.InvariantCulture) / 1000.0,
                        dtZeroSecond.Add(TimeSpan.FromSeconds(double.Parse(ms[1].Value, CultureInfo.InvariantCulture))),
                        frame));
            }
            // A block with no END line keeps its Ephemeris in the result but gets no states.
            return eVector;
        }
        
        // Regex to compute epoch -- when all the seconds will be computed from.
        protected virtual Regex ScenarioEpochRegex { get; } = new Regex(@"[\t\s]+ScenarioEpoch");
        
        // To get interpolation method
        protected virtual Regex InterpolationMethodRegex { get; } = new Regex(@"[\t\s]+InterpolationMethod[\t\s]+(\w+)");
        /// <summary>
        /// Captures digits only, so the int.Parse in Parse receives a plain integer.
        /// </summary>
        protected virtual Regex InterpolationSamplesM1Regex { get; } = new Regex(@"[\t\s]+InterpolationSamplesM1[\t\s]+(\d+)");

        // Variations of Regular Expressions for STK files
        protected override Regex DateTimeRegex { get; } = new Regex(@"(\d+).(\w{3}).(\d{4}).(\d{2}):(\d{2}):(\d{2}).(\d{3})");
        /// <summary>
        /// Needs seven whitespace-separated tokens that each contain a dot. Header lines of plain
        /// words or integers do not match, while exponent forms such as 1.0e+03 do.
        /// </summary>
        protected override Regex EphemerisRegex { get; } = new Regex(@"(\S+\.\S+)\s+(\S+\.\S+)\s+(\S+\.\S+)\s+(\S+\.\S+)\s+(\S+\.\S+)\s+(\S+\.\S+)\s+(\S+\.\S+)");
        protected override Regex VersionRegex { get; } = new Regex(@"#.WrittenBy[\t\s]+STK_v(\d+.\d+.\d+)");
        protected override Regex StartTimeRegex { get; } = new Regex(@"#.Time.of.first.point:");
        protected override Regex CentralBodyRegex { get; } = new Regex(@"[\t\s]+CentralBody[\t\s]+(\w+)");
        protected override Regex CoordinateReferenceFrameRegex { get; } = new Regex(@"[\t\s]+CoordinateSystem[\t\s]+(\w+)");

        /// <inheritdoc />
        protected override ReferenceFrame GetReferenceFrameFromString(string frame)
        {
            // ICRF maps to GCRF and J2000 to J2000; Fixed and every unrecognised name map to ITRF.
            switch (frame)
            {
                case "ICRF":
                    return ReferenceFrame.GCRF;
                case "J2000":
                    return ReferenceFrame.J2000;
                case "Fixed":
                    return ReferenceFrame.ITRF;
                default:
                    return ReferenceFrame.ITRF;
            }
        }

        /// <inheritdoc />
        protected override SolarSystem GetCentralBodyFromString(string body)
        {
            switch (body)
            {
                case "Earth":
                    return SolarSystem.Earth;
                default:
                    return SolarSystem.Earth;
            }
        }

        /// <inheritdoc />
        protected override DateTime ParseDateTime(string line)
        {
            // The groups are day, month abbreviation, year, two-digit hour, minute and second, and
            // exactly three millisecond digits. "1 Jan 2020 12:00:00.000" gives 1 Jan 2020 12:00
            // UTC. The first date in the line is used, and the result is always marked UTC.
            var ms = DateTimeRegex.Match(line).Groups;
            
            var year = int.Parse(ms[3].Value);
            var month = GetMonthFromString(ms[2].Value);
            var day   = int.Parse(ms[1].Value);
            var hour  = int.Parse(ms[4].Value);
            var minute = int.Parse(ms[5].Value);
            var second = int.Parse(ms[6].Value);
            var ms1    = int.Parse(ms[7].Value);
            var kind   = DateTimeKind.Utc;

            return new DateTime(year, month, day, hour, minute, second, ms1, kind);
        }
    }
}
