/*
 * A row in a ground station list that shows the station's name, latitude and longitude, shades
 * itself by row index, and shows hover and selection states. Init fills the texts from a
 * GroundStation and hands back the row's button so the owning list can wire up clicks. Select,
 * Deselect and the pointer handlers swap two overlay objects, one for highlight and one for
 * selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GroundStationListEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private Button entryButton;

    [SerializeField]
    private TextMeshProUGUI groundStationText;

    [SerializeField]
    private TextMeshProUGUI latitudeText;

    [SerializeField]
    private TextMeshProUGUI longitudeText;

    [SerializeField]
    private Image background;

    [SerializeField]
    private GameObject highlightObj;

    [SerializeField]
    private GameObject selectedObj;

    private readonly Color backgroundOddRowColor = new Color(0.3867f, 0.3867f, 0.3867f);
    private readonly Color backgroundEvenRowColor = new Color(0.25f, 0.25f, 0.25f);

    private double latitude, longitude;
    private int id;
    private GroundStation groundStation;

    private void Awake()
    {
        // Both overlays start hidden, so a fresh row looks neither hovered nor selected.
        ToggleHighlight(false);
        selectedObj.SetActive(false);
    }

    /// <summary>
    /// Initialises the name and the id of the Ground Station
    /// </summary>
    /// <param name="newID">Row index of the entry</param>
    /// <param name="groundStation">The Ground Station shown by this entry</param>
    public Button Init(int newID, GroundStation groundStation)
    {
        this.groundStation = groundStation;
        latitude = groundStation.Lat;
        longitude = groundStation.Long;
        id = newID;

        // Set texts to relevant properties
        groundStationText.text = groundStation.Name;
        latitudeText.text = latitude.ToString();
        longitudeText.text = longitude.ToString();

        SetBackgroundColor();

        return entryButton;
    }

    /// <summary>
    /// Update the background color of the ground station
    /// </summary>
    public void SetBackgroundColor()
    {
        // Even ids get the darker 0.25 grey and odd ids the lighter one, so ids 0, 1, 2 come out
        // dark, light, dark.
        background.color = (id % 2 == 0) ? backgroundEvenRowColor : backgroundOddRowColor;
    }

    public void Select()
    {
        // Hiding the hover highlight here lets the selected overlay show alone.
        highlightObj.SetActive(false);
        selectedObj.SetActive(true);
    }

    public string GetGroundStationID()
    {
        return groundStation.ID;
    }

    public void Deselect()
    {
        // Only the selected overlay is cleared; the highlight stays hidden until the pointer next
        // enters the row.
        selectedObj.SetActive(false);
    }

    public void ToggleHighlight(bool visible)
    {
        highlightObj.SetActive(visible);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ToggleHighlight(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ToggleHighlight(false);
    }
}
