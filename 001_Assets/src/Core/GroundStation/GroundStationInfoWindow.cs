using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EVRAFEN.UIComponents;
using SatInfo;
using EVRAFEN.Utilities;
using Zeptomoby.OrbitTools;

public class GroundStationInfoWindow : MonoBehaviour
{

    private HudManager hudManager;
    private GroundStation groundStation;
    private SatelliteManager satManager;

    public Button StatusPanel;
    public Image StatusIcon;
    public Sprite StatusIconOnline;
    public Sprite StatusIconOffline;
    public Sprite StatusIconError;
    [SerializeField] private Sprite StatusIconSimulated;
    [SerializeField] private Sprite StatusIconUnknown;
    [SerializeField] private GameObject StatusIconLoading;

    public Text StatusText;
    public Text StatusSubtitle;

    // Edit Button and Toggle
    [SerializeField] private ToggleButtonIcon editToggle;
    // Save Button
    [SerializeField] private UnityEngine.UI.Button saveButton;
    private Tooltip saveButtonTooltip;

    // Info Rows
    [SerializeField] private Transform infoRowsParent;
    private Text[] infoRowsLabels;
    private Text[] infoRowsMiddleCol; // Useless for now
    private Text[] infoRowsLastCol;
    private List<(string, string)> infoRowsProperties;
    private List<(string, string, string)> infoRowsTrackingValues = new List<(string, string, string)>();

    // Name Input
    public InputField NameInput;
    public Popup NameErrorPopup;

    // Latitude Input
    public InputField LatitudeInput;
    public Popup LatitudeErrorPopup;

    // Longitude Input
    public InputField LongitudeInput;
    public Popup LongitudeErrorPopup;

    // Altitude Input
    public InputField AltitudeInput;
    public Popup AltitudeErrorPopup;

    // Fov Input
    public InputField FOVInput;
    public Popup FOVErrorPopup;

    // Fov slider
    public Slider FOVDistance;

    // Fov cone visual toggle
    public Toggle FOVToggleCone;


    [SerializeField] private Button trackWindowButton;
    [SerializeField] private GameObject trackWindow;
    [SerializeField] private Button trackWindowCloseButton;
    [SerializeField] private Transform satelliteTrackList;
    [SerializeField] private GameObject selectButtonPrefab;
    [SerializeField] private Button confirmTrackButton;
    [SerializeField] private Button stopTrackButton;


    private Satellite proposedTrackedSat;
    private TopoTime proposedTrack;

    //// Holders for input vals
    private string gsName;
    private double latitude;
    private double longitude;
    private double fov;
    private double altitude;

    // Validation Ranges
    private const double minLatitude = -90.0d;
    private const double maxLatitude = 90.0d;

    private const double minLongitude = -180.0d;
    private const double maxLongitude = 180.0d;

    private const double minAltitude = 0.0d;
    private const double maxAltitude = 10000.0d;

    private const double minFov = 1.0d;
    private const double maxFov = 180.0d;

    /// <summary>
    ///     
    ///     Base unity function
    /// 
    /// </summary>

    private void Awake()
    {
        // Get save button tooltip
        saveButtonTooltip = saveButton.GetComponent<Tooltip>();

        // Init the info rows text objects
        InitInfoRowsTextObjects();
    }


    /// <summary> 
    ///     Unity function
    /// 
    /// </summary>

    private void Start()
    {

        // Find Instances
        hudManager = MainCanvas.Instance.HudManager;
        satManager = SatelliteManager.Instance;

        // Subscribe inputs to validate on input change to show the user any changes
        NameInput.onValueChanged.AddListener(delegate { Validate(); }); 
        LatitudeInput.onValueChanged.AddListener(delegate { Validate(); });
        LongitudeInput.onValueChanged.AddListener(delegate { Validate(); });
        FOVInput.onValueChanged.AddListener(delegate { Validate(); });
        AltitudeInput.onValueChanged.AddListener(delegate { Validate(); });
        // Subscribe the visibility for the FOV toggle
        FOVToggleCone.onValueChanged.AddListener(delegate (bool IsOn) {
            // Cannot be null
            if (groundStation != null)
            {
                groundStation.ShowFOVRangeAndCone(IsOn);
            }

            // Alter the intractibility of the FOV Distance scale, for clarity to the user.
            FOVDistance.interactable = IsOn;
        });
        FOVDistance.onValueChanged.AddListener(delegate 
        {
            // The null-conditional drops slider changes while no station is assigned.
            groundStation?.ScaleFOV(FOVDistance.value);
        });

        // Add listeners
        editToggle.onValueChanged.AddListener(ToggleEditing);
        saveButton.onClick.AddListener(SaveChanges);

        // Needs an InfoWindow on the same GameObject. Disables its tab at index 0.
        GetComponent<InfoWindow>().SetTabEnabled(0, false);

        // Display ground station values
        DisplayValues();

    }

