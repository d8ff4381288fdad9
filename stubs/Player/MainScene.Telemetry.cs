// The Unity player's part (a stand-in): scene 2's telemetry (systems and commands list, pinned graphs and detail panels) and exploded-view diagnostics.
using ChartAndGraph;
using DynamicPanels;
using EVRAFEN.Telemetry;
using EVRAFEN.UIComponents;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vectrosity;

namespace Player
{
    public static partial class MainScene
    {
        // The layer ExplodedViewCamera's clicks select parts on
        const int PartLayer = 15;

        /// <summary>The pinned-telemetry window (WidgetLayout with its toolbar and the grid the pinned widgets go in, the layout's save and
        /// load buttons, maximise and close, and the details settings), hidden until an item is pinned; TelemetryWindow, which shows and
        /// hides it, with the graph prefab; TelemetryDetailsWindow with the system panel and item prefabs; the systems and commands list
        /// in the left sidebar.</summary>
        static void Telemetry()
        {
            // TelemetryWindow's main window is WidgetLayout's, which wakes first (TelemetryWindow reads its Instance, then hides it)
            var layout = Window<WidgetLayout>("PinnedTelemetry", true);
            GameObject main = layout.gameObject;
            // With no sprite assigned, a Unity Image draws a flat rectangle in its colour, white
            // by default, so this window and the other Image-backed panels built here show as
            // plain boxes rather than styled graphics.
            main.AddComponent<Image>();
            SceneBuilder.Label(main, "Title", "Pinned telemetry");
            SceneBuilder.Child<TextMeshProUGUI>(main, "timestampText");
            SceneBuilder.Child<TextMeshProUGUI>(SceneBuilder.Button(main, "toggleLayoutBtn", "").gameObject, "toggleLayoutBtnLabel");
            SceneBuilder.Button(main, "clearAllTelemetryDetails", "Clear all");
            SceneBuilder.Child(main, "activeEditBkg", typeof(Image));
            SceneBuilder.Button(main, "loadPinnedTelemetryLayoutBtn", "Load layout");
            SceneBuilder.Button(main, "savePinnedTelemetryLayoutBtn", "Save layout");
            SceneBuilder.Button(main, "maximizeButton", "Maximise");
            SceneBuilder.Button(main, "restoreSizeButton", "Restore");
            SceneBuilder.Button(main, "closeButton", "Close");
            SceneBuilder.Child(main, "loadingCircle", typeof(Image)).SetActive(false);
            GameObject grid = SceneBuilder.Child(main, "widgetLayout", typeof(Image));
            ((RectTransform)grid.transform).sizeDelta = new Vector2(1200, 700);
            SceneBuilder.Set(layout, "gridBkg", grid.GetComponent<Image>());

            // The details settings, whose toggles WidgetLayout shares
            var details = SceneBuilder.Child<TelemetryDetailsWindow>(main, "TelemetryDetailsWindow");
            GameObject settings = details.gameObject;
            Toggle(settings, "useScientificNotationToggle", "Scientific notation");
            Toggle(settings, "roundPrecisionToggle", "Round to 3 decimals");
            SceneBuilder.Set(layout, "useScientificNotationToggle", settings.transform.Find("useScientificNotationToggle").GetComponent<Toggle>());
            SceneBuilder.Set(layout, "roundPrecisionToggle", settings.transform.Find("roundPrecisionToggle").GetComponent<Toggle>());
            SceneBuilder.Set(details, "timestampText", main.transform.Find("timestampText").GetComponent<TextMeshProUGUI>());
            GameObject range = SceneBuilder.Child(settings, "expectedUpdateRange", typeof(DateTimeSelection.TimeSpanSelector));
            SceneBuilder.Label(range, "Label", "Expected update within (d h m s)");
            foreach (string field in new[] { "dayInput", "hourInput", "minuteInput", "secondInput" })
            {
                TmpField(range, field);
            }
            SceneBuilder.Label(SceneBuilder.Child(settings, "offNominalPanel", typeof(Image)), "Text", "Off-nominal values");
            SceneBuilder.Label(SceneBuilder.Child(settings, "outOfRangeIndicator", typeof(Image)), "Text", "Values not updated in the expected time");
            SceneBuilder.Child(settings, "loadingCircle", typeof(Image)).SetActive(false);
            SceneBuilder.Set(details, "detailsPanelHolder", grid.transform);
            SceneBuilder.Set(details, "telemetryDetailsPanelPrefab", DetailsPanelPrefab());

            var telemetry = Window<TelemetryWindow>("TelemetryWindow", true);
            // GraphicRaycaster requires a Canvas, so Unity adds one to this object along with it,
            // which makes the telemetry window its own nested canvas that takes pointer hits for
            // its graphics.
            telemetry.gameObject.AddComponent<GraphicRaycaster>();
            telemetry.gameObject.AddComponent<PanelCursorHandler>();
            telemetry.gameObject.AddComponent<DynamicPanelsCanvas>();
            SceneBuilder.Set(telemetry, "mainWindow", main);
            foreach (string field in new[] { "loadPinnedTelemetryLayoutBtn", "savePinnedTelemetryLayoutBtn", "maximizeButton", "restoreSizeButton", "closeButton" })
            {
                SceneBuilder.Set(telemetry, field, main.transform.Find(field).GetComponent<Button>());
            }
            SceneBuilder.Set(telemetry, "loadingCircle", main.transform.Find("loadingCircle").gameObject);
            SceneBuilder.Set(telemetry, "chartGraphPrefab", TelemetryGraphPrefab());

            SystemsAndCommands();
        }

