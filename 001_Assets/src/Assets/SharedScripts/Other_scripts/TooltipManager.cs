/*
 * Shows a text tooltip for whatever UI element or 3D object sits under the mouse after the cursor
 * has stayed still for a short delay, and hides it as soon as the cursor moves. Update compares
 * the cursor with the position that HideTooltip last stored. While the cursor is unchanged it adds
 * up time, and past the delay UpdateTooltip raycasts once. The raycast tries the UI first and
 * tries physics only when no UI element is hit. ShowTooltip draws the box above the subject's
 * canvas, places it on the half of the screen with more room and sizes it from glyph advances.
 * HideTooltip resets the timer, the stored position and the raycast flag together.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TooltipManager : MonoBehaviour
{
    public Canvas tooltipBoxCanvas;
    public Text tooltipTextField;
    public Image tooltipBox;
    /// <summary>
    /// The Vector3 initialisers convert to Vector2, so the zero z is dropped; the offset is cast
    /// back to Vector3 when added to the cursor.
    /// </summary>
    private readonly Vector2 TooltipScreenLeftOffset = new Vector3(40, 15, 0);
    private readonly Vector2 TooltipScreenRightOffset = new Vector3(-30, 15, 0);
    /// <summary>
    /// Updated only in HideTooltip, so any movement hides the tooltip and re-bases the stillness
    /// check on the new position.
    /// </summary>
    private Vector3 previousCursorPosition = Vector3.zero;

    private const float TooltipDelay = 0.3f; 
    private float tooltipTimer = 0.0f;

    private bool hasRaycast = false;

    private PointerEventData pointerData;
    private List<RaycastResult> uiRaycastResults = new List<RaycastResult>();
    private RaycastHit physicsRaycastHit;
    private List<Canvas> parentCanvasResults = new List<Canvas>();


    // Use this for initialization
    void Start()
    {
        pointerData = new PointerEventData(EventSystem.current);
    }
    
    // Update is called once per frame
    void Update()
    {
        // Exact equality: even a one-pixel move counts as movement and restarts the delay.
        if (Input.mousePosition == previousCursorPosition)
        {
            tooltipTimer += Time.deltaTime;

            // hasRaycast makes the raycast run once per still period, not every frame after the
            // delay.
            if (!hasRaycast && tooltipTimer > TooltipDelay) UpdateTooltip();
        }
        else HideTooltip();
    }


    private void UpdateTooltip()
    {
        //UI raycast
        pointerData.position = Input.mousePosition;
        // Only the first UI hit is inspected; if it has no Tooltip, the else branch means no
        // physics raycast happens either.
        EventSystem.current.RaycastAll(pointerData, uiRaycastResults);
        if (uiRaycastResults.Count > 0)
        {
            Tooltip UITooltip = uiRaycastResults[0].gameObject.GetComponent<Tooltip>();
            // UI tooltips with empty text are skipped, while physics tooltips are shown whatever
            // their text.
            if(UITooltip != null && string.IsNullOrEmpty(UITooltip.toolTipText) == false) ShowTooltip(UITooltip);
        }

        //physics raycast
        else if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out physicsRaycastHit))
        {
            Tooltip physicsTooltip = physicsRaycastHit.transform.gameObject.GetComponent<Tooltip>();
            if (physicsTooltip != null) ShowTooltip(physicsTooltip);
        }

        // Set even when nothing was hit, so no new raycast runs until the cursor moves.
        hasRaycast = true;
    }

    private void ShowTooltip(Tooltip subject)
    {
        // Searches the subject and its ancestors, inactive ones included; the nearest canvas comes
        // first, and one order higher draws the tooltip on top of it.
        subject.GetComponentsInParent(true, parentCanvasResults);
        if (parentCanvasResults.Count > 0)
            tooltipBoxCanvas.sortingOrder = parentCanvasResults[0].sortingOrder + 1;

        tooltipBox.gameObject.SetActive(true);
        tooltipTextField.gameObject.SetActive(true);
        tooltipTextField.text = subject.toolTipText;

        // Example: with a 1920 px wide screen and the cursor at (500, 500), the left branch puts
        // the text at (540, 515) and the box at (530, 515).
        if (Input.mousePosition.x < Screen.width / 2)
        {
            tooltipTextField.alignment = TextAnchor.UpperLeft;
            tooltipTextField.transform.position = Input.mousePosition + (Vector3)TooltipScreenLeftOffset;

            tooltipBox.transform.rotation = Quaternion.Euler(0, 0, 0);
            tooltipBox.transform.position = tooltipTextField.transform.position + new Vector3(-10, 0, 0);
        }
        else
        {
            tooltipTextField.alignment = TextAnchor.UpperRight;
            tooltipTextField.transform.position = Input.mousePosition + (Vector3)TooltipScreenRightOffset;

            // The 180° Y rotation mirrors the box so it extends leftward from a text anchored at
            // its upper right.
            tooltipBox.transform.rotation = Quaternion.Euler(0, 180, 0);
            tooltipBox.transform.position = tooltipTextField.transform.position + new Vector3(10, 0, 0);
        }

        // Width is the summed character advances plus 20; the height is left as set.
        tooltipBox.rectTransform.sizeDelta = new Vector2(CalculateTooltipLength(tooltipTextField.text) + 20, tooltipBox.rectTransform.sizeDelta.y);
    }

    private void HideTooltip()
    {
        tooltipBox.gameObject.SetActive(false);
        tooltipTextField.gameObject.SetActive(false);
        previousCursorPosition = Input.mousePosition;
        tooltipTimer = 0.0f;
        hasRaycast = false;
    }

    private int CalculateTooltipLength(string text)
    {
        int totalLength = 0;
        CharacterInfo characterInfo;

        Font font = tooltipTextField.font;
        // Makes sure the glyphs are in the font texture so GetCharacterInfo returns their metrics.
        font.RequestCharactersInTexture(text, font.fontSize, FontStyle.Normal);

        foreach(char c in text.ToCharArray())
        {
            font.GetCharacterInfo(c, out characterInfo, font.fontSize);
            totalLength += characterInfo.advance;
        }

        return totalLength;
    }
}
