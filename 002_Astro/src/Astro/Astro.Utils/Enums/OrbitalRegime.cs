using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Astro.Utils.Enums
{
    /// <summary>
    /// Orbital regime.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum OrbitalRegime
    {
        ///<summary>Unknown Orbital Regime</summary>
        Unknown = 0,

        /// <summary>Geostationary. </summary>
        GEO,

        /// <summary>Geosynchronous. </summary>
        GSO,

        /// <summary>Medium earth orbit. </summary>
        MEO,

        /// <summary>Low earth orbit. </summary>
        LEO,

        /// <summary>Sun synchronous. </summary>
        SunSync,

        /// <summary>High earth orbit. </summary>
        HEO,

        /// <summary>Graveyard orbit.</summary>
        Graveyard,

        /// <summary>Molniya. </summary>
        Molniya,

        /// <summary>Tundra. </summary>
        Tundra,

        /// <summary>Polar. </summary>
        Polar,

        /// <summary>Beyond Earth cis-lunar space. </summary>
        DeepSpace,

        /// <summary>Circular. </summary>
        Circular,

        /// <summary>Elliptical. </summary>
        Elliptical,

        /// <summary>Parabolic. </summary>
        Parabolic,

        /// <summary>Hyperbolic. </summary>
        Hyperbolic,

        /// <summary>Prograde. </summary>
        Prograde,

        /// <summary>Retrograde. </summary>
        Retrograde,

        /// <summary>Decayed. </summary>
        Decayed,

        /// <summary>Equatorial. </summary>
        Equatorial,

        /// <summary>Geostationary transfer orbit.</summary>
        GTO,

        /// <summary>Geo drifter.</summary>
        GeoDrifter
    }
}