        /// <summary>SystemsAndCommandsWindow in the left sidebar: the telemetry and commands tabs, the message, search bar and refresh,
        /// the command filters, the loading, blocking and error panels, the list of systems and items, and command-and-control.</summary>
        static void SystemsAndCommands()
        {
            GameObject left = canvas.transform.Find("DialogsHolder/DialogLeft").gameObject;
            var window = SceneBuilder.Child<SystemsAndCommandsWindow>(left, "SystemsAndCommandsWindow");
            GameObject go = window.gameObject;
            foreach (string tab in new[] { "telemetryTab:Telemetry", "commandsTab:Commands" })
            {
                Button button = SceneBuilder.Child(go, tab.Split(':')[0] + "Button", typeof(Image), typeof(Button)).GetComponent<Button>();
                button.targetGraphic = button.GetComponent<Image>();
                SceneBuilder.Child<TextMeshProUGUI>(button.gameObject, tab.Split(':')[0] + "Text").text = tab.Split(':')[1];
            }
            SceneBuilder.Child<TextMeshProUGUI>(SceneBuilder.Child(go, "messagePanel", typeof(Image)), "messageText");
            var searchbar = SceneBuilder.Child<UISearchbar>(go, "searchbar");
            searchbar.textComponent = SceneBuilder.Child<TextMeshProUGUI>(searchbar.gameObject, "Text");
            searchbar.placeholder = SceneBuilder.Child<TextMeshProUGUI>(searchbar.gameObject, "Placeholder");
            ((TextMeshProUGUI)searchbar.placeholder).text = "Search";
            window.RefreshListButton = SceneBuilder.Button(go, "RefreshListButton", "Refresh");
            GameObject filters = SceneBuilder.Child(go, "commandFiltersPanel");
            foreach (string filter in new[] { "pes:Scripts", "cmd:Commands" })
            {
                GameObject button = SceneBuilder.Child(filters, filter.Split(':')[0] + "FilterButton", typeof(Image), typeof(Button));
                SceneBuilder.Child<TextMeshProUGUI>(button, filter.Split(':')[0] + "FilterText").text = filter.Split(':')[1];
            }
            SceneBuilder.Label(SceneBuilder.Child(go, "loadingPanel", typeof(Image)), "Text", "Loading...");
            SceneBuilder.Child(go, "interactionBlocker", typeof(Image)).SetActive(false);
            GameObject error = SceneBuilder.Child(go, "errorPanel", typeof(Image));
            SceneBuilder.Child<TextMeshProUGUI>(error, "errorCode");
            SceneBuilder.Child<TextMeshProUGUI>(error, "errorText");

            var list = SceneBuilder.Child<SystemsAndCommandsSearchList>(go, "dataList");
            list.viewport = (RectTransform)SceneBuilder.Child(list.gameObject, "Viewport").transform;
            list.viewport.sizeDelta = new Vector2(360, 1200);
            list.content = (RectTransform)SceneBuilder.Child(list.viewport.gameObject, "Content").transform;
            list.prefabSource.prefabName = SystemsItemPrefab();

            GameObject control = SceneBuilder.Child(go, "commandAndControlPanel");
            SceneBuilder.Child<Text>(SceneBuilder.Button(control, "commandAndControlButton", "").gameObject, "commandAndControlButtonText");
            SceneBuilder.Child(go, "confirmEnterCommandAndControlWindow", typeof(Image));
        }

