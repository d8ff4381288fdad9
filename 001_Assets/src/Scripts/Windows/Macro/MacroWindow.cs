/*
 * The central component of the macro maker window. It holds the scene references and working state
 * for building a macro: the command list with search and drag and drop, the argument window,
 * link-time and ground-station selection, the overpass list for choosing a pass, the issue and
 * update panels, execution-time editing and preset import and export. Awake stores the component
 * in the static Instance field and falls back to Singletons.Instance when no Singletons reference
 * was set. It then deactivates its own GameObject, so the window starts hidden. Two SatMacro
 * references are kept: macro, which linkTimeSet reads, and currentlyEditedMacro.
 */
using System;
using System.Collections.Generic;
using Astro;
using Newtonsoft.Json;
using EVRAFEN;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MacroWindow : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake with no check, so if more than one MacroWindow wakes, the last one
    /// overwrites the earlier ones.
    /// </summary>
    public static MacroWindow Instance;
    /// <summary>
    /// [NonSerialized] stops Unity from saving or filling this public field from the scene. It
    /// stays null until another script assigns it or Awake falls back to the shared instance.
    /// </summary>
    [NonSerialized]
    public Singletons Singletons;

    #region INSPECTOR VARIABLES
    [Header("Internal Objects")]
    [SerializeField] private Text ParentContainerText;
    [SerializeField] private ToolbarMenu ToolbarMenu;
    [SerializeField] private Text macroMakerTitle;
    [SerializeField] private Transform macroWindowContent;
    [SerializeField] private GameObject fullWindowInteractionBlocker;
    [SerializeField] private GameObject commandListInteractionBlocker;
    [SerializeField] private GameObject interfaceHolder;
    [SerializeField] private GameObject minimizedInterfaceHolder;
    [SerializeField] private Text satelliteNameText;
    [SerializeField] private GameObject editingMacroWarningPanel;

    [Header("Window Placement")]
    [SerializeField] private Button minimizeWindowBtn;
    [SerializeField] private Button maximizeWindowBtn;

    [Header("Presets")]
    private Button importMacroPresetBtn;
    private Button exportMacroPresetBtn;
    private TextMeshProUGUI importMacroPresetBtnText;
    private TextMeshProUGUI exportMacroPresetBtnText;
    [SerializeField] private GameObject presetInfoPanel;
    [SerializeField] private TextMeshProUGUI presetInfoText;
    [SerializeField] private Popup editedPresetPopup;
    private Toggle AppendPresetToListToggle;
    private Toggle IncludeArgumentValuesToggle;
    private Button AppendPresetToListToggleBtn;
    private Button IncludeArgumentValuesToggleBtn;
    private TextMeshProUGUI AppendPresetToListToggleBtnText;
    private TextMeshProUGUI IncludeArgumentValuesToggleBtnText;
    /// <summary>
    /// These are the constant key strings for the last folders used when exporting and loading
    /// presets.
    /// </summary>
    private const string lastPresetSaveDirectory = "LastSavePresetExportDirectory";
    private const string lastPresetLoadDirectory = "LastLoadPresetExportDirectory";
    private string currentlyLoadedPreset = "";

    [Header("Command List")]
    [SerializeField] private GameObject commandListWindow;
    /// <summary>
    /// Because this list is serialized, a list set in the inspector replaces the empty default.
    /// </summary>
    [SerializeField] private List<GroundStation> selectedGroundStations = new();
    [SerializeField] private UISearchbar CommandSearchBar;
    [SerializeField] private Button deleteAllCommandsBtn;

    [Header("Arguments Window")]
    [SerializeField] private SatArgumentWindow argumentWindow;
    /// <summary>
    /// Like the preset fields, these are private and unserialized. SatArgumentWindow exposes public
    /// buttons of the same roles.
    /// </summary>
    private Button cancelArgumentEditBtn;
    private Button cancelAddCommandToMacroBtn;
    private Button enableEditArgumentsBtn;
    private Button saveArgumentsBtn;
    [SerializeField] private GameObject addArgumentsControls;
    [SerializeField] private GameObject saveArgumentsControls;

    [Header("Choose GroundStation for Overpasses")]
    [SerializeField]
    private MacroChooseGroundStationWindow chooseGroundStationWindow;
    private int validGroundStationsInSceneCount;

    [Header("Link Time")]
    [SerializeField] private Button selectLinkDataBtn;
    [SerializeField] private Text selectLinkDataBtnLabel;
    [SerializeField] private GameObject linkTimeHolder;
    [SerializeField] private GameObject linkTimeDisplayObj;
    [SerializeField] private Text linkTimeDisplay;
    private bool LinkTimeSearchedFor;

    [Header("Select Link Data")]
    [SerializeField] private GameObject selectLinkDataListWindow;
    [SerializeField] private Popup linkDataWarning;
    [SerializeField] private GameObject linkDataWarningIcon;
    [SerializeField] private Text linkDataWindowLabel;
    [SerializeField] private GameObject selectLinkDataControls;
    [SerializeField] private Button acceptSelectLinkDataBtn;
    [SerializeField] private Button cancelSelectLinkDataBtn;
    [SerializeField] private Text groundStationSelectionChoice;
    /// <summary>
    /// This reads macro directly, and macro has no initializer, so it must be assigned before
    /// linkTimeSet is queried. The result is true for any LinkTime other than default(DateTime).
    /// </summary>
    private bool linkTimeSet { get { return macro.LinkTime != default; } }

    [Header("Instant Issue")]
    [SerializeField] private MacroMakerSelectGroundStationList selectGroundStationList;
    private GroundStation currentlySelectedGroundStation;
    /// <summary>
    /// Readable from outside, but only this class can change it.
    /// </summary>
    public GroundStation InstantIssueSelectedGroundStation { get; private set; }

    [Header("Overpass List")]
    [SerializeField] private MacroMakerOverpassList overpassList;
    [SerializeField] private Transform overpassListContent;
    [SerializeField] private GameObject overpassListItemPrefab;
    [SerializeField] private GameObject overpassListProgressBarHolder;
    [SerializeField] private RectTransform overpassListProgressBar;
    [SerializeField] private Scrollbar overpassListScrollbar;
    [SerializeField] private Toggle instantIssueToggle;
    [SerializeField] public List<OverPassController.PassData> OverpassPassData = new();
    public List<OverpassMark> OverpassDataMarks = new();
    /// <summary>
    /// Starts at -1, which can never be a list index, so no pass counts as selected until this is
    /// set.
    /// </summary>
    public int CurrentlySelectedOverpassPassData = -1;
    public bool IsUserSelectingOverpass { get; set; }

    [Header("Assign Macro")]
    [SerializeField] private GameObject issueMacroPanel;
    [SerializeField] private GameObject updateMacroPanel;
    [SerializeField] private Button assignMacroBtn;
    [SerializeField] private Button updateMacroBtn;
    [SerializeField] private Button cancelUpdateMacroBtn;
    [SerializeField] private IssueMacroConfirmationWindow issueMacroWindow;
    [SerializeField] private Popup issueMacroWarning;
    [SerializeField] private GameObject issueMacroWarningIcon;
    [SerializeField] private Popup updateMacroWarning;
    [SerializeField] private GameObject updateMacroWarningIcon;

    [Header("Execution Time")]
    [SerializeField] private MacroExecutionTimeWindow executionTimeWindow;
    private SatCommandItemUI commandForEditingExecutionTimeUI;
    private bool ExecutionTimeEditMode;

    [Header("Prefabs")]
    [SerializeField] private GameObject commandPrefab;
    [SerializeField] private GameObject argumentPrefab;
    private GameObject newRootCommand;
    private bool AllArgumentsValid;


    [SerializeField] private Scrollbar contentScrollbar;
    [SerializeField] private GameObject dragAndDropObj;
    [SerializeField] private Transform dragAndDropTop;
    [SerializeField] private Transform dragAndDropBottom;
    [SerializeField] private GameObject dragScrollUp;
    [SerializeField] private GameObject dragScrollDown;
    [SerializeField] private GameObject noDrag;
    #endregion

    private RectTransform canvasRectTransform;

    [Header("Drag and Drop")]
    private List<SatCommandItemUI> RootCommandUIs = new List<SatCommandItemUI>();

    private bool commandIsBeingDragged;
    private bool autoScrollUp;
    private bool autoScrollDown;
    /// <summary>
    /// Starts at 1. Its own declaration sets no unit or upper limit.
    /// </summary>
    private float autoScrollSpeed = 1f;
    private SatMacro currentlyEditedMacro;
    private SatMacro macro;
    private string lastIssuedMacroPrivedexID;

    private List<GameObject> arguments = new List<GameObject>();

    private List<SatCommandItemUI> commandUIs = new List<SatCommandItemUI>();
    private SatCommandItemUI currentCommandUI;
    private SatCommandItemUI previouslySelectedCommandUI;

    private List<GroundStation> validGroundStations = new List<GroundStation>();
    private ApiOverpass api;
    public bool InteractionValid = true;

    private Satellite currentSatellite;
    /// <summary>
    /// A plain pass-through to currentSatellite, with no validation or change notification.
    /// </summary>
    public Satellite CurrentSatellite { get { return currentSatellite; } set { currentSatellite = value; } }

    /// <summary>
    /// The format gives a two-digit day, the culture's abbreviated month and a four-digit year,
    /// then 24-hour time. Each part is separated by spaced slashes or colons.
    /// </summary>
    private string DateFormat = "dd / MMM / yyyy   HH : mm : ss";

    /// <summary>
    /// Names the six modes the options area can be in, from locked arguments through to choosing a
    /// ground station.
    /// </summary>
    public enum OptionsWindowState
    {
        ArgumentsLocked,
        ArgumentsBeingEdited,
        EditExecutionTime,
        ConfirmIssueMacro,
        SelectOverpass,
        SelectGroundStation
    }

    /// <summary>
    /// Coroutine handles are the values StartCoroutine returns and StopCoroutine accepts. Keeping
    /// them in a list allows a specific run to be stopped.
    /// </summary>
    private List<Coroutine> populateOverpassListCoroutines = new List<Coroutine>();
    private List<bool[]> searchResultMatchIndices;

    private void Awake()
    {
        Instance = this;
        // A Singletons reference assigned before Awake is kept. Only a null field falls back to
        // the shared instance.
        if (Singletons == null) { Singletons = Singletons.Instance; }
        // This runs after Instance is set, so other scripts can still reach the hidden window
        // through Instance and show it again.
        gameObject.SetActive(false);
    }
}
