/*
 * Manages a window of telemetry graph widgets for a satellite, and saves which items are pinned,
 * and where, as a JSON layout. A pin request records the item in the session list and in
 * PinnedTelemetryLayout, then starts AddOrUpdateGraphItem. That coroutine reads data stored in
 * TelemetryDataManager and calls AddGraph, which takes a graph from a pool, fills it and adds it
 * as a widget. Removing a widget sends its graph back to the pool. In Awake the layout is loaded
 * from the autosave file, or that file is created, and the file is rewritten whenever the layout
 * raises OnPinnedItemsUpdated. graphLoadingCount tracks loads still pending and drives the loading
 * circle.
 */
using DynamicPanels;
using MathNet.Spatial.Euclidean;
using Newtonsoft.Json;
using SimpleFileBrowser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static EVRAFEN.Telemetry.PinnedTelemetryWidget;
using static EVRAFEN.Telemetry.TelemetryData;
using static EVRAFEN.Telemetry.TelemetryWindow;
using static EVRAFEN.Telemetry.TelemetryGraph;

namespace EVRAFEN.Telemetry
{
    /// <summary>
    /// Expects PanelCursorHandler, GraphicRaycaster and DynamicPanelsCanvas on the same GameObject;
    /// Awake and Start fetch them with GetComponent.
    /// </summary>
    public class TelemetryWindow : ApiHandler
    {
        #region Windows
        [Header("Windows")]
        [SerializeField] private GameObject mainWindow;

        private PanelCursorHandler panelCursor;
        private WidgetLayout widgetWindow;

        [Header("Prefab Sources")]
        [SerializeField] private GameObject chartGraphPrefab;
        [Header("Buttons")]
        [SerializeField] private Button closeButton;
        [SerializeField] private Button maximizeButton;
        [SerializeField] private Button restoreSizeButton;

        [Header("Loading")]
        [SerializeField] private GameObject loadingCircle;
        /// <summary>
        /// Loads still pending. FetchTelemetrySystem sets it to the number of selected items, each
        /// finished AddOrUpdateGraphItem lowers it by one, and a missing-data load sets it to zero.
        /// </summary>
        private int graphLoadingCount = 0;

        [Header("Pinned Presets")]
        [SerializeField] private Button loadPinnedTelemetryLayoutBtn;
        [SerializeField] private Button savePinnedTelemetryLayoutBtn;

        private DynamicPanelsCanvas mainCanvas;
        private GraphicRaycaster mainCanvasRaycaster;
        private Panel mainWindowPanel;
        /// <summary>
        /// Holds the last value passed to ToggleWindowVisibility, starting hidden.
        /// </summary>
        private bool isWindowVisible = false;
        #endregion

        #region Constants
        public static readonly string MissingTelemetryItem = "No telemetry found for available parameters";

        private const int telemetryItemPageRequestCount = 10;
        #endregion

        #region Pinned Telemetry Items and presets
        /// <summary>
        /// Replaced by a new instance whenever a preset is loaded, so handlers on the old instance
        /// are lost; LoadLayoutPresetFromFile subscribes the autosave handler again on each new
        /// instance.
        /// </summary>
        [HideInInspector] public PinnedTelemetryLayout PinnedTelemetryLayout = new PinnedTelemetryLayout();

        /// <summary>
        /// Start folders for the load and save dialogs. The save folder also changes on every
        /// autosave, because SavePinnedItemsToJson sets it.
        /// </summary>
        string lastLayoutLoadDirectory = "";
        string lastLayoutSaveDirectory = "";

        /// <summary>
        /// Set by the fetch coroutines; LoadPinnedItemsFromJson restores layout entries only for
        /// this satellite.
        /// </summary>
        Satellite currentSatellite;
        #endregion

