// API records of ground stations: the catalogue pages, a station with its telecoms, its status and command.
using System;
using System.Collections.Generic;

[Serializable]
public class GroundStationRequest : ApiPagedRequest
{
    public List<GroundStationResult> gs_results { get; set; }
}

[Serializable]
public class GroundStationResult
{
    public string gs_id { get; set; }
    public string gs_name { get; set; }
    public double latitude { get; set; }
    public double longitude { get; set; }

    /// <summary>
    /// Metres above the ellipsoid.
    /// </summary>
    public double altitude { get; set; }
    public string commission_date { get; set; }
    public GroundStationTelecom[] telecoms { get; set; }
}

[Serializable]
public class GroundStationTelecom
{
    public string telecom_name { get; set; }
    public string telecom_type { get; set; }

    /// <summary>
    /// Frequencies in Hz.
    /// </summary>
    public double? frequency_upper { get; set; }
    public double frequency_centre { get; set; }
    public double? frequency_lower { get; set; }
    public string[] ieee_band { get; set; }
    public double? antenna_gain { get; set; }
    public double? beamwidth { get; set; }
    public double? noise_factor { get; set; }
    public bool receives { get; set; }
    public bool transmits { get; set; }
    public bool? rotatable { get; set; }
}

[Serializable]
public class GroundStationStatusResult
{
}

[Serializable]
public class GroundStationCommand
{
}
