using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Astro.Utils.Enums
{
    /// <summary>
    /// Conic section.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ConicSectionType
    {
        /// <summary> Circular. </summary>
        Circular,

        /// <summary> Elliptical. </summary>
        Elliptical,

        /// <summary> Parabolic. </summary>
        Parabolic,

        /// <summary> Hyperbolic. </summary>
        Hyperbolic,

        /// <summary> Undefined. </summary>
        Undefined
    }
}
