using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using EVRAFEN.Utilities;

[RequireComponent(typeof(Button))]
public class CheckboxButtonOverpass : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public OverPassController Controller;
    [SerializeField] private TextMeshProUGUI Name = null;
    public Toggle ActiveToggle;
    public Button SelectionButton;
    public int Index; // position in the list
    //Alert Associated Icons
    [SerializeField] private Image PlanetIcon;
    [SerializeField] private Sprite[] PlanetSprites;
    private const int MaxNameLength = 24; //Max char before truncating long alert name.

    private void Start()
    {
        // Overwrites any inspector value; RequireComponent ensures a Button exists on this object.
        SelectionButton = GetComponent<Button>();
    }

    public void SetText(string text)
    {
        // Only names shorter than the limit stay whole; a 24-character name becomes 24 characters
        // plus "...".
        Name.text = (text.Length < MaxNameLength) ? (text) : (text.Substring(0, MaxNameLength) + "..."); ;
    }

    public void SetPlanetIcon(Planet planet)
    {
        //The index of the corresponding planet icon sprite needs to be one less than the the planet number becuase of 
        //how Mars has PlanetNumber of 4 but of the PlanetSprite is index 3;
        PlanetIcon.sprite = PlanetSprites[planet.PlanetNumber-1];
    }

    public void TogglePlanetIcon(bool isEnabled)
    {
        PlanetIcon.gameObject.SetActive(isEnabled);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Index must match this entry's position in the controller's list.
        Controller.SetHighlight(Index, true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Controller.SetHighlight(Index, false);
    }

    /// <summary>
    /// Highlights certain characters in the TextMeshPro with a tint color provided in TextHighlightExtensions.DefaultHighlightColor.
    /// </summary>
    internal void HighlightCharacters(bool[] indices)
    {
        Name.HighlightCharacters(indices, false);
    }
}
