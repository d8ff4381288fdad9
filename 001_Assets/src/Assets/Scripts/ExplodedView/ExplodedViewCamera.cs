/*
 * Keeps a secondary camera matched to the main camera's pose around the current target, scaled
 * down, and turns left clicks over the viewport into part-selection events. Awake hooks
 * UpdateTransform to CameraControl's late-update event and OnDestroy unhooks it. UpdateTransform
 * reads the main camera control that Start fetches from HudManager. A click that misses the
 * clickable layer raises a null selection, but only while a part is selected. ResetZoom and
 * LeaveExplodedView start and stop a field-of-view tween back to 60.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Camera))]
public class ExplodedViewCamera : MonoBehaviour
{
    [SerializeField] private ExplodedView ExplodedViewSingleton;

    private Camera cam;
    private CameraControl mainCamControl;

    private const int clickableLayer = 15;
    /// <summary>
    /// Only bit 15 is set (value 32768), so the raycast ignores every other layer.
    /// </summary>
    private readonly int clickableLayermask = (1 << clickableLayer);
    private const float raycastDistance = 100;

    private const float viewTransitionSpeed = 7.0f;

    public const float VisualScale = 0.01f;

    internal event UnityEngine.Events.UnityAction<Transform> OnPartSelected;

    private void Awake()
    {
        cam = GetComponent<Camera>();
        CameraControl.OnLateUpdate += UpdateTransform;
    }

    private void Start()
    {
        mainCamControl = HudManager.Instance.mainCamera;
    }

    private void OnDestroy()
    {
        CameraControl.OnLateUpdate -= UpdateTransform;
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0) && UIViewportDetection.Instance.IsOverViewport)
        {
            if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, raycastDistance, clickableLayermask) && hit.collider.gameObject.layer == clickableLayer)
            {
                OnPartSelected?.Invoke(hit.transform);
            }
            else if (ExplodedViewSingleton.SelectedPart != null)
            {
                OnPartSelected?.Invoke(null);
            }
        }
    }

    private void UpdateTransform()
    {
        if (CameraControl.CurrentTarget != null)
        {
            // Example: main camera 10 units from the target with Scale 1 gives 10 / (1 * 0.01) =
            // 1000 units here.
            transform.position = (mainCamControl.transform.position - CameraControl.CurrentTarget.position) / (CameraControl.Scale * VisualScale);
            transform.rotation = mainCamControl.transform.rotation;
        }
    }

    public void ResetZoom(bool instant)
    {
        if (instant)
        {
            cam.fieldOfView = 60f;
        }
        else
        {
            StartCoroutine(ResetZoomLerp());
        }
    }

    private System.Collections.IEnumerator ResetZoomLerp()
    {
        float t = 0f;
        float startingValue = cam.fieldOfView;

        while (t < 1)
        {
            cam.fieldOfView = Mathf.Lerp(startingValue, 60, t);
            // At speed 7 the tween takes about 1/7 of a second, whatever the frame rate.
            t += Time.deltaTime * viewTransitionSpeed;
            yield return null;
        }
    }

    public void LeaveExplodedView()
    {
        ExplodedViewSingleton.HidePartInfoBox();
        // Halts a running zoom tween so it stops changing the field of view after leaving.
        StopAllCoroutines();
    }
}
