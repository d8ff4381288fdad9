/*
 * Fills the TelemetryDetailsWindow on the same GameObject with generated telemetry when it starts.
 * System i gets i items, each with fixed ranges and one random sample, for 55 panels in all.
 * UpdateDataWindowWithLatestData walks telemetryData, looks up each entry's metadata by ID in
 * telemetryMetadata and adds one panel per entry.
 */
using EVRAFEN.Telemetry;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TestTelemetryDetails : ApiHandler
{
    public string UserName;
    public string Password;

    private ApiSatellite api;
    private TelemetryDetailsWindow detailsWindow;
    /// <summary>
    /// Starts empty; lookups scan its values by ID instead of using the key.
    /// </summary>
    private Dictionary<string, TelemetryMetadata> telemetryMetadata = new Dictionary<string, TelemetryMetadata>();
    private Dictionary<string, TelemetryData> telemetryData;


    private void Awake()
    {
        api = GetComponent<ApiSatellite>();
        detailsWindow = GetComponent<TelemetryDetailsWindow>();
    }

    // Start is called before the first frame update
    void Start()
    {
        //For testing purposes
        for (int i = 1; i <= 10; i++)
        {
            Dictionary<TelemetryMetadata, TelemetryData> tempData = new Dictionary<TelemetryMetadata, TelemetryData>();
            // j < i, so System 1 gets one item and System 10 gets ten: 1+2+…+10 = 55.
            for (int j = 0; j < i; j++)
            {
                TelemetryMetadataOrigins origins = new TelemetryMetadataOrigins
                {
                    system_id = "System " + i,
                    component_id = null,
                    packet_id = null
                };
                // IDs restart at telemetry-id-0 for each system, so the same ID appears in several
                // systems; the name starts with a random integer from 0 to 9.
                TelemetryMetadataResult md = new TelemetryMetadataResult
                {
                    id = $"telemetry-id-{j}",
                    name = Random.Range(0, 10) + " item " + j,
                    system = "System " + i,
                    origins = new List<TelemetryMetadataOrigins> { origins },
                    units = "units",
                    nominal_min = 1.5,
                    nominal_max = 8.5,
                    alert_min = 0.5,
                    alert_max = 9.5,
                };

                TelemetryMetadata telemMetadata = new TelemetryMetadata(md, null);

                Dictionary<string, List<object>> datas = new Dictionary<string, List<object>>();
                // Each item's sample is stamped j minutes after the current UTC time, formatted by
                // ToIso8601.
                var dateString = System.DateTime.UtcNow.AddMinutes(j).ToIso8601();
                // One float value in the range 0 to 10 per item, keyed by its timestamp.
                datas.Add(dateString, new List<object> {Random.Range(0f, 10f) });

                TelemetryData td = new TelemetryData(datas);

                tempData.Add(telemMetadata, td);

                detailsWindow.AddSystemPanel(telemMetadata, td);
            }
        }
    }

    private void UpdateDataWindowWithLatestData()
    {
        int count = 0;
        foreach (KeyValuePair<string, TelemetryData> telemetryDataItem in telemetryData)
        {
            string itemID = telemetryDataItem.Key;
            TelemetryMetadata metadata = GetTelemetryRange(itemID);

            // Only the first entry is inspected; its keys are sorted as strings and the greatest
            // taken, which throws if that entry has no timestamps.
            if (count == 0)
            {
                List<string> timestampList = telemetryDataItem.Value.data.Keys.ToList();
                timestampList.Sort();
                string timestamp = timestampList[timestampList.Count - 1];
            }

            // The metadata may be null when no ID matched.
            detailsWindow.AddSystemPanel(metadata, telemetryDataItem.Value);
            count++;
        }
    }

    /// <summary>
    /// Linear scan that returns the first metadata whose ID equals the argument, or null if none
    /// does.
    /// </summary>
    private TelemetryMetadata GetTelemetryRange(string telemetryID)
    {
        foreach (TelemetryMetadata info in telemetryMetadata.Values)
        {
            if (telemetryID == info.ID)
            {
                return info;
            }
        }
        return null;
    }
}
