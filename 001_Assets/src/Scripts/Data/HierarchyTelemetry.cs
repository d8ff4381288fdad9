/*
 * List entry that adds telemetry metadata to the shared item fields.
 */
using EVRAFEN.Telemetry;

public class HierarchyTelemetry : HierarchyItem
{
    public TelemetryMetadata Metadata;
}