        #region Telemetry Property Storage
        /// <summary>
        /// Active graphs. After SortGraphs, their list order matches their sibling order under the
        /// widget window.
        /// </summary>
        private readonly List<TelemetryGraph> telemetryGraphs = new List<TelemetryGraph>();
        /// <summary>
        /// Deactivated, reset graphs kept as children of the widget window so GetGraphFromPool can
        /// reuse them instead of instantiating.
        /// </summary>
        private readonly List<TelemetryGraph> unusedTelemetryGraphs = new List<TelemetryGraph>();
        private readonly List<GraphProperties> graphProperties = new List<GraphProperties>();
        #endregion

        #region Graph Common Properties
        /// <summary>
        /// AddGraph picks a colour by active graph count modulo 6. The new graph is already
        /// counted, so the first graph gets index 1 (yellow) and red is used only when the count is
        /// a multiple of 6.
        /// </summary>
        private readonly Color[] graphColors = new Color[] { Color.red, Color.yellow, Color.green, Color.blue, Color.magenta, Color.cyan };
        private readonly WaitForSeconds updateFrequency = new WaitForSeconds(60f);
        #endregion
        /// <summary>
        /// Pairs a satellite with one telemetry item's metadata; IsTelemetryPinned and RemoveGraph
        /// match on both fields with ==.
        /// </summary>
        public class PinnedTelemetryItem
        {
            public Satellite Satellite;
            public TelemetryMetadata Metadata;

            public PinnedTelemetryItem(Satellite satellite, TelemetryMetadata metadata)
            {
                Satellite = satellite;
                Metadata = metadata;
            }
        }

        /// <summary>
        /// Pins for this session only; the saved copy lives in PinnedTelemetryLayout.
        /// </summary>
        private readonly List<PinnedTelemetryItem> pinnedTelemetryItems = new List<PinnedTelemetryItem>();
        /// <summary>
        /// These callbacks are assigned again each time a file dialog opens.
        /// </summary>
        private SimpleFileBrowser.FileBrowser.OnSuccess onSave;
        private SimpleFileBrowser.FileBrowser.OnCancel onCanceled;
        private SimpleFileBrowser.FileBrowser.OnSuccess onLoad;

        private void Awake()
        {
            panelCursor = GetComponent<PanelCursorHandler>();
            mainCanvasRaycaster = GetComponent<GraphicRaycaster>();

            widgetWindow = WidgetLayout.Instance;

            closeButton.onClick.AddListener(() =>
            {
                ToggleWindowVisibility(false);
            });
            // Closing a widget sends its graph back to the pool and removes its pin.
            widgetWindow.OnWidgetRemoved += RemoveGraph;
            widgetWindow.gameObject.SetActive(false);


            loadPinnedTelemetryLayoutBtn.onClick.AddListener(() => LoadPinnedTelemetryItemLayout());
            savePinnedTelemetryLayoutBtn.onClick.AddListener(() => SavePinnedTelemetryItemLayout());
            lastLayoutLoadDirectory = SaveDataPaths.TelemetryItemsLayoutDirectory;
            lastLayoutSaveDirectory = SaveDataPaths.TelemetryItemsLayoutDirectory;
            // Both branches leave exactly one autosave subscription on the current layout
            // instance: the load path subscribes inside LoadLayoutPresetFromFile, and the else
            // branch subscribes below.
            if (File.Exists(SaveDataPaths.TelemetryItemsLayoutFile))
            {
                // Load the pinned items from the json file
                LoadLayoutPresetFromFile(SaveDataPaths.TelemetryItemsLayoutFile);
            }
            else
            {
                // Otherwise, create the layout file from the current layout
                SavePinnedItemsToJson();

                //This will handle resaving the telemetry items layout file. Gets called after a widget is added or moved
                PinnedTelemetryLayout.OnPinnedItemsUpdated += () => { SavePinnedItemsToJson(); };
            }

            // The path's '/' separators become '\' for the file browser, as the dialogs below also
            // do.
            FileBrowser.AddQuickLink("Saved Layouts", SaveDataPaths.TelemetryItemsLayoutDirectory.Replace('/', '\\'));
        }

