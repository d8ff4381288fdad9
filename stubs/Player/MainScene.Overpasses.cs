// The Unity player's part (a stand-in): scene 2's overpasses: the overpass panel (OverPassController with its timeline rows) and the overpass info window.
using DateTimeSelection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>The overpass panel (shown from the start: stations and satellites register with it as they are made), on a canvas of its
        /// own made after the core's roots (its Awake reads the managers, the clock and the main camera), and OverPassInfo, whose own object
        /// runs from the start too and whose panel, OverPassData, its button opens.</summary>
        static void Overpasses()
        {
            OverpassPanel();
            OverpassInfo();
        }

        /// <summary>
        /// OverPassController with ApiOverpass: the info and refresh buttons, the feedback text and progress bar, the FOV constraint toggles,
        /// the timeline ruler, the satellite list (search bar, show-all toggle, a row each: toggle, name, planet icon), the station buttons
        /// and the rows of pass marks: a row a station (from the row prefab) under the zoom pivot, seen by the overpass camera
        /// (orthographic, rendering to the panel's image); a mark (OverpassMark) has child 0 that shows it (OverpassMarkInteraction, a renderer).
        /// </summary>
        static void OverpassPanel()
        {
            GameObject root = SceneBuilder.Root("OverpassCanvas", typeof(Canvas));
            var controller = SceneBuilder.Child<OverPassController>(root, "OverPassController");
            GameObject panel = controller.gameObject;
            panel.AddComponent<ApiOverpass>();
            SceneBuilder.Button(panel, "ShowOverpassInfoBtn", "Overpass info");
            SceneBuilder.Button(panel, "ForceOverpassRefresh", "Refresh");
            SceneBuilder.Child<Text>(panel, "OverpassCalculationText");
            GameObject progress = SceneBuilder.Child(panel, "MarksProcessingUI");
            SceneBuilder.Child<Image>(progress, "MarksProcessingFeedbackUI");
            GameObject constraints = SceneBuilder.Child(panel, "constrainByFOVPanel");
            Toggle(constraints, "constrainByGroundStationFOVToggle", "Constrain by ground station FOV");
            Toggle(constraints, "constrainBySatelliteFOVToggle", "Constrain by satellite FOV");
            Toggle(panel, "overPassDataFromAPIToggle", "Overpasses from the API");
            Toggle(panel, "DisplayMacroInlineToggle", "Show macros");
            SceneBuilder.Child<TextMeshProUGUI>(panel, "macroLoadStateIndicator");
            OverpassTimeline(panel);

            GameObject satellites = SceneBuilder.Child(panel, "SatScrollView");
            SceneBuilder.Set(controller, "SatSearchbar", StationSearchbar(satellites, "SatSearchbar"));
            Toggle(satellites, "ToggleAllSatellites", "All satellites");
            GameObject row = SceneBuilder.Prefab("OverpassSatellite", typeof(Image), typeof(CheckboxButtonOverpass));
            var checkbox = row.GetComponent<CheckboxButtonOverpass>();
            checkbox.ActiveToggle = SceneBuilder.Child(row, "ActiveToggle", typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
            checkbox.SelectionButton = row.GetComponent<Button>();
            SceneBuilder.Set(checkbox, "Name", SceneBuilder.Child<TextMeshProUGUI>(row, "Name"));
            SceneBuilder.Set(checkbox, "PlanetIcon", SceneBuilder.Child<Image>(row, "PlanetIcon"));
            SceneBuilder.Set(checkbox, "PlanetSprites", OverpassPlanetSprites());
            var satelliteList = StationList<OverpassSatSearchList>(satellites, "SatelliteSearchList", row);
            satelliteList.SatOverpassController = controller;

            GameObject stations = SceneBuilder.Child(panel, "GSScrollView");
            SceneBuilder.Child(stations, "GSHolder");
            SceneBuilder.Child<Scrollbar>(stations, "overpassGSScrollbar").value = 1;
            GameObject button = SceneBuilder.Prefab("OverpassStation", typeof(Image), typeof(OverpassStationButton));
            var station = button.GetComponent<OverpassStationButton>();
            SceneBuilder.Set(station, "StationName", SceneBuilder.Child<TextMeshProUGUI>(button, "StationName"));
            SceneBuilder.Set(station, "PlanetIcon", SceneBuilder.Child<Image>(button, "PlanetIcon"));
            SceneBuilder.Set(station, "PlanetSprites", OverpassPlanetSprites());
            SceneBuilder.Set(controller, "GsButton", station);

            var image = SceneBuilder.Child<RawImage>(panel, "renderTextureTransform");
            image.rectTransform.sizeDelta = new Vector2(800, 144);
            var camera = SceneBuilder.Child<Camera>(panel, "OverpassRenderTextureCamera");
            camera.orthographic = true;
            camera.orthographicSize = 1;
            controller.OverpassRenderTextureCamera = camera;
            GameObject pivot = SceneBuilder.Child(camera.gameObject, "OverPassZoomPivot");
            SceneBuilder.Child(pivot, "overpassHolder");
            SceneBuilder.Set(controller, "overpassBar", SceneBuilder.Prefab("OverpassRow"));

            GameObject mark = SceneBuilder.Prefab("OverPassMark", typeof(OverpassMark));
            GameObject shows = SceneBuilder.Child(mark, "Mark", typeof(MeshFilter), typeof(MeshRenderer), typeof(OverpassMarkInteraction));
            shows.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Color"));
            SceneBuilder.Set(mark.GetComponent<OverpassMark>(), "MarkInteraction", shows.GetComponent<OverpassMarkInteraction>());
            SceneBuilder.Set(controller, "OverPassMark", mark);
            OverpassMacros(root, controller);
        }

        /// <summary>The ruler over the rows (TimeLine): zoom label (with its tooltip), zoom buttons and slider, the ten-minute and minute
        /// tick holders, and the tick mark prefab (child 0 its label, child 1 its line).</summary>
        static void OverpassTimeline(GameObject panel)
        {
            var timeline = SceneBuilder.Child<TimeLine>(panel, "OverPassTimeline");
            GameObject zoom = SceneBuilder.Child(timeline.gameObject, "Zoom");
            SceneBuilder.Child(zoom, "ZoomLevelLabel", typeof(Text), typeof(Tooltip));
            SceneBuilder.Button(zoom, "ZoomIn", "Zoom in");
            SceneBuilder.Button(zoom, "ZoomOut", "Zoom out");
            Slider slider = SceneBuilder.Child<Slider>(zoom, "ZoomSlider");
            slider.minValue = -1;
            slider.maxValue = 5;
            SceneBuilder.Child<Canvas>(timeline.gameObject, "tenMinuteTickMarkHolder");
            SceneBuilder.Child<Canvas>(timeline.gameObject, "minuteTickMarkHolder");
            GameObject tick = SceneBuilder.Prefab("TickMark", typeof(RectTransform));
            SceneBuilder.Child<TextMeshProUGUI>(tick, "Label");
            SceneBuilder.Child<Image>(tick, "Line");
            timeline.TickMark = tick;
        }

        /// <summary>Blank planet icons, one a body by planet number less one (Mercury to Pluto).</summary>
        static Sprite[] OverpassPlanetSprites()
        {
            var sprites = new Sprite[9];
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i] = new Sprite { name = "Planet " + (i + 1) };
            }
            return sprites;
        }

        /// <summary>
        /// OverPassInfo with its panel: the satellite and station lists (a toggle each, its child 2 the name), the from/to times and the
        /// set-time window (OverPassDurationSet: two date-time selectors, the invalid-input icon and popup, confirm), calculate, abort,
        /// Julian dates, API, export, the progress bar and the table's columns (satellite, AOS, LOS, station, duration) in a scroll view.
        /// </summary>
        static void OverpassInfo()
        {
            var info = SceneBuilder.Child<OverPassInfo>(windows, "OverPassInfo");
            GameObject panel = SceneBuilder.Child(info.gameObject, "OverPassData", typeof(Image));
            SceneBuilder.Set(info, "MainPanel", panel);
            GameObject toggle = SceneBuilder.Prefab("OverpassToggle", typeof(Image), typeof(Toggle));
            toggle.GetComponent<Toggle>().isOn = true;
            SceneBuilder.Child<Image>(toggle, "Background");
            SceneBuilder.Child<Image>(toggle, "Checkmark");
            SceneBuilder.Child<Text>(toggle, "Label");
            SceneBuilder.Set(info, "ToggleButtonPrefab", toggle);
            SceneBuilder.Child(panel, "SatList");
            SceneBuilder.Child(panel, "GsList");

            GameObject times = SceneBuilder.Child(panel, "Times");
            SceneBuilder.Child<Text>(times, "FromTimeText");
            SceneBuilder.Child<Text>(times, "ToTimeText");
            SceneBuilder.Button(times, "SetDateTimeButton", "Set times");
            var duration = SceneBuilder.Child<OverPassDurationSet>(panel, "SetDateTimeWindow");
            duration.gameObject.AddComponent<Image>();
            foreach (string selector in new[] { "FromTimeSelector", "ToTimeSelector" })
            {
                var dateTime = SceneBuilder.Child<DateTimeSelector>(duration.gameObject, selector);
                foreach (string field in new[] { "yearInput", "monthInput", "dayInput", "hourInput", "minuteInput", "secondInput" })
                {
                    SceneBuilder.Child<TMP_InputField>(dateTime.gameObject, field);
                }
            }
            SceneBuilder.Child(duration.gameObject, "invalidInputIcon", typeof(Image), typeof(Popup));
            SceneBuilder.Set(duration, "invalidInputWarning", duration.transform.Find("invalidInputIcon").GetComponent<Popup>());
            SceneBuilder.Button(duration.gameObject, "Confirm", "Confirm");
            SceneBuilder.Set(duration, "SetTimeWindow", duration.gameObject);
            duration.gameObject.SetActive(false);

            GameObject controls = SceneBuilder.Child(panel, "Controls");
            SceneBuilder.Button(controls, "CalculateButton", "Calculate");
            SceneBuilder.Button(controls, "AbortButton", "Abort");
            Toggle(controls, "JulianDateToggle", "Julian dates");
            Toggle(controls, "OverpassAPIToggle", "From the API");
            SceneBuilder.Button(controls, "ExportButton", "Export CSV");
            GameObject bar = SceneBuilder.Child(panel, "ProgressBarHolder");
            SceneBuilder.Child<Image>(bar, "ProgressBar");
            SceneBuilder.Child<Text>(bar, "ProgressFeedbackText");

            GameObject table = SceneBuilder.Child(panel, "Table");
            foreach (string column in new[] { "SatText", "AOStext", "LOStext", "GSText", "DurationText" })
            {
                SceneBuilder.Child<Text>(table, column);
            }
            SceneBuilder.Child<Scrollbar>(table, "scroll");
            panel.SetActive(false);
        }
    }
}
