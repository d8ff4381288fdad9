using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Astro.Utils.Enums
{
    /// <summary>
    /// Data origin type.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DataOrigin
    {
        /// <summary> State vector. </summary>
        StateVector = 0,

        /// <summary> Orbital element set. </summary>
        Elset,

        /// <summary> Two line element set. </summary>
        TLE,

        /// <summary> Ephemeris. </summary>
        Ephemeris,

        /// <summary> Latitude longitude altitude position data. </summary>
        LLA,

        /// <summary> Propogator. </summary>
        Propagator,

        /// <summary> Unknown. </summary>
        Unknown,
    }
}