        /// <summary>
        /// Runs after Awake, so widgetWindow is already set when OnWidgetUpdated is hooked.
        /// </summary>
        private void Start()
        {
            mainCanvas = GetComponent<DynamicPanelsCanvas>();
            mainCanvas.SaveLayout();
            // The panel is locked and hides its own close and maximize buttons; this class's
            // maximize and restore buttons replace them.
            mainWindowPanel = PanelUtils.CreatePanelFor(mainWindow.GetComponent<RectTransform>(), mainCanvas, locked: true, hideCloseButton: true, hideMaximizeButton: true);
            restoreSizeButton.gameObject.SetActive(false);
            restoreSizeButton.onClick.AddListener(UnMaximizeWindow);
            maximizeButton.onClick.AddListener(MaximizeWindow);
            mainWindowPanel.ToggleAnchorZones(false);
            // Each move or resize of a widget is copied into the saved layout.
            widgetWindow.OnWidgetUpdated += UpdatePinnedGraphWidget;
        }

        /// <summary>
        /// A parse error shows a dialog. A null result becomes an empty layout, so
        /// PinnedTelemetryLayout is never null afterwards.
        /// </summary>
        private void LoadLayoutPresetFromFile(string file)
        {
            PinnedTelemetryLayout = SaveDataHandler.LoadDataFromJson<PinnedTelemetryLayout>(file, onError: delegate (Exception e)
            {
                MainCanvas.Instance.ShowConfirmationWindow(ConfirmationDialog.ConfirmationDialogType.Close, "Can't load autosaved telemetry preset. Format not valid", "Accept", ConfirmationDialog.ConfirmationWindowSizeNames.Medium);
            });

            if (PinnedTelemetryLayout == null)
            {
                PinnedTelemetryLayout = new();
            }
            PinnedTelemetryLayout.OnPinnedItemsUpdated += () => { SavePinnedItemsToJson(); };
        }

        /// <summary>
        /// Returns null when the satellite has no metadata dictionary. An ID missing from the
        /// dictionary gets a placeholder named "&lt;name&gt;", with system "No System" and units
        /// "N/A".
        /// </summary>
        private TelemetryMetadata FindTelemetryMetadata(Satellite satellite, string telemID)
        {
            if (satellite.TelemetryMetadata == null)
            {
                return null;
            }
            else
            {
                satellite.TelemetryMetadata.TryGetValue(telemID, out TelemetryMetadata metadata);
                return metadata ?? CreateDefaultMetadata(telemID);
            }
        }

        private TelemetryMetadata CreateDefaultMetadata(string id)
        {
            return new(
                new TelemetryMetadataResult()
                {
                    id = id,
                    name = "<name>",
                    system = "No System",
                    units = "N/A"
                }
            );
        }

        /// <summary>
        /// Saves the current layout before docking to the root, so UnMaximizeWindow can return to
        /// it.
        /// </summary>
        private void MaximizeWindow()
        {
            mainCanvas.SaveLayout();
            mainWindowPanel.DockToRoot(Direction.Left);
            restoreSizeButton.gameObject.SetActive(true);
            maximizeButton.gameObject.SetActive(false);
        }

