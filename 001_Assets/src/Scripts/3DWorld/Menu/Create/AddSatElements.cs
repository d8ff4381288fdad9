/*
 * Builds a custom satellite from classical orbital elements typed into a Unity form, checking each
 * entry as it is typed. Awake fills in default text and links each field's change event to
 * ValidateEntry with its InputType, and links the create button to CreateSatellite. OnEnable takes
 * the planet from CameraControl and resets the fields each time the panel is shown. ValidateEntry
 * parses the typed text into the matching double field and colours the field, and it enables the
 * button only when that entry is in range, every field's text passes AllEntriesValid and the
 * perigee check in ValidateParameter holds. CreateSatellite packs the cached values into a SatData
 * with two-line element strings, hands it to SatelliteManager, and then hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Astro;
using System;
using EVRAFEN.Utilities;

namespace EVRAFEN.ObjectCreation.Custom
{
    internal class AddSatElements : MonoBehaviour
    {
        /// <summary>
        /// Set in OnEnable and read by every bounds check on the semi-major axis, so it must be set
        /// before any of those checks can run.
        /// </summary>
        private Planet currentPlanet;
        [SerializeField] private InputField nameInput;
        [SerializeField] private InputField semimajorInput;
        [SerializeField] private InputField eccentricityInput;
        [SerializeField] private InputField inclinationInput;
        [SerializeField] private InputField raanInput;
        [SerializeField] private InputField argPerigeeInput;
        [SerializeField] private InputField meanAnomInput;
        [SerializeField] private Toggle showName;
        [SerializeField] private Toggle showOrbit;
        [SerializeField] private InputField groundFovInput;

        /// <summary>
        /// These hold the last value parsed from each field, not a confirmed valid one: a failed
        /// double.TryParse writes 0 into its out field.
        /// </summary>
        private double semiMajorAxis;
        private double eccentricity;
        private double inclination;
        private double rightAscension;
        private double argPerigee;
        private double meanAnomaly;
        /// <summary>
        /// Starts at 90 to match the default text in the ground FOV field, so the value is right
        /// even if that field is never edited.
        /// </summary>
        private double groundFov = 90;

        /// <summary>
        /// The space FOV is fixed and not editable. It is copied into every SatData built here.
        /// </summary>
        private const double spaceFov = 22.5;
        /// <summary>
        /// Used only by ValidateParameter to mark a perigee that is too low, which is distinct from
        /// the red used for an unparseable or out-of-range entry.
        /// </summary>
        private readonly Color orange = new(1f, 0.3f, 0f);

        [SerializeField] private SatelliteButtonPanel buttonPanel;

        private SatData data;

        [SerializeField] private Button createSat;

        /// <summary>
        /// Tells ValidateEntry which field to parse into and which bounds to apply.
        /// </summary>
        private enum InputType
        {
            SemiMajorAxis,
            Eccentricity,
            Inclination,
            RightAscension,
            ArgumentOfPerigee,
            MeanAnomaly,
            GroundFOV
        }


        private void Awake()
        {
            // The text is set before any listener is added, so these assignments do not run
            // ValidateEntry, which would read currentPlanet before it is set.
            semimajorInput.text = "7000";
            eccentricityInput.text = "0.0";
            inclinationInput.text = "0.0";
            raanInput.text = "0.0";
            meanAnomInput.text = "0.0";
            argPerigeeInput.text = "0.0";
            groundFovInput.text = "90.0";
            
            semimajorInput.onValueChanged.AddListener(delegate (string entry) { ValidateEntry(entry, InputType.SemiMajorAxis); });
            eccentricityInput.onValueChanged.AddListener(delegate (string entry) { ValidateEntry(entry, InputType.Eccentricity); });
            inclinationInput.onValueChanged.AddListener(delegate (string entry) { ValidateEntry(entry, InputType.Inclination); });
            raanInput.onValueChanged.AddListener(delegate (string entry) { ValidateEntry(entry, InputType.RightAscension); });
            argPerigeeInput.onValueChanged.AddListener(delegate (string entry) { ValidateEntry(entry, InputType.ArgumentOfPerigee); });
            meanAnomInput.onValueChanged.AddListener(delegate (string entry) { ValidateEntry(entry, InputType.MeanAnomaly); });
            groundFovInput.onValueChanged.AddListener(delegate (string entry) { ValidateEntry(entry, InputType.GroundFOV); });
            createSat.onClick.AddListener(CreateSatellite);
        }

        private void OnEnable()
        {
            // This must come first, because the text changes below can run ValidateEntry, which
            // reads currentPlanet.Radius.
            currentPlanet = CameraControl.CurrentPlanet;
            // The default is the lowest semi-major axis the bounds allow. For example, a radius of
            // 6371 gives 6571.
            semimajorInput.text = $"{currentPlanet.Radius + 200}";
            eccentricityInput.text = "0.0";
            inclinationInput.text = "0.0";
            raanInput.text = "0.0";
            meanAnomInput.text = "0.0";
            argPerigeeInput.text = "0.0";
            groundFovInput.text = "90.0";
        }

        /// <summary>
        /// Each case writes its parsed value straight into its field through out, so the field is
        /// updated even when the value is then rejected as out of range.
        /// </summary>
        private void ValidateEntry(string entry, InputType inputType)
        {
            switch (inputType)
            {
                case InputType.SemiMajorAxis:
                    if (!double.TryParse(entry, out semiMajorAxis))
                    {
                        semimajorInput.textComponent.color = Color.red;
                        createSat.interactable = false;
                        return;
                    }

                    // The lower bound truncates radius plus 200. For example, a radius of 6371.8
                    // gives 6571, and the upper bound is 100000.
                    if (IsWithinBounds(semiMajorAxis,Math.Truncate((currentPlanet.Radius + 200)), 100000))
                    {
                        // ValidateParameter is called first here, so it always recolours both the
                        // semi-major axis and eccentricity fields. In the later cases, && stops at
                        // a false AllEntriesValid and leaves those colours as they were.
                        createSat.interactable = ValidateParameter() && AllEntriesValid();
                        return;
                    }

                    semimajorInput.textComponent.color = Color.red;
                    createSat.interactable = false;
                    break;
                case InputType.Eccentricity:
                    if (!double.TryParse(entry, out eccentricity))
                    {
                        eccentricityInput.textComponent.color = Color.red;
                        createSat.interactable = false;
                        return;
                    }

                    // Eccentricity must stay below 1, which keeps the orbit a closed ellipse, and
                    // 0 gives a circle.
                    if (IsWithinBounds(eccentricity, 0, 0.99999999))
                    {
                        createSat.interactable = ValidateParameter() && AllEntriesValid();
                        return;
                    }

                    eccentricityInput.textComponent.color = Color.red;
                    createSat.interactable = false;
                    break;
                case InputType.Inclination:
                    if (!double.TryParse(entry, out inclination))
                    {
                        inclinationInput.textComponent.color = Color.red;
                        createSat.interactable = false;
                        return;
                    }

                    // Both ends are inclusive, so 0 and 180 are accepted, as 0 and 360 are for the
                    // three angles below.
                    if (IsWithinBounds(inclination, 0, 180))
                    {
                        inclinationInput.textComponent.color = Color.black;
                        createSat.interactable = AllEntriesValid() && ValidateParameter();
                        break;
                    }

                    inclinationInput.textComponent.color = Color.red;
                    createSat.interactable = false;
                    break;
                case InputType.RightAscension:
                    if (!double.TryParse(entry, out rightAscension))
                    {
                        raanInput.textComponent.color = Color.red;
                        createSat.interactable = false;
                        return;
                    }

                    if (IsWithinBounds(rightAscension, 0, 360))
                    {
                        raanInput.textComponent.color = Color.black;
                        createSat.interactable = AllEntriesValid() && ValidateParameter();
                        break;
                    }

                    raanInput.textComponent.color = Color.red;
                    createSat.interactable = false;
                    break;
                case InputType.ArgumentOfPerigee:
                    if (!double.TryParse(entry, out argPerigee))
                    {
                        argPerigeeInput.textComponent.color = Color.red;
                        createSat.interactable = false;
                        return;
                    }
                    if (IsWithinBounds(argPerigee, 0, 360))
                    {
                        argPerigeeInput.textComponent.color = Color.black;
                        createSat.interactable = AllEntriesValid() && ValidateParameter();
                        break;
                    }

                    argPerigeeInput.textComponent.color = Color.red;
                    createSat.interactable = false;
                    break;
                case InputType.MeanAnomaly:
                    if (!double.TryParse(entry, out meanAnomaly))
                    {
                        meanAnomInput.textComponent.color = Color.red;
                        createSat.interactable = false;
                        return;
                    }
                    if (IsWithinBounds(meanAnomaly, 0, 360))
                    {
                        meanAnomInput.textComponent.color = Color.black;
                        createSat.interactable = AllEntriesValid() && ValidateParameter();
                        break;
                    }

                    meanAnomInput.textComponent.color = Color.red;
                    createSat.interactable = false;
                    break;
                case InputType.GroundFOV:
                    if (!double.TryParse(entry, out groundFov))
                    {
                        groundFovInput.textComponent.color = Color.red;
                        createSat.interactable = false;
                        return;
                    }
                    // The ground field of view must lie between 1 and 179 inclusive.
                    if (IsWithinBounds(groundFov, 1, 179))
                    {
                        groundFovInput.textComponent.color = Color.black;
                        createSat.interactable = AllEntriesValid() && ValidateParameter();
                        break;
                    }

                    groundFovInput.textComponent.color = Color.red;
                    createSat.interactable = false;
                    break;
            }
        }

        private void CreateSatellite()
        {
            // Get the current Julian Date.
            DateTime jd = JulianDate.Instance.TimeNow();

            // The element values come from the cached doubles, not from the text. The button can
            // only be pressed after a validation pass has accepted all of them.
            data = new SatData
            {
                // Add in the satellite name.
                name = nameInput.text,

                // Calculate the TLEs.
                line1 = TLEExtensions.CreateTLELine1(jd),
                line2 = TLEExtensions.CreateTLELine2("0000", inclination, rightAscension, eccentricity, argPerigee,
                    meanAnomaly, OrbitUtils.GetMeanMotionRevDay(semiMajorAxis, Astro.Utils.Constants.MuKm), 56353, 7),

                groundFOV = groundFov,
                spaceFOV = spaceFov,

                // Set the parent planet.
                planet = currentPlanet.PlanetNumber,

                // Use the selected model.
                model = buttonPanel.GetSelected(),

                hideOrbitLine = !showOrbit.isOn,
                hideName = !showName.isOn
            };

            // The built data is passed on and this form keeps no further link to the new
            // satellite.
            SatelliteManager.Instance.Load(data, false, true, null);

            // Hiding the panel means the next activation runs OnEnable again, which resets every
            // field.
            gameObject.SetActive(false);
        }

        private bool IsWithinBounds(double value, double lowerBound, double upperBound)
        {
            // Both bounds are inclusive.
            return value >= lowerBound && value <= upperBound;
        }

        // Every entry reads as a number within the range its check above gives it
        private bool AllEntriesValid()
        {
            // This re-parses each field's current text instead of trusting the cached doubles, so
            // one bad field blocks the button whichever field was last edited.
            return IsValidEntry(semimajorInput, Math.Truncate(currentPlanet.Radius + 200), 100000) && IsValidEntry(eccentricityInput, 0, 0.99999999)
                && IsValidEntry(inclinationInput, 0, 180) && IsValidEntry(raanInput, 0, 360) && IsValidEntry(argPerigeeInput, 0, 360)
                && IsValidEntry(meanAnomInput, 0, 360) && IsValidEntry(groundFovInput, 1, 179);
        }

        private bool IsValidEntry(InputField input, double lowerBound, double upperBound)
        {
            // Returns false when the text does not parse or when it parses to a value outside the
            // inclusive range.
            return double.TryParse(input.text, out double value) && IsWithinBounds(value, lowerBound, upperBound);
        }

        /// <summary>
        /// The closest approach of the orbit, a(1 − e), must be at least the truncated radius plus
        /// 200. For example, with a = 7000 and e = 0.1 the perigee is 6300, and for a radius of
        /// 6371 the limit is 6571, so the check fails. This uses the cached doubles rather than the
        /// field text.
        /// </summary>
        private bool ValidateParameter()
        {
            if ((semiMajorAxis * (1 - eccentricity)) >= Math.Truncate((currentPlanet.Radius) + 200))
            {
                semimajorInput.textComponent.color = Color.black;
                eccentricityInput.textComponent.color = Color.black;
                return true;
            }

            // Orange marks a perigee that is too low while both values are each within their own
            // ranges.
            semimajorInput.textComponent.color = orange;
            eccentricityInput.textComponent.color = orange;
            return false;
        }
    }
}
