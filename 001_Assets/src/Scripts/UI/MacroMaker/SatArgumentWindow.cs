/*
 * Holds the scene references for the macro maker's argument panel. These cover the content parent
 * for argument rows and a pop-out editor for free-string entries with character-count labels. They
 * also cover the command description panels and two control sets, one for adding a new command and
 * one for editing an existing one. A presets area adds a dropdown, a name input, save, add and
 * delete buttons, and a result window for preset updates. The State enum names one locked mode and
 * two unlocked modes, which differ in whether the input can be saved.
 */
using System.Collections.Generic;
using EVRAFEN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Contains all the arguments. Allows cancelling, enabling editing and saving of the arguments.
/// </summary>
public class SatArgumentWindow : MonoBehaviour
{
    // contains all the input argument elements
    [SerializeField] public Transform Content;

    [SerializeField] private GameObject FreeStringPopoutWindow;
    [SerializeField] private Text FreeStringEntryLabel;
    [SerializeField] public Button CancelEntryButton;
    [SerializeField] public Button FreeStringEntrySave;
    [SerializeField] public Button CloseEntryButton;
    [SerializeField] private TMP_InputField FreeStringEntry;
    [SerializeField] private TextMeshProUGUI minCharacterCountText;
    [SerializeField] private TextMeshProUGUI currentMaxCharacterCountText;

    [SerializeField] private GameObject commandDescriptionPanel;
    [SerializeField] private GameObject requiredArgInfoPanel;
    [SerializeField] private Text CommandLabel;
    [SerializeField] private Text CommandDescription;

    /// <summary>
    /// ControlsNew and ControlsEdit are separate control groups. The buttons below are public
    /// fields, so other scripts can attach click listeners to them directly.
    /// </summary>
    [SerializeField] private GameObject ControlsNew;
    [SerializeField] private GameObject ControlsEdit;
    [SerializeField] private GameObject NoArgumentDisplay;
    public Button CancelAddToMacroMakerBtn;
    public Button AddToMacroMakerBtn;
    public Button SaveArgumentsBtn;
    public Button CancelArgumentEditBtn;
    public Button EnableEditArgumentsBtn;

    [SerializeField] private bool unitTestMode = false;

    [Header("Presets")]
    [SerializeField] private GameObject applyPresetPanel;
    [SerializeField] private GameObject savePresetPanel;
    [SerializeField] private TMP_Dropdown presetDropdown;
    [SerializeField] private GameObject presetLoadingPanel;
    [SerializeField] private ResultDisplayWindow updatePresetResultWindow;
    [SerializeField] private Button addPresetBtn;
    [SerializeField] private Button savePresetBtn;
    [SerializeField] private Button deletePresetBtn;
    [SerializeField] private Button cancelSavePresetBtn;
    [SerializeField] private Button acceptSavePresetBtn;
    [SerializeField] private TMP_InputField presetNameInput;
    /// <summary>
    /// The presets list starts empty rather than null, so it can be read before any preset has been
    /// loaded.
    /// </summary>
    private bool arePresetsLoading = false;
    private List<MacroInstructionPreset> presets = new();

    /// <summary>
    /// Colours are kept as #RRGGBB hex strings, not as Color values.
    /// </summary>
    private const string orangeColorHexCode = "#FDCE00";
    private const string whiteColorHexCode = "#FFFFFF";
    private const string redColorHexCode = "#FF4C4C";

    /// <summary>
    /// UnlockedCanBeSaved and UnlockedCanNotBeSaved both allow editing. They differ only in whether
    /// the current input may be stored.
    /// </summary>
    public enum State
    {
        Locked,
        UnlockedCanBeSaved,
        UnlockedCanNotBeSaved
    }
}
