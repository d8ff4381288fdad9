/*
 * Switches the scene into and out of an exploded diagnostics view for the satellite the camera
 * currently targets. The parameterless ToggleDiagnostics flips the shared
 * EvrafenSceneState.ExplodedMode flag and forwards it to the overload. On entry the overload locks
 * favourites and measure mode, hides the other satellites and the listed objects, dims the
 * planet's night-to-day fade and shows the satellite's telemetry. Exit waits for the explode
 * animation to collapse or reverse, and ExitDiagnostics restores the scene in that callback. Start
 * must run first, because it caches the planet renderer and its original fade value.
 */
using System;
using UnityEngine;
using EVRAFEN;

using Button = UnityEngine.UI.Button;

public class SatDiagnostics : MonoBehaviour
{
    public event Action<bool> OnToggleDiagnostics;

    /// <summary>
    /// Renderer of the planet transform's first child; its material's fade is lowered on entry and
    /// restored on exit.
    /// </summary>
    private Renderer planet;
    private const string nightToDayFade = "_NightToDayFade";
    private float originalNightToDayFade;

    private Satellite SelectedSat;
    [SerializeField] private ExplodedView explodedView;
    /// <summary>
    /// Local copy of the mode that the overload's early-return guard compares against.
    /// </summary>
    private bool isExplodedView = false;
    [SerializeField] private CameraControl MainCam;
    [SerializeField] private ExplodedViewCamera explodedCamera;

    [SerializeField] private GameObject explodedViewUI;
    [SerializeField] private GameObject backgroundCanvas;


    [SerializeField] private GameObject[] objectsToDisableInExplodedView;
    [SerializeField] private Button favouritesButton;
    private void Start()
    {
        planet = MainCam.PlanetTransform.GetChild(0).GetComponent<Renderer>();
        originalNightToDayFade = planet.material.GetFloat(nightToDayFade);
    }

    public void ToggleDiagnostics()
    {
        // The flag is inverted first so that the overload receives the new target state.
        EvrafenSceneState.ExplodedMode = !EvrafenSceneState.ExplodedMode;
        ToggleDiagnostics(EvrafenSceneState.ExplodedMode);
    }

    public void ToggleDiagnostics(bool explodedMode, bool shouldOpenLeftSidebar = true, bool shouldExplode = true)
    {
        // Asking for the state already recorded does nothing, so repeated calls with the same
        // value are harmless.
        if (isExplodedView == explodedMode)
            return;

        if (shouldOpenLeftSidebar)
            MainCanvas.Instance.ToggleContentLeft(MainCanvas.ToggleContentLeftSources.ExplodedView, explodedMode);

        // Both flags change before any animation starts, so on exit they already read false while
        // the collapse runs.
        EvrafenSceneState.ExplodedMode = isExplodedView = explodedMode;

        if (explodedMode)
        {
            OnToggleDiagnostics?.Invoke(true);

            SimpleFileBrowser.FileBrowser.HideDialog(true);

            favouritesButton.interactable = false;

            MeasureModeManager.Instance.ToggleMeasureMode(false);
            MeasureModeManager.Instance.MeasureModeToggle.SetIsOnWithoutNotify(false);
            MeasureModeManager.Instance.MeasureModeToggle.interactable = false;

            // SelectedSat is dereferenced just below, so a camera target must exist before
            // entering.
            SelectedSat = CameraControl.SatTarget;
            explodedView.SetCurrentSatellite(SelectedSat);
            MainCam.ExplodeView(true);
            explodedView.ToggleView(true);
            SelectedSat.ToggleMarkerText(false);
            SelectedSat.ToggleMarkerIcon(false);
            SatelliteManager.Instance.ToggleUnselectedSatellites(SelectedSat, false);
            explodedViewUI.SetActive(true);
            backgroundCanvas.SetActive(true);

            // 0.25 is the fade used while exploded; the value cached in Start is written back on
            // exit.
            planet.material.SetFloat(nightToDayFade, 0.25f);
            explodedCamera.gameObject.SetActive(true);
            explodedCamera.ResetZoom(true);

            for (int i = 0; i < objectsToDisableInExplodedView.Length; i++)
                objectsToDisableInExplodedView[i].SetActive(false);

            // A null or empty PrivedexID puts the systems window into its invalid-satellite state
            // with a message.
            bool hasSatID = (String.IsNullOrEmpty(SelectedSat.PrivedexID) == false);
            if (hasSatID)
                SystemsAndCommandsWindow.Instance.ToggleValidSatelliteUI(true, "");
            else 
                SystemsAndCommandsWindow.Instance.ToggleValidSatelliteUI(false, "Satellite has no ID, can not load data");
            SystemsAndCommandsWindow.Instance.SetCurrentSatellite(SelectedSat);
            SystemsAndCommandsWindow.Instance.SetListMode(SystemsAndCommandsWindow.ListMode.Telemetry);


            // With shouldExplode false, the view opens without starting the explode animation.
            if (shouldExplode)
                explodedView.StartExplode();
        }
        else
        {
            // An exit during an animation reverses that animation instead of starting a collapse.
            if (explodedView.IsAnimating)
            {
                explodedView.SwitchExplodeDirection(() =>
                {
                    // Cleanup runs only if the reversed animation ended moving inwards.
                    if (!explodedView.IsAnimatingOutwards)
                        ExitDiagnostics();
                });
            }
            else
            {
                // When nothing is animating, the view collapses first and the scene is restored
                // once the collapse completes.
                explodedView.StartCollapse(()=> 
                {
                    ExitDiagnostics();
                });
            }
        }
    }

    /// <summary>
    /// Restores what entry changed: the flags, listeners, camera, UI interactivity, satellite
    /// markers and visibility, the planet fade and the listed objects.
    /// </summary>
    private void ExitDiagnostics()
    {
        EvrafenSceneState.ExplodedMode = false;
        isExplodedView = false;

        // Listeners are told false before the cleanup, mirroring the true they received at the
        // start of entry.
        OnToggleDiagnostics?.Invoke(false);

        explodedCamera.LeaveExplodedView();
        favouritesButton.interactable = true;
        // Only the toggle's interactivity comes back; measure mode itself stays off after exit.
        MeasureModeManager.Instance.MeasureModeToggle.interactable = true;

        explodedCamera.ResetZoom(false);
        MainCam.QuickExplodeView(false);

        explodedView.ToggleView(false);
        SelectedSat.ToggleMarkerText(true);
        SelectedSat.ToggleMarkerIcon(true);
        SatelliteManager.Instance.ToggleUnselectedSatellites(SelectedSat, true);
        // Cleared only after the marker and satellite-visibility calls above, which need it.
        SelectedSat = null;
        explodedViewUI.SetActive(false);
        backgroundCanvas.SetActive(false);
        explodedCamera.gameObject.SetActive(false);
        planet.material.SetFloat(nightToDayFade, originalNightToDayFade);

        for (int i = 0; i < objectsToDisableInExplodedView.Length; i++)
            objectsToDisableInExplodedView[i].SetActive(true);
    }
}
