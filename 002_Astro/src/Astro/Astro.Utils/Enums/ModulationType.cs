using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Astro.Utils.Enums
{
    /// <summary>
    /// Modulation type.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ModulationType
    {
        /// <summary> Binary Phase Shift Keying. </summary>
        BPSK = 2,

        /// <summary> Quadrature Phase Shift Keying. </summary>
        QPSK = 4,

        /// <summary> 8PSK phase shift keying. </summary>
        PSK8 = 8
    }
}
