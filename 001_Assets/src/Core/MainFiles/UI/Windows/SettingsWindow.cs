/*
 * Holds one settings window that survives scene loads. It wires tab switching, binds the
 * general-tab controls to EVRAFENSettings and drives the video settings: resolution, window mode,
 * single or dual monitor layout, and vsync. Opening the window snapshots both EVRAFENSettings and
 * the current screen state. Every control change saves at once and enables the revert button,
 * which restores that snapshot and refreshes the controls. Start must build both tabs before
 * ApplySavedSettings, because RefreshVideoTabUI reads availableResolutions, which
 * InitializeVideoTab fills.
 */
using System.Collections;
using System.Collections.Generic;
using EVRAFEN;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SettingsWindow : MonoBehaviour
{
    /// <summary>
    /// Values are cast to and from child indices of the two holders, so the declaration order must
    /// match the order of the tab buttons and tab objects in the hierarchy.
    /// </summary>
    private enum Tab
    {
        General,
        Video
    }

    /// <summary>
    /// Set by the first instance to run Awake; later copies destroy themselves.
    /// </summary>
    public static SettingsWindow Instance { get; private set; }

    #region Serialized Fields

    [Header("Window")] [SerializeField] private GameObject window;
    [SerializeField] private Button xButton;
    [SerializeField] private Button revertChangesButton;

    /// <summary>
    /// The selected tab's button is also made non-interactable in ToggleTab, so its disabledColor
    /// of white is what actually shows.
    /// </summary>
    private ColorBlock tabButtonSelected = new()
    {
        colorMultiplier = 1,
        normalColor = Color.white,
        highlightedColor = new Color(0.9f, 0.9f, 0.9f),
        pressedColor = new Color(0.4f, 0.4f, 0.4f),
        selectedColor = new Color(0.96f, 0.96f, 0.96f),
        disabledColor = Color.white
    };

    /// <summary>
    /// Unselected tabs stay interactable and show the grey normalColor of 0.8, so the active tab
    /// stands out as white.
    /// </summary>
    private ColorBlock tabButtonUnselected = new()
    {
        colorMultiplier = 1,
        normalColor = new Color(0.8f, 0.8f, 0.8f),
        highlightedColor = new Color(0.9f, 0.9f, 0.9f),
        pressedColor = new Color(0.4f, 0.4f, 0.4f),
        selectedColor = new Color(0.96f, 0.96f, 0.96f),
        disabledColor = Color.white
    };

    [SerializeField] private Transform tabButtonHolder;
    [SerializeField] private Transform tabObjectHolder;
    /// <summary>
    /// Defaults to General, the first enum value, so Start shows the first tab.
    /// </summary>
    private Tab currentTab;
    private List<Button> tabButtons;
    private List<GameObject> tabObjects;

    [Header("General Tab")]
    [SerializeField] private Toggle showAxis;

    [SerializeField] private Toggle showEquatorialPlane;
    [SerializeField] private Toggle markersVisibleBehindPlanet;
    [SerializeField] private Toggle showEarthCloudCover;
    [SerializeField] public Toggle isolateSelectedPlanet;
    [SerializeField] public Toggle alwaysUpdateTLEOnSatelliteLoad;

    [SerializeField] private TMP_Dropdown toastNotificationLocationDropdown;

    /// <summary>
    /// Every ToastNotification.Locations value needs an entry here, or the lookup that builds the
    /// dropdown options throws.
    /// </summary>
    private readonly Dictionary<ToastNotification.Locations, string> toastNotificationLocationOptions = new Dictionary<ToastNotification.Locations, string>()
    {
        { ToastNotification.Locations.TopLeft, "Top Left" },
        { ToastNotification.Locations.TopMiddle, "Top Middle" },
        { ToastNotification.Locations.TopRight, "Top Right" },
        { ToastNotification.Locations.BottomLeft, "Bottom Left" },
        { ToastNotification.Locations.BottomMiddle, "Bottom Middle" },
        { ToastNotification.Locations.BottomRight, "Bottom Right" }
    };

    [SerializeField] private Button toastNotificationTest;

    [SerializeField] private Toggle verboseDebuggingOfMacroUpdates;
    [SerializeField] private GameObject loggingSettings;

    [Header("Video Tab")]
    [SerializeField] private TMP_Dropdown resolutionDropdown;

    [SerializeField] private TMP_Dropdown windowModeDropdown;
    [SerializeField] private TMP_Dropdown displayModeDropdown;

    /// <summary>
    /// Index order is relied on by RefreshVideoTabUI and ApplySingleMonitorSettings: 0 is exclusive
    /// fullscreen, 1 is borderless fullscreen window, 2 is windowed.
    /// </summary>
    private readonly List<string> WindowModeList = new()
    {
        "Fullscreen",
        "Borderless Window",
        "Window"
    };

    /// <summary>
    /// Index 0 uses the resolution and window-mode dropdowns. Any higher index locks them and
    /// forces a windowed size: 1 gives 3840x1080 and 2 gives 5120x1440.
    /// </summary>
    private readonly List<string> DisplayModeList = new()
    {
        "Single Monitor",
        "Dual Monitor",
        "Dual Monitor - 2k"
    };

    [SerializeField] private Toggle vSyncToggle;

    [SerializeField] private TextMeshProUGUI resolutionTitle;
    [SerializeField] private TextMeshProUGUI windowModeTitle;

    #endregion

    #region Private Fields

    /// <summary>
    /// These widths let RefreshVideoTabUI infer the display-mode index from the current resolution
    /// alone.
    /// </summary>
    private const int singleMonitorWidth = 1920;
    private const int dualMonitorWidth = 3840;
    private const int dualMonitor2KWidth = 5120;
    /// <summary>
    /// Gates the test-toast button and the scene updates made when settings are reverted.
    /// </summary>
    private const string evrafenSceneName = "EvrafenScene";

    // These fields are used throughout the menu to track what resolution (etc)
    // the user has currently selected and what we have set within Unity.
    private Resolution[] availableResolutions;
    private Display[] availableMonitors;
    private Resolution selectedResolution;
    private FullScreenMode selectedFullScreenMode;

    // These fields are used when undoing any changes that the user has made
    private Resolution cachedResolution;
    /// <summary>
    /// Written when the window opens and read back by RevertSettingsChanges.
    /// </summary>
    private FullScreenMode cachedFullScreenMode;
    private int cachedVSyncCount;

    /// <summary>
    /// Only one wait runs at a time; each new apply stops the previous one.
    /// </summary>
    private Coroutine awaitResolutionChange;
    
    /// <summary>
    /// Raised once the screen reports the requested size within 30 frames. It is not raised if the
    /// size never matches.
    /// </summary>
    public System.Action OnResolutionChanged;

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Singleton setup: the first instance survives scene loads, and any copy in a later-loaded
    /// scene destroys itself.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        tabButtons = new List<Button>();

        for (int i = 0; i < tabButtonHolder.childCount; i++)
        {
            Button button = tabButtonHolder.GetChild(i).GetComponent<Button>();

            if (button != null)
            {
                // Copying i into a per-iteration local gives each lambda its own tab. Capturing
                // the shared loop variable would bind every button to the final value.
                Tab tab = (Tab)i;
                button.onClick.AddListener(() => SwitchToTab(tab));
                tabButtons.Add(button);
            }
        }

        tabObjects = new List<GameObject>();

        for (int i = 0; i < tabObjectHolder.childCount; i++)
        {
            tabObjects.Add(tabObjectHolder.GetChild(i).gameObject);
        }

        // Each tab is shown or hidden once, so only currentTab's object starts active.
        int tabCount = System.Enum.GetNames(typeof(Tab)).Length;

        for (int i = 0; i < tabCount; i++)
        {
            ToggleTab((Tab)i, i == (int)currentTab);
        }

        xButton.onClick.AddListener(() => Singletons.Instance.ControlPanel.ToggleMenu(ControlPanel.Menu.Settings, false));
        // Revert disables itself and restores the cached values. It then repopulates the controls
        // and, with true, pushes the values into the scene.
        revertChangesButton.onClick.AddListener(() =>
        {
            revertChangesButton.interactable = false;
            RevertSettingsChanges();
            ApplySavedSettings(true);
        });

        if (Singletons.Instance != null)
        {
            Singletons.Instance.ControlPanel.OnSettingsMenuToggled += ToggleWindow;
        }

        // Video init must run first because it fills availableResolutions. false leaves scene
        // objects untouched at startup.
        InitializeGeneralTab();
        InitializeVideoTab();
        ApplySavedSettings(false);
    }

    private void OnEnable()
    {
        // Subscribing only while enabled keeps a disabled window from reacting to scene loads.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        // The button's state is recomputed from each newly loaded scene, so loading any scene
        // other than EvrafenScene turns the test button off.
        toastNotificationTest.interactable = scene == SceneManager.GetSceneByName(evrafenSceneName);
    }

    #endregion

    #region Window State

    /// <summary>
    /// Opening recenters the window, clears revert and takes fresh snapshots, so revert returns to
    /// the state at the moment of opening. Closing only hides the window.
    /// </summary>
    private void ToggleWindow(bool isOpen)
    {
        window.SetActive(isOpen);

        if (isOpen)
        {
            RestoreWindowPosition();
            revertChangesButton.interactable = false;
            EVRAFENSettings.CacheSettings();
            CacheVideoSettings();
        }
    }

    public void ToggleWindow()
    {
        // Public entry point that flips the current visibility.
        ToggleWindow(!window.activeSelf);
    }

    private void RestoreWindowPosition()
    {
        window.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }
    
    // Restores the settings that were cached when the window was opened.
    private void RevertSettingsChanges()
    {
        EVRAFENSettings.LoadFromCache();
        // Saving after loading the cache keeps the persisted settings in line with the restored
        // values.
        EVRAFENSettings.Save();

        // The window is recentered only when the size actually changes, since a new size can leave
        // it off screen.
        if (selectedResolution.width != cachedResolution.width || selectedResolution.height != cachedResolution.height)
        {
            RestoreWindowPosition();
        }
        
        selectedResolution = cachedResolution;
        selectedFullScreenMode = cachedFullScreenMode;
        
        Screen.SetResolution(selectedResolution.width, selectedResolution.height, selectedFullScreenMode);
        QualitySettings.vSyncCount = cachedVSyncCount;
    }

    #endregion

    #region General Tab
    /// <summary>
    /// Each listener stores the value, applies it to the live scene object when one exists, and
    /// then saves. The null-conditional calls let these run outside the main scene.
    /// </summary>
    private void InitializeGeneralTab()
    {   
        showAxis.onValueChanged.AddListener(delegate (bool value)
        {
            EVRAFENSettings.ShowAxis = value;
            MainCanvas.Instance?.AxisObject.SetActive(EVRAFENSettings.ShowAxis);
            HandleSettingChange();
        });
        
        showEquatorialPlane.onValueChanged.AddListener(delegate (bool value)
        {
            EVRAFENSettings.ShowEquatorialPlane = value;
            MainCanvas.Instance?.EquatorialPlane.SetActive(EVRAFENSettings.ShowEquatorialPlane);
            HandleSettingChange();
        });
        
        markersVisibleBehindPlanet.onValueChanged.AddListener(delegate (bool value)
        {
            EVRAFENSettings.MarkersVisibleBehindPlanets = value;
            HandleSettingChange();
        });
        
        showEarthCloudCover.onValueChanged.AddListener(delegate (bool value)
        {
            EVRAFENSettings.ShowEarthCloudCover = value;        
            PlanetManager.Instance?.ToggleEarthCloudCover(EVRAFENSettings.ShowEarthCloudCover);
            HandleSettingChange();
        });
        
        isolateSelectedPlanet.onValueChanged.AddListener(delegate(bool value)
        {
            EVRAFENSettings.IsolateSelectedPlanet = value;
            PlanetManager.Instance?.ToggleIsolatedView(EVRAFENSettings.IsolateSelectedPlanet);
            HandleSettingChange();
        });
        
        alwaysUpdateTLEOnSatelliteLoad.onValueChanged.AddListener(delegate(bool value)
        {
            EVRAFENSettings.AlwaysUpdateTLEOnSatelliteLoad = value;
            HandleSettingChange();
        });

        var toastNotificationDropdownOptions = new List<string>();
        // Options are added in enum order, so dropdown index i maps to the i-th enum value. The
        // cast in the listener assumes those values run from 0 upward in the same order.
        foreach (ToastNotification.Locations location in System.Enum.GetValues(typeof(ToastNotification.Locations)))
        {
            toastNotificationDropdownOptions.Add(toastNotificationLocationOptions[location]);
        }
        toastNotificationLocationDropdown.AddOptions(toastNotificationDropdownOptions);
        toastNotificationLocationDropdown.onValueChanged.AddListener(delegate(int selected)
        {
            EVRAFENSettings.ToastNotificationLocation = (ToastNotification.Locations)selected;
            NotificationWindow.Instance?.SetToastLocation(EVRAFENSettings.ToastNotificationLocation);
            HandleSettingChange();
        });

        // No null check here, because the button is only interactable in EvrafenScene, per
        // OnSceneLoaded.
        toastNotificationTest.onClick.AddListener(() => NotificationWindow.Instance.DisplayExampleToastNotification(false));
        
        // The logging section starts hidden. The verbose toggle is still synced from settings in
        // ApplySavedSettings.
        loggingSettings.SetActive(false);
    }
    #endregion

    #region Video Tab

    private void InitializeVideoTab()
    {
        // Seeding from the live screen size lets RefreshVideoTabUI find a matching dropdown entry
        // before anything has been applied.
        selectedResolution.width = Screen.width;
        selectedResolution.height = Screen.height;
        selectedResolution.refreshRate = Screen.currentResolution.refreshRate;
        selectedFullScreenMode = Screen.fullScreenMode;
        
        List<string> resolutionDropdownOptions = new();   
        
        availableResolutions = Screen.resolutions;
        availableMonitors = Display.displays;

        resolutionDropdown.ClearOptions();
        windowModeDropdown.ClearOptions();
        displayModeDropdown.ClearOptions();

        for (int i = 0; i < availableResolutions.Length; i++)
        {
            // Produces labels like "1920 x 1080 @ 60Hz". Dropdown index equals array index, which
            // ApplySingleMonitorSettings relies on.
            resolutionDropdownOptions.Add($"{availableResolutions[i].width} x {availableResolutions[i].height} @ {availableResolutions[i].refreshRate}Hz");
        }
        
        displayModeDropdown.AddOptions(DisplayModeList);
        resolutionDropdown.AddOptions(resolutionDropdownOptions);
        windowModeDropdown.AddOptions(WindowModeList);

        resolutionDropdown.onValueChanged.AddListener(delegate { HandleSettingChange(); ApplyVideoSettings(); });
        windowModeDropdown.onValueChanged.AddListener(delegate { HandleSettingChange(); ApplyVideoSettings(); });
        // A display-mode change also refreshes the lock state, since the enabled controls and the
        // caption depend on the new value.
        displayModeDropdown.onValueChanged.AddListener(delegate
        {
            RestoreWindowPosition();
            HandleSettingChange();
            ApplyVideoSettings();
            RefreshDisplayModeUI();
        });

        vSyncToggle.onValueChanged.AddListener(delegate { HandleSettingChange(); ApplyVideoSettings(); });
    }
    
    private void RefreshVideoTabUI()
    {
        int windowModeIndex;

        // Search through the available resolutions to see what we have selected.
        // Ideally we could do this differently, but the resolution isn't necessarily
        // saved within the EVRAFENSettings so we have to do it this way.
        for (int i = 0; i < availableResolutions.Length; i++)
        {
            if (availableResolutions[i].width == selectedResolution.width && availableResolutions[i].height == selectedResolution.height)
            {
                resolutionDropdown.SetValueWithoutNotify(i);
            }
        }

        // Modes outside these three, such as MaximizedWindow, fall back to index 0.
        switch (selectedFullScreenMode)
        {
            case FullScreenMode.ExclusiveFullScreen:
                windowModeIndex = 0;
                break;
            case FullScreenMode.FullScreenWindow:
                windowModeIndex = 1;
                break;
            case FullScreenMode.Windowed:
                windowModeIndex = 2;
                break;
            default:
                windowModeIndex = 0;
                break;
        }

        windowModeDropdown.SetValueWithoutNotify(windowModeIndex);

        // Cases are tested in order. A width of 1920 or less, or any size the monitor lists,
        // counts as single. Otherwise 3840 gives 1, 5120 gives 2, and any other width gives 1,
        // shown as custom. For example, 3840x1080 counts as single if the monitor lists it.
        switch (selectedResolution.width)
        {
            case <= singleMonitorWidth:
            case int when System.Array.Exists(availableResolutions, resolution => resolution.width == selectedResolution.width && resolution.height == selectedResolution.height):
                displayModeDropdown.SetValueWithoutNotify(0);
                break;
            case <= dualMonitor2KWidth when selectedResolution.width == dualMonitorWidth:
                displayModeDropdown.SetValueWithoutNotify(1);
                break;
            case <= dualMonitor2KWidth when selectedResolution.width == dualMonitor2KWidth:
                displayModeDropdown.SetValueWithoutNotify(2);
                break;
            default:
                displayModeDropdown.SetValueWithoutNotify(1);
                break;
        }

        // Runs after the display-mode value is set, because the lock state and caption read it.
        RefreshDisplayModeUI();
        vSyncToggle.SetIsOnWithoutNotify(QualitySettings.vSyncCount > 0);
    }
    
    private void RefreshDisplayModeUI()
    {
        // For a dual value with a non-standard width, such as value 1 at 4480 wide, the caption
        // becomes "Dual Monitor - Custom".
        displayModeDropdown.captionText.text = DisplayModeList[displayModeDropdown.value];

        if (displayModeDropdown.value > 0)
        {
            if (selectedResolution.width != dualMonitorWidth && selectedResolution.width != dualMonitor2KWidth)
            {
                displayModeDropdown.captionText.text = "Dual Monitor - Custom";
            }
            
            // In dual modes the size and window mode come from ApplyDualMonitorSettings, so these
            // controls are locked and greyed out.
            resolutionDropdown.interactable = false;
            windowModeDropdown.interactable = false;
            resolutionDropdown.image.fillCenter = true;
            windowModeDropdown.image.fillCenter = true;
            resolutionTitle.color = Color.gray;
            windowModeTitle.color = Color.gray;
        }
        else
        {
            resolutionDropdown.interactable = true;
            windowModeDropdown.interactable = true;
            resolutionDropdown.image.fillCenter = false;
            windowModeDropdown.image.fillCenter = false;
            resolutionTitle.color = Color.white;
            windowModeTitle.color = Color.white;
        }
    }
    
    private void CacheVideoSettings()
    {
        // Snapshot taken on every opening; RevertSettingsChanges applies these exact values.
        cachedResolution = Screen.currentResolution;
        cachedFullScreenMode = Screen.fullScreenMode;
        cachedVSyncCount = QualitySettings.vSyncCount;
    }
    
    private void ApplyVideoSettings()
    {
        // 1 syncs to every vertical blank; 0 turns vsync off.
        QualitySettings.vSyncCount = vSyncToggle.isOn ? 1 : 0;

        if (displayModeDropdown.value > 0)
        {
            ApplyDualMonitorSettings();
        }
        else
        {
            ApplySingleMonitorSettings();
        }

        // Applies the combined result of either branch. The previous wait is stopped so only the
        // latest request raises the event.
        Screen.SetResolution(selectedResolution.width, selectedResolution.height, selectedFullScreenMode);

        if (awaitResolutionChange != null)
        {
            StopCoroutine(awaitResolutionChange);
        }

        awaitResolutionChange = StartCoroutine(AwaitResolutionChange(selectedResolution));
    }
    
    /// <summary>
    /// Checks before the first yield, so a request for the current size fires the event
    /// immediately. Otherwise it polls for up to 30 frames and ends silently on timeout.
    /// </summary>
    private IEnumerator AwaitResolutionChange(Resolution targetResolution)
    {
        int numFramesSinceChangeRequested = 0;
    
        while (numFramesSinceChangeRequested < 30)
        {
            if (Screen.width == targetResolution.width && Screen.height == targetResolution.height)
            {
                OnResolutionChanged?.Invoke();
                break;
            }
    
            yield return null;
            numFramesSinceChangeRequested++;
        }
    }

    private void ApplySingleMonitorSettings()
    {
        // The whole entry is taken, including its refresh rate, because dropdown indices match
        // availableResolutions.
        selectedResolution = availableResolutions[resolutionDropdown.value];

        switch (windowModeDropdown.value)
        {
            case 0:
                selectedFullScreenMode = FullScreenMode.ExclusiveFullScreen;
                break;
            case 1:
                selectedFullScreenMode = FullScreenMode.FullScreenWindow;
                break;
            case 2:
                selectedFullScreenMode = FullScreenMode.Windowed;
                break;
            default:
                selectedFullScreenMode = FullScreenMode.ExclusiveFullScreen;
                break;
        }
    }

    /// <summary>
    /// Dual layouts are always windowed at a fixed size. Only width and height change, so the
    /// refresh rate from the previous selection carries over.
    /// </summary>
    private void ApplyDualMonitorSettings()
    {
        selectedFullScreenMode = FullScreenMode.Windowed;

        if (displayModeDropdown.value == 1)
        {
            selectedResolution.width = dualMonitorWidth;
            selectedResolution.height = 1080;
        }

        if (displayModeDropdown.value == 2)
        {
            selectedResolution.width = dualMonitor2KWidth;
            selectedResolution.height = 1440;
        }
    }

    #endregion
    
    #region Save

    private void HandleSettingChange()
    {
        // Every change is saved immediately; the cache taken on opening is what allows undoing.
        revertChangesButton.interactable = true;
        EVRAFENSettings.Save();
    }

    /// <summary>
    /// The WithoutNotify setters keep listeners from firing, so syncing the controls does not save
    /// or re-enable revert.
    /// </summary>
    private void ApplySavedSettings(bool shouldUpdateScene)
    {
        showAxis.SetIsOnWithoutNotify(EVRAFENSettings.ShowAxis);
        showEquatorialPlane.SetIsOnWithoutNotify(EVRAFENSettings.ShowEquatorialPlane);
        markersVisibleBehindPlanet.SetIsOnWithoutNotify(EVRAFENSettings.MarkersVisibleBehindPlanets);
        showEarthCloudCover.SetIsOnWithoutNotify(EVRAFENSettings.ShowEarthCloudCover);
        isolateSelectedPlanet.SetIsOnWithoutNotify(EVRAFENSettings.IsolateSelectedPlanet);
        alwaysUpdateTLEOnSatelliteLoad.SetIsOnWithoutNotify(EVRAFENSettings.AlwaysUpdateTLEOnSatelliteLoad);
        // This cast uses the same index-equals-enum-value mapping as the dropdown listener.
        // RefreshShownValue updates the visible caption.
        toastNotificationLocationDropdown.SetValueWithoutNotify((int)EVRAFENSettings.ToastNotificationLocation);
        toastNotificationLocationDropdown.RefreshShownValue();
        verboseDebuggingOfMacroUpdates.SetIsOnWithoutNotify(EVRAFENSettings.VerboseDebuggingOfMacroUpdates);
        
        RefreshVideoTabUI();
        
        // The scene is updated only on revert and only in EvrafenScene. These calls have no null
        // checks, so they rely on those singletons existing there.
        if (shouldUpdateScene && SceneManager.GetActiveScene() == SceneManager.GetSceneByName(evrafenSceneName))
        {
            MainCanvas.Instance.AxisObject.SetActive(EVRAFENSettings.ShowAxis);
            MainCanvas.Instance.EquatorialPlane.SetActive(EVRAFENSettings.ShowEquatorialPlane);
            PlanetManager.Instance.ToggleEarthCloudCover(EVRAFENSettings.ShowEarthCloudCover);
            PlanetManager.Instance.ToggleIsolatedView(EVRAFENSettings.IsolateSelectedPlanet);
            NotificationWindow.Instance.SetToastLocation(EVRAFENSettings.ToastNotificationLocation);
        }
    }
    #endregion

    #region Tabs

    /// <summary>
    /// The old tab is cleared before the new one is set, so choosing the current tab leaves it
    /// selected.
    /// </summary>
    private void SwitchToTab(Tab tab)
    {
        ToggleTab(currentTab, false);
        currentTab = tab;
        ToggleTab(currentTab, true);
    }

    private void ToggleTab(Tab tab, bool isSelected)
    {
        int index = (int)tab;

        // The active tab's button is disabled so it cannot be clicked again, which shows its
        // disabledColor.
        tabButtons[index].interactable = !isSelected;
        tabButtons[index].colors = isSelected ? tabButtonSelected : tabButtonUnselected;
        tabObjects[index].SetActive(isSelected);
    }

    #endregion
}
