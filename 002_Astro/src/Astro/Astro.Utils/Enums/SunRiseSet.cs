using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Astro.Utils.Enums
{
    ///<summary>Sun rise, set.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SunRiseSet
    {
        ///<summary>Sunrise.</summary>
        Sunrise = 0,

        ///<summary>Sunset.</summary>
        Sunset = 1
    }
}
