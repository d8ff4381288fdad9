using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/* Script that controls UI layout behavior and canvas components.
 */
public class MainCanvas : MonoBehaviour
{

    // Enum of Layout modes for dialogs in sidebars/fullscreen layout
    public enum LayoutMode
    {
        TwoWaySplit,
        ThreeWaySplit,
        FullScreen
    }


    // Enum of sources of toggle events for the three left dialogs (pass with toggle function)
    public enum ToggleContentLeftSources
    {
        ExplodedView,
        Telemetry
    }

    public static MainCanvas Instance;

    #region Serialized variables

        [Header("Scene Objects")]

        public HudManager HudManager;
        public CameraControl CameraControl;
        public SatelliteManager SatelliteManager;
        public GroundStationManager GroundStationManager;
        public AsteroidManager AsteroidManager;
        public SatDiagnostics SatDiagnostics;

        public GameObject AxisObject;
        public GameObject EquatorialPlane;

        [Header("Internal Objects")]

        public OverPassInfo OverPassInfo;
        public DayNightMiniMap MiniMap;
        public EVRAFEN.ControlPanel ControlPanel;
        public TransferWindow TransferWindow;
        public RangeFanWindow RangeFanWindow;
        public OrbitPlannerWindow OrbitPlannerWindow;
        public EVRAFEN.Downlinking.DownlinkingWindow DownlinkingWindow;

        [Header("Main Layout Holders")]
        [SerializeField] GameObject DialogsHolder; // holder for left and right sidebars
        [SerializeField] GameObject FullScreenHolder; // holder for right-upper dialog
        [SerializeField] GameObject DialogLeft; // left sidebar
        [SerializeField] LayoutAnimator TopLayout; // top-right open/close layout
        [SerializeField] GameObject DialogRight; // right sidebar

        [Header("Layout Buttons")]
        [SerializeField] Button RightUpperFullScreenBtn; // button to fullscreen right-upper dialog
        [SerializeField] Button RightUpperRestoreBtn; // button to restore right-upper dialog
        [SerializeField] Button TopOpenBtn; // button to toggle top right dialog open
        [SerializeField] Button TopCloseBtn; // button to toggle top right dialog closed

        [Header("Content Holders")]
        [SerializeField] Transform RightUpperContentHolder; // content holder for right-upper dialog (default)
        [SerializeField] Transform FullScreenContentHolder; // content holder for right-upper dialog (fullscreen)

        [Header("Confirmation Window")]
        [SerializeField] Transform ConfirmationDialogHolder; // holder for confirm/cancel dialogs instantiated at runtime
        [SerializeField] GameObject ConfirmationDialogPrefab; // prefab for confirm/cancel dialogs

    #endregion

    #region Non-serialized variables

        LayoutMode layout;
        /// <summary>
        /// called from dialogs to set layout
        /// </summary>
        public LayoutMode Layout
        {
            get { return layout; }

            set
            {
                // set GameObject active depending on what layout is used
                layout = value;

                DialogsHolder.SetActive(false);
                FullScreenHolder.SetActive(false);

                if (layout == LayoutMode.ThreeWaySplit)
                {
                    DialogsHolder.SetActive(true);
                    return;
                }

                if (layout == LayoutMode.FullScreen)
                {
                    FullScreenHolder.SetActive(true);
                }
            }
        }

        // list of instantiated confirmation dialogs
        List<ConfirmationDialog> confirmationDialogs = new List<ConfirmationDialog>();

        // list of toggleSource events calling left content holder visibility
        List<ToggleContentLeftSources> toggleContentLeftSources = new List<ToggleContentLeftSources>();

    #endregion

    #region Monobehavior functions

        private void Awake()
        {
            Instance = this;

            // this fails on headless server build, do a safety check before assigning UI button events
            RightUpperFullScreenBtn?.onClick.AddListener(() => ToggleContentRightUpperToFullscreen(true));
            RightUpperRestoreBtn?.onClick.AddListener(() => ToggleContentRightUpperToFullscreen(false));

            ToggleContentRightVisibility(false);

            TopOpenBtn.onClick.AddListener(() => {
                ToggleTopLayout(true);
                CameraControl.SetScreenspacePositionY(0.35f); // move earth down when dialog is open
                });

            TopCloseBtn.onClick.AddListener(() => {
                ToggleTopLayout(false);
                CameraControl.SetScreenspacePositionY(0.5f); // move earth back to center when dialog is closed
                });
        }

    #endregion

    #region Public functions

        /// <summary>
        /// Toggles top-right dialog open/close visibility
        /// </summary>
        /// <param name="shouldOpen">wether or not to open the top row</param>
        public void ToggleTopLayout(bool shouldOpen)
        {
            // toggle buttons
            TopOpenBtn.interactable = !shouldOpen;
            TopOpenBtn.GetComponent<Image>().raycastTarget = !shouldOpen;
            TopCloseBtn.interactable = shouldOpen;
            TopCloseBtn.GetComponent<Image>().raycastTarget = shouldOpen;

            // toggle dialog
            TopLayout.Move(shouldOpen);
        }

