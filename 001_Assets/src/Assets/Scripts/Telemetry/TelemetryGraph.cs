/*
 * Shows one telemetry channel as an interactive chart panel, with shaded nominal, warning and
 * alert bands, out-of-view arrows, zoom presets, a description popup and a preferences window.
 * InitializeGraph has to run first: it wires the UI listeners, builds the line and point materials
 * and creates the chart category. AddToPointList then loads samples into Elements, and SetupGraph
 * applies the channel metadata. ShowGraph and the zoom methods turn Elements into the drawn
 * points. When more than maxDataPoints samples fall inside the view, drawing switches from chart
 * points to the TelemetryTextureGraph image, and Update moves that image while the user drags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ChartAndGraph;
using EVRAFEN.Tweening;
using TMPro;
using EVRAFEN.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EVRAFEN.Telemetry
{
    /// <summary>
    /// A MonoBehaviour that ties one chart to one telemetry channel. It reads the required
    /// TelemetryTextureGraph and Widget components, and also the GraphNavigation and
    /// GraphZoomSelection components on the same object, so those have to be present too.
    /// </summary>
    [RequireComponent(typeof(TelemetryTextureGraph))]
    [RequireComponent(typeof(Widget))]
    internal class TelemetryGraph : MonoBehaviour
    {
        /// <summary>
        /// Describes a graph to outside code: which component it is, the telemetry name, satellite,
        /// metadata and colour. Index and SetVisible act on the graph's transform and GameObject,
        /// not on the struct itself.
        /// </summary>
        internal struct GraphProperties
        {
            public TelemetryGraph Graph;
            public string TelemetryName;
            public Satellite Satellite;
            public TelemetryMetadata Metadata;
            public Color GraphColor;

            /// <summary>
            /// Position among siblings in the parent layout, read live from the transform each time
            /// it is accessed.
            /// </summary>
            public int Index => this.Graph.transform.GetSiblingIndex();

            public void SetVisible(bool isVisible)
            {
                this.Graph.gameObject.SetActive(isVisible);
            }
        }

        /// <summary>
        /// One sample: a timestamp plus a numeric value. Booleans and ON/OFF strings are stored as
        /// boolOnValue or boolOffValue.
        /// </summary>
        internal struct Element
        {
            public Element(DateTime time, double value)
            {
                Time = time;
                Value = value;
            }

            public DateTime Time;
            public double Value;

        }

        [Header("Templates")]
        [SerializeField] Material lineMaterialTemplate;
        [SerializeField] Material pointMaterialTemplate;
        [SerializeField] ChartItemEffect pointHover;

        [Header("Tweening")]
        [SerializeField] HighlightBackground backgroundHighlight;


        [Header("Graph Labels")]
        [SerializeField] TMP_Text title;
        [SerializeField] TMP_Text units;


        [Header("Zoom Presets")]
        [SerializeField] Button xZoomResetBtn;
        [SerializeField] Button yZoomResetBtn;
        [SerializeField] Button yZoomNominalResetBtn;

        [Header("Description")]
        [SerializeField] EventTrigger descriptionTrigger;
        [SerializeField] GameObject descriptionPanel;
        [SerializeField] TMP_Text description;

        /// <summary>
        /// Fetched with GetComponent in Initialize, so it needs no serialized reference.
        /// </summary>
        [Header("Texture")]
        TelemetryTextureGraph textureGraph;

        [Header("Range Areas")]
        [SerializeField] GraphChartBase graph;
        [SerializeField] RectTransform rangePanel;
        [SerializeField] RectTransform nominalArea;
        [SerializeField] RectTransform warningAreaTop;
        [SerializeField] RectTransform warningAreaBottom;
        [SerializeField] RectTransform alertAreaTop;
        [SerializeField] RectTransform alertAreaBottom;
        [SerializeField] RectTransform outOfTimeRangeLeft;
        [SerializeField] RectTransform outOfTimeRangeRight;
        /// <summary>
        /// Size of the range panel. Initialize sets these in world scale; UpdateRangeLines and
        /// UpdateTimeRangeBounds later overwrite them with the unscaled rect size.
        /// </summary>
        float graphWidth;
        float graphHeight;
        CustomChartPointer chartPointer;

        [Header("Range Values")]
        [SerializeField] GameObject warningTopPanel;
        [SerializeField] GameObject warningBottomPanel;
        [SerializeField] GameObject alertTopPanel;
        [SerializeField] GameObject alertBottomPanel;
        [SerializeField] TextMeshProUGUI warningTopValue;
        [SerializeField] TextMeshProUGUI warningBottomValue;
        [SerializeField] TextMeshProUGUI alertTopValue;
        [SerializeField] TextMeshProUGUI alertBottomValue;
        [SerializeField] GameObject noDataAvailablePanel;
        [SerializeField] GameObject loadingDataPanel;

        [Header("Options")]
        [SerializeField] Button preferencesBtn;
        [SerializeField] GameObject preferencesWindow;
        [SerializeField] Toggle displayRangeValues;
        [SerializeField] Toggle displayScientificNotation;
        /// <summary>
        /// Mirrors the displayRangeValues toggle so SetupGraph and UpdateRangeLines can decide
        /// which value labels to show.
        /// </summary>
        bool isDisplayingRangeValues = false;
        /// <summary>
        /// Set by AddToPointList from the last value it converted. SetupGraph, ZoomYReset,
        /// UpdateRangeLines and the texture renderer read it to switch into On/Off display.
        /// </summary>
        bool isBoolGraph = false;

        [Header("Data Outside Range Arrows")]
        [SerializeField] GameObject upArrow;
        [SerializeField] GameObject downArrow;
        [SerializeField] GameObject leftArrow;
        [SerializeField] GameObject rightArrow;

        /// <summary>
        /// Gates the pointer handling in Update, the zoom presets and UpdateGraphDataUI.
        /// ToggleGraphContainsData sets it.
        /// </summary>
        bool graphContainsData = false;

        internal event UnityAction OnGraphEntered;
        internal event UnityAction OnGraphExited;

        /// <summary>
        /// Chart heights for Off and On samples. ZoomYReset labels exactly these two values and
        /// frames the vertical view from 0 to 1 around them.
        /// </summary>
        const double boolOffValue = 0.1;
        const double boolOnValue = 0.9;

        [Header("Remove Button")]
        [SerializeField] Button removeBtn;

        internal GraphProperties Properties;

        string categoryName = "";

        /// <summary>
        /// Every sample of the channel, kept in time order by SortElementsByTime. ShowGraph picks
        /// the subset that is actually drawn from this list.
        /// </summary>
        internal List<Element> Elements = new List<Element>();
        /// <summary>
        /// Point budget for interactive drawing. When more samples than this fall inside the view,
        /// ShowGraph renders to the texture graph instead.
        /// </summary>
        const int maxDataPoints = 3000;
        /// <summary>
        /// True while the texture renderer is drawing instead of the chart. ShowGraph uses it to
        /// switch modes once, and Update uses it to decide whether dragging moves the texture.
        /// </summary>
        bool isTextureGraphVisible = false;

        /// <summary>
        /// The range is divided by this value, so 10 adds one tenth of the data range as padding
        /// above and below.
        /// </summary>
        const double yAutoScaleBufferPercent = 10; // 10 percent buffer

        /// <summary>
        /// Finds the components, records sizes, registers every button, toggle and hover listener,
        /// and puts the panel in its starting state with the loading panel shown. Each call adds
        /// listeners again, so it should follow either a fresh object or ResetGraph, which removes
        /// them.
        /// </summary>
        private void Initialize()
        {
            textureGraph = GetComponent<TelemetryTextureGraph>();
            textureGraph.Init();

            chartPointer = graph.GetComponent<CustomChartPointer>();
            // Width and height are multiplied by lossyScale, so these start out in world units.
            graphWidth = rangePanel.rect.width;
            graphWidth *= rangePanel.lossyScale.x;
            graphHeight = rangePanel.rect.height;
            graphHeight *= rangePanel.lossyScale.y;

            // Stores the chart's width and height ratios as a fraction of this panel's size.
            // UpdateGraphRatio multiplies new panel sizes by these fractions so the chart keeps
            // the same proportion.
            Rect parentRect = GetComponent<RectTransform>().rect;
            graphAspectRatio.x = (graph.WidthRatio / parentRect.width);
            graphAspectRatio.y = (graph.HeightRatio / parentRect.height);

            // The X and Y presets recompute the view and then redraw. ZoomToNominalRange redraws
            // on its own, and only when the metadata has a range.
            xZoomResetBtn.onClick.AddListener(() =>
            {
                ZoomXReset();
                ShowGraph();
            });
            yZoomResetBtn.onClick.AddListener(() =>
            {
                ZoomYReset();
                ShowGraph();
            });
            yZoomNominalResetBtn.onClick.AddListener(() =>
            {
                ZoomToNominalRange();
            });
            displayRangeValues.onValueChanged.AddListener(a =>
            {
                ToggleDisplayRangeValues(displayRangeValues.isOn);
            });
            displayScientificNotation.onValueChanged.AddListener(a =>
            {
                ToggleScientificNotation(displayScientificNotation.isOn);
            });

            // Removing the graph resets it before the widget layout takes it away, so its
            // listeners and chart category are released first.
            removeBtn.onClick.AddListener(RemoveGraph);

            SetRangeShadingColors();
            leftArrow.SetActive(false);
            rightArrow.SetActive(false);
            upArrow.SetActive(false);
            downArrow.SetActive(false);

            //set preference toggles to default false
            displayRangeValues.isOn = false;
            // The toggles are set after their listeners are registered, so setting them also runs
            // the hide and format handlers.
            displayScientificNotation.isOn = false;

            // The preferences button flips the window's visibility; the window starts hidden.
            preferencesBtn.onClick.AddListener(() => { preferencesWindow.SetActive(!preferencesWindow.activeSelf); });
            preferencesWindow.SetActive(false);

            //fix for description text appearing by itself, it will be toggled on by hovering over the title
            var pointerEnter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            // The title's EventTrigger gets enter and exit entries that show and hide the
            // description. The entries are added again on each Initialize, which is why ResetGraph
            // clears the trigger list.
            pointerEnter.callback.AddListener(delegate (BaseEventData eventData) { ToggleDescription(true); });

            var pointerExit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            pointerExit.callback.AddListener(delegate (BaseEventData eventData) { ToggleDescription(false); });

            descriptionTrigger.triggers.Add(pointerEnter);
            descriptionTrigger.triggers.Add(pointerExit);

            ToggleDescription(false);
            // Stays visible until DelayedShowGraph hides it one frame after data is drawn, or
            // until ToggleGraphContainsData or AddToPointList reports that no data exists.
            loadingDataPanel.SetActive(true);
        }

        private void RemoveGraph()
        {
            ResetGraph();
            WidgetLayout.Instance.RemoveWidget(GetComponent<Widget>(), true);
        }

        /// <summary>
        /// Undoes InitializeGraph. It clears the samples, removes the chart category and removes
        /// every listener that Initialize added, so the graph can be initialized again without
        /// handlers firing twice.
        /// </summary>
        public void ResetGraph()
        {
            ClearData();
            graph.DataSource.RemoveCategory(categoryName);
            loadingDataPanel.SetActive(true);

            //remove button listeners
            xZoomResetBtn.onClick.RemoveAllListeners();
            yZoomResetBtn.onClick.RemoveAllListeners();
            yZoomNominalResetBtn.onClick.RemoveAllListeners();
            displayRangeValues.onValueChanged.RemoveAllListeners();
            displayScientificNotation.onValueChanged.RemoveAllListeners();
            removeBtn.onClick.RemoveAllListeners();
            preferencesBtn.onClick.RemoveAllListeners();
            descriptionTrigger.triggers.Clear();
        }

        /// <summary>
        /// All bands are drawn at 10% alpha so the data line stays readable through them: green for
        /// nominal, yellow for warning, red for alert. The out-of-time-range masks are dark grey at
        /// 80% alpha.
        /// </summary>
        private void SetRangeShadingColors()
        {
            nominalArea.GetComponent<Image>().color = new Color(0.0f, 1.0f, 0.0f, 0.1f);
            warningAreaTop.GetComponent<Image>().color = new Color(1.0f, 1.0f, 0.0f, 0.1f);
            warningAreaBottom.GetComponent<Image>().color = new Color(1.0f, 1.0f, 0.0f, 0.1f);
            alertAreaTop.GetComponent<Image>().color = new Color(1.0f, 0.0f, 0f, 0.1f);
            alertAreaBottom.GetComponent<Image>().color = new Color(1.0f, 0.0f, 0.0f, 0.1f);
            outOfTimeRangeLeft.GetComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f, 0.8f);
            outOfTimeRangeRight.GetComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f, 0.8f);
        }

        /// <summary>
        /// Runs each frame only while data is loaded. It tracks the pointer crossing the chart edge
        /// to raise the hover events, and handles left-button dragging, which shifts the texture
        /// image live and then redraws at the new position when the drag ends.
        /// </summary>
        private void Update()
        {
            if (graphContainsData)
            {
                // When the pointer leaves during a drag, the drag ends here: the texture offset is
                // cleared and the graph is redrawn. NonHovered and OnGraphExited are raised on
                // every exit.
                if (!chartPointerWasOut && chartPointer.IsOut)
                {
                    if (panStarted)
                    {
                        panStarted = false;
                        textureGraph.OffsetTexture(Vector2.zero);
                        ShowGraph();
                    }
                    graph.NonHovered?.Invoke();
                    OnGraphExited?.Invoke();
                }

                // On a change of pointer state, Exited is raised if the pointer is now out and the
                // left button is up. Any other change, including leaving with the button held,
                // raises Entered. The stored state is then updated, so each crossing is handled
                // once.
                if (chartPointer.IsOut != chartPointerWasOut)
                {
                    if (chartPointer.IsOut && !Input.GetMouseButton(0))
                    {
                        OnGraphExited?.Invoke();
                    }
                    else
                    {
                        OnGraphEntered?.Invoke();
                    }
                    chartPointerWasOut = chartPointer.IsOut;
                }

                // The pointer movement since the drag began is divided by the graph size and the
                // lossy scale, giving an offset as a fraction of the graph. For example, a 50
                // pixel drag over a 500 unit graph at scale 1 gives 0.1. Only the texture mode is
                // moved this way.
                if (panStarted && isTextureGraphVisible)
                {
                    Vector2 pointerOffset = pointerPosStart - chartPointer.ScreenPosition;
                    Vector2 dimensions = textureGraph.GetGraphDimensions();
                    pointerOffset.x /= dimensions.x;
                    pointerOffset.y /= dimensions.y;
                    pointerOffset /= textureGraph.GetGraphLossyScale();

                    textureGraph.OffsetTexture(pointerOffset);
                }

                // A drag can only begin with a press inside the chart. The press position is the
                // reference for the offsets above.
                if (!chartPointer.IsOut && !panStarted && Input.GetMouseButtonDown(0))
                {
                    panStarted = true;
                    pointerPosStart = chartPointer.ScreenPosition;
                }

                // Releasing the button ends the drag, clears the texture offset and rebuilds the
                // drawn data for the current view.
                if (panStarted && Input.GetMouseButtonUp(0))
                {
                    panStarted = false;
                    textureGraph.OffsetTexture(Vector2.zero);
                    ShowGraph();
                }
                // While dragging, the bands and arrows are recomputed every frame so they follow
                // the moving view.
                if (panStarted)
                {
                    UpdateGraphDataUI();
                }
            }
        }

        public string GetName()
        {
            return Properties.TelemetryName;
        }

        private void ToggleDescription(bool visible)
        {
            descriptionPanel.SetActive(visible);
        }

        private void ToggleDisplayRangeValues(bool display)
        {
            isDisplayingRangeValues = display;
            warningTopPanel.SetActive(display);
            warningBottomPanel.SetActive(display);
            alertTopPanel.SetActive(display);
            alertBottomPanel.SetActive(display);
        }

        /// <summary>
        /// Rewrites the four range value labels and the chart's axis number format. With scientific
        /// notation, 12345 shows as 1.23e4 in the labels. An empty format gives the default
        /// ToString output. The warning labels show the nominal bounds, because warning bands begin
        /// where nominal ends.
        /// </summary>
        private void ToggleScientificNotation(bool scientificNotation)
        {
            if (metadata != null)
            {
                var format = scientificNotation ? "0.00e0" : "";
                warningTopValue.text = metadata.NominalMax.ToString(format);
                warningBottomValue.text = metadata.NominalMin.ToString(format);
                alertTopValue.text = metadata.AlertMax.ToString(format);
                alertBottomValue.text = metadata.AlertMin.ToString(format);
            }
            graph.CustomNumberFormat = scientificNotation ? "{0:0.##e0}" : "";
        }

        /// <summary>
        /// Only starts the background tween when the graph's own GameObject is active.
        /// </summary>
        internal void HighlightGraph()
        {
            if(gameObject.activeSelf)
            {
                backgroundHighlight.StartTween();
            }
        }

        /// <summary>
        /// Does nothing without data. Otherwise it fits both axes to the samples and redraws.
        /// </summary>
        internal void ZoomAutoCalculate()
        {
            if (graphContainsData == false)
            { return; }

            ZoomXReset();
            ZoomYReset();
            ShowGraph();
        }

        /// <summary>
        /// Frames the nominal band, or the alert band when the nominal pair is incomplete, with a
        /// one-tenth margin on each side. Example: nominal 20 to 30 gives range 10 and buffer 1, so
        /// scrolling is 19 and the view size is 12, showing 19 to 31. If neither pair is complete,
        /// nothing changes.
        /// </summary>
        internal void ZoomToNominalRange()
        {
            if (graphContainsData == false)
            { return; }

            double bottom = 0;
            double range = 0;
            bool isSetToNominal = false;
            if (metadata.NominalMinSet && metadata.NominalMaxSet)
            {
                range = metadata.NominalMax - metadata.NominalMin;
                bottom = metadata.NominalMin;
                isSetToNominal = true;
            }
            else if (metadata.AlertMinSet && metadata.AlertMaxSet)
            {
                range = metadata.AlertMax - metadata.AlertMin;
                bottom = metadata.AlertMin;
                isSetToNominal = true;
            }

            if (isSetToNominal)
            {
                double buffer = range / yAutoScaleBufferPercent;
                graph.VerticalScrolling = bottom - buffer;
                graph.DataSource.VerticalViewSize = range + (2 * buffer);
                ShowGraph();
            }
        }

        /// <summary>
        /// Fits the horizontal view to the earliest and latest sample, using the filtered list when
        /// one exists. It needs at least one element, because LINQ Min and Max throw on an empty
        /// list.
        /// </summary>
        private void ZoomXReset()
        {
            List<Element> elementsAll = filteredElements ?? Elements;
            var xMin = elementsAll.Min(element => ChartDateUtility.DateToValue(element.Time));
            var xMax = elementsAll.Max(element => ChartDateUtility.DateToValue(element.Time));
            var range = xMax - xMin;

            // All samples share one timestamp, so a width of zero is replaced by a two-minute
            // window that starts one minute before that time.
            if (range == 0)
            {
                graph.HorizontalScrolling = xMax - ChartDateUtility.TimeSpanToValue(new TimeSpan(0, 1, 0));
                graph.DataSource.HorizontalViewSize = ChartDateUtility.TimeSpanToValue(new TimeSpan(0, 2, 0));
            }
            else
            {
                graph.HorizontalScrolling = xMin;
                graph.DataSource.HorizontalViewSize = xMax - xMin;
            }
        }

        /// <summary>
        /// Fits the vertical view to the sample values with a one-tenth margin. Example: values 0
        /// to 50 give a buffer of 5, scrolling -5 and size 60. Like ZoomXReset, it needs at least
        /// one element.
        /// </summary>
        private void ZoomYReset()
        {
            List<Element> elementsAll = filteredElements ?? Elements;
            var yMin = elementsAll.Min(element => element.Value);
            var yMax = elementsAll.Max(element => element.Value);
            var range = yMax - yMin;
            // A flat line would give a zero-height view, so a window one unit tall is centred on
            // the value, for example 4.5 to 5.5 for a constant 5.
            if (range == 0.0)
            {
                graph.VerticalScrolling = yMax - 0.5;
                graph.DataSource.VerticalViewSize = 1.0;
            }
            else
            {
                double buffer = range / yAutoScaleBufferPercent;
                graph.VerticalScrolling = yMin - buffer;
                graph.DataSource.VerticalViewSize = (2 * buffer) + range;
            }
            // Boolean graphs override the fit. The two levels are labelled Off and On, and
            // scrolling -0.1 plus origin 0.1 puts the bottom of the view at 0, so the view spans 0
            // to 1. The range bands are hidden because min and max limits do not apply.
            if (isBoolGraph)
            {
                graph.VerticalValueToStringMap[boolOffValue] = "Off";
                graph.VerticalValueToStringMap[boolOnValue] = "On";
                graph.VerticalScrolling = -0.1;
                graph.DataSource.VerticalViewOrigin = boolOffValue;
                graph.DataSource.VerticalViewSize = 1;
                graph.GetComponent<VerticalAxis>().MainDivisions.UnitsPerDivision = 0.8f;
                graph.GetComponent<VerticalAxis>().MainDivisions.Messure = ChartDivisionInfo.DivisionMessure.FixedCount;
                graph.GetComponent<VerticalAxis>().SubDivisions.Total = 0;

                nominalArea.gameObject.SetActive(false);
                warningAreaTop.gameObject.SetActive(false);
                warningAreaBottom.gameObject.SetActive(false);
                alertAreaTop.gameObject.SetActive(false);
                alertAreaBottom.gameObject.SetActive(false);

            }
        }

        /// <summary>
        /// Switches the panel between the no-data and usable states. It shows or hides the no-data
        /// panel and enables or disables navigation, zoom selection, the zoom buttons and the
        /// preference toggles. The loading panel is only hidden when no data exists. With data, it
        /// stays up until drawing finishes.
        /// </summary>
        internal void ToggleGraphContainsData(bool isDataAvailable)
        {
            graphContainsData = isDataAvailable;
            noDataAvailablePanel.SetActive(!graphContainsData);
            if (!isDataAvailable)
            {
                loadingDataPanel.SetActive(false);
            }

            GetComponent<GraphNavigation>().ToggleButtons(graphContainsData);
            GetComponent<GraphZoomSelection>().IsEnabled = graphContainsData;
            xZoomResetBtn.interactable = graphContainsData;
            yZoomResetBtn.interactable = graphContainsData;
            yZoomNominalResetBtn.interactable = graphContainsData;
            displayRangeValues.interactable = graphContainsData;
            displayScientificNotation.interactable = graphContainsData;
        }

        Material lineMaterial;
        Material pointMaterial;

        /// <summary>
        /// First step for a new or reset graph. It runs Initialize, names the object and title
        /// after the metadata, builds the materials in the given colour, fills Properties and
        /// registers the chart category with line size 3 and point size 8. categoryName set here is
        /// the key for every later chart call.
        /// </summary>
        internal void InitializeGraph(Satellite satellite, TelemetryMetadata telemetryMetadata, Color color, bool hasData)
        {
            Initialize(); //should only be called here and after ResetGraph(), called again if graph is reset

            name = telemetryMetadata.Name;
            ToggleGraphContainsData(hasData);
            const float lineSize = 3.0f;
            const float pointSize = 8.0f;

            title.text = categoryName = telemetryMetadata.Name;

            CreateMaterials(color);

            Properties = new GraphProperties()
            {
                Graph = this,
                TelemetryName = telemetryMetadata?.Name ?? categoryName,
                Metadata = telemetryMetadata,
                Satellite = satellite,
                GraphColor = color
            };

            graph.DataSource.AddCategory(
                categoryName,
                lineMaterial, lineSize,
                new MaterialTiling(), null,
                false,
                pointMaterial, pointSize,
                true);
        }

        private TelemetryMetadata metadata;

        /// <summary>
        /// Applies channel metadata to labels, description, range bands and zoom preset visibility,
        /// then refreshes the overlays. It reads isBoolGraph, so it reflects whatever samples
        /// AddToPointList loaded before it.
        /// </summary>
        internal void SetupGraph(TelemetryMetadata telemetryMetadata)
        {
            metadata = telemetryMetadata;

            //update units in graph axis label
            if (metadata.Units == "unknown")
            {
                units.gameObject.SetActive(false);
            }
            else
            {
                units.text = metadata.Units;
            }

            //update graph description
            if (!String.IsNullOrEmpty(metadata.Description))
            {
                description.text = metadata.Description;
            }
            else
            {
                description.text = "no description available";
            }

            //set nominal area and parent panel color and visibility
            warningTopPanel.SetActive(isDisplayingRangeValues && metadata.NominalMaxSet);
            warningBottomPanel.SetActive(isDisplayingRangeValues && metadata.NominalMinSet);
            alertTopPanel.SetActive(isDisplayingRangeValues && metadata.AlertMaxSet);
            alertBottomPanel.SetActive(isDisplayingRangeValues && metadata.AlertMinSet);

            // Resets the labels to plain number format whenever new metadata arrives.
            ToggleScientificNotation(false);

            graph.DataSource.Set2DCategoryPrefabs(categoryName, null, pointHover);
            GetComponent<GraphNavigation>().SetBooleanMode(isBoolGraph);
            GetComponent<GraphZoomSelection>().IsBoolMode = isBoolGraph;

            if (metadata != null)
            {
                // The nominal zoom button is hidden when neither the nominal pair nor the alert
                // pair is complete, matching the cases ZoomToNominalRange can handle.
                if ((!metadata.NominalMinSet || !metadata.NominalMaxSet) &&
                    (!metadata.AlertMinSet || !metadata.AlertMaxSet))
                {
                    yZoomNominalResetBtn.gameObject.SetActive(false);
                }
            }
            else
            {
                yZoomNominalResetBtn.gameObject.SetActive(false);
            }

            bool showAlertRanges = metadata.AlertMinSet && metadata.AlertMaxSet;
            nominalArea.gameObject.SetActive(metadata.NominalMinSet && metadata.NominalMaxSet);
            warningAreaTop.gameObject.SetActive(showAlertRanges);
            warningAreaBottom.gameObject.SetActive(showAlertRanges);
            alertAreaTop.gameObject.SetActive(showAlertRanges);
            alertAreaBottom.gameObject.SetActive(showAlertRanges);
            outOfTimeRangeLeft.gameObject.SetActive(filteredElements != null);
            outOfTimeRangeRight.gameObject.SetActive(filteredElements != null);

            SetGraphToBeVisible();
        }

        /// <summary>
        /// Public entry point that refreshes the overlays and hides the loading panel, using
        /// whatever view the chart currently has.
        /// </summary>
        public void SetGraphToBeVisible()
        {
            UpdateGraphDataUI();
        }

        /// <summary>
        /// Refreshes the out-of-view arrows, the range bands and the time bounds for the current
        /// view. It then hides the loading panel on the next frame. Without data it does nothing.
        /// </summary>
        private void UpdateGraphDataUI()
        {
            if (graphContainsData)
            {
                CheckIfAllPointsAreOutsideVisibleRange();
                UpdateRangeLines();
                UpdateTimeRangeBounds();
                //for some reason telling user no data even though it taken off screen, isn't an issue if stopped and entered back in. and then if user does it fast it shows fine
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(DelayedShowGraph());
                }
            }
        }

        /// <summary>
        /// Waits one frame so the chart has drawn before the loading panel disappears.
        /// </summary>
        private IEnumerator DelayedShowGraph()
        {
            yield return null;
            loadingDataPanel.SetActive(false);
        }

        /// <summary>
        /// Same refresh one frame later, for callers that change layout or view and need it to
        /// settle first. The caller has to start it as a coroutine.
        /// </summary>
        public IEnumerator DelayedUpdateGraphDataUI()
        {
            yield return null;
            UpdateGraphDataUI();
        }

        /// <summary>
        /// Shows an arrow pointing toward the data when none of the drawn samples lies inside the
        /// view on that axis. The X check stops at the first sample inside the window. Otherwise
        /// xSetting keeps the side of the last sample, which, since the list is time-sorted, gives
        /// left when all samples are earlier. The Y check stops as soon as a sample is in range or
        /// samples are seen both below and above. An empty list shows no arrows because both
        /// settings stay -1.
        /// </summary>
        private void CheckIfAllPointsAreOutsideVisibleRange()
        {
            bool doCheckx = true;
            bool doChecky = true;
            int xSetting = -1;
            int ySetting = -1;

            xMin = graph.HorizontalScrolling + graph.DataSource.HorizontalViewOrigin;
            xMax = xMin + graph.DataSource.HorizontalViewSize;
            yMin = graph.VerticalScrolling + graph.DataSource.VerticalViewOrigin;
            yMax = yMin + graph.DataSource.VerticalViewSize;
            foreach (var element in visibleElements)
            {
                if (doCheckx)
                {
                    double xValue = ChartDateUtility.DateToValue(element.Time);
                    if (xValue < xMin)
                    {
                        xSetting = 0;
                    }
                    else if (xValue > xMax)
                    {
                        xSetting = 1;
                    }
                    else
                    {
                        doCheckx = false;
                    }
                }

                if (doChecky)
                {
                    if (element.Value < yMin)
                    {
                        if (ySetting == 1)
                        {
                            doChecky = false;
                        }
                        ySetting = 0;
                    }
                    else if (element.Value > yMax)
                    {
                        if (ySetting == 0)
                        {
                            doChecky = false;
                        }
                        ySetting = 1;
                    }
                    else
                    {
                        doChecky = false;
                    }
                }
            }

            leftArrow.SetActive(doCheckx && xSetting == 0);
            rightArrow.SetActive(doCheckx && xSetting == 1);
            downArrow.SetActive(doChecky && ySetting == 0);
            upArrow.SetActive(doChecky && ySetting == 1);
        }

        /// <summary>
        /// Positions the shaded bands for the current vertical view. It skips boolean graphs,
        /// missing metadata and metadata with no limits. Bands use the unscaled rect height because
        /// anchoredPosition and sizeDelta are in local units.
        /// </summary>
        private void UpdateRangeLines()
        {
            if (isBoolGraph) { return; }
            if (metadata == null) { return; }
            if (metadata.NominalMinSet == false && metadata.NominalMaxSet == false &&
                metadata.AlertMinSet == false && metadata.AlertMaxSet == false) { return; }

            graphHeight = rangePanel.rect.height;

            yMin = graph.VerticalScrolling + graph.DataSource.VerticalViewOrigin;
            yMax = yMin + graph.DataSource.VerticalViewSize;

            double top = 0;
            double bottom = 0;

            // The nominal band runs between the nominal bounds, falling back to the alert bound on
            // each side. It is hidden when either side has neither.
            nominalArea.gameObject.SetActive(true);
            if (metadata.NominalMinSet)
            {
                bottom = metadata.NominalMin;
            }
            else if (metadata.AlertMinSet)
            {
                bottom = metadata.AlertMin;
            }
            else
            {
                nominalArea.gameObject.SetActive(false);
            }

            if (metadata.NominalMaxSet)
            {
                top = metadata.NominalMax;
            }
            else if (metadata.AlertMaxSet)
            {
                top = metadata.AlertMax;
            }
            else
            {
                nominalArea.gameObject.SetActive(false);
            }

            PositionAndScaleVerticalRange(nominalArea, top, bottom);
            // Warning bands span from a nominal bound out to the matching alert bound. Alert bands
            // run from the alert bound to the edge of the view, so they stretch to fill the rest
            // of the visible range.
            PositionAndScaleVerticalRange(warningAreaBottom, metadata.NominalMin, metadata.AlertMin);
            PositionAndScaleVerticalRange(warningAreaTop, metadata.AlertMax, metadata.NominalMax);
            PositionAndScaleVerticalRange(alertAreaBottom, metadata.AlertMin, yMin);
            PositionAndScaleVerticalRange(alertAreaTop, yMax, metadata.AlertMax);

            warningAreaTop.gameObject.SetActive(metadata.NominalMaxSet);
            warningAreaBottom.gameObject.SetActive(metadata.NominalMinSet);
            alertAreaTop.gameObject.SetActive(metadata.AlertMaxSet);
            alertAreaBottom.gameObject.SetActive(metadata.AlertMinSet);

            // A value label shows only when range values are enabled and its bound lies strictly
            // inside the visible vertical range, so labels never sit beyond the chart edge.
            warningTopPanel.SetActive(isDisplayingRangeValues && metadata.NominalMax > yMin && metadata.NominalMax < yMax);
            warningBottomPanel.SetActive(isDisplayingRangeValues && metadata.NominalMin > yMin && metadata.NominalMin < yMax);
            alertTopPanel.SetActive(isDisplayingRangeValues && metadata.AlertMax > yMin && metadata.AlertMax < yMax);
            alertBottomPanel.SetActive(isDisplayingRangeValues && metadata.AlertMin > yMin && metadata.AlertMin < yMax);
        }

        /// <summary>
        /// Only runs when a filtered list exists. It refreshes graphWidth and the horizontal view
        /// bounds from the chart, and converts the stored time range to chart values.
        /// </summary>
        private void UpdateTimeRangeBounds()
        {
            if (filteredElements == null) { return; }

            graphWidth = rangePanel.rect.width;
            xMin = graph.HorizontalScrolling + graph.DataSource.HorizontalViewOrigin;
            xMax = xMin + graph.DataSource.HorizontalViewSize;

            var start = ChartDateUtility.DateToValue(timeRange.Item1);
            var end = ChartDateUtility.DateToValue(timeRange.Item2);
        }

        /// <summary>
        /// Places a band between two data values. Both are transformed against the view range,
        /// clamped to 0..1 and used as fractions of the panel height. If they come out as 0.2 and
        /// 0.6 on a 200 high panel, the band sits at y 40 with sizeDelta.y of -0.6 times 200, which
        /// is -120. For a band stretched to the panel height, that leaves it 80 tall.
        /// </summary>
        private void PositionAndScaleVerticalRange(RectTransform rangeArea, double top, double bottom)
        {
            var bottomVal = (float)MathUtils.LinearTransform(bottom, yMin, yMax, 0, 1);
            var topVal = (float)MathUtils.LinearTransform(top, yMin, yMax, 0, 1);

            bottomVal = Mathf.Clamp01(bottomVal);
            var topVal2 = Mathf.Clamp01(topVal);

            float rangePosY = bottomVal * graphHeight;
            float scale = topVal2 - bottomVal;

            rangeArea.anchoredPosition = new Vector2(0, rangePosY);
            rangeArea.sizeDelta = new Vector2(rangeArea.sizeDelta.x, -(1 - scale) * graphHeight);
        }

        /// <summary>
        /// Horizontal counterpart of PositionAndScaleVerticalRange. It uses the xMin..xMax view
        /// bounds and graphWidth, and sets x position and sizeDelta.x.
        /// </summary>
        private void PositionAndScaleHorizontalRange(RectTransform rangeArea, double left, double right)
        {
            var leftVal = (float)MathUtils.LinearTransform(left, xMin, xMax, 0, 1);
            var rightVal = (float)MathUtils.LinearTransform(right, xMin, xMax, 0, 1);

            leftVal = Mathf.Clamp01(leftVal);
            var rightValClamped = Mathf.Clamp01(rightVal);

            float rangePosX = leftVal * graphWidth;
            float scale = rightValClamped - leftVal;

            rangeArea.anchoredPosition = new Vector2(rangePosX, 0);
            rangeArea.sizeDelta = new Vector2(-(1 - scale) * graphWidth, rangeArea.sizeDelta.y);
        }

        /// <summary>
        /// Creates separate line and point materials from the templates on the chart's gradient
        /// shader, with both gradient ends set to one colour so lines are solid. The point colour
        /// has saturation divided by 1.5 and value doubled, for example S 0.9 V 0.4 becomes S 0.6 V
        /// 0.8, so points stand out against the line. The texture renderer gets the same two
        /// colours.
        /// </summary>
        private void CreateMaterials(Color color)
        {
            lineMaterial = new Material(Shader.Find("Chart/Canvas/Gradient"));
            lineMaterial.CopyPropertiesFromMaterial(lineMaterialTemplate);

            lineMaterial.SetColor("_ColorFrom", color);
            lineMaterial.SetColor("_ColorTo", color);

            pointMaterial = new Material(Shader.Find("Chart/Canvas/Gradient"));
            pointMaterial.CopyPropertiesFromMaterial(pointMaterialTemplate);
            Color.RGBToHSV(color, out float colorH, out float colorS, out float colorV);
            color = Color.HSVToRGB(colorH, colorS / 1.5f, colorV * 2);
            pointMaterial.SetColor("_ColorFrom", color);
            pointMaterial.SetColor("_ColorTo", color);

            textureGraph.LineColor = lineMaterial.GetColor("_ColorFrom");
            textureGraph.PointColor = pointMaterial.GetColor("_ColorFrom");

        }

        private void SortElementsByTime()
        {
            Elements.Sort((element1, element2) => element1.Time.CompareTo(element2.Time));
        }

        /// <summary>
        /// When set, ShowGraph and the zoom resets use this list instead of Elements, and
        /// SetupGraph shows the out-of-time-range masks.
        /// </summary>
        List<Element> filteredElements;
        ValueTuple<DateTime, DateTime> timeRange;
        /// <summary>
        /// Sets the horizontal view to start at the range's first time and span up to its second,
        /// stores the range for UpdateTimeRangeBounds, and redraws.
        /// </summary>
        internal void FilterByTime(ValueTuple<DateTime, DateTime> range)
        {
            timeRange = range;
            graph.HorizontalScrolling = ChartDateUtility.DateToValue(range.Item1);
            graph.DataSource.HorizontalViewSize = ChartDateUtility.TimeSpanToValue(range.Item2 - range.Item1);
            ShowGraph(filteredElements);
        }

        /// <summary>
        /// Inclusive at both ends. All three times pass through StripMillis before the comparison.
        /// </summary>
        bool IsElementWithinTimeRange(Element element, ValueTuple<DateTime, DateTime> range)
        {
            var elementTime = element.Time.StripMillis();
            var startTime = range.Item1.StripMillis();
            var endTime = range.Item2.StripMillis();
            return elementTime >= startTime && elementTime <= endTime;
        }

        /// <summary>
        /// The samples last chosen by ShowGraph for drawing. CheckIfAllPointsAreOutsideVisibleRange
        /// reads it, so the arrows reflect the previous draw when UpdateGraphDataUI runs before the
        /// new selection.
        /// </summary>
        List<Element> visibleElements = new List<Element>();

        /// <summary>
        /// Empties the chart category and both sample lists. The category itself stays registered.
        /// </summary>
        internal void ClearData()
        {
            graph.DataSource.ClearCategory(categoryName);
            visibleElements.Clear();
            Elements.Clear();
        }

        Vector2 pointerPosStart = Vector2.zero;
        bool panStarted;

        /// <summary>
        /// Pointer state from the previous frame, compared against the current one to detect edge
        /// crossings.
        /// </summary>
        bool chartPointerWasOut = false;

        Vector2 graphAspectRatio = Vector2.one;

        /// <summary>
        /// Replaces all samples with the given telemetry. Each key is parsed as a round-trip date
        /// string, and keys that fail to parse are skipped. Each value under a key becomes one
        /// Element. Booleans and ON/OFF strings map to the two boolean levels. Numbers are widened
        /// to double, and other objects are parsed from ToString. Null values and unparsable
        /// strings still add a sample with value 0.
        /// </summary>
        internal void AddToPointList(TelemetryData item)
        {
            title.text = categoryName;
            graph.DataSource.ClearCategory(categoryName);

            Elements.Clear();
            noDataAvailablePanel.SetActive(!item.HasData);
            if (!item.HasData)
            {
                loadingDataPanel.SetActive(false);
            }

            foreach (var values in item.data)
            {
                DateTime time = DateTime.MinValue;
                if (DateTime.TryParse(values.Key, null, System.Globalization.DateTimeStyles.RoundtripKind, out time))
                {
                    foreach (var value in values.Value)
                    {
                        var element = new Element() { Time = time };
                        // Reset for every value, so the last value converted decides whether the
                        // graph is treated as boolean.
                        this.isBoolGraph = false;
                        switch (value)
                        {
                            case bool val1:
                                this.isBoolGraph = true;
                                if (val1)
                                {
                                    element.Value = boolOnValue;
                                }
                                else
                                {
                                    element.Value = boolOffValue;
                                }
                                break;
                            case string val2:
                                if (val2 == "OFF" || val2 == "ON")
                                {
                                    this.isBoolGraph = true;
                                    if (val2 == "ON")
                                    {
                                        element.Value = boolOnValue;
                                    }
                                    else
                                    {
                                        element.Value = boolOffValue;
                                    }
                                }
                                break;
                            case int val3:
                                element.Value = val3;
                                break;
                            case float val4:
                                element.Value = val4;
                                break;
                            case double val5:
                                element.Value = val5;
                                break;
                            case null:
                                Debug.Log($"Building point list from telemetry data had a null type");
                                break;
                            default:
                                if (double.TryParse(value.ToString(), out var val))
                                {
                                    element.Value = val;
                                }
                                break;
                        }
                        Elements.Add(element);
                    }
                }
            }

            // The stored bounds are put in an empty-range state. ShowGraph recomputes them from
            // the chart view before drawing.
            xMin = double.MaxValue;
            xMax = double.MinValue;
            SortElementsByTime();
        }

        /// <summary>
        /// Scales a new panel size by the ratios captured in Initialize and applies it to the
        /// chart, then re-positions the bands. For example, a chart width ratio of 800 on a 1000
        /// wide panel gives 0.8, so a new width of 1500 becomes 1200.
        /// </summary>
        internal void UpdateGraphRatio(Vector2 size)
        {
            size.x *= graphAspectRatio.x;
            size.y *= graphAspectRatio.y;

            graph.WidthRatio = size.x;
            graph.HeightRatio = size.y;
            UpdateRangeLines();
        }

        /// <summary>
        /// Current visible bounds in chart units, shared by the drawing, band and arrow methods.
        /// They are refreshed from the chart's scrolling, origin and view size before use.
        /// </summary>
        double xMin;
        double xMax;
        double yMin;
        double yMax;
        /// <summary>
        /// Chooses which samples to draw for the current view and draws them either as chart points
        /// or as a texture. The filtered list takes priority over the argument, and Elements is
        /// used when neither is given. Nothing happens on an empty list.
        /// </summary>
        internal void ShowGraph(List<Element> elements = null)
        {
            if (filteredElements != null)
            {
                elements = filteredElements;
            }
            else if (elements == null)
            {
                elements = Elements;
            }

            if (elements.Count == 0) { return; }

            xMin = graph.HorizontalScrolling + graph.DataSource.HorizontalViewOrigin;
            yMin = graph.VerticalScrolling + graph.DataSource.VerticalViewOrigin;
            xMax = xMin + graph.DataSource.HorizontalViewSize;
            yMax = yMin + graph.DataSource.VerticalViewSize;

            UpdateGraphDataUI();

            // Up to maxDataPoints samples are all drawn. Beyond that, only samples whose time lies
            // inside the view are kept.
            if (elements.Count <= maxDataPoints)
            {
                visibleElements = new List<Element>(elements);
            }
            else
            {
                visibleElements = elements.FindAll(element => ChartDateUtility.DateToValue(element.Time) >= xMin && ChartDateUtility.DateToValue(element.Time) <= xMax);
            }

            if (visibleElements.Count == 0) { return; }
            visibleElements.Sort((element1, element2) => element1.Time.CompareTo(element2.Time));

            // Adds one neighbour just outside each end so the line continues to the chart edge.
            // For example, with 5000 samples and 1000 in view, this step gives 1002. IndexOf
            // matches by value, so duplicate samples resolve to the first match.
            int indexOfFirstInRange = elements.IndexOf(visibleElements[0]);
            int indexOfLastInRange = elements.IndexOf(visibleElements[visibleElements.Count - 1]);
            if (indexOfFirstInRange > 0)
            {
                visibleElements.Add(elements[indexOfFirstInRange - 1]);
                indexOfFirstInRange -= 1;
            }
            if (indexOfLastInRange < elements.Count - 2)
            {
                visibleElements.Add(elements[indexOfLastInRange + 1]);
                indexOfLastInRange += 1;
            }
            visibleElements.Sort((element1, element2) => element1.Time.CompareTo(element2.Time));

            // Spends the remaining budget on up to half of it on each side of the window, so short
            // pans show data without a redraw. Continuing the example, 1998 remain, and up to
            // about 998 more are added before and after. When the window alone exceeds the budget,
            // the remainder is negative and no padding is added. Insert at 0 while walking
            // backwards keeps the list in time order.
            int remainingPoints = maxDataPoints - visibleElements.Count;
            if (remainingPoints < maxDataPoints)
            {
                for (int i = indexOfFirstInRange - 1; i > 0 && i > indexOfFirstInRange - remainingPoints / 2; i--)
                {
                    visibleElements.Insert(0, elements[i]);
                }
                for (int i = indexOfLastInRange + 1; i < elements.Count - 1 && i < indexOfLastInRange + remainingPoints / 2; i++)
                {
                    visibleElements.Add(elements[i]);
                }
            }

            // With 3000 samples or fewer, the chart draws interactive points and any visible
            // texture is hidden. With more, the chart category is cleared once on entering texture
            // mode and the texture is redrawn.
            if (visibleElements.Count <= maxDataPoints)
            {
                if (isTextureGraphVisible)
                {
                    isTextureGraphVisible = false;
                    textureGraph.ToggleTextureVisibility(false);
                }

                CreateInteractiveGraph();
            }
            else
            {
                if (!isTextureGraphVisible)
                {
                    isTextureGraphVisible = true;
                    graph.DataSource.ClearCategory(categoryName);
                    textureGraph.ToggleTextureVisibility(true);
                }

                CreateTextureGraph();
            }
        }

        /// <summary>
        /// Batches the point adds so the chart rebuilds once instead of once per point.
        /// </summary>
        internal void CreateInteractiveGraph()
        {
            graph.DataSource.StartBatch();
            AddPointsToGraph();
            graph.DataSource.EndBatch();
        }

        /// <summary>
        /// Splits the selected samples into parallel time and value lists and hands them, with the
        /// view bounds and the boolean flag, to the texture renderer.
        /// </summary>
        private void CreateTextureGraph()
        {
            List<DateTime> x = new List<DateTime>();
            List<double> y = new List<double>();
            foreach (var element in visibleElements)
            {
                x.Add(element.Time);
                y.Add(element.Value);
            }
            textureGraph.ProcessDataForTexture(isBoolGraph, x, y, xMin, xMax, yMin, yMax);
        }

        /// <summary>
        /// Clears the category first so the selection replaces the old points instead of adding to
        /// them.
        /// </summary>
        private void AddPointsToGraph()
        {
            graph.DataSource.ClearCategory(categoryName);

            foreach (var element in visibleElements)
            {
                graph.DataSource.AddPointToCategory(categoryName, element.Time, element.Value, -1);
            }
        }
    }
}
