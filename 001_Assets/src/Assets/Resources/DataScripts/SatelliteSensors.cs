/*
 * Drives a satellite's sensor and engine panel. When enabled it takes the camera's target
 * satellite, fills the sensor and engine dropdowns from it and shows the selected item's values.
 * Changing a dropdown reloads the fields, and the enabled toggle shows or hides the ground or
 * space coverage cone. The FOV field switches between a read-only label and a numeric editor.
 * Edits are clamped to a range and written back to the Sensor or Engine; an out-of-range value
 * turns the field red and shows ErrorText until a valid save clears it.
 */
using System.Collections.Generic;
using EVRAFEN.UIComponents;
using UnityEngine;
using UnityEngine.UI;

public class SatelliteSensors : MonoBehaviour
{
    [SerializeField] private Dropdown engineDropdown = null;
    [SerializeField] private Dropdown sensorDropdown = null;
    [SerializeField] private Toggle sensorEnabledToggle = null;
    [SerializeField] private ToggleButtonIcon fovEditToggle = null;
    [SerializeField] private Button fovSaveButton = null;
    [SerializeField] private InputField fovInput = null;
    [SerializeField] private InputField powerInput = null;
    [SerializeField] private InputField thrustInput = null;
    [SerializeField] private InputField ispInput = null;
    [SerializeField] private Text ErrorText = null;
    [SerializeField] private Text propellantText = null;
    [SerializeField] private Text StatusText = null;
    /// <summary>
    /// Set from CameraControl.SatTarget each time the panel is enabled; Update does nothing while
    /// it is null.
    /// </summary>
    private Satellite TargetSat = null;

    void Awake()
    {
        sensorDropdown.onValueChanged.AddListener((a) => { ChangeSensorList(); });
        engineDropdown.onValueChanged.AddListener((a) => { ChangeEngineList(); });

        // Dropdown index 0 maps to the ground coverage cone and 1 to the space cone, matching
        // Sensor.Defaults; any other index only logs.
        sensorEnabledToggle.onValueChanged.AddListener(showFOV =>
        {
            switch (sensorDropdown.value)
            {
                case 0: TargetSat.ToggleGroundFOV(showFOV); break;
                case 1: TargetSat.ToggleSpaceFOV(showFOV); break;
                default: Debug.Log("FOV type is not supported."); break;
            }
        });

        // Runs before OnEnable has set TargetSat, so the field starts locked and reads "n/a".
        SetFOVFieldState(false);

        fovEditToggle.SetTooltip("Edit Field of View");
        fovEditToggle.SetTooltipWhenToggled("Cancel editing");
        // The toggle drives edit mode directly: turning it on starts editing, and turning it off
        // restores the stored value without saving.
        fovEditToggle.onValueChanged.AddListener(SetFOVFieldState);

        fovSaveButton.onClick.AddListener(SaveFOV);
        fovInput.onSubmit.AddListener(_ => SaveFOV());
    }

    // Update is called once per frame
    void Update()
    {
        if (TargetSat == null)
            return;
        // Always reads the main propulsion engine, whatever the engine dropdown shows, so each
        // frame overwrites the propellant and status text set by ChangeEngineList.
        propellantText.text = TargetSat.engines[Engine.DefaultEngines.MainPropulsion].Propellant_Kg.ToString();
        StatusText.text = TargetSat.engines[Engine.DefaultEngines.MainPropulsion].isFiring() ? "HOT - Firing" : "Cold - off";
    }

    void OnEnable()
    {
        // Re-read on every enable so reopening the panel follows the current camera target; Unity
        // runs this after Awake, so the listeners are already attached.
        TargetSat = CameraControl.SatTarget;
        LoadDropdowns();
    }

    void OnDisable()
    {
        SetFOVFieldState(false);
    }

