/*
 * Builds a horizontal toolbar by instantiating ToolbarItem menus as its children and passing each
 * the shared row prefabs, sizes, close delay, highlight colour and alignment. Init has to be
 * called before AddMenuItem, because each item copies these values when it is created.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToolbarMenu : MonoBehaviour
{
    float hideWindowDelay = 0.25f;
    float toolbarHeight = 30f;
    float itemHeight = 20f;

    [Header("Items")]
    [SerializeField] GameObject ToolbarItemPrefab;
    [SerializeField] Button ButtonItemPrefab;
    [SerializeField] Button ToggleItemPrefab;
    [SerializeField] GameObject SeperatorItemPrefab;

    [SerializeField] Color ButtonHighlightColor;

    const float seperatorHeight = 2f;
    const float menuButtonPaddingWidth = 10f;

    bool isAlignedLeft = true;

    public void Init(float toolbarButtonHeight = 30f, float windowItemHeight = 20f, float hideWindowDelaySeconds = 0.25f, bool isAlignedLeft = true)
    {
        toolbarHeight = toolbarButtonHeight;
        itemHeight = windowItemHeight;
        hideWindowDelay = hideWindowDelaySeconds;
        this.isAlignedLeft = isAlignedLeft;

        // The layout group's alignment packs the menu headers against the left or right side.
        if(isAlignedLeft) GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.UpperLeft;
        else GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.UpperRight;
    }

    public ToolbarItem AddMenuItem(string name)
    {
        var itemObject = Instantiate(ToolbarItemPrefab, this.transform);
        
        var menuItem = itemObject.GetComponent<ToolbarItem>();
        // SetupVariables comes first so the item has its row prefabs before any Add call from the
        // returned reference.
        menuItem.SetupVariables(ButtonItemPrefab, ToggleItemPrefab, SeperatorItemPrefab, itemHeight, seperatorHeight);
        menuItem.Init(name, menuButtonPaddingWidth, ButtonHighlightColor, toolbarHeight, hideWindowDelay, isAlignedLeft);

        return menuItem;
    }
}