        /// <summary>A row of the systems list: a system (its name, open/closed and alert icons) or an item under it (its indented name,
        /// alert icon), each with an add button (shown for commands).</summary>
        static GameObject SystemsItemPrefab()
        {
            GameObject item = SceneBuilder.Prefab("SystemsAndCommandsItem", typeof(RectTransform), typeof(Image), typeof(Button), typeof(SystemsAndCommandsButton));
            ((RectTransform)item.transform).sizeDelta = new Vector2(360, 30);
            var button = item.GetComponent<SystemsAndCommandsButton>();
            button.UIButton = item.GetComponent<Button>();
            button.UIButton.targetGraphic = item.GetComponent<Image>();
            GameObject parent = SceneBuilder.Child(item, "ParentHolder");
            SceneBuilder.Child<TextMeshProUGUI>(parent, "Label");
            SceneBuilder.Label(SceneBuilder.Child(parent, "ClosedIcon", typeof(Image)), "Text", "+");
            SceneBuilder.Label(SceneBuilder.Child(parent, "OpenIcon", typeof(Image)), "Text", "-");
            SceneBuilder.Label(SceneBuilder.Child(parent, "parentAlertIcon", typeof(Image)), "Text", "!");
            button.ParentAddBtn = SceneBuilder.Button(parent, "ParentAddBtn", "Add");
            GameObject child = SceneBuilder.Child(item, "ChildHolder");
            SceneBuilder.Child<TextMeshProUGUI>(child, "IndentLabel");
            SceneBuilder.Label(SceneBuilder.Child(child, "childAlertIcon", typeof(Image)), "Text", "!");
            button.ChildAddBtn = SceneBuilder.Button(child, "ChildAddBtn", "Add");
            return item;
        }

        /// <summary>The pinned graph widget: the chart with its pointer and axis, the range shading and values, the title, units and
        /// description, the zoom, navigation and preference controls, the arrows for data out of view, the texture graph's image and
        /// progress bar, and the remove button.</summary>
        static GameObject TelemetryGraphPrefab()
        {
            GameObject widget = SceneBuilder.Prefab("TelemetryGraph", typeof(RectTransform), typeof(Image), typeof(TelemetryGraph), typeof(GraphNavigation), typeof(GraphZoomSelection));
            ((RectTransform)widget.transform).sizeDelta = new Vector2(600, 300);
            widget.GetComponent<Widget>().IsResizable = true;
            SceneBuilder.Child<TextMeshProUGUI>(widget, "title");
            SceneBuilder.Child<TextMeshProUGUI>(widget, "units");
            SceneBuilder.Child(widget, "backgroundHighlight", typeof(Image), typeof(SimpleTween), typeof(EVRAFEN.Tweening.HighlightBackground));
            SceneBuilder.Child(widget, "graph", typeof(GraphChart), typeof(CustomChartPointer), typeof(VerticalAxis));
            GameObject ranges = SceneBuilder.Child(widget, "rangePanel");
            ((RectTransform)ranges.transform).sizeDelta = new Vector2(540, 240);
            foreach (string area in new[] { "nominalArea", "warningAreaTop", "warningAreaBottom", "alertAreaTop", "alertAreaBottom", "outOfTimeRangeLeft", "outOfTimeRangeRight" })
            {
                SceneBuilder.Child(ranges, area, typeof(Image));
            }
            foreach (string value in new[] { "warningTop", "warningBottom", "alertTop", "alertBottom" })
            {
                SceneBuilder.Child<TextMeshProUGUI>(SceneBuilder.Child(ranges, value + "Panel"), value + "Value");
            }
            SceneBuilder.Label(SceneBuilder.Child(widget, "noDataAvailablePanel", typeof(Image)), "Text", "No data available");
            SceneBuilder.Label(SceneBuilder.Child(widget, "loadingDataPanel", typeof(Image)), "Text", "Loading data...");
            foreach (string button in new[] { "xZoomResetBtn:Reset time", "yZoomResetBtn:Reset values", "yZoomNominalResetBtn:Nominal range", "preferencesBtn:Preferences", "removeBtn:Remove" })
            {
                SceneBuilder.Button(widget, button.Split(':')[0], button.Split(':')[1]);
            }
            GameObject preferences = SceneBuilder.Child(widget, "preferencesWindow", typeof(Image));
            Toggle(preferences, "displayRangeValues", "Show range values");
            Toggle(preferences, "displayScientificNotation", "Scientific notation");
            SceneBuilder.Child<TextMeshProUGUI>(SceneBuilder.Child(widget, "descriptionPanel", typeof(Image)), "description");
            // A RawImage with no texture draws a plain white rectangle, so the texture graph's
            // image starts out blank.
            SceneBuilder.Child(widget, "graphImage", typeof(RawImage));
            return widget;
        }

