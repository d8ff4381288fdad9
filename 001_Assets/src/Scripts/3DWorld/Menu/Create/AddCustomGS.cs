/*
 * Collects the settings for a new ground station from nine input fields, re-checks the numeric
 * fields whenever any one of them changes, and hands the values to GroundStationManager when the
 * create button is clicked. Awake fills the fields with defaults and wires each field's change
 * event to parse its text into a matching double, storing NaN on failure, and then to call
 * ValidateEntry. ValidateEntry walks the fields in a fixed order and enables the button only if
 * all eight pass. CreateGroundStation reads the stored doubles rather than the field text, and
 * uses GetNextID for the name when the name field is empty.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace EVRAFEN.ObjectCreation.Custom
{
    internal class AddCustomGS : MonoBehaviour
    {
        #region Fields
        [SerializeField] private InputField nameInput;
        [SerializeField] private InputField latitudeInput;
        [SerializeField] private InputField longitudeInput;
        [SerializeField] private InputField altitudeInput;
        [SerializeField] private InputField minAzimuthInput;
        [SerializeField] private InputField maxAzimuthInput;
        [SerializeField] private InputField minElevationInput;
        [SerializeField] private InputField maxElevationInput;
        [SerializeField] private InputField fovInput;

        /// <summary>
        /// The change listeners keep these values in step with the input fields, and NaN marks text
        /// that did not parse. Their initial values match the defaults Awake writes into the
        /// fields.
        /// </summary>
        private double latitude;
        private double longitude;
        private double altitude;
        private double minAzimuth;
        private double maxAzimuth = 360;
        private double minElevation;
        private double maxElevation = 90;
        private double fov = 170;

        [SerializeField] private Button createStation;
        #endregion

        #region Methods
        private void Awake()
        {
            // The defaults are written before any listener is attached, so they do not trigger
            // parsing or validation; the field initializers above hold the same values, so the
            // stored doubles agree with the text from the start.
            latitudeInput.text = "0.0";
            longitudeInput.text = "0.0";
            altitudeInput.text = "0.0";
            fovInput.text = "170.0";
            minAzimuthInput.text = "0.0";
            maxAzimuthInput.text = "360.0";
            minElevationInput.text = "0.0";
            maxElevationInput.text = "90.0";

            latitudeInput.onValueChanged.AddListener(delegate (string entry) {
                // On failure TryParse writes 0 into latitude, so the ternary replaces it with NaN
                // to tell bad text from a real zero; both "abc" and "" end up as NaN. The same
                // pattern repeats for every field below.
                latitude = double.TryParse(entry, out latitude) ? latitude : double.NaN;
                ValidateEntry(entry);
            });

            longitudeInput.onValueChanged.AddListener(delegate (string entry) {
                longitude = double.TryParse(entry, out longitude) ? longitude : double.NaN;
                ValidateEntry(entry);
            });

            altitudeInput.onValueChanged.AddListener(delegate (string entry) {
                altitude = double.TryParse(entry, out altitude) ? altitude : double.NaN;
                ValidateEntry(entry);
            });

            minAzimuthInput.onValueChanged.AddListener(delegate (string entry) {
                minAzimuth = double.TryParse(entry, out minAzimuth) ? minAzimuth : double.NaN;
                ValidateEntry(entry);
            });

            maxAzimuthInput.onValueChanged.AddListener(delegate (string entry) {
                maxAzimuth = double.TryParse(entry, out maxAzimuth) ? maxAzimuth : double.NaN;
                ValidateEntry(entry);
            });

            minElevationInput.onValueChanged.AddListener(delegate (string entry) {
                minElevation = double.TryParse(entry, out minElevation) ? minElevation : double.NaN;
                ValidateEntry(entry);
            });

            maxElevationInput.onValueChanged.AddListener(delegate (string entry) {
                maxElevation = double.TryParse(entry, out maxElevation) ? maxElevation : double.NaN;
                ValidateEntry(entry);
            });

            fovInput.onValueChanged.AddListener(delegate (string entry) {
                fov = double.TryParse(entry, out fov) ? fov : double.NaN;
                ValidateEntry(entry);
            });

            createStation.onClick.AddListener(CreateGroundStation);
        }

        /// <summary>
        /// Checks all eight stored values, not just the entry passed in, in the order latitude,
        /// longitude, altitude, fov, azimuth, elevation. It returns at the first failure, so fields
        /// after that one keep whatever colour they had; a latitude of 95 turns latitude red and
        /// disables the button without looking at longitude.
        /// </summary>
        private void ValidateEntry(string entry)
        {
            if (double.IsNaN(latitude) || !IsWithinBounds(latitude, -90, 90))
            {
                latitudeInput.textComponent.color = Color.red;
                createStation.interactable = false;
                return;
            }
            latitudeInput.textComponent.color = Color.black;

            if (double.IsNaN(longitude) || !IsWithinBounds(longitude, -180, 180))
            {
                longitudeInput.textComponent.color = Color.red;
                createStation.interactable = false;
                return;
            }
            longitudeInput.textComponent.color = Color.black;

            if (double.IsNaN(altitude) || !IsWithinBounds(altitude, 0, 10000))
            {
                altitudeInput.textComponent.color = Color.red;
                createStation.interactable = false;
                return;
            }
            altitudeInput.textComponent.color = Color.black;

            if (double.IsNaN(fov) || !IsWithinBounds(fov, 1, 180))
            {
                fovInput.textComponent.color = Color.red;
                createStation.interactable = false;
                return;
            }
            fovInput.textComponent.color = Color.black;

            // Each azimuth and elevation limit is checked on one side only: a minimum against 0
            // and a maximum against 360 or 90.
            if (double.IsNaN(minAzimuth) || minAzimuth < 0)
            {
                minAzimuthInput.textComponent.color = Color.red;
                createStation.interactable = false;
                return;
            }
            minAzimuthInput.textComponent.color = Color.black;

            if (double.IsNaN(maxAzimuth) || maxAzimuth > 360)
            {
                maxAzimuthInput.textComponent.color = Color.red;
                createStation.interactable = false;
                return;
            }
            maxAzimuthInput.textComponent.color = Color.black;

            if (double.IsNaN(minElevation) || minElevation < 0)
            {
                minElevationInput.textComponent.color = Color.red;
                createStation.interactable = false;
                return;
            }
            minElevationInput.textComponent.color = Color.black;

            if (double.IsNaN(maxElevation) || maxElevation > 90)
            {
                maxElevationInput.textComponent.color = Color.red;
                createStation.interactable = false;
                return;
            }
            maxElevationInput.textComponent.color = Color.black;

            // Reached only when every check above has passed.
            createStation.interactable = true;
        }

        /// <summary>
        /// Builds the record from the stored doubles, leaves id empty and takes planet from the
        /// planet the camera is currently showing.
        /// </summary>
        private void CreateGroundStation()
        {
            GSData data = new GSData
            {
                name = string.IsNullOrEmpty(nameInput.text) ? GetNextID() : nameInput.text,
                id = "",
                latitude = latitude,
                longitude = longitude,
                altitude = altitude,
                minAzimuth = minAzimuth,
                maxAzimuth = maxAzimuth,
                minElevation = minElevation,
                maxElevation = maxElevation,
                fov = fov,
                planet = CameraControl.CurrentPlanet.PlanetNumber,
                favourite = false,
                apiData = null
            };

            GroundStationManager.Instance.Load(data, false, true);
        }

        /// <summary>
        /// Returns a name one above the highest number among stations named GroundStation-N, or
        /// GroundStation-1 when none match. With stations GroundStation-2, GroundStation-7 and
        /// Custom, the candidate rises to 3, then to 8, giving GroundStation-8; lower gaps are not
        /// reused.
        /// </summary>
        private string GetNextID()
        {
            int intToCheckFrom = 1; // Minimum we want is 1, so start from 1 instead of 0

            List<GroundStation> groundStations = GroundStationManager.Instance.GroundStations;

            for (int i = 0; i < groundStations.Count; i++)
            {
                // The anchored pattern requires the whole name to be the prefix followed by
                // digits, so the text after the last hyphen that gets parsed below is all digits.
                if (Regex.Match(groundStations[i].gameObject.name, @"^GroundStation-[0-9]+$").Success)
                {
                    // Get the ground station's ID
                    int id = int.Parse(groundStations[i].name.Substring(groundStations[i].name.LastIndexOf("-", System.StringComparison.Ordinal) + 1));

                    // If it's greater or equal to intToCheckFrom, add +1, as there is one from base
                    if (id >= intToCheckFrom)
                    {
                        intToCheckFrom = id + 1;
                    }
                }
            }

            return "GroundStation-" + intToCheckFrom.ToString();
        }

        /// <summary>
        /// Both ends are inclusive, so a latitude of exactly -90 or 90 is accepted.
        /// </summary>
        private bool IsWithinBounds(double value, double lowerBound, double upperBound)
        {
            return value >= lowerBound && value <= upperBound;
        }
        #endregion
    }
}