    #region UI
    /// <summary>
    /// In editing mode the field is interactable, faintly filled, accepts decimals only, is focused
    /// and shows the raw number. In display mode it is locked and clear and adds a degree sign.
    /// Example: a stored FOV of 45 shows "45" while editing and "45°" otherwise, and with no target
    /// satellite it shows "n/a".
    /// </summary>
    private void SetFOVFieldState(bool isEditing)
    {
        fovEditToggle.isOn = isEditing;
        fovSaveButton.gameObject.SetActive(isEditing);
        fovInput.interactable = isEditing;
        fovInput.image.color = isEditing ? new Color(1f, 1f, 1f, 0.2f) : Color.clear;
        fovInput.contentType = isEditing ? InputField.ContentType.DecimalNumber : InputField.ContentType.Standard;

        string value = (TargetSat != null ? TargetSat.Sensors[sensorDropdown.value] : null)?.FOV.ToString();
        if (isEditing)
        {
            fovInput.ActivateInputField();
        }
        else
        {
            value += string.IsNullOrEmpty(value) ? "n/a" : "°";
        }
        fovInput.text = value;
    }

    /// <summary>
    /// Empty text just cancels editing. Otherwise the value is clamped to 0..179, stored on the
    /// selected sensor and sent to the matching coverage indicator. Example: typing 200 stores 179,
    /// rewrites the field to "179" and keeps the red error shown.
    /// </summary>
    private void SaveFOV()
    {
        if (string.IsNullOrEmpty(fovInput.text))
        {
            SetFOVFieldState(false);
            return;
        }

        bool hasError = false;
        fovInput.textComponent.color = Color.white;
        Sensor sensor = TargetSat.Sensors[sensorDropdown.value];
        double fov = double.Parse(fovInput.text);
        double clamped = fov < 0d ? 0d : fov > 179d ? 179d : fov;
        sensor.FOV = clamped;

        if (clamped != fov)
        {
            // The indicator update below must receive the clamped value, not the typed one.
            fov = clamped;
            fovInput.text = clamped.ToString();
            hasError = DisplayError("FOV must be between 1 and 179 degrees", fovInput);
        }

        // Update the GS AOR indicator
        if (sensorDropdown.value == Sensor.Defaults.GroundComms)
            TargetSat.SetGroundFOV(fov);

        // Update the SAT AOR indicator
        else if (sensorDropdown.value == Sensor.Defaults.SpaceComms)
            TargetSat.SetSpaceFOV(fov);

        if (!hasError)
        {
            ErrorText.text = "";
            ErrorText.enabled = false;
        }

        // Always leaves edit mode, so the field shows the stored value with its degree sign.
        SetFOVFieldState(false);
    }

    /// <summary>
    /// Returns false only when the selected sensor is null, and true otherwise, even after
    /// clamping. Power is clamped to 0..999, so 1500 becomes 999, and it is applied through
    /// UpdateTransmissionPower, which also rescales the cone.
    /// </summary>
    public bool SensorValueChanged(InputField inputField)
    {
        bool HasError = false;
        Sensor sensor = TargetSat.Sensors[sensorDropdown.value];
        if (sensor == null) return false;
        inputField.textComponent.color = Color.black;
        double val = double.Parse(inputField.text);
        if (inputField == fovInput) // Field of View Sensor
        {
            // Ensure FOV does not exceed posibilities
            double temp = val < 0d ? 0d : val > 179d ? 179d : val;
            sensor.FOV = temp;
            if (temp != val)
            {
                val = temp;
                inputField.text = temp.ToString();
                HasError = DisplayError("FOV must be between 1 and 179 degrees", inputField);
            }

            // Update Sensors FOV
            if (sensorDropdown.value == Sensor.Defaults.GroundComms)
                TargetSat.SetGroundFOV(val); // Update the GS AOR indicator
            else if (sensorDropdown.value == Sensor.Defaults.SpaceComms)
                TargetSat.SetSpaceFOV(val); // Update the SAT AOR indicator
        }
        else if (inputField == powerInput) // Transmission Power Sensor
        {
            // Ensure Power output does not exceed posibilities
            double temp = val < 0d ? 0d : val > 999d ? 999d : val;
            sensor.UpdateTransmissionPower(temp);
            if (temp != val)
            {
                inputField.text = temp.ToString();
                HasError = DisplayError("Transmission power must be between 1-1000 KW", inputField);
            }
        }

        if (!HasError)
        {
            ErrorText.text = "";
            ErrorText.enabled = false;
        }
        return true;
    }

