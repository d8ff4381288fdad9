// API records of telemetry: item metadata, the ACE telemetry answer, streamed data points and values by time.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class TelemetryMetadataResult
{
    public string id { get; set; }
    public string name { get; set; }
    public string description { get; set; }

    [JsonProperty("systems")]
    public List<string> Systems { get; set; }

    /// <summary>
    /// The first of <see cref="Systems"/>; setting it makes it the only one.
    /// </summary>
    [JsonIgnore]
    public string system
    {
        get => Systems != null && Systems.Count > 0 ? Systems[0] : null;
        set => Systems = new List<string> { value };
    }

    /// <summary>
    /// Comma-separated ids of the CAD parts the item belongs to.
    /// </summary>
    public string cad_id { get; set; }
    public string units { get; set; }
    public string uncertainty { get; set; }
    public double? nominal_min { get; set; }
    public double? nominal_max { get; set; }
    public double? alert_min { get; set; }
    public double? alert_max { get; set; }
    public List<TelemetryMetadataOrigins> origins { get; set; }
}

[Serializable]
public class TelemetryMetadataOrigins
{
    public string system_id { get; set; }
    public string component_id { get; set; }
    public string packet_id { get; set; }
}

[Serializable]
public class ACETelemetryRequest
{
    public List<ACEPerformanceData> performanceData { get; set; }

    [Serializable]
    public class ACEPerformanceData
    {
        public DateTime datetime { get; set; }

        /// <summary>
        /// Value of each telemetry item by its id.
        /// </summary>
        public Dictionary<string, object> data { get; set; }
    }
}

[JsonConverter(typeof(TelemetryStreamDataPointConverter))]
public abstract class TelemetryStreamDataPoint
{
    public string id { get; set; }
    public DateTime observation_time { get; set; }
}

public class TelemetryStreamDataPointDouble : TelemetryStreamDataPoint
{
    public double? value { get; set; }
}

public class TelemetryStreamDataPointInt : TelemetryStreamDataPoint
{
    public int value { get; set; }
}

public class TelemetryStreamDataPointBool : TelemetryStreamDataPoint
{
    public bool value { get; set; }
}

public class TelemetryStreamDataPointString : TelemetryStreamDataPoint
{
    public string value { get; set; }
}

namespace EVRAFEN.Telemetry
{
    [Serializable]
    public class TelemetryItemValuesByDateTime
    {
        /// <summary>
        /// Values by ISO 8601 time.
        /// </summary>
        public Dictionary<string, List<object>> data { get; set; } = new Dictionary<string, List<object>>();
    }
}

namespace EVRAFEN.Telemetry.API
{
    [Serializable]
    public class TelemetryItemResult
    {
        /// <summary>
        /// Value by ISO 8601 time.
        /// </summary>
        public Dictionary<string, object> data { get; set; }
    }
}