    /// <summary>
    /// The children of infoRowsParent are read as triples (label, middle, last) per row. For
    /// example, 18 children give 6 rows. Integer division ignores a leftover 1 or 2 children.
    /// </summary>
    private void InitInfoRowsTextObjects()
    {
        // Get the number of rows
        int rowNum = infoRowsParent.childCount / 3;

        // Set all arrays to the size of row num
        infoRowsLabels = new Text[rowNum];
        infoRowsMiddleCol = new Text[rowNum];
        infoRowsLastCol = new Text[rowNum];

        // Get each of the texts and store
        for (int i = 0; i < rowNum; i++)
        {
            // Cache each of the texts
            infoRowsLabels[i] = infoRowsParent.GetChild(i * 3).GetComponent<Text>();
            infoRowsMiddleCol[i] = infoRowsParent.GetChild(i * 3 + 1).GetComponent<Text>();
            infoRowsLastCol[i] = infoRowsParent.GetChild(i * 3 + 2).GetComponent<Text>();
        }
    }

    private void DisplayValues()
    {
        int index;
        // Get Ground station values
        if (groundStation != null)
        {
            // Set info row values
            infoRowsProperties = new List<(string, string)>() {
                ("Latitude", groundStation.Lat + "°"),
                ("Longitude", groundStation.Long + "°"),
                ("Altitude", FormatUtils.Altitude(groundStation?.Altitude)),
                ("FOV", groundStation.FOV.ToString("f3") + "°")
            };

            // Clear the list and put the values into it on each update - highly inefiicent, but necessary
            infoRowsTrackingValues.Clear();


            // Rich-text colour tag: a proposed azimuth outside the station's MinAzimuth to
            // MaxAzimuth range is shown red, otherwise white.
            string optColor = (this.proposedTrack != null && 
                (this.proposedTrack.AzimuthDeg < groundStation.MinAzimuth || this.proposedTrack.AzimuthDeg > groundStation.MaxAzimuth))
                ? "red"
                : "white";
            this.infoRowsTrackingValues.Add(
                ("Azimuth",
                (groundStation.CurrentAzimuth.ToString("f2") + "°"),
                $"<color={optColor}>{this.proposedTrack?.AzimuthDeg.ToString("f3")}°</color>")
                );

            // Evalutate max elevation v current, as max is min for some reason
            optColor = (this.proposedTrack != null && 
                (this.proposedTrack.ElevationDeg < groundStation.MinElevation || this.proposedTrack.ElevationDeg > groundStation.MinElevation))
                ? "red"
                : "white";

            this.infoRowsTrackingValues.Add(
                ("Elevation", 
                (groundStation.CurrentElevation.ToString("f2") + "°"),
                $"<color={optColor}>{this.proposedTrack?.ElevationDeg.ToString("f3")}°</color>")
                );
        }

        // Set all the info values to the values in the info rows
        for (index = 0; index < infoRowsProperties.Count; index++)
        {
            infoRowsLabels[index].text = infoRowsProperties[index].Item1;
            infoRowsMiddleCol[index].text = String.Empty;
            infoRowsLastCol[index].text = infoRowsProperties[index].Item2;
        }

        // Set the tracking stats
        for (int i = 0; i < infoRowsTrackingValues.Count; i++)
        {
            index = infoRowsProperties.Count + i;

            infoRowsLabels[index].text = infoRowsTrackingValues[i].Item1;
            // The middle column shows the proposed track's value only while a satellite is
            // proposed, and is blank otherwise.
            infoRowsMiddleCol[index].text = (this.proposedTrack != null) ? infoRowsTrackingValues[i].Item3 : String.Empty;
            infoRowsLastCol[index].text = infoRowsTrackingValues[i].Item2;
        }

        // Disable the rest of the rows
        for (int i = index + 1; i < infoRowsLabels.Length; i++)
        {
            infoRowsLabels[i].text = infoRowsMiddleCol[i].text = infoRowsLastCol[i].text = String.Empty;
        }
    }

