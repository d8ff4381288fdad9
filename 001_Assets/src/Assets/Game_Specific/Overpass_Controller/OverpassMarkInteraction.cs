/*
 * Colours a 3D overpass mark according to an interaction state. Trigger colliders tagged for hover
 * highlight it, and those tagged for click open the parent OverpassMark's info. Public calls
 * select, deselect, recolour or disable the mark. Disabled blocks every transition except
 * ToggleInteractable, and Selected blocks hover changes until Deselect. The state starts as
 * Normal, but no colour is applied until one of the public setters or a trigger runs.
 */
using UnityEngine;

public class OverpassMarkInteraction : MonoBehaviour
{
    private enum InteractionState
    {
        Normal,
        Selected,
        Highlighted,
        Disabled
    }

    private InteractionState state;

    private Color normalColor = Color.red;
    private Color highlightColor = Color.yellow;
    private Color selectColor = Color.white;
    /// <summary>
    /// The default disabled colour is red with all four channels halved, alpha included;
    /// SetNormalColor replaces it with a version at full alpha.
    /// </summary>
    private Color disabledColor = (Color.red) * 0.5f;

    private Renderer markRenderer;

    private void Awake()
    {
        markRenderer = GetComponent<Renderer>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if(state != InteractionState.Disabled)
        {
            if (other.tag == "OverpassHover")
            {
                SetHighlight(true);
            }
            if (other.tag == "OverpassClick")
            {
                // Clicks are forwarded to the OverpassMark on the parent object, which must carry
                // one; this component itself changes colour only on hover.
                transform.parent.GetComponent<OverpassMark>().ShowInfo();
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (state != InteractionState.Disabled)
        {
            if (other.tag == "OverpassHover")
            {
                SetHighlight(false);
            }
        }
    }

    public void ToggleInteractable(bool isInteractable)
    {
        // This is the only way out of Disabled, and re-enabling always resets to Normal, dropping
        // any earlier selection or highlight.
        state = isInteractable ? InteractionState.Normal : InteractionState.Disabled;
        RefreshColor();
    }

    public void SetNormalColor(Color color)
    {
        normalColor = color;
        //Disabled Color is half the brightness
        disabledColor = new Color(normalColor.r * 0.5f, normalColor.g * 0.5f, normalColor.b * 0.5f);
        RefreshColor();
    }

    public void SetHighlight(bool shouldBeHighlighted)
    {
        // Selection wins over hover, so hover in and out is ignored while selected; a pointer
        // leaving a selected mark leaves it white.
        if(state != InteractionState.Disabled && state != InteractionState.Selected)
        {
            state = shouldBeHighlighted ? InteractionState.Highlighted : InteractionState.Normal;
            RefreshColor();
        }
    }

    public void Select()
    {
        if(state != InteractionState.Disabled)
        {
            state = InteractionState.Selected;
            RefreshColor();
        }
    }

    public void Deselect()
    {
        if(state != InteractionState.Disabled)
        {
            // Deselect returns to Normal even if the pointer is still over the mark, so it shows
            // red until the next hover enter.
            state = InteractionState.Normal;
            RefreshColor();
        }
    }

    private void RefreshColor()
    {
        switch (state)
        {
            case InteractionState.Normal:
                SetColor(normalColor);
                break;
            case InteractionState.Selected:
                SetColor(selectColor);
                break;
            case InteractionState.Highlighted:
                SetColor(highlightColor);
                break;
            case InteractionState.Disabled:
                SetColor(disabledColor);
                break;
        }
    }

    private void SetColor(Color color)
    {
        // Renderer.material gives this renderer its own material instance, so recolouring one mark
        // leaves others that share the material unchanged.
        markRenderer.material.color = color;
    }
}
