/*
 * Supplies ACE telemetry. Metadata is read from a bundled JSON resource and keyed by id. Readings
 * are fetched from the telemetry endpoint for a start and end window formatted with
 * ToACEEndpointString.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class ApiSatelliteACE : ApiSatellite
{
    public void FetchTelemetryMetadata(Action<Dictionary<string, TelemetryMetadataResult>> onSuccess)
    {
        var converted = new Dictionary<string, TelemetryMetadataResult>();

        var telemetryMetdataStr = Resources.Load<TextAsset>(@"SatelliteData/ace_dummy_telemetry_metadata").ToString();


        var metadata = JsonConvert.DeserializeObject<List<TelemetryMetadataResult>>(telemetryMetdataStr);

        foreach (var x in metadata)
        {
            // Dictionary.Add throws on a repeated key, so every id in the resource must be unique.
            converted.Add(x.id, x);
        }

        onSuccess(converted);
    }

    public void FetchTelemetry(DateTime start, DateTime end, Action<ACETelemetryRequest> onSuccess, Action<UnityWebRequest> onError = null)
    {
        StartCoroutine(ApiFetch("/telemetry/ACE?start=" + start.ToACEEndpointString() + "&end=" + end.ToACEEndpointString(), onSuccess, onError));
    }
}
