using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Astro.Utils.Enums
{
    /// <summary>
    /// Polarization type.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PolarizationType
    {
        /// <summary> Right hand circular. </summary>
        RightHandCircular = 0,

        /// <summary> Left hand circular. </summary>
        LeftHandCircular,

        /// <summary> Horizontal. </summary>
        Horizontal,

        /// <summary> Vertical. </summary>
        Vertical,

        /// <summary> Unpolarized. </summary>
        Unpolarized
    }
}
