/*
 * Keeps a screen-space UI label over a world point each time SetIconPosition is called, optionally
 * scaling it by distance and hiding it when behind the camera or occluded. Initialize must run
 * first, since it supplies the camera, text and colour; without a target the label tracks its own
 * transform position. SetIconPosition stores the camera-to-target vector and squared distance,
 * which SetSize and GetSqrDistFromCamera then read.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EVRAFEN.Utilities;

public class TrackingLabel : MonoBehaviour
{
    public Transform Target { get; private set; }
    /// <summary>
    /// Background alpha is this value times the 0-or-1 visibility, so a visible background is 0.85
    /// opaque.
    /// </summary>
    private const float labelBkgOpacity = 0.85f;
    private Color labelBkgColor = Color.black;
    private bool occludeWhenBehindOtherObjects = true;
    private bool scaleSizeByDistance = true;
    private Camera explodedCamera;

    [SerializeField] private RectTransform labelHolderUI;
    [SerializeField] private Image labelBkg;
    [SerializeField] private TextMeshProUGUI labelTextUI;
    private MeshRenderer targetMesh;

    private Vector3 targetPos;
    private Vector3 objToCam;
    private float objectSqrDistToCam;
    private bool labelInFrontOfCamera;
    [SerializeField] private LayerMask labelSelectIgnoreLayers;

    private const float minDistance = 0f;
    private const float maxDistance = 10f;
    private const float minSize = 0.5f;
    private const float maxSize = 1f;

    public void Initialize(string name, Color color, Camera explodedCamera, Transform target = null)
    {
        if (target != null)
        {
            Target = target;
            targetMesh = target.GetComponent<MeshRenderer>();
        }

        SetName(name);
        labelTextUI.color = color;
        labelBkg.color = new Color(labelBkg.color.r, labelBkg.color.g, labelBkg.color.b, labelBkgOpacity);
        this.explodedCamera = explodedCamera;
    }

    public void SetName(string name)
    {
        labelTextUI.text = name;
    }

    public void SetFontSize(int size)
    {
        labelTextUI.fontSize = size;
    }

    public void SetIconPosition()
    {
        targetPos = Target == null ? transform.position : targetMesh.bounds.center;
        objToCam = targetPos - explodedCamera.transform.position;
        // A positive dot product puts the target in front of the camera; otherwise the screen
        // position is left as it was and the label is hidden.
        labelInFrontOfCamera = Vector3.Dot(explodedCamera.transform.forward, objToCam) > 0f;
        objectSqrDistToCam = Vector3.SqrMagnitude(objToCam);
        if (scaleSizeByDistance) SetSize();
        if (labelInFrontOfCamera) labelHolderUI.position = explodedCamera.WorldToScreenPoint(targetPos);
        float labelOpacity = labelInFrontOfCamera && CheckIsUnoccluded(targetPos) ? 1f : 0f;

        labelBkg.color = new Color(labelBkg.color.r, labelBkg.color.g, labelBkg.color.b, labelOpacity * labelBkgOpacity);
        labelTextUI.color = new Color(labelTextUI.color.r, labelTextUI.color.g, labelTextUI.color.b, labelOpacity);
    }

    public void ToggleScaleWithDistance(bool shouldScaleWithDistance)
    {
        scaleSizeByDistance = shouldScaleWithDistance;
        // Turning scaling back on only takes effect at the next SetIconPosition.
        if (!shouldScaleWithDistance) transform.localScale = Vector3.one * maxSize;
    }

    private void SetSize()
    {
        // The distance passed is squared, so the 0–10 range applies to squared distance; Clamp
        // then holds the size to 0.5–1.
        float size = MathUtils.LinearTransform(objectSqrDistToCam, minDistance, maxDistance, maxSize, minSize);
        size = Mathf.Clamp(size, minSize, maxSize);
        transform.localScale = Vector3.one * size;
    }

    /// <summary>
    /// Returns the value from the last SetIconPosition call, or zero before the first.
    /// </summary>
    public float GetSqrDistFromCamera()
    {
        return objectSqrDistToCam;
    }

    private bool CheckIsUnoccluded(Vector3 labelWorldPos)
    {
        RaycastHit objHit;
        // The ~ inverts the mask, so the ignored layers are skipped by the linecast.
        bool didHitAnyObj = Physics.Linecast(explodedCamera.transform.position, labelWorldPos, out objHit, ~(int)labelSelectIgnoreLayers);

        // A hit on the target itself counts as visible.
        if (objHit.transform != null && objHit.transform == Target)
        {
            return true;
        }
        else
        {
            // Visible when nothing was hit, or when the hit is the label's own object.
            return !didHitAnyObj || objHit.transform == transform;
        }
    }
}
