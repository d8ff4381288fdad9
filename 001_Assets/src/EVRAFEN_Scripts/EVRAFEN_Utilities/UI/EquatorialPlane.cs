/*
 * Attaches a flat plane to the planet the camera is focused on, or to the planet of a focused
 * satellite or ground station, and centres and scales it under that planet's first child.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EquatorialPlane : MonoBehaviour
{
    private const int PlanetLayer = 8;
    private const int SatelliteLayer = 9;
    private const int GroundLayer = 10;

    private float ScaleVal = 1.15f;
    public Transform target;

    // Start is called before the first frame update
    void Start() {
        transform.gameObject.SetActive(false);
        // Turning 90 degrees about X lays the plane horizontal, and the settings flag then decides
        // whether it is shown.
        transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        gameObject.SetActive(EVRAFENSettings.ShowEquatorialPlane);
    }

    public void SetTarget(Transform newTarget) {
        // The layer of the camera's current target decides which planet's transform is used.
        int targetLayer = CameraControl.CurrentTarget.gameObject.layer;

        switch (targetLayer) {
            case PlanetLayer:
            target = CameraControl.CurrentTarget;
            break;
            case SatelliteLayer:
            target = CameraControl.CurrentTarget.GetComponent<Satellite>().PlanetTransform;
            break;
            case GroundLayer:
            target = CameraControl.CurrentTarget.GetComponent<GroundStation>().PlanetTransform;
            break;
        }

        // For any other layer, neither the target nor the parent changes, so the plane stays where
        // it was.
        if (targetLayer == PlanetLayer
            || targetLayer == SatelliteLayer
            || targetLayer == GroundLayer) {
            // Parenting under the first child with zero local position keeps the plane centred on
            // the planet as it moves.
            transform.parent = target.GetChild(0);
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one * 2f;
        }
    }
}
