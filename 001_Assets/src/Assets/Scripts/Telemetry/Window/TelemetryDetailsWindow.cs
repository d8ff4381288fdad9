/*
 * Keeps a list of pinned telemetry items and one details panel per telemetry system, each panel
 * hosted in a widget created through WidgetLayout. Pinning a whole system or a single item records
 * the pinned item and fetches data from TelemetryDataManager with the "ace" source. Each item then
 * passes through UpdateDataWindowWithLatestData to AddSystemPanel, which creates the system's
 * panel on first use and otherwise sets the item's value on the existing panel. Every frame,
 * Update pushes the current UTC time to all panels and refreshes the out-of-range indicator, while
 * nominal status is recomputed whenever panels or items are added or removed.
 */
using EVRAFEN.Telemetry;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class TelemetryDetailsWindow : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so if more than one instance exists, the last one to wake is the one
    /// other code reaches.
    /// </summary>
    public static TelemetryDetailsWindow Instance;

    [SerializeField] private TelemetryWindow telemetryWindow;

    [SerializeField] private Toggle useScientificNotationToggle;
    [SerializeField] private Toggle roundPrecisionToggle;

    /// <summary>
    /// An item must be in this list before its data is shown, because
    /// UpdateDataWindowWithLatestData drops data for anything FindPinnedTelemetryItem cannot find
    /// here.
    /// </summary>
    private readonly List<TelemetryWindow.PinnedTelemetryItem> pinnedTelemetryItems = new List<TelemetryWindow.PinnedTelemetryItem>();
    /// <summary>
    /// Holds one panel per system name, looked up by Name; items with an empty system or "unknown"
    /// share the panel named "Unknown".
    /// </summary>
    private readonly List<TelemetryDetailsPanel> systemPanels = new List<TelemetryDetailsPanel>();

    [SerializeField] private Transform detailsPanelHolder;
    [SerializeField] private GameObject telemetryDetailsPanelPrefab;

    [SerializeField] private TextMeshProUGUI timestampText;
    [SerializeField] private DateTimeSelection.TimeSpanSelector expectedUpdateRange;
    [SerializeField] private Image offNominalPanel;
    [SerializeField] private GameObject outOfRangeIndicator;
    /// <summary>
    /// Refreshed every frame in Update and reused by SetExpectedTimeRange as the base time for
    /// range checks.
    /// </summary>
    private DateTime timestamp;

    [Header("Loading")]
    [SerializeField] private GameObject loadingCircle;

    public static Color DataNormalColor = new Color(0.4f, 0.4f, 0.4f, 1.0f);
    public static Color DataWarningColor = new Color(0.75f, 0.49f, 0.19f, 1);
    public static Color DataAlertColor = new Color(0.75f, 0.19f, 0.19f, 1);
    private TelemetryData.NominalStatus nominalStatus;
    private bool IsOutOfExpectedRange;

    /// <summary>
    /// Needs WidgetLayout.Instance to be set already; the subscription lets a closed widget drop
    /// its panel and unpin its items through RemoveSystemPanel.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        offNominalPanel.gameObject.SetActive(false);
        outOfRangeIndicator.SetActive(false);

        WidgetLayout.Instance.OnWidgetRemoved += RemoveSystemPanel;
    }

    private void Start()
    {
        // The listener is attached before isOn is reset, so if the toggle starts on, the reset
        // fires it once over whatever panels exist at that moment.
        useScientificNotationToggle.onValueChanged.AddListener((value) =>
        {
            foreach (TelemetryDetailsPanel detailsPanel in systemPanels)
            {
                detailsPanel.UpdateScientificNotation();
            }
        });
        useScientificNotationToggle.isOn = false;

        roundPrecisionToggle.onValueChanged.AddListener((value) =>
        {
            foreach (TelemetryDetailsPanel detailsPanel in systemPanels)
            {
                detailsPanel.UpdateDecimalPlaceDisplay();
            }
        });
        roundPrecisionToggle.isOn = false;

        // The callback is registered before the field values are set, and the default expected
        // update range is one day (1 day, 0 hours, 0 minutes, 0 seconds).
        expectedUpdateRange.SetCallback(SetExpectedTimeRange);
        expectedUpdateRange.DefaultDay = 1;
        expectedUpdateRange.DefaultHour = 0;
        expectedUpdateRange.DefaultMinute = 0;
        expectedUpdateRange.DefaultSecond = 0;
        expectedUpdateRange.SetFieldValues(
            new TimeSpan(expectedUpdateRange.DefaultDay,
                expectedUpdateRange.DefaultHour,
                expectedUpdateRange.DefaultMinute,
                expectedUpdateRange.DefaultSecond), false);
    }

    /// <summary>
    /// Panels receive the same timestamp each frame, so all their age and range checks measure
    /// against one moment.
    /// </summary>
    private void Update()
    {
        timestamp = DateTime.UtcNow;
        foreach (TelemetryDetailsPanel child in systemPanels)
        {
            child.SetBaseTime(timestamp);
        }

        CheckOutOfRangeStatus();
    }

    public void ToggleLoading(bool isLoading)
    {
        loadingCircle.SetActive(isLoading);
    }

    /// <summary>
    /// Picks the worst status among panels. Warning does not stop the loop, because a later panel
    /// may still raise it to Alert, while Alert breaks at once. For example, statuses [Nominal,
    /// Warning, Alert] become Warning at index 1 and then Alert at index 2, so the panel turns red.
    /// An empty list stays Nominal and hides the panel.
    /// </summary>
    private void CheckNominalStatus()
    {
        nominalStatus = TelemetryData.NominalStatus.Nominal;
        for (int i = 0; i < systemPanels.Count; i++)
        {
            if (systemPanels[i].Status == TelemetryData.NominalStatus.Warning)
            {
                nominalStatus = TelemetryData.NominalStatus.Warning;
            }
            if (systemPanels[i].Status == TelemetryData.NominalStatus.Alert)
            {
                nominalStatus = TelemetryData.NominalStatus.Alert;
                break;
            }
        }
        if (nominalStatus == TelemetryData.NominalStatus.Alert)
        {
            offNominalPanel.color = DataAlertColor;
            offNominalPanel.gameObject.SetActive(true);
        }
        else if (nominalStatus == TelemetryData.NominalStatus.Warning)
        {
            offNominalPanel.color = DataWarningColor;
            offNominalPanel.gameObject.SetActive(true);
        }
        else
        {
            offNominalPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Runs every frame from Update; a single panel out of range is enough to show the indicator.
    /// </summary>
    private void CheckOutOfRangeStatus()
    {
        IsOutOfExpectedRange = false;
        for (int i = 0; i < systemPanels.Count; i++)
        {
            if (systemPanels[i].IsOutOfExpectedRange)
            {
                IsOutOfExpectedRange = true;
                break;
            }
        }
        outOfRangeIndicator.SetActive(IsOutOfExpectedRange);
    }

    public TimeSpan GetExpectedUpdateRange()
    {
        return expectedUpdateRange.GetTimeSpan();
    }

    public bool IsUsingScientificNotation()
    {
        return useScientificNotationToggle.isOn;
    }

    public bool IsLimitingDecimalPlaceDisplay()
    {
        return roundPrecisionToggle.isOn;
    }

    /// <summary>
    /// Loading is switched on here and switched off at the end of UpdateSystemData.
    /// </summary>
    public void PinTelemetrySystem(Satellite satellite, string systemToPin)
    {
        ToggleLoading(true);

        Dictionary<string, TelemetryMetadata> telemItemsInSystem = new Dictionary<string, TelemetryMetadata>();
        foreach (KeyValuePair<string, TelemetryMetadata> telemetryData in satellite.TelemetryMetadata)
        {
            // The "Unknown" system collects items whose System is null, empty or lowercase
            // "unknown", matching the name AddSystemPanel gives them.
            if (systemToPin == "Unknown")
            {
                if (string.IsNullOrEmpty(telemetryData.Value.System) || telemetryData.Value.System == "unknown")
                {
                    telemItemsInSystem.Add(telemetryData.Key, telemetryData.Value);
                    if (FindPinnedTelemetryItem(telemetryData.Value) == null)
                    {
                        pinnedTelemetryItems.Add(new TelemetryWindow.PinnedTelemetryItem(satellite, telemetryData.Value));
                    }
                }
            }
            if (telemetryData.Value.System == systemToPin)
            {
                telemItemsInSystem.Add(telemetryData.Key, telemetryData.Value);
                if (FindPinnedTelemetryItem(telemetryData.Value) == null)
                {
                    pinnedTelemetryItems.Add(new TelemetryWindow.PinnedTelemetryItem(satellite, telemetryData.Value));
                }
            }
        }

        Debug.Log("This is ACE, fetching telemetry for system \"" + systemToPin + "\"");
        // The expected items and the fetched data are passed together, so UpdateSystemData can
        // still show items that came back without data.
        UpdateSystemData(satellite, telemItemsInSystem, TelemetryDataManager.GetSystemData("ace", satellite.TelemetryMetadata, systemToPin));

    }

    /// <summary>
    /// Items with fetched data and known metadata are displayed with that data, and any data record
    /// lacking Metadata gets it filled in. The remaining expected items are displayed with null.
    /// For example, expected {A, B} with data only for A shows A with its latest sample and B with
    /// an empty sample. Null telemetryData shows every expected item empty.
    /// </summary>
    public void UpdateSystemData(Satellite satellite, Dictionary<string, TelemetryMetadata> telemItemsInSystem, Dictionary<string, TelemetryData> telemetryData)
    {
        Dictionary<string, TelemetryMetadata> items = new Dictionary<string, TelemetryMetadata>();

        if (telemetryData != null)
        {
            foreach (KeyValuePair<string, TelemetryData> td in telemetryData)
            {
                if (satellite.TelemetryMetadata.TryGetValue(td.Key, out TelemetryMetadata metadata))
                {
                    items.Add(td.Key, metadata);

                    if (td.Value.Metadata == null)
                    {
                        td.Value.Metadata = metadata;
                    }

                    UpdateDisplayedTelemetryDetails(metadata, td.Value);
                }
            }
        }

        // Except compares whole key/value pairs; because both sides take their values from
        // satellite.TelemetryMetadata, an item drops out exactly when its key received data.
        foreach (TelemetryMetadata telemItem in telemItemsInSystem.Except(items).ToDictionary(data => data.Key, data => data.Value).Values)
        {
            UpdateDisplayedTelemetryDetails(telemItem, null);
        }
        ToggleLoading(false);
    }

    public void PinTelemetryItem(Satellite satellite, TelemetryMetadata telemItemToPin)
    {
        PinTelemetryItem(satellite, telemItemToPin, false, new PinnedTelemetryWidget.Layout());
    }

    /// <summary>
    /// The layout only matters when this item's system has no panel yet, because an existing panel
    /// just gets the new value.
    /// </summary>
    public void PinTelemetryItem(Satellite satellite, TelemetryMetadata telemItemToPin, bool setPositionAndSize, PinnedTelemetryWidget.Layout layout)
    {
        ToggleLoading(true);

        if (FindPinnedTelemetryItem(telemItemToPin) == null)
        {
            pinnedTelemetryItems.Add(new TelemetryWindow.PinnedTelemetryItem(satellite, telemItemToPin));
        }

        var telemetryData = TelemetryDataManager.GetTelemetryItemDataByMetadata("ace", telemItemToPin);
        UpdateDataWindowWithLatestData(telemItemToPin, telemetryData, setPositionAndSize, layout);
        ToggleLoading(false);
    }

    /// <summary>
    /// Unlike PinTelemetryItem, this does not add the item to the pinned list, so its data only
    /// shows if the item is already pinned.
    /// </summary>
    private void FetchACETelemetryItem(TelemetryMetadata metadata)
    {
        Debug.Log("This is ACE. Fetching telemetry item \"" + metadata.ID + "\"");
        var telemetryData = TelemetryDataManager.GetTelemetryItemDataByMetadata("ace", metadata);
        UpdateDisplayedTelemetryDetails(metadata, telemetryData);
        ToggleLoading(false);
    }

    /// <summary>
    /// Re-fetches every pinned item; PinTelemetryItem finds each one already pinned, so the list is
    /// not extended while it is being iterated.
    /// </summary>
    public void UpdateActiveDetailsWidgets()
    {
        foreach (TelemetryWindow.PinnedTelemetryItem telemetryItem in pinnedTelemetryItems)
        {
            PinTelemetryItem(telemetryItem.Satellite, telemetryItem.Metadata);
        }
    }

    public void UpdateDisplayedTelemetryDetails(TelemetryMetadata metadata, TelemetryData telemetryData)
    {
        UpdateDataWindowWithLatestData(metadata, telemetryData, false, new PinnedTelemetryWidget.Layout());
    }

    /// <summary>
    /// Both guards stop data for items that are not pinned. Null data still reaches AddSystemPanel,
    /// which then shows a default sample.
    /// </summary>
    public void UpdateDataWindowWithLatestData(TelemetryMetadata metadata, TelemetryData telemetryData, bool setPositionAndSize, PinnedTelemetryWidget.Layout layout)
    {
        if (pinnedTelemetryItems.Count == 0)
        {
            return;
        }

        if (FindPinnedTelemetryItem(metadata) == null)
        {
            return;
        }

        if (telemetryData == null)
        {
            AddSystemPanel(metadata, null, setPositionAndSize, layout, default(Color));
        }
        else
        {
            AddSystemPanel(metadata, telemetryData, setPositionAndSize, layout, default(Color));
        }

        ToggleLoading(false);
    }

    public void AddSystemPanel(TelemetryMetadata metadata, TelemetryData telemetryData, Color color = default)
    {
        AddSystemPanel(metadata, telemetryData, false, new PinnedTelemetryWidget.Layout(), color);
    }

    public void AddSystemPanel(TelemetryMetadata metadata, TelemetryData telemetryData, bool setPositionAndSize, PinnedTelemetryWidget.Layout layout, Color color = default)
    {
        if (metadata == null)
        {
            Debug.Log("Can't add system, metadata is null");
            return;
        }

        // Normalises empty and "unknown" system names to "Unknown" so they share one panel.
        string systemName = "";
        if (string.IsNullOrEmpty(metadata.System) || metadata.System == "unknown")
        {
            systemName = "Unknown";
        }
        else
        {
            systemName = metadata.System;
        }

        TelemetryDetailsPanel newTelemetryDetailsPanel = systemPanels.Find(panel => panel.Name == systemName);
        // Without data, the item is set with a default sample instead of being skipped.
        TelemetryData.TelemetrySample latestSample = telemetryData?.GetLatestSample() ?? default(TelemetryData.TelemetrySample);
        if (newTelemetryDetailsPanel == null)
        {
            // A new widget is created only for the first item of a system, and its resize event
            // keeps the pinned layout in step with the widget.
            Widget widget = WidgetLayout.Instance.AddWidget(telemetryDetailsPanelPrefab, setPositionAndSize, layout, true);
            widget.OnWidgetResize += UpdatePinnedDetailsWidget;
            newTelemetryDetailsPanel = widget.GetComponent<TelemetryDetailsPanel>();
            systemPanels.Add(newTelemetryDetailsPanel);

            // The panel index is the list count after adding, so the first panel gets 1.
            newTelemetryDetailsPanel.Initialize(systemName, systemPanels.Count, color);
            newTelemetryDetailsPanel.SetItemValue(metadata, latestSample);
            newTelemetryDetailsPanel.gameObject.name = systemName;
            // Called once right away so the new item is registered with its widget before any
            // resize happens.
            UpdatePinnedDetailsWidget(widget, widget.GetSize());
        }
        else
        {
            TelemetryDetailsPanel telemetryDetailsSystemPanel = systemPanels.Find(panel => panel.Name == systemName);
            if (telemetryDetailsSystemPanel != null)
            {
                telemetryDetailsSystemPanel.SetItemValue(metadata, latestSample);
            }
        }

        // Any add or update can change the worst status or range state, so both are rechecked.
        CheckAllItemsStatus();
    }

    /// <summary>
    /// Registers the widget against each item's metadata in the TelemetryWindow's pinned layout;
    /// widgets without a TelemetryDetailsPanel are ignored.
    /// </summary>
    internal void UpdatePinnedDetailsWidget(Widget widget, Vector2 size)
    {
        var sys = widget.GetComponent<TelemetryDetailsPanel>();
        if (sys != null)
        {
            foreach (TelemetryDetailsItem detailsItem in sys.GetTelemetryDetailsItems())
            {
                telemetryWindow.PinnedTelemetryLayout.SetPinnedDetailItemWidgetDetails(detailsItem.Metadata, widget);
            }
        }
    }

    /// <summary>
    /// Called when the user changes the expected range; it uses the timestamp from the last Update
    /// rather than reading the clock again.
    /// </summary>
    private void SetExpectedTimeRange(TimeSpan span)
    {
        foreach (TelemetryDetailsPanel sys in systemPanels)
        {
            sys.SetChildrenOutOfRangeStatus(timestamp, span);
        }

        CheckOutOfRangeStatus();
    }

    /// <summary>
    /// With updateLayoutFile false, the items are unpinned but their entries stay in the window's
    /// layout.
    /// </summary>
    public void RemoveSystemPanel(Widget widget, bool updateLayoutFile = true)
    {
        TelemetryDetailsPanel telemetryDetailsPanel = widget.GetComponent<TelemetryDetailsPanel>();

        if (telemetryDetailsPanel == null)
        {
            return;
        }

        foreach (TelemetryDetailsItem telemetryItem in telemetryDetailsPanel.GetTelemetryDetailsItems())
        {
            RemovePinnedTelemetryItem(telemetryItem);
            if (updateLayoutFile)
            {
                telemetryWindow.RemoveDetailItemFromLayout(telemetryItem.Metadata);
            }
        }

        // The panel is taken out of the list before statuses are rechecked, so it no longer counts
        // toward the indicators, and it is destroyed last.
        systemPanels.Remove(telemetryDetailsPanel);
        CheckAllItemsStatus();
        Destroy(telemetryDetailsPanel.gameObject);
    }

    /// <summary>
    /// Unpins one item without touching its panel, then refreshes both indicators.
    /// </summary>
    public void TelemetryItemHasBeenRemoved(TelemetryDetailsItem detailItem)
    {
        RemovePinnedTelemetryItem(detailItem);
        CheckAllItemsStatus();
    }

    public void CheckAllItemsStatus()
    {
        CheckNominalStatus();
        CheckOutOfRangeStatus();
    }

    private void RemovePinnedTelemetryItem(TelemetryDetailsItem itemToRemove)
    {
        // When no match exists, Remove is given null and changes nothing.
        pinnedTelemetryItems.Remove(FindPinnedTelemetryItem(itemToRemove.Metadata));
    }

    /// <summary>
    /// Identity is the satellite's PrivedexID plus the metadata ID; returns null when nothing
    /// matches.
    /// </summary>
    private TelemetryWindow.PinnedTelemetryItem FindPinnedTelemetryItem(TelemetryMetadata itemToFind)
    {
        return pinnedTelemetryItems.Find(pinnedItem => pinnedItem.Satellite.PrivedexID == itemToFind.PrivedexID && pinnedItem.Metadata.ID == itemToFind.ID);
    }

    /// <summary>
    /// Returns a new list in pinning order, so callers can change it without affecting the pinned
    /// items.
    /// </summary>
    public List<TelemetryMetadata> GetAllPinnedTelemetryItems()
    {
        var result = new List<TelemetryMetadata>();
        foreach (var item in pinnedTelemetryItems)
        {
            result.Add(item.Metadata);
        }
        return result;
    }
}