    /// <summary>
    /// Returns true so callers can record in one assignment that an error is showing.
    /// </summary>
    private bool DisplayError(string msg, InputField theControl)
    {
        theControl.textComponent.color = Color.red;
        ErrorText.text = msg;
        ErrorText.enabled = true;
        return true;
    }

    /// <summary>
    /// TryGetValue makes a dropdown index with no matching engine return false instead of throwing.
    /// Thrust is clamped to 0..1000 and ISP to 0..10000 before being stored.
    /// </summary>
    public bool EngineValueChanged(InputField inputField)
    {
        Engine engine = null;
        TargetSat.engines.TryGetValue(engineDropdown.value, out engine);
        if (engine == null) return false;
        inputField.textComponent.color = Color.black;
        double val = double.Parse(inputField.text);
        if (inputField == thrustInput) // Thrust Engine
        {
            double temp = val < 0d ? 0d : val > 1000d ? 1000d : val; // Thrust = KN of force nominally
            engine.Thrust_KN = temp;
            if (temp != val)
            {
                inputField.text = temp.ToString();
                DisplayError("Thrust must be between 0-1000 KN", inputField);
            }
        }
        else if (inputField == ispInput) // Specific Impulse Engine
        {
            double temp = val < 0d ? 0d : val > 10000d ? 10000d : val;
            engine.ISP_s = temp;
            if (temp != val)
            {
                inputField.text = temp.ToString();
                DisplayError("ISP must be between 0 - 10000 seconds", inputField);
            }
        }
        return true;
    }

    public void ChangeSensorList()
    {
        Sensor curSensor = TargetSat.Sensors[sensorDropdown.value];
        // Assigning isOn fires the toggle's onValueChanged when the value changes, so this can
        // also show or hide the cone through the listener set in Awake.
        sensorEnabledToggle.isOn = curSensor.IsOn();
        powerInput.text = curSensor.transmission_power_KW.ToString();
        SetFOVFieldState(false);
    }

    public void ChangeEngineList()
    {
        // The dropdown index is used as the dictionary key, so the two agree only while the keys
        // run 0, 1, 2... in the enumeration order LoadDropdowns used to build the options.
        Engine curEngine = TargetSat.engines[engineDropdown.value];
        thrustInput.text = curEngine.Thrust_KN.ToString();
        ispInput.text = curEngine.ISP_s.ToString();
        propellantText.text = curEngine.Propellant_Kg.ToString();
        StatusText.text = curEngine.isFiring() ? "HOT - Firing" : "Cold - Off";
    }

    public void LoadDropdowns()
    {
        sensorDropdown.ClearOptions();
        engineDropdown.ClearOptions();

        List<string> dropdownOptions = new List<string>();
        for (int i = 0; i < TargetSat.Sensors.Length; i++)
        {
            dropdownOptions.Add(TargetSat.Sensors[i].Name);
        }
        sensorDropdown.AddOptions(dropdownOptions);

        dropdownOptions.Clear();
        foreach (KeyValuePair<int, Engine> entry in TargetSat.engines)
        {
            dropdownOptions.Add(entry.Value.Name);
        }
        engineDropdown.AddOptions(dropdownOptions);
        // AddOptions does not raise onValueChanged, so the fields are filled here for the current
        // selections.
        ChangeSensorList();
        ChangeEngineList();
    }

    #endregion
}
