using UnityEngine;
using UnityEngine.UI;

public class SatelliteEcefToggle : MonoBehaviour
{
    void Start()
    {
        var selfButton = GetComponent<Button>();
        selfButton.onClick.AddListener(() => {
            Toggle();
        });
    }

    private void Toggle()
    {
        CameraControl.SatTarget.ChangeOrbit();   // Orbit mode switched from ECI to ECEF or ECEF to ECI
    }
}
