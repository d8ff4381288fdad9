/*
 * Lets buttons and the right mouse button move the view of a chart that sits on the same object as
 * a TelemetryGraph. Zoom buttons halve or double the horizontal or vertical view size around its
 * centre, and pan buttons shift the view by a quarter of its size. Each of these turns off the
 * chart's automatic view and then redraws through TelemetryGraph.ShowGraph. Update tracks a
 * right-button hold over the chart in panStarted and switches the chart's own panning off for its
 * duration, while ToggleButtons and SetBooleanMode change which controls can be used or seen.
 */
using ChartAndGraph;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace EVRAFEN.Telemetry
{
    // This component controls every graph's ability to zoom into different areas on the graph's views
    [RequireComponent(typeof(TelemetryGraph))]
    public class GraphNavigation : MonoBehaviour
    {
        private TelemetryGraph telemetryGraph;

        [SerializeField] private Button xZoomInBtn;
        [SerializeField] private Button xZoomOutBtn;
        [SerializeField] private Button xZoomResetBtn;
        [SerializeField] private Button yZoomInBtn;
        [SerializeField] private Button yZoomOutBtn;
        [SerializeField] private Button yZoomResetBtn;
        [SerializeField] private Button yZoomNominalResetBtn;
        [SerializeField] private Button panLeftBtn;
        [SerializeField] private Button panRightBtn;
        [SerializeField] private Button panUpBtn;
        [SerializeField] private Button panDownBtn;
        [SerializeField] private GraphChart graph;
        /// <summary>
        /// Taken from the chart's object in Awake; its IsOut flag decides whether a right-click
        /// starts a hold.
        /// </summary>
        private CustomChartPointer chartPointer;
        const int zoomChange = 2;
        /// <summary>
        /// Pan moves the view by its size divided by this, e.g. a view 100 wide shifts by 25.
        /// </summary>
        const int panChangeStep = 4;
        bool panStarted;

        enum PanDirection
        {
            Left,
            Right,
            Up,
            Down
        }

        /// <summary>
        /// Looks up the graph components and wires each zoom and pan button to ZoomX, ZoomY or Pan
        /// with its fixed argument.
        /// </summary>
        private void Awake()
        {
            telemetryGraph = GetComponent<TelemetryGraph>();
            chartPointer = graph.GetComponent<CustomChartPointer>();
            xZoomInBtn.onClick.AddListener(() => { ZoomX(true); });
            xZoomOutBtn.onClick.AddListener(() => { ZoomX(false); });
            yZoomInBtn.onClick.AddListener(() => { ZoomY(true); });
            yZoomOutBtn.onClick.AddListener(() => { ZoomY(false); });
            panLeftBtn.onClick.AddListener(() => { Pan(PanDirection.Left); });
            panRightBtn.onClick.AddListener(() => { Pan(PanDirection.Right); });
            panUpBtn.onClick.AddListener(() => { Pan(PanDirection.Up); });
            panDownBtn.onClick.AddListener(() => { Pan(PanDirection.Down); });
        }

        /// <summary>
        /// A right-button press counts only while the pointer is over the chart and no hold is
        /// running; the release is caught wherever the pointer is, and that restores the chart's
        /// horizontal and vertical panning.
        /// </summary>
        void Update()
        {
            if (!chartPointer.IsOut && !panStarted && Input.GetMouseButtonDown(1))
            {
                panStarted = true;
                graph.HorizontalPanning = false;
                graph.VerticalPanning = false;
            }
            if (panStarted && Input.GetMouseButtonUp(1))
            {
                panStarted = false;
                graph.HorizontalPanning = true;
                graph.VerticalPanning = true;
            }
        }

        /// <summary>
        /// Toggle the interactable state of each zoom and pan button.
        /// </summary>
        /// <param name="isInteractable">Boolean: Determines whether buttons are interactable or not.</param>
        public void ToggleButtons(bool isInteractable)
        {
            xZoomInBtn.interactable = isInteractable;
            xZoomOutBtn.interactable = isInteractable;
            yZoomInBtn.interactable = isInteractable;
            yZoomOutBtn.interactable = isInteractable;
            panLeftBtn.interactable = isInteractable;
            panRightBtn.interactable = isInteractable;
            panUpBtn.interactable = isInteractable;
            panDownBtn.interactable = isInteractable;
        }

        /// <summary>
        /// Zooming in halves the size and then scrolls by half the new size, e.g. size 100 at
        /// scroll 0 becomes size 50 at scroll 25, the middle of the old 0 to 100 view. Zooming out
        /// scrolls back by half the current size before doubling, so it undoes a zoom in exactly.
        /// Swapping the two steps in either branch would move the view off-centre.
        /// </summary>
        private void ZoomX(bool zoomIn)
        {
            //stop automatic horizontal alignment when zooming
            graph.DataSource.AutomaticHorizontalView = false;
            // The vertical automatic view is turned off as well, so the other axis also stays
            // where it is.
            graph.DataSource.AutomaticVerticallView = false;
            if (zoomIn)
            {
                // Zoom in to the middle of the current view.
                graph.DataSource.HorizontalViewSize = graph.DataSource.HorizontalViewSize / 2;
                graph.HorizontalScrolling = graph.HorizontalScrolling + graph.DataSource.HorizontalViewSize / 2;
            }
            else
            {
                // Zoom out and scroll the view back.
                graph.HorizontalScrolling = graph.HorizontalScrolling - graph.DataSource.HorizontalViewSize / 2;
                graph.DataSource.HorizontalViewSize = graph.DataSource.HorizontalViewSize * 2;
            }
            telemetryGraph.ShowGraph();
        }

        /// <summary>
        /// Same halving and doubling as ZoomX, applied to the vertical view size and scrolling.
        /// </summary>
        private void ZoomY(bool zoomIn)
        {
            //stop automatic vertical alignment when zooming
            graph.DataSource.AutomaticHorizontalView = false;
            graph.DataSource.AutomaticVerticallView = false;
            if (zoomIn)
            {
                // Zoom in to the middle of the current view.
                graph.DataSource.VerticalViewSize = graph.DataSource.VerticalViewSize / 2;
                graph.VerticalScrolling = graph.VerticalScrolling + graph.DataSource.VerticalViewSize / 2;
            }
            else
            {
                // Zoom out and scroll the view back.
                graph.VerticalScrolling = graph.VerticalScrolling - graph.DataSource.VerticalViewSize / 2;
                graph.DataSource.VerticalViewSize = graph.DataSource.VerticalViewSize * 2;
            }
            telemetryGraph.ShowGraph();
        }

        /// <summary>
        /// Only the panned axis loses its automatic view; up raises vertical scrolling and down
        /// lowers it, and left and right do the same horizontally.
        /// </summary>
        private void Pan(PanDirection panDirection)
        {
            switch (panDirection)
            {
                case PanDirection.Left:
                    graph.DataSource.AutomaticHorizontalView = false;
                    graph.HorizontalScrolling = graph.HorizontalScrolling - graph.DataSource.HorizontalViewSize / panChangeStep;
                    break;
                case PanDirection.Right:
                    graph.DataSource.AutomaticHorizontalView = false;
                    graph.HorizontalScrolling = graph.HorizontalScrolling + graph.DataSource.HorizontalViewSize / panChangeStep;
                    break;
                case PanDirection.Up:
                    graph.DataSource.AutomaticVerticallView = false;
                    graph.VerticalScrolling = graph.VerticalScrolling + graph.DataSource.VerticalViewSize/ panChangeStep;
                    break;
                case PanDirection.Down:
                    graph.DataSource.AutomaticVerticallView = false;
                    graph.VerticalScrolling = graph.VerticalScrolling - graph.DataSource.VerticalViewSize / panChangeStep;
                    break;
            }
            telemetryGraph.ShowGraph();
        }

        /// <summary>
        /// Hides the vertical zoom, reset and up/down pan buttons when true and shows them when
        /// false; horizontal controls stay visible either way.
        /// </summary>
        public void SetBooleanMode(bool isBoolMode)
        {
            yZoomInBtn.gameObject.SetActive(!isBoolMode);
            yZoomOutBtn.gameObject.SetActive(!isBoolMode);
            yZoomResetBtn.gameObject.SetActive(!isBoolMode);
            yZoomNominalResetBtn.gameObject.SetActive(!isBoolMode);
            panUpBtn.gameObject.SetActive(!isBoolMode);
            panDownBtn.gameObject.SetActive(!isBoolMode);
        }
    }
}
