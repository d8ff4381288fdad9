using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Astro.Utils.Enums
{
    /// <summary>
    /// Data reference frame.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ReferenceFrame
    {
        /// <summary> J2000 reference frame. </summary>
        J2000 = 0,

        /// <summary> True equator mean equinox reference frame. </summary>
        TEME,

        /// <summary> Geocentric equatorial frame. </summary>
        GCRF,

        /// <summary> International terrestrial reference frame. </summary>
        ITRF
    }
}
