/*
 * Copies one metadata result into a flat record of a telemetry channel's fields. Each optional
 * range bound becomes a double plus a flag that says whether the bound was supplied.
 */
using EVRAFEN.Telemetry;

namespace EVRAFEN.Telemetry
{
    public class TelemetryMetadata
    {
        public string ID;
        public string Name;
        public string Description;
        public string System;
        public string Component;
        public string CadID;
        public string Units;
        public string Uncertainty;
        public double NominalMin;
        public double NominalMax;
        public double AlertMin;
        public double AlertMax;
        /// <summary>
        /// Each *Set flag is true only when the matching bound arrived non-null. When it is false,
        /// the bound keeps its default of 0, so check the flag before trusting the bound.
        /// </summary>
        public bool NominalMinSet;
        public bool NominalMaxSet;
        public bool AlertMinSet;
        public bool AlertMaxSet;

        // Other:
        public TelemetryData.NominalStatus Status;
        public bool HasWarning;
        public bool HasAlert;
        public string PrivedexID;

        public const string UnknownSystemName = "unknown";
        public const string UnknownUnits = "unknown";
        public TelemetryMetadata(TelemetryMetadataResult metadataResult, string privedexID = null)
        {
            ID = metadataResult.id;
            Name = metadataResult.name;
            Description = metadataResult.description;
            // Only the first entry of Systems is kept, and an empty list would throw here.
            System = metadataResult.Systems[0];
            CadID = metadataResult.cad_id;
            Units = metadataResult.units;
            Uncertainty = metadataResult.uncertainty;

            // A null bound leaves both its value and its flag untouched, so an absent limit stays
            // distinguishable from a real limit of 0.
            if (metadataResult.nominal_max != null)
            {
                NominalMax = (double)metadataResult.nominal_max;
                NominalMaxSet = true;
            }

            if (metadataResult.nominal_min != null)
            {
                NominalMin = (double)metadataResult.nominal_min;
                NominalMinSet = true;
            }

            if (metadataResult.alert_max != null)
            {
                AlertMax = (double)metadataResult.alert_max;
                AlertMaxSet = true;
            }

            if (metadataResult.alert_min != null)
            {
                AlertMin = (double)metadataResult.alert_min;
                AlertMinSet = true;
            }

            // Without an ID argument PrivedexID keeps its field default of null.
            if (privedexID != null)
            {
                PrivedexID = privedexID;
            }
        }
    }
}
