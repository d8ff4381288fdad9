/*
 * Keeps a UI cursor over a target's screen position as seen by the active camera, main or star,
 * and spins it; the Set methods switch cameras.
 */
using UnityEngine;
using UnityEngine.UI;

public class TargetCursor : MonoBehaviour
{
    private RectTransform rect;
    public Transform Target;
    /// <summary>
    /// Parking position used when the target is behind the camera.
    /// </summary>
    private readonly Vector3 Out = new Vector3(0, -100, -10);
    private Vector3 pos;

    private Camera starCamera;
    private Camera mainCamera;
    private Camera activeCamera;

    // Start is called before the first frame update
    void Start()
    {
        rect = GetComponent<RectTransform>();

        mainCamera = Camera.main;

        starCamera = mainCamera.GetComponent<CameraControl>().StarCamera;

        activeCamera = mainCamera;
    }

    public void SetStarCamera()
    {
        activeCamera = starCamera;
    }

    public void SetMainCamera()
    {
        activeCamera = mainCamera;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (Target != null)
        {
            pos = activeCamera.WorldToScreenPoint(Target.position);
        }
        // Negative z means behind the camera; with a null Target, pos keeps its last value.
        if (pos.z < 0)
        {
            rect.position = Out;
        }
        else
        {
            pos.z = 0;
            rect.position = pos;
        }

        // Spins 15 degrees per second about the screen axis.
        rect.Rotate(Vector3.forward * Time.deltaTime * 15.0f);
    }
}
