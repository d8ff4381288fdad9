/*
 * Projects the cursor over a RawImage that shows a render texture into local coordinates of that
 * texture's camera view. A trigger transform follows the cursor, and a click marker shows while
 * the left button is held. Each frame, UpdateOverpassInputArea refreshes the image's rectangle,
 * then Update normalizes the cursor within it and scales by camera extents that Start measures
 * once.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverpassButtonInteraction : MonoBehaviour
{
    [SerializeField] private Camera OverpassRenderTextureCamera;
    [SerializeField] private RawImage RTImage;
    [SerializeField] private Transform FakeMouseClick;
    [SerializeField] private Transform FakeMouseTrigger;

    private Vector3[] Corners = new Vector3[4];
    private Vector2 RTImageSize = Vector2.zero;
    private Rect NewRect;
    private Vector2 MouseScaledCoord = Vector3.zero;
    private Vector2 MouseTriggerPos = Vector3.zero;
    private float ScaledCamWidth;
    private float ScaledCamHeight;
    private bool IsInsideOverpass = false;

    void Start()
    {
        // Save to float camera width and camera length. (Change these if you need changes when screen resolution changes)
        Vector3 worldPointFromScreenPointMin = OverpassRenderTextureCamera.ScreenToWorldPoint(Vector3.zero);
        Vector3 worldPointFromScreenPointMax = OverpassRenderTextureCamera.ScreenToWorldPoint(new Vector3(OverpassRenderTextureCamera.pixelWidth, OverpassRenderTextureCamera.pixelHeight, 0f));
        // The camera's visible width and height in world units, taken between the bottom-left and
        // top-right pixel corners of the view.
        ScaledCamWidth = worldPointFromScreenPointMax.x - worldPointFromScreenPointMin.x;
        ScaledCamHeight = worldPointFromScreenPointMax.y - worldPointFromScreenPointMin.y;

        // The marker stays hidden until a left press lands inside the image.
        FakeMouseClick.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        UpdateOverpassInputArea();
        if (NewRect.Contains(Input.mousePosition))
        {
            if(!IsInsideOverpass)
            {
                IsInsideOverpass = true;
            }
            // Convert mouse position into scaled Mouse position 
            MouseScaledCoord.x = (Input.mousePosition.x - Corners[0].x) / (Corners[2].x - Corners[0].x);
            // This normalizes the cursor to 0..1 across the image. With corners at x 100 and 500
            // and the mouse at 300, x becomes 0.5.
            MouseScaledCoord.y = (Input.mousePosition.y - Corners[0].y) / (Corners[2].y - Corners[0].y);

            // This recenters on zero. With a width of 10, 0.5 maps to 0, and 0 maps to -5 at the
            // left edge.
            MouseTriggerPos.x = (MouseScaledCoord.x * ScaledCamWidth) - (ScaledCamWidth / 2.0f);
            MouseTriggerPos.y = (MouseScaledCoord.y * ScaledCamHeight) - (ScaledCamHeight / 2.0f);

            FakeMouseTrigger.localPosition = new Vector3(MouseTriggerPos.x, MouseTriggerPos.y, 0f);

            if (Input.GetMouseButtonDown(0))
            {
                FakeMouseClick.gameObject.SetActive(true);
                FakeMouseClick.localPosition = new Vector3(MouseTriggerPos.x, MouseTriggerPos.y, 0f);
            }
        }
        else if (IsInsideOverpass)
        {
            IsInsideOverpass = false;
        }
        // A release anywhere hides the marker, including outside the image.
        if (Input.GetMouseButtonUp(0))
            FakeMouseClick.gameObject.SetActive(false);
    }


    public void UpdateOverpassInputArea()
    {
        // Corners[0] is bottom-left and Corners[2] is top-right. Their values are compared
        // directly with Input.mousePosition pixels.
        RTImage.rectTransform.GetWorldCorners(Corners);
        NewRect.position = Corners[0];
        NewRect.size = Corners[2] - Corners[0];

        RTImageSize.x = RTImage.rectTransform.rect.width;
        RTImageSize.y = RTImage.rectTransform.rect.height;
    }
}
