/*
 * Shows a hover tooltip for the UI element it sits on, building the popup from a prefab on the
 * first pointer enter. Pointer enter and exit schedule a delayed show or hide, and each new
 * request cancels the pending one. Configure stores the text, colour, direction and size limits.
 * RefreshUI then sizes the panel to the text and places it and its arrow on the chosen side, or
 * defers that work until the panel is next shown.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class Popup : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public enum StatusColour { Error, Warning, None, Info, Success };

    /// <summary>
    /// Indexed by the StatusColour value, so its order must match the enum's five members.
    /// </summary>
    private readonly string[] statusColourCodes = new string[] { "FF3838", "FFB302", "FFFFFF", "38BDFF", "59FF38" };
    private StatusColour textColour = StatusColour.None;

    [SerializeField] private GameObject popupPrefab;
    private GameObject popupObject;
    private RectTransform popupPanel;
    private Canvas popupCanvas;
    private TextMeshProUGUI popupText;
    private RectTransform popupArrow;

    private const int maxHeight = 800;
    private const int maxWidthDefault = 250;

    private int maxWidth = maxWidthDefault;
    private const int defaultSortingOrder = 1;

    //Amount of time to wait in second before showing or hiding the popup
    private const float showDelay = 0.2f;
    private const float hideDelay = 0.1f;

    private const int padding = 5;

    private int sortingOrder = defaultSortingOrder;

    private Vector2 offset = Vector2.zero;
    private Vector2 direction = Vector2.up;

    private bool shouldRefreshUI = false;

    public string Text { get; private set; } = string.Empty;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (popupObject == null)
        {
            popupObject = Instantiate(popupPrefab, transform);
            // Relies on the prefab layout: the first child is the panel, whose second child is the
            // arrow and third child is the text.
            popupPanel = popupObject.transform.GetChild(0).GetComponent<RectTransform>();
            popupCanvas = popupPanel.GetComponent<Canvas>();
            popupText = popupPanel.GetChild(2).GetComponent<TextMeshProUGUI>();
            popupArrow = popupPanel.GetChild(1).GetComponent<RectTransform>();

            RefreshUI();
        }

        ToggleVisibility(true, showDelay);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ToggleVisibility(false, hideDelay);
    }

    void OnDisable()
    {
        ToggleVisibility(false);
    }

    public void ToggleOwner(bool isEnabled)
    {
        gameObject.SetActive(isEnabled);
        if (!isEnabled)
            popupPanel?.gameObject.SetActive(false);
    }

    /// <summary>
    /// Null arguments keep the current values, but maxWidth and sortingOrder fall back to their
    /// defaults when omitted.
    /// </summary>
    public void Configure(string text = null, Vector2? direction = null, Vector2? offset = null, StatusColour? colour = null, int maxWidth = maxWidthDefault, int sortingOrder = defaultSortingOrder)
    {
        Text = text ?? Text;

        this.direction = direction ?? this.direction;
        this.offset = offset ?? this.offset;
        this.textColour = colour ?? this.textColour;
        this.maxWidth = maxWidth;
        this.sortingOrder = sortingOrder;

        RefreshUI();
    }

    private void ToggleVisibility(bool visibility, float delay = 0)
    {
        // Cancels any pending delayed show or hide, so a quick enter then exit leaves only the
        // latest request.
        StopAllCoroutines();

        // Coroutines cannot start on an inactive object, so in that case the change applies at
        // once.
        if (isActiveAndEnabled && delay > 0)
        {
            StartCoroutine(SetVisibilityDelayed(visibility, delay));
        }
        else
        {
            SetVisibility(visibility);
        }
    }

    private IEnumerator SetVisibilityDelayed(bool visibility, float delay)
    {
        yield return new WaitForSeconds(delay);

        SetVisibility(visibility);
    }

    private void SetVisibility(bool visibility)
    {
        popupPanel?.gameObject.SetActive(visibility);

        if (shouldRefreshUI)
        {
            RefreshUI();
        }
    }

    private void RefreshUI()
    {
        // Measuring and placing happen only on a built, active panel; otherwise the work is
        // flagged for the next SetVisibility.
        if (popupObject is null || !popupPanel.gameObject.activeInHierarchy)
        {
            shouldRefreshUI = true;
            return;
        }

        popupCanvas.sortingOrder = sortingOrder;
        popupText.text = $"<color=#{statusColourCodes[(int)textColour]}>{Text}</color>";

        RefreshPanelSize();
        ApplyPosition();
        shouldRefreshUI = false;
    }

    private void ApplyPosition()
    {
        float arrowOffset = popupArrow.sizeDelta.y - 6;

        // Vector2 products are per component. For example, direction (0,1), panel 200x100 and
        // arrow height 16 give arrowOffset 10, so the panel centre sits at offset+(0,60) and the
        // arrow at (0,-55), just past the panel's bottom edge.
        popupPanel.anchoredPosition = offset + direction * new Vector2(popupPanel.sizeDelta.x / 2 + arrowOffset, popupPanel.sizeDelta.y / 2 + arrowOffset);
        popupArrow.anchoredPosition = -direction * new Vector2(popupPanel.sizeDelta.x + arrowOffset, popupPanel.sizeDelta.y + arrowOffset) / 2;

        // Turns the arrow to point back along direction; for (0,1), atan2 gives 90 degrees, and
        // adding 90 gives 180.
        popupArrow.rotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * Mathf.Atan2(direction.y, direction.x) + 90);
    }

    private void RefreshPanelSize()
    {
        // Expands to the limits first so the text wraps within maxWidth before it is measured.
        popupPanel.sizeDelta = new Vector2(maxWidth, maxHeight);
        popupText.ForceMeshUpdate();

        popupText.rectTransform.offsetMin = new Vector2(padding, padding);
        popupText.rectTransform.offsetMax = new Vector2(-padding, -padding);

        Vector2 size = popupText.GetRenderedValues();

        // Shrinks to the text plus padding on each side, capped at the limits: text rendering
        // 120x30 gives a 130x40 panel, and text 300 wide is held at maxWidth.
        popupPanel.sizeDelta = new Vector2(Mathf.Min(size.x + padding * 2, maxWidth), Mathf.Min(size.y + padding * 2, maxHeight));
    }

}
