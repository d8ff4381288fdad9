/*
 * Holds the settings and drag state for selecting a zoom region on a chart that shares its object
 * with a TelemetryGraph: the chart, zoom-in and zoom-out images, a selection box, a minimum marker
 * size of 5 pixels, and a four-corner buffer for world corners.
 */
using ChartAndGraph;
using UnityEngine;

namespace EVRAFEN.Telemetry
{
    [RequireComponent(typeof(TelemetryGraph))]
    public class GraphZoomSelection : MonoBehaviour
    {
        private TelemetryGraph telemetryGraph;
        [SerializeField] private GraphChartBase graph;
        [SerializeField] private GameObject zoomInImg;
        [SerializeField] private GameObject zoomOutImg;
        [SerializeField] RectTransform zoomBox;
        private const int minMarkerPixels = 5;
        private CustomChartPointer pointer;

        bool isDown;
        Vector2 start;
        Vector2 pointerPosStart;
        bool isUp = true;
        Vector3[] graphWorldCorners = new Vector3[4];

        bool wasZoomDraggingIn;
        bool zoomIsDraggingIn;
        public bool IsEnabled { get; set; } = true;
        internal bool IsBoolMode { get; set; }
    }
}
