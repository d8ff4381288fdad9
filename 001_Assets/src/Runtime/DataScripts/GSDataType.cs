/*
 * Holds one ground station as saved in scene files: position, coverage limits, display flags and
 * the apiData result, as public properties that JSON serialization reads and writes.
 */
using System;

[Serializable]
public class GSData
{
    public string name { get; set; }
    public string id { get; set; }
    public double latitude { get; set; }
    public double longitude { get; set; }
    public double fov { get; set; }
    public double altitude { get; set; }
    public double minAzimuth { get; set; }
    public double maxAzimuth { get; set; }
    public double minElevation { get; set; }
    public double maxElevation { get; set; }
    public int planet { get; set; }
    public bool favourite { get; set; }
    public bool groundFOVEnabled { get; set; }
    public GroundStationResult apiData { get; set; }
}