        /// <summary>
        /// Used by dialogs to toggle contents between holders (UI/parenting hierarchy).
        /// </summary>
        /// <param name="toFullScreen">wether to move the right-upper content to fullscreen or back</param>
        private void ToggleContentRightUpperToFullscreen(bool toFullScreen)
        {
            // set flag
            if (toFullScreen)
            {
                Layout = LayoutMode.FullScreen;
                ChangeContentParent(RightUpperContentHolder, FullScreenContentHolder);
            } else
            {
                Layout = LayoutMode.ThreeWaySplit;
                ChangeContentParent(FullScreenContentHolder, RightUpperContentHolder);
            }
        }

        // changes parent holder of dialog content
        private void ChangeContentParent(Transform oldParent, Transform newParent)
        {
            // iterate through children individually
            // since passing a collection for SetParent (foreach) would result in modifying the original container
            int count = oldParent.childCount;
            for (int i = 0; i < count; i++)
            {
                Transform child = oldParent.GetChild(0);
                child.parent = newParent;
                child.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                child.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
            }
        }

        /// <summary>
        /// Toggles interactoin blocker, instantiates dialogs and sets button events (called by dialogs).
        /// </summary>
        /// <param name="type">dialog type</param>
        /// <param name="message">dialog message</param>
        /// <param name="acceptButtonMessage">accept button text</param>
        /// <param name="size">size of dialog</param>
        /// <param name="acceptFunction">what to do when pressing accept button</param>
        /// <param name="cancelFunction">what to do when pressing cancel button</param>
        /// <param name="closeFunction">what to do when closing the dialog</param>
        public void ShowConfirmationWindow(ConfirmationDialog.ConfirmationDialogType type = ConfirmationDialog.ConfirmationDialogType.CancelAccept,
            string message = "", string acceptButtonMessage = "Accept", ConfirmationDialog.ConfirmationWindowSizeNames size = ConfirmationDialog.ConfirmationWindowSizeNames.Small, UnityAction acceptFunction = null,
            UnityAction cancelFunction = null,
            UnityAction closeFunction = null)
        {
            // instantiate dialog
            GameObject go = Instantiate(ConfirmationDialogPrefab, ConfirmationDialogHolder);

            // initialize dialog, automatically sets buttons (e.g. closes dialog on pressing of accept and cancel)
            ConfirmationDialog confirmationDialog = go.GetComponent<ConfirmationDialog>();
            confirmationDialog.Init(type, message, acceptButtonMessage, size);

            // set event for accept button
            confirmationDialog.SetAcceptFunction(acceptFunction);
            confirmationDialog.SetCancelFunction(cancelFunction);
            confirmationDialog.SetCloseFunction(closeFunction);

            confirmationDialogs.Add(confirmationDialog);

            // make interaction blocked visible
            ConfirmationDialogHolder.gameObject.SetActive(true);

            // hook into dialog close event to remove self from confirmationDialogs (or at least do nothing if by some reason not added)
            // hides interaction blocker by cheking if another dialog is active
            confirmationDialog.onClosed += delegate ()
            {
                confirmationDialogs.Remove(confirmationDialog);
                ConfirmationDialogHolder.gameObject.SetActive(confirmationDialogs.Count > 0);
            };
        }

        /// <summary>
        /// Toggles show-UI parent holder for interaction blocker.
        /// </summary>
        /// <param name="isVisible">Wether or not to show self</param>
        public void ToggleInteractionBlocker(bool isVisible)
        {
            ConfirmationDialogHolder.gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Switches right-most dialog on or off.
        /// </summary>
        /// <param name="isVisible">wether or not to show self</param>
        public void ToggleContentRightVisibility(bool isVisible)
        {
            DialogRight.SetActive(isVisible);
        }

        /// <summary>
        /// Switches open or close left dialogue.
        /// </summary>
        /// <param name="toggleSource">Event calliner (flag)</param>
        /// <param name="isVisible">wether or not to show self</param>
        public void ToggleContentLeft(ToggleContentLeftSources toggleSource, bool isVisible)
        {
            // modify caller list
            if (isVisible)
            {
                // if not in list, add
                if (!toggleContentLeftSources.Contains(toggleSource)) {
                    toggleContentLeftSources.Add(toggleSource);
                }
            } else
            {
                // remove from list
                toggleContentLeftSources.Remove(toggleSource);
            }

            // if list emptied or instructed to show, toggle dialog
            if (isVisible || toggleContentLeftSources.Count == 0)
            {
                DialogLeft.GetComponent<LayoutAnimator>().Move(isVisible);
            }
        }

    #endregion

}
