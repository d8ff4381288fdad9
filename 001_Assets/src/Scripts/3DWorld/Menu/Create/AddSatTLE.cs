/*
 * Builds a satellite from a name, a pair of TLE lines and a ground field of view entered in a
 * form, then passes it to SatelliteManager and hides the form. Each field is re-validated when its
 * editing ends, and ValidateFOV stores the parsed field of view in a shared field that
 * CreateSatellite reads later.
 */
using UnityEngine;
using UnityEngine.UI;
using Zeptomoby.OrbitTools;
using EVRAFEN.Utilities;

namespace EVRAFEN.ObjectCreation.Custom
{
    public class AddSatTLE : MonoBehaviour
    {
        #region Fields
        [SerializeField] private InputField nameInput;
        [SerializeField] private InputField groundFOVInput;
        [SerializeField] private InputField lineOneInput;
        [SerializeField] private InputField lineTwoInput;
        [SerializeField] private Toggle showName;
        [SerializeField] private Toggle showOrbit;
        [SerializeField] private Button createSat;
        private SatData data;

        [SerializeField] private Text errorMessage;

        [SerializeField] private SatelliteButtonPanel buttonPanel;

        private double fov;


        private void Awake()
        {
            // Each listener sets interactable from its own checks alone, so the button's state
            // follows whichever field was edited last.
            nameInput.onEndEdit.AddListener(delegate (string entry) { createSat.interactable = ValidateName(entry) && ValidateTLE(lineOneInput.text, lineTwoInput.text); });
            lineOneInput.onEndEdit.AddListener(delegate (string lineOne) { createSat.interactable = ValidateTLE(lineOne, lineTwoInput.text); });
            lineTwoInput.onEndEdit.AddListener(delegate (string lineTwo) { createSat.interactable = ValidateTLE(lineOneInput.text, lineTwo); });
            groundFOVInput.onEndEdit.AddListener(delegate (string entry) { createSat.interactable = ValidateFOV(entry) && ValidateTLE(lineOneInput.text, lineTwoInput.text); });
            createSat.onClick.AddListener(CreateSatellite);

            data = new SatData
            {
                name = "No Name",
                line1 = "1 25544U 98067A   17235.96491645  .00000504  00000 - 0  14863 - 4 0  9997",
                line2 = "2 25544  51.6378  10.4473 0004967 171.1019 343.0877 15.54186924 72299"
            };
        }

        #endregion


        #region Methods

        private void CreateSatellite()
        {
            // fov is only set by ValidateFOV, so it is still 0 if that field was never edited or
            // failed to parse; 0 is treated like an empty entry and becomes 90.
            if (fov == 0) fov = 90;

            // The toggles say what to show, while the record stores what to hide, so both are
            // negated.
            data = new SatData
            {
                name = nameInput.text,
                line1 = lineOneInput.text,
                line2 = lineTwoInput.text,
                groundFOV = fov,
                hideOrbitLine = !showOrbit.isOn,
                hideName = !showName.isOn,
                planet = CameraControl.CurrentPlanet.PlanetNumber,
                model = buttonPanel.GetSelected()
            };

            SatelliteManager.Instance.Load(data, false, true, null);
            gameObject.SetActive(false);
        }


        private bool ValidateName(string name)
        {
            // The name is checked against the TLE library's format rule for a title line.
            if (Tle.IsValidFormat(name, Tle.Line.Zero))
            {
                nameInput.textComponent.color = Color.black;
                return true;
            }

            nameInput.textComponent.color = Color.red;
            return false;
        }

        private bool ValidateTLE(string lineOne, string lineTwo)
        {
            // An empty line returns before the checker runs, so the error text from the previous
            // check stays on screen.
            if (string.IsNullOrEmpty(lineOne) || string.IsNullOrEmpty(lineTwo)) return false;

            bool valid = TLEExtensions.IsValidTLE(ref lineOne, ref lineTwo, out string errorString);

            errorMessage.text = errorString;

            return valid;
            
        }

        /// <summary>
        /// An empty entry means the default of 90 and is accepted. Any other entry must parse and
        /// lie in 1 to 179 inclusive, so 180 or "abc" turns the field red.
        /// </summary>
        private bool ValidateFOV(string entry)
        {
            if (string.IsNullOrEmpty(entry))
            {
                fov = 90;
                groundFOVInput.textComponent.color = Color.black;
                return true;
            }
            
            if (double.TryParse(entry, out fov))
            {
                if (fov >= 1 && fov <= 179)
                {
                    groundFOVInput.textComponent.color = Color.black;
                    return true;
                }
            }

            groundFOVInput.textComponent.color = Color.red;
            return false;
        }
        #endregion
    }
}
