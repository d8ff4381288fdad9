/*
 * Builds and maintains a timeline of passes of satellites over ground stations, with one texture
 * row per station. A local calculation always starts in PassCheck. That method caches sampled
 * positions on one worker thread, then returns to the main thread to queue CalculatePasses on a
 * second worker thread. The results are drawn by the ProcessOverpasses coroutine. While the shared
 * refreshing flag is set, user actions that would start another calculation only show a "please
 * wait" message. Each frame, Update extends the calculated time window as simulated time moves and
 * drives the progress bar from NumMarksToProcess and MarksProcessingCount. The satellite-indexed
 * lists and the station rows are kept in the same order as the scene's satellite and
 * ground-station lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using EVRAFEN;
using EVRAFEN.Core.Data.Overpass;
using EVRAFEN.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Zeptomoby.OrbitTools;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class OverPassController : MonoBehaviour
{
    /// <summary>
    /// Selects where overpass data comes from. Only EVRAFEN lets the local calculation paths in
    /// this class run; with API they are skipped.
    /// </summary>
    public enum OverpassCalculationType
    {
        EVRAFEN,
        API
    }
    
    /// <summary>
    /// Status states for OverpassCalculationText. The UserFeedback setter maps each state to its
    /// message.
    /// </summary>
    private enum OverpassCalculationUserFeedback
    {
        Local,
        LocalCachingSatellites,
        LocalCalculatingOverpasses,
        LocalDrawingOverpasses,
        LocalNoGroundStationsInScene,
        Remote,
        RemoteLoading,
        RemoveErrorNoIds,
        RemoteErrorCantCalculate4WeeksInFuture,
        RemoteErrorDefault,
        RemoteNoGroundStationsInScene,
        RefreshInProgress,
    }
    
    /// <summary>
    /// One pass of a satellite over a ground station, bounded by AOS and LOS. It can also hold
    /// sampled azimuth/elevation data, and an id when it was built from an API result.
    /// </summary>
    [System.Serializable]
    public class PassData
    {
        /// <summary>
        /// One azimuth/elevation sample of a pass. The constructor takes azimuth before elevation,
        /// which is the reverse of the field order.
        /// </summary>
        [System.Serializable]
        public class OrbitInfo
        {
            public double Elevation;
            public double Azimuth;
            public bool Visible;
            public OrbitInfo(double azimuth, double elevation, bool visible)
            {
                Azimuth = azimuth;
                Elevation = elevation;
                Visible = visible;
            }
        }

        private System.DateTime _AOS;
        private System.DateTime _LOS;
        /// <summary>
        /// Text copies of AOS and LOS. The AOS and LOS setters keep them in step with the private
        /// DateTime backing fields.
        /// </summary>
        public string aosStr;
        public string losStr;
        public double MaxElevation;
        public GroundStation GroundStation;
        public Satellite Satellite;
        public List<OrbitInfo> OrbitData = new List<OrbitInfo>();
        /// <summary>
        /// Every assignment to AOS or LOS recomputes Duration from the current pair. Between the
        /// two assignments Duration can therefore be wildly negative: for example, with AOS set to
        /// a real time and LOS still at MinValue, until LOS is assigned.
        /// </summary>
        public DateTime AOS
        {
            get => _AOS;
            set
            {
                _AOS = value;
                this.aosStr = value.ToString();
                Duration = _LOS - _AOS;
            }
        }
        public DateTime LOS
        {
            get => _LOS;
            set
            {
                _LOS = value;
                this.losStr = value.ToString();
                Duration = _LOS - _AOS;
            }
        }
        /// <summary>
        /// Duration is only written by the AOS/LOS setters and the constructors, so it always
        /// equals LOS minus AOS once both are set.
        /// </summary>
        public TimeSpan Duration { get; private set; }

        public bool GroundStationVisible;
        
        public string IdAPI;

        /// <summary>
        /// Empty pass with both times at DateTime.MinValue, which gives a zero Duration.
        /// </summary>
        public PassData()
        {
            GroundStation = null;
            Satellite = null;
            AOS = DateTime.MinValue;
            LOS = DateTime.MinValue;
            aosStr = AOS.ToString();
            losStr = LOS.ToString();
            Duration = LOS - AOS;
        }
        
        /// <summary>
        /// Pass for a known station/satellite pair whose times are still unset (MinValue).
        /// CloneWithResetTimes and SelectMarker use this constructor before assigning times.
        /// </summary>
        public PassData(GroundStation GroundStation, Satellite Satellite)
        {
            this.Satellite = Satellite;
            this.GroundStation = GroundStation;
            AOS = DateTime.MinValue;
            LOS = DateTime.MinValue;
            aosStr = AOS.ToString();
            losStr = LOS.ToString();
            Duration = LOS - AOS;
        }
        
        public PassData(System.DateTime AOS, System.DateTime LOS)
        {
            this.AOS = AOS;
            this.LOS = LOS;
            aosStr = AOS.ToString();
            losStr = LOS.ToString();
            Duration = LOS - AOS;
        }
        
        /// <summary>
        /// Reads the pass times from the ISO 8601 strings of a macro result. Station and satellite
        /// stay null.
        /// </summary>
        public PassData(SatMacroResultOverpass overpass)
        {
            AOS = overpass.AOS.FromIso8601();
            LOS = overpass.LOS.FromIso8601();
            aosStr = AOS.ToString();
            losStr = LOS.ToString();
            Duration = LOS - AOS;
        }
        
        /// <summary>
        /// DateTime.Parse follows the current culture and throws FormatException on unreadable
        /// text. The API id is kept in IdAPI so the pass can be matched back to its result.
        /// </summary>
        public PassData(OverpassResult overpass)
        {
            AOS = System.DateTime.Parse(overpass.aos);
            LOS = System.DateTime.Parse(overpass.los);
            aosStr = AOS.ToString();
            losStr = LOS.ToString();
            Duration = LOS - AOS;
            IdAPI = overpass.id;
        }
        
        /// <summary>
        /// Field-by-field copy. GroundStation, Satellite and the OrbitData list are references, so
        /// the clone shares them with the original. The initializer assigns AOS before LOS, so
        /// Duration ends up correct.
        /// </summary>
        public PassData Clone()
        {
            return new PassData()
            {
                GroundStation = GroundStation,
                Satellite = Satellite,
                AOS = AOS,
                LOS = LOS,
                IdAPI = IdAPI,
                aosStr = aosStr,
                losStr = losStr,
                 MaxElevation = MaxElevation,
                OrbitData = OrbitData
            };
        }

        /// <summary>
        /// Keeps the station/satellite pair and resets both times to MinValue.
        /// </summary>
        public PassData CloneWithResetTimes()
        {
            return new PassData(GroundStation, Satellite);
        }
        
        /// <summary>
        /// Uses IsEqualTo as the match rule, so another instance with the same pair and times
        /// counts as contained. An empty list returns false.
        /// </summary>
        public bool ContainedInList(List<PassData> passDataList)
        {
            return passDataList.Find(item => item.IsEqualTo(this)) != null;
        }
    
        /// <summary>
        /// Equal when both refer to the same ground station and satellite (compared with ==) and
        /// MatchTimesWithoutMilliseconds accepts both AOS and LOS. IdAPI, MaxElevation and
        /// OrbitData are not compared.
        /// </summary>
        public bool IsEqualTo(PassData passData)
        {
            return GroundStation == passData.GroundStation && Satellite == passData.Satellite && AOS.MatchTimesWithoutMilliseconds(passData.AOS) && LOS.MatchTimesWithoutMilliseconds(passData.LOS);
        }
    
        /// <summary>
        /// Same test as the PassData overload, applied to a timeline mark.
        /// </summary>
        public bool IsEqualTo(OverpassMark overpassMark)
        {
            return GroundStation == overpassMark.GroundStation && Satellite == overpassMark.Satellite && AOS.MatchTimesWithoutMilliseconds(overpassMark.AOS) && LOS.MatchTimesWithoutMilliseconds(overpassMark.LOS);
        }
        
        /// <summary>
        /// Same test as the PassData overload, applied to a list entry.
        /// </summary>
        public bool IsEqualTo(OverpassListEntry overpassListEntry)
        {
            return GroundStation == overpassListEntry.GroundStation && Satellite == overpassListEntry.Satellite && AOS.MatchTimesWithoutMilliseconds(overpassListEntry.AOS) && LOS.MatchTimesWithoutMilliseconds(overpassListEntry.LOS);
        }

        /// <summary>
        /// Inclusive at both ends, so a time equal to AOS or LOS is inside the pass.
        /// </summary>
        public bool ContainsTime(DateTime time)
        {
            return AOS <= time && LOS >= time;
        }
        /// <summary>
        /// Returns the time elapsed since the overpass began, zero if the overpass has not yet begun, or the full duration if it has finished
        /// <para>The timespan is clamped to the duration of the overpass. Client should do it's own calculations if bleeding edge precision is required</para>
        /// </summary>
        public TimeSpan GetElapsedTime()
        {
            // Uses real UTC clock time, not simulated time. DateTime comparison ignores Kind, so
            // AOS and LOS are read as UTC here. Example: for a pass from 10:00 to 10:10 and now
            // 10:03, the result is 3 minutes.
            DateTime Now = DateTime.UtcNow;
            if (Now > LOS)
            {
                return Duration;
            }else if (Now < AOS)
            {
                return TimeSpan.Zero;
            }
            else
            {
                return Now - AOS;
            }
        }
        /// <summary>
        /// Returns the duration of time that remains until the overpass is finished, or the full duration if the overpass has not yet begun
        /// <para>The timespan is clamped to the duration of the overpass, we cannot remain, then elapse, that makes no sense. Client should do it's own calculations if bleeding edge precision is required</para>
        /// </summary>
        public TimeSpan GetRemainingTime()
        {
            // Example: for a pass from 10:00 to 10:10, 10:04 gives 6 minutes, 09:50 gives the full
            // 10 minutes and 10:20 gives zero.
            DateTime Now = DateTime.UtcNow;
            if (Now > LOS)
            {
                return TimeSpan.Zero;
            }else if (Now < AOS)
            {
                return Duration;
            }
            else
            {
                return LOS - Now;
            }
        }
    }
    
    public delegate double OverpassDataFunction(DateTime time, GroundStation groundstation, Satellite satellite);
    
    /// <summary>
    /// Not serialized. If nothing assigns it before Awake, Awake fills it from Singletons.Instance.
    /// </summary>
    [NonSerialized]
    public Singletons Singletons;
    [Header("Overpass Info")]
    [SerializeField] private Button ShowOverpassInfoBtn;
    private OverPassInfo passInfo;
    [SerializeField] private Text OverpassCalculationText;
    private OverpassCalculationUserFeedback _UserFeedback;
    /// <summary>
    /// Every assignment rewrites OverpassCalculationText right away, including RefreshInProgress,
    /// which the guards in the refresh methods use to tell the user a request was dropped.
    /// </summary>
    private OverpassCalculationUserFeedback UserFeedback
    {
        get => _UserFeedback;
        set
        {
            _UserFeedback = value;
            switch (_UserFeedback)
            {
                case OverpassCalculationUserFeedback.Local:
                    OverpassCalculationText.text = "Overpass Calculation: Local";
                    break;
                case OverpassCalculationUserFeedback.LocalCachingSatellites:
                    OverpassCalculationText.text = "Overpass Calculation: Caching Positions";
                    break;
                case OverpassCalculationUserFeedback.LocalCalculatingOverpasses:
                    OverpassCalculationText.text = "Overpass Calculation: Calculating Overpasses";
                    break;
                case OverpassCalculationUserFeedback.LocalDrawingOverpasses:
                    OverpassCalculationText.text = "Overpass Calculation: Drawing Overpasses";
                    break;
                case OverpassCalculationUserFeedback.LocalNoGroundStationsInScene:
                    OverpassCalculationText.text = "Can't calculate overpasses.\nNo Ground Stations in scene";
                    break;
                case OverpassCalculationUserFeedback.Remote:
                    OverpassCalculationText.text = "Overpass Calculation: API";
                    break;
                case OverpassCalculationUserFeedback.RemoteLoading:
                    OverpassCalculationText.text = "Overpass Calculation: Loading From API";
                    break;
                case OverpassCalculationUserFeedback.RemoveErrorNoIds:
                    OverpassCalculationText.text = "Can't load API overpasses.\nSatellites and/or Ground Stations have no IDs";
                    break;
                case OverpassCalculationUserFeedback.RemoteErrorDefault:
                    OverpassCalculationText.text = "Can't load API overpasses.\nCheck log for details (Type ~ to see log)";
                    break;
                case OverpassCalculationUserFeedback.RemoteErrorCantCalculate4WeeksInFuture:
                    OverpassCalculationText.text = "Can't load API overpasses.\nCan't calculate overpasses more than 4 weeks in advance";
                    break;
                case OverpassCalculationUserFeedback.RemoteNoGroundStationsInScene:
                    OverpassCalculationText.text = "Can't load API overpasses.\nNo Ground Stations in scene";
                    break;
                case OverpassCalculationUserFeedback.RefreshInProgress:
                    OverpassCalculationText.text = "Currently Refreshing: Please wait...";
                    break;
            }   
        }
    }
    [Header("Groundstations")] [SerializeField]
    private GameObject GSScrollView;
    [SerializeField] private RectTransform GSHolder;
    [SerializeField] private OverpassStationButton GsButton;
    [SerializeField] private Scrollbar overpassGSScrollbar;
    /// <summary>
    /// Taken from GroundStationManager in Awake. Entry i is expected to match child row i of
    /// overpassHolder, because several methods index the rows by station index.
    /// </summary>
    private List<GroundStation> sceneGroundStations;
    [Header("Satellites")]
    [SerializeField] private GameObject SatScrollView;
    [SerializeField] private UISearchbar SatSearchbar;
    [SerializeField] private OverpassSatSearchList SatelliteSearchList;
    private List<Satellite> sceneSatellites;
    /// <summary>
    /// Parallel to sceneSatellites: entry i holds the name, overpass visibility and highlight state
    /// of satellite i. AddSatellite appends to all three lists and RemoveSatellite removes at the
    /// same index.
    /// </summary>
    private List<string> SatList = new List<string>();
    private List<bool> SatOverpassesVisible = new List<bool>();
    private List<bool> SatOverpassesHighlighted = new List<bool>();

    [Header("Markers")] public Camera OverpassRenderTextureCamera;
    /// <summary>
    /// Captured in Start before any scaling. DelayedUISetup multiplies it by the camera's
    /// lossyScale.x each time the layout is redone.
    /// </summary>
    private float camOriginalOrthographicSize = 1f;
    /// <summary>
    /// Filled with eight colours in Awake. Satellites cycle through them by index modulo the array
    /// length.
    /// </summary>
    public Color[] LegendCol = new Color[8];

    /// <summary>
    /// Height of one station row in UI units. It is converted to camera units in DelayedUISetup,
    /// also passed to the station buttons, and used by GetVisibleSecondCount.
    /// </summary>
    private const float overpassRowHeight = 24;
    /// <summary>
    /// World-space height of one row in the render-texture camera, derived from overpassRowHeight.
    /// </summary>
    private float overpassMarksHeight;
    /// <summary>
    /// World-space height the render-texture camera shows, measured once in Awake.
    /// </summary>
    private float overpassCameraHeight;
    /// <summary>
    /// How far the stacked rows exceed the camera height. Only a positive value makes Update apply
    /// the scrollbar offset.
    /// </summary>
    private float overflowHeight;
    [SerializeField] private GameObject OverPassMark;
    [SerializeField] private RectTransform renderTextureTransform;
    [SerializeField] private GameObject overpassHolder;
    [SerializeField] private GameObject overpassBar;
    /// <summary>
    /// True while a caching, calculation or drawing stage is counting progress. Update hides the
    /// bar once the count reaches the total.
    /// </summary>
    private bool IsCalculatingOverpasses = false;
    private bool IsUpdatingProgressBar = false;
    [SerializeField] private GameObject MarksProcessingUI;
    /// <summary>
    /// A fraction between 0 and 1, not a percentage. Update copies it into the progress bar's x
    /// scale.
    /// </summary>
    public float ProcessingCompletePercent;

    [SerializeField] private RectTransform MarksProcessingFeedbackUI;
    /// <summary>
    /// The progress bar's original scale. Its x component is overwritten with the completion
    /// fraction, and the other components are kept.
    /// </summary>
    private Vector3 MarksProcessUIScale;

    [SerializeField] private Toggle DisplayMacroInlineToggle;

    [Header("Controls")]
    public Transform OverPassZoomPivot;
    private Vector3 overpassHolderInitialPos;
    private Vector3 overpassHolderScrolledPos;

    [SerializeField] private Button ForceOverpassRefresh;
    [SerializeField] private TimeLine OverPassTimeline;
    [SerializeField] private Toggle ToggleAllSatellites;

    [Header("FOV Constraints")]
    [SerializeField] private GameObject constrainByFOVPanel;
    [SerializeField] private Toggle constrainByGroundStationFOVToggle;
    [SerializeField] private Toggle constrainBySatelliteFOVToggle;
    /// <summary>
    /// Both FOV constraints default to on. Turning either one on or off forces a full local
    /// recalculation, because pass boundaries depend on them.
    /// </summary>
    private bool constrainOverpassByGroundStationFOV = true;
    private bool constrainOverpassBySatelliteFOV = true;

    [Header("Sat Command")]
    [SerializeField] private GameObject SatMacroIcon;
    public Transform SatMacroPanel;
    public OverpassSatMacroWindow OverpassSatMacroWindow;
    public Transform GSCanvasContent;
    
    [SerializeField] private Scrollbar InlineSatMacroScrollbar;
    [SerializeField] private Transform InlineSatMacroIconRowHolder;
    [SerializeField] private GameObject InlineSatMacroRowPrefab;
    private Dictionary<string, GameObject> InlineSatMacroIconRows = new Dictionary<string, GameObject>();

    [SerializeField] private TMPro.TextMeshProUGUI macroLoadStateIndicator;
    
    [Header("Zoom Buttons")]
    [SerializeField] public GameObject ZoomButtons;
    
    [Header("Helper Objects")] [SerializeField]
    private Toggle overPassDataFromAPIToggle;

    /// <summary>
    /// Source of simulated time. PropagatedTime is re-read from it every frame in Update.
    /// </summary>
    private JulianDate Julian;
    private DateTime FutureTime;
    /// <summary>
    /// PastTime and FutureTime are set to 24 hours either side of PropagatedTime in Awake and in
    /// PassCheck. RecheckStartTime measures start times against them.
    /// </summary>
    private DateTime PastTime;
    private DateTime PropagatedTime;
    /// <summary>
    /// Scratch list reused by the visibility and refresh methods to name the satellites for
    /// PassCheck. It is cleared at the start of each use.
    /// </summary>
    private List<Satellite> SatellitesToUpdate = new List<Satellite>();
    /// <summary>
    /// Rows in creation order. A row's index sets its vertical position in SetMarkerRowLayout and
    /// RemoveGroundStation.
    /// </summary>
    private List<Transform> rowsOfMarks = new List<Transform>();
    /// <summary>
    /// One texture group per station row. Update uses only element 0 to bound the tracked time
    /// range.
    /// </summary>
    List<OverpassTextureGroup> overpassTextureGroups = new List<OverpassTextureGroup>();
    private CameraControl cam;
    private static OverPassController _instance;
    /// <summary>
    /// Positions are cached on this thread and overpasses are calculated on the next one. Update
    /// calls each thread's Update every frame, and OnDestroy requests termination of both.
    /// </summary>
    private WorkerThread workerThreadOverpassCaching;
    private WorkerThread workerThreadOverpassCalculation;
    /// <summary>
    /// Handle to the pending post-queue coroutine, so a new request stops the old one before
    /// starting again.
    /// </summary>
    private Coroutine delayedProcessPostQueueOverpasses;
    /// <summary>
    /// Set while a calculation that updates the UI is running. It is cleared in ProcessOverpasses,
    /// or in PassCheck when there is nothing to calculate.
    /// </summary>
    private bool refreshing;
    private bool refreshAllBtnPressed = false;
    public long SearchLinkTimeTicks = 0;

    private const float TimelineExtentHours = 12f;
    private const int maxNumDisplayedHours = 48;
    private const int halfMaxNumDisplayedHours = 24;
    /// <summary>
    /// Length of a full local calculation. It runs from 48 hours before simulated now, so it covers
    /// now − 48 h to now + 48 h.
    /// </summary>
    private const int maxNumOverpassCalculationHours = 96;
    /// <summary>
    /// 5/60 of an hour, i.e. five minutes.
    /// </summary>
    private const double realtimeOverpassHalfFetchingRangeInHours = 5f / 60f;
    private const int numHoursInWeek = 168;
    /// <summary>
    /// Four weeks of 168 hours.
    /// </summary>
    private const int numHoursIn4Weeks = 672;
    private float TimelineExtentsComparison = 12f;

    public ApiOverpass Api;
    /// <summary>
    /// Requested mode. Update copies it into CalculationType only when no refresh is running, so a
    /// switch waits for the current calculation.
    /// </summary>
    public OverpassCalculationType SetCalculationType;
    private OverpassCalculationType _CalculationType;
    /// <summary>
    /// The setter starts ForceRefreshAllMarkers. That call does nothing while a refresh runs or
    /// when the new mode is API.
    /// </summary>
    public OverpassCalculationType CalculationType
    {
        get => _CalculationType;
        set
        {
            _CalculationType = value;
            ForceRefreshAllMarkers();
        }
    }
    /// <summary>
    /// Span of simulated time taken as already calculated. PassCheck widens it, Update narrows it
    /// to texture group 0 and extends it, and ResetOverpassesTimeRange sets both ends to the
    /// DateTime default.
    /// </summary>
    private DateTime EarliestOverpassesTime;
    private DateTime LatestOverpassesTime;
    private OverpassMark potentiallyHasMacroRemoved;
    
    public static OverPassController Instance => _instance;
    /// <summary>
    /// Satellite/station pairs that wait for the current refresh to end. The hash set drops
    /// duplicate pairs.
    /// </summary>
    private HashSet<(Satellite, GroundStation)> QueuedAssetsForCalculation = new HashSet<(Satellite, GroundStation)>();
    private void Awake()
    {
        // A second controller destroys its own GameObject, and _instance keeps the first one.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
        }

        if (Singletons == null)
        {
            Singletons = Singletons.Instance;
        }

        sceneSatellites = Singletons.SatelliteManager.Satellites;
        sceneGroundStations = Singletons.GroundStationManager.GroundStations;
        Julian = JulianDate.Instance;
        // The initial ±24 hour bounds are replaced on every PassCheck call.
        PropagatedTime = Julian.TimeNow();
        PastTime = PropagatedTime.AddHours(-24);
        FutureTime = PropagatedTime.AddHours(24);
        cam = Camera.main.GetComponent<CameraControl>();
        CameraControl.OnPlanetChange += RefreshLists;
        passInfo = MainCanvas.Instance.OverPassInfo;

        LegendCol[0] = Color.red * 0.9f;
        LegendCol[1] = new Color(1f, 0.4f, 0f);
        LegendCol[2] = new Color(0.9f, 0.7f, 0f);
        LegendCol[3] = Color.green * 0.9f;
        LegendCol[4] = Color.cyan * 0.9f;
        LegendCol[5] = Color.blue * 0.9f;
        LegendCol[6] = new Color(0.5f, 0f, 1f);
        LegendCol[7] = Color.magenta;

        macroLoadStateIndicator.gameObject.SetActive(false);
        
        // Both worker threads start here. Each queued task receives a callback that queues work
        // back onto the main thread.
        workerThreadOverpassCaching = new WorkerThread().Start();
        workerThreadOverpassCalculation = new WorkerThread().Start();
        
        GSScrollView.SetActive(true);
        SatScrollView.SetActive(true);
        
        // Converts the bottom-left and top-right pixel corners to world space. The difference in y
        // is the camera's visible height, which turns the UI row height into camera units.
        Vector3 topOfCamera = OverpassRenderTextureCamera.ScreenToWorldPoint(Vector3.zero);
        Vector3 bottomOfCamera = OverpassRenderTextureCamera.ScreenToWorldPoint(new Vector3(OverpassRenderTextureCamera.pixelWidth, OverpassRenderTextureCamera.pixelHeight,0));
        overpassCameraHeight = bottomOfCamera.y - topOfCamera.y;

        SatelliteSearchList.ToggleSearchHighlighting(true);
        SatSearchbar.onValueChanged.AddListener(FilterSatellites);
        SatelliteSearchList.onItemClick.AddListener(SatSelected);
        SatelliteSearchList.onItemToggled.AddListener(ToggleSatVisible);
        // The refresh button marks the press and forces a full local recalculation, which is
        // ignored while one is already running.
        ForceOverpassRefresh.onClick.AddListener(() =>
        {
            refreshAllBtnPressed = true;
            ForceRefreshAllMarkers();
        });
        ShowOverpassInfoBtn.onClick.AddListener(ShowOverpassInfo); 
        ToggleAllSatellites.onValueChanged.AddListener(ToggleAllSatOverpassVisibility);
        
        // These are before-deletion events, so the marks and parallel-list entries are removed
        // while the object is still in the scene lists.
        SatelliteManager.BeforeSatelliteDeleted += RemoveSatellite;
        GroundStationManager.BeforeGroundStationDeleted += RemoveGroundStation;
        
        DisplayMacroInlineToggle.gameObject.SetActive(false);

        // Progress counters start at zero and the bar starts hidden, with its designed scale
        // remembered for later.
        NumMarksToProcess = 0;
        MarksProcessingCount = 0;
        MarksProcessUIScale = MarksProcessingFeedbackUI.localScale;
        ToggleMarksProcessingUI(false);

        this.Api = GetComponent<ApiOverpass>();

        // Assigning the property runs ForceRefreshAllMarkers. The two lines after it then
        // overwrite the range that refresh recorded, so Awake ends with ±48 hours around now.
        CalculationType = OverpassCalculationType.EVRAFEN;
        EarliestOverpassesTime = PropagatedTime.AddHours(-48);
        LatestOverpassesTime = PropagatedTime.AddHours(48);
        
        constrainByFOVPanel.SetActive(true);
        constrainByGroundStationFOVToggle.isOn = constrainOverpassByGroundStationFOV;
        constrainByGroundStationFOVToggle.onValueChanged.AddListener(isOn =>
        {
            constrainOverpassByGroundStationFOV = isOn;
            ForceRefreshAllMarkers();
        });
        constrainBySatelliteFOVToggle.isOn = constrainOverpassBySatelliteFOV;
        constrainBySatelliteFOVToggle.onValueChanged.AddListener(isOn =>
        {
            constrainOverpassBySatelliteFOV = isOn;
            ForceRefreshAllMarkers();
        });
        overPassDataFromAPIToggle.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Start runs after Awake, so the orthographic size captured here is the unscaled one. A
    /// resolution change runs the layout again through ScaleOverpassMarkUI.
    /// </summary>
    private void Start()
    {
        camOriginalOrthographicSize = OverpassRenderTextureCamera.orthographicSize;
        SettingsWindow.Instance.OnResolutionChanged += ScaleOverpassMarkUI;
        ScaleOverpassMarkUI();
    }

    private void ScaleOverpassMarkUI()
    {
        StartCoroutine(DelayedUISetup());
    }

    /// <summary>
    /// Waits one frame before reading renderTextureTransform.rect and the camera scale, then redoes
    /// the camera size, the row height and the positions of all rows.
    /// </summary>
    private IEnumerator DelayedUISetup()
    {        
        yield return null;
        OverpassRenderTextureCamera.orthographicSize = camOriginalOrthographicSize * OverpassRenderTextureCamera.transform.lossyScale.x;
        // Example: 24 units on a render-texture rect 480 high, with a camera 10 world units high,
        // gives 24 / 480 × 10 = 0.5 world units per row.
        overpassMarksHeight = overpassRowHeight / renderTextureTransform.rect.height * overpassCameraHeight;
        // Resets the scroll baseline to the holder's current position, so later scrolling offsets
        // are measured from it.
        overpassHolderInitialPos = overpassHolderScrolledPos = overpassHolder.transform.localPosition;
        
        StartCoroutine(CalculateOverpassRowHeights());
        
        foreach (var marksRow in rowsOfMarks)
        {
            SetMarkerRowLayout(marksRow);
        }
    }

    private void FilterSatellites()
    {
        FilterSatellites(SatSearchbar.text, false);
    }

    /// <summary>
    /// Keeps the items that StringFilter.FuzzyMatch accepts. For every SatList entry with that
    /// exact name, it stores the matched-character flags so the search list can highlight them, so
    /// duplicate names all get highlights.
    /// </summary>
    private void FilterSatellites(string query, bool IsCumulative)
    {
        SatelliteSearchList.FilterItems(name =>
        {
            if (StringFilter.FuzzyMatch(name, query, out bool[] matches))
            {   
                for (int i = 0; i < SatList.Count; i++)
                {
                    if (SatList[i] == name)
                    {
                        SatelliteSearchList.SetSearchResultMatchIndices(i, matches);
                    }
                }
                return true;
            }
            return false;
        }, IsCumulative);
    }

    void Update()
    {
        // Both worker threads get their per-frame step on the main thread before anything else in
        // the frame.
        workerThreadOverpassCaching.Update();
        workerThreadOverpassCalculation.Update();
        
        PropagatedTime = Julian.TimeNow();
        CheckPropagationSpeedForOverpasses();
        
        // Mode switching and window maintenance are skipped while a refresh is in progress.
        if (!refreshing)
        {
            if (SetCalculationType != CalculationType)
            {
                CalculationType = SetCalculationType;
            }

            // The calculated window is maintained only in local mode and only while time runs
            // slower than the speed threshold.
            if (isPropagationSpeedBelowThreshold && CalculationType != OverpassCalculationType.API)
            {
                // Shrinks the tracked range to what the first texture group reports it holds, so
                // that missing texture time counts as a gap in the checks below.
                if (overpassTextureGroups.Count > 0)
                {
                    DateTime earliestTextureTime = overpassTextureGroups[0].EarliestTextureTime;
                    DateTime latestTextureTime = overpassTextureGroups[0].LatestTextureTime;
                    if(EarliestOverpassesTime < earliestTextureTime)
                    {
                        EarliestOverpassesTime = earliestTextureTime;
                    }

                    if (LatestOverpassesTime > latestTextureTime)
                    {
                        LatestOverpassesTime = latestTextureTime;
                    }
                }
                
                // Gaps are measured against a required window of ±48 hours around the current
                // simulated time.
                DateTime requiredRangeUpper = PropagatedTime.AddHours(48);
                TimeSpan upperDurationCheck = requiredRangeUpper.Subtract(LatestOverpassesTime);
                DateTime requiredRangeLower = PropagatedTime.AddHours(-48);
                TimeSpan lowerDurationCheck = EarliestOverpassesTime.Subtract(requiredRangeLower);
                
                // Example: Latest is T+48 h and time reaches T+24 h. The required upper bound is
                // T+72 h and the gap is 24 h, so PassCheck(T+48 h, 24) fills it and moves Latest
                // to T+72 h.
                if (upperDurationCheck.TotalHours >= 24)
                {
                    if (upperDurationCheck.TotalHours< 96)
                    {
                        PassCheck(LatestOverpassesTime, upperDurationCheck.TotalHours);
                    }
                    else
                    {
                        // A gap of 96 hours or more is rebuilt from scratch instead of extended.
                        // This includes the case after ResetOverpassesTimeRange, where Latest is
                        // DateTime.MinValue.
                        ForceRefreshAllMarkers();
                    }
                }
                else if(lowerDurationCheck.TotalHours >= 24)
                {
                    // Only checked when the upper side is fine, and only in EVRAFEN mode. Example:
                    // Earliest is T−48 h and time moves back to T−24 h. The required lower bound
                    // is T−72 h, the gap is 24 h, and PassCheck(T−72 h, 24) fills it.
                    if (CalculationType == OverpassCalculationType.EVRAFEN)
                    {
                        if (Math.Abs(lowerDurationCheck.TotalHours) < 96)
                        {
                            PassCheck(requiredRangeLower, lowerDurationCheck.TotalHours);
                        }
                        else
                        {
                            ForceRefreshAllMarkers();
                        }
                    }
                }
            }
        }
        
        // Scrollbar value 1 leaves the rows at their initial position. Value 0 shifts them up by
        // the full overflow.
        if (overflowHeight > 0)
        {
            overpassHolderScrolledPos = overpassHolderInitialPos;
            overpassHolderScrolledPos.y += (1 - overpassGSScrollbar.value) * overflowHeight;
            overpassHolder.transform.localPosition = overpassHolderScrolledPos;
        }

        if (IsCalculatingOverpasses)
        {
            // The completion check runs before the division, so a total of zero hides the bar
            // instead of dividing by zero.
            if (MarksProcessingCount >= NumMarksToProcess)
            {
                ToggleMarksProcessingUI(false);
                IsCalculatingOverpasses = false;
                IsUpdatingProgressBar = false;
                
                return;
            }
            
            ProcessingCompletePercent = (float)MarksProcessingCount/NumMarksToProcess;

            if (IsUpdatingProgressBar)
            {
                MarksProcessUIScale.x = ProcessingCompletePercent;
                MarksProcessingFeedbackUI.localScale = MarksProcessUIScale;
            }
        }
    }
    /// <summary>
    /// Total and completed work units for the progress bar. StoreGroundStationAndSatelliteData
    /// writes them from the caching thread, and the later stages write them on the main thread.
    /// </summary>
    private int NumMarksToProcess { get; set; }
    private int MarksProcessingCount { get; set; }
    private bool isPropagationSpeedBelowThreshold = true;
    /// <summary>
    /// Update maintains the window only while the magnitude of Julian.Speed is below this value.
    /// </summary>
    private const int overpassCalculationPropagationSpeedThreshold = 86400;

    private void CheckPropagationSpeedForOverpasses()
    {
        var wasBelowThreshold = isPropagationSpeedBelowThreshold;
        // In API mode the flag keeps its last value.
        if (CalculationType != OverpassCalculationType.API)
        {
            isPropagationSpeedBelowThreshold = Math.Abs(Julian.Speed) < overpassCalculationPropagationSpeedThreshold;
        }

        // When speed drops back below the threshold, the range is reset to DateTime defaults. The
        // next Update then sees a gap of 96 hours or more and runs a full refresh.
        if (!wasBelowThreshold && isPropagationSpeedBelowThreshold)
        {
            ResetOverpassesTimeRange();
        }

    }
    /// <summary>
    /// Places the boundary of an API pass between samples checkIndex−1 and checkIndex by
    /// interpolation, so checkIndex must be at least 1. With rising true it finds where the pass
    /// enters view; with rising false, where it leaves.
    /// </summary>
    private DateTime FindExactApiTime(OverpassResult overpassResult, int checkIndex, PassData passData, bool risingSatellite)
    {
        var prevTime = overpassResult.Timestamps[checkIndex - 1];
        var currentTime = overpassResult.Timestamps[checkIndex];
        var startConstraintAngle = -100d;
        var endConstraintAngle = -100d;
        // API elevations are in degrees and are converted to radians for the relative-elevation
        // calculation.
        double prevElevation = overpassResult.AzimuthElevation[checkIndex - 1][(int)AzimuthElevationType.Elevation] * (Math.PI / 180d);
        double currentElevation = overpassResult.AzimuthElevation[checkIndex][(int)AzimuthElevationType.Elevation] * (Math.PI / 180d);
        // The out parameters replace the −100 placeholders with each sample's satellite-FOV
        // constraint angle.
        var relativePrevElevation = OverpassCalculations.ConvertElevationToRelativeElevation(prevTime, passData.GroundStation,
            passData.Satellite, prevElevation, constrainOverpassByGroundStationFOV, constrainOverpassBySatelliteFOV, out startConstraintAngle);
        var relativeCurrentElevation = OverpassCalculations.ConvertElevationToRelativeElevation(currentTime, passData.GroundStation,
            passData.Satellite, currentElevation, constrainOverpassByGroundStationFOV, constrainOverpassBySatelliteFOV, out endConstraintAngle);

        // Fallback fractions: a rising crossing defaults to the earlier sample and a falling one
        // to the later sample, unless a constraint finds a crossing in the right direction.
        double PercentageOfTimelineElapsedSatInView = risingSatellite ? 0 : 1;
        double PercentageOfTimelineElapsedGsInView = risingSatellite ? 0 : 1;
        if (constrainOverpassBySatelliteFOV)
        {
            // The satellite-FOV fraction is only used when the constraint angle moves in the same
            // direction as the pass.
            if ((risingSatellite && endConstraintAngle > startConstraintAngle) || (!risingSatellite && endConstraintAngle < startConstraintAngle))
            {
                PercentageOfTimelineElapsedSatInView = MathUtils.PercentWithin(0d, startConstraintAngle, endConstraintAngle);
            }
        }
            
        if (constrainOverpassByGroundStationFOV)
        {
            //comparison is, is the satellite rising or falling and is relativeCurrentElevation increasing or decreasing
            if ((risingSatellite && relativeCurrentElevation > relativePrevElevation) || (!risingSatellite && relativeCurrentElevation < relativePrevElevation))
            {
                PercentageOfTimelineElapsedGsInView = MathUtils.PercentWithin(0d, relativePrevElevation, relativeCurrentElevation);
            }
        }

        // When rising, the later of the two crossings is taken, because both constraints must be
        // met. When falling, the earlier exit is taken.
        if (constrainOverpassBySatelliteFOV || constrainOverpassByGroundStationFOV)
        {
            double PercentageOfTimelineElapsedInFov;
            if (risingSatellite)
            {
                PercentageOfTimelineElapsedInFov = Mathd.Max(PercentageOfTimelineElapsedSatInView, PercentageOfTimelineElapsedGsInView);
            }
            else
            {
                PercentageOfTimelineElapsedInFov = Mathd.Min(PercentageOfTimelineElapsedSatInView, PercentageOfTimelineElapsedGsInView);
            }
            
            // Example: samples 120 s apart with a combined fraction of 0.25 give prevTime + 30 s.
            // The int cast drops any fractional second.
            int numSecondsElapsedInFov = (int)(currentTime.Subtract(prevTime).TotalSeconds * PercentageOfTimelineElapsedInFov);
            return prevTime.AddSeconds(numSecondsElapsedInFov);
        }
        
        //default to overpass start/end times if no constraints are enabled
        return risingSatellite ? passData.AOS : passData.LOS;
    }
    
    /// <summary>
    /// Default times are passed straight to each row's RemoveMarkers together with a null
    /// satellite. What they select is decided there.
    /// </summary>
    void RemoveAllOverpassMarks(DateTime removeStartTime = default, DateTime removeEndTime = default)
    {
        foreach (GroundStation groundStation in sceneGroundStations)
        {
            groundStation.OverPassBar.GetComponent<OverpassTextureGroup>().RemoveMarkers(null, removeStartTime, removeEndTime);
        }
    }
    
    private void ClearGroundStationTexturePasses()
    {
        foreach (var groundStation in sceneGroundStations)
        {
            groundStation.OverPassBar.GetComponent<OverpassTextureGroup>().RemoveAllPasses();
        }
    }
    
    /// <summary>
    /// Linear search that returns the first satellite whose PrivedexID matches, or null when none
    /// does.
    /// </summary>
    private Satellite FindSatInSceneByApiId(string result_sat_id)
    {
        for (var i = 0; i < sceneSatellites.Count; i++)
        {
            var sceneSatellite = sceneSatellites[i];
            if (sceneSatellite.PrivedexID == result_sat_id)
            {
                return sceneSatellite;
            }
        }

        return null;
    }

    /// <summary>
    /// Linear search that returns the first station with a matching ID, or null.
    /// </summary>
    private GroundStation FindGSInScene(string result_gs_id)
    {
        for (var i = 0; i < sceneGroundStations.Count; i++)
        {
            var sceneGS = sceneGroundStations[i];
            if (sceneGS.ID == result_gs_id)
            {
                return sceneGS;
            }
        }

        return null;
    }

    private void ShowOverpassInfo()
    {
        passInfo.OpenPanel();
    }

    /// <summary>
    /// Dropped with a message while a refresh runs. Otherwise the satellite's marks are always
    /// removed, and they are recalculated for the full 96-hour window only when it becomes visible
    /// in local mode.
    /// </summary>
    public void SetSatOverpassVisibility(int index, bool isVisible)
    {
        if (refreshing)
        {
            UserFeedback = OverpassCalculationUserFeedback.RefreshInProgress;
            return;
        }

        SatellitesToUpdate.Clear();
        SatOverpassesVisible[index] = isVisible;
        SatellitesToUpdate.Add(sceneSatellites[index]);
        
        RemoveOverpassMarkersBasedOnSatellite(index);
        if (isVisible && CalculationType == OverpassCalculationType.EVRAFEN)
        {
            PassCheck(PropagatedTime.AddHours(-48), maxNumOverpassCalculationHours, null, SatellitesToUpdate);
        }
    }

    /// <summary>
    /// Recalculates only when the satellite FOV constraint is on, because otherwise the FOV does
    /// not affect pass boundaries.
    /// </summary>
    public void UpdateSatelliteFOV(Satellite satellite)
    {
        if (constrainOverpassBySatelliteFOV)
        {
            RefreshAllMarkers(satellite);
            return;
        }
    }
    
    /// <summary>
    /// Recalculates only when the station FOV constraint is on.
    /// </summary>
    public void UpdateGroundStationFOV(GroundStation groundStation)
    {
        if (constrainOverpassByGroundStationFOV)
        {   
            RefreshAllMarkers(groundStation);
            return;
        }
    }
    
    /// <summary>
    /// Replaces this satellite's marks on every row with a fresh 96-hour calculation starting 48
    /// hours before now. Only local mode does this.
    /// </summary>
    public void RefreshAllMarkers(Satellite satellite)
    {
        if (refreshing)
        {
            UserFeedback = OverpassCalculationUserFeedback.RefreshInProgress;
            return;
        }

        if (CalculationType == OverpassCalculationType.EVRAFEN)
        {
            UserFeedback = OverpassCalculationUserFeedback.Local;
            int index = sceneSatellites.IndexOf(satellite);
            
            RemoveOverpassMarkersBasedOnSatellite(index);
            DateTime timeToStartChecking = PropagatedTime.AddHours(-48);
            PassCheck(timeToStartChecking, maxNumOverpassCalculationHours, null, new List<Satellite>{satellite});
        }
    }
    
    /// <summary>
    /// Clears the row at the station's scene index, which relies on rows and stations sharing their
    /// order, then recalculates that station against every scene satellite.
    /// </summary>
    public void RefreshAllMarkers(GroundStation groundStation)
    {
        if (refreshing)
        {
            UserFeedback = OverpassCalculationUserFeedback.RefreshInProgress;
            return;
        }

        if (CalculationType == OverpassCalculationType.EVRAFEN)
        {
            UserFeedback = OverpassCalculationUserFeedback.Local;
            int index = sceneGroundStations.IndexOf(groundStation);
            overpassHolder.transform.GetChild(index).GetComponent<OverpassTextureGroup>().RemoveAllMarkers();
            DateTime timeToStartChecking = PropagatedTime.AddHours(-48);
            PassCheck(timeToStartChecking, maxNumOverpassCalculationHours, new List<GroundStation> {groundStation});
        }
    }

    /// <summary>
    /// refreshing is set before the rows are cleared, so guarded callers are turned away during the
    /// whole clear-and-recalculate sequence.
    /// </summary>
    public void ForceRefreshAllMarkers()
    {
        if (refreshing)
        {
            UserFeedback = OverpassCalculationUserFeedback.RefreshInProgress;
            return;
        }

        if (CalculationType == OverpassCalculationType.EVRAFEN)
        {
            refreshing = true;
            //Delete all overpass marks from each GS.
            RemoveAllOverpassMarks();
            ClearGroundStationTexturePasses();
            
            UserFeedback = OverpassCalculationUserFeedback.Local;
            
            ForceRefreshAllLocalMarkers();
        }
    }

    /// <summary>
    /// Clears every row's markers when at least one satellite passes the search filter. PassCheck
    /// then receives null for both lists, so all scene stations and satellites are recalculated.
    /// </summary>
    private void ForceRefreshAllLocalMarkers()
    {
        List<int> filteredSatelliteIndices = SatelliteSearchList.GetFilteredItems();
        SatellitesToUpdate.Clear();

        for (int i = 0; i < filteredSatelliteIndices.Count; i++)
        {
            int filteredSatelliteIndex = filteredSatelliteIndices[i];
            SatellitesToUpdate.Add(sceneSatellites[filteredSatelliteIndex]);
            
            for (int rowIndex = 0; rowIndex < overpassHolder.transform.childCount; rowIndex++)
            {
                overpassHolder.transform.GetChild(rowIndex).GetComponent<OverpassTextureGroup>().RemoveAllMarkers();
            }
        }

        // The range starts as now − 48 h to now. PassCheck then widens the end to now + 48 h,
        // because it updates the UI.
        var startTime = PropagatedTime.AddHours(-48);
        EarliestOverpassesTime = startTime;
        LatestOverpassesTime = startTime.AddHours(48);

        // ReSharper disable once Unity.InefficientMultithreading
        PassCheck(EarliestOverpassesTime, maxNumOverpassCalculationHours, null, null);
    }

    /// <summary>
    /// Sets every item checkbox, removes the visibility flag and marks of each filtered satellite,
    /// and recalculates them together in one PassCheck when they are turned on in local mode.
    /// </summary>
    public void ToggleAllSatOverpassVisibility(bool shouldBeVisible)
    {
        if (refreshing)
        {
            UserFeedback = OverpassCalculationUserFeedback.RefreshInProgress;
            return;
        }
        
        
        // The per-item listener is detached while the checkboxes change, so the satellites are not
        // handled one at a time through ToggleSatVisible. It is attached again afterwards.
        SatelliteSearchList.onItemToggled.RemoveListener(ToggleSatVisible);
        for (int i = 0; i < SatelliteSearchList.content.childCount; i++)
        {
            SatelliteSearchList.content.GetChild(i).GetComponent<CheckboxButtonOverpass>().ActiveToggle.isOn = shouldBeVisible;
        }
        SatelliteSearchList.onItemToggled.AddListener(ToggleSatVisible);

        List<int> filteredSatelliteIndices = SatelliteSearchList.GetFilteredItems();
        SatellitesToUpdate.Clear();
        var indices = new List<bool>();
        for (int i = 0; i < filteredSatelliteIndices.Count; i++)
        {
            int filteredSatelliteIndex = filteredSatelliteIndices[i];

            SatOverpassesVisible[filteredSatelliteIndex] = shouldBeVisible;
            SatellitesToUpdate.Add(sceneSatellites[filteredSatelliteIndex]);
            indices.Add(SatOverpassesVisible[filteredSatelliteIndex]);
            RemoveOverpassMarkersBasedOnSatellite(filteredSatelliteIndex);
        }
        
        if (shouldBeVisible && CalculationType == OverpassCalculationType.EVRAFEN)
        {
            PassCheck(PropagatedTime.AddHours(-48), maxNumOverpassCalculationHours, null, SatellitesToUpdate);
        }
    }

    public bool GetSatOverpassVisibility(int index)
    {
        return SatOverpassesVisible[index];
    }
    /// <summary>
    /// Looks up the satellite's index in the scene list and reads the parallel flag.
    /// </summary>
    public bool GetSatOverpassVisibility(Satellite satellite)
    {
        int index = sceneSatellites.IndexOf(satellite);
        return GetSatOverpassVisibility(index);
    
    }
    public bool GetSatOverpassHighlighted(int index)
    {
        return SatOverpassesHighlighted[index];
    }
    public bool GetSatOverpassHighlighted(Satellite satellite)
    {
        int index = sceneSatellites.IndexOf(satellite);
        return GetSatOverpassHighlighted(index);
    }
    
    /// <summary>
    /// Runs on the caching thread. It fills each station's and satellite's position buffers at
    /// numEntries time steps, timeStep seconds apart, from startTime. A null list means all scene
    /// objects of that kind.
    /// </summary>
    private void StoreGroundStationAndSatelliteData(DateTime startTime, int numEntries, List<Satellite> satellites = null, List<GroundStation> groundStations = null, Action<Action> mainThreadQueue = null, int timeStep = 1, bool updateUI = true)
    {
        if (satellites == null && groundStations == null)
        {
            return;
        }

        // The ?. comparisons are false for a null list, so this returns only when both lists are
        // given and both are empty.
        if (satellites?.Count == 0 && groundStations?.Count == 0)
        {
            return;
        }
        // Progress for this stage counts one unit per time step.
        NumMarksToProcess = numEntries;
        IsCalculatingOverpasses = true;
        IsUpdatingProgressBar = updateUI;
        
        // Explicitly given objects always get fresh buffers. Scene objects are resized only when
        // their buffer length differs from numEntries.
        if (groundStations != null)
        {
            foreach (var g in groundStations)
            {
                g.InitLocationLists(numEntries);
            }
        }
        else
        {
            foreach (GroundStation g in sceneGroundStations)
            {
                if (g.GetPositionArrayLength() != numEntries)
                {
                    g.InitLocationLists(numEntries);
                }
            }
        }
        
        if (satellites != null)
        {
            for (var i = 0; i < satellites.Count; i++)
            {
                satellites[i].InitLocationLists(numEntries);
            }
        }
        else
        {
            for (int i = 0; i < sceneSatellites.Count; i++)
            {
                var sat = sceneSatellites[i];
                if (sat.GetPositionArrayLength() != numEntries)
                {
                    sat.InitLocationLists(numEntries);
                }
            }
        } 

        // Example: a 96-hour check at 2-minute intervals gives 2881 entries at startTime + i × 120
        // s, covering both the start and the end time.
        for (int i = 0; i < numEntries; i++)
        {
            MarksProcessingCount++;
            var passDateTime = startTime.AddSeconds(i * timeStep);
            if (groundStations != null)
            {
                if (groundStations.Count > 0)
                {
                    foreach (var groundStation in groundStations)
                    {
                        // Each station is locked while its position for this step is written.
                        lock (groundStation)
                        {
                            groundStation.CalculatePositionAndVelocity(passDateTime, i);
                        }
                    }
                }
            }
            else
            {
                foreach (GroundStation groundStation in sceneGroundStations)
                {
                    lock (groundStation)
                    {
                        groundStation.CalculatePositionAndVelocity(passDateTime, i);
                    }
                }
            }

                if (satellites != null)
                {
                    if (satellites.Count > 0)
                    {
                        for (var satelliteIndex = 0; satelliteIndex < satellites.Count; satelliteIndex++)
                        {
                            // Every call receives the shared static tempCoords as scratch space.
                            satellites[satelliteIndex].AddOverpassPos(passDateTime, i, tempCoords);
                        }
                    }
                }
                else
                {
                    // Scene satellites are locked while their position for this step is written.
                    foreach (Satellite sat in sceneSatellites)
                    {
                        lock (sat)
                        {
                            sat.AddOverpassPos(passDateTime, i, tempCoords);
                        }
                    }
                }
        }
        
        // Both follow-ups go through mainThreadQueue, because the event handlers and the UI text
        // must run on the main thread.
        if (!(mainThreadQueue is null))
        {
            mainThreadQueue(() => OnCachingPositionsCalculated?.Invoke());
            if (updateUI)
            {
                mainThreadQueue(() => UserFeedback = OverpassCalculationUserFeedback.Local);
            }
        }
    }
        
    /// <summary>
    /// Raised on the main thread after the position caching of a PassCheck finishes.
    /// </summary>
    public event Action OnCachingPositionsCalculated;

    /// <summary>
    /// Raised once for every calculated pass in ProcessOverpasses, even when the timeline is not
    /// drawn.
    /// </summary>
    public event Action<PassData> OnOverpassCalculated;

    /// <summary>
    /// Passed to OverpassCalculations.CalculatePasses. The handlers subscribed at the moment the
    /// worker task runs are the ones it receives.
    /// </summary>
    public event Action<List<PassData>> OnGroundStationLocalOverpassesObtained;
    public event Action<List<PassData>> OnGroundStationAPIOverpassesObtained;

    /// <summary>
    /// Raised after ProcessOverpasses has handled every pass.
    /// </summary>
    public event Action OnAllLocalOverpassesCalculated;

    public event Action<OverpassMark> OnMacroUpdated;
    public event Action<PassData> OnMacroCancelledCallback;
    
    /// <summary>
    /// Entry point of every local calculation. It checks durationHours from startTime, caches
    /// positions on the caching thread and then chains to CalculatePasses. With updateUI false, the
    /// tracked range, the refreshing flag and the progress UI are left alone.
    /// </summary>
    public void PassCheck(DateTime startTime, double durationHours, List<GroundStation> groundStationsToUpdate = null, List<Satellite> satellitesToUpdate = null, Action<int, int> onCalculationProgressUpdated = null, CancellationToken cancellationToken = default, bool updateUI = true)
    {
        // Calculate buttons are disabled at once. CompletedUpdatingOverpassMarkers enables them
        // again, or the empty-input return does.
        ToggleCalculateOverpassesButtons(false);
        DateTime EndTime = startTime.AddHours(durationHours);
        
        if (updateUI)
        {
            // With updateUI true, the caller's progress callback is replaced by
            // UpdateCalculationProgress.
            onCalculationProgressUpdated = UpdateCalculationProgress;
            // Example: a check from now − 48 h for 96 h widens the range to at least now − 48 h to
            // now + 48 h.
            if (startTime < EarliestOverpassesTime)
            {
                EarliestOverpassesTime = startTime;
            }

            if (EndTime > LatestOverpassesTime)
            {
                LatestOverpassesTime = EndTime;            
            }
        }

        // With both lists null, all scene objects are used. When only one list is given,
        // localGroundStations or localSatellites fills in the other from the scene.
        if (groundStationsToUpdate == null && satellitesToUpdate == null)
        {
            groundStationsToUpdate = new List<GroundStation>(sceneGroundStations);
            satellitesToUpdate = new List<Satellite>(sceneSatellites);
        }
        List<GroundStation> localGroundStations = groundStationsToUpdate ?? new List<GroundStation>(sceneGroundStations);
        List<Satellite> localSatellites = satellitesToUpdate ?? new List<Satellite>(sceneSatellites);
        
        List<GroundStation> iGroundStationsToCalculateOverpasses = new List<GroundStation>();
        List<Satellite> iSatellitesToCalculateOverpasses = new List<Satellite>();

        foreach (var gs in localGroundStations)
        {
            iGroundStationsToCalculateOverpasses.Add(gs);
        }
        foreach (var sat in localSatellites)
        {
            iSatellitesToCalculateOverpasses.Add(sat);
        }
        
        // Nothing to pair, so it returns early. refreshing is cleared only when this call owns the
        // UI.
        if (iGroundStationsToCalculateOverpasses.Count == 0 || iSatellitesToCalculateOverpasses.Count == 0)
        {
            if (updateUI)
            {
                ToggleCalculateOverpassesButtons(true);
                refreshing = false;
            }            
            return;
        }

        // Example: 96 h is 5760 minutes. With 2-minute intervals this gives 2881 iterations and a
        // 120-second step.
        var durationInMinutes = (int)(durationHours * 60);
        int iterationCount = (durationInMinutes / CalculationIntervalMinutesCount) + 1;
        var timeStep = CalculationIntervalMinutesCount * 60;
        
        // Re-centres the bounds that RecheckStartTime compares against on the current simulated
        // time.
        PastTime = PropagatedTime.AddHours(-24);
        FutureTime = PropagatedTime.AddHours(24);

        if (updateUI)
        {
            refreshing = true;
            UserFeedback = OverpassCalculationUserFeedback.LocalCachingSatellites;
            PrepOverpassProgressBar();
        }

        workerThreadOverpassCaching.QueueTask((terminationRequested, mainThreadQueue) =>
        {
            // The original, possibly null lists are passed on, so a null side is resolved to the
            // scene lists again on the worker thread.
            StoreGroundStationAndSatelliteData(startTime, iterationCount, satellitesToUpdate, groundStationsToUpdate, mainThreadQueue, timeStep, updateUI);
            if (iGroundStationsToCalculateOverpasses.Count != 0 && iSatellitesToCalculateOverpasses.Count != 0)
            {
                // CalculatePasses is started through the main thread, because it sets UI state and
                // queues onto the second worker.
                mainThreadQueue(() => CalculatePasses(startTime, durationHours, iterationCount, iGroundStationsToCalculateOverpasses, iSatellitesToCalculateOverpasses, onCalculationProgressUpdated, cancellationToken, updateUI));
            }
            else
            {
                if (updateUI) refreshing = false;
            }
        });
    }
    
    /// <summary>
    /// Passed to OverpassCalculations as a start-time check. A start within 48 hours of PastTime or
    /// FutureTime is returned unchanged. Otherwise it is replaced, for example a start 100 h after
    /// now becomes PastTime (now − 24 h), and a start 100 h before now becomes FutureTime (now + 24
    /// h).
    /// </summary>
    private DateTime RecheckStartTime(DateTime startTime)
    {
        DateTime checkedStartTime = startTime;
        if (Math.Abs((PastTime - startTime).TotalHours) < 48 || Math.Abs((FutureTime - startTime).TotalHours) < 48)
        {   //Within range
            checkedStartTime = startTime;
        }
        else
        {   //Out of range
            if ((PastTime - startTime).TotalHours < -24)
            {
                checkedStartTime = PastTime;
            }
            if ((FutureTime - startTime).TotalHours > 24)
            {
                checkedStartTime = FutureTime;
            }
        }

        return checkedStartTime;
    }

    /// <summary>
    /// Runs on the main thread. It sets up the progress state, then runs the pass search on the
    /// calculation thread and hands the results to ProcessOverpasses.
    /// </summary>
    public void CalculatePasses(DateTime startTime, double durationHours, int iterationCount, List<GroundStation> groundStations, List<Satellite> satellites, Action<int, int> onCalculationProgressUpdated = null, CancellationToken cancellationToken = default, bool updateUI = true)
    {
        if (updateUI)
        {
            UserFeedback = OverpassCalculationUserFeedback.LocalCalculatingOverpasses;
            PrepOverpassProgressBar();
        }
  
        MarksProcessingCount = 0; 
        IsCalculatingOverpasses = true;
        IsUpdatingProgressBar = updateUI;
        // Example: one station, one satellite and 96 h give 1 × 1 × 345600 + 120 = 345720 progress
        // units. UpdateCalculationProgress then reports the done count.
        NumMarksToProcess = groundStations.Count * satellites.Count * (int)(durationHours * 3600);
        var timeStep = CalculationIntervalMinutesCount * 60;
        NumMarksToProcess += timeStep;
        // The constraint flags are read when the task runs, not when it is queued, so a toggle in
        // between affects this calculation.
        workerThreadOverpassCalculation.QueueTask((terminationRequested, mainThreadQueue) =>
        {
            List<PassData> overpasses = null;
            
            if (updateUI)
            {
                // Only calculations that own the UI pass RecheckStartTime.
                overpasses = OverpassCalculations.CalculatePasses(startTime, durationHours, groundStations, satellites, constrainOverpassByGroundStationFOV, constrainOverpassBySatelliteFOV, RecheckStartTime, onCalculationProgressUpdated, mainThreadQueue, OnGroundStationLocalOverpassesObtained, cancellationToken);
            }
            else
            {
                overpasses = OverpassCalculations.CalculatePasses(startTime, durationHours, groundStations, satellites, constrainOverpassByGroundStationFOV, constrainOverpassBySatelliteFOV, null, onCalculationProgressUpdated, mainThreadQueue, OnGroundStationLocalOverpassesObtained, cancellationToken);
            }
            
            // Results go back to the main thread as a coroutine, because drawing touches Unity
            // objects.
            mainThreadQueue(() => StartCoroutine(ProcessOverpasses(overpasses, updateUI)));
        });
    }

    private IEnumerator ProcessOverpasses(List<PassData> overpasses, bool updateUI)
    {
        // Waits one frame. If the mode has switched to API in the meantime, the results are
        // dropped.
        yield return null;
        if(CalculationType == OverpassCalculationType.API)
        {
            yield break;
        }
        
        NumMarksToProcess += overpasses.Count;
        IsUpdatingProgressBar = updateUI;
        // With updateUI, the total is reset to the number of passes, so the bar shows drawing
        // progress alone.
        if (updateUI)
        {
            UserFeedback = OverpassCalculationUserFeedback.LocalDrawingOverpasses;
            NumMarksToProcess = overpasses.Count;
            IsCalculatingOverpasses = true;
            PrepOverpassProgressBar();
        }
        // ------ process overpasses ------
        foreach (PassData overpass in overpasses)
        {
            if (updateUI)
            {
                AddOverpassToTimeline(overpass);
                MarksProcessingCount++;
            }

            OnOverpassCalculated?.Invoke(overpass);
        }
                
        // Clears refreshing and restores the status before the completion event and the post-queue
        // step, so queued work can start.
        refreshing = false;
        UserFeedback = OverpassCalculationUserFeedback.Local;
        OnAllLocalOverpassesCalculated?.Invoke();
        CompletedUpdatingOverpassMarkers(updateUI);
                
        // after all processing is complete - process the post queue overpasses
        ProcessPostQueueOverpasses();
    }

    /// <summary>
    /// Only the marker count is used. It overwrites the done count on the main thread through the
    /// progress callback.
    /// </summary>
    private void UpdateCalculationProgress(int markerCount, int overpassCount)
    {
        MarksProcessingCount = markerCount;
    }
    /// <summary>
    /// Enables or disables the refresh button and the info panel's calculate button together.
    /// </summary>
    private void ToggleCalculateOverpassesButtons(bool areActive)
    {
        ForceOverpassRefresh.interactable = areActive;
        passInfo.ToggleCalculateButton(areActive);
    }
    
    private void CompletedUpdatingOverpassMarkers(bool updateUI)
    {
        ToggleCalculateOverpassesButtons(true);
    }
    
    /// <summary>
    /// Passes without a station or satellite are skipped. Others are added to the texture group on
    /// their station's row.
    /// </summary>
    private void AddOverpassToTimeline(PassData passData)
    {

        // create overpass mark
        if (passData.GroundStation == null || passData.Satellite == null)
        {
            return;
        }
        
        OverpassTextureGroup overpassTextureGroup = passData.GroundStation.OverPassBar.GetComponent<OverpassTextureGroup>();

        overpassTextureGroup.AddPass(passData);
    }
    
    /// <summary>
    /// Runs on planet change. It rebuilds the satellite list and updates every station button's
    /// planet icon.
    /// </summary>
    private void RefreshLists()
    {
        RefreshSatList();
        for (var i = 0; i < GSHolder.childCount; i++)
        {
            GSHolder.GetChild(i).GetComponent<OverpassStationButton>().TogglePlanetIcon();
        }
    }

    /// <summary>
    /// Reloads the search list from SatList, reapplies the current search text, disables the search
    /// and toggle-all controls when there are no satellites, and recolours all markers.
    /// </summary>
    public void RefreshSatList()
    {
        SatelliteSearchList.LoadData(ref SatList); //if any sat list items become passed data this may need to change
        FilterSatellites();
        SatSearchbar.interactable = SatList.Count > 0;
        ToggleAllSatellites.interactable = SatList.Count > 0;
        SetAllSatelliteMarkerColors();
    }

    public void SatSelected(int index)
    {
        cam.SetTarget(sceneSatellites[index].transform);
    }
    
    /// <summary>
    /// Listener for the search list item toggles. It goes through the same guard as a direct
    /// visibility change.
    /// </summary>
    public void ToggleSatVisible(int index, bool isVisible)
    {
        SetSatOverpassVisibility(index, isVisible);
    }

    /// <summary>
    /// Applies the visibility to every scene satellite except the given one, each through
    /// SetSatOverpassVisibility.
    /// </summary>
    public virtual void ToggleMarkVisibilityForOtherSatellites(Satellite satellite, bool isVisible)
    {
        for (int i = 0; i < sceneSatellites.Count; i++)
        {
            if (sceneSatellites[i] != satellite)
            {
                SetSatOverpassVisibility(i, isVisible);
            }
        }
    }
    /// <summary>
    /// Applies the visibility to every scene satellite.
    /// </summary>
    public void ToggleMarkVisibilityThatContainMacros(bool isVisible)
    {
        for (int i = 0; i < sceneSatellites.Count; i++)
        {
            SetSatOverpassVisibility(i, isVisible);
        }
    }
    
    public void ProcessPostQueueOverpasses()
    {
        RefreshSatList();
        
        // A snapshot is taken, so pairs queued after this point stay in the live set for a later
        // pass.
        var queuedAssets = new HashSet<(Satellite, GroundStation)>(QueuedAssetsForCalculation);

        if (delayedProcessPostQueueOverpasses != null)
        {
            StopCoroutine(delayedProcessPostQueueOverpasses);
        }
        delayedProcessPostQueueOverpasses = StartCoroutine(DelayedProcessPostQueueOverpasses(queuedAssets));
    }

    private IEnumerator DelayedProcessPostQueueOverpasses(HashSet<(Satellite, GroundStation)> queuedAssetsForCalculation)
    {
        // Holds off until the running refresh ends, so PassCheck is not started while refreshing
        // is set.
        while (refreshing)
        {
            yield return null;
        }

        var queuedSatellites = new HashSet<Satellite>();
        var queuedGroundStations = new HashSet<GroundStation>();
        // Splits the pairs into distinct satellites and distinct stations for PassCheck.
        foreach ((Satellite sat, GroundStation gs) in queuedAssetsForCalculation)
        {
            queuedSatellites.Add(sat);
            queuedGroundStations.Add(gs);
        }
                
        if (queuedSatellites.Count == 0 && queuedGroundStations.Count == 0)
        {
            yield break;
        }
                        
        // if a new sats/gs queued, add them as necessary 
        if(CalculationType == OverpassCalculationType.EVRAFEN)
        {
            // Queued pairs are calculated only in EVRAFEN mode. In API mode they are still removed
            // below.
            PassCheck(PropagatedTime.AddHours(-48), maxNumOverpassCalculationHours, queuedGroundStations.ToList(), queuedSatellites.ToList());
        }

        // Removes only the snapshot pairs, which keeps anything queued while this coroutine
        // waited.
        QueuedAssetsForCalculation = QueuedAssetsForCalculation.Except(queuedAssetsForCalculation).ToHashSet();
    }
    
    /// <summary>
    /// Appends to all three parallel lists so the new satellite's index lines up. The async
    /// argument is not read here.
    /// </summary>
    public void AddSatellite(Satellite satellite, bool async = true, bool updateOverpasses = true)
    {
        passInfo.AddSat(satellite);
        SatList.Add(satellite.name);
        SatOverpassesVisible.Add(true);
        SatOverpassesHighlighted.Add(false);
        // Colour by count modulo 8. Example: with 9 scene satellites, 9 % 8 = 1 gives
        // LegendCol[1].
        satellite.ColLegend = LegendCol[sceneSatellites.Count % LegendCol.Length];
        
        if (updateOverpasses)
        {
            DateTime timeToStartChecking = PropagatedTime.AddHours(-48);
            // Calculates this satellite against every scene station over the full 96-hour window.
            PassCheck(timeToStartChecking, maxNumOverpassCalculationHours, null, new List<Satellite>{satellite});
        }
    }
    
    /// <summary>
    /// Pairs the new station with each current scene satellite. The pairs wait for
    /// ProcessPostQueueOverpasses.
    /// </summary>
    public void QueueAddGroundStations(GroundStation groundStation)
    {
        for (int i = 0; i < sceneSatellites.Count; i++)
        {
            QueuedAssetsForCalculation.Add((sceneSatellites[i], groundStation));
        }
    }
    
    /// <summary>
    /// Pairs the new satellite with each current scene station.
    /// </summary>
    public void QueueAddSatellite(Satellite satellite)
    {
        for (int i = 0; i < sceneGroundStations.Count; i++)
        {
            QueuedAssetsForCalculation.Add((satellite, sceneGroundStations[i]));
        }
    }

    /// <summary>
    /// Reassigns colours by current index, for example index 10 gets LegendCol[2], then has every
    /// row apply them to its markers.
    /// </summary>
    private void SetAllSatelliteMarkerColors()
    {
        for (int i = 0; i < sceneSatellites.Count; i++)
        {
            sceneSatellites[i].ColLegend = LegendCol[i % LegendCol.Length];
        }
        for (int i = 0; i < sceneGroundStations.Count; i++)
        {
            sceneGroundStations[i].OverPassBar.GetComponent<OverpassTextureGroup>().SetMarkerColors();
        }
    }

    /// <summary>
    /// Renames the search list item whose Index equals the satellite's scene index.
    /// </summary>
    public void ModifySatellite(Satellite sat)
    {
        int index = sceneSatellites.IndexOf(sat);

        for (int child = 0; child < SatelliteSearchList.content.childCount; child++)
        {
            CheckboxButtonOverpass toggleButton = SatelliteSearchList.content.GetChild(child).GetComponent<CheckboxButtonOverpass>();
            if (toggleButton.Index == index)
            {
                toggleButton.SetText(sat.name);
            }
        }
    }
    
    /// <summary>
    /// Removes the satellite's markers from every row. satIndex is a sceneSatellites index.
    /// </summary>
    public void RemoveOverpassMarkersBasedOnSatellite(int satIndex)
    {
        for (int i = 0; i < overpassHolder.transform.childCount; i++)
        {
            overpassHolder.transform.GetChild(i).GetComponent<OverpassTextureGroup>().RemoveMarkers(sceneSatellites[satIndex]);
            
        }
    }

    /// <summary>
    /// Every row receives the live UTC time from JulianDate as the cut-off.
    /// </summary>
    public void ToggleOverpassMarksInPast(bool shouldEnable, Satellite satellite = null)
    {
        for (int i =0; i<overpassHolder.transform.childCount; i++)
        {
            overpassHolder.transform.GetChild(i).GetComponent<OverpassTextureGroup>().ToggleOverpassMarks(shouldEnable, satellite, JulianDate.Instance.UTCtimeLive());
        }
    }
    
    /// <summary>
    /// Rows are addressed by station index, so this relies on rows and stations sharing their
    /// order.
    /// </summary>
    public void ToggleOverpassMarksForInvalidApiGroundStations(bool shouldEnable)
    {
        for (var i = 0; i < sceneGroundStations.Count; i++)
        {
            if (!sceneGroundStations[i].IsValidForApi)
            {
                overpassHolder.transform.GetChild(i).GetComponent<OverpassTextureGroup>().ToggleOverpassMarks(shouldEnable);
            }
        }
    }

    public void ToggleOverpassMarksByGroundStation(bool shouldEnable, GroundStation groundStation)
    {
        for (var i = 0; i < sceneGroundStations.Count; i++)
        {
            if (groundStation == sceneGroundStations[i])
            {
                overpassHolder.transform.GetChild(i).GetComponent<OverpassTextureGroup>().ToggleOverpassMarks(shouldEnable);
            }
        }
    }

    /// <summary>
    /// The bar is shrunk to zero before it is shown, and the count is reset, so a new stage starts
    /// empty.
    /// </summary>
    private void PrepOverpassProgressBar()
    {
        MarksProcessingFeedbackUI.localScale = Vector3.zero;
        ToggleMarksProcessingUI(true);
        MarksProcessingCount = 0;
    }

    /// <summary>
    /// Waits a frame before and after the overflow calculation, so station counts and layout are
    /// current.
    /// </summary>
    private IEnumerator CalculateOverpassRowHeights()
    {
        yield return null;
        // Example: 5 rows of 0.5 units in a 2-unit camera overflow by 0.5. A negative result means
        // all rows fit.
        overflowHeight = overpassMarksHeight * sceneGroundStations.Count - overpassCameraHeight;
        yield return null;
        overpassHolderScrolledPos = overpassHolderInitialPos;
        // Math.Max keeps a negative overflow from moving the rows.
        overpassHolderScrolledPos.y += (1 - overpassGSScrollbar.value) * Mathf.Max(0,overflowHeight);
        overpassHolder.transform.localPosition = overpassHolderScrolledPos;
        GSScrollView.gameObject.SetActive(false);
        GSScrollView.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// Adds a row under overpassHolder, so its child index matches the station's scene index. It
    /// wires a new OverpassTextureGroup to it, adds a selection button and returns it, and
    /// calculates passes for the station unless updateOverpasses is false.
    /// </summary>
    public GameObject AddGroundStation(GroundStation groundStation, bool async = true, bool updateOverpasses = true)
    {
        passInfo.AddGroundStation(groundStation.gameObject);
        
        GameObject row = Instantiate(overpassBar, overpassHolder.transform);
        rowsOfMarks.Add(row.transform);
        SetMarkerRowLayout(row.transform);
        StartCoroutine(CalculateOverpassRowHeights());

        groundStation.OverPassBar = row;
        // The texture group is added to the row and given the timeline, the mark prefab, this
        // controller and its station.
        OverpassTextureGroup overpassTextureGroup = row.AddComponent<OverpassTextureGroup>();
        overpassTextureGroup.OverPassTimeline = this.OverPassTimeline;
        overpassTextureGroup.OverPassMark = this.OverPassMark;
        overpassTextureGroup.SatOverPassController = this;
        overpassTextureGroup.Groundstation = groundStation;
        overpassTextureGroups.Add(overpassTextureGroup);
        
        // Named by the scene station count at this moment.
        row.name = ("Texture Group: " + sceneGroundStations.Count);
        
        OverpassStationButton newButton = Instantiate(GsButton, GSHolder);
        newButton.Create(groundStation, overpassRowHeight, () =>
        {
            cam.SetTarget(groundStation.transform);
        });

        // The progress bar is shown empty only when there are satellites to pair with.
        if (sceneSatellites.Count > 0)
        {
            MarksProcessingFeedbackUI.localScale = Vector3.zero;
            ToggleMarksProcessingUI(true);
        }

        if(!refreshing)
        {
            ToggleCalculateOverpassesButtons(true);
        }

        if (updateOverpasses)
        {
            DateTime timeToStartChecking = PropagatedTime.AddHours(-48);
            // The satellite list is left null, so the calculation pairs this station with every
            // scene satellite.
            PassCheck(timeToStartChecking, maxNumOverpassCalculationHours, new List<GroundStation>{groundStation});
        }
        
        return newButton.gameObject;
    }

    /// <summary>
    /// Rows stack downward. Example: with a row height of 0.5, the third row (index 2) sits at y =
    /// −1.0 with a y scale of 0.5.
    /// </summary>
    private void SetMarkerRowLayout(Transform row)
    {
        row.localScale = new Vector3(1, overpassMarksHeight, 1);
        row.localPosition = new Vector3(0, -overpassMarksHeight * rowsOfMarks.IndexOf(row), 0);
    }
    
    private void ToggleMarksProcessingUI(bool isVisible)
    {
        MarksProcessingUI.SetActive(isVisible);
    }
    
    /// <summary>
    /// Stores the flag and forwards it to every row for that satellite.
    /// </summary>
    public void SetHighlight(int index, bool shouldBeHighlighted)
    {
        SatOverpassesHighlighted[index] = shouldBeHighlighted;
        for (int i = 0; i < overpassHolder.transform.childCount; i++)
        {
            overpassHolder.transform.GetChild(i).GetComponent<OverpassTextureGroup>().SetHighlight(sceneSatellites[index], shouldBeHighlighted);
        }
    }
    
    /// <summary>
    /// Stations not in the scene list are ignored.
    /// </summary>
    public void SetHighlight(GroundStation groundStation, Satellite satellite, DateTime AOS, DateTime LOS, bool shouldBeHighlighted)
    {
        var index = sceneGroundStations.IndexOf(groundStation);
        if (index != -1)
        {
            overpassHolder.transform.GetChild(index).GetComponent<OverpassTextureGroup>().SetHighlight(satellite, shouldBeHighlighted, AOS, LOS);    
        }
    }

    /// <summary>
    /// On overpass change for a given ground station & satellite, this gets called to lock selection to an exact overpass pairing if possible and then stamp that time on all gs that match the sat
    /// </summary>
    /// <param name="overpassMark"> The overpass being selected </param>
    public void SelectMarker(OverpassMark overpassMark)
    {
        // Ignored unless the macro window is in overpass-selection mode. The mark is converted
        // into a PassData for the other overload.
        if (!MacroWindow.Instance.IsUserSelectingOverpass)
        {
            return;
        }
        PassData pass = new PassData(overpassMark.GroundStation, overpassMark.Satellite);
        pass.AOS = overpassMark.AOS;
        pass.LOS = overpassMark.LOS;
        SelectMarker(pass);
    }
    
    /// <summary>
    /// Selects the matching pass on the station's own row and deselects every other row. A station
    /// not in the scene leaves the selection unchanged.
    /// </summary>
    public void SelectMarker(PassData passData)
    {
        if (passData == null) //pass is null when a user deletes a macro overpass indication for instance
        {
            return;
        }
        
        var index = sceneGroundStations.IndexOf(passData.GroundStation);
        if (index != -1)
        {
            for (var i = 0; i < overpassHolder.transform.childCount; i++)
            {
                OverpassTextureGroup o = overpassHolder.transform.GetChild(i).GetComponent<OverpassTextureGroup>();
                if (index == i)
                {
                    o.Select(passData.Satellite, passData.AOS, passData.LOS);
                }
                else
                {
                    o.Deselect();
                }
            }
        }
    }

    public void DeselectAllMarkers()
    {
        for (int i = 0; i < overpassHolder.transform.childCount; i++)
        {
            overpassHolder.transform.GetChild(i).GetComponent<OverpassTextureGroup>().Deselect();
        }
    }
    
    /// <summary>
    /// Removes the satellite's markers from every station row, then its entries from the parallel
    /// lists at its scene index. The highlight list is shortened only when it reaches that index.
    /// </summary>
    public void RemoveSatellite(Satellite satellite, bool shouldRefresh)
    {
        int index = sceneSatellites.IndexOf(satellite);
        for (int i = 0; i < sceneGroundStations.Count; i++)
        {
            sceneGroundStations[i].OverPassBar.GetComponent<OverpassTextureGroup>().RemoveAllMarkers(satellite);
        }
        
        passInfo.RemoveSat(satellite);
        
        SatList.RemoveAt(index);
        SatOverpassesVisible.RemoveAt(index);
        if (index < SatOverpassesHighlighted.Count)
        {
            SatOverpassesHighlighted.RemoveAt(index);
        }

        if (shouldRefresh)
        {
            RefreshSatList();
        }
    }
    
    /// <summary>
    /// Both ends become the DateTime default, which makes the next window check in Update see a gap
    /// of 96 hours or more.
    /// </summary>
    private void ResetOverpassesTimeRange()
    {
        EarliestOverpassesTime = new DateTime();
        LatestOverpassesTime = new DateTime();
    }
    private int GetGroundStationIndex(GroundStation groundStation)
    {
        return sceneGroundStations.IndexOf(groundStation);
    }
    /// <summary>
    /// Removes the station's entries in rowsOfMarks and overpassTextureGroups, then moves the
    /// remaining rows up so each sits at its new index.
    /// </summary>
    public void RemoveGroundStation(GroundStation groundStation, bool shouldRefresh)
    {
        int index = GetGroundStationIndex(groundStation);
        if (index != -1)
        {
            rowsOfMarks.RemoveAt(index);
            overpassTextureGroups.RemoveAt(index);
        }
        
        for (int i = 0; i < rowsOfMarks.Count; i++)
        {
            if(rowsOfMarks[i] != null)
            {
                rowsOfMarks[i].localPosition = new Vector3(0, -overpassMarksHeight* i, 0);
            }
        }
        
        passInfo.RemoveGS(groundStation);
        
        // With no stations left, the status shows an error and the calculate buttons stay
        // disabled.
        if (sceneGroundStations.Count == 0)
        {
            UserFeedback = OverpassCalculationUserFeedback.LocalNoGroundStationsInScene;
            ToggleCalculateOverpassesButtons(false);
        }
        
        StartCoroutine(CalculateOverpassRowHeights());
    }

    /// <summary>
    /// Sampling interval for position caching and pass calculation. Two minutes makes a 120-second
    /// step.
    /// </summary>
    private int CalculationIntervalMinutesCount = 2; //number of minutes between calcution points

    /// <summary>
    /// Example: a ZoomLevel of 2 gives 24 / 2 = 12, times 3600 = 43200 seconds.
    /// </summary>
    public int GetVisibleSecondCount()
    {
        return (int)((overpassRowHeight / OverPassTimeline.ZoomLevel) * 3600d);
    }

    public void TimelineZoomUpdate()
    {
        SetOverpassMarkersWidth();
    }

    /// <summary>
    /// When zoomed out, markers get a minimum width for the current zoom level. Otherwise they show
    /// their real width.
    /// </summary>
    public void SetOverpassMarkersWidth()
    {
        for (int i = 0; i < Instance.overpassHolder.transform.childCount; i++)
        {
            OverpassTextureGroup handler = Instance.overpassHolder.transform.GetChild(i).GetComponent<OverpassTextureGroup>();

            if (OverPassTimeline.IsZoomedOut())
            {
                handler.SetMarkerMinWidth(OverPassTimeline.ZoomLevel);
            }
            else
            {
                handler.SetMarkerRealWidth();
            }
        }
    }
    public enum TimelinePositionType
    {
        Before,
        On,
        After
    }
    
    
    
    /// <summary>
       /// Advances through the overpasses of the given ground stations for the satellite, starting at the given time
       /// </summary>
       public OverpassMark GetNextAvailableOverpass(DateTime startingTime, List<GroundStation> groundstations, Satellite satellite, SatMacro macro = null)
       {
           OverpassMark mark = null;

           // A mark whose AOS is earlier than startingTime restarts the search one second after
           // that AOS. This repeats until a mark starts at or after startingTime, or none is left.
           mark = GetNextOverpassMarksByTime(startingTime, groundstations, satellite); //only get passes with AOS after or on our current time stamp

           while (mark != null && mark.AOS < startingTime)
           {
               mark = GetNextOverpassMarksByTime(mark.AOS.AddSeconds(1), groundstations, satellite);
           }
       
           return mark;
       }
       
    /// <summary>
    /// Returns the mark with the earliest AOS that the given stations' rows find for the satellite.
    /// On a tie, the first station in the list wins.
    /// </summary>
    public OverpassMark GetNextOverpassMarksByTime(DateTime searchTime, List<GroundStation> groundStations, Satellite satellite)
    {
        OverpassMark passFound = null;


        foreach (GroundStation groundstation in groundStations)
        {
            if (groundstation == null)
            {
                continue;
            }

            OverpassMark overpassMark = groundstation.OverPassBar
                .GetComponent<OverpassTextureGroup>()
                .GetNextOverpassMarksByTime(searchTime, satellite);

            if (overpassMark == null)
            {
                continue; //no overpasses left to retrieve on this ground station past the time stamp
            }

            if(passFound == null)
            {
                passFound= overpassMark; //first pass we find past the time, so no pass to compare it to
            }
            else if(overpassMark.AOS < passFound.AOS)
            {
                passFound = overpassMark; 
            }
        }

        return passFound;
    }

    private void OnDestroy()
    {
        // Both worker threads are asked to stop, and the resolution listener from Start is
        // removed.
        if (workerThreadOverpassCaching != null) workerThreadOverpassCaching.RequestTermination();
        if (workerThreadOverpassCalculation != null) workerThreadOverpassCalculation.RequestTermination();
        SettingsWindow.Instance.OnResolutionChanged -= ScaleOverpassMarkUI;
    }

    /// <summary>
    /// Scratch coordinates shared by every AddOverpassPos call in
    /// StoreGroundStationAndSatelliteData.
    /// </summary>
    private static EciTime tempCoords = new EciTime();
}
