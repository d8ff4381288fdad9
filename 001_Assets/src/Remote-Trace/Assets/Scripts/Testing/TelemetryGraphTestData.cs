/*
 * Holds fixed sample values for a telemetry graph: an ID, a name, a line thickness and a plot
 * point size.
 */
using UnityEngine;

namespace EVRAFEN.Telemetry
{
    public class TelemetryGraphTestData : MonoBehaviour
    {
        private TelemetryGraph telemetryGraph;
        private bool stretchFill;
        string telemID = "test-telemetry-id";
        string telemName = "Test_Telemetry_Name";
        int lineThickenss = 3;
        int plotPointSize = 8;
    }
}
