/*
 * Stores telemetry samples per satellite and telemetry item, maps telemetry metadata to CAD parts,
 * and rates the latest value of each item against its warning and alert limits. Samples arrive
 * either as streamed data points, which are grouped, merged into any samples already stored and
 * saved, or as batch results that CombineTelemetryValuesByTime reshapes before the dictionary
 * overload of StoreTelemetryData saves them. TelemetryData wraps a map from ISO 8601 time strings
 * to value lists and keeps those times sorted, so the latest sample is the last key. Alert checks
 * do nothing for a satellite until ProcessMetadataResult has built its CAD part mapping.
 * CheckSatelliteForAlerts writes each item's status onto its metadata, and the part's health is
 * the worst of those statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVRAFEN.Telemetry.API;
using UnityEngine;
using UnityEngine.Events;

namespace EVRAFEN.Telemetry
{
    public class TelemetryData
    {
        /// <summary>
        /// Attached lazily by the manager's lookup methods when it is still null; while it stays
        /// null, SetStatus reports Nominal.
        /// </summary>
        internal TelemetryMetadata Metadata;

        /// <summary>
        /// Keyed by sample time string, with every value recorded at that time kept in arrival
        /// order; the manager can keep appending to this same dictionary for later batches.
        /// </summary>
        public readonly Dictionary<string, List<object>> data;

        internal bool HasData => data.Count > 0;

        /// <summary>
        /// Taken once, when the object is built, so keys added to data afterwards are not seen
        /// here; the manager builds a new TelemetryData after each merge for that reason.
        /// </summary>
        private List<string> sampleTimes = new List<string>();

        public TelemetryData(Dictionary<string, List<object>> rawData)
        {
            data = rawData;
            SortSampleTimes(rawData.Keys.ToList());
        }

        public TelemetryData(TelemetryItemValuesByDateTime dataResult)
        {
            data = dataResult.data;
            SortSampleTimes(dataResult.data.Keys.ToList());
        }

        /// <summary>
        /// The list is sorted as strings, which matches time order only while every key uses the
        /// same ISO 8601 format and offset.
        /// </summary>
        private void SortSampleTimes(List<string> times)
        {
            sampleTimes = times;
            sampleTimes.Sort();
        }

        /// <summary>
        /// Needs at least one sample, because an empty list makes the index throw.
        /// </summary>
        internal DateTime GetFirstSampleTime()
        {
            return sampleTimes[0].FromIso8601();
        }

        internal DateTime GetLastSampleTime()
        {
            return sampleTimes[^1].FromIso8601();
        }

        /// <summary>
        /// With no samples it returns a default sample whose HasValidData is false; otherwise it
        /// reads the latest time key and, if that key parses as ISO 8601, takes the last value
        /// stored at that time as a string and rates it.
        /// </summary>
        internal TelemetrySample GetLatestSample()
        {
            TelemetrySample telemSample = new TelemetrySample();
            if (sampleTimes.Count == 0)
            {
                return telemSample;
            }
            string sampleTime = sampleTimes[^1];
            telemSample.HasValidData = sampleTime.IsValidIso8601();

            if (telemSample.HasValidData)
            {
                telemSample.Timestamp = sampleTime.FromIso8601();
                telemSample.Value = data[sampleTime].Last().ToString();
                telemSample.Status = SetStatus(telemSample.Value, Metadata);
            }

            return telemSample;
        }

        /// <summary>
        /// Each check runs in turn and a later hit overwrites an earlier one, so an alert limit
        /// outranks a warning limit, and both bounds are inclusive. For example, with NominalMax 80
        /// and AlertMax 100, a value of 90 gives Warning and 105 gives Alert. Non-numeric values
        /// and null metadata stay Nominal.
        /// </summary>
        private NominalStatus SetStatus(object item, TelemetryMetadata metadata)
        {
            NominalStatus status = NominalStatus.Nominal;
            if (double.TryParse(item.ToString(), out double itemValue) && metadata != null)
            {
                if (metadata.NominalMinSet && itemValue <= metadata.NominalMin)
                {
                    status = NominalStatus.Warning;
                }
                if (metadata.NominalMaxSet && itemValue >= metadata.NominalMax)
                {
                    status = NominalStatus.Warning;
                }
                if (metadata.AlertMinSet && itemValue <= metadata.AlertMin)
                {
                    status = NominalStatus.Alert;
                }
                if (metadata.AlertMaxSet && itemValue >= metadata.AlertMax)
                {
                    status = NominalStatus.Alert;
                }
            }

            return status;
        }

        /// <summary>
        /// The declared order matters: DetermineCADPartHealth compares these values numerically, so
        /// Alert must stay above Warning and Warning above Nominal.
        /// </summary>
        public enum NominalStatus
        {
            Nominal,
            Warning,
            Alert
        }

        public struct TelemetrySample
        {
            public bool HasValidData;
            public DateTime Timestamp;
            public string Value;
            public NominalStatus Status;
        }
    }

    public static class TelemetryDataManager
    {
        public static event UnityAction OnDataLoadComplete;
        public static event UnityAction OnAlertsUpdated;
        
        /// <summary>
        /// Keyed by satellite ID, then by telemetry ID.
        /// </summary>
        private static Dictionary<string,
            Dictionary<string, TelemetryData>> allTelemetryDataPerSatellite
            = new Dictionary<string, Dictionary<string, TelemetryData>>();

        /// <summary>
        /// Keyed by satellite ID, then by CAD part ID; an entry appears only after
        /// ProcessMetadataResult has run for that satellite.
        /// </summary>
        private static Dictionary<string,
            Dictionary<string, List<TelemetryMetadata>>> mapMetadataToCADPartPerSatellite
            = new Dictionary<string, Dictionary<string, List<TelemetryMetadata>>>();

        internal static Dictionary<string, TelemetryMetadata> ACETelemetryMetadata;

        /// <summary>
        /// Each telemetry ID's points are sorted by observation time and merged into the store
        /// before the caller's callback runs for that ID. Alerts are checked only after every item
        /// is stored, so part statuses reflect the whole batch, and then OnDataLoadComplete fires.
        /// </summary>
        public static void ProcessAndStoreStreamingTelemetry(
            Satellite satellite,
            List<TelemetryStreamDataPoint> dataPoints
            , Action<string> forEachTelemItemStored)
        {
            // Group the data points by telem item id
            var groupedByTelemID = dataPoints.GroupBy(dataPoint => dataPoint.id);

            foreach (var telemItemDataPoints in groupedByTelemID)
            {
                // Spelled out operations chain for readability
                // Within this foreach cycle, we have data points for one telem item
                var allDataPoints = telemItemDataPoints
                    // Order by observation time
                    .OrderBy(dataPoint => dataPoint.observation_time);

                List<TelemetryStreamDataPoint> dataPointList = allDataPoints.ToList();
                string telemID = telemItemDataPoints.Key;
                
                // Add values to sattelite's telemetry data library
                AddStreamingDataPoints(satellite.PrivedexID,
                    telemID,
                    dataPointList);
                
                forEachTelemItemStored.Invoke(telemID);
            }

            CheckSatelliteForAlerts(satellite.PrivedexID);
            
            OnLoadComplete();
        }
        
        /// <summary>
        /// Stored samples for the item are reused, and new points are appended to them. A point
        /// whose time is already present adds a second value under that key. The item is then
        /// stored again as a new TelemetryData, so its sample times are re-sorted and its Metadata
        /// starts out null until a lookup attaches it.
        /// </summary>
        public static void AddStreamingDataPoints(
            string satID,
            string telemID,
            List<TelemetryStreamDataPoint> telemDataPoints)
        {
            // This can happen if we receive a value for an old telem ID and we can't find the corresponding telem item
            // in this PRIVEDEX's metadata to assign that value to, thus there is no new telem ID to append to the data collection
            if (string.IsNullOrEmpty(telemID))
            {
                Debug.Log("Unable to add data points, telemetry ID is empty or null");
                return;
            }
            
            // The points are added to the samples stored before for this item
            Dictionary<string, List<object>> timeToValueMap = allTelemetryDataPerSatellite.TryGetValue(satID, out var storedItems)
                && storedItems.TryGetValue(telemID, out TelemetryData storedData) ? storedData.data : new Dictionary<string, List<object>>();
            
            foreach (var dataPoint in telemDataPoints)
            {
                string time = dataPoint.observation_time.ToIso8601();
                // Typed as dynamic so that value.value below resolves against whichever concrete
                // data point class the switch matched.
                dynamic value;

                switch (dataPoint)
                {
                    case TelemetryStreamDataPointDouble dataPointTyped:
                        value = dataPointTyped;
                        break;
                    case TelemetryStreamDataPointInt dataPointTyped:
                        value = dataPointTyped;
                        break;
                    case TelemetryStreamDataPointBool dataPointTyped:
                        value = dataPointTyped;
                        break;
                    case TelemetryStreamDataPointString dataPointTyped:
                        value = dataPointTyped;
                        break;
                    // Any other data point subclass stops the whole batch with an exception, so
                    // points handled before it stay only in the local map and are not stored.
                    default:
                        throw new System.InvalidOperationException(
                            "Variable dataPointTyped must be assigned to a casted class.");
                }
                
                if (timeToValueMap.ContainsKey(time))
                {
                    timeToValueMap[time].Add(value.value);
                } else 
                {
                    timeToValueMap.Add(time, new List<object> {value.value});
                }
            }

            TelemetryData telemItemData = new TelemetryData(timeToValueMap);
            StoreTelemetryData(satID, telemID, telemItemData);
        }

        public static void OnLoadComplete()
        {
            OnDataLoadComplete?.Invoke();
        }

        /// <summary>
        /// Replaces any TelemetryData already held for this item, and creates the satellite's inner
        /// dictionary on first use.
        /// </summary>
        public static void StoreTelemetryData(string satID,
            string telemetryID,
            TelemetryData incomingData)
        {
            if (allTelemetryDataPerSatellite.ContainsKey(satID))
            {
                allTelemetryDataPerSatellite[satID][telemetryID] = incomingData;
            }
            else
            {
                allTelemetryDataPerSatellite[satID] = new Dictionary<string, TelemetryData>()
                {
                    {
                        telemetryID, incomingData
                    }
                };
            }
        }

        /// <summary>
        /// Each item in the batch replaces the one stored under the same ID; items not in the batch
        /// keep their stored data.
        /// </summary>
        public static void StoreTelemetryData(string satID,
            Dictionary<string, TelemetryItemValuesByDateTime> incomingData)
        {
            foreach (KeyValuePair<string, TelemetryItemValuesByDateTime> telemItemData in incomingData)
            {
                StoreTelemetryData(satID, telemItemData.Key, new TelemetryData(telemItemData.Value));
            }
        }

        /// <summary>
        /// For a known satellite this returns the stored inner dictionary itself, so changes made
        /// by callers reach the store; an unknown satellite gets a new empty dictionary that is not
        /// stored.
        /// </summary>
        public static Dictionary<string, TelemetryData> GetAllTelemetryForSatellite(string satID)
        {
            if (!allTelemetryDataPerSatellite.ContainsKey(satID))
            {
                Debug.Log($"No telemetry data exists for satellite with id \"{satID}\"");
                return new Dictionary<string, TelemetryData>();
            }

            return allTelemetryDataPerSatellite[satID];
        }

        /// <summary>
        /// Returns null both when the satellite has no data at all and when it lacks this item, and
        /// logs only in the second case.
        /// </summary>
        public static TelemetryData GetTelemetryForSatelliteGivenTelemID(string satID, string telemetryID)
        {
            var allTelemetryForSat = GetAllTelemetryForSatellite(satID);

            if (allTelemetryForSat.Count == 0)
            {
                return null;
            }

            if (!allTelemetryForSat.ContainsKey(telemetryID))
            {
                Debug.Log($"No data exists for telemetry item with id \"{telemetryID}\"" +
                          $" for satellite with id \"{satID}\"");
                return null;
            }

            return allTelemetryForSat[telemetryID];
        }
        
        /// <summary>
        /// First keeps only metadata whose System equals systemName, then returns the stored data
        /// for those IDs, attaching the matching metadata to any item that has none yet. Items with
        /// metadata but no stored data are left out.
        /// </summary>
        public static Dictionary<string, TelemetryData> GetSystemData(
            string satID,
            Dictionary<string, TelemetryMetadata> satelliteMetadata,
            string systemName)
        {
            Dictionary<string, TelemetryMetadata> systemTelemetryMetadata = new Dictionary<string, TelemetryMetadata>();
            foreach (var metadata in satelliteMetadata)
            {
                if (metadata.Value.System == systemName)
                {
                    systemTelemetryMetadata.Add(metadata.Key, metadata.Value);
                }
            }

            Dictionary<string, TelemetryData> systemTelemetryData = new Dictionary<string, TelemetryData>();

            var allData = GetAllTelemetryForSatellite(satID);
            foreach (var kvp in allData)
            {
                string telemID = kvp.Key;

                if (systemTelemetryMetadata.TryGetValue(telemID, out TelemetryMetadata metadata) &&
                    !systemTelemetryData.ContainsKey(telemID))
                {
                    systemTelemetryData[telemID] = kvp.Value;
                    var telemData = systemTelemetryData[telemID];

                    if (telemData.Metadata == null)
                    {
                        telemData.Metadata = metadata;
                    }
                }
            }

            return systemTelemetryData;
        }

        /// <summary>
        /// Returns null when the item has no stored data; otherwise it attaches this metadata if
        /// none is set and returns the stored object.
        /// </summary>
        public static TelemetryData GetTelemetryItemDataByMetadata(string satID,
            TelemetryMetadata metadata)
        {
            string telemID = metadata.ID;
            var allTelemData = GetAllTelemetryForSatellite(satID);

            if (!allTelemData.ContainsKey(telemID))
            {
                return null;
            }

            var telemData = allTelemData[telemID];

            if (telemData.Metadata == null)
            {
                telemData.Metadata = metadata;
            }

            return allTelemData[telemID];
        }

        /// <summary>
        /// Returns null rather than an empty map when the mapping has not been built, and callers
        /// test for that null.
        /// </summary>
        public static Dictionary<string, List<TelemetryMetadata>> GetMetadataPerCADPartForSatellite(string satID)
        {
            if (!mapMetadataToCADPartPerSatellite.ContainsKey(satID))
            {
                Debug.Log($"The mapping for telemetry metadata to cad parts does not exist" +
                          $" for satellite with id \"{satID}\", may still be fetching");
                return null;
            }

            return mapMetadataToCADPartPerSatellite[satID];
        }

        /// <summary>
        /// Every telemetry ID of the part gets a key, with null standing in for items that have no
        /// stored data yet, so callers can list all the part's items. If either input is empty, an
        /// empty result comes back. Metadata without a PrivedexID is given this satellite's ID.
        /// </summary>
        public static Dictionary<string, TelemetryData> GetTelemetryForCADPart(
            string satID,
            List<TelemetryMetadata> allMetadataForCADPart)
        {
            Dictionary<string, TelemetryData> telemetryForCADPart = new Dictionary<string, TelemetryData>();
            var allTelemetryForSat = GetAllTelemetryForSatellite(satID);

            if (allMetadataForCADPart.Count == 0 || allTelemetryForSat.Count == 0)
            {
                return telemetryForCADPart;
            }

            foreach (var metadata in allMetadataForCADPart)
            {
                string telemID = metadata.ID;
                metadata.PrivedexID ??= satID;

                if (allTelemetryForSat.ContainsKey(telemID))
                {
                    telemetryForCADPart[telemID] = allTelemetryForSat[telemID];
                    var telemData = telemetryForCADPart[telemID];

                    if (telemData.Metadata == null)
                    {
                        telemData.Metadata = metadata;
                    }
                }
                else
                {
                    telemetryForCADPart[telemID] = null;
                }
            }

            return telemetryForCADPart;
        }

        /// <summary>
        /// Shows "-" for a null data set, one without samples, or one whose latest time key is not
        /// valid ISO 8601.
        /// </summary>
        public static string GetCurrentTelemetryValue(TelemetryData dataSet)
        {
            TelemetryData.TelemetrySample latestSample = dataSet?.GetLatestSample() ?? new TelemetryData.TelemetrySample();
            return latestSample.HasValidData ? latestSample.Value : "-";
        }

        /// <summary>
        /// Exits without raising OnAlertsUpdated when no CAD part mapping exists for the satellite.
        /// </summary>
        public static void CheckSatelliteForAlerts(string satID)
        {
            var partsForSatellite = TelemetryDataManager.GetMetadataPerCADPartForSatellite(satID);
            
            if (partsForSatellite == null)
            {
                return;
            }
            
            foreach (var partID in partsForSatellite.Keys)
            { 
                CheckStatusOfCADPart(satID, partID);
            }
            OnAlertsUpdated?.Invoke();
        }

        /// <summary>
        /// Refreshes the Status of every metadata item on the part before combining them. An item
        /// with no stored data keeps whatever Status it held before, because
        /// DetermineTelemetryItemHealth leaves its metadata untouched in that case.
        /// </summary>
        public static TelemetryData.NominalStatus CheckStatusOfCADPart(string satID, string cadPartID)
        {
            var metadataForCADPart = GetAllMetadataForCADPart(satID, cadPartID);
            
            if (metadataForCADPart == null)
            {
                return TelemetryData.NominalStatus.Nominal;
            }

            foreach (var metadata in metadataForCADPart)
            {
                DetermineTelemetryItemHealth(GetTelemetryItemDataByMetadata(satID, metadata), metadata);
            }

            return DetermineCADPartHealth(metadataForCADPart);
        }

        /// <summary>
        /// Each call to GetMetadataPerCADPartForSatellite logs again while the mapping is missing;
        /// a null return means either no mapping or an unknown part.
        /// </summary>
        public static List<TelemetryMetadata> GetAllMetadataForCADPart(string satID, string cadPartID)
        {
            if (GetMetadataPerCADPartForSatellite(satID) == null)
            {
                return null;
            }
            
            if (!GetMetadataPerCADPartForSatellite(satID).ContainsKey(cadPartID))
            {
                return null;
            }

            return GetMetadataPerCADPartForSatellite(satID)[cadPartID];
        }

        /// <summary>
        /// The latest sample's status is written back to the metadata, which is what
        /// DetermineCADPartHealth later reads. Null data returns Nominal without changing the
        /// metadata.
        /// </summary>
        public static TelemetryData.NominalStatus DetermineTelemetryItemHealth(
            TelemetryData itemData,
            TelemetryMetadata itemMetadata)
        {
            if (itemData != null)
            {
                if (itemData.Metadata == null)
                {
                    itemData.Metadata = itemMetadata;
                }

                var latestSample = itemData.GetLatestSample();
                itemMetadata.Status = latestSample.Status;

                return latestSample.Status;
            }

            return TelemetryData.NominalStatus.Nominal;
        }

        /// <summary>
        /// Returns the highest status in the list by enum order, so one Alert item makes the whole
        /// part Alert; an empty list gives Nominal.
        /// </summary>
        public static TelemetryData.NominalStatus DetermineCADPartHealth(List<TelemetryMetadata> telemetryMetadata)
        {
            TelemetryData.NominalStatus overallHealth = TelemetryData.NominalStatus.Nominal;
            foreach (var metadata in telemetryMetadata)
            {
                if (metadata.Status > overallHealth)
                {
                    overallHealth = metadata.Status;
                }
            }

            return overallHealth;
        }

        /// <summary>
        /// Each metadata object is built once and shared by every CAD part it names, so a Status
        /// set through one part shows in all of them. cad_id is split on commas with no trimming
        /// and empty entries kept, so "a,b" adds the item to parts "a" and "b", while "a,,b" also
        /// adds it to a part keyed by an empty string. The satellite's previous mapping is replaced
        /// as a whole.
        /// </summary>
        public static Dictionary<string, TelemetryMetadata> ProcessMetadataResult(
            Dictionary<string, TelemetryMetadataResult> apiResult,
            string satID)
        {
            Dictionary<string, TelemetryMetadata> telemetryMetadata = new Dictionary<string, TelemetryMetadata>();
            Dictionary<string, List<TelemetryMetadata>> metadataToCADPart =
                new Dictionary<string, List<TelemetryMetadata>>();

            foreach (KeyValuePair<string, TelemetryMetadataResult> kvp in apiResult)
            {
                string telemID = kvp.Key;
                TelemetryMetadataResult metadataResult = kvp.Value;
                TelemetryMetadata metadata = new TelemetryMetadata(metadataResult, satID);
                telemetryMetadata.Add(telemID, metadata);

                if (!string.IsNullOrEmpty(metadataResult.cad_id))
                {
                    var cadPartIDs = metadataResult.cad_id.Split(',', StringSplitOptions.None);
                    foreach (var cadPartID in cadPartIDs)
                    {
                        if (!metadataToCADPart.ContainsKey(cadPartID))
                        {
                            metadataToCADPart[cadPartID] = new List<TelemetryMetadata>();
                        }

                        metadataToCADPart[cadPartID].Add(metadata);
                    }
                }
            }

            mapMetadataToCADPartPerSatellite[satID] = metadataToCADPart;
            return telemetryMetadata;
        }

        /// <summary>
        /// An empty input returns null rather than an empty dictionary. Otherwise each value is
        /// stored in a list under its time key, which is the shape the TelemetryData constructor
        /// expects.
        /// </summary>
        public static Dictionary<string, TelemetryItemValuesByDateTime> CombineTelemetryValuesByTime(
            Dictionary<string, TelemetryItemResult> incomingData)
        {
            if (incomingData.Count == 0)
            {
                return null;
            }
            
            Dictionary<string, TelemetryItemValuesByDateTime> combinedTelemetryForSatByTime =
                new Dictionary<string, TelemetryItemValuesByDateTime>();

            foreach (var telemItem in incomingData.Keys)
            {
                TelemetryItemValuesByDateTime telemetryByTime = new TelemetryItemValuesByDateTime();

                foreach (KeyValuePair<string, object> data in incomingData[telemItem].data)
                {
                    string time = data.Key;

                    if (telemetryByTime.data.ContainsKey(time))
                    {
                        telemetryByTime.data[time].Add(data.Value);
                    }
                    else
                    {
                        telemetryByTime.data[time] = new List<object>() { data.Value };
                    }
                }

                combinedTelemetryForSatByTime.Add(telemItem, telemetryByTime);
            }

            return combinedTelemetryForSatByTime;
        }
    }
}
