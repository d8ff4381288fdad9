using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Astro.Utils.Enums
{
    ///<summary>Solar system enumeration.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SolarSystem
    {
        /// <summary>Sun</summary>
        Sun = 0,

        /// <summary>Mercury</summary>
        Mercury = 1,

        /// <summary>Venus</summary>
        Venus = 2,

        /// <summary>Earth</summary>
        Earth = 3,

        /// <summary>Mars</summary>
        Mars = 4,

        /// <summary>Jupiter</summary>
        Jupiter = 5,

        /// <summary>Saturn</summary>
        Saturn = 6,

        /// <summary>Uranus</summary>
        Uranus = 7,

        /// <summary>Neptune</summary>
        Neptune = 8,

        /// <summary>Pluto</summary>
        Pluto = 9,

        /// <summary>Moon</summary>
        Moon = 10
    }
}
