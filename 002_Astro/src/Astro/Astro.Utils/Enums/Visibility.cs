using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Astro.Utils.Enums
{
    ///<summary>Visibility.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Visibility
    {
        ///<summary>Visible optical.</summary>
        VisibleOptical = 0,

        ///<summary>Not visible.</summary>
        NotVisible,

        ///<summary>Visible radar sun.</summary>
        VisibleRadarSun,

        ///<summary>Visible radar night.</summary>
        VisibleRadarNight
    }
}
