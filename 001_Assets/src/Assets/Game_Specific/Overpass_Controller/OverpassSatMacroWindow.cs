/*
 * Gathers the state and scene references for a satellite macro detail window. These cover a
 * tracked macro and a displayed macro, a result history, the per-command row components, and
 * serialized text, button, popup and panel references grouped under inspector headers. Awake hides
 * the main window, so it starts closed whatever its active state in the saved scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EVRAFEN.Utilities;
using System;
using TMPro;

public class OverpassSatMacroWindow : MonoBehaviour
{
    #region Data Variables
    private SatMacro currentSatMacro;
    private SatMacro displayedSatMacro;

    private List<SatMacroResult> macroHistory = new List<SatMacroResult>();
    private List<OverpassSatMacroText> overpassSatMacroTexts = new List<OverpassSatMacroText>();

    public SatMacroIcon ActiveSatMacroIcon;
    private string currentMacroID = "";
    #endregion

    #region Unity Objects

    //Main Window
    public GameObject UIWindow;

    //Version History
    [Header("Version History")]
    [SerializeField] private TMP_Dropdown historyDropdown;
    [SerializeField] private GameObject historyLoadingIcon;
    [SerializeField] private Button copyHistoryMacroIDBtn;
    [SerializeField] private GameObject viewingOldHistoryPanel;

    //Text Objects
    [Header("Text Objects")]
    [SerializeField] private Text headerText;
    [SerializeField] private Text satMacroIDText;
    [SerializeField] private Text issuedByText;
    [SerializeField] private Text satNameText;
    [SerializeField] private Text groundStationText;
    [SerializeField] private Text issuedTimeText;
    [SerializeField] private Text dispatchTimeText;
    [SerializeField] private Text linkTimeText;
    [SerializeField] private Text deltaLinkTimeText;
    [SerializeField] private Text lastMacroRefreshText;
    [SerializeField] private GameObject satCommandList;
    [SerializeField] private GameObject satCommandTextPrefab;

    //Button Handler
    //  Overpass specific
    [Header("Button Handler")]   
    [SerializeField] private Button copyMacroIDBtn;
    [SerializeField] private Button goToLinkTimeButton;
    [SerializeField] private Button closeButton;
    //  Player specific
    [SerializeField] private Button refreshFromAPIButton;
    [SerializeField] private Toggle autoRefreshMacroToggle;
    [SerializeField] private Button editMacroButton;
    [SerializeField] private GameObject cannotEditMacroIcon;
    [SerializeField] private Popup cannotEditMacroAlert;
    [SerializeField] private Button cancelMacroButton;
    [SerializeField] private GameObject cannotCancelMacroIcon;
    [SerializeField] private Popup cannotCancelMacroAlert;
    [SerializeField] private CancelMacroWindow cancelMacroWindow;
    /// <summary>
    /// These fields are not serialized, so the inspector never fills them and code must assign them
    /// before use.
    /// </summary>
    private CameraControl cameraControl;
    private SatDiagnostics satDiagnostics;

    [SerializeField] private GameObject editingMacroWarningPanel;

    //External Windows
    [Header("External Windows")]
    [SerializeField] private Transform dataWindowHolder;
    [SerializeField] private GameObject dataWindowPrefab;

    //Error Reporting
    [Header("Error Reporting")]
    [SerializeField] private GameObject errorPanel;
    [SerializeField] private Text errorCode;
    [SerializeField] private Text errorText;

    #endregion

    /// <summary>
    /// The quoted separators are emitted literally, so the output always uses dashes, colons and a
    /// trailing space whatever the current culture; the year has two digits and hours use the
    /// 24-hour clock.
    /// </summary>
    private const string UTCFormat = "dd'-'MM'-'yy' 'HH':'mm':'ss' '";
    private bool allCommandsMatch = true;

    private const int EditMacroMinutesThreshold = 5;

    private void Awake()
    {
        // Awake runs when the component first loads, before any Start, so no other script sees the
        // window open on the first frame.
        UIWindow.SetActive(false);
    }

    #region MacroCommands
    private int currentlyProcessSatMacroTextIndex;
    #endregion

}
