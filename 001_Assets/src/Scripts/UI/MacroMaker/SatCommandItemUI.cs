/*
 * Holds the references and state for one command row in the macro list. These include a label, a
 * select button and buttons to move the row up, down, to the top or to the bottom, add a
 * sub-command, delete it or set its execution time, plus warning popups. Drag and drop uses a
 * raycaster and a highlight at the top and at the bottom of the row, and DraggingDirection records
 * which edge applies. Selection is announced through OnSelect, which passes the row itself to its
 * listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using EVRAFEN;

public class SatCommandItemUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI Label;

    public Button SelectButton;
    public Transform LabelHolder;
    public RectTransform InteractionElementsHolder;

    /// <summary>
    /// There are two raycasters, one per edge, so a drop can be resolved as landing above or below
    /// this row.
    /// </summary>
    [SerializeField] private GraphicRaycaster dragDropDetectionTop;
    [SerializeField] private GraphicRaycaster dragDropDetectioBottom;
 
    [SerializeField] private RectTransform ButtonHolder;
    [SerializeField] private VerticalLayoutGroup DirectionButtons;

    public Button MoveUp;
    public Button MoveDown;

    [SerializeField] private VerticalLayoutGroup MoveToEndsButtons;
    public Button MoveToTop;
    public Button MoveToBottom;
    public Button SubCommandBtn;
    public Button DeleteBtn;
    public Button SetExecutionTimeBtn;

    [SerializeField] private Popup incompleteArgumentWarning;
    [SerializeField] private Popup executionTimeWarningObj;

    [SerializeField] private Sprite CommandSprite;
    [SerializeField] private GameObject ProvisionalObj;
    [SerializeField] private GameObject HighlightObj;
    [SerializeField] private GameObject SelectedObj;
    [SerializeField] private GameObject BackgroundEven;
    [SerializeField] private GameObject BackgroundOdd;
    [SerializeField] private GameObject groupedCommandEdges;
    /// <summary>
    /// Even rows get a 0.5 grey and odd rows a 0.6 grey, giving alternating row shades.
    /// </summary>
    private Color BackgroundEvenRowColor = new Color(0.5f, 0.5f, 0.5f);
    private Color BackgroundOddRowColor = new Color(0.6f, 0.6f, 0.6f);

    [Header("Drag and Drop")]
    public UnityEngine.UI.Button DragAndDropBtn;
    [SerializeField] private GameObject DragDropHighlightTopObj;
    [SerializeField] private GameObject DragDropHighlightBottomObj;
    [SerializeField] private GameObject DragAndDropPanel;
    public DragDirection DraggingDirection;
    private bool CanBeDraggedOnto;
    public bool CurrentlyDraggedOnto;

    private bool Selected;
    private bool Highlighted;

    private GraphicRaycaster Raycaster;
    private PointerEventData MousePointerEventData;
    private EventSystem EventSystemReference;
    private List<RaycastResult> PointerEventResults = new List<RaycastResult>();

    /// <summary>
    /// Links this row to its command data object.
    /// </summary>
    public SatCommandItem CommandItem;
    public string Name { get; set; }

    private const float heightPadding = 10f;

    /// <summary>
    /// Defaults to true, so a new row counts as visible until a search filter changes it.
    /// </summary>
    public bool SearchFilterVisibility = true;
    private List<GameObject> usedButtons = new List<GameObject>();

    public enum DragDirection
    {
        Top,
        Bottom
    }

    /// <summary>
    /// Subscribers receive the row that raised the event, so one handler can serve every row.
    /// </summary>
    public event UnityAction<SatCommandItemUI> OnSelect;
}
