/// <summary>
/// Manages user-facing message strings.
/// </summary>
public static class Strings {
    /// <summary>
    /// Names Earth directly, unlike the _GENERAL variant below, which leaves the body's name as a
    /// token.
    /// </summary>
    public const string SEMIMAJOR_ECCENTRICITY_BAD_COMBO = "This combination of Semi Major Axis & Eccentricity would cause the satellite to re-enter Earth's atmosphere.";
    /// <summary>
    /// The double braces are literal characters in a const string, not C# interpolation, so
    /// {{planet}} shows as-is unless a caller replaces it.
    /// </summary>
    public const string SEMIMAJOR_ECCENTRICITY_BAD_COMBO_GENERAL = "This combination of semi-major axis and eccentricity would cause the satellite to re-enter {{planet}}'s atmosphere.";
    
    /// <summary>
    /// These messages only state the allowed ranges; nothing in this class checks a value against
    /// them.
    /// </summary>
    public const string FOV_OUT_OF_RANGE = "FOV must be between 1 and 179 degrees";
    public const string TRANSMISSION_POWER_OUT_OF_RANGE = "Transmission power must be between 1-1000 KW";
    public const string ARG_PERIGEE_OUT_OF_RANGE = "Argument of Perigee must be between 0 and 360 degrees";
    public const string RIGHT_ASCENSION_OUT_OF_RANGE = "Right Ascension must be between 0 and 360 degrees";
    public const string INCLINATION_OUT_OF_RANGE = "Inclination must be between 0 and 180 degrees";
    public const string ECCENTRICITY_OUT_OF_RANGE = "Eccentricity must be between 0 and 1.0";
    public const string SEMI_MAJOR_OUT_OF_RANGE = "Semi Major Axis must be between 6579 Km (Earth's radius + 200 Km) and 100,000 Km";
    /// <summary>
    /// Carries two literal tokens, {{minSMA}} and {{planet}}, both left for a caller to replace
    /// before display.
    /// </summary>
    public const string SEMI_MAJOR_OUT_OF_RANGE_GENERAL = "Semi-major axis must be between {{minSMA}} Km ({{planet}}'s radius + 200 Km) and 100,000 Km";
    public const string TRUE_ANOMALY_OUT_OF_RANGE = "True Anomaly must be between 0 and 360 degrees";

    public const string THRUST_OUT_OF_RANGE = "Thrust must be between 0-1000 KN";
    public const string ISP_OUT_OF_RANGE = "ISP must be between 0 - 10000 seconds";
    
    #region Transfer Strings:
    /// <summary>
    /// The transfer messages are listed in the order of a two-burn transfer: pick target, pick
    /// window, wait, perigee burn, coast, apogee burn, done.
    /// </summary>
    public const string SELECT_TARGET = "Select a target satellite";
    public const string SELECT_TRANSFER = "Select your desired transfer window";
    public const string AWAITING_TRANSFER_WINDOW = "Awaiting transfer window";
    public const string INITIATING_TRANSFER_PERIGEE_BURN = "Initiating transfer perigee burn";
    public const string BALLISTIC_STAGE = "On ballistic trajectory";
    public const string INITIATING_TRANSFER_APOGEE_BURN = "Initiating transfer apogee burn";
    public const string CALCULATING = "Calculating transfer windows..";
    public const string MANEUVER_COMPLETE = "Maneuever Completed";
    #endregion
}
