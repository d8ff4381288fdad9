namespace Astro.Utils.Enums
{
    /// <summary>
    /// The shadow type.
    /// </summary>
    public enum ShadowType
    {
        /// <summary>Umbra.</summary>
        Umbra = 0,

        /// <summary>Penumbra.</summary>
        Penumbra,

        /// <summary>None.</summary>
        None
    }
}
