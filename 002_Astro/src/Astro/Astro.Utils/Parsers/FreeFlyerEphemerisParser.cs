/*
 * Reads a FreeFlyer ephemeris text file line by line and turns its table into one Ephemeris per
 * spacecraft. Header lines set the version, spacecraft name, start time, central body, reference
 * frame and principal plane. Whatever of these has been read when the first data line appears goes
 * into the Ephemeris objects created at that point. Each data line holds a time offset in seconds
 * followed by six numbers per spacecraft. States are buffered per spacecraft and attached only
 * after reading stops at a DATA END line or the end of the reader.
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
    /// Parses EPHem files from FreeFlyer 6.8 / 4.8 
    /// </summary>
    [Serializable]
    class FreeFlyerEphemerisParser : EphemerisParser
    {
        /// <summary>
        /// The name of the spacecraft, obtained from the Ephemeris file.
        /// </summary>
        [JsonProperty("spacecraft")]
        public string Spacecraft { get; set; }
        
        /// <summary>
        /// The principal plane, obtained from the Ephemeris File
        /// </summary>
        [JsonProperty("principal_plane")]
        public string PrincipalPlane { get; set; }

        /// <summary>
        /// Returns the name of the program that generated the ephemeris for this file.
        /// </summary>
        public override EphemerisSource EphemSource => EphemerisSource.FreeFlyer;

        // All regular expressions required to parse a *.eph file from the Freeflyer program
        protected override Regex DateTimeRegex { get; } = new Regex(@"(\w{3}).(\d{1,2}).(\d{4}).(\d{1,2}):(\d{1,2}):(\d{1,2}).?(\d{0,3}).+(\w{3})");
        /// <summary>
        /// Each match is one run of non-whitespace characters, so the match count equals the number
        /// of tokens on the line, and almost any non-blank line matches.
        /// </summary>
        protected override Regex EphemerisRegex { get; } = new Regex(@"(\S+)(?:\t)?");
        protected override Regex VersionRegex { get; } = new Regex(@"FreeFlyer.(\d+.\d+)");
        protected override Regex NameRegex { get; } = new Regex(@"Spacecraft.=.""(.+)""");
        protected override Regex StartTimeRegex { get; } = new Regex(@"StartTime.=.");
        protected override Regex StopTimeRegex { get; } = new Regex(@"StopTime.=.");
        protected override Regex CentralBodyRegex { get; } = new Regex(@"CentralBody.=.(\w+)");
        protected override Regex CoordinateReferenceFrameRegex { get; } = new Regex(@"ReferenceFrame.=.(.+)");
        protected virtual Regex PrincipalPlaneRegex { get; } = new Regex(@"PrincipalPlane.=.(.+)");
        protected virtual Regex FileCreationDateRegex { get; } = new Regex(@"FileCreationDate.=.");

        /// <inheritdoc />
        public override List<Ephemeris> Parse(TextReader reader)
        {
            // Both lists are indexed by the spacecraft's position on the data line: eVector holds
            // the Ephemeris objects and pVector their buffered states.
            var eVector = new List<Ephemeris>();
            var pVector = new List<List<StateVector>>();

            ReferenceFrame frame = ReferenceFrame.J2000;
            SolarSystem central  = SolarSystem.Earth;

            // This is the time origin if no StartTime line comes before the data.
            DateTime start = DateTime.UtcNow;
            
            // Stays -1 until the first data line fixes the spacecraft count for the rest of the
            // file.
            int totalSpacecraft = -1;
            string name = null;

            string line;
            // The dot matches any single character, so both "DATA END" and "DATA_END" stop
            // reading.
            Regex breakPoint = new Regex(@"(DATA.END)");
            while ((line = reader.ReadLine()) != null)
            {
                if (breakPoint.IsMatch(line)) { break; }

                // Pattern match on everything until we get ephemeris data
                if (VersionRegex.IsMatch(line)) Version = VersionRegex.Match(line).Groups[1].Value;
                if (NameRegex.IsMatch(line)) name = NameRegex.Match(line).Groups[1].Value.Trim('"');
                if (StartTimeRegex.IsMatch(line)) start = ParseDateTime(line);
                if (CentralBodyRegex.IsMatch(line))  central = GetCentralBodyFromString(CentralBodyRegex.Match(line).Groups[1].Value);
                if (CoordinateReferenceFrameRegex.IsMatch(line)) frame = GetReferenceFrameFromString(CoordinateReferenceFrameRegex.Match(line).Groups[1].Value);
                if (PrincipalPlaneRegex.IsMatch(line))  PrincipalPlane = PrincipalPlaneRegex.Match(line).Groups[1].Value;

                // Ignore
                if (FileCreationDateRegex.IsMatch(line)) { continue; }

                // Everything after could be ephemeris data
                if (!EphemerisRegex.IsMatch(line)) { continue; }

                // Cache the match collection
                var ms = EphemerisRegex.Matches(line);
                // A data line is one time token plus six tokens per spacecraft. A 13-token line
                // passes as two spacecraft, because (13 - 1) % 6 == 0, while an 8-token line is
                // skipped.
                if ((ms.Count - 1) % 6 != 0) { continue; }

                // If we haven't identified total number of satellites, and yet we have valid ephemeris,
                // then this is the first line. Add in all the components of the Ephemeris List
                if (totalSpacecraft < 0 && (ms.Count - 1) % 6 == 0 && ms.Count - 1 > 0
                    && double.TryParse(TrimTrailingComma(ms[0].Value), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _))
                {
                    // The first line that passes the count check and starts with a number fixes
                    // the count. The frame and central body read so far go into every new
                    // Ephemeris, and the single name, if any, is given to all of them.
                    totalSpacecraft = (ms.Count - 1) / 6;
                    for (int i = 0; i < totalSpacecraft; i++)
                    {
                        eVector.Add(new Ephemeris(frame, central, EphemSource));
                        pVector.Add(new List<StateVector>());
                        if (name != null) eVector[i].Name = name;
                    }
                }

                // From now onwards, stream the data 
                if (totalSpacecraft <= 0) { continue; }
                
                // Get Timestamp for this line
                if (!double.TryParse(TrimTrailingComma(ms[0].Value), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double lineTime)) { continue; }

                // The first token is seconds after the start time. With a start of Jan 1 2020
                // 00:00:00 and a token of "90.5,", the comma is trimmed and the state is stamped
                // 00:01:30.5.
                DateTime dT = start.Add(TimeSpan.FromSeconds(lineTime));
                for (int i = 0; i < totalSpacecraft; i++)
                {
                    // Spacecraft i takes tokens 1 + 6i through 6 + 6i, so the second spacecraft
                    // reads tokens 7 to 12.
                    pVector[i].Add((new StateVector(
                        double.Parse(TrimTrailingComma(ms[1 + i * 6].Value), CultureInfo.InvariantCulture),
                        double.Parse(TrimTrailingComma(ms[2 + i * 6].Value), CultureInfo.InvariantCulture),
                        double.Parse(TrimTrailingComma(ms[3 + i * 6].Value), CultureInfo.InvariantCulture),
                        double.Parse(TrimTrailingComma(ms[4 + i * 6].Value), CultureInfo.InvariantCulture),
                        double.Parse(TrimTrailingComma(ms[5 + i * 6].Value), CultureInfo.InvariantCulture),
                        double.Parse(TrimTrailingComma(ms[6 + i * 6].Value), CultureInfo.InvariantCulture),
                        dT,
                        frame)));
                }
            }

            // Only spacecraft that received at least one state get their buffer added. If no data
            // line was found, the returned list is empty.
            for (int i = 0; i < pVector.Count; i++)
            {
                if (pVector[i].Count > 0)
                {
                    eVector[i].Add(pVector[i].ToArray());
                }
            }
            return eVector;
        }

        /// <inheritdoc />
        protected override ReferenceFrame GetReferenceFrameFromString(string frame)
        {
            // Every string maps to J2000, so the header value never changes the frame.
            switch (frame)
            {
                case "Mean of J2000":
                    return ReferenceFrame.J2000;
                default:
                    return ReferenceFrame.J2000;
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
            // The groups are the month abbreviation, day, year, hour, minute, second, up to three
            // fraction digits, and the last three word characters of the line. "StartTime = Jan 05
            // 2020 12:30:45.250 UTC" gives 5 Jan 2020 12:30:45.250 UTC, and an unknown month
            // becomes January through GetMonthFromString.
            var ms = DateTimeRegex.Match(line).Groups;

            var year = int.Parse(ms[3].Value);
            var month = GetMonthFromString(ms[1].Value);
            var day = int.Parse(ms[2].Value);
            var hour = int.Parse(ms[4].Value);
            var minute = int.Parse(ms[5].Value);
            var second = int.Parse(ms[6].Value);
            // The fraction digits are read as a whole number of milliseconds; with no fraction the
            // value is 0.
            var ms1 = ms[7].Length == 0 ? 0 : int.Parse(ms[7]?.Value);
            // Only the exact token UTC gives a UTC time; anything else leaves the kind
            // unspecified.
            var kind = ms[8].Value == "UTC" ? DateTimeKind.Utc : DateTimeKind.Unspecified;

            return new DateTime(year, month, day, hour, minute, second, ms1, kind);
        }

        /// A utility function that ignores comma separation on the Ephemeris
        internal static string TrimTrailingComma(string s) => s.EndsWith(",") ? s.Remove(s.Length - 1) : s;
    }
}
