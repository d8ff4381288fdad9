// API records of satellites: the catalogue, TLEs, overpasses, macros and downlinks.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class SatRequest : ApiPagedRequest
{
    public List<SatResult> sat_results { get; set; }
}

[Serializable]
public class SatResult
{
}

[Serializable]
public class TleRequest : ApiPagedRequest
{
    public List<SatTleResult> tle_results { get; set; }
}

[Serializable]
public class SatTleResult
{
    public int norad_cat_id { get; set; }
    public string object_type { get; set; }
    public string tle_line_0 { get; set; }
    public string tle_line_1 { get; set; }
    public string tle_line_2 { get; set; }
    public string last_updated { get; set; }
}

/// <summary>
/// Index of each value in a row of <see cref="OverpassResult.AzimuthElevation"/>.
/// </summary>
public enum AzimuthElevationType
{
    Azimuth = 0,
    Elevation = 1
}

[Serializable]
public class OverpassResult
{
    public string id { get; set; }
    public string aos { get; set; }
    public string los { get; set; }
    public double maximum_el { get; set; }
    public string source { get; set; }

    /// <summary>
    /// Azimuth and elevation in degrees, one row per entry of <see cref="Timestamps"/>.
    /// </summary>
    [JsonProperty("azimuth_elevation")]
    public List<double[]> AzimuthElevation { get; set; }

    [JsonProperty("timestamps")]
    public List<DateTime> Timestamps { get; set; }
}

[Serializable]
public class SatMacroResult
{
}

[Serializable]
public class SatMacroResultOverpass
{
    [JsonProperty("aos")]
    public string AOS { get; set; }

    [JsonProperty("los")]
    public string LOS { get; set; }
}

namespace EVRAFEN.Downlinking
{
    [Serializable]
    public class DownlinkResult
    {
    }
}
