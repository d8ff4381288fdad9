/*
 * Reads an orbit ephemeris message line by line and returns one Ephemeris per metadata block, each
 * filled with the state vectors that follow that block. Metadata lines update the current object
 * name, central body and reference frame. Each META_STOP line then creates a new Ephemeris from
 * those values. Data lines become StateVectors that are buffered and flushed into the current
 * Ephemeris when the next META_START arrives or the input ends. Covariance sections and comment
 * lines are skipped. ParseDateTime turns each line's epoch into a UTC DateTime with millisecond
 * precision.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Astro.DataTypes;
using Astro.Utils.Enums;

namespace Astro.Utils.Parsers {
    [Serializable]
    internal class CCSDSEphemerisParser : EphemerisParser {
        public override EphemerisSource EphemSource => EphemerisSource.CCSDS;

        /// <summary>
        /// Group 1–6 are year, month, day, hour, minute and second; group 7 is the optional
        /// fraction of up to six digits, and it is empty when the epoch has no fractional part.
        /// </summary>
        protected override Regex DateTimeRegex { get; } = new Regex(@"(\d{4})-(\d{2})-(\d{2})T(\d{2}):(\d{2}):(\d{2})(?:\.(\d{0,6}))?");
        /// <summary>
        /// Matches an epoch followed by six whitespace-separated tokens. No token may start with a
        /// letter other than e/E, so keyword lines with text values do not match. Groups 1–6 hold
        /// the six values in column order. Extra trailing columns still match because the pattern
        /// is not anchored.
        /// </summary>
        protected override Regex EphemerisRegex { get; } = new Regex(@"\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}(?:\.\d{0,6})?\s+([^a-df-zA-DF-Z]\S+)\s+([^a-df-zA-DF-Z]\S+)\s+([^a-df-zA-DF-Z]\S+)\s+([^a-df-zA-DF-Z]\S+)\s+([^a-df-zA-DF-Z]\S+)\s+([^a-df-zA-DF-Z]\S+)");
        protected override Regex VersionRegex { get; } = new Regex(@"CCSDS_OEM_VERS\s=\s(.+)");
        protected override Regex NameRegex { get; } = new Regex(@"OBJECT_NAME\s+=\s(\S+)");
        protected override Regex StartTimeRegex { get; } = new Regex(@"START_TIME\s+=\s(\d{4})-(\d{2})-(\d{2})T(\d{2}):(\d{2}):(\S{6})");
        protected override Regex StopTimeRegex { get; } = new Regex(@"STOP_TIME\s+=\s(\d{4})-(\d{2})-(\d{2})T(\d{2}):(\d{2}):(\S{6})");
        protected override Regex CentralBodyRegex { get; } = new Regex(@"CENTER_NAME\s+=\s(\S+)");
        protected override Regex CoordinateReferenceFrameRegex { get; } = new Regex(@"REF_FRAME\s+=\s(\S+)");


        public override List<Ephemeris> Parse(TextReader reader) {
            var ephems = new List<Ephemeris>();
            var vectors = new List<StateVector>();
            // Defaults used until REF_FRAME or CENTER_NAME lines are seen. They are not reset
            // between blocks, so a later block that omits them inherits the previous block's
            // values.
            var cref = ReferenceFrame.J2000;
            var center = SolarSystem.Earth;
            // Index of the Ephemeris that receives the next flush of buffered vectors; it advances
            // only in the META_START flush below.
            var i = 0;
            string name = null;
            // The dot matches any character, so both META_START and META START match.
            var metaStart = new Regex("(META.START)");
            var metaStop = new Regex("(META.STOP)");
            var covarianceStart = new Regex("(COVARIANCE.START)");
            var covarianceStop = new Regex("(COVARIANCE.STOP)");
            var inCovariance = false;

            while (reader.ReadLine() is { } line) {
                // Everything from COVARIANCE_START through COVARIANCE_STOP is skipped, so
                // covariance rows are never read as metadata or as state vectors.
                if (covarianceStart.IsMatch(line)) {
                    inCovariance = true;
                    continue;
                }

                if (inCovariance) {
                    if (covarianceStop.IsMatch(line))
                        inCovariance = false;
                    continue;
                }

                // Any line containing COMMENT anywhere is dropped, even if it also holds data.
                if (line.Contains("COMMENT"))
                    continue;

                // A new metadata block closes the previous segment: its buffered vectors are
                // attached to ephems[i], the buffer is replaced and the name is cleared so it does
                // not carry over to the next object.
                if (metaStart.IsMatch(line) && vectors.Count > 0 && ephems.Count > 0) {
                    ephems[i].Add(vectors.ToArray());
                    vectors = new List<StateVector>();
                    ++i;
                    name = null;
                }

                // By this point the block's earlier lines have already set cref, center and name,
                // so the new Ephemeris receives this block's values.
                if (metaStop.IsMatch(line)) {
                    ephems.Add(new Ephemeris(cref, center, EphemSource));
                    vectors = new List<StateVector>();

                    if (name is not null)
                        ephems[i]!.Name = name;
                }

                if (NameRegex.IsMatch(line))
                    name = NameRegex.Match(line).Groups[1].Value;

                if (CentralBodyRegex.IsMatch(line))
                    center = GetCentralBodyFromString(CentralBodyRegex.Match(line).Groups[1].Value);

                if (CoordinateReferenceFrameRegex.IsMatch(line))
                    cref = GetReferenceFrameFromString(CoordinateReferenceFrameRegex.Match(line).Groups[1].Value);

                if (!EphemerisRegex.IsMatch(line))
                    continue;

                var parts = EphemerisRegex.Match(line).Groups;

                if (parts.Count != 7)
                    continue;

                // InvariantCulture keeps '.' as the decimal separator on any machine locale. The
                // epoch is re-read from the same line by ParseDateTime, and each vector is tagged
                // with the frame currently in effect.
                vectors.Add(new StateVector(double.Parse(parts[1]?.Value, CultureInfo.InvariantCulture), double.Parse(parts[2]?.Value, CultureInfo.InvariantCulture), double.Parse(parts[3]?.Value, CultureInfo.InvariantCulture), double.Parse(parts[4]?.Value, CultureInfo.InvariantCulture), double.Parse(parts[5]?.Value, CultureInfo.InvariantCulture),
                    double.Parse(parts[6]?.Value, CultureInfo.InvariantCulture), ParseDateTime(line), cref));
            }

            // Flushes the last segment, because no META_START follows it.
            if (vectors.Count > 0)
                ephems[i].Add(vectors.ToArray());

            return ephems;
        }

        protected override SolarSystem GetCentralBodyFromString(string body) {
            // Matching is exact and case-sensitive; any other string, including differently cased
            // names, yields Earth.
            switch (body) {
            case "Earth":
                return SolarSystem.Earth;
            case "Moon":
                return SolarSystem.Moon;
            case "Sun":
                return SolarSystem.Sun;
            default:
                return SolarSystem.Earth;
            }
        }

        protected override ReferenceFrame GetReferenceFrameFromString(string frame) {
            // ICRF and GCRF both map to GCRF, and EME2000 maps to J2000; unrecognized names fall
            // back to J2000.
            switch (frame) {
            case "EME2000":
                return ReferenceFrame.J2000;
            case "ICRF":
                return ReferenceFrame.GCRF;
            case "ITRF":
                return ReferenceFrame.ITRF;
            case "TEME":
                return ReferenceFrame.TEME;
            case "GCRF":
                return ReferenceFrame.GCRF;
            default:
                return ReferenceFrame.J2000;
            }
        }

        protected override DateTime ParseDateTime(string line) {
            var datetime = DateTimeRegex.Match(line).Groups;
            var year = int.Parse(datetime[1].Value);
            var month = int.Parse(datetime[2].Value);
            var day = int.Parse(datetime[3].Value);
            var hour = int.Parse(datetime[4].Value);
            var minute = int.Parse(datetime[5].Value);
            var second = int.Parse(datetime[6].Value);
            // Pads or truncates the fraction to exactly three digits. For example, ".5" becomes
            // "500" (500 ms), ".123456" becomes "123", and a missing fraction becomes "000".
            var millisecond = int.Parse(datetime[7].Value.PadRight(3, '0').Substring(0, 3));
            var kind = DateTimeKind.Utc;

            return new DateTime(year, month, day, hour, minute, second, millisecond, kind);
        }
    }
}
