using Astro.Utils.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Astro.DataTypes;
using Newtonsoft.Json;

namespace Astro.Utils.Parsers
{
    /// An abstract base class that contains almost all the information required to build an
    /// <see cref="Ephemeris"/> from a text file. The regular expressions for parsing data
    /// depend on the file type, so derived classes supply them.
    [Serializable]
    public abstract class EphemerisParser
    {
        /// <summary>
        /// Public setter for the version of the software that was used to generate the
        /// ephemeris.
        /// </summary>
        [JsonProperty("software_version")]
        public string Version { get; set; }

        /// <summary>
        /// Pubilc getter for the source of the ephemeris data. This is overridden in derived classes
        /// to return the specific type.
        /// </summary>
        [JsonProperty("source")]
        public abstract EphemerisSource EphemSource { get; }

        // All the regular expressions that our derived classes will use
        protected abstract Regex DateTimeRegex { get; }
        protected abstract Regex EphemerisRegex { get; }
        
        protected virtual Regex VersionRegex { get; }
        protected virtual Regex NameRegex { get; }
        protected virtual Regex StartTimeRegex { get; }
        protected virtual Regex StopTimeRegex { get; }
        protected virtual Regex CentralBodyRegex { get; }
        protected virtual Regex CoordinateReferenceFrameRegex { get; }

        /// <summary>
        /// The model function for parsing Ephemeris data. The specifics of any particular parser
        /// are left to derived classes to impelement.
        /// </summary>
        /// <param name="contents">A TextReader, that is currently pointing to a valid ephemeris
        /// </param>
        public abstract List<Ephemeris> Parse(TextReader contents);
        protected abstract ReferenceFrame GetReferenceFrameFromString(string frame);
        protected abstract SolarSystem GetCentralBodyFromString(string body);
        protected abstract DateTime ParseDateTime(string line);

        /// <summary>
        /// A utility function that gets the month enumeration #, from the 3 character month
        /// abbreviation.
        /// </summary>
        /// <param name="val">A 3 charcter abbreviation (case sensitive)</param>
        /// <returns>A numerical month</returns>
        protected static int GetMonthFromString(string val)
        {
            switch (val)
            {
                case "Jan":
                    return 1;
                case "Feb":
                    return 2;
                case "Mar":
                    return 3;
                case "Apr":
                    return 4;
                case "May":
                    return 5;
                case "Jun":
                    return 6;
                case "Jul":
                    return 7;
                case "Aug":
                    return 8;
                case "Sep":
                    return 9;
                case "Oct":
                    return 10;
                case "Nov":
                    return 11;
                case "Dec":
                    return 12;
                default:
                    return 1;
            }
        }
    }

    public class EphemParserException : Exception
    {
        public EphemParserException(string message) : base(message)
        {
        }
    }
}
