/*
 * Holds the serialized references for one row of the argument list: a name label and a units
 * label, plus one input group per argument kind. The kinds are integer, double, string, bool,
 * date-time, constant and multi-select, and each has its own dropdown or free-text input. The
 * integer default is a BigInteger, while the double default is a plain double paired with a
 * revert-to-default button. Each row also carries highlight objects, even and odd backgrounds, a
 * saved-value panel with pop-out buttons, and a LayoutElement beside two row-height constants.
 */
using System.Collections.Generic;
using System.Numerics;
using EVRAFEN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Prefab for each individual argument in the argument list
/// </summary>
public class SatCommandArgument : MonoBehaviour
{
    [SerializeField] private Text nameLabel;
    [SerializeField] private Text units;

    [SerializeField] private GameObject IntObj;
    [SerializeField] private GameObject doubleObj;
    [SerializeField] private GameObject BoolObj;

    // Int
    [Header("Int")]
    [SerializeField] private Dropdown intListDropdown;
    [SerializeField] private InputField intRangeInput;
    /// <summary>
    /// BigInteger has no fixed width, so the default can hold integers beyond the range of long.
    /// </summary>
    private BigInteger intDefaultValue;

    // Double
    [Header("Double")]
    [SerializeField] private Dropdown doubleListDropdown;
    [SerializeField] private InputField doubleRangeInput;
    [SerializeField] private Button revertToDefaultButton;
    private Popup revertToDefaultButtonPopup;
    private double doubleDefaultValue;

    // String
    [Header("String")]
    [SerializeField] private GameObject StrObj;
    [SerializeField] private Dropdown StrListInput;
    [SerializeField] private InputField StrFreeInput;
    /// <summary>
    /// For free strings, the row shows a regex pattern with an info popup and minimum and maximum
    /// character counts.
    /// </summary>
    [SerializeField] private TextMeshProUGUI regexPattern;
    [SerializeField] private Popup regexInfoPopup;
    [SerializeField] private TextMeshProUGUI minCharacterCountText;
    [SerializeField] private TextMeshProUGUI currentMaxCharacterCountText;

    // Bool
    [Header("Bool")]
    [SerializeField] private Dropdown BoolListInput;

    //DateTime
    [Header("DateTime")]
    [SerializeField] private GameObject DatetimeObj;
    [SerializeField] private Button HideDatetimeInput;
    [SerializeField] private InputField DateTimeInput;
    /// <summary>
    /// The date-time group pairs a text input with a selector. A separate interaction-blocker
    /// object sits alongside them.
    /// </summary>
    [SerializeField] private DateTimeSelection.DateTimeSelector datetimeSelector;
    [SerializeField] private GameObject datetimeInteractionBlocker;

    // Const
    [Header("Const")]
    [SerializeField] private GameObject constObj;
    [SerializeField] private InputField constFreeInput;

    //MultiSelect
    [Header("Multiselect")]
    [SerializeField] private GameObject multiObj;
    [SerializeField] private TextMeshProUGUI multiSelectDropdownLabel;
    [SerializeField] private Michsky.UI.ModernUIPack.DropdownMultiSelect multiDropdown;
    [SerializeField] private Button multiDropdownButton;
    [SerializeField] private RectTransform multiSelectListHolder;
    private Popup displayedCurrentValuePopup;
    /// <summary>
    /// These are the multi-select sizes: 30 units per item, a 200-unit window ceiling and a ceiling
    /// of 30 displayed items. For example, six items take 6 × 30 = 180 units and fit under 200,
    /// while seven items would take 210.
    /// </summary>
    private const int multiSelectItemHeight = 30;
    private const int maxMultiSelectWindowHeight = 200;
    private const int maxDisplayedMultiselectCount = 30;

    //Interface Objects
    [Header("Interface Objects")]
    [SerializeField] private GameObject HighlightObj;
    [SerializeField] private GameObject RequiredHighlightObj;
    [SerializeField] private GameObject BackgroundEven;
    [SerializeField] private GameObject BackgroundOdd;

    [SerializeField] private GameObject SavedValuePanel;
    [SerializeField] private Text SavedValueHelper;
    [SerializeField] private TextMeshProUGUI SavedValue;
    [SerializeField] private Button StringEditPopout;
    [SerializeField] private Button ConstShowPopout;
    [SerializeField] private LayoutElement Layout;

    /// <summary>
    /// These are the row heights for the new-command layout and the edit layout. The edit row is 20
    /// units taller (80 against 60).
    /// </summary>
    private const int RowHeightNew = 60;
    private const int RowHeightEdit = 80;

    /// <summary>
    /// The list starts empty, not null. Unity replaces it with whatever Selectables are assigned in
    /// the inspector.
    /// </summary>
    [SerializeField] private List<Selectable> inputElements = new List<Selectable>();
}
