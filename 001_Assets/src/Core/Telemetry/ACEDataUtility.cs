/*
 * Regroups a performance telemetry request from time-ordered entries into one series per telemetry
 * key, as a coroutine that yields after each entry and then passes the full map to onSuccess.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EVRAFEN.Telemetry
{
    internal static class ACEDataUtility
    {
        internal const string ACEID = "ace";

        internal static IEnumerator ProcessACETelemetry(ACETelemetryRequest requestData, Action<Dictionary<string, TelemetryItemValuesByDateTime>> onSuccess)
        {
            Dictionary<string, TelemetryItemValuesByDateTime> mapTelemetryDataPerItem = new Dictionary<string, TelemetryItemValuesByDateTime>();
            foreach (var entry in requestData.performanceData)
            {
                foreach (var data in entry.data)
                {
                    string key = data.Key;
                    if (!mapTelemetryDataPerItem.ContainsKey(key))
                    {
                        mapTelemetryDataPerItem[key] = new TelemetryItemValuesByDateTime();
                    }
                    string isoDateTime = entry.datetime.ToIso8601();
                    // Each value is stored as a one-element list under the entry's ISO 8601 time;
                    // e.g. entries t1 {a:1} and t2 {a:3} give a => {t1:[1], t2:[3]}, and a
                    // repeated time for the same key overwrites the earlier value.
                    mapTelemetryDataPerItem[key].data[isoDateTime] = new List<object> { data.Value };
                }
                yield return null;
            }

            onSuccess(mapTelemetryDataPerItem);
        }
    }
}
