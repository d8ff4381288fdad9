/*
 * Keeps the satellite info window's edit controls in step with the camera's target satellite and
 * with exploded view. On enable it records whether that satellite is propagated from ephemerides,
 * subscribes to diagnostics toggles, and refreshes the edit toggle and the first two tabs. On
 * disable it hides the edit dialogue and unsubscribes. The edit toggle shows and hides the
 * dialogue, and closing the dialogue turns the toggle back off.
 */
using UnityEngine;

public class SatelliteInfoWindow : MonoBehaviour
{
	/// <summary>
	/// Cached in OnEnable and reused each time diagnostics toggle, so it reflects the target
	/// satellite as of the last enable.
	/// </summary>
	private bool isEphemeris;
	[SerializeField] private EVRAFEN.UIComponents.ToggleButtonIcon editToggle;
	[SerializeField] private EditSatElements editSatelliteDialogue;


    private void Awake()
    {
        // The toggle's new value goes straight to SetActive, so on shows the dialogue and off
        // hides it.
        editToggle.onValueChanged.AddListener(editSatelliteDialogue.gameObject.SetActive);
		editSatelliteDialogue.OnClose += () =>
				{
					// Stops the toggle from staying on after the dialogue closes itself.
					editToggle.isOn = false;
				};
    }

    private void OnEnable()
    {
        MainCanvas.Instance.SatDiagnostics.OnToggleDiagnostics += SetEditToggleInteractable;
        
        // Must be set before Refresh, which reads it through SetEditToggleInteractable.
        isEphemeris = CameraControl.SatTarget.PropagationType == Satellite.Propagation.Ephemeris;
        Refresh();
    }

    private void OnDisable()
    {
        editSatelliteDialogue.gameObject.SetActive(false);
        
        // Pairs with the subscription in OnEnable so that repeated enables do not stack handlers.
        MainCanvas.Instance.SatDiagnostics.OnToggleDiagnostics -= SetEditToggleInteractable;
    }

    private void SetEditToggleInteractable(bool isExplodedMode)
    {
        var tooltipText = "Edit this satellite";
        // Exploded view is checked first, so its tooltip wins when both conditions hold; either
        // one makes the toggle non-interactable.
        if (isExplodedMode)
        {
            editToggle.isOn = false;
            tooltipText = "Satellite cannot be edited while in Exploded View";
        }
        else if (isEphemeris)
        {
            tooltipText = "Ephemeris data is read-only";
        }
        editToggle.interactable = !isExplodedMode && !isEphemeris;
        editToggle.SetTooltip(tooltipText);
        editToggle.SetTooltipWhenToggled("Cancel editing");
    }

    private void Refresh()
    {
        SetEditToggleInteractable(EvrafenSceneState.ExplodedMode);
        
        // Tabs 0 and 1 are disabled for ephemeris satellites and enabled otherwise.
        GetComponent<SatInfo.InfoWindow>().SetTabEnabled(0, !isEphemeris);     // Primary Info tab
        GetComponent<SatInfo.InfoWindow>().SetTabEnabled(1, !isEphemeris);     // Maneuvers tab
    }
}
