/*
 * Lets the user take a part, place it on a surface under the mouse, then rotate and scale it in
 * three click-driven stages, or select, deselect and delete placed parts. LateUpdate raycasts from
 * the camera every frame; while a cursor model is held it runs a state machine over
 * InteractionMode, otherwise clicks select or deselect the hit object. SetCursorModel starts the
 * cycle, PlaceObject parents the model to the hit collider, and KeepAttached re-seats it along the
 * surface normal stored in normalCheat during rotation and scaling. Selection appends a highlight
 * material as the last slot, which deselection removes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ModelTool : MonoBehaviour
{
    private static ModelTool _instance;
    /// <summary>
    /// Set in Awake, so it is null for callers that run before then.
    /// </summary>
    public static ModelTool Instance { get { return _instance; } }

    //Button Initializers
    public Transform positioningSphere;
    public Button cancelButton;

    //Material Settings
    public Material selectedModelHighlightMaterial;

    //Component Scripts
    TallyPanel Tally;
    TelemetryList Telemetry;
    Workbench Bench;

    GameObject cursorModel;
    GameObject selectedModel;
    Camera myCamera;

    /// <summary>
    /// Screen position the current rotation drag is measured from.
    /// </summary>
    Vector3 modelRotationMouseTracker = Vector3.zero;

    /// <summary>
    /// Local position relative to the part the model was placed on, taken right after placement;
    /// KeepAttached converts it back to world space as its anchor.
    /// </summary>
    Vector3 modelFirstPosition;
    Quaternion originalRotation;
    Vector3 defaultModelScale = Vector3.one;

    //User Interaction Variables
    bool snapRotationMode = true;
    /// <summary>
    /// Degrees per step; each Euler angle is rounded to a multiple of this in snap mode.
    /// </summary>
    float rotationSnap = 45;

    /// <summary>
    /// The first instance to wake keeps the slot and any later duplicate destroys its whole
    /// GameObject.
    /// </summary>
    private void Awake()
    {
        //check if another instance exists and if so, destroy self; presume that this is the original
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        _instance = this;
    }

    /// <summary>
    /// Helper transform parented to the clicked collider at placement, with its forward pointing
    /// along the hit normal, so KeepAttached can read the surface normal in world space even if
    /// that part moves.
    /// </summary>
    Transform normalCheat;

    private enum InteractionMode
    {
        POSITION, ROTATION, SCALE
    };

    private InteractionMode interactionMode;

    void Start()
    {
        // Needs a Camera on the same GameObject.
        myCamera = GetComponent<Camera>();
        interactionMode = InteractionMode.POSITION;
        normalCheat = new GameObject().transform;

        // The other singletons are read here rather than in Awake, so they must be set before this
        // Start runs.
        Tally = TallyPanel.Instance;
        Telemetry = TelemetryList.Instance;
        Bench = Workbench.Instance;
    }

    void LateUpdate()
    {
        Ray ray = myCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        // hit only holds valid data when hasHit is true.
        bool hasHit = Physics.Raycast(ray, out hit);

        if (cursorModel)//if holding an object with the intent to place
        {
            switch (interactionMode)
            {
                case InteractionMode.POSITION:
                    if (hasHit)
                    {
                        positioningSphere.transform.position = hit.point;
                        Debug.DrawLine(hit.point, hit.point + hit.normal, Color.red, Time.deltaTime);
                    }
                    else
                    {
                        // With nothing under the mouse, the sphere is moved to the camera position
                        // minus (1, 1, 1).
                        positioningSphere.transform.position = myCamera.transform.position - Vector3.one;
                    }

                    // Holds the model at the ray origin, shifted left and down by 1.2 times its
                    // collider extents and 2 units along world z; extents of (0.5, 0.5) give an
                    // offset of (-0.6, -0.6, 2). Needs a MeshCollider.
                    cursorModel.transform.position = ray.origin + new Vector3(-1.2f * cursorModel.GetComponent<MeshCollider>().bounds.extents.x, -1.2f * cursorModel.GetComponent<MeshCollider>().bounds.extents.y, 2);

                    // PlaceObject runs before the scale, local position and rotation are captured,
                    // so all of them are relative to the new parent that KeepAttached and scaling
                    // work from.
                    if (Input.GetMouseButtonDown(0) && hit.collider && !isMouseOverUI())
                    {
                        positioningSphere.transform.position = myCamera.transform.position - Vector3.one;
                        PlaceObject(hit);
                        cancelButton.gameObject.SetActive(false);

                        modelRotationMouseTracker = Input.mousePosition;
                        defaultModelScale = cursorModel.transform.localScale;
                        modelFirstPosition = cursorModel.transform.localPosition;

                        normalCheat.parent = hit.collider.transform;
                        normalCheat.position = hit.point;
                        normalCheat.LookAt(normalCheat.position + hit.normal);
                        originalRotation = cursorModel.transform.localRotation;
                        interactionMode = InteractionMode.ROTATION;
                    }

                    break;

                case InteractionMode.ROTATION:
                    // Rotation pauses while the right button is held, and the tracker is reset on
                    // release so that movement isn't applied.
                    if (Input.GetMouseButtonUp(1))//last frame
                    {
                        modelRotationMouseTracker = Input.mousePosition;
                    }

                    if (!Input.GetMouseButton(1))
                    {
                        // Pixel distance from the tracker, applied as degrees one to one.
                        float mouseX = (modelRotationMouseTracker.x - Input.mousePosition.x) * 1;
                        float mouseY = (modelRotationMouseTracker.y - Input.mousePosition.y) * 1;

                        if (snapRotationMode)
                        {
                            // The full drag is applied and then rounded, and the tracker resets
                            // only when rounding reaches a new rotation, so small drags build up
                            // until they cross half a step, about 22.5 pixels at 45.
                            cursorModel.transform.Rotate(-mouseY, mouseX, 0, Space.World);//rotate 45 degrees at a time
                            cursorModel.transform.localRotation = Quaternion.Euler(Mathf.Round(cursorModel.transform.localRotation.eulerAngles.x / rotationSnap) * rotationSnap,
                                Mathf.Round(cursorModel.transform.localRotation.eulerAngles.y / rotationSnap) * rotationSnap,
                                Mathf.Round(cursorModel.transform.localRotation.eulerAngles.z / rotationSnap) * rotationSnap);
                            if (cursorModel.transform.localRotation != originalRotation)
                            {
                                originalRotation = cursorModel.transform.localRotation;
                                modelRotationMouseTracker = Input.mousePosition;
                            }
                        }
                        else
                        {
                            // Free mode resets the tracker every frame, so each frame rotates only
                            // by that frame's movement.
                            modelRotationMouseTracker = Input.mousePosition;
                            cursorModel.transform.Rotate(-mouseY, mouseX, 0, Space.World);
                        }

                        // Rotating changes how far the mesh reaches along the normal, so the model
                        // is re-seated each frame.
                        KeepAttached();
                        if (Input.GetMouseButtonDown(0) && !isMouseOverUI())
                        {
                            interactionMode = InteractionMode.SCALE;
                        }
                    }

                    break;

                case InteractionMode.SCALE:
                    // Scale follows mouse height: 0.1 times the placement scale at the bottom, 1.6
                    // at mid-screen, 3.1 at the top.
                    cursorModel.transform.localScale = defaultModelScale * ((Input.mousePosition.y * 3 / Screen.height) + 0.1f);
                    KeepAttached();
                    // The third click releases the model, frees normalCheat and saves the tally
                    // values.
                    if (Input.GetMouseButtonDown(0))
                    {
                        cursorModel = null;
                        normalCheat.parent = null;
                        interactionMode = InteractionMode.POSITION;
                        Tally.SaveDefinerValues();
                    }
                    break;
            }
        }
        else //if the cursor is empty
        {
            if (hasHit)
            {
                if (Input.GetMouseButtonDown(0) && hit.collider && !isMouseOverUI())
                {
                    SelectObject(hit);
                }
            }


            // Clicking empty space outside the UI clears the selection.
            if (Input.GetMouseButtonDown(0) && !hasHit && selectedModel && !isMouseOverUI())
            {
                DeselectObject();
            }
        }



        if (Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            // Zoom stops at size 0.5; the bench x follows size / 2.5, so size 5 puts it at x = 2.
            myCamera.orthographicSize = Mathf.Max(myCamera.orthographicSize + Input.GetAxis("Mouse ScrollWheel"), 0.5f);
            Bench.transform.position = new Vector3(myCamera.orthographicSize / 2.5f, Bench.transform.position.y, Bench.transform.position.z);
        }

    }

    /// <summary>
    /// The ray starts 1000 units behind the model along -normal and points back along the normal,
    /// so the collider hit distance d gives |1000 - d|, the gap from pivot to the mesh's far side.
    /// Moving the pivot that far out from the anchor keeps that side on the surface. A missed
    /// raycast leaves distance 0, giving 1000.
    /// </summary>
    void KeepAttached()
    {
        // Relies on the parent set by PlaceObject.
        Vector3 referenceVector = cursorModel.transform.parent.TransformPoint(modelFirstPosition);
        Vector3 normal = normalCheat.forward;

        RaycastHit oppositeHit;
        Ray oppositeRay = new Ray(cursorModel.transform.position, -normal);
        oppositeRay.origin = oppositeRay.GetPoint(1000);
        oppositeRay.direction = -oppositeRay.direction;
        cursorModel.GetComponent<MeshCollider>().Raycast(oppositeRay, out oppositeHit, float.MaxValue);

        float deltadistance = Mathf.Abs(Vector3.Distance(oppositeRay.origin, cursorModel.transform.position) - oppositeHit.distance);

        cursorModel.transform.position = referenceVector + (normal * deltadistance);

        Debug.DrawLine(referenceVector, referenceVector + (normal * deltadistance), Color.magenta, Time.deltaTime, false);
    }

    /// <summary>
    /// Clears any earlier selection first, so only one highlight slot is ever appended.
    /// </summary>
    void SelectObject(RaycastHit hit)
    {
        if (selectedModel)
        {
            DeselectObject();
        }

        cancelButton.gameObject.SetActive(true);
        selectedModel = hit.collider.gameObject;

        var mats = selectedModel.GetComponent<MeshRenderer>().materials;
        int matLength = mats.Length;
        Material[] newMats = new Material[matLength + 1];
        for (int i = 0; i < matLength; i++)
        {
            newMats[i] = selectedModel.GetComponent<MeshRenderer>().materials[i];
        }
        newMats[matLength] = selectedModelHighlightMaterial;
        selectedModel.GetComponent<MeshRenderer>().materials = newMats;

        Telemetry.Populate(selectedModel);
    }

    /// <summary>
    /// Drops the last material slot, relying on SelectObject having put the highlight there.
    /// Telemetry is hidden unless the wizard is open, then tally values are saved.
    /// </summary>
    void DeselectObject()
    {
        if (selectedModel)
        {
            var mats = selectedModel.GetComponent<MeshRenderer>().materials;
            int matLength = mats.Length;
            Material[] newMats = new Material[matLength - 1];
            for (int i = 0; i < matLength - 1; i++)
            {
                newMats[i] = selectedModel.GetComponent<MeshRenderer>().materials[i];
            }
            selectedModel.GetComponent<MeshRenderer>().materials = newMats;

            selectedModel = null;
            cancelButton.gameObject.SetActive(false);

            if (!Bench.telemetryWizard.gameObject.activeSelf)
            {
                Telemetry.ToggleVisible(false);
            }

            Tally.SaveDefinerValues();
        }
    }

    void PlaceObject(RaycastHit hit)
    {
        // The collider is turned back on so later raycasts, including KeepAttached's, can hit the
        // placed model.
        if (cursorModel.GetComponent<Collider>())
        {
            cursorModel.GetComponent<Collider>().enabled = true;
        }

        // Parenting makes the model follow the part it was placed on.
        cursorModel.transform.parent = hit.collider.transform;
        cursorModel.transform.position = hit.point;
        cursorModel.transform.rotation = Quaternion.Euler(hit.normal);
    }

    /// <summary>
    /// Replaces any held model and restarts at positioning.
    /// </summary>
    public void SetCursorModel(string newModelKey)
    {
        Destroy(cursorModel);
        cursorModel = SatelliteFactory.Instance.InstantiateAndCalibrate(SatelliteFactory.Instance.partDictionary[newModelKey]);
        interactionMode = InteractionMode.POSITION;
        cancelButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// A held model takes priority over the selection; deleting a placed part refreshes the tally
    /// instead of saving it.
    /// </summary>
    public void Delete()
    {
        if (cursorModel)
        {
            Destroy(cursorModel);
            cursorModel = null;
            interactionMode = InteractionMode.POSITION;
            cancelButton.gameObject.SetActive(false);
        }
        else if (selectedModel)
        {
            Destroy(selectedModel);
            selectedModel = null;
            cancelButton.gameObject.SetActive(false);

            if (!Bench.telemetryWizard.gameObject.activeSelf)
            {
                Telemetry.ToggleVisible(false);
            }
            Tally.Refresh();
        }
    }

    bool isMouseOverUI()
    {
        // Needs an active EventSystem in the scene.
        return EventSystem.current.IsPointerOverGameObject();
    }

    public void ToggleSnapRotation()
    {
        snapRotationMode = !snapRotationMode;
    }
}
