/*
 * Builds a Walker-style constellation from form fields: satellites are spread evenly over planes
 * that are equally spaced in right ascension, with a phase offset between planes. The create
 * button starts CreateConstellation as a coroutine. The coroutine reads every field once, loops
 * over planes and slots, and for each slot calls CreateSatellite, which builds a two-line element
 * set and loads it through SatelliteManager. After the loop it processes the overpass queue and
 * closes the panel.
 */
using Astro;
using EVRAFEN.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace EVRAFEN.ObjectCreation.Custom
{
    public class AddWalkerConstellation : MonoBehaviour
    {
        #region Fields
        [SerializeField] private InputField constellationNameInput;
        [SerializeField] private InputField numSatsInput;
        [SerializeField] private InputField numPlanesInput;
        [SerializeField] private InputField phasingInput;
        [SerializeField] private InputField inclinationInput;
        [SerializeField] private InputField altitudeInput;
        [SerializeField] private InputField eccentricityInput;
        [SerializeField] private InputField groundFOVInput;

        private const double defaultSpaceFov = 22.5;

        [SerializeField] private Toggle enableGroundSensorCones;
        [SerializeField] private Toggle enableTextLabels;
        [SerializeField] private Toggle enableOrbitLines;

        [SerializeField] private Button create;
        #endregion

        #region Methods
        private void Awake()
        {
            create.onClick.AddListener(delegate { StartCoroutine(CreateConstellation()); });
        }

        /// <summary>
        /// Altitude is measured from the planet radius, so the semi-major axis is Radius_Km plus
        /// altitude; the mean anomaly is wrapped with % 360 before it goes into the element line.
        /// </summary>
        private void CreateSatellite(string name, double altitude, double inclination, double rightAscension, double eccentricity, double argPerigee, double meanAnomaly, double fov)
        {
            // Get the current Julian Date
            System.DateTime epoch = JulianDate.Instance.TimeNow();

            Planet parentPlanet = CameraControl.CurrentPlanet;

            double semimajorAxis = parentPlanet.Radius_Km + altitude;

            SatData data = new()
            {
                name = name,
                line1 = TLEExtensions.CreateTLELine1(epoch),
                line2 = TLEExtensions.CreateTLELine2("0000", inclination, rightAscension, eccentricity, argPerigee, meanAnomaly%360, OrbitUtils.GetMeanMotionRevDay(semimajorAxis, Astro.Utils.Constants.MuKm), 56353, 7),
                groundFOV = fov,
                spaceFOV = defaultSpaceFov,
                planet = parentPlanet.PlanetNumber,
                model = 0,
                showGroundFOV = enableGroundSensorCones.isOn,
                hideOrbitLine = !enableOrbitLines.isOn,
                hideName = !enableTextLabels.isOn
            };

            SatelliteManager.Instance.Load(data, false, true, null);
        }


        /// <summary>
        /// Example: 24 satellites, 3 planes and phasing 1 give 8 satellites per plane and an
        /// inter-plane offset of 360 * 1 / 24 = 15 degrees. Plane 1 then gets RAAN 120, offset 15,
        /// slots at 0, 45, 90 and so on, and names numbered 9 to 16.
        /// </summary>
        private IEnumerator CreateConstellation()
        {
            // Read all parameters from the provided text inputs
            double numSats = double.Parse(numSatsInput.text);
            double numPlanes = double.Parse(numPlanesInput.text);
            double phasing = double.Parse(phasingInput.text);
            double inclination = double.Parse(inclinationInput.text);
            double altitude = double.Parse(altitudeInput.text);
            double eccentricity = double.Parse(eccentricityInput.text);
            double fov = double.Parse(groundFOVInput.text);


            // Calculate the number of satellites that should be placed on each plane
            double satsPerPlane = numSats / numPlanes;
            // Walker phasing is counted in units of 360 divided by the total number of satellites.
            double correctedPlanePhasing = 360 * phasing / numSats;

            string name = constellationNameInput.text;

            // Loop over over the number of orbital planes
            for (int i = 0; i < numPlanes; i++)
            {
                // Compute the RAAN for the orbital plane
                double raan = 360 * i / numPlanes;

                // Initial phasing for the plane's first satellite
                double ta = i * correctedPlanePhasing;

                // For each of the satellites to be placed on the plane
                for (int j = 0; j < satsPerPlane; j++)
                {
                    // Create the satellite
                    CreateSatellite(name == "" ? name : name + "-" + ((i * satsPerPlane) + j + 1).ToString(), altitude, inclination, raan, eccentricity, 360 * j / satsPerPlane, ta, fov);

                    // Yield after each satellite so the creation is spread over several frames
                    if (j % 1 == 0 || j == satsPerPlane - 1)
                    {
                        // Returning null suspends the coroutine until the next frame.
                        yield return null;
                    }
                }
            }

            // This runs only after the loops have loaded every satellite, so the call comes once
            // for the whole constellation rather than once for each satellite.
            OverPassController.Instance.ProcessPostQueueOverpasses();

            // Disable the panel
            gameObject.SetActive(false);
        }
        #endregion
    }
}
