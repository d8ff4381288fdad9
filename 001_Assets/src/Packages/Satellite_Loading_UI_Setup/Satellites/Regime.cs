/// <summary>
/// Enum representing different orbit regimes for satellites.
/// </summary>
public enum Regime
{
    /// <summary>
    /// This is an extra category that was not ideally suited to LEO, MEO, GEO. To be used as a fallback until we
    /// support semi-major categories for non-earth planets.
    /// </summary>
    Decayed,

    /// <summary>
    /// Low Earth Orbit.
    /// </summary>
    LEO,

    /// <summary>
    /// Medium Earth Orbit.
    /// </summary>
    MEO,

    /// <summary>
    /// Geostationary Earth Orbit.
    /// </summary>
    GEO,

    /// <summary>
    /// Highly elliptical orbit grouping.
    /// </summary>
    HEO,

    /// <summary>
    /// Uncategorized or unknown orbit.
    /// </summary>
    Uncategorized
}
