// API records of the space-weather answers: the R/S/G scales of /spwx/status and the latest table rows.
using System;
using System.Collections.Generic;

/// <summary>
/// Maps the nested status object of the scales answer; each of the R, S and G scales is read as a
/// pair of doubles, a value and its matching _max field.
/// </summary>
[Serializable]
public class SpaceWeatherScales
{
    public double r_hazard { get; set; }
    public double r_hazard_max { get; set; }
    public double s_hazard { get; set; }
    public double s_hazard_max { get; set; }
    public double g_hazard { get; set; }
    public double g_hazard_max { get; set; }
}

/// <summary>
/// Matches the top level of the scales answer, whose status member holds the scales.
/// </summary>
[Serializable]
public class ApiSpaceWeatherScales
{
    public SpaceWeatherScales status { get; set; }
}

[Serializable]
public class ApiLatestGeomagnetism
{
    /// <summary>
    /// Rows of the latest table; only the kp column is mapped, and Newtonsoft skips any other
    /// columns by default.
    /// </summary>
    public List<KpIndexRow> kp_index { get; set; }

    [Serializable]
    public class KpIndexRow
    {
        public double kp { get; set; }
    }
}

[Serializable]
public class ApiLatestProtonFlux
{
    public List<GoesEpeadRow> goes_epead { get; set; }

    [Serializable]
    public class GoesEpeadRow
    {
        public double cpgt10 { get; set; }
        public double p1 { get; set; }
    }
}

[Serializable]
public class ApiLatestXrayFlux
{
    public List<GoesXrayRow> goes_xray { get; set; }

    [Serializable]
    public class GoesXrayRow
    {
        public double x_long { get; set; }
    }
}
