/*
 * Drives the Unity window that lists a satellite's telemetry, grouped under system headers, with a
 * tab for a second mode and a set of command filter pills. Selecting a satellite or changing tab,
 * filters or alerts funnels into LoadData, which restarts a one-frame-delayed coroutine that
 * rebuilds listItems and hands them to the search list. Visibility is then recomputed per row from
 * the search text and the set of expanded parent names, which survives reloads. Loading and error
 * panels are driven by a per-mode loading flag and the current satellite's API errors.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using EVRAFEN.Utilities;
using Telemetry = EVRAFEN.Telemetry;

public class SystemsAndCommandsWindow : MonoBehaviour
{
	#region Singleton
	/// <summary>
	/// Set in Awake, so any other object reading it before this component has woken sees null.
	/// </summary>
	public static SystemsAndCommandsWindow Instance;
	#endregion

    #region Fields
	#region Debug
	[Header("Debug")]
	public bool DebugMode = false;
	#endregion

    #region External
    [Header("External"), SerializeField] private LayoutAnimator commandAndControlBanner = null;
    #endregion

    #region Serialized Fields
    [Header("Tabs"), SerializeField] private Button telemetryTabButton = null;
	[SerializeField] private TextMeshProUGUI telemetryTabText = null;
	[SerializeField] private Button commandsTabButton = null;
	[SerializeField] private TextMeshProUGUI commandsTabText = null;

	[Header("Messages"), SerializeField] private GameObject messagePanel = null;
	[SerializeField] private TextMeshProUGUI messageText = null;

	[Header("Searchbar and Refresh"), SerializeField] private UISearchbar searchbar = null;
	public Button RefreshListButton = null;
	
	[Header("Filters"), SerializeField] private GameObject commandFiltersPanel = null;
	[SerializeField] private Button pesFilterButton = null;
	[SerializeField] private Button cmdFilterButton = null;
	[SerializeField] private TextMeshProUGUI pesFilterText = null;
	[SerializeField] private TextMeshProUGUI cmdFilterText = null;
	/// <summary>
	/// Built in Awake; these and the two arrays below pair up by position, so slot i of the
	/// buttons, texts and commandFilterStrings must describe the same filter.
	/// </summary>
	private Button[] commandFilterButtons;
	private TextMeshProUGUI[] commandFilterTexts;
	private readonly string[] commandFilterStrings = new string[] { "script", "command" };
	
	[Header("Feedback"), SerializeField] private GameObject loadingPanel = null;
	[SerializeField] private GameObject interactionBlocker = null;
	[SerializeField] private GameObject errorPanel = null;
	[SerializeField] private TextMeshProUGUI errorCode = null;
	[SerializeField] private TextMeshProUGUI errorText = null;

	[Header("Content"), SerializeField] private SystemsAndCommandsSearchList dataList = null;

	[Header("Command and Control"), SerializeField] private GameObject commandAndControlPanel = null;
	[SerializeField] private Button commandAndControlButton = null;
	[SerializeField] private Text commandAndControlButtonText = null;
	[SerializeField] private GameObject confirmEnterCommandAndControlWindow = null;
	private string enableCommandAndControlModeText = "Start Command and Control Mode";
	private string disableCommandAndControlModeText = "End Command and Control Mode";
    #region Color
#pragma warning disable 0414 // Ignore the warning "field is assigned but its value is never used", because this variable is designed to be changed in the UnityEditor inspector
    [Header("Command and Control Enabled Colours")]
	[SerializeField] private ColorBlock enableCommandAndControlColors;
	[Header("Command and Control Disabled Colours")]
	[SerializeField] private ColorBlock disableCommandAndControlColors;
#pragma warning restore 0414
	#endregion

	#endregion

	#region Data Structures
	private Satellite currentSatellite;
	/// <summary>
	/// Rows in display order; LoadTelemetry rebuilds this same list and it is passed to the search
	/// list, so an index here is used as a row index there.
	/// </summary>
	private List<HierarchyItem> listItems = new List<HierarchyItem>();
    private List<HierarchyParent> listParents = new List<HierarchyParent>();
    /// <summary>
    /// Names of expanded headers, kept across reloads so a rebuilt list restores which groups were
    /// open.
    /// </summary>
    private List<string> openListParentNames = new List<string>();
    #endregion

    #region State
    /// <summary>
    /// One loading flag per mode, so a load finishing for a mode that is not shown does not hide
    /// the panel of the mode that is.
    /// </summary>
    private Dictionary<ListMode, bool> isListLoading = new Dictionary<ListMode, bool> { 
		{ ListMode.Telemetry, false}, 
		{ ListMode.Commands, false} 
	};
	
	private Color activeTabColor = new Color(0.2352941f, 0.2431373f, 0.2352941f);
	private Color activeTabTextColor = Color.white;
	private Color inactiveTabColor = new Color(0.6117647f, 0.6156863f, 0.6117647f);
	private Color inactiveTabTextColor = new Color(0.2352941f, 0.2431373f, 0.2352941f);

	private Color activePillColor = new Color(0.09411765f, 0.3647059f, 0.6235294f);
	private Color activePillTextColor = Color.white;
	private Color inactivePillColor = new Color(0.6117647f, 0.6156863f, 0.6117647f);
	private Color inactivePillTextColor = new Color(0.2352941f, 0.2431373f, 0.2352941f);

	public enum ListMode
	{
		Telemetry,
		Commands
	}
	private ListMode listMode = ListMode.Telemetry;

	/// <summary>
	/// Holds entries from commandFilterStrings that are currently switched on.
	/// </summary>
	private List<string> commandFilters = new List<string>();
	#endregion
	#endregion

	#region Properties
	public Satellite CurrentSatellite { get => currentSatellite; set => currentSatellite = value; }
	#endregion

	/// <summary>
	/// Pairs the filter buttons and texts in the same order as commandFilterStrings.
	/// </summary>
	private void Awake()
	{
        Instance = this;
		
		commandFilterButtons = new Button[] { pesFilterButton, cmdFilterButton };
		commandFilterTexts = new TextMeshProUGUI[] { pesFilterText, cmdFilterText };
	}

	private void Start()
	{
		#region Initialize Listeners
		// Clears the Telemetry loading flag when the manager reports its data is loaded, covering
		// loads that DelayedLoadData left open while demo data was still arriving.
		Telemetry.TelemetryDataManager.OnDataLoadComplete += delegate { ToggleLoading(ListMode.Telemetry, false); };
		Telemetry.TelemetryDataManager.OnAlertsUpdated += LoadList;

		telemetryTabButton.onClick.AddListener(delegate { SetListMode(ListMode.Telemetry); });
		commandsTabButton.onClick.AddListener(delegate { SetListMode(ListMode.Commands); });

        searchbar.onValueChanged.AddListener(TypingToFilterSystemsAndCommands);

		RefreshListButton.onClick.AddListener(RefreshList);
		
		// Throws if the paired filter arrays differ in length, since the loop below indexes all
		// three with the same i.
		if (commandFilterButtons.Length != commandFilterTexts.Length || commandFilterTexts.Length != commandFilterStrings.Length)
			throw new System.Exception("Command Filter Buttons array and Command Filter Strings array must be of equal length");
		for (int i = 0; i < commandFilterButtons.Length; i++)
		{
			// Copy of the loop variable so each listener captures its own index; capturing i
			// directly would leave every button using the value the loop ended on.
			int index = i;
			commandFilterButtons[index].onClick.AddListener(delegate { ToggleCommandFilter(commandFilterStrings[index]); });
		}

        dataList.ToggleSearchHighlighting(true);		
		dataList.OnItemClick += SystemOrCommandSelected;
		dataList.OnItemAddClick += SystemOrCommandAdded;
		#endregion

		confirmEnterCommandAndControlWindow.SetActive(false);
		UpdateLoadingPanelVisibility();

		// SetListMode and then ApplyCommandFilters both call LoadList; each call to LoadData stops
		// the earlier coroutine, so only the last load actually runs.
		SetListMode(ListMode.Telemetry);
		ApplyCommandFilters();
		HideMessage();
		commandAndControlPanel.SetActive(false);

		dataList.enabled = true;
	}

	private void OnApplicationQuit()
	{
		CancelInvoke();
	}

	/// <summary>
	/// Colours the chosen tab as active and the other as inactive, and shows the filter pills only
	/// in Commands mode.
	/// </summary>
	public void ApplyActiveTab()
	{
		if (listMode == ListMode.Commands)
		{
			telemetryTabButton.image.color = inactiveTabColor;
			telemetryTabText.color = inactiveTabTextColor;
			commandsTabButton.image.color = activeTabColor;
			commandsTabText.color = activeTabTextColor;
		}
		else
		{
			telemetryTabButton.image.color = activeTabColor;
			telemetryTabText.color = activeTabTextColor;
			commandsTabButton.image.color = inactiveTabColor;
			commandsTabText.color = inactiveTabTextColor;
		}
		commandFiltersPanel.SetActive(listMode == ListMode.Commands);
	}

	/// <summary>
	/// Error display is updated before the loading panel on purpose: if the new mode is still
	/// loading, UpdateLoadingPanelVisibility hides the error panel that UpdateErrorDisplay may just
	/// have shown.
	/// </summary>
	public void SetListMode(ListMode mode)
	{
		listMode = mode;
		ApplyActiveTab();

		LoadList();
		UpdateErrorDisplay();
		UpdateLoadingPanelVisibility();
	}

	public ListMode GetListMode()
	{
		return listMode;
	}

	#region Filters
	/// <summary>
	/// A null list is treated as no filters selected.
	/// </summary>
	private void SetCommandFilters(List<string> filters)
	{
		commandFilters = filters ?? new List<string>();
		ApplyCommandFilters();
	}

	/// <summary>
	/// Flips one filter on or off; for example with no filters set, pressing the first pill adds
	/// "script", turns that pill to the active colours and reloads the list.
	/// </summary>
	private void ToggleCommandFilter(string filter)
	{
		if (commandFilters.Contains(filter)) commandFilters.Remove(filter);
		else commandFilters.Add(filter);
		ApplyCommandFilters();
	}

	/// <summary>
	/// Recolours each pill by whether its string is in commandFilters, then reloads the list.
	/// </summary>
	private void ApplyCommandFilters()
	{
		for (int i = 0; i < System.Math.Min(commandFilterButtons.Length, commandFilterStrings.Length); i++)
		{
			commandFilterButtons[i].GetComponent<Image>().color = commandFilters.Contains(commandFilterStrings[i])
				? activePillColor : inactivePillColor;
			commandFilterTexts[i].color = commandFilters.Contains(commandFilterStrings[i])
				? activePillTextColor : inactivePillTextColor;
		}
		LoadList();
	}

	#endregion

	#region List Data
	private void LoadList() { LoadData(CurrentSatellite, true); }
	
	private void RefreshList()
	{
		bool isLoading = isListLoading[listMode];

	}

	public void ShowMessage(string message)
	{
		messagePanel.SetActive(true);
		messageText.text = message;
	}

	public void HideMessage()
	{
		messagePanel.SetActive(false);
	}

	/// <summary>
	/// Ignores updates for any satellite other than the one being shown.
	/// </summary>
	public void UpdateSatelliteError(Satellite satellite)
	{
		if (currentSatellite == satellite) UpdateErrorDisplay();
	}

	/// <summary>
	/// Picks the Command or Telemetry error entry by list mode and shows the panel only when that
	/// entry reports an error; with no satellite the panel is hidden.
	/// </summary>
	private void UpdateErrorDisplay()
	{
		if (currentSatellite)
		{
			var errorType = listMode == ListMode.Commands ? ApiSatellite.ApiErrorType.Command : ApiSatellite.ApiErrorType.Telemetry;
			ApiSatellite.ApiError error = currentSatellite.ApiErrors[errorType];

			errorCode.text = error.Code.ToString();
			errorText.text = error.Message;
			ToggleErrorPanel(error.HasError);
		}
		else ToggleErrorPanel(false);
	}

	private void ToggleErrorPanel(bool visible)
	{
		errorPanel.SetActive(visible);
	}

	/// <summary>
	/// Uses an exact type test, so only a plain HierarchyParent toggles expansion; a telemetry row
	/// opens the telemetry window and pins that row's metadata for the current satellite.
	/// </summary>
	private void SystemOrCommandSelected(HierarchyItem hierarchyItem)
	{
		if (hierarchyItem.GetType() == typeof(HierarchyParent)) ToggleActiveParents(hierarchyItem.Name);
		else if (hierarchyItem is HierarchyTelemetry telemetryItem)
		{
			var telemetryWindow = FindObjectOfType<Telemetry.TelemetryWindow>();
			telemetryWindow.ToggleWindowVisibility(true);
			telemetryWindow.PinTelemetryItem(CurrentSatellite, telemetryItem.Metadata);
		}
	}

	private void SystemOrCommandAdded(HierarchyItem hierarchyItem)
	{
	}

	private void TypingToFilterSystemsAndCommands(string query, bool IsCumulative)
	{
		UpdateListVisibility();
	}

	/// <summary>
	/// A child of a collapsed header is hidden whatever the query is; a header stays visible if its
	/// own name or any child's name fuzzy-matches the query.
	/// </summary>
	private bool CalculateItemVisibility(HierarchyItem hierarchyItem)
	{
		// ! Warning
		// Expensive Operation. This is called every time a character is typed/deleted in search.

		string query = searchbar.text;

		// check if there is an opened parent and return if the item has one
		if (!ShowChildrenByActiveParent(hierarchyItem)) return false;

		// check for substring and highlight matches
		if (
			StringFilter.FuzzyMatch(hierarchyItem.Name, query, out bool[] indices) 
			||
			(
				// find a matching child to the parent
				hierarchyItem is HierarchyParent hierarchyParent && SearchParentForChildren(hierarchyParent, query)
			)
		) 
		{
			// The row is found by its position in listItems, which matches the search list only
			// because that list was loaded from listItems in the same order.
			int index = listItems.IndexOf(hierarchyItem);
			dataList.SetSearchResultMatchIndices(index, indices);
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Adds the name if absent, removes it if present, then recomputes which rows show.
	/// </summary>
	private void ToggleActiveParents(string parent)
	{
		if (openListParentNames.IndexOf(parent) == -1) openListParentNames.Add(parent);
		else openListParentNames.Remove(parent);

		UpdateListVisibility();
	}

    public void UpdateListVisibility()
	{
		// this will recalculate all items
		dataList.FilterItems(item => CalculateItemVisibility(item), false);
	}
	#endregion

	# region Set Data
	/// <summary>
	/// Expects a non-null satellite, since PrivedexID is read from it directly. With no PrivedexID
	/// both loading flags are cleared and nothing is loaded; otherwise the loading panel is raised
	/// while demo data is still loading.
	/// </summary>
	public void SetCurrentSatellite(Satellite satellite)
	{
		CurrentSatellite = satellite;
		UpdateSatelliteError(satellite);
		if(string.IsNullOrEmpty(satellite.PrivedexID)==true)
		{
			ToggleLoading(ListMode.Telemetry, false);
			ToggleLoading(ListMode.Commands, false);
			return;
		}
		else
		{
			if(IsDataLoadingComplete()==false)
				ToggleLoading(listMode, true);
		}
		LoadData(CurrentSatellite, true);
	}

	/// <summary>
	/// Acts only for the satellite currently shown, so a late call for a previous satellite does
	/// nothing. Stopping all coroutines first means a newer request replaces any pending
	/// DelayedLoadData.
	/// </summary>
	public void LoadData(Satellite satellite, bool shouldDisplayLoadingScreen = true)
	{
		if (CurrentSatellite == satellite)
		{
			StopAllCoroutines();
			if (shouldDisplayLoadingScreen) ToggleLoading(listMode, true);
			StartCoroutine(DelayedLoadData());
		}
	}

	/// <summary>
	/// Only the Telemetry mode fills items here; in other modes the search list receives the empty
	/// list.
	/// </summary>
	public IEnumerator DelayedLoadData()
	{
		// Waiting one frame lets the loading panel draw before the rebuild blocks the frame.
		yield return null; // wait a frame, so that the loading bar will show as loading.
		List<HierarchyItem> items = new List<HierarchyItem>();
		switch (listMode)
		{
			case ListMode.Telemetry:
				items = LoadTelemetry();
				break;
		}

		dataList.LoadData(ref items);
		
		UpdateListVisibility();
		
		// Loading is cleared here only once demo data has finished; otherwise the flag stays set
		// until OnDataLoadComplete clears it.
		if(CurrentSatellite!=null && IsDataLoadingComplete()==true)
			ToggleLoading(listMode, false);
		}

		/// <summary>
		/// Reads CurrentSatellite without a null check, so callers must make sure it is set.
		/// </summary>
		private bool IsDataLoadingComplete()
		{
			return !CurrentSatellite.IsDemoDataStillLoading;
		}



    /// <summary>
    /// For each changed metadata ID, updates the alert flag on matching telemetry rows and
    /// recomputes the header's flag from all of its children, then redraws both rows. IDs missing
    /// from the satellite's metadata are skipped.
    /// </summary>
    public void UpdateTelemetryListItem(List<string> metadataIDs)
    {
		if (CurrentSatellite == null) return;

		foreach (string id in metadataIDs)
		{
            CurrentSatellite.TelemetryMetadata.TryGetValue(id, out var metadata);
            if (metadata != null)
			{
                for (int i = 0; i < listItems.Count; i ++)
					if (listItems[i] is HierarchyTelemetry item && item.Metadata == metadata)
					{
						var parentIndex = listItems.IndexOf(item.ParentItem);
						item.HasAlert = metadata.Status != EVRAFEN.Telemetry.TelemetryData.NominalStatus.Nominal;
						item.ParentItem.HasAlert = listItems.Any(other => other is HierarchyTelemetry sibling && sibling.ParentItem == item.ParentItem && sibling.HasAlert);
						
                        dataList.UpdateRectTransform(i);
                        dataList.UpdateRectTransform(parentIndex);
                    }
            }
		}
    }

    #region Load Telemetry

    /// <summary>
    /// Rebuilds listItems from scratch. For example, metadata with systems "power", "comms", "" and
    /// "unknown" gives headers comms then power, each with its own children, followed by an
    /// "Unknown" header holding the last two. If no item has a usable system name, the list is
    /// returned empty.
    /// </summary>
    private List<HierarchyItem> LoadTelemetry()
	{
		listItems.Clear();
        listParents.Clear();

		if (CurrentSatellite == null) return listItems;
		
		var telemetry = CurrentSatellite.TelemetryMetadata;
		if (telemetry == null || telemetry.Count == 0) return listItems;

		// Create parents from Systems/Subsystems
		var data = new List<string>();
		// Empty and "unknown" system names are left out here, so those entries end up in the
		// "Unknown" group below.
		foreach (var item in telemetry.Values) if (!string.IsNullOrEmpty(item.System) && item.System != "unknown") data.Add(item.System);
		data = data.Select(system => system).Distinct().ToList();
		data.Sort((data1, data2) => data1.CompareTo(data2));

		if (data.Count == 0) return listItems;

		var itemsInCategories = new Dictionary<string, Telemetry.TelemetryMetadata>();
		foreach (var system in data)
		{
			var hierarchyParent = AddHierarchyParent(system ?? "--Unknown--");
			var systemTelemetry = new Dictionary<string, Telemetry.TelemetryMetadata>();
			foreach (var metadata in telemetry) if (metadata.Value.System == system) systemTelemetry.Add(metadata.Key, metadata.Value);

			foreach (var item in AddHierarchyChildrenFromMetadata(hierarchyParent, systemTelemetry)) itemsInCategories.Add(item.Key, item.Value);
		}
		
		// Pairs not placed under any system header, found by removing every categorized key/value
		// pair from the full set.
		var otherTelemetry = telemetry.Except(itemsInCategories).ToDictionary(pair => pair.Key, pair => pair.Value);
		if (otherTelemetry.Count > 0)
		{
			var hierarchyParent = AddHierarchyParent("Unknown");
			AddHierarchyChildrenFromMetadata(hierarchyParent, otherTelemetry);
		}

		return listItems;
	}

	/// <summary>
	/// Returns the existing header when one with this name was already added during this rebuild.
	/// New headers start closed unless their name was open before the reload.
	/// </summary>
	private HierarchyParent AddHierarchyParent(string name)
    {
		foreach (var item in listParents) if (item.Name == name) return item;

        var hierarchyParent = new HierarchyParent { Name = name };

		// Set State - either how it was or default to closed
		if (openListParentNames.Contains(name)) hierarchyParent.ButtonState = SystemsAndCommandsButton.State.Opened;

		listParents.Add(hierarchyParent);
        listItems.Add(hierarchyParent);

		return hierarchyParent;
    }

	/// <summary>
	/// Adds one row per metadata entry under the header and sets the header's alert if any child is
	/// not nominal. Returns the entries it added so LoadTelemetry can tell which ones are already
	/// categorized.
	/// </summary>
	private Dictionary<string, Telemetry.TelemetryMetadata> AddHierarchyChildrenFromMetadata(HierarchyParent hierarchyParent, Dictionary<string, Telemetry.TelemetryMetadata> allMetadata)
    {
		//* Slow Operation; but fixes the issue of the headers not properly getting alert icons after the delayed data load
		var addedItems = new Dictionary<string, Telemetry.TelemetryMetadata>();
		var hasAlert = false;
		foreach (var metadata in allMetadata)
		{
			addedItems.Add(metadata.Key, metadata.Value);
			var name = metadata.Value.Name;

			hierarchyParent.Children.Add(name);
			if (metadata.Value.Status != Telemetry.TelemetryData.NominalStatus.Nominal) hasAlert = true;

			var hierarchyTelemetry = new HierarchyTelemetry
			{
				Name = name,
				Metadata = metadata.Value,
				HasAlert = metadata.Value.Status != Telemetry.TelemetryData.NominalStatus.Nominal,
				ParentItem = hierarchyParent,
			};
            listItems.Add(hierarchyTelemetry);
		}
		hierarchyParent.HasAlert = hasAlert;
		return addedItems;
    }
	#endregion

	#region List Loading State
	/// <summary>
	/// Records the flag for any mode, but only touches the panel when that mode is the one shown.
	/// </summary>
	public void ToggleLoading(ListMode mode, bool isLoading)
	{
		isListLoading[mode] = isLoading;
		if (listMode == mode) UpdateLoadingPanelVisibility();
	}

	/// <summary>
	/// While loading, the error panel is forced hidden so the two never show together.
	/// </summary>
	public void UpdateLoadingPanelVisibility()
	{
		var isLoading = isListLoading[listMode];
		loadingPanel.SetActive(isLoading);
		if (isLoading) ToggleErrorPanel(false);
	}

	public virtual void ToggleInteractionBlocker(bool isBlocked)
	{
		interactionBlocker.SetActive(isBlocked);

	}
	#endregion

	/// <summary>
	/// Passing true makes the command and control button clickable and false disables it.
	/// </summary>
	public void ToggleCommandControlButton(bool isBlocked)
	{
		commandAndControlButton.interactable = isBlocked;
	}
		
	/// <summary>
	/// A valid mode hides the message panel; an invalid one shows it with the given text.
	/// </summary>
	public void ToggleValidSatelliteUI(bool modeValid, string message = "")
	{
		if (modeValid)
		{
			HideMessage();
		}
		if (!modeValid)
		{
			ShowMessage(message);
		}
	}

	#endregion

	/// <summary>
	/// Rows with no ParentItem are headers and always pass; a child passes only if its header's
	/// name is in openListParentNames.
	/// </summary>
	bool ShowChildrenByActiveParent(HierarchyItem child)
	{
		// toggles Parent/Child visibility
		if (child.ParentItem == null) return true; // always show parents

		// find matching open parent names
		foreach (var parent in openListParentNames) if (parent == child.ParentItem.Name) return true;

		// set to hidden
		return false;
	}

	/// <summary>
	/// True as soon as any child name fuzzy-matches the query, letting a header stay visible when
	/// only its children match.
	/// </summary>
	bool SearchParentForChildren(HierarchyParent parent, string query)
    {
		foreach (var child in parent.Children) if (StringFilter.FuzzyMatch(child, query)) return true;

		return false;
    }
}
