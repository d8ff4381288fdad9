using System;
using System.Collections.Generic;
using System.Globalization;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class TelemetryStreamDataPointConverter : JsonConverter
{
    /// <summary>
    /// The converter only reads, so any attempt to write a data point through it throws.
    /// </summary>
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    public override bool CanConvert(Type objectType)
    {
        return typeof(TelemetryStreamDataPoint).IsAssignableFrom(objectType);
    }

    /// <summary>
    /// The whole object is loaded into memory first so its "value" token can be inspected before a
    /// subclass is chosen, and Populate then reads from a fresh reader over that same JObject.
    /// </summary>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // Load JObject from stream
        var jObject = Newtonsoft.Json.Linq.JObject.Load(reader);

        TelemetryStreamDataPoint dataPoint = this.DetermineDataPointClassType(jObject);

        // When no instance was created, null is returned without populating anything.
        if (dataPoint != null)
        {
            // Populate the object properties
            serializer.Populate(jObject.CreateReader(), dataPoint);
        }

        return dataPoint;
    }

    private TelemetryStreamDataPoint DetermineDataPointClassType(Newtonsoft.Json.Linq.JObject dataPoint)
    {
        // Check that the data point is not null, return null
        if (dataPoint.Type == Newtonsoft.Json.Linq.JTokenType.Null)
        {
            return null;
        }

        // For example, a value of 3 gives the int subclass and 3.0 gives the double subclass;
        // array or object values reach the default case and throw.
        switch (dataPoint["value"].Type)
        {
            case Newtonsoft.Json.Linq.JTokenType.Float:
            // A null value is read as a double point.
            case Newtonsoft.Json.Linq.JTokenType.Null:
                return new TelemetryStreamDataPointDouble();
            case Newtonsoft.Json.Linq.JTokenType.Integer:
                return new TelemetryStreamDataPointInt();
            case Newtonsoft.Json.Linq.JTokenType.String:
                return new TelemetryStreamDataPointString();
            case Newtonsoft.Json.Linq.JTokenType.Boolean:
                return new TelemetryStreamDataPointBool();
            default:
                throw new Exception("Error determining type of value property.");
        }
    }
}


[Serializable]
public class SatFilesMetadataRequest : ApiPagedRequest
{
    public List<SatFileMetadata> files { get; set; }
}

[Serializable]
public class SatFileMetadata
{
    public string id { get; set; }
    public string name { get; set; }
    public string type { get; set; }
    public float size { get; set; }
    public DateTime created_at { get; set; }
}

public static class JsonConverterHelper
{
    /// <summary>
    /// Null properties are left out entirely rather than written as null.
    /// </summary>
    public static string ConvertJsonToString(object jsonObject)
    {
        return JsonConvert.SerializeObject(jsonObject, new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        });

    }
}

public class ApiOverpass : ApiHandler
{
    //overpass source to omit by their value
    private const string overpassSourceIsAutogenFlag = "api-autogen";

    public void FetchOverpasses(string satID,
        string gsID,
        DateTime startTime,
        DateTime endTime,
        Action<List<OverpassResult>> onSuccess,
        Action<UnityWebRequest> onError = null)
    {
        // The "s" pattern gives yyyy-MM-ddTHH:mm:ss with no time zone suffix, so the DateTime Kind
        // does not change the text sent.
        var overpassQueryStartTime = startTime.ToString("s", CultureInfo.InvariantCulture);
        var overpassQueryEndTime = endTime.ToString("s", CultureInfo.InvariantCulture);

        // A new list is made on each call and captured by the callback, so concurrent fetches
        // never share results.
        var overpassResults = new List<OverpassResult>();

        StartCoroutine(ApiFetch<List<OverpassResult>>(
            $"/overpass?sat_id={satID}&gs_id={gsID}&start_time={overpassQueryStartTime}&end_time={overpassQueryEndTime}",
            (results) => {
                //loop through the results the API has provided and remove any
                //which are marked as 'autogen'
                foreach (OverpassResult overpass in results) {
                    // The match is exact and case-sensitive, and a result with a null source is
                    // kept.
                    if (overpass.source != overpassSourceIsAutogenFlag)
                    {
                        //if we don't flag it as autogen, include the result in our results list
                        overpassResults.Add(overpass);
                    }
                }
                
                onSuccess(overpassResults);
            },
			onError
            ));
    }
}