        /// <summary>A system's details panel (a widget): its name, close button, the off-nominal and out-of-range marks, and the holder of
        /// its item rows, made from the item prefab (name, value, age, remove, label popup).</summary>
        static GameObject DetailsPanelPrefab()
        {
            GameObject panel = SceneBuilder.Prefab("TelemetryDetailsPanel", typeof(RectTransform), typeof(Image), typeof(TelemetryDetailsPanel), typeof(MouseRaycastInteraction));
            ((RectTransform)panel.transform).sizeDelta = new Vector2(300, 80);
            SceneBuilder.Child<TextMeshProUGUI>(panel, "label");
            SceneBuilder.Button(panel, "closePanelBtn", "Close");
            SceneBuilder.Label(SceneBuilder.Child(panel, "offNominalPanel", typeof(Image)), "Text", "Off-nominal");
            SceneBuilder.Label(SceneBuilder.Child(panel, "outOfRangeIndicator", typeof(Image)), "Text", "Not updated in the expected time");
            GameObject holder = SceneBuilder.Child(panel, "detailItemHolder", typeof(VerticalLayoutGroup));
            SceneBuilder.Set(panel.GetComponent<TelemetryDetailsPanel>(), "detailItemHolderVerticalLayout", holder.GetComponent<VerticalLayoutGroup>());

            GameObject item = SceneBuilder.Prefab("TelemetryDetailsItem", typeof(RectTransform), typeof(LayoutElement), typeof(TelemetryDetailsItem));
            item.GetComponent<LayoutElement>().preferredHeight = 24;
            GameObject button = SceneBuilder.Child(item, "itemBtn", typeof(Image), typeof(Button));
            GameObject label = SceneBuilder.Child(button, "labelText", typeof(TextMeshProUGUI), typeof(EventTrigger));
            SceneBuilder.Set(item.GetComponent<TelemetryDetailsItem>(), "labelTrigger", label.GetComponent<EventTrigger>());
            SceneBuilder.Child<TextMeshProUGUI>(SceneBuilder.Child(button, "valueHolder", typeof(LayoutElement)), "valueText");
            SceneBuilder.Child<TextMeshProUGUI>(button, "deltaTimeText");
            SceneBuilder.Label(SceneBuilder.Child(button, "missingDataImage", typeof(Image)), "Text", "No data");
            SceneBuilder.Label(SceneBuilder.Child(button, "outOfRangeIndicator", typeof(Image)), "Text", "Old");
            SceneBuilder.Button(item, "removeBtn", "Remove");
            SceneBuilder.Child<TextMeshProUGUI>(SceneBuilder.Child(item, "labelPopup", typeof(Image)), "labelPopupText");
            SceneBuilder.Set(panel.GetComponent<TelemetryDetailsPanel>(), "telemetryDetailsItemPrefab", item);
            return panel;
        }

