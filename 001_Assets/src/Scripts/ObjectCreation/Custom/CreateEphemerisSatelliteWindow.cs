/*
 * Lets the user pick an ephemeris file, previews it, and turns its parsed segments into a new
 * satellite through the satellite manager. Awake wires the path and create buttons. OnEnable
 * clears the path and calls Refresh, which parses the file, fills the labels, or shows "N/A" on
 * any error and disables the create button. Choosing a file in the browser sets the path and calls
 * Refresh again. Create reads the cached ephemerides list, so it depends on the last Refresh
 * having parsed at least one segment, which the create button's interactable state reflects.
 */
using Astro.DataTypes;
using SimpleFileBrowser;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace EVRAFEN.ObjectCreation.Custom
{
    public class CreateEphemerisSatelliteWindow : MonoBehaviour
    {
        private readonly string[] ephemerisFileExtensions = new string[]
        {
            ".oem",
            ".e",
            ".ffephem"
        };

        /// <summary>
        /// Set by Refresh and null after a failed parse; Create indexes its first element.
        /// </summary>
        private List<Ephemeris> ephemerides;

        [Header("Active UI Elements")]
        [SerializeField] private Button pathButton;
        [SerializeField] private Button createButton;
        [SerializeField] private Toggle showNameToggle;
        [SerializeField] private Toggle showOrbitToggle;
        [SerializeField] private Toggle jumpToEpochCheckBox;


        [Header("Passive UI Elements")]
        private Tooltip pathTextTooltip;
        [SerializeField] private Text pathText;
        [SerializeField] private Text nameText;
        [SerializeField] private Text startText;
        [SerializeField] private Text stopText;
        [SerializeField] private Text pointCountText;

        private string path = string.Empty;

        private void Awake()
        {
            pathTextTooltip = pathText.GetComponent<Tooltip>();

            pathButton.onClick.AddListener(() => OpenFileBrowser());
            createButton.onClick.AddListener(() => Create());
        }

        private void OnEnable()
        {
            // Drops any earlier selection each time the window opens, before the labels are
            // rebuilt.
            path = string.Empty;
            Refresh();
        }

        private void Refresh()
        {
            // path text
            pathText.text = string.IsNullOrEmpty(path) ? "N/A" : System.IO.Path.GetFileName(path);
            pathTextTooltip.toolTipText = string.IsNullOrEmpty(path) ? null : path;

            // ephemeris display
            try
            {
                ephemerides = Ephemeris.ParseFromFile(path);

                nameText.text = ephemerides[0].Name;
                startText.text = ephemerides[0].StartTime.ToIso8601();
                stopText.text = ephemerides[0].StopTime.ToIso8601();
                // The count is taken over all segments merged by Consolidate, while the name and
                // times above come only from the first segment.
                pointCountText.text = Ephemeris.Consolidate(ephemerides.ToArray()).Count.ToString();
            }
            catch
            {
                // Any exception lands here, including the index error when ParseFromFile returns
                // an empty list.
                ephemerides = null;
                nameText.text = startText.text = stopText.text = pointCountText.text = "N/A";
            }

            // create button interactability
            createButton.interactable = ephemerides?.Count > 0;
        }

        private void Create()
        {
            if (jumpToEpochCheckBox.isOn)
            {
                // Moves the clock to the first segment's start before the satellite is loaded.
                TimeControls.Instance.SetToTime(ephemerides[0].StartTime);
            }

            SatData satData = new SatData();

            // These two element lines are fixed and do not come from the file; the ephemerides are
            // passed to Load separately.
            satData.line1 = "1 25544U 98067A   22220.04855546  .00004648  00000+0  88562-4 0  9999";
            satData.line2 = "2 25544  51.6441  79.6770 0005273  96.4567  56.3073 15.50264103353229";

            satData.name = $"{ephemerides[0].Name} (Ephemeris)";
            satData.planet = (int)ephemerides[0].CentralBody;

            // FOV
            const double groundFov = 90;
            const double spaceFov = 22.5;
            satData.groundFOV = groundFov;
            satData.spaceFOV = spaceFov;

            satData.model = 0;
            satData.hideName = !showNameToggle.isOn;
            satData.hideOrbitLine = !showOrbitToggle.isOn;


            SatelliteManager.Instance.Load(satData, false, true, ephemerides);

            // Hides the window after loading; reopening it runs OnEnable and clears the path.
            gameObject.SetActive(false);
        }

        #region SimpleFileBrowser
        private void OpenFileBrowser()
        {

            FileBrowser.SetFilters(false, new FileBrowser.Filter("Ephemeris files", ephemerisFileExtensions));
            FileBrowser.ShowLoadDialog(
                (paths) =>
                {
                    // Only the first returned path is used.
                    path = paths[0];
                    Refresh();

                },
                null,
                FileBrowser.PickMode.Files,
                false, false, SaveDataPaths.Documents, null, "Load Ephemeris Data", "Select", "Loading this file will overwrite the current data.");
        }

        #endregion
    }
}
