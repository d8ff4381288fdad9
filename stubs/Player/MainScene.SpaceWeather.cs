// The Unity player's part (a stand-in): scene 2's space weather: the R/S/G scales, the alert levels, the data toggles and the graph windows.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Vectrosity;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>The space-weather panel: ApiWeatherScales' R, S and G labels (current and the day's maximum) with the hazard
        /// colours, DataProcessor, AlertLevels' badges and 24-bar charts, the toggles of the X-ray, particle (ACE EPAM) and alpha
        /// (GOES) series, and the graph window (hidden until a toggle is on) with the X-ray, particle and alpha graphs; the solar
        /// emissions on the Sun follow the toggles.</summary>
        static void SpaceWeather()
        {
            var scales = Window<ApiWeatherScales>("SpaceWeather", true);
            GameObject go = scales.gameObject;
            go.AddComponent<DataProcessor>();
            GameObject scaleRow = SceneBuilder.Child(go, "Scales");
            foreach (string scale in new[] { "R", "S", "G" })
            {
                SceneBuilder.Label(scaleRow, scale + "Current", scale);
                SceneBuilder.Label(scaleRow, scale + "Max", scale + " max");
            }
            // No data, then the NOAA scale levels 0 to 5
            scales.HazardScaleColors = new[] { new Color(0.5f, 0.5f, 0.5f), Rgb(93, 115, 157), Rgb(77, 218, 255), Rgb(245, 233, 66), Rgb(252, 161, 4), Rgb(252, 63, 4), Rgb(229, 4, 4) };

            AlertLevels alerts = AlertLevelCharts(go);

            GameObject toggles = SceneBuilder.Child(go, "Toggles");
            GameObject xray = SceneBuilder.Child(toggles, "XrayToggles");
            GameObject pe = SceneBuilder.Child(toggles, "PEToggles");
            GameObject alpha = SceneBuilder.Child(toggles, "AlphaToggles");

            var emissions = SceneBuilder.Child<SolarEmissions>(world, "SolarEmissions");
            foreach (string system in new[] { "shortXrayParticleSystemGO", "longXrayParticleSystemGO", "protonParticleSystemGO", "electronParticleSystemGO" })
            {
                SceneBuilder.Child(emissions.gameObject, system, typeof(ParticleSystem)).SetActive(false);
            }
            emissions.sun = solarSystem.transform.Find("Sun").gameObject;
            emissions.earth = solarSystem.transform.Find("Earth").gameObject;
            emissions.xrayTogglesParent = xray;
            emissions.peTogglesParent = pe;
            emissions.alphaTogglesParent = alpha;

            GameObject graphWindow = SceneBuilder.Child(go, "GraphWindow", typeof(Image));
            graphWindow.SetActive(false);
            var xrayGraph = SpaceWeatherGraph<Graph>(graphWindow, "XrayGraph", "xrayGraphWindow", "SolarEmissionTogglesParent", xray, new[] { "Short", "Long" });
            var peGraph = SpaceWeatherGraph<PEGraph>(graphWindow, "PEGraph", "peGraphWindow", "peTogglesParent", pe, new[] { "P1", "P2", "P3", "P4", "P5", "P6", "P7", "P8", "DE1", "DE4" });
            var alphaGraph = SpaceWeatherGraph<AlphaGraph>(graphWindow, "AlphaGraph", "alphaGraphWindow", "alphaTogglesParent", alpha, new[] { "A1", "A2", "A3", "A4", "A5", "A6", "A7", "A8" });
            foreach (Component graph in new Component[] { xrayGraph, peGraph, alphaGraph })
            {
                SceneBuilder.Set(graph, "dataProcessorObject", go);
                SceneBuilder.Set(graph, "alertLevelsObject", alerts.gameObject);
                SceneBuilder.Set(graph, "graphWindow", graphWindow);
                if (!(graph is AlphaGraph))
                {
                    SceneBuilder.Set(graph, "solarEmissionsObject", emissions.gameObject);
                }
                if (!(graph is Graph))
                {
                    SceneBuilder.Set(graph, "allTogglesParent", toggles);
                }
            }

            // Each toggle runs its graph's handler, then the solar emission it shows
            DataToggle(xray, "ShortXray", "Short X-ray (0.05-0.4 nm)", xrayGraph.ToggleShortXray, emissions.StartShortXrayParticleSystem);
            DataToggle(xray, "LongXray", "Long X-ray (0.1-0.8 nm)", xrayGraph.ToggleLongXray, emissions.StartLongXrayParticleSystem);
            Action[] peHandlers = { peGraph.OnP1ToggleClicked, peGraph.OnP2ToggleClicked, peGraph.OnP3ToggleClicked, peGraph.OnP4ToggleClicked, peGraph.OnP5ToggleClicked,
                peGraph.OnP6ToggleClicked, peGraph.OnP7ToggleClicked, peGraph.OnP8ToggleClicked, peGraph.OnDe1ToggleClicked, peGraph.OnDe4ToggleClicked };
            string[] peLabels = { "P1 47-68 keV", "P2 68-115 keV", "P3 115-195 keV", "P4 195-321 keV", "P5 310-580 keV", "P6 587-1060 keV", "P7 1060-1900 keV",
                "P8 1.9-4.8 MeV", "DE1 38-53 keV electrons", "DE4 175-315 keV electrons" };
            for (int i = 0; i < peHandlers.Length; i++)
            {
                DataToggle(pe, peLabels[i].Split(' ')[0], peLabels[i], peHandlers[i], i < 8 ? emissions.StartProtonParticleSystem : emissions.StartElectronParticleSystem);
            }
            Action[] alphaHandlers = { alphaGraph.OnA1ToggleClicked, alphaGraph.OnA2ToggleClicked, alphaGraph.OnA3ToggleClicked, alphaGraph.OnA4ToggleClicked,
                alphaGraph.OnA5ToggleClicked, alphaGraph.OnA6ToggleClicked, alphaGraph.OnA7ToggleClicked, alphaGraph.OnA8ToggleClicked };
            for (int i = 0; i < alphaHandlers.Length; i++)
            {
                DataToggle(alpha, "A" + (i + 1), $"A{i + 1} alphas", alphaHandlers[i], null);
            }
        }

        /// <summary>Places a UI object at (x, y) from its parent's left middle, its own left edge there; returns it.</summary>
        static GameObject LeftAligned(GameObject go, float x, float y)
        {
            var rect = (RectTransform)go.transform;
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0, 0.5f);
            rect.anchoredPosition = new Vector2(x, y);
            return go;
        }

        static Color Rgb(int r, int g, int b) => new Color(r / 255f, g / 255f, b / 255f);

        /// <summary>A data toggle (off) with its label; turning it on or off runs the graph's handler, then the emission's.</summary>
        static void DataToggle(GameObject parent, string name, string label, Action graphHandler, Action emissionHandler)
        {
            Toggle toggle = Toggle(parent, name, label);
            toggle.onValueChanged.AddPersistentListener(_ => graphHandler());
            if (emissionHandler != null)
            {
                toggle.onValueChanged.AddPersistentListener(_ => emissionHandler());
            }
        }

        /// <summary>AlertLevels: the geomagnetic, solar and radio badges (an Image each with its value), and a chart of 24 bars for each
        /// (a line of two points from the axis), their date axes (4 labels) and grid lines, and the screenshot button.</summary>
        static AlertLevels AlertLevelCharts(GameObject parent)
        {
            var alerts = SceneBuilder.Child<AlertLevels>(parent, "AlertLevels");
            GameObject go = alerts.gameObject;
            GameObject badges = SceneBuilder.Child(go, "Badges");
            foreach (string badge in new[] { "Geomagnetic", "Solar", "Radio" })
            {
                SceneBuilder.Label(SceneBuilder.Child(badges, badge, typeof(Image)), "Value", "");
            }
            alerts.panelsParent = alerts.textboxesParent = badges;

            GameObject area = alerts.graphArea = SceneBuilder.Child(go, "graphArea");
            ((RectTransform)area.transform).sizeDelta = new Vector2(300, 260);
            GameObject lines = alerts.linesArea = SceneBuilder.Child(area, "linesArea");
            ((RectTransform)lines.transform).sizeDelta = new Vector2(288, 71);
            string[] kinds = { "Geo", "Solar", "Radio" };
            var bars = new GameObject[3][];
            var axes = new GameObject[3];
            for (int k = 0; k < 3; k++)
            {
                GameObject chart = SceneBuilder.Child(lines, kinds[k] + "Chart");
                bars[k] = new GameObject[AlertLevels.numLines];
                for (int i = 0; i < AlertLevels.numLines; i++)
                {
                    var bar = SceneBuilder.Child<VectorObject2D>(chart, "Bar" + i);
                    bar.vectorLine.points2.Add(new Vector2(12 * i + 6, 0));
                    bar.vectorLine.points2.Add(new Vector2(12 * i + 6, 0));
                    bars[k][i] = bar.gameObject;
                }
                axes[k] = SceneBuilder.Child(area, kinds[k] + "DateAxis");
                for (int i = 0; i < 4; i++)
                {
                    SceneBuilder.Child<Text>(axes[k], "Date" + i);
                }
                SceneBuilder.Set(alerts, kinds[k].ToLowerInvariant() + "GridLineObject", SceneBuilder.Child<VectorObject2D>(chart, "GridLines").gameObject);
            }
            alerts.geoLinesParent = bars[0];
            alerts.solarLinesParent = bars[1];
            alerts.radioLinesParent = bars[2];
            alerts.xCoordsParent = axes;
            SceneBuilder.Button(go, "SaveButton", "Screenshot").onClick.AddPersistentListener(alerts.OnSaveButtonClicked);
            return alerts;
        }

        /// <summary>One graph window of the space weather (Graph, PEGraph or AlphaGraph, on the window's object): its legend, the lines in
        /// the zoomable lines area with the grid, the axes (tick and label by turns), the data point callout, the zoom and grid windows, the
        /// range window (open), the loading and error panels, and the toolbar (zoom, grid, range, data point, screenshot).</summary>
        static T SpaceWeatherGraph<T>(GameObject graphWindow, string name, string windowField, string togglesField, GameObject toggles, string[] series) where T : MonoBehaviour
        {
            T graph = SceneBuilder.Child<T>(graphWindow, name);
            GameObject go = graph.gameObject;
            SceneBuilder.Set(graph, windowField, go);
            SceneBuilder.Set(graph, togglesField, toggles);
            int n = series.Length;
            var legend = new GameObject[n];
            var lineObjects = new GameObject[n];
            var boxes = new Text[n];
            var dots = new GameObject[n];
            var panels = new GameObject[n];

            GameObject legendHolder = SceneBuilder.Child(go, "Legend");
            GameObject area = SceneBuilder.Child(go, "graphArea", typeof(Image));
            ((RectTransform)area.transform).sizeDelta = new Vector2(620, 300);
            GameObject linesArea = SceneBuilder.Child(area, "linesArea");
            ((RectTransform)linesArea.transform).sizeDelta = new Vector2(560, 240);
            // The zoomable lines area grows rightwards from the left edge of the lines area, which the scripts read as its position
            GameObject linesArea2 = LeftAligned(SceneBuilder.Child(linesArea, "linesArea2"), 0, 0);
            ((RectTransform)linesArea2.transform).sizeDelta = new Vector2(560, 240);
            SceneBuilder.Child<VectorObject2D>(linesArea2, "gridLineObject");
            GameObject dotsParent = SceneBuilder.Child(area, "dataPointDotsParent");
            GameObject callout = SceneBuilder.Child(go, "dataPointObject", typeof(Image));
            GameObject box = SceneBuilder.Child(callout, "dataPointBoxParent");
            SceneBuilder.Child<Text>(box, "dataPointUTC");
            for (int i = 0; i < n; i++)
            {
                legend[i] = SceneBuilder.Label(legendHolder, "Legend" + series[i], series[i]).gameObject;
                legend[i].SetActive(false);
                lineObjects[i] = SceneBuilder.Child<VectorObject2D>(linesArea2, "Line" + series[i]).gameObject;
                lineObjects[i].SetActive(false);
                dots[i] = SceneBuilder.Child(dotsParent, "Dot" + series[i], typeof(Image));
                dots[i].SetActive(false);
                panels[i] = SceneBuilder.Child(box, "Data" + series[i]);
                SceneBuilder.Label(panels[i], "Name", series[i]);
                boxes[i] = SceneBuilder.Label(panels[i], "Value", "");
                panels[i].SetActive(false);
            }
            SceneBuilder.Child(area, "dataPointVertLine", typeof(Image)).SetActive(false);
            dotsParent.SetActive(false);
            callout.SetActive(false);
            SceneBuilder.Set(graph, "legendEntries", legend);
            SceneBuilder.Set(graph, "lineObjects", lineObjects);
            SceneBuilder.Set(graph, "dataPointTextboxes", boxes);
            SceneBuilder.Set(graph, "dataPointRedDots", dots);
            SceneBuilder.Set(graph, "dataPointPanels", panels);

            // Axes along the lines area's left and bottom edges: a tick and a label by turns (the scripts read the label transforms at 2i+2)
            GameObject xAxis = LeftAligned(SceneBuilder.Child(linesArea, "xCoordsParent"), 0, 0);
            GameObject yAxis = LeftAligned(SceneBuilder.Child(linesArea, "yCoordsParent"), 0, 0);
            ((RectTransform)xAxis.transform).sizeDelta = ((RectTransform)yAxis.transform).sizeDelta = new Vector2(560, 240);
            for (int i = 0; i < 5; i++)
            {
                LeftAligned(SceneBuilder.Child(xAxis, "XTick" + i), 140 * i, -120);
                LeftAligned(SceneBuilder.Child<Text>(xAxis, "XLabel" + i).gameObject, 140 * i, -130);
                LeftAligned(SceneBuilder.Child(yAxis, "YTick" + i), 0, 60 * i - 120);
                LeftAligned(SceneBuilder.Child<Text>(yAxis, "YLabel" + i).gameObject, -30, 60 * i - 120);
            }

            SceneBuilder.Button(go, "ZoomButton", "Zoom").onClick.AddPersistentListener(Handler(graph, "OnZoomInButtonClicked"));
            GameObject zoom = SceneBuilder.Child(go, "zoomInOptionsWindow", typeof(Image));
            Slider zoomSlider = SceneBuilder.Child<Slider>(zoom, "zoomSlider");
            // The lines area is the window's width divided by the slider's value: 1 shows all, 0.1 ten times closer
            zoomSlider.minValue = 0.1f;
            zoomSlider.maxValue = 1;
            zoomSlider.value = 1;
            zoomSlider.onValueChanged.AddPersistentListener(Handler<float>(graph, "OnZoomSliderValueChanged"));
            GameObject scroll = SceneBuilder.Child(zoom, "zoomScrollBarGO");
            SceneBuilder.Child<Scrollbar>(scroll, "zoomHorizontalScrollBar").onValueChanged.AddPersistentListener(Handler<float>(graph, "OnZoomHorizontalBarValueChanged"));
            zoom.SetActive(false);

            SceneBuilder.Button(go, "GridButton", "Grid lines").onClick.AddPersistentListener(Handler(graph, "OnGridLinesButtonClicked"));
            GameObject grid = SceneBuilder.Child(go, "gridOptionsWindow", typeof(Image));
            Toggle gridOn = Toggle(grid, "gridOnToggle", "Show grid");
            gridOn.isOn = true;
            gridOn.onValueChanged.AddPersistentListener(Handler<bool>(graph, "OnGridToggle"));
            Slider density = SceneBuilder.Child<Slider>(grid, "gridDensitySlider");
            density.minValue = 10;
            density.maxValue = 100;
            density.value = 40;
            density.onValueChanged.AddPersistentListener(Handler<float>(graph, "UpdateGrid"));
            grid.SetActive(false);

            // The range window is open, as the scene holds it: the graph's Awake (when a toggle first opens GraphWindow) takes the date
            // fields of its active children only; the range button then hides and shows it
            SceneBuilder.Button(go, "RangeButton", "Range").onClick.AddPersistentListener(Handler(graph, "OnRangeButtonClicked"));
            GameObject range = SceneBuilder.Child(go, "rangeOptionsWindow", typeof(Image));
            SceneBuilder.Label(range, "titleRangeText", "");
            GameObject dates = SceneBuilder.Child(range, "dateInputs");
            foreach (string field in new[] { "Day", "Month", "Year" })
            {
                SceneBuilder.Child<InputField>(dates, field);
            }
            SceneBuilder.Button(range, "ApplyRange", "Apply").onClick.AddPersistentListener(Handler(graph, "OnRangeChanged"));

            SceneBuilder.Button(go, "DataPointButton", "Data point").onClick.AddPersistentListener(Handler(graph, "OnDataPointButtonClicked"));
            SceneBuilder.Button(go, "SaveButton", "Screenshot").onClick.AddPersistentListener(Handler(graph, "OnSaveButtonClicked"));
            SceneBuilder.Label(SceneBuilder.Child(go, "loadingCanvas", typeof(Image)), "Text", "Loading...").transform.parent.gameObject.SetActive(false);
            GameObject error = SceneBuilder.Child(go, "errorWindow", typeof(Image));
            SceneBuilder.Child<Text>(error, "errorText");
            SceneBuilder.Button(error, "CloseError", "Close").onClick.AddPersistentListener(() => error.SetActive(false));
            error.SetActive(false);
            return graph;
        }

        /// <summary>A graph's public parameterless handler, as a scene's button event names it.</summary>
        static UnityAction Handler(Component graph, string method) => (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), graph, method);

        /// <summary>The same handler for a control's value event, whose value it doesn't take.</summary>
        static UnityAction<TValue> Handler<TValue>(Component graph, string method)
        {
            UnityAction handler = Handler(graph, method);
            return _ => handler();
        }
    }
}