    /// <summary>
    /// Hides the proposed cone and puts the normal cone back to the station's own setting, which
    /// undoes the ShowFOVRangeAndCone(true) done when a satellite was picked.
    /// </summary>
    private void ResetProposed()
    {
        this.proposedTrackedSat = null;
        this.proposedTrack = null;
        this.groundStation.ShowProposedFOVCone(false);
        this.groundStation.ShowFOVRangeAndCone(groundStation.IsFOVConeEnabled);
    }

    private void OnEnable()
    {
        // Find the ground station selected on click
        groundStation = CameraControl.GSTarget;
        
        editToggle.interactable = true;
        editToggle.SetTooltip("Edit this ground station");
        editToggle.SetTooltipWhenToggled("Cancel editing");

        // Save stays disabled until Validate passes.
        EnableSave(false);

        UpdateStatusUI();

        //set cone visability toggle
        this.FOVToggleCone.isOn = this.groundStation.IsFOVConeEnabled;

        this.trackWindowButton.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        // Closing the window cancels editing, drops any proposed track and hides the track window.
        ToggleEditing(false);
        ResetProposed();
        this.trackWindow.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the track list from scratch. Confirm stays disabled until a button is clicked.
    /// </summary>
    private void InitTrackWindow()
    {
        // Configure instances
        hudManager = MainCanvas.Instance.HudManager;
        satManager = SatelliteManager.Instance;

        // Destroy the old items
        for (int i = this.satelliteTrackList.childCount - 1; i >= 0; i--)
        {
            // Dont know if i need to set to active = false first, ill just keep it here
            Destroy(this.satelliteTrackList.GetChild(i).gameObject);
        }

        // Disable the confirm button until an option is selected
        this.confirmTrackButton.interactable = false;

        // Put each satellite name into a button for the list;
        for (int i = 0; i < satManager.Satellites.Count; i++)
        {
            // Cache the satellite from the list
            Satellite sat = satManager.Satellites[i];
            
            // Check that the selected planet matches
            if (sat.IsOnSelectedPlanet)
            {
                // Instantiate the object
                GameObject newOpt = GameObject.Instantiate(this.selectButtonPrefab, this.satelliteTrackList);

                // Rename new object to sat item name
                newOpt.name = sat.name;

                // Setup text for new object
                newOpt.transform.GetChild(0).GetComponent<Text>().text = newOpt.name;

                // Add function to each object onclick
                newOpt.GetComponent<Button>().onClick.AddListener(() => {
                    
                    // Enable confirm
                    this.confirmTrackButton.interactable = true;

                    // Set the proposed target
                    this.proposedTrackedSat = sat;

                    // Show the new FOV Cone as well
                    groundStation.ShowFOVRangeAndCone(true);
                    groundStation.ShowProposedFOVCone(true);
                });

            }
        }

    }

    /// <summary>
    /// Values refresh every frame. While a satellite is proposed, its track and cone are recomputed
    /// each frame so they follow the satellite.
    /// </summary>
    private void Update()
    {
        //// Update values on interval
        if (groundStation != null)
        {
            DisplayValues();
        }

        if (proposedTrackedSat != null)
        {
            // This runs after DisplayValues, so the displayed proposed values are one frame
            // behind.
            SetProposedTrack();
        }
    }

    private void UpdateStatusUI()
    {
        StatusText.text = groundStation.CurrentStatus.ToString();
        // SIMULATED and ONLINE both show "Currently idle". ERROR_COM and ERROR_GS share the error
        // icon. Any other status falls to the unknown icon.
        switch (groundStation.CurrentStatus)
        {
            case GroundStation.Status.SIMULATED:
                StatusIcon.sprite = StatusIconSimulated;
                StatusSubtitle.text = "Currently idle";
                break;
            case GroundStation.Status.ONLINE:
                StatusIcon.sprite = StatusIconOnline;
                StatusSubtitle.text = "Currently idle";
                break;
            case GroundStation.Status.OFFLINE:
                StatusIcon.sprite = StatusIconOffline;
                StatusSubtitle.text = "Ground station is offline";
                break;
            case GroundStation.Status.ERROR_COM:
                StatusIcon.sprite = StatusIconError;
                StatusSubtitle.text = "Could not update status, check log";
                break;
            case GroundStation.Status.ERROR_GS:
                StatusIcon.sprite = StatusIconError;
                StatusSubtitle.text = "Error reported by ground station";
                break;
            default:
                StatusIcon.sprite = StatusIconUnknown;
                StatusSubtitle.text = "Current status is unavailable";
                break;
        }

        // Runs after every status, hiding the loading indicator and resetting the icon tint.
        StatusIconLoading.SetActive(false);
        StatusIcon.color = Color.white;
    }

    private void SetProposedTrack()
    {
        // proposedTrack stays null until a satellite is proposed. Null blanks the middle column
        // and keeps the tracking colours white.
        this.proposedTrack = groundStation.TrackSatellite(proposedTrackedSat);

        this.groundStation.SetProposedConeRotation(this.proposedTrackedSat.transform);
    }

    private void StartTracking()
    {
        //guarenteed not null
        if (proposedTrackedSat != null)
        {
            // The station receives the satellite before the proposal is cleared, because
            // ResetProposed nulls proposedTrackedSat.
            groundStation.StartTracking(proposedTrackedSat);
            ResetProposed();
            UpdateStatusUI();
            trackWindow.SetActive(false);
        }
    }

    private void StopTracking()
    {
        groundStation.StopTracking();
        // Stop is disabled after use.
        stopTrackButton.interactable = false;
        UpdateStatusUI();
    }

    private double CalcDoppler(double rangeRate)
    {
        return -100.0 * Math.Pow(10.0, 6) * (rangeRate * 1000.0 / 2.99792458e+08);
    }

    private void ToggleEditing(bool isEditing)
    {
        // Quick and dirty deactivation of data fields
        for (int i = 0; i < 4; i++)
        {
            infoRowsLastCol[i].gameObject.SetActive(!isEditing);
        }

        // Toggle editing for all input fields
        EnableSave(isEditing);
        NameInput.gameObject.SetActive(isEditing);
        LatitudeInput.gameObject.SetActive(isEditing);
        LongitudeInput.gameObject.SetActive(isEditing);
        AltitudeInput.gameObject.SetActive(isEditing);
        FOVInput.gameObject.SetActive(isEditing);

        // Inputs are refilled from the station on every toggle, so cancelling throws away typed
        // values. Setting InputField.text fires onValueChanged, which runs Validate.
        NameInput.text = groundStation.name;
        LatitudeInput.text = groundStation.Lat.ToString();
        LongitudeInput.text = groundStation.Long.ToString();
        AltitudeInput.text = groundStation.Altitude.ToString();
        FOVInput.text = groundStation.FOV.ToString();

        editToggle.isOn = isEditing;
    }

    private void EnableSave(bool isEnabled)
    {
        saveButton.interactable = isEnabled;
        // The tooltip follows the button state. Validate overrides it with a more specific message
        // when input is invalid.
        saveButtonTooltip.toolTipText = (isEnabled) ? "Save changes" : "No changes to save" ;
    }
    
    /// <summary>
    /// Pushes the holder values that Validate last accepted, not the raw field text. The save
    /// button is interactable only while every field validates.
    /// </summary>
    private void SaveChanges()
    {
        // Happens if initialize was not run (?)
        if(!groundStation)
        {
            print("Initialize was not run on this groundstation. Sam's fault.");
            return;
        }

        // Push changes
        groundStation.name = gsName;
        groundStation.Lat = latitude;
        groundStation.Long = longitude;
        groundStation.Altitude = altitude;
        groundStation.FOV = fov;
        groundStation.SetPos();
        groundStation.Modify();

        // Update the name in the keywords info window
        hudManager.SetInfoName(groundStation.name);

        // Leaving edit mode refills the inputs from the updated station and disables save.
        ToggleEditing(false);
    }

    /// <summary>
    /// OPTIMISATION: There is some redundancy in validating a value that does not change, could be solved
    /// with a dirty flag that indicates changes to the value and thus requires validation.
    /// </summary>

    private bool Validate()
    {
        // Track validation
        bool isValid = true;

        // Name; maximum value derived from backend
        if (String.IsNullOrEmpty(NameInput.text))
        {
            isValid = false;
            NameErrorPopup.gameObject.SetActive(true);
        }
        else
        {
            // Update value
            this.gsName = NameInput.text;
            // Display value, not necessary as base popup is in fact "Name cannot be empty"
            NameErrorPopup.gameObject.SetActive(false);
            // Update message in case popup was configured elsewhere
            NameErrorPopup.Configure("Name cannot be empty.", Vector2.up, Vector2.up*10, Popup.StatusColour.Error);
        }

        /// <summary>
        ///     The TryParse methods will return false if there is no value in the string, and will also return false
        ///     if the text overflows the double value, so in this case they are given a window that is simply out of 
        ///     bounds to check if the value is within the desired bounds.
        /// </summary>

        double dLatitude;
        // Latitude
        if ((double.TryParse(LatitudeInput.text, out dLatitude))
            && (dLatitude >= minLatitude && dLatitude <= maxLatitude))
        {
            // Update value
            latitude = dLatitude;
            // Display value
            LatitudeErrorPopup.gameObject.SetActive(false);
        }
        else
        {
            isValid = false;
            // Empty text gets the "must have a value" message. Any other unparseable or
            // out-of-range text gets the range message.
            string errorMsg = string.IsNullOrEmpty(LatitudeInput.text) ? "Latitude must have a value" :
                    String.Format("Value must be between {0} and {1}", minLatitude, maxLatitude);
            LatitudeErrorPopup.Configure(errorMsg, Vector2.up, Vector2.up * 10, Popup.StatusColour.Error);
            LatitudeErrorPopup.gameObject.SetActive(true);
        }

        double dLongitude;
        // Longitude
        if (double.TryParse(LongitudeInput.text, out dLongitude)
            && dLongitude >= minLongitude && dLongitude <= maxLongitude)
        {
            // Update value
            longitude = dLongitude;
            // Display value
            LongitudeErrorPopup.gameObject.SetActive(false);
        }
        else
        {
            isValid = false;
            string errorMsg = string.IsNullOrEmpty(LongitudeInput.text) ? "Longitude must have a value" :
                String.Format("Value must be between {0} and {1}", minLongitude, maxLongitude);
            LongitudeErrorPopup.Configure(errorMsg, Vector2.up, Vector2.up * 10, Popup.StatusColour.Error);
            LongitudeErrorPopup.gameObject.SetActive(true);
        }

        double dAltitude;
        // Altitude
        if (double.TryParse(AltitudeInput.text, out dAltitude)
            && dAltitude >= minAltitude && dAltitude <= maxAltitude)
        {
            // Update value
            altitude = dAltitude;
            // Display value
            AltitudeErrorPopup.gameObject.SetActive(false);
        }
        else
        {
            isValid = false;
            string errorMsg = string.IsNullOrEmpty(AltitudeInput.text) ? "Altitude must have a value" :
                    String.Format("Value must be between {0} and {1:n0}", minAltitude, maxAltitude);
            AltitudeErrorPopup.Configure(errorMsg, Vector2.up, Vector2.up * 10, Popup.StatusColour.Error);
            AltitudeErrorPopup.gameObject.SetActive(true);
        }

        double dFov;
        // FOV
        if (double.TryParse(FOVInput.text, out dFov)
            && dFov >= minFov && dFov <= maxFov)
        {
            // Update value
            fov = dFov;
            // Display value
            FOVErrorPopup.gameObject.SetActive(false);
        }
        else
        {
            isValid = false;
            string errorMsg = string.IsNullOrEmpty(FOVInput.text) ? "FOV must have a value" :
                            String.Format("Value must be between {0} and {1}", minFov, maxFov);
            FOVErrorPopup.Configure(errorMsg, Vector2.up, Vector2.up * 10, Popup.StatusColour.Error);
            FOVErrorPopup.gameObject.SetActive(true);
        }

        // enable or disable the save button, in future, this could potentially be modified to use a dirty flag of some sort
        // to avoid setting every turn
        EnableSave(isValid);

        // If wasnt valid, correct the tooltip
        if (!isValid)
        {
            // Must come after EnableSave(false), which would otherwise leave "No changes to save".
            saveButtonTooltip.toolTipText = "Cannot save with invalid changes";
        }

        return isValid;
    }
}