        /// <summary>Exploded-view diagnostics: SatDiagnostics with the exploded-view UI (the part info box with its line to the part and
        /// its item prefab) and background, the exploded view and its camera in the world, and the parts of the ACE model, named after
        /// the systems its telemetry belongs to.</summary>
        static void Diagnostics()
        {
            var diagnostics = SceneBuilder.Child<SatDiagnostics>(canvas, "SatDiagnostics");
            GameObject go = diagnostics.gameObject;
            GameObject ui = SceneBuilder.Child(go, "explodedViewUI");
            var box = SceneBuilder.Child<SatellitePartInfoBox>(ui, "SatellitePartInfoBox");
            box.gameObject.AddComponent<Image>();
            SceneBuilder.Child<TextMeshProUGUI>(box.gameObject, "dialogTitle");
            SceneBuilder.Button(box.gameObject, "closeInfoBox", "Close");
            SceneBuilder.Label(SceneBuilder.Child(box.gameObject, "noTelemetryMessage"), "Text", "No telemetry for this part");
            SceneBuilder.Child(box.gameObject, "telemetryList", typeof(VerticalLayoutGroup));
            var line = SceneBuilder.Child(box.gameObject, "partLine", typeof(VectorObject2D), typeof(PartLine)).GetComponent<PartLine>();
            line.infoBox = (RectTransform)box.transform;
            box.gameObject.SetActive(false);
            GameObject item = SceneBuilder.Prefab("InfoBoxTelemetryItem", typeof(RectTransform), typeof(Image), typeof(Button), typeof(Tooltip), typeof(InfoBoxTelemetryItem));
            foreach (string text in new[] { "metric", "currentValue", "unit" })
            {
                SceneBuilder.Child<TextMeshProUGUI>(item, text);
            }
            SceneBuilder.Label(SceneBuilder.Child(item, "alertIcon", typeof(Image)), "Text", "Alert");
            SceneBuilder.Set(box, "telemetryItemPrefab", item.GetComponent<InfoBoxTelemetryItem>());
            ui.SetActive(false);
            SceneBuilder.Child(go, "backgroundCanvas", typeof(Image)).SetActive(false);
            SceneBuilder.Set(diagnostics, "favouritesButton", Get<HudManager>().transform.Find("TopNav/openFavourites").GetComponent<Button>());

            // The exploded view: the copy of the model at the origin of its own world, which its camera looks at
            SceneBuilder.Child<ExplodedView>(world, "ExplodedView");
            var camera = SceneBuilder.Child<ExplodedViewCamera>(world, "ExplodedViewCamera");
            line.secCamera = camera.GetComponent<Camera>();

            // The ACE model's parts, where the satellites' area made the model
            if (satelliteManager.SatelliteModels.Length > 0)
            {
                GameObject ace = satelliteManager.SatelliteModels[0];
                string[] parts = { "Power", "Thermal", "Attitude", "Communications", "SWEPAM", "MAG", "EPAM", "SIS" };
                for (int i = 0; i < parts.Length; i++)
                {
                    float angle = i * Mathf.PI * 2 / parts.Length;
                    // The MeshFilter gets no mesh, so each part draws nothing, unlike a modelled
                    // part. Only its BoxCollider and its layer are left for clicks to find.
                    GameObject part = SceneBuilder.Child(ace, parts[i], typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
                    part.layer = PartLayer;
                    // The parts sit on a ring of radius 0.8 around the model and alternate 0.16
                    // below and above its centre. With 8 names the angle steps by π/4, so i = 2
                    // gives angle π/2 and position (0, -0.16, 0.8), and i = 3 gives about (-0.57,
                    // 0.16, 0.57).
                    part.transform.localPosition = new Vector3(Mathf.Cos(angle), (i % 2) * 0.4f - 0.2f, Mathf.Sin(angle)) * 0.8f;
                    part.transform.localScale = Vector3.one * 0.4f;
                }
            }
        }

        /// <summary>A TextMesh Pro input field with its text.</summary>
        static TMP_InputField TmpField(GameObject parent, string name)
        {
            TMP_InputField field = SceneBuilder.Child(parent, name, typeof(Image), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            field.textComponent = SceneBuilder.Child<TextMeshProUGUI>(field.gameObject, "Text");
            return field;
        }
    }
}
