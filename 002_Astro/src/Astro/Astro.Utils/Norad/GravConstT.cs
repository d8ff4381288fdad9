namespace Astro.Utils.Norad
{
    /// <summary>
    /// Gravity constant type used in SGP4.
    /// </summary>
    public enum GravConstType
    {
        ///<summary>Deprecated gravitational constant WGS-72.</summary>
        WGS72Old = 0,

        ///<summary>Gravitational constant WGS-72.</summary>
        WGS72,

        ///<summary>Gravitational constant WGS-84.</summary>
        WGS84
    }
}
