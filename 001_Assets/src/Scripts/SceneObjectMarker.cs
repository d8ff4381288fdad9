/*
 * Places a screen-space marker (icon, text label and background) over a scene object and updates
 * it whenever Refresh is called. Refresh first computes the marker's world position from its
 * offset and the camera. It then caches whether that point is in the viewport, unblocked by
 * colliders and attached to the camera's current target; the colour, position, size, visibility
 * and occlusion steps all read those cached values, so the order inside Refresh matters. Pointer
 * handlers only change hover and press state and the stored text and icon colours, which reach the
 * screen on the next Refresh. Clicks either run the assigned actions or hand the parent transform
 * to measure mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using EVRAFEN.Utilities;
using UnityEngine.EventSystems;
using TMPro;

public class SceneObjectMarker : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    #region Fields

    // Marker state
    private CameraControl cameraControl;
    /// <summary>
    /// Alpha used for text and icon when something blocks the line from the camera and markers are
    /// allowed to show behind planets.
    /// </summary>
    private float fadedTextOpacity;
    private float fadedIconOpacity;
    private Color textColor;
    /// <summary>
    /// Resting text colour; textColor is switched between this, highlightedColor and pressedColor
    /// by hover and press events.
    /// </summary>
    private Color textColorNormal;
    private Color backgroundColor;
    private float backgroundOpacity;
    /// <summary>
    /// Background alpha while hovered, replacing the default opacity in RefreshOcclusion.
    /// </summary>
    private const float backgroundOpacityHighlighted = 0.6f;
    /// <summary>
    /// Opacity last set through SetBackgroundOpacity, or the starting value recorded in Awake,
    /// restored when hovering ends.
    /// </summary>
    private float defaultBackgroundOpacity;
    private Color iconColor;
    private Color iconColorNormal;
    private Color highlightedColor;
    private Color pressedColor;
    /// <summary>
    /// Offset from the parent in unscaled units; GetWorldPosition multiplies it by the root's x
    /// scale.
    /// </summary>
    private Vector3 offsetFromParent;
    private Vector3 defaultBackgroundLocalPos;
    /// <summary>
    /// Below this CameraControl.AbsoluteScale the marker is hidden unless its parent is the camera
    /// target; set per group by SetTargetGroup or directly by SetMinVisibleScale.
    /// </summary>
    private float minVisibleScale;
    private float iconScale;
    private float textScale;

    // Marker precalculated values
    private bool parentIsCamTarget;
    private bool isInViewport;
    private bool isUnoccluded;
    /// <summary>
    /// Viewport coordinates outside the 0..1 range, used as anchors to move an off-screen marker
    /// out of view.
    /// </summary>
    private readonly Vector3 offscreenPosition = new Vector3(-1, -1, 0);
    private Sprite[] textIconSprites;

    // Unity object references
    [SerializeField] private Image textIcon;
    [SerializeField] private RawImage iconRawImage;
    private MeshRenderer iconRenderer;
    private Camera cam;
    private Transform camTransform;

    [Header("Marker UI System")]
    public LayerMask LayerOcclusionBlacklist;

    [SerializeField] private Canvas canvas;
    [SerializeField] private RectTransform rootPositionTransform;
    [SerializeField] private Image backgroundImage;
    [SerializeField] private RectTransform backgroundPanel;
    [SerializeField] private TextMeshProUGUI textMesh;
    [SerializeField] private RectTransform textScalerRect;
    [SerializeField] private RectTransform iconScalerRect;

    [Header("Icon Game Object System")]
    [SerializeField] private GameObject icon;

    /// <summary>
    /// Icon width bounds in pixels; RefreshSize maps camera distance into this range.
    /// </summary>
    private const float iconPixelWidthMin = 15f;
    private const float iconPixelWidthMax = 35f;

    private SceneObjectManager.MarkerGroup targetGroup;
    /// <summary>
    /// Per-group scale threshold; SetTargetGroup copies the matching entry into minVisibleScale.
    /// </summary>
    private readonly Dictionary<SceneObjectManager.MarkerGroup, float> minVisibleScales = new Dictionary<SceneObjectManager.MarkerGroup, float>()
    {
        {SceneObjectManager.MarkerGroup.Planet, 0.05f},
        {SceneObjectManager.MarkerGroup.Flightpath, 0.02f},
        {SceneObjectManager.MarkerGroup.SolarPoint, 0.2f},
        {SceneObjectManager.MarkerGroup.Measurement, 0.015f},
        {SceneObjectManager.MarkerGroup.Waypoint, 0.01f},
        {SceneObjectManager.MarkerGroup.Asteroid, 0.01f},
        {SceneObjectManager.MarkerGroup.Station, 0.01f},
        {SceneObjectManager.MarkerGroup.Beacon, 0.01f},
    };
    /// <summary> Distance from marker root position to closest camera plane point of marker root position. </summary>
    [NonSerialized]
    public float DistanceToCamera;

    /// <summary>
    /// Canvas sorting orders: the hovered marker draws at -1 and the camera target's at -2, in
    /// front of every distance-sorted marker, which stay within -300..-3.
    /// </summary>
    private const int pointerTargetSortingOrder = -1;
    private const int camTargetSortingOrder = -2;
    private const int sortingOrderMin = -300;
    private const int sortingOrderMax = -3;

    /// <summary>
    /// Chooses between a UI RawImage icon under iconScalerRect and a mesh icon whose material
    /// receives colour, opacity and scale.
    /// </summary>
    private enum IconSystem
    {
        UI, GameObject
    }

    IconSystem iconSystem;

    #endregion

    #region Public Properties

    // World position of the Marker calculated from its offset from parent and ref to camera.
    public Vector3 WorldPosition { get; private set; }

    // Actions to run on mouse click.
    public UnityAction LeftClickAction { get; set; }
    public UnityAction MiddleClickAction { get; set; }
    public UnityAction RightClickAction { get; set; }

    // States of the marker.
    public bool IsHoveredOver { get; private set; }
    public bool IsPressed { get; private set; }
    public bool VisibilityEnabled { get; private set; }
    public bool IconEnabled { get; private set; }
    public bool TextEnabled { get; private set; }
    public bool BackgroundEnabled { get; private set; }
    public bool MouseInteractionEnabled { get; private set; } = true;
    public bool OcclusionFadingEnabled { get; private set; }
    public bool PinnedToPoint { get; private set; }

    #endregion

    #region Unity Lifecycle

    /// <summary>
    /// Needs Camera.main with a CameraControl component. Applies the starting colours and records
    /// the background panel's designer position and opacity so ToggleIcon and RefreshOcclusion can
    /// restore them.
    /// </summary>
    private void Awake()
    {
        //Set initial marker state.
        backgroundImage.color = backgroundColor;
        textMesh.color = textColor;

        //Unity object references
        cam = Camera.main;
        camTransform = cam.transform;

        defaultBackgroundLocalPos = backgroundPanel.localPosition;
        defaultBackgroundOpacity = backgroundOpacity;

        //Get unity object references not set in the designer.
        cameraControl = Camera.main.GetComponent<CameraControl>();

        //Enable inner marker object based on preferred rendering type.
        iconScalerRect.gameObject.SetActive(iconSystem == IconSystem.UI);
        iconRenderer = icon.GetComponent<MeshRenderer>();
        iconRenderer.gameObject.SetActive(iconSystem == IconSystem.GameObject);
    }

    #endregion

    #region Public Methods

    public void SetText(string text)
    {
        textMesh.text = text;
    }

    public void SetTextIconSprites(Sprite[] sprites)
    {
        this.textIconSprites = sprites;
    }

    /// <summary>
    /// Indexes the array given to SetTextIconSprites, so that array must be set first and the index
    /// must be within it.
    /// </summary>
    public void SetTextIconSprite(int index)
    {
        this.textIcon.sprite = textIconSprites[index];
    }

    public void ToggleTextIcon(bool isEnabled)
    {
        textIcon.gameObject.SetActive(isEnabled);
    }

    public void ToggleText(bool isEnabled)
    {
        TextEnabled = isEnabled;
        textMesh.gameObject.SetActive(isEnabled);
    }

    public void ToggleIcon(bool isEnabled)
    {
        // SetVisibility consults this flag, so a disabled icon stays hidden even while the marker
        // is visible.
        IconEnabled = isEnabled;

        //Toggle appropriate icon depending on rendering mode.
        if(iconSystem == IconSystem.UI)
        {
            iconScalerRect.gameObject.SetActive(isEnabled);
        }
        else if (iconSystem == IconSystem.GameObject)
        {
            icon.SetActive(isEnabled);
        }

        //Pull the background to the center if the icon is disabled OR put it back if enabled.
        if (isEnabled)
        {
            backgroundPanel.localPosition = defaultBackgroundLocalPos;
        }
        else
        {
            backgroundPanel.localPosition = Vector3.zero;
        }
    }

    public void ToggleBackground(bool isEnabled)
    {
        BackgroundEnabled = isEnabled;
        backgroundImage.enabled = isEnabled;
    }

    /// <summary>Certain classes of Marker cannot be seen due to distance to camera.</summary>
    public void ToggleVisibility(bool isVisible)
    {
        // The flag also decides whether Refresh reapplies size-based visibility; while it is
        // false, icon and text stay hidden until this is called with true.
        VisibilityEnabled = isVisible;
        SetVisibility(isVisible);
    }

    /// <summary>
    /// Each part shows only when it is also enabled on its own, e.g. visible with TextEnabled false
    /// still hides the text.
    /// </summary>
    private void SetVisibility(bool isVisible)
    {
        iconScalerRect.gameObject.SetActive(isVisible && IconEnabled);
        textScalerRect.gameObject.SetActive(isVisible && TextEnabled);
    }

    public void ToggleMouseInteraction(bool isEnabled)
    {
        MouseInteractionEnabled = isEnabled;
    }

    public void ToggleOcclusionFading(bool isEnabled)
    {
        OcclusionFadingEnabled = isEnabled;
    }

    public void TogglePinnedToPoint(bool isPinned)
    {
        PinnedToPoint = isPinned;
    }

    /// <summary>
    /// Only the stored colours change here; RefreshColor applies them on the next Refresh.
    /// </summary>
    public void ToggleMarkerHighlight(bool isHighlighted)
    {
        if (isHighlighted)
        {
            textColor = highlightedColor;
            iconColor = highlightedColor;
        }
        else
        {
            textColor = textColorNormal;
            iconColor = iconColorNormal;
        }
    }

    /// <summary>
    /// Like the highlight, this changes only stored colours; a false argument resets them to the
    /// normal colours rather than the highlight.
    /// </summary>
    public void ToggleMarkerPressed(bool isPressed)
    {
        if (isPressed)
        {
            textColor = pressedColor;
            iconColor = pressedColor;
        }
        else
        {
            textColor = textColorNormal;
            iconColor = iconColorNormal;
        }

    }

    #endregion

    #region Mouse Event Handling

    /// <summary>
    /// Every button is ignored while mouse interaction is off, and Measurement-group markers are
    /// never handed to measure mode as targets.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (MouseInteractionEnabled)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                // While measure mode waits for a target, a left click picks this marker's parent
                // instead of running LeftClickAction.
                if (MeasureModeManager.Instance.MeasureModeEnabled && MeasureModeManager.Instance.IsSelectingTarget && targetGroup != SceneObjectManager.MarkerGroup.Measurement)
                {
                    MeasureModeManager.Instance.SetTarget(transform.parent);
                }
                else
                {

                    if (LeftClickAction != null)
                    {
                        LeftClickAction();
                    }
                }
            }

            if (eventData.button == PointerEventData.InputButton.Right)
            {
                if (RightClickAction != null)
                {
                    RightClickAction();
                }
            }

            if (eventData.button == PointerEventData.InputButton.Middle)
            {
                // Middle click sets the target whenever measure mode is on, without target
                // selection having to be in progress.
                if (MeasureModeManager.Instance.MeasureModeEnabled && targetGroup != SceneObjectManager.MarkerGroup.Measurement)
                {
                    MeasureModeManager.Instance.SetTarget(transform.parent);
                }
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (MouseInteractionEnabled)
        {
            IsHoveredOver = true;
            ToggleMarkerHighlight(IsHoveredOver);

            // Once a first target exists, hovering another marker previews its parent as the hover
            // target.
            if(MeasureModeManager.Instance.MeasureModeEnabled && MeasureModeManager.Instance.HasSelectedTarget && targetGroup != SceneObjectManager.MarkerGroup.Measurement)
            {
                MeasureModeManager.Instance.SetHoverTarget(transform.parent);
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (MouseInteractionEnabled)
        {
            IsHoveredOver = false;
            ToggleMarkerHighlight(IsHoveredOver);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (MouseInteractionEnabled)
        {
            IsPressed = true;
            ToggleMarkerPressed(IsPressed);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (MouseInteractionEnabled)
        {
            IsPressed = false;
            ToggleMarkerPressed(IsPressed);
        }
    }

    #endregion

    #region Private Methods

    //Recalculate all properties that depend on distance to camera, world position, current camera status, etc.
    public void Refresh()
    {
        WorldPosition = GetWorldPosition();

        //Pre-calculations.
        parentIsCamTarget = (transform.parent == CameraControl.CurrentTarget);

        // Both checks read WorldPosition, so it must be computed before them.
        isInViewport = CheckIsInViewport();
        isUnoccluded = CheckIsUnoccluded();
        // RefreshColor sets whole colours including alpha; RefreshOcclusion runs after it and
        // overrides the alpha when occlusion fading is enabled.
        RefreshColor();
        RefreshPosition();
        RefreshSize();

        //Enforce Visibility Setting
        if (VisibilityEnabled)
        {
            RefreshVisibility();
        }

        if (OcclusionFadingEnabled)
        {
            RefreshOcclusion();
        }
    }

    /// <summary>
    /// Runs only while VisibilityEnabled. Example: a Planet marker has threshold 0.05, so at
    /// AbsoluteScale 0.03 it hides unless its parent is the camera target.
    /// </summary>
    private void RefreshVisibility()
    {
        //Hide Markers that are too small if that option is turned on.
        if ((CameraControl.AbsoluteScale < minVisibleScale) && !parentIsCamTarget)
        {
            SetVisibility(false);
        }
        else
        {
            SetVisibility(true);
        }
    }

    private void RefreshColor()
    {
        textMesh.color = textColor;
        iconRawImage.color = iconColor;
        iconRenderer.material.SetColor("_Color", iconRawImage.color);
    }

    /// <summary>
    /// Starts at full opacity; fading applies only when not hovered, the marker is on screen and
    /// its parent is not the camera target. The background alpha is text opacity times background
    /// opacity, e.g. hovered gives 1 × 0.6 = 0.6, and an occluded marker with behind-planet markers
    /// off gives 0.
    /// </summary>
    private void RefreshOcclusion()
    {
        float iconOpacity = 1;
        float textOpacity = 1;

        if (IsHoveredOver)
        {
            backgroundOpacity = backgroundOpacityHighlighted;
        }
        else
        {
            backgroundOpacity = defaultBackgroundOpacity;

            if (isInViewport && !parentIsCamTarget)
            {
                if (EVRAFENSettings.MarkersVisibleBehindPlanets)
                {
                    //Fade the icon, text and background.
                    if (isUnoccluded)
                    {
                        iconOpacity = 1;
                        textOpacity = 1;
                    }
                    else
                    {
                        iconOpacity = fadedIconOpacity;
                        textOpacity = fadedTextOpacity;
                    }
                }
                else
                {
                    //Completely hide everything
                    if (isUnoccluded)
                    {
                        iconOpacity = 1;
                        textOpacity = 1;
                    }
                    else
                    {
                        iconOpacity = 0;
                        textOpacity = 0;
                    }
                }
            }
        }

        //Apply Opacities
        backgroundImage.color = new Color(backgroundImage.color.r, backgroundImage.color.g, backgroundImage.color.b, textOpacity * backgroundOpacity);
        iconRawImage.color = new Color(iconRawImage.color.r, iconRawImage.color.g, iconRawImage.color.b, iconOpacity);
        textMesh.color = new Color(textMesh.color.r, textMesh.color.g, textMesh.color.b, textOpacity);
        // The mesh icon gets double the opacity capped at 1, e.g. 0.3 becomes 0.6 and anything
        // from 0.5 up becomes 1.
        iconRenderer.material.SetFloat("_Opacity", Math.Min(1, iconOpacity * 2));
    }

    /// <summary>
    /// Anchoring both corners of the root rect at the viewport point pins the marker there, since
    /// anchors 0..1 span the canvas.
    /// </summary>
    private void RefreshPosition()
    {
        //Only refresh the position of visible markers.
        if (isInViewport)
        {
            //Marker is visible by camera, update ui position.
            Vector3 viewportPos = cam.WorldToViewportPoint(WorldPosition);
            rootPositionTransform.anchorMin = new Vector2(viewportPos.x, viewportPos.y);
            rootPositionTransform.anchorMax = new Vector2(viewportPos.x, viewportPos.y);

            //Set the sorting layer between the min and max based on distance to camera.
            DistanceToCamera = Vector3.Dot(WorldPosition-camTransform.position, camTransform.forward);
            // DistanceToCamera is depth along the camera's forward axis, updated only while the
            // marker is in the viewport. The range 0..MaxMarkerCameraDistance is paired with
            // -3..-300 so nearer markers draw in front, and the clamp keeps far values and points
            // behind the camera within -300..-3.
            int sortingOrder = (int)MathUtils.LinearTransform(DistanceToCamera, 0, SceneObjectManager.Instance.MaxMarkerCameraDistance, sortingOrderMax, sortingOrderMin);
            sortingOrder = Mathf.Clamp(sortingOrder, sortingOrderMin, sortingOrderMax);

            //Bring the currently hovered and currently focused on to the front.
            if (IsHoveredOver)
            {
                sortingOrder = pointerTargetSortingOrder;
            }
            else if(transform.parent == CameraControl.CurrentTarget)
            {
                sortingOrder = camTargetSortingOrder;
            }

            canvas.sortingOrder = sortingOrder;
        }
        else
        {
            //Marker is outside camera viewport, hide it.
            rootPositionTransform.anchorMin = new Vector2(offscreenPosition.x, offscreenPosition.y);
            rootPositionTransform.anchorMax = new Vector2(offscreenPosition.x, offscreenPosition.y);
        }
    }

    /// <summary>
    /// Scaling by the root's x scale makes the offset grow and shrink with the scene. Pinned
    /// markers keep the offset in world axes; others rotate it by the camera, so an offset of
    /// (0,1,0) stays above the object on screen however the camera rolls.
    /// </summary>
    private Vector3 GetWorldPosition()
    {
        if (PinnedToPoint)
        {
            //Not pinned to the camera. Get worldpos based on objects rotation relative to scene.
            return transform.position + (offsetFromParent * transform.root.lossyScale.x);
        }
        else
        {
            //Marker relative to camera's rotation
            //Projects marker with a rotation similar to "Sprite Billboard" mode.
            // https://docs.unity3d.com/2019.2/Documentation/Manual/class-ParticleSystemRenderer.html
            return transform.position + (camTransform.rotation * (offsetFromParent * transform.root.lossyScale.x));
        }
    }

    /// <summary>
    /// Both viewport coordinates must lie in 0..1 and z must be positive; a point behind the camera
    /// can still project inside 0..1, which the z test rejects.
    /// </summary>
    private bool CheckIsInViewport()
    {
        Vector3 viewportPoint = cam.WorldToViewportPoint(WorldPosition);
        bool isInViewportX = viewportPoint.x >= 0 && viewportPoint.x <= 1;
        bool isInViewportY = viewportPoint.y >= 0 && viewportPoint.y <= 1;
        return isInViewportX && isInViewportY && (viewportPoint.z > 0);
    }

    /// <summary>
    /// Casts from the camera to WorldPosition against all layers except the blacklist; counts as
    /// unoccluded when nothing is hit or the first hit is this marker's own transform.
    /// </summary>
    private bool CheckIsUnoccluded()
    {
        return !Physics.Linecast(camTransform.position, WorldPosition, out RaycastHit hit, ~LayerOcclusionBlacklist) || (hit.transform == transform);
    }

    /// <summary>
    /// Changes the resting colour; while hovered or pressed the active colour is kept, and the new
    /// one appears at the next exit or release.
    /// </summary>
    public void SetTextColor(Color color)
    {

        textColorNormal = color;
        if(!IsHoveredOver && !IsPressed)
        {
            textColor = textColorNormal;
        }
    }

    /// <summary>
    /// Clamps to 0..1, e.g. 1.4 becomes 1, and stores the result as the default that
    /// RefreshOcclusion returns to after hovering.
    /// </summary>
    public void SetBackgroundOpacity(float opacity)
    {
        backgroundOpacity = Mathf.Clamp(opacity, 0f, 1f);
        defaultBackgroundOpacity = backgroundOpacity;
        backgroundImage.color = new Color(backgroundImage.color.r, backgroundImage.color.g, backgroundImage.color.b, backgroundOpacity);
    }

    public void SetOffset(Vector3 offset)
    {
        offsetFromParent = offset;
    }

    public void SetTextScale(float scale)
    {
        textScale = scale;
    }

    public void SetTargetGroup(SceneObjectManager.MarkerGroup group)
    {
        this.targetGroup = group;
        // TryGetValue leaves minVisibleScale at 0 for a group not in the table; a later
        // SetMinVisibleScale call overrides the table value.
        minVisibleScales.TryGetValue(targetGroup, out minVisibleScale);
    }

    public void SetMinVisibleScale(float scale)
    {
        minVisibleScale = scale;
    }

    public SceneObjectManager.MarkerGroup GetTargetType()
    {
        return targetGroup;
    }

    /// <summary>
    /// The camera distance divided by the solar system's x scale is mapped from the range 1..0 onto
    /// 15..35 pixels and clamped, so the icon widens as the camera nears. The text bound below is
    /// 15 × textScale, e.g. 7.5 for textScale 0.5.
    /// </summary>
    private void RefreshSize()
    {
        //Shrink the icon and text according to how far away it is compared to its parent.
        float solarSystemScale = cameraControl.SolarSystem.localScale.x;
        float distanceToCamera = Vector3.Distance(transform.position, camTransform.position);

        // These two points give markerScreenWidth, the pixel length of one world unit along the
        // camera's right axis at the marker.
        Vector3 markerPos = cam.WorldToScreenPoint(transform.position);
        Vector3 markerPos2 = cam.WorldToScreenPoint(transform.position + camTransform.right.normalized);
        float markerScreenWidth = Vector3.Distance(markerPos, markerPos2);

		float distanceNormalized = distanceToCamera / solarSystemScale;
		float iconPixelWidth = MathUtils.LinearTransform(distanceNormalized, 1f, 0f, iconPixelWidthMin, iconPixelWidthMax);
		iconPixelWidth = Mathf.Clamp(iconPixelWidth, iconPixelWidthMin, iconPixelWidthMax);
		float iconPixelWidthWithText = MathUtils.LinearTransform(distanceNormalized, 1f, 0f, iconPixelWidthMin * textScale, iconPixelWidthMax);
		iconPixelWidthWithText = Mathf.Clamp(iconPixelWidthWithText, iconPixelWidthMin * textScale, iconPixelWidthMax);

        float iconScale = iconPixelWidth * this.iconScale;
        float iconScaleWithText = iconPixelWidthWithText * this.iconScale;

        //Scale the text according to icon pixel size so it looks right.
        textScalerRect.localScale = new Vector3(iconScaleWithText, iconScaleWithText, iconScaleWithText);

        //Scale the icon according to its original size and how far away it is to the camera.
        if (iconSystem == IconSystem.UI)
        {
            iconScalerRect.localScale = new Vector3(iconScale, iconScale, iconScale);
        }
        else if (iconSystem == IconSystem.GameObject)
        {
            // Pixel width over pixels per world unit gives a size in world units; the mesh
            // material receives that times iconScale × 100.
            float scale = iconPixelWidth / markerScreenWidth;
            float scaleWithText = iconPixelWidthWithText / markerScreenWidth;
            scale = scale * (this.iconScale * 100);

            iconRenderer.material.SetFloat("_Scale", scale);
        }
    }

    #endregion
}
