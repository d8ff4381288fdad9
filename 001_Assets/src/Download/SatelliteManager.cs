/*
 * Creates, tracks, propagates and deletes the scene's Satellite objects as a singleton that
 * persists across scene loads. Load checks a record's TLE. If the TLE is invalid and the NORAD ID
 * parses, Load fetches a replacement through Api. It then creates the satellite at once, offers it
 * behind a clickable notification, or reports failure. CreateSatellite rejects duplicates,
 * instantiates the template and sets up its sensors, model, orbit display and WGS-72 orbit. It
 * also starts a background check for a newer TLE. Each frame Update propagates satellites on the
 * selected planet, or all of them in measure mode. Deletion stops any coroutines recorded under a
 * satellite's IDs and raises the delete events.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Text.RegularExpressions;
using SceneManagement;
using System.Linq;
using Random = UnityEngine.Random;

/// <summary>
/// Manages the creation and destruction of Satellite Objects
/// </summary>
public class SatelliteManager : MonoBehaviour
{
    /// <summary>
    /// Used to ask whether a NORAD ID belongs to the current scene file and to resave that file
    /// after a TLE update.
    /// </summary>
    [SerializeField] private SaveScene saveScene;
    [NonSerialized] public ApiSatelliteACE ApiACE;
    [NonSerialized] public EVRAFEN.Singletons Singletons;

    /// <summary>
    /// Awake adds an ApiSatellite component only when no value is already set.
    /// </summary>
    public virtual ApiSatellite Api { get; set; }
    [SerializeField] private Transform Planets;
    /// <summary>
    /// Loads asset bundles for satellites whose model index is -1.
    /// </summary>
    private LoadModelFromDisk loadModelFromDisk;
    [SerializeField]
    private UnityEngine.GameObject template;
    /// <summary>
    /// Indexed by SatData.model; entry 0 is the fallback whenever a requested model cannot be used.
    /// </summary>
    public UnityEngine.GameObject[] SatelliteModels;
    private List<SatMacroResult> macrosMissingGroundStations;
    private const int PlanetCount = 10;
    private const bool simulateMacroUpdatesFromAPI = false;
    /// <summary>
    /// Starts at 0, so a first SetPlanetIndex(0) returns early without toggling any satellite.
    /// </summary>
    private int CurrentPlanet;
    /// <summary>
    /// Creation order is kept; Update, serialization and all the bulk setters walk this list.
    /// </summary>
    public List<Satellite> Satellites = new List<Satellite>();
    private readonly Dictionary<string, Action> satelliteAlertSubscriptions = new Dictionary<string, Action>();
    /// <summary>
    /// Keyed by PrivedexID or NoradID; DeleteSatellite stops every non-null coroutine listed under
    /// either key.
    /// </summary>
    private Dictionary<string, List<Coroutine>> satelliteCoroutines = new Dictionary<string, List<Coroutine>>();
    /// <summary>
    /// Creation events always pass true.
    /// </summary>
    public static event Action<bool> BeforeSatelliteCreated;
    public static event Action<Satellite, bool> AfterSatelliteCreated;
    public static event Action<Satellite, bool> BeforeSatelliteDeleted;
    /// <summary>
    /// Delete events pass shouldRefresh, which DeleteAllSatellites sets only for its last removal.
    /// </summary>
    public static event Action<bool> AfterSatelliteDeleted;
    private JulianDate m_JulianDate;

    private DayNightMiniMap MiniMap;

    #region Variables

    private Zeptomoby.OrbitTools.Wgs84 Model84 = new Zeptomoby.OrbitTools.Wgs84();
    /// <summary>
    /// Every satellite orbit is built with these WGS-72 constants.
    /// </summary>
    private Zeptomoby.OrbitTools.Wgs72 Model72 = new Zeptomoby.OrbitTools.Wgs72();
    /// <summary>
    /// One Gradient instance, built in Awake and assigned to every satellite.
    /// </summary>
    private readonly Gradient OrbitGradient = new Gradient();

    public static event Action<SatMacro> OnMacroUpdated;

    // Connects to instance of other classes
    private static SatelliteManager _instance;

    public static SatelliteManager Instance { get { return _instance; } }

    //Key value defined in Gradient
    private readonly GradientColorKey[] ColorKey = new GradientColorKey[2];
    private readonly GradientAlphaKey[] AlphaKey = new GradientAlphaKey[3];

    #endregion

    /// <summary>
    /// Singleton pattern and state and device checks
    /// </summary>
    private void Awake()
    {

        // The first instance claims the singleton; any later copy destroys its own GameObject.
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }

        if (Singletons == null)
        {
            Singletons = EVRAFEN.Singletons.Instance;
        }
        loadModelFromDisk = new LoadModelFromDisk();

        // MainCanvas and its MiniMap must exist before this Awake, because the orbit-count
        // listener below and CreateSatellite both read them.
        MiniMap = MainCanvas.Instance.MiniMap;

        if (Api == null)
        {
            Api = gameObject.AddComponent<ApiSatellite>();
        }

        // Added on every Awake, whatever ApiACE held before.
        ApiACE = gameObject.AddComponent<ApiSatelliteACE>();

        m_JulianDate = JulianDate.Instance;

        // Used to change the color of the trace given at certain times throughout the orbit
        ColorKey[0].color = Color.green;
        // The colour stays green along the whole trace while alpha fades. Alpha is 1 at the start,
        // 0.3 at 20% and 0.1 at the end. Blending linearly, the point at 10% gets alpha 0.65.
        ColorKey[0].time = 0.0f;
        ColorKey[1].color = Color.green;
        ColorKey[1].time = 1.0f;
        AlphaKey[0].alpha = 1.0f;
        AlphaKey[0].time = 0.0f;
        AlphaKey[1].alpha = 0.3f;
        AlphaKey[1].time = 0.2f;
        AlphaKey[2].alpha = 0.1f;
        AlphaKey[2].time = 1.0f;
        OrbitGradient.SetKeys(ColorKey, AlphaKey); //For PerigeeAlertTraceLine

        // Each validated change to the mini map's orbit count is pushed to every satellite.
        MiniMap.OrbitCount.onValidation.AddListener(SetOrbitCountDisplayedForSatellites);
    }

    /// <summary>
    /// Returns "Spacecraft-" plus one more than the largest number after the last '-' in any
    /// matching name. For names "Spacecraft-3", "Spacecraft-7" and "Foo" it gives "Spacecraft-8";
    /// with no satellites it gives "Spacecraft-1". Gaps are not reused.
    /// </summary>
    private string GetNextID()
    {
        var max = 1;
        for (int i = 0; i < Satellites.Count; i++)
        {
            // The pattern is unanchored, so a name like "My Spacecraft-5" also counts. A bare
            // "Spacecraft-" matches but then fails to parse and is skipped.
            var match = Regex.Match(Satellites[i].name, @"Spacecraft-[0-9]*");
            if (match.Success)
            {
                if (int.TryParse(Satellites[i].name.Substring(Satellites[i].name.LastIndexOf("-", StringComparison.Ordinal) + 1), out var validSpacecraft)
                    && validSpacecraft >= max)
                {
                    max = validSpacecraft + 1;
                }
            }
        }
        return "Spacecraft-" + max;
    }

    /// <summary>
    /// A valid TLE, possibly rewritten in place by IsValidTLE, goes straight to CreateSatellite.
    /// Otherwise creation depends on an asynchronous fetch, so Load returns before any satellite
    /// exists, and no satellite is created on any failure path.
    /// </summary>
    public void Load(SatData data, bool updateMacros = true, bool updateOverpasses = true, List<Astro.DataTypes.Ephemeris> ephemerides = null)
    {
        var line1 = data.line1;
        var line2 = data.line2;
        if (EVRAFEN.Utilities.TLEExtensions.IsValidTLE(ref line1, ref line2, out _))
        {
            data.line1 = line1;
            data.line2 = line2;
            CreateSatellite(data, updateMacros, updateOverpasses, ephemerides);
        }
        else
        {
            var notificationMessage = "";
            // Without a parseable NORAD ID there is nothing to fetch, so the popup at the end is
            // shown instead.
            if (int.TryParse(data.noradID, out var noradID))
            {
                var nameAndNoradID = $"\"{data.name}\" ({noradID})";
                StartCoroutine(Api.FetchTle(noradID,
                    www =>
                    {
                        SatTleResult satTleResult;
                        try
                        {
                            // A body that cannot be deserialised ends with a critical
                            // notification, and the exception goes to the log.
                            satTleResult = JsonConvert.DeserializeObject<SatTleResult>(www.downloadHandler.text);
                        }
                        catch (Exception e)
                        {
                            notificationMessage = $"TLE is invalid for {nameAndNoradID}\n" +
                                          "Data was unable to be retrieved online. See log for more details\n" +
                                          "Satellite cannot be added to scene";
                            CreateAlertNotification($"Invalid TLE for {nameAndNoradID}", NotificationItem.NotificationSeverity.Critical, notificationMessage);
                            Debug.Log(e);
                            return;
                        }
                        
                        if (satTleResult == null)
                        {
                            notificationMessage = $"TLE and Norad ID ({data.noradID}) are invalid " +
                                          $"in scene file for: {data.name}\n" +
                                          "Data was unable to be retrieved online.\n" +
                                          "Satellite cannot be added to scene";
                            CreateAlertNotification("Invalid Satellite", NotificationItem.NotificationSeverity.Critical, notificationMessage);
                            return;
                        }
                        line1 = satTleResult.tle_line_1;
                        line2 = satTleResult.tle_line_2;
                        var validTle = EVRAFEN.Utilities.TLEExtensions.IsValidTLE(ref line1, ref line2, out _);
                        // Whether the satellite is in the scene file changes only the message
                        // wording here. Saving itself is decided again inside
                        // CreateSatelliteAndAttemptToSaveScene.
                        var isSatInScene = saveScene.IsSatelliteInCurrentScene(noradID);
                        var severity = NotificationItem.NotificationSeverity.Caution;
                        var title = "Newer TLE Available";
                        notificationMessage = $"TLE is {(validTle ? "outdated" : "invalid")} for {nameAndNoradID}\n";
                        if (isSatInScene)
                        {
                            notificationMessage += EVRAFENSettings.AlwaysUpdateTLEOnSatelliteLoad ? "TLE has been updated and saved to your scene file." : "Click to update the TLE and save to your scene file.";
                        }
                        else
                        {
                            notificationMessage += EVRAFENSettings.AlwaysUpdateTLEOnSatelliteLoad ? "TLE has been updated." : "Click to update the TLE.";
                        }
                        // When the fetched TLE is valid and AlwaysUpdateTLEOnSatelliteLoad is set,
                        // the satellite is created immediately. Otherwise it is created only when
                        // the user clicks the notification.
                        if (validTle)
                        {
                            severity = NotificationItem.NotificationSeverity.Info;
                            if (EVRAFENSettings.AlwaysUpdateTLEOnSatelliteLoad)
                            {
                                CreateSatelliteAndAttemptToSaveScene(noradID, data, satTleResult, updateMacros, updateOverpasses, ephemerides);
                                CreateAlertNotification(title, severity, notificationMessage);
                                return;
                            }
                            CreateAlertNotification(title, severity, notificationMessage,
                                () => { CreateSatelliteAndAttemptToSaveScene(noradID, data, satTleResult, updateMacros, updateOverpasses, ephemerides); });
                            return;
                        }
                        // Both the stored and the fetched TLE failed validation, so a modal popup
                        // is shown instead of a notification.
                        notificationMessage = $"TLE is invalid for {nameAndNoradID}\n" +
                                      "It is also invalid using the latest data online.\n" +
                                      "Satellite can not be added to scene";
                        CreateAlertPopup(notificationMessage);
                    },
                    www =>
                    {
                        // Error callback for the request itself.
                        notificationMessage = $"TLE is invalid for {nameAndNoradID}\n" +
                                      $"See log for details\n" +
                                      $"Satellite cannot be added to scene";
                        CreateAlertNotification("Invalid Satellite", NotificationItem.NotificationSeverity.Critical, notificationMessage);
                    })
                );
                return;
            }
            notificationMessage = $"TLE and Norad ID ({data.noradID}) are invalid " +
                          $"in scene file for: {data.name}\n" +
                          "Data was unable to be retrieved online.\n" +
                          "Satellite can not be added to scene";
            CreateAlertPopup(notificationMessage);
        }
    }

    private void CreateAlertNotification(string alert, NotificationItem.NotificationSeverity alertSeverity, string message, Action onClickAction = null)
    {
        NotificationWindow.Instance.AddItem(alert, NotificationItem.NotificationType.Satellite, alertSeverity, message, false, onClickAction);
    }

    private void CreateAlertPopup(string message)
    {
        // Modal dialog with a single Accept button.
        MainCanvas.Instance.ShowConfirmationWindow(ConfirmationDialog.ConfirmationDialogType.Close, message, "Accept", ConfirmationDialog.ConfirmationWindowSizeNames.Medium);
    }

    private void CreateSatellite(SatData data, bool updateMacros = true, bool updateOverpasses = true, List<Astro.DataTypes.Ephemeris> ephemerides = null)
    {
        // Raised before the duplicate check, so listeners can get BeforeSatelliteCreated without a
        // matching AfterSatelliteCreated when creation is rejected.
        BeforeSatelliteCreated?.Invoke(true);
        //Ignore "ace" object (this is us)
        var existingID = "";
        // Satellites with PrivedexID "ace" never match. Otherwise PrivedexID is compared first,
        // then NoradID, and empty IDs never match. existingID keeps whichever ID matched, for the
        // message.
        var existingSatellite = FindSatelliteInScene(sat =>
        {
            if (sat.PrivedexID == "ace") return false;
            if (!string.IsNullOrEmpty(sat.PrivedexID) && sat.PrivedexID == data.privedexID)
            {
                existingID = data.privedexID;
                return true;
            }
            if (!string.IsNullOrEmpty(sat.NoradID) && sat.NoradID == data.noradID)
            {
                existingID = data.noradID;
                return true;
            }
            return false;
        });
        //If the object is not our ACE vehicle, skip the duplicate
        if (data.line1[2] != 'C' && existingSatellite != null)
        {
            CreateAlertNotification("Satellite Not Loaded", NotificationItem.NotificationSeverity.Caution, $"Satellite \"{data.name}\" was not loaded.\nA satellite with ID \"{existingID}\" already exists in the scene.");
            return;
        }

        //Create game object containing satellite and run normally
        var go = Instantiate(template, transform);
        var Sat = go.GetComponent<Satellite>();

        // Ephemeris satellites are skipped by GetSerializedSatellitesData and shown read-only by
        // the info window.
        if (ephemerides != null)
        {
            Sat.Ephemerides = ephemerides;
            Sat.PropagationType = Satellite.Propagation.Ephemeris;
        }

        //tle check on load
        if (int.TryParse(data.noradID, out var noradID))
        {
            var nameAndNoradID = $"\"{data.name}\" ({noradID})";
            StartCoroutine(Api.FetchTle(noradID,
                www =>
                {
                    try
                    {
                        // A null result makes the comparison below throw, which the catch reports
                        // as a deserialisation failure.
                        var satTleResult = JsonConvert.DeserializeObject<SatTleResult>(www.downloadHandler.text);
                        if (data.line1 != satTleResult.tle_line_1 || data.line2 != satTleResult.tle_line_2)
                        {
                            var isSatInScene = saveScene.IsSatelliteInCurrentScene(noradID);
                            var title = "Newer TLE Available";
                            var notificationMessage = $"TLE is outdated for {nameAndNoradID}\n";
                            if (isSatInScene)
                            {
                                notificationMessage += EVRAFENSettings.AlwaysUpdateTLEOnSatelliteLoad ? "TLE has been updated and saved to your scene file." : "Click to update the TLE and save to your scene file.";
                            }
                            else
                            {
                                notificationMessage += EVRAFENSettings.AlwaysUpdateTLEOnSatelliteLoad ? "TLE has been updated." : "Click to update the TLE.";
                            }
                            if (EVRAFENSettings.AlwaysUpdateTLEOnSatelliteLoad)
                            {
                                UpdateTLEAndAttemptToSaveScene(Sat, noradID, satTleResult);
                                CreateAlertNotification(title, NotificationItem.NotificationSeverity.Info, notificationMessage);
                            }
                            else
                            {
                                CreateAlertNotification(title, NotificationItem.NotificationSeverity.Info, notificationMessage, 
                                    () =>
                                    {
                                        UpdateTLEAndAttemptToSaveScene(Sat, noradID, satTleResult);
                                    });
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        CreateAlertNotification("Failed to deserialise TLE from API", NotificationItem.NotificationSeverity.Caution, $"Failed to deserialise API-defined TLE for satellite {nameAndNoradID}\n\n{e.Message}");
                    }
                },
                www =>
                {
                    CreateAlertNotification("Failed to update TLE", NotificationItem.NotificationSeverity.Caution, $"Failed checking for an updated TLE for {nameAndNoradID}");
                })
            );
        }
        //Set object parent 
        Sat.SolarSystem = transform.parent;

        //Set the planet that the satellite is going to be orbiting around
        Sat.PlanetTransform = Planets.GetChild(data.planet);

        //Pass in color gradient and set object variables                   
        Sat.OrbitGradient = OrbitGradient;

        // The template's first two children must be the ground and space sensor transforms, in
        // that order.
        var groundSensor = 0;
        var spaceSensor = 1;

        Sat.Sensors[Sensor.Defaults.GroundComms] = new Sensor(Sensor.Defaults.GroundComms, "GroundCommunications", data.groundFOV, 100d, go.transform.GetChild(groundSensor));
        Sat.Sensors[Sensor.Defaults.SpaceComms] = new Sensor(Sensor.Defaults.SpaceComms, "SpaceCommunications", data.spaceFOV, 100d, go.transform.GetChild(spaceSensor));
        Sat.Sensors[Sensor.Defaults.GroundComms].SetOn(data.showGroundFOV);
        Sat.Sensors[Sensor.Defaults.SpaceComms].SetOn(data.showSpaceFOV);

        // An out-of-range client model is reset to 0 with a caution notice.
        if (data.model >= SatelliteModels.Length)
        {
            string warningMessage = $"Scene file is using a non-existent client model for satellite: {Sat.Name}\nWill fall back to using default model";
            CreateAlertNotification("Non-Existent Client Model", NotificationItem.NotificationSeverity.Caution, warningMessage);
            data.model = 0;
        }

        // -1 selects a custom asset bundle named by customModelName. A missing name or a failed
        // load falls back to model 0.
        if (data.model == -1)
        {
            if (string.IsNullOrEmpty(data.customModelName))
            {
                var warningMessage = $"Scene file does not specify a custom model name (customModelName) for satellite: {data.name}\nWill fall back to using default model";
                CreateAlertNotification("No Custom Model Specified in File", NotificationItem.NotificationSeverity.Caution, warningMessage);
                Sat.SatModel = SatelliteModels[0].transform;
            }
            else
            {
                var customModelGo = loadModelFromDisk.LoadAssetBundleNow(data.customModelName);
                if (customModelGo == null)
                {
                    var warningMessage = $"Scene file is using a non-existent custom model for satellite: {data.name}\nWill fall back to using default model";
                    CreateAlertNotification("No Custom Model Exists", NotificationItem.NotificationSeverity.Caution, warningMessage);
                    Sat.SatModel = SatelliteModels[0].transform;
                }
                else
                {
                    Sat.SatModel = customModelGo.transform;
                }
            }
        }
        else
        {
        Sat.SatModel = SatelliteModels[data.model].transform;
        }

        //Set up display of orbit
        Sat.OrbitCountToView = (int)MiniMap.OrbitCount.Value;
        Sat.IsOrbitDisplayAlwaysUpdated = MiniMap.UpdateOrbitDropDown.value == 1 ? true : false;
        Sat.OrbitDisplayOffsetInTime = 1f - MiniMap.OrbitOffsetSlider.Value;

        // Trimming turns an all-space name into an empty one, which then gets a generated ID.
        data.name = data.name.TrimEnd();
        //If the name of the data is empty - indicated by length of zero
        //Set it being checking with an available name spacecraft id number.
        if (string.IsNullOrEmpty(data.name))
        {
            data.name = GetNextID();
        }
        //ACE Fix
        if (string.IsNullOrEmpty(data.privedexID) && data.model == 0)
        {
            data.privedexID = "ace";
        }

        //Initilization of the satellite object with privedexData
        Sat.Orbit = new Zeptomoby.OrbitTools.Pro.Orbit(new Zeptomoby.OrbitTools.Tle(name, data.line1, data.line2), Model72);
        // When updateOverpasses is false, the satellite is queued with OverPassController instead.
        Sat.Initialize(data, updateOverpasses);

        //Add newly created Satellite object to Satellite COntroller
        //This is so that all satellites are in an array that all other systems can use
        if (!updateOverpasses)//This is done during load to increase performance
        {
            OverPassController.Instance.QueueAddSatellite(Sat);
        }
        // Added only after initialisation, so Update starts propagating it from the next frame.
        Satellites.Add(Sat);

        //Make gameobject active 
        go.SetActive(true);

        // ACE telemetry metadata is shared when it exists; otherwise the satellite gets demo data.
        if (Sat.PrivedexID == "ace")
        {
            if (EVRAFEN.Telemetry.TelemetryDataManager.ACETelemetryMetadata == null)
            {
                Sat.UpdateDemoData();
            }
            else
            {
                Sat.TelemetryMetadata = EVRAFEN.Telemetry.TelemetryDataManager.ACETelemetryMetadata;
            }
        }
        OverPassController.Instance.RefreshSatList();
        AfterSatelliteCreated?.Invoke(Sat, true);
    }
    /// <summary>
    /// Overwrites the record's lines with the fetched TLE before creation. The scene file is
    /// resaved only if this NORAD ID is already in it.
    /// </summary>
    private void CreateSatelliteAndAttemptToSaveScene(int noradID, SatData data, SatTleResult satTleResult, bool updateMacros, bool updateOverpasses, List<Astro.DataTypes.Ephemeris> ephemerides)
    {
        data.line1 = satTleResult.tle_line_1;
        data.line2 = satTleResult.tle_line_2;
        CreateSatellite(data, updateMacros, updateOverpasses, ephemerides);
        if (saveScene.IsSatelliteInCurrentScene(noradID))
        {
            saveScene.SaveMostRecentScene();
        }
    }
    /// <summary>
    /// Updates an existing satellite in place instead of recreating it; the resave rule is the same
    /// as above.
    /// </summary>
    private void UpdateTLEAndAttemptToSaveScene(Satellite satellite, int noradID, SatTleResult satTleResult)
    {
        satellite.SetTLESafelyAndUpdateOrbit(satTleResult.tle_line_1, satTleResult.tle_line_2);
        if (saveScene.IsSatelliteInCurrentScene(noradID))
        {
            saveScene.SaveMostRecentScene();
        }
    }

    void Update()
    {
        // Read once per frame so that every satellite is positioned at the same instant.
        var currentTime = m_JulianDate.TimeNow();

        for (var i = 0; i < Satellites.Count; i++)
        {
            // Measure mode propagates satellites on every planet, not just the selected one.
            if (MeasureModeManager.Instance.MeasureModeEnabled || Satellites[i].IsOnSelectedPlanet)
            {
                Satellites[i].UpdatePos(currentTime);
            }
        }
    }

    /// <summary>
    /// Gets the data from the privedex projects in a nice serialzed version that cal be put into an array.
    /// </summary>
    /// <returns>Sat data block</returns>
    /// 

    public List<SatData> GetSerializedSatellitesData()
    {
        var _satData = new List<SatData>();
        for (var i = 0; i < Satellites.Count; i++)
        {
            // Only TLE-based satellites are saved; ephemeris ones are left out.
            if (Satellites[i].PropagationType == Satellite.Propagation.Ephemeris) continue;
            _satData.Add(Satellites[i].GetDataForSerialization());
        }
        return _satData;
    }

    /// <summary>
    /// Deletes all satellite objects before the application quits
    /// </summary>
    private void OnApplicationQuit()
    {
        DeleteAllSatellites();
    }

    /// <summary>
    /// Deletes all of the satellites. Useful for clearing the environment.
    /// </summary>
    public void DeleteAllSatellites()
    {
        // Walks backwards because DeleteSatellite removes from the list. Only the final call
        // (index 0) passes shouldRefresh true. With three satellites, indices 2, 1, 0 get false,
        // false, true.
        for (var i = Satellites.Count - 1; i >= 0; i--)
        {
            DeleteSatellite(Satellites[i], i == 0);
        }
    }

    /// <summary>
    /// Deletes a specified satellite
    /// </summary>
    /// <param name="satellite">Satellite to delete</param>
    public void DeleteSatellite(Satellite satellite, bool shouldRefresh)
    {
        BeforeSatelliteDeleted?.Invoke(satellite, shouldRefresh);
        //If we can get coroutines for the satellite from either its privedex ID or norad ID, then we need to stop them
        var keysToCheck = new[] { satellite.PrivedexID, satellite.NoradID };
        foreach (var key in keysToCheck)
        {
            if (string.IsNullOrEmpty(key)) continue;
            if (!satelliteCoroutines.ContainsKey(key)) continue;
            foreach (var coroutine in satelliteCoroutines[key])
            {
                if (coroutine != null)
                {
                    StopCoroutine(coroutine);
                }
            }
        }
        // Removed before Delete, so Update and the bulk setters no longer reach it.
        Satellites.Remove(satellite);
        satellite.Delete();
        AfterSatelliteDeleted?.Invoke(shouldRefresh);
    }

    /// <summary>
    /// Change the index of the planet and toggle all satellites' meshes.  Some UI elements may also be toggled.
    /// </summary>
    /// <param name="index">Index of the planet</param>
    public void SetPlanetIndex(int index)
    {
        // Repeating the current index does nothing.
        if (CurrentPlanet == index) return;
        for (var i = 0; i < Satellites.Count; i++)
        {
            // Only satellites orbiting the chosen planet stay active.
            Satellites[i].ActiveToggle(Satellites[i].Planet.PlanetNumber == index ? true : false);
        }
        CurrentPlanet = index;
    }

    /// <summary>
    /// Set the visibility of all unselected Satellites and their orbits.
    /// </summary>
    public void ToggleUnselectedSatellites(Satellite selectedSatellite, bool isVisible)
    {
        for (var i = 0; i < Satellites.Count; i++)
        {
            // The selected satellite keeps its current visibility.
            if (Satellites[i] == selectedSatellite) continue;
            Satellites[i].ActiveToggle(isVisible);
            Satellites[i].ActivateOrbitLine(isVisible);
        }
    }

    /// <summary>
    /// Updates the orbit count displayed for all valid satellites. This also uses the current UI values for reading the number of orbits.
    /// </summary>
    private void SetOrbitCountDisplayedForSatellites()
    {
        // The cast truncates, so 3.7 becomes 3 orbits.
        int orbitCount = (int)MiniMap.OrbitCount.Value;

        for (int i = 0; i < Satellites.Count; i++)
        {
            Satellites[i].OrbitCountToView = orbitCount;
            Satellites[i].UpdateGroundTraceOrbitLines();
        }
    }

    /// <summary>
    /// Updates the offset time shown around the satellite for all valid satellites.
    /// </summary>
    /// <param name="offset"> Value from 0 to 1 representing value between Peri/Apolune of satellite. </param>
    public void SetOrbitTimeOffsetAroundSatellite(float offset)
    {
        for (int i = 0; i < Satellites.Count; i++)
        {
            // Stored as 1 - offset, so 0.2 becomes 0.8, matching the conversion in
            // CreateSatellite.
            Satellites[i].OrbitDisplayOffsetInTime = 1f - offset;
        }
    }

    /// <summary>
    /// Updates the method in which orbits are rendered based on the 'orbitDisplayUpdateMethod' value
    /// </summary>
    /// <param name="orbitDisplayUpdateMethod"> The index of the dropdown that should say whether it should be always updated.
    /// 0 - For Periods
    /// 1 - Always </param>
    public void SetSatelliteOrbitDisplayUpdateMethod(int orbitDisplayUpdateMethod)
    {
        // Any value other than 1 selects per-period updates.
        bool updateOrbitAlways = orbitDisplayUpdateMethod == 1 ? true : false;

        for (int i = 0; i < Satellites.Count; i++)
        {
            Satellites[i].IsOrbitDisplayAlwaysUpdated = updateOrbitAlways;
        }
    }

    /// <summary>
    /// Get index of planet
    /// </summary>
    /// <returns>index of the planet</returns>
    public int GetPlanetIndex()
    {
        return CurrentPlanet;
    }

    public Satellite FindSatelliteInScene(Predicate<Satellite> matchCriteria)
    {
        // Returns the first match in creation order, or null when none matches.
        return Satellites.Find(matchCriteria);
    }
}
