/*
 * Runs one drop-down menu of a toolbar: a header button that opens a window of stacked button,
 * toggle and separator rows. The window closes after a delay once the pointer fully leaves, or at
 * once when a button row is clicked. SetupVariables has to supply the row prefabs before any Add
 * call, and Init sets alignment, delay, height and the header name. windowSize keeps the running
 * content height and the widest text width, and each Add call grows it and writes it to the window
 * at once.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToolbarItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] Transform listHolder;
    [SerializeField] Button menuButton;
    [SerializeField] TextMeshProUGUI buttonText;
    [SerializeField] GameObject buttonHighlight;
    [SerializeField] RectTransform window;

    float menuButtonPaddingWidth = 10;
    float hideWindowDelay = 0.25f;
    /// <summary>
    /// Running window size: y sums padding and row heights, and x is the widest text plus padding,
    /// never shrinking.
    /// </summary>
    Vector2 windowSize = Vector2.zero;

    [Header("Items")]
    Button buttonItemPrefab;
    Button toggleItemPrefab;
    GameObject seperatorItemPrefab;

    float itemHeight = 20f;

    float seperatorHeight = 2f;
    const float windowPaddingHeight = 5f;
    const int textIndentation = 30;
    const int menuItemTextWidthPadding = 10;

    bool isAlignedLeft = true;

    void Awake()
    {
        // The header button only opens the window; closing happens through the pointer-exit delay
        // or an item click.
        menuButton.onClick.AddListener(() => ToggleMenu(true));
        // Starts hidden with no highlight.
        ToggleMenu(false);

        // Zero spacing keeps the window height equal to the sum of the row heights added in
        // AddWindowHeight.
        listHolder.GetComponent<VerticalLayoutGroup>().spacing = 0;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Cancels a pending DelayedToggle so returning to the menu within the delay keeps it open.
        StopAllCoroutines();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // fullyExited is false when the pointer just moves onto a child, such as another row, so
        // only leaving the whole item starts the close timer.
        if (eventData.fullyExited == false) return;

        StartCoroutine(DelayedToggle());
    }

    /// <summary>
    /// Must run before AddButton, AddToggle or AddSeperator, which instantiate these prefabs.
    /// </summary>
    public void SetupVariables(Button buttonPrefab, Button togglePrefab, GameObject seperatorPrefab, float newItemHeight, float newSeperatorHeight)
    {
        buttonItemPrefab = buttonPrefab;
        toggleItemPrefab = togglePrefab;
        seperatorItemPrefab = seperatorPrefab;

        itemHeight = newItemHeight;
        seperatorHeight = newSeperatorHeight;
    }

    public delegate void ToggleFunction(bool value);

    public Button Init(string name, float paddingWidth, Color highlightColor, float toolbarHeight, float windowDelay, bool isAlignedLeft = true)
    {
        this.isAlignedLeft = isAlignedLeft;
        hideWindowDelay = windowDelay;
        menuButtonPaddingWidth = paddingWidth;

        SetMenuButtonHighlightColor(highlightColor);

        // Resets the height to the bottom padding, which the rows then add to.
        SetWindowHeight(windowPaddingHeight);
        // The vertical offset is set before SetWindowPosition, which zeros x but keeps this y, so
        // the window opens just below the header.
        SetWindowVerticalOffset(toolbarHeight);
        SetWindowPosition();

        GetComponent<LayoutElement>().preferredHeight = toolbarHeight;

        SetName(name);

        return menuButton;
    }

    /// <summary>
    /// Anchors and pivots the window at the item's left or right edge so it extends rightward or
    /// leftward.
    /// </summary>
    void SetWindowPosition()
    {
        if(isAlignedLeft)
        {
            window.anchorMin = new Vector2(0f, window.anchorMin.y);
            window.anchorMax = new Vector2(0f, window.anchorMax.y);
            window.pivot = new Vector2(0f, window.pivot.y);
        }
        else
        {
            window.anchorMin = new Vector2(1f, window.anchorMin.y);
            window.anchorMax = new Vector2(1f, window.anchorMax.y);
            window.pivot = new Vector2(1f, window.pivot.y);
        }

        Vector3 pos = window.anchoredPosition;
        pos.x = 0;
        window.anchoredPosition = pos;
    }

    public void SetName(string name)
    {
        buttonText.text = name;
        // Forces TextMeshPro to rebuild now so preferredWidth reflects the new text.
        buttonText.ForceMeshUpdate();
        SetToolbarSize();
    }

    public void SetToolbarSize()
    {
        // Example: text 60 wide with padding 10 gives a preferred width of 70.
        GetComponent<LayoutElement>().preferredWidth = buttonText.preferredWidth + menuButtonPaddingWidth;
    }

    IEnumerator DelayedToggle()
    {
        yield return new WaitForSeconds(hideWindowDelay);
        ToggleMenu(false);
    }

    public void ToggleMenu(bool active)
    {
        buttonHighlight.SetActive(active);
        window.gameObject.SetActive(active);
    }

    public void SetMenuButtonHighlightColor(Color color)
    {
        var buttonColors = menuButton.colors;
        buttonColors.highlightedColor = color;
        buttonColors.pressedColor = color;
        buttonColors.selectedColor = color;
        menuButton.colors = buttonColors;

        buttonHighlight.GetComponent<Image>().color = color;
    }

    public Button AddButton(string name, UnityAction clickAction = null)
    {
        var itemObject = Instantiate(buttonItemPrefab, listHolder).gameObject;
        itemObject.name = name + " menu item";

        var itemButton = itemObject.GetComponent<Button>();

        // Expects the label TextMeshProUGUI on the prefab's first child.
        var itemText = itemButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        itemText.text = name;

        itemButton.onClick.AddListener(() =>
        {
            // Stops a pending delayed close before closing, then runs the caller's action if one
            // was given.
            StopAllCoroutines();
            ToggleMenu(false);
            clickAction?.Invoke();
        });

        itemObject.GetComponent<LayoutElement>().preferredHeight = itemHeight;

        AddWindowHeight(itemHeight);
        itemText.ForceMeshUpdate();
        // Example: text 80 wide gives max(current, 90), and SetWindowWidth writes 90 + 30 = 120 to
        // the window.
        SetWindowWidthFromText(itemText.preferredWidth);

        return itemButton;
    }

    public Toggle AddToggle(string name, ToggleFunction toggleAction = null)
    {
        var itemObject = Instantiate(toggleItemPrefab, listHolder).gameObject;
        itemObject.name = name + " menu item";

        // The Toggle sits on the prefab's first child, and its label is the Toggle's second child.
        var itemToggle = itemObject.transform.GetChild(0).GetComponent<Toggle>();

        var itemText = itemToggle.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
        itemText.text = name;

        itemToggle.onValueChanged.AddListener((value) =>
        {
            toggleAction?.Invoke(itemToggle.isOn);
        });

        itemObject.GetComponent<LayoutElement>().preferredHeight = itemHeight;

        AddWindowHeight(itemHeight);
        itemText.ForceMeshUpdate();
        // itemHeight is added to the text width before sizing, so toggle rows need more width than
        // button rows with the same text.
        SetWindowWidthFromText(itemText.preferredWidth + itemHeight);

        return itemToggle;
    }

    public void AddSeperator()
    {
        var itemObject = Instantiate(seperatorItemPrefab, listHolder);
        itemObject.GetComponent<LayoutElement>().preferredHeight = seperatorHeight;
        AddWindowHeight(seperatorHeight);
    }

    public void UpdateWindowSize()
    {
        window.GetComponent<RectTransform>().sizeDelta = windowSize;
    }

    void SetWindowVerticalOffset(float offset)
    {
        var pos = window.localPosition;
        pos.y = -offset;
        window.localPosition = pos;
        window.anchoredPosition = pos;
    }

    void SetWindowHeight(float height)
    {
        windowSize.y = height;
        window.sizeDelta = windowSize;
    }

    void AddWindowHeight(float height)
    {
        windowSize.y += height;
        window.sizeDelta = windowSize;
    }

    void SetWindowWidthFromText(float width)
    {
        // The width only grows, so the widest row text decides the window width.
        var newWidth = Mathf.Max(windowSize.x, width + menuItemTextWidthPadding);
        SetWindowWidth(newWidth);
    }

    void SetWindowWidth(float width)
    {
        windowSize.x = width;
        // Only the value written to the window includes textIndentation; windowSize.x keeps the
        // unindented width used by later comparisons.
        var tempVector2 = new Vector2(windowSize.x + textIndentation, windowSize.y);
        window.sizeDelta = tempVector2;
    }
}