        private void UnMaximizeWindow()
        {
            // Restores the layout saved by the most recent SaveLayout call, which is usually the
            // one in MaximizeWindow.
            mainCanvas.LoadLayout();
            restoreSizeButton.gameObject.SetActive(false);
            maximizeButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Turning off the cursor handler and raycaster along with the window keeps the hidden
        /// canvas from taking pointer input.
        /// </summary>
        public void ToggleWindowVisibility(bool isVisible)
        {
            isWindowVisible = isVisible;

            //set graph window to visible/invisible
            mainWindow.SetActive(isVisible);

            //(dis)allow for window to be moved
            panelCursor.enabled = isVisible;
            mainCanvasRaycaster.enabled = isVisible;
        }

        public bool IsVisible()
        {
            return isWindowVisible;
        }

        private bool IsTelemetryPinned(Satellite satellite, TelemetryMetadata metadata)
        {
            return pinnedTelemetryItems.Find(item => item.Satellite == satellite && item.Metadata == metadata) != null;
        }

        /// <summary>
        /// Rebuilds the graph widgets first, then the detail widgets, for the current satellite,
        /// keyed by its PrivedexID and placed at their saved layouts. A saved entry is skipped if
        /// its TelemetryID is no longer in the satellite's metadata.
        /// </summary>
        public void LoadPinnedItemsFromJson()
        {
            if (currentSatellite == null)
            {
                return;
            }
            if (currentSatellite.TelemetryMetadata == null)
            {
                return;
            }

            List<PinnedTelemetryWidget> savedGraphPinnedItems;
            if (PinnedTelemetryLayout.GraphsTelemetryItems.TryGetValue(currentSatellite.PrivedexID, out savedGraphPinnedItems))
            {
                foreach (var savedPinnedItem in savedGraphPinnedItems)
                {
                    if (currentSatellite.TelemetryMetadata.TryGetValue(savedPinnedItem.TelemetryID, out TelemetryMetadata telemetryMetadata))
                    {
                        PinTelemetryGraphWidget(currentSatellite, telemetryMetadata, true, savedPinnedItem.GetLayout());
                    }
                }
            }
            List<PinnedTelemetryWidget> savedDetailItems;
            if (PinnedTelemetryLayout.DetailsTelemetryItems.TryGetValue(currentSatellite.PrivedexID, out savedDetailItems))
            {
                foreach (var savedPinnedItem in savedDetailItems)
                {
                    if (currentSatellite.TelemetryMetadata.TryGetValue(savedPinnedItem.TelemetryID, out TelemetryMetadata telemetryMetadata))
                    {
                        PinTelemetryDetailsItemWidget(currentSatellite, telemetryMetadata, true, savedPinnedItem.GetLayout());
                    }
                }
            }
        }

        /// <summary>
        /// An empty path means the autosave file. The output is indented JSON with null values
        /// written out.
        /// </summary>
        private void SavePinnedItemsToJson(string path = "")
        {
            if (string.IsNullOrEmpty(path))
            {
                path = SaveDataPaths.TelemetryItemsLayoutFile;
            }

            lastLayoutSaveDirectory = Path.GetDirectoryName(path);
            SaveDataHandler.SaveDataToJson(path, PinnedTelemetryLayout, Formatting.Indented, NullValueHandling.Include);
        }

        /// <summary>
        /// A count of zero or below hides the circle.
        /// </summary>
        private void ToggleLoading()
        {
            if (graphLoadingCount > 0)
            {
                loadingCircle.SetActive(true);
            }
            else
            {
                loadingCircle.SetActive(false);
            }
        }

        /// <summary>
        /// A widget can hold a graph, a details panel or neither. Every item in a details panel is
        /// written with the same widget's layout, because those items share one widget.
        /// </summary>
        internal void UpdatePinnedGraphWidget(Widget widget)
        {
            TelemetryGraph graph = widget.GetComponent<TelemetryGraph>();
            TelemetryDetailsPanel detailsPanel = widget.GetComponent<TelemetryDetailsPanel>();
            if (graph != null && graph.Properties.Metadata != null)
            {
                PinnedTelemetryLayout.SetPinnedGraphItemWidgetDetails(graph.Properties.Metadata, widget);
            }
            if (detailsPanel != null)
            {
                var detailsItems = detailsPanel.GetTelemetryDetailsItems();
                foreach (var detailsItem in detailsItems)
                {
                    PinnedTelemetryLayout.SetPinnedDetailItemWidgetDetails(detailsItem.Metadata, widget);
                }
            }
        }

        /// <summary>
        /// Ignores widgets without a graph. It fits the graph to the new size, then saves that size
        /// in the layout.
        /// </summary>
        internal void UpdateGraphSize(Widget widget, Vector2 size)
        {
            TelemetryGraph graph = widget.GetComponent<TelemetryGraph>();
            if (graph == null)
            {
                return;
            }
            graph.UpdateGraphRatio(size);
            UpdatePinnedGraphWidget(widget);
        }

        /// <summary>
        /// Sorts by GetName with string.CompareTo, then applies each position as the sibling index.
        /// For example, "Battery" and "Attitude" end up with Attitude at index 0.
        /// </summary>
        private void SortGraphs()
        {
            telemetryGraphs.Sort(delegate (TelemetryGraph graph1, TelemetryGraph graph2)
            {
                return graph1.GetName().CompareTo(graph2.GetName());
            });
            for (int i = 0; i < telemetryGraphs.Count; i++)
            {
                telemetryGraphs[i].transform.SetSiblingIndex(i);
            }
        }


        private void AddGraphToPool(TelemetryGraph graph)
        {
            //Remove it from the list after reseting everything and having it stop rendering
            graph.gameObject.SetActive(false);
            graph.ResetGraph();
            telemetryGraphs.Remove(graph);
            unusedTelemetryGraphs.Add(graph);
        }

        /// <summary>
        /// Takes the last pooled graph, so removal is from the list's end, or instantiates the
        /// prefab under the widget window. Removing a freshly instantiated graph from the pool is a
        /// no-op.
        /// </summary>
        private TelemetryGraph GetGraphFromPool()
        {
            TelemetryGraph newGraph;
            if (unusedTelemetryGraphs.Count > 0)
            {
                newGraph = unusedTelemetryGraphs[unusedTelemetryGraphs.Count - 1];
                newGraph.gameObject.SetActive(true);
            }
            else
            {
                newGraph = Instantiate(chartGraphPrefab, widgetWindow.transform).GetComponent<TelemetryGraph>();
            }
            telemetryGraphs.Add(newGraph);
            unusedTelemetryGraphs.Remove(newGraph);

            return newGraph;
        }

        public void AddGraph(Satellite satellite, TelemetryMetadata metadata, TelemetryData telemetryData)
        {
            AddGraph(satellite, metadata, telemetryData, false, new Layout());
        }

        /// <summary>
        /// Only the metadata ID is compared, so the same telemetry ID on another satellite does not
        /// get a second graph. With null data the graph is still built, marked as empty and without
        /// points; UpdateGraphWithNewData can fill it later.
        /// </summary>
        public void AddGraph(Satellite satellite, TelemetryMetadata metadata, TelemetryData telemetryData, bool setPositionAndSize, Layout layout)
        {
            if (telemetryGraphs.Find(graph => graph.Properties.Metadata.ID == metadata.ID) != null)
            {
                //If already addded, dont do anything
                return;
            }

            bool doesHaveData = telemetryData != null;

            TelemetryGraph newGraph = GetGraphFromPool();
            // GetGraphFromPool has already added newGraph, so Count includes it. The third graph
            // gets 3 % 6 = 3 (blue).
            newGraph.InitializeGraph(satellite, metadata, graphColors[telemetryGraphs.Count % graphColors.Length], doesHaveData);
            if (doesHaveData)
            {
                newGraph.AddToPointList(telemetryData);
            }
            newGraph.SetupGraph(metadata);
            newGraph.ShowGraph();
            graphProperties.Add(newGraph.Properties);
            // Auto zoom runs first so the nominal-range zoom is applied on top of it.
            newGraph.ZoomAutoCalculate();
            newGraph.ZoomToNominalRange();
            Widget newWidget = widgetWindow.AddWidget(newGraph.gameObject, setPositionAndSize, layout, false);
            // Sizes the graph once right away, because the resize handler is only attached on the
            // next line.
            UpdateGraphSize(newWidget, newWidget.GetSize());
            // A pooled graph gets a new widget each time, so this handler is attached per widget.
            newWidget.OnWidgetResize += UpdateGraphSize;
            SortGraphs();
        }

        public void ResetWindow(bool updateLayoutFile = true)
        {
            widgetWindow.ResetWindow(updateLayoutFile);
        }

        /// <summary>
        /// Handler for OnWidgetRemoved; widgets without a graph are ignored. With updateLayoutFile
        /// false, the entry stays in PinnedTelemetryLayout, so the saved layout keeps it.
        /// </summary>
        internal void RemoveGraph(Widget widget, bool updateLayoutFile = true)
        {
            TelemetryGraph graph = widget.GetComponent<TelemetryGraph>();
            if (graph == null)
            {
                return;
            }
            //Reset static data
            graph.ResetGraph();
            graphProperties.Remove(graph.Properties);
            //Remove the pinned telemetry item
            PinnedTelemetryItem item = pinnedTelemetryItems.Find(item => item.Satellite == graph.Properties.Satellite && item.Metadata == graph.Properties.Metadata);
            if (item == null)
            {
                //Double check it still exists
                return;
            }
            pinnedTelemetryItems.Remove(item);
            if (updateLayoutFile)
            {
                this.PinnedTelemetryLayout.RemovePinnedGraphItem(item.Metadata);
            }
            //Remove the graph
            AddGraphToPool(graph);
        }

        /// <summary>
        /// Affects only the saved layout; session pins and widgets are untouched.
        /// </summary>
        public void RemoveDetailItemFromLayout(TelemetryMetadata metadata)
        {
            this.PinnedTelemetryLayout.RemovePinnedDetailsItem(metadata);
        }

        /// <summary>
        /// Waits one frame, then picks the metadata that belongs to systemName. The unknown-system
        /// name also matches items whose System is empty or TelemetryMetadata.UnknownSystemName.
        /// </summary>
        public IEnumerator FetchTelemetrySystem(Satellite satellite, string systemName)
        {
            yield return null;
            currentSatellite = satellite;

            var allTelemMetadata = satellite.TelemetryMetadata;
            Dictionary<string, TelemetryMetadata> telemMetadatasToFetchData = new Dictionary<string, TelemetryMetadata>();

            foreach (var item in allTelemMetadata)
            {
                if (systemName == HierarchyParent.UnknownSystemName)
                {
                    if (string.IsNullOrEmpty(item.Value.System) || item.Value.System == TelemetryMetadata.UnknownSystemName)
                    {
                        telemMetadatasToFetchData.Add(item.Key, item.Value);
                        // Skips the second check, because Dictionary.Add would throw on a
                        // duplicate key if that item also matched it.
                        continue;
                    }
                }

                if (item.Value.System == systemName)
                {
                    telemMetadatasToFetchData.Add(item.Key, item.Value);
                }
            }
            // Set before any load starts; each item's AddOrUpdateGraphItem lowers it.
            graphLoadingCount = telemMetadatasToFetchData.Count;
            foreach (var item in telemMetadatasToFetchData)
            {
                FetchACETelemetryItem(satellite, item.Value, isAddingNewGraph: true);
                PinTelemetryGraphWidget(satellite, item.Value);
                // Handles one item per frame, so a large system does not stall a single frame.
                yield return null;
            }
        }

        /// <summary>
        /// Both FetchACETelemetryItem and PinTelemetryGraphWidget start AddOrUpdateGraphItem. The
        /// pin's coroutine runs at once, while the fetch's waits one frame, so the second AddGraph
        /// finds the same ID and does nothing.
        /// </summary>
        public void PinTelemetryItem(Satellite satellite, TelemetryMetadata metadata)
        {
            //Displays a telemetry item straight from the manage telemetry window
            FetchACETelemetryItem(satellite, metadata, isAddingNewGraph: true);
            PinTelemetryGraphWidget(satellite, metadata);
            PinTelemetryDetailsItemWidget(satellite, metadata);
        }

        /// <summary>
        /// The interaction blocker stays on while the dialog is open, and both callbacks turn it
        /// off.
        /// </summary>
        private void LoadPinnedTelemetryItemLayout()
        {
            FileBrowser.SetFilters(false, new FileBrowser.Filter("JSON File", ".json"));

            onLoad = loadPaths =>
            {
                // Only the first selected path is used. If that file does not exist, the current
                // layout stays and is rebuilt.
                string loadFile = loadPaths[0];
                MainCanvas.Instance.ToggleInteractionBlocker(false);
                //Set up the layout and pinned items
                if (File.Exists(loadFile))
                {
                    LoadLayoutPresetFromFile(loadFile);
                }
                // Clears the current widgets with updateLayoutFile false before the restore, so
                // the layout just loaded is not stripped by the removals.
                WidgetLayout.Instance.ResetWindow(false);
                lastLayoutLoadDirectory = Path.GetDirectoryName(loadFile);
                LoadPinnedItemsFromJson();
                // Writes the loaded preset to the autosave file, so Awake reloads it next time.
                // This also moves the save folder to the autosave directory.
                SavePinnedItemsToJson();
            };
            // Cancel Callback
            onCanceled = () =>
            {
                MainCanvas.Instance.ToggleInteractionBlocker(false);
            };
            MainCanvas.Instance.ToggleInteractionBlocker(true);
            FileBrowser.ShowLoadDialog(onLoad, onCanceled, FileBrowser.PickMode.Files, false, true, null, lastLayoutLoadDirectory.Replace('/', '\\'), "Load Layout", "Load Layout", "Loading a layout will overwrite what is currently viewed.");
        }

        private void SavePinnedTelemetryItemLayout()
        {
            FileBrowser.SetFilters(false, new FileBrowser.Filter("JSON File", ".json"));

            // Saving to the chosen path also makes its folder the next start folder for the save
            // dialog.
            onSave = savePaths =>
            {
                MainCanvas.Instance.ToggleInteractionBlocker(false);
                string savePath = savePaths[0];
                SavePinnedItemsToJson(savePath);
            };
            // Cancel Callback
            onCanceled = () =>
            {
                MainCanvas.Instance.ToggleInteractionBlocker(false);
            };
            MainCanvas.Instance.ToggleInteractionBlocker(true);
            FileBrowser.ShowSaveDialog(onSave, onCanceled, FileBrowser.PickMode.Files, false, initialPath: lastLayoutSaveDirectory.Replace('/', '\\'), initialFilename: "Telemetry_Items_Layout.json", "Save Telemetry Layout", "Save Layout");
        }

        private void PinTelemetryDetailsItemWidget(Satellite satellite, TelemetryMetadata metadata)
        {
            PinTelemetryDetailsItemWidget(satellite, metadata, false, new Layout());
        }
        /// <summary>
        /// Unlike the graph version, this adds the layout entry with no duplicate check.
        /// </summary>
        private void PinTelemetryDetailsItemWidget(Satellite satellite, TelemetryMetadata metadata, bool setPositionAndSize, Layout layout)
        {
            PinnedTelemetryLayout.AddPinnedDetailsItem(metadata, layout);
            TelemetryDetailsWindow.Instance.PinTelemetryItem(satellite, metadata, setPositionAndSize, layout);
        }

        private void PinTelemetryGraphWidget(Satellite satellite, TelemetryMetadata metadata)
        {
            PinTelemetryGraphWidget(satellite, metadata, false, new Layout());
        }

        /// <summary>
        /// Records the session pin and the layout entry, then builds the graph at the given layout.
        /// FetchTelemetryItem only waits a frame, sets currentSatellite and refreshes the loading
        /// circle.
        /// </summary>
        private void PinTelemetryGraphWidget(Satellite satellite, TelemetryMetadata metadata, bool setPositionAndSize, Layout layout)
        {
            if (IsTelemetryPinned(satellite, metadata))
            {
                //If already addded, dont do anything
                return;
            }
            pinnedTelemetryItems.Add(new(satellite, metadata));
            PinnedTelemetryLayout.AddPinnedGraphItem(metadata, layout);

            StartCoroutine(AddOrUpdateGraphItem(satellite, metadata, isAddingNewGraph: true, setPositionAndSize, layout));
            StartCoroutine(FetchTelemetryItem(satellite, metadata, isAddingNewGraph: false));
        }

        /// <summary>
        /// Graphs are added by a coroutine one per frame, while the details window is pinned right
        /// away.
        /// </summary>
        public void PinTelemetrySystem(Satellite satellite, string systemName)
        {
            StartCoroutine(FetchTelemetrySystem(satellite, systemName));

            TelemetryDetailsWindow.Instance.PinTelemetrySystem(satellite, systemName);
        }

        /// <summary>
        /// After one frame, records the satellite and refreshes the loading circle from the current
        /// count.
        /// </summary>
        public IEnumerator FetchTelemetryItem(Satellite satellite, TelemetryMetadata metadata, bool isAddingNewGraph)
        {

            yield return null;
            currentSatellite = satellite;
            ToggleLoading();
        }

        /// <summary>
        /// Stores data pulled from the "ace" source under the satellite's PrivedexID and the
        /// metadata ID. The coroutine then reads it back, so a null fetch still yields a graph
        /// built from whatever is already stored.
        /// </summary>
        private void FetchACETelemetryItem(Satellite satellite, TelemetryMetadata metadata, bool isAddingNewGraph)
        {
            Debug.Log("This is ACE. Fetching telemetry item for \"" + metadata.ID + "\"");
            var fetchedTelemetryItem = TelemetryDataManager.GetTelemetryItemDataByMetadata("ace", metadata);
            if (fetchedTelemetryItem != null)
            {
                TelemetryDataManager.StoreTelemetryData(satellite.PrivedexID, metadata.ID, fetchedTelemetryItem);
            }

            StartCoroutine(AddOrUpdateGraphItem(satellite, metadata, isAddingNewGraph));
        }

        /// <summary>
        /// A null result gives an empty dictionary; otherwise each value is wrapped in
        /// TelemetryData under the same key.
        /// </summary>
        private Dictionary<string, TelemetryData> ConvertAPIResult(Dictionary<string, TelemetryItemValuesByDateTime> apiResult)
        {
            if (apiResult == null)
            {
                return new();
            }
            Dictionary<string, TelemetryData> newDict = new();
            foreach (var item in apiResult)
            {
                newDict[item.Key] = new TelemetryData(item.Value);
            }
            return newDict;
        }

        /// <summary>
        /// Waits one frame, then runs the default-layout variant as its own coroutine.
        /// </summary>
        private IEnumerator AddOrUpdateGraphItem(Satellite satellite, TelemetryMetadata metadata, bool isAddingNewGraph)
        {
            yield return null;
            StartCoroutine(AddOrUpdateGraphItem(satellite, metadata, isAddingNewGraph, false, new Layout()));
        }

        private IEnumerator AddOrUpdateGraphItem(Satellite satellite, TelemetryMetadata metadata, bool isAddingNewGraph, bool setPositionAndSize, Layout layout)
        {
            TelemetryData data = TelemetryDataManager.GetTelemetryForSatelliteGivenTelemID(satellite.PrivedexID, telemetryID: metadata.ID);
            // With no stored data, a graph is added even when isAddingNewGraph is false, and the
            // count is forced to zero, which hides the circle.
            if (data == null)
            {
                AddGraph(satellite, metadata, data, setPositionAndSize, layout);

                graphLoadingCount = 0;
                ToggleLoading();
                yield break;
            }
            if (isAddingNewGraph)
            {
                AddGraph(satellite, metadata, data, setPositionAndSize, layout);
            }
            else
            {
                UpdateGraphWithNewData(telemID: metadata.ID, data);
            }

            graphLoadingCount--;
            ToggleLoading();
            yield return null;
        }

        /// <summary>
        /// Matches on ID alone and does nothing when no graph has that ID. Otherwise it appends
        /// points, marks the graph as having data and draws it again.
        /// </summary>
        private void UpdateGraphWithNewData(string telemID, TelemetryData telemetryData)
        {
            TelemetryGraph graph = telemetryGraphs.Find(graph => graph.Properties.Metadata.ID == telemID);
            if (graph != null)
            {
                graph.AddToPointList(telemetryData);
                graph.ToggleGraphContainsData(true);
                graph.ShowGraph();
            }
        }
    }
}
