using EVRAFEN.EntityContext;
using EVRAFEN.Utilities;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CameraControl : MonoBehaviour
{
    private Transform lastSelectedTarget;
    private static StarParameters currentStar;

    public Transform PlanetTransform;

    [SerializeField]
    private Transform DefaultTarget;
    public Transform SolarSystem;

    private Transform telescope;

    public AxisControl Axis;

    public PlanetManager PlanetsManager;
    public AsteroidManager AsteroidsManager;
    public SatelliteManager SatManager;

    private static Planet currentPlanet;
    private EquatorialPlane equatorialPlane;

    public ExplodedView ExplodedView;
    public GameObject TargetCanvas;

    private DayNightMiniMap miniMap;
    private GameObject miniMapShade;
    private RawImage miniMapTex;

    public Camera StarCamera;

    public ContextMenuHandler ContextMenuHandler;

    public GameObject TargetButton;
    public RelativeOrbitline RelativeOrbitLine;

    private const float orbitRotationSpeed = 17000f;

    private const float scaleMin = 0.000005f; // Corresponds to a mere 150m when relative to earth and about 1.4m when relative to Pleiades
    private const float scaleMax = 2.15f; // A cool looking max zoom out
    private const float explodedMinZoomMultiplier = .05f;
    private const float explodedMaxZoomMultiplier = .001f;
    private const float speed = 120f; //Suggested range: 60-120
    public static float Scale { get; private set; } = 1;
    private float speedBase = .01f; //camera speed
    private float zoomSpeedBase = 1.05f; //base zoom speed, does not change
    private float zoomSpeed = 1.05f; //speed of zoom lol

    // Panning camera
    [Header("Panning Camera")]
    [Tooltip("How far is the focused object from the camera")]
    [SerializeField]
    private float selectionDistanceFromCamera = 5f;
    [Tooltip("Scaling factor so distance of target from camera matches distance that mouse moves")]
    [SerializeField]
    private float panSpeedAdjustment = 6f;
    private Vector2 screenspacePosition = new Vector2(0.5f, 0.5f); // Designates the focus point of the camera relative to the screen space.

    // Orbit camera
    private Vector3 focusPosition;
    private Vector3 basePosition;
    private Vector3 rotationPosition;

    private const float orbitRadiusMin = 0.003f;
    private const float orbitRadiusMax = 5f;

    // Dragging (Mouse Rotation)
    private float mouseYawDirection; // mouseYawDirection is 1 when the camera up matches the locked up axis at drag start, -1 when reversed.
    private Vector3 lockedUp = Vector3.up; //Lock the camera to a specific axis. Used for mouse dragging. Default is worldUp.
    private Vector3 dragStartMousePosition;
    private Vector3 previousMousePosition;
    private bool isMouseDragging;

    //View controls!
    private bool isInExplodedView;

    private bool snapCamera;
    private bool isSatellite;
    private bool cursorTarget;
    private bool asteroidClicks = true;

    //only for clicking markers because they are childs of the satclick and too tired to change
    private bool clickedMarker;

    public HudManager Hudm;

    private EventSystem eventSys;

    public FOV SatFov;
    public Material SatIcon;
    private const float defaultSatIconSize = .002f;


    // Enums
    private enum ControlState
    {
        None,
        Orbit,
        Free,
        Follow,
        Animate
    }

    // Orientation and position control states
    private ControlState positionState = ControlState.Follow;
    private ControlState previousPositionState = ControlState.Follow;
    private ControlState orientationState = ControlState.Orbit;
    private ControlState previousOrientationState = ControlState.Orbit;

    // Camera methods
    [Header("Rotating Camera")]
    [Tooltip("Method of controling where the verical axis of the camera is aligned to")]
    public const bool ArcballMode = true; // If enabled aligns vertical axis to the world up. Otherwise aligns to camera's axis offset from world up.

    public static event UnityAction OnPlanetChange;
    public static Transform CurrentTarget { get; private set; }
    public static Satellite SatTarget { get; private set; }
    public static GroundStation GSTarget { get; private set; }
    public static Asteroid CurrentAsteroid { get; private set; }
    public Transform DefaultPlanet { get => DefaultTarget; }
    public static Planet CurrentPlanet
    {
        get => currentPlanet;
        private set
        {
            // Fires OnPlanetChange on every assignment, including the same planet or null.
            currentPlanet = value;
            OnPlanetChange?.Invoke();
        }
    }
    public static event Action<Transform> OnCameraTargetSwitch;


    /// <summary>
    /// Example: Scale 1 with OrbitRadius 0.5 gives 2.
    /// </summary>
    public static float AbsoluteScale => Scale / OrbitRadius;
    public static float OrbitRadius { get; private set; }

    public virtual Camera Cam { get; private set; }


    private void Awake()
    {
        // Moves the camera to the owning planet before a targeted satellite is deleted, so
        // CurrentTarget never refers to a destroyed object.
        SatelliteManager.BeforeSatelliteDeleted += (satellite, shouldRefresh) =>
        {
            if (CurrentTarget == satellite.transform)
            {
                SetTarget(satellite.Planet.transform);
            }
        };
        // Same rule for ground stations.
        GroundStationManager.BeforeGroundStationDeleted += (groundStation, shouldRefresh) =>
        {
            if (CurrentTarget == groundStation.transform)
            {
                SetTarget(groundStation.Planet.transform);
            }
        };
    }

    // Start is used for getting components and initial values.
    void Start()
    {
        PlanetTransform = DefaultTarget;
        CurrentTarget = DefaultTarget;
        // Set before SwitchTarget, so Follow has a transform to track on the first frame.
        focusTarget.transform = DefaultTarget;

        if (CurrentTarget)
            OrbitRadius = CurrentTarget.lossyScale.z * 1.1f;
        else
            Debug.Log("Missing target on start up!");

        miniMap = MainCanvas.Instance.MiniMap;
        miniMapShade = miniMap.DayNightImage.gameObject;
        miniMapTex = miniMap.MapTexture;
        miniMap.SetVisible(false);

        eventSys = EventSystem.current;

        Cam = gameObject.GetComponent<Camera>();
        Cam.nearClipPlane = 0.0005f; // Magic number is the mystical patch for clipping through Ficus
        
        SatIcon.SetFloat("_ScaleX", defaultSatIconSize * Scale);
        SatIcon.SetFloat("_ScaleY", defaultSatIconSize * Scale);
        equatorialPlane = MainCanvas.Instance.EquatorialPlane.GetComponent<EquatorialPlane>();
        
        SwitchTarget(DefaultTarget);

        // Runs after SwitchTarget, which assigns CurrentPlanet.
        PlanetsManager.IsolatedViewPlanet = CurrentPlanet;
    }

    // Update is called once per frame
    void Update()
    {
        // Tracking
        Track();

        // Mouse control
        MouseControls();

        // Toggled modes
        if (HotkeyManager.Instance.KeyDown(HotkeyManager.KeyNames.CameraEnterFreeRoam)) //If inside a non-free roam state, switch to free roam
        {
            ToggleFreeRoam();
        }

        if (HotkeyManager.Instance.KeyDown(HotkeyManager.KeyNames.CameraFastSpeed))
        {
            speedBase = .05f; //quickest speed
            // 1.05 + 0.05 * 4 = 1.25 per scroll step.
            zoomSpeed = zoomSpeedBase + ((zoomSpeedBase - 1f) * 4f); //get 5x the zoomSpeed for fast zooming
        }
        if (HotkeyManager.Instance.KeyDown(HotkeyManager.KeyNames.CameraSlowSpeed))
        {
            speedBase = .001f; //slowest speed
            zoomSpeed = MathUtils.LinearTransform(.25f, 0, 1, 1, zoomSpeedBase); //arbitrary small number, must be greater than 1
        }
        // Releasing either the fast or the slow key restores normal speed, even if the other key
        // is still held.
        if (HotkeyManager.Instance.KeyUpAnytime(HotkeyManager.KeyNames.CameraFastSpeed))
        {
            speedBase = .01f; //reset to regular speed
            zoomSpeed = zoomSpeedBase; //back to regular zoomSpeed
        }
        if (HotkeyManager.Instance.KeyUpAnytime(HotkeyManager.KeyNames.CameraSlowSpeed))
        {
            speedBase = .01f; //reset to regular speed
            zoomSpeed = zoomSpeedBase; //back to regular zoomSpeed
        }

        // Planet manager manages the planet positions
        if (CurrentPlanet != null)
        {
            // With no current planet, as for an asteroid target, the solar system is placed with
            // zero offset.
            PlanetsManager.ManagePosition(CurrentPlanet.Position);
            AsteroidsManager.SolarSystemOffset = CurrentPlanet.Position;
        }
        else
        {
            PlanetsManager.ManagePosition(Vector3.zero);
            AsteroidsManager.SolarSystemOffset = Vector3.zero;
        }

        // Zooming in / out
        ApplyZoom();

        
    }

    private void LateUpdate()
    {
        ApplyMovement();
        ApplyRotation();
        // Position is rebuilt every frame from three parts, so the order matters: ApplyMovement
        // sets basePosition, ApplyRotation sets rotationPosition, and the screenspace offset reads
        // rotationPosition, so it must come last.
        transform.position = basePosition + rotationPosition;
        transform.position += CalculateWorldspaceOffset(screenspacePosition);
        OnLateUpdate?.Invoke();
    }

    #region Apply Movement

    /// <summary>
    /// Handles movement according to the movement control state
    /// </summary>
    private void ApplyMovement()
    {
        // Declare movment parameters
        float x = 0f; //Left and right
        float y = 0f; //Up and down
        float z = 0f; //Forward and backward

        switch (positionState)
        {
            case ControlState.Orbit:
                if (UIViewportDetection.Instance.IsOverViewport && Input.GetMouseButtonDown(2))
                {
                    // Captured on middle-button press, so panning speed scales with the distance
                    // to the focus point.
                    selectionDistanceFromCamera = Vector3.Magnitude(transform.position - focusPosition);
                }

                if (UIViewportDetection.Instance.IsOverViewport && Input.GetMouseButton(2))
                {
                    x = Input.GetAxis("Mouse X") * panSpeedAdjustment * speedBase * selectionDistanceFromCamera;
                    y = Input.GetAxis("Mouse Y") * panSpeedAdjustment * speedBase * selectionDistanceFromCamera;

                    Vector3 potentialFocusPosition = focusPosition + Vector3.left * x + Vector3.up * y;

                    if (CheckIfFacingFocusedObject(potentialFocusPosition))
                    {
                        // Used so that the focus position can be instantly updated
                        focusPosition += potentialFocusPosition;
                    }
                }

                basePosition = focusPosition;
                break;
            case ControlState.Free:
                if (IsInputFieldSelected()) break;

                x = Input.GetAxis("Horizontal") * speed * speedBase / 30;
                y = Input.GetAxis("Vertical") * speed * speedBase / 30;
                z = Input.GetAxis("Forward") * speed * speedBase / 30; // by default, use "q" and "e" as forw/back keybinds
                basePosition += transform.forward * y + transform.right * x + transform.up * z;
                break;
            case ControlState.Follow:
                // A getter, when set, replaces the transform's position, so the camera can follow
                // a computed point, such as an exploded part's visual position.
                basePosition = focusPosition = focusTarget.transformGetter != null ? focusTarget.transformGetter(focusTarget.transform) : focusTarget.transform.position;
                break;
            case ControlState.None: break;
            case ControlState.Animate: break;
        }

    }

    /// <summary>
    /// Handles rotation according to the orientation control state
    /// </summary>
    private void ApplyRotation()
    {
        float roll = 0f;
        float x = 0f; //Horizontal rotation (yaw)
        float y = 0f; //Vertical rotation (pitch)
        float mouseYaw = 0f; // Mouse Dragging
        float mousePitch = 0f;

        switch (orientationState)
        {
            case ControlState.Orbit:
                // Get inputs
                if (!IsInputFieldSelected())
                {
                    x = -Input.GetAxis("Horizontal") * speed * speedBase;
                    y = Input.GetAxis("Vertical") * speed * speedBase;
                    roll = -Input.GetAxis("Camera Roll") * speed / 3 * speedBase;
                }

                // User changes camera direction in 3D space by primary clicking and dragging the screen
                if (UIViewportDetection.Instance.IsOverViewport && Input.GetMouseButtonDown(1))
                {
                    isMouseDragging = true;
                    dragStartMousePosition = Input.mousePosition;
                    ContextMenuHandler.CloseContextMenu();

                    // Since modifying camera up vector influences camera rotation, a rule is applied that states the camera's up vector must match a basis vector like {1, 0, 0} or {0, 1, 0} or {0, 0, 1} when rotating about those axii respectively.
                    // This is accomplished by having a base rotation axis of {0, 0, 1} or world up until mouse drag begins. mouseYawDirection moves to -1 when the observers point of view is reversed.
                    lockedUp = transform.up;
                    mouseYawDirection = Mathf.Sign(Vector3.Dot(transform.up, lockedUp));
                }

                if (Input.GetMouseButtonUp(1))
                {
                    isMouseDragging = false;
                }

                if (isMouseDragging)
                {
                    mouseYaw = Input.mousePosition.x - previousMousePosition.x;
                    mousePitch = Input.mousePosition.y - previousMousePosition.y;
                    // Both deltas are divided by screen width, so the same pixel distance gives
                    // the same angle on either axis. Example: 100 px on a 1920 px screen at normal
                    // speed is 100 / 1920 * 17000 * 0.01, about 8.9 degrees.
                    mouseYaw = (mouseYawDirection * (mouseYaw / Screen.width)) * orbitRotationSpeed * speedBase;
                    mousePitch = -(mousePitch / Screen.width) * orbitRotationSpeed * speedBase; // Y-axis in screenspace is inverted
                }

                // update transform
                transform.rotation = CalculateOrbitRotation(x, y, roll, mouseYaw, mousePitch, lockedUp, transform.rotation);
                // Updated every Orbit frame, even when not dragging, so the first drag frame
                // measures movement since the previous frame, not a stale position.
                previousMousePosition = Input.mousePosition;

                if (!IsInputFieldSelected() && isInExplodedView)
                {
                    if (HotkeyManager.Instance.KeyDown(HotkeyManager.KeyNames.CameraFrameObject))
                    {
                        if (ExplodedView.SelectedPart == null)
                        {
                            FocusOnTarget((CurrentTarget, null));
                        }
                        else
                        {
                            FocusOnTarget((ExplodedView.SelectedPart, ExplodedView.CalculatePartVisualPosition));
                        }
                    }
                }

                // update rotation position
                rotationPosition = transform.rotation * Vector3.back * OrbitRadius;
                break;
            case ControlState.Free:
                x = Input.GetAxis("Mouse X") * speed * 0.01f;
                y = Input.GetAxis("Mouse Y") * speed * 0.01f;
                roll = Input.GetAxis("Camera Roll") * speed * 0.02f;
                transform.rotation *= Quaternion.Euler(y, x, -roll); // Negative sign on roll sets it as a left is - and right is + thing.
                break;
            case ControlState.Follow:
                transform.LookAt(focusTarget.transform);
                rotationPosition = Vector3.zero;
                break;
            case ControlState.None: break;
            case ControlState.Animate: break;
        }
    }

    /// <summary>
    /// Calculates the Orbit control orientation.
    /// </summary>
    /// <param name="keyYaw">Rotation around the vertical axis of the current observer orientation.</param>
    /// <param name="keyPitch">Rotation around the horizontal axis of the current observer orientation.</param>
    /// <param name="keyRoll">Rotation about the depth axis of the current observer orientation.</param>
    /// <param name="mouseYaw">Rotation around the vertical axis of the mouse drag start input.</param>
    /// <param name="mousePitch">Rotation around the horizontal axis of the mouse drag start input.</param>
    /// <param name="mouseYawAxis">The axis to pivot mouse yaw about.</param>
    /// <param name="currentRotation">The current rotation of the observer.</param>
    /// <returns></returns>
    public static Quaternion CalculateOrbitRotation(float keyYaw, float keyPitch, float keyRoll, float mouseYaw, float mousePitch, Vector3 mouseYawAxis, Quaternion currentRotation)
    {
        Quaternion mouseRotation = Quaternion.AngleAxis(mouseYaw, mouseYawAxis); // mouse yaw requires an initial fixed pivot request by the mouse.
        // Mouse pitch is added to the local pitch, so vertical drags tilt about the camera's own
        // right axis, not the locked axis.
        Quaternion keyRotation = Quaternion.Euler(keyPitch + mousePitch, keyYaw, keyRoll);
        // Mouse yaw is pre-multiplied, so it turns about the world-space axis locked at drag
        // start; key input is post-multiplied, so it turns about the camera's own axes. Swapping
        // the order would make mouse yaw follow the camera's tilt.
        return mouseRotation * currentRotation * keyRotation; // Reimplemented to support ArcBall camera arcballmode.
    }

    /// <summary>
    /// Handles scale adjustments of the camera and applies it.
    /// </summary>
    private void ApplyZoom()
    {
        //Mouse
        if (orientationState == ControlState.Orbit || orientationState == ControlState.Follow)
        {
            if (UIViewportDetection.Instance.IsOverViewport && Input.mouseScrollDelta.y != 0)
            {
                // Each scroll step multiplies or divides by zoomSpeed, so zoom is geometric: at
                // 1.05, ten steps in scale by about 1.63.
                if (Input.mouseScrollDelta.y < 0) Scale /= zoomSpeed;
                else Scale *= zoomSpeed;
            }
        }

        // Limits widen in exploded view. Normally Scale stays in [0.000005, 2.15]; exploded, it is
        // [0.000005 / 0.001, 2.15 / 0.05] = [0.005, 43].
        Scale = Mathf.Clamp(Scale, scaleMin / (isInExplodedView ? explodedMaxZoomMultiplier : 1), scaleMax / (isInExplodedView ? explodedMinZoomMultiplier : 1));
        SolarSystem.localScale = Vector3.one * Scale;
    }

    #endregion

    #region HelperMethods

    /// <summary>
    /// Check if user has an input field selected for antioverlap between inputs and keyboard commands.
    /// </summary>
    /// <returns></returns>
    private bool IsInputFieldSelected()
    {
        // Keyboard camera input is suppressed while a text field has focus, so typing does not
        // move the camera.
        return eventSys.currentSelectedGameObject != null && (eventSys.currentSelectedGameObject.GetComponent<InputField>() || eventSys.currentSelectedGameObject.GetComponent<TMP_InputField>());
    }

    #endregion

    #region Screenspace Positioning

    private Coroutine screenspaceXCoroutine, screenspaceYCoroutine;
    /// <summary>
    /// Shifts the relative position on the screen that the camera focuses on to the object in focus in the x axis.
    /// </summary>
    /// <param name="x"></param>
    public virtual void SetScreenspacePositionX(float x)
    {
        // Stops the previous transition so two coroutines never write the same axis.
        if (screenspaceXCoroutine != null)
            StopCoroutine(screenspaceXCoroutine);
        screenspaceXCoroutine = StartCoroutine(TransitionCoroutine());
        IEnumerator TransitionCoroutine()
        {
            float startX = screenspacePosition.x;
            float duration = 0.5f;
            // Half-second eased transition, starting from wherever the previous transition left
            // the value.
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                screenspacePosition.x = Mathf.SmoothStep(startX, x, t / duration);
                yield return null;
            }
        }
    }
    /// <summary>
    /// Shifts the relative position on the screen that the camera focuses on to the object in focus in the y axis.
    /// </summary>
    /// <param name="y"></param>
    public void SetScreenspacePositionY(float y)
    {
        if (screenspaceYCoroutine != null)
            StopCoroutine(screenspaceYCoroutine);
        screenspaceYCoroutine = StartCoroutine(TransitionCoroutine());
        IEnumerator TransitionCoroutine()
        {
            float startY = screenspacePosition.y;
            float duration = 0.5f;
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                screenspacePosition.y = Mathf.SmoothStep(startY, y, t / duration);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Returns the worldspace offset from the camera's current translation to the position it needs to be at in order to achieve a given screenspace focus position.
    /// </summary>
    /// <remarks>Different from screenspace as the screenspace can account for depth whereas the origin of the screenspace unity camera cannot</remarks>
    /// <param name="screenspacePosition">The positional offset relative to the center of the screen that the target is defined as being at</param>
    /// <returns>The worldspace offset</returns>
    public Vector3 CalculateWorldspaceOffset(Vector2 screenspacePosition)
    {
        // At the screen centre (0.5, 0.5) no offset is needed. In Follow state rotationPosition is
        // zero, so the result is zero there too.
        if (screenspacePosition.x != .5f || screenspacePosition.y != .5f)
        {
            float fov = Cam.fieldOfView;
            float horizontalFov = Camera.VerticalToHorizontalFieldOfView(fov, Cam.aspect);
            Vector3 translationForward = -rotationPosition;
            // The angle is the distance from centre times the field of view. Example: a 60 degree
            // vertical FOV with y = 0.75 tilts by 15 degrees.
            Quaternion verticalRotation = Quaternion.AngleAxis((screenspacePosition.y - .5f) * fov, -transform.right);
            Quaternion horizontalRotation = Quaternion.AngleAxis((screenspacePosition.x - .5f) * horizontalFov, transform.up);
            Vector3 rotated = verticalRotation * horizontalRotation * translationForward;
            // Moves the camera by the difference between the unrotated and rotated pivot vectors,
            // so the target appears at the requested screen point instead of the centre.
            return translationForward - rotated;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Finds if observer is facing the object it should be focusing on.
    /// </summary>
    /// <param name="positionToCheck"></param>
    /// <returns></returns>
    private bool CheckIfFacingFocusedObject(Vector3 positionToCheck)
    {
        Vector3 selectedPosition = focusTarget.transform.position - positionToCheck;
        Vector3 directionThatCameraIsFacing = transform.forward;
        // True when the target lies ahead of the checked point along the camera's view direction.
        return Vector3.Dot(selectedPosition, directionThatCameraIsFacing) > 0;
    }

    #endregion

    #region Exploded/Exterior View

    public void QuickExplodeView(bool shouldExplode)
    {
        isInExplodedView = shouldExplode;

        if (!shouldExplode)
        {
            FocusOnTarget((CurrentTarget, null));
        }
    }
    public void ExplodeView(bool shouldExplode)
    {
        isInExplodedView = shouldExplode;
        if (shouldExplode)
        {
            StartCoroutine(ZoomToExplodedView());
        }
        else
        {
            focusTarget = (CurrentTarget, null);
            StopCoroutine(ZoomToExplodedView());
        }
    }

    #endregion

    #region Animate
    private (Transform transform, Func<Transform, Vector3> transformGetter) focusTarget;
    private const float FocusAnimationDuration = .5f;
    private void FocusOnTarget((Transform transform, Func<Transform, Vector3> transformGetter) target)
    {
        // If a focus animation is already running, its state is restored first; otherwise
        // previousPositionState would be saved as Animate and never left.
        if (positionState == ControlState.Animate)
        {
            StopCoroutine(positionAnimationCoroutine);
            positionState = previousPositionState;
        }
        else
        {
            // Refreshes basePosition so the animation starts from where the camera is now.
            ApplyMovement();
        }
        focusTarget = target;
        positionAnimationCoroutine = StartCoroutine(TransitionCoroutine());
        IEnumerator TransitionCoroutine()
        {
            previousPositionState = positionState;
            positionState = ControlState.Animate;

            Vector3 relativeStartPosition = basePosition - CurrentTarget.position;

            for (float t = 0; t < FocusAnimationDuration; t += Time.deltaTime)
            {
                var focusPosition = focusTarget.transformGetter != null ? focusTarget.transformGetter(focusTarget.transform) : focusTarget.transform.position;
                // Interpolates relative to CurrentTarget, then adds its current position back, so
                // the transition follows a target that moves during the half second.
                basePosition = this.focusPosition = Vector3.Lerp(relativeStartPosition, focusPosition - CurrentTarget.position, Mathf.SmoothStep(0, 1, t / FocusAnimationDuration)) + CurrentTarget.position;
                yield return null;
            }

            // Restores the state saved when the animation started.
            positionState = previousPositionState;
        }
    }
    private Coroutine orientationAnimationCoroutine;
    private Coroutine positionAnimationCoroutine;

    #endregion

    private void MouseControls()
    {
        // left mouse click
        if (Input.GetMouseButtonDown(0) && Cursor.visible)
        {
            // Check if the user is interacting with the 3D viewport or an overlapping UI element
            if (!UIViewportDetection.Instance.IsOverViewport || UIViewportDetection.Instance.IsRaycastBlocked)
            {
                return;
            }

            ContextMenuHandler.CloseContextMenu();

            // Layer 17 hits are ignored here, so stars are picked only through StarCamera below.
            if (Physics.Raycast(Cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit) && hit.transform.gameObject.layer != 17)
            {
                SetTarget(hit.transform);
                return;
            }

            //Star picking
            int mask = 0x20000;
            if (Physics.Raycast(StarCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, mask) 
                && StarCamera != null && !isInExplodedView)
            {
                SetTarget(hit.transform);
            }

        }

        // right mouse click
        if (Input.GetMouseButtonUp(1))
        {
            Vector3 mouseDelta = Input.mousePosition - dragStartMousePosition;
            // Any movement since the right button went down means it was a rotation drag, not a
            // click, so no context menu opens.
            if (mouseDelta.magnitude > 0)
            {
                return;
            }

            // A marker click has already opened its own menu; the flag swallows the button release
            // that follows it, once.
            if (clickedMarker)
            {
                clickedMarker = false;
                return;
            }

            RaycastHit hit;
            // Satellite context menus open from the viewport only while a satellite is selected.
            if (isSatellite && Physics.Raycast(Cam.ScreenPointToRay(Input.mousePosition), out hit))
            {
                if (hit.transform.gameObject.layer == (int)Layer.Satellite)
                {
                    SecondaryClick(hit.transform.GetComponent<Satellite>());
                }
            }

        }
    }

    public void SecondaryClick(Satellite sat, bool clickedMarker = false)
    {
        this.clickedMarker = clickedMarker;
        ContextMenuHandler.CloseContextMenu();
        ContextMenuHandler.ConfigureSatelliteContextMenu(sat, SatTarget, RelativeOrbitLine);
    }

    public void SecondaryClick(GroundStation groundStation, bool clickedMarker = false)
    {
        this.clickedMarker = clickedMarker;
        ContextMenuHandler.CloseContextMenu();
        ContextMenuHandler.ConfigureGroundStationContextMenu(groundStation);
    }

    public void SecondaryClick(Asteroid asteroid, bool clickedMarker = false)
    {
        this.clickedMarker = clickedMarker;
        ContextMenuHandler.CloseContextMenu();
        ContextMenuHandler.ConfigureAsteroidContextMenu(asteroid);
    }

    /// <summary>
    /// Puts camera in telescope mode
    /// </summary>
    private void TelescopeMode()
    {
        transform.position = telescope.position;
        // Quaternion(0, 1, 0, 0) is a 180 degree turn about Y, so the camera looks opposite to the
        // telescope's forward axis.
        transform.rotation = telescope.rotation * new Quaternion(0, 1, 0, 0);

        if (HotkeyManager.Instance.KeyDown(HotkeyManager.KeyNames.CameraRollLeft))
        {
            StarCamera.fieldOfView -= 10 * Time.deltaTime;
        }
        if (HotkeyManager.Instance.KeyDown(HotkeyManager.KeyNames.CameraRollRight))
        {
            StarCamera.fieldOfView += 10 * Time.deltaTime;
        }

        // Star camera FOV is kept in [1, 100], then copied to the main camera so both views match.
        if (StarCamera.fieldOfView > 100)
        {
            StarCamera.fieldOfView = 100;
        }
        if (StarCamera.fieldOfView < 1)
        {
            StarCamera.fieldOfView = 1;
        }

        Cam.fieldOfView = StarCamera.fieldOfView;
    }

    /// <summary>
    /// Toggles between free roam camera and the previously selected target
    /// </summary>
    public void ToggleFreeRoam()
    {
        // Free roam cannot be toggled in exploded view or during an animation.
        if (isInExplodedView)
            return;

        if (positionState == ControlState.Animate || orientationState == ControlState.Animate)
            return;

        //When leaving free roam
        if (positionState == ControlState.Free)
        {
            // Later calls win: a remembered star overrides a remembered asteroid, which overrides
            // the last target.
            SetTarget(lastSelectedTarget);
            if (CurrentAsteroid != null)
                SetTarget(CurrentAsteroid.transform);
            if (currentStar != null)
                SetTarget(currentStar.transform);

            Cursor.visible = !Cursor.visible;
            Cursor.lockState = CursorLockMode.None;
        }
        else //When entering free roam
        {
            if (isSatellite)
            {
                isSatellite = false;
                
                SatTarget.Deselect();
            }

            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;

            lastSelectedTarget = CurrentTarget;

            // Set up view rotation variable
            lockedUp = transform.up;

            // Cleared so that leaving free roam always retargets instead of taking the same-target
            // path in SetTarget.
            CurrentTarget = null;

            positionState = orientationState = ControlState.Free;
        }
    }

    /// <summary>
    /// Tracking method for current satellite. Could also be attached
    /// to an event system to make it even more efficient
    /// </summary>
    private void Track()
    {
        // Runs every frame while a satellite is selected, keeping the axes and the parameters tab
        // in step with it.
        if (isSatellite)
        {
            Axis.FollowSatellite(SatTarget);
            Hudm.ParametersTab.UpdateTab(SatTarget);
            SatTarget.UpdateSelected();
        }

        if (GSTarget != null)
        {
            Axis.FollowGroundStation(GSTarget.transform);
        }


    }

    /// <summary>
    /// Sets the camera to track the given object
    /// </summary>
    /// <param name="t">Transform</param>
    public void SetTarget(Transform t)
    {

        // Objects on layer 0 are never selectable.
        if (t.gameObject.layer == 0)
            return;

        // Re-selecting the current target keeps the camera where it is; only a cursor target is
        // reset and re-applied.
        if (CurrentTarget == t) //Useful for focusing on satellite from grid panel
        {
            if (CurrentTarget.gameObject.layer == (int)Layer.Satellite)
            {
                Hudm.ShowInfoWindow(true);
            }

            if (cursorTarget) //if retargeting same cursor
            {
                ResetSelection();
                Hudm.SetInfoName(t.name);
                SwitchTarget(t); //retarget to update axes
            }

            return;
        }

        //cant target when view is exploded
        if (isInExplodedView)
            return;

        //asteroid layer
        if(t.gameObject.layer == 12 && !asteroidClicks && !t.GetComponent<Asteroid>().orbitAndTracked)
            return;

        // While the selected satellite is choosing a Hohmann target, clicks pick the end satellite
        // instead of moving the camera, and clicks on anything else are ignored.
        bool selectingManeuverOrigin = SatTarget != null && SatTarget.hohmannCalcs.state == Hohmann.STATES.SELECTING_TARGET;
        if (selectingManeuverOrigin && t.name == "Earth")
            return;

        //first set isSatellite false if target is not a satellite
        if (isSatellite)
        {
            if (selectingManeuverOrigin)
            {
                Satellite endSat = t.GetComponent<Satellite>();
                if (endSat == null)
                    return;
                print(endSat.name);
                SatTarget.hohmannCalcs.endSat = endSat;
                SatTarget.hohmannCalcs.enabled = true;
                SatTarget.hohmannCalcs.SelectForManuever();
                return;
            }

            isSatellite = false;
            SatTarget.Deselect();//reset whatever the prev target was
        }


        //star targeting
        if (t.gameObject.layer == 17)
        {
            // Stars return before OnCameraTargetSwitch and before CurrentTarget changes, so the
            // camera keeps orbiting the previous target and only the HUD shows the star.
            cursorTarget = true;
            Hudm.SetStar(true);
            Hudm.SetCursorTarget(t);
            currentStar = t.GetComponent<StarParameters>();

            //show the star info
            Hudm.SetStarInfo(currentStar.Info(), currentStar.color);
            Hudm.SetInfoName(currentStar.Name);

            return;
        }

        //invoke this so other managers know something is changing
        OnCameraTargetSwitch?.Invoke(t);

        //asteroid targeting
        if (t.gameObject.layer == 12)
        {
            //update info about it
            cursorTarget = true;
            // Asteroids on this layer are also HUD-only; CurrentTarget is left unchanged.
            CurrentAsteroid = t.GetComponent<Asteroid>();
            Hudm.SetCursorTarget(t);
            Hudm.SetAsteroid(true);
            Hudm.SetAsteroidInfo(CurrentAsteroid.Info());
            Hudm.SetInfoName(CurrentAsteroid.name);


            return;
        }

        ResetSelection();
        _ = snapCamera;

        CurrentTarget = t;
        focusTarget = (CurrentTarget, null);

        // Reset before SwitchTarget, whose ApplyZoom clamps and applies this new scale at once.
        Scale = 1;
        SwitchTarget(t);

        if (EVRAFENSettings.IsolateSelectedPlanet)
        {
            PlanetsManager.ToggleIsolatedView(true);
        }

        focusPosition = CurrentTarget.position;

        //Update sat icon 
        SatIcon.SetFloat("_ScaleX", defaultSatIconSize);
        SatIcon.SetFloat("_ScaleY", defaultSatIconSize);

        Hudm.SetInfoName(t.name);

        //Immediately hide downlinking housekeeping stats
        if(lastSelectedTarget != CurrentTarget) Hudm.ShowDownlinkingWindow(false);
    }

    /// <summary>
    /// Does all the thinking necessary to find out what type of 
    /// target it is this time.
    /// </summary>
    /// <param name="t"></param>
    private void SwitchTarget(Transform t)
    {
        switch (t.gameObject.layer)
        {
            //planets
            case 8:
                PlanetTransform = t;
                CurrentPlanet = t.GetComponent<Planet>();
                SatManager.SetPlanetIndex(CurrentPlanet.PlanetNumber);
                OrbitRadius = t.GetChild(0).localScale.x * 1.1f;

                miniMapTex.texture = CurrentPlanet.Tex;
                miniMap.CurrentPlanet = CurrentPlanet;

                //NOTE: This and unsetting the day night image should be part of the event system of the map picker
                miniMap.SetVisible(true);
                // Only planet number 3 shows the day/night shade on the mini map.
                if (t.GetComponent<Planet>().PlanetNumber == 3) //Shade is image merge between day and night textures
                    miniMapShade.SetActive(true);

                positionState = ControlState.Follow;
                orientationState = ControlState.Orbit;
                ApplyZoom();

                Axis.SetAxesSize(0.7f);
                Axis.SetAxisNames("+X", "-X", "+Y", "-Y", "+Z", "-Z");

                Axis.SetTargetPlanet(PlanetTransform);
                equatorialPlane.SetTarget(t);

                break;

            //satellites
            case (int)Layer.Satellite:
                //set the previous satellite target's hohmann button to be back on when de-selecting it
                Satellite prevSat = SatTarget; //store prevSat
                if(prevSat != null && prevSat.hohmannCalcs != null) prevSat.hohmannCalcs.DockingManeuverBtn.enabled = true;


                SatTarget = t.GetComponent<Satellite>();
                SatTarget.OnSelect();
                Hudm.SatelliteSelected(SatTarget);


                OrbitRadius = t.localScale.z * 0.67f;

                miniMap.SetVisible(true);
                isSatellite = true;

                PlanetTransform = SatTarget.PlanetTransform;

                CurrentPlanet = PlanetTransform.GetComponent<Planet>();
                SatManager.SetPlanetIndex(CurrentPlanet.PlanetNumber);


                //Day night image
                miniMapTex.texture = CurrentPlanet.Tex;
                miniMapShade.SetActive(true);

                SatFov.Planet = PlanetTransform.GetChild(0);
                SatFov.Satellite = SatTarget;

                // The camera is parented to the satellite; ResetSelection unparents it before the
                // next selection.
                Cam.transform.SetParent(SatTarget.transform);

                positionState = ControlState.Follow;
                orientationState = ControlState.Orbit; 
                ApplyZoom();

                Axis.SetAxesSize(.15f);
                Axis.SetAxisNames("C+", "C-", "R-", "R+", "I+", "I-");

                Axis.SetTarget(SatTarget.transform, true);

                equatorialPlane.SetTarget(PlanetTransform);

                break;

            //ground stations
            case (int)Layer.GroundStation:
                GSTarget = t.GetComponent<GroundStation>();

                PlanetTransform = GSTarget.PlanetTransform.parent;
                CurrentPlanet = PlanetTransform.GetComponent<Planet>();

                SatManager.SetPlanetIndex(CurrentPlanet.PlanetNumber);

                Hudm.SetGroundInfo();

                OrbitRadius = t.localScale.z * 2.5f;

                miniMap.SetVisible(true);
                Cam.transform.SetParent(t);

                miniMapTex.texture = CurrentPlanet.Tex;
                miniMapShade.SetActive(true);

                positionState = ControlState.Follow;
                orientationState = ControlState.Orbit;
                ApplyZoom();

                Axis.GroundStationAxis(t);

                Axis.SetAxesSize(.7f);
                Axis.SetAxisNames("+X", "-X", "+Y", "-Y", "+Z", "-Z");

                Axis.SetTarget(t, true);

                equatorialPlane.SetTarget(PlanetTransform);
                break;

            //Asteroids.
            case 11:
                PlanetTransform = t;
                //the smaller the asteroid the closer the camera gets lol
                //the camera can look so cool when its looking through them tho
                OrbitRadius = t.localScale.z * 1.1f;
                CurrentPlanet = null;


                //planet index zero = no planets
                SatManager.SetPlanetIndex(0);

                positionState = ControlState.Follow;
                orientationState = ControlState.Orbit;
                ApplyZoom();

                Axis.SetAxesSize(0.7f);
                Axis.SetAxisNames("+X", "-X", "+Y", "-Y", "+Z", "-Z");

                Axis.SetTargetPlanet(t);

                equatorialPlane.SetTarget(PlanetTransform);
                break;

            case 21:
                // For this layer the parent transform is the planet.
                PlanetTransform = t.parent;

                OrbitRadius = t.localScale.x * 1.1f;

                Cam.transform.SetParent(t);

                CurrentPlanet = PlanetTransform.GetComponent<Planet>();
                SatManager.SetPlanetIndex(CurrentPlanet.PlanetNumber);

                positionState = ControlState.Follow;
                orientationState = ControlState.Orbit;
                ApplyZoom();

                Axis.SetAxesSize(.7f);
                Axis.SetAxisNames("+X", "-X", "+Y", "-Y", "+Z", "-Z");

                Axis.SetTarget(t, true);

                equatorialPlane.SetTarget(PlanetTransform);

                break;
            default:
                Debug.Log("you done clicking");
                break;
        }
    }

    /// <summary>
    /// Resets current target parameters
    /// </summary>
    private void ResetSelection()
    {
        //reset transform position
        transform.SetParent(null);
        transform.localScale = Vector3.one;

        //reset selecting variables
        cursorTarget = false;
        SatTarget = null;
        GSTarget = null;
        CurrentAsteroid = null;

        //update UI
        TargetButton.SetActive(false);

        //turn off the context menu 
        ContextMenuHandler.CloseContextMenu();

        //turn off the relative orbits
        RelativeOrbitLine.ToggleRelativeOrbit(false);

        positionState = ControlState.Follow;
        orientationState = ControlState.Orbit;
        Axis.transform.position = Vector3.zero;
        Hudm.SetVisible(false);

        Hudm.SetStar(false);

        miniMap.SetVisible(false);
        miniMapShade.SetActive(false);

        TargetCanvas.gameObject.SetActive(false);

        GroundTrace.Instance.HideTracePoints();

        SatFov.Planet = null;
        SatFov.Satellite = null;

        Hudm.ShowInfoWindow(false);
        Hudm.NewSelection();
    }

    private void ResetTarget(Component target)
    {
        ResetSelection();
        switch (target)
        {
            case Satellite s:
                // Cleared before SetTarget; otherwise SetTarget would call Deselect on SatTarget,
                // which ResetSelection has just set to null.
                isSatellite = false;
                SetTarget(s.PlanetTransform);
                break;
            case GroundStation gs:
                transform.parent = null;
                SetTarget(gs.Planet.transform);
                break;
            case Asteroid a:
                cursorTarget = false;
                CurrentAsteroid = null;
                Hudm.SetInfoName(CurrentTarget.name);
                SwitchTarget(CurrentTarget);
                break;
        }
    }

    /// <summary>
    /// Manages zooming into the exploded view
    /// </summary>
    /// <returns></returns>
    public IEnumerator ZoomToExplodedView()
    {
        float t = 0;
        const float explodedZoomSpeed = 0.25f;

        while (t != 1)
        {
            t += Time.deltaTime * explodedZoomSpeed;
            yield return t;
        }
    }

    void OnDestroy()
    {
        SatIcon.SetFloat("_ScaleX", defaultSatIconSize);
        SatIcon.SetFloat("_ScaleY", defaultSatIconSize);
    }

    public static event System.Action OnLateUpdate;
}
