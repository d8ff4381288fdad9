/*
 * Shows one pass of a satellite over a ground station as a list row. Init copies the pass data and
 * fills in the station, the AOS time with a countdown, the duration and the maximum elevation. It
 * then shades the row by its id, sets up the radial graph and returns the row's button for the
 * caller to wire. Pointer enter and exit send the highlight to OverPassController and toggle the
 * local highlight. Select and Deselect drive the selected marker, and IsEqualTo matches an
 * OverpassMark against this entry's station, satellite, AOS and LOS.
 */
using Newtonsoft.Json;
using EVRAFEN;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OverpassListEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Button EntryButton;

    [SerializeField] private TextMeshProUGUI groundStationText;

    [SerializeField] private TextMeshProUGUI aosText;

    [SerializeField] private TextMeshProUGUI losText;

    [SerializeField] private TextMeshProUGUI durationText;

    [SerializeField] private TextMeshProUGUI maxElevationText;

    [SerializeField] private Image background;

    [SerializeField] private GameObject highlightObj;

    [SerializeField] private GameObject selectedObj;

    [SerializeField] private OverpassRadialGraph overpassRadialGraph;

    private const string dateFormat = "dd/MMM/yyyy  HH:mm:ss";

    public GroundStation GroundStation;
    public Satellite Satellite;
    public System.DateTime AOS;
    public System.DateTime LOS;
    public OverpassMark OverpassMark;

    private int id;

    private void Awake()
    {
        // Rows start with no highlight and no selection, whatever state the prefab was saved in.
        ToggleHighlight(false);
        selectedObj.SetActive(false);
    }

    public Button Init(int newID, OverPassController.PassData passData)
    {
        GroundStation = passData.GroundStation;
        Satellite = passData.Satellite;
        AOS = passData.AOS;
        LOS = passData.LOS;
        id = newID;

        var currentTime = JulianDate.Instance.UTCtimeLive();
        // The countdown is negative when AOS has already passed. In that case Days is zero or
        // below, so no day part is printed, and Hours and Minutes come out as negative numbers.
        var countDown = AOS.Subtract(currentTime);
        var duration = LOS.Subtract(AOS);

        groundStationText.text = GroundStation.Name;

        string aosString = AOS.ToString(dateFormat) + " (";
        if (countDown.Days > 0)
        {
            aosString += countDown.Days.ToString() + "d:";
        }
        // For example, a pass 1 day 3 h 7 min away gives "(1d:3h:07m away)". Under a day only
        // hours and minutes show, as in "(0h:45m away)". Minutes are zero-padded to two digits,
        // but hours are not.
        aosString += countDown.Hours.ToString() + "h:" + countDown.Minutes.ToString("D2") + "m away)";

        string durationString = "";
        if (duration.Days > 0)
        {
            durationString += duration.Days.ToString() + "d:";
        }
        // For example, a 9 min 5 s pass reads "0h:09m:05s". The days part is added only for passes
        // of a day or longer.
        durationString += duration.Hours.ToString() + "h:" + duration.Minutes.ToString("D2") + "m:" + duration.Seconds.ToString("D2") + "s";

        aosText.text = aosString;
        durationText.text = durationString;
        maxElevationText.text = passData.MaxElevation.ToString() + "°";

        // SetBackgroundColor is called after id is assigned above, so it shades the row by the new
        // id.
        SetBackgroundColor();

        overpassRadialGraph.ToggleInterface(true);
        overpassRadialGraph.SetupGraph(passData.OrbitData);

        return EntryButton;
    }

    public void SetBackgroundColor()
    {
        // Even ids get the darker 0.25 grey and odd ids the lighter 0.3867 grey. Entry 0 is dark,
        // entry 1 is light, and so on.
        background.color = id % 2 == 0 ? new Color(0.25f, 0.25f, 0.25f) : new Color(0.3867f, 0.3867f, 0.3867f);
    }

    public void Select(bool shouldSelectMark)
    {
        // The hover highlight is cleared so that only the selected marker is visible.
        highlightObj.SetActive(false);
        selectedObj.SetActive(true);

        // This runs only when a mark is attached and the caller asks for it. Passing false selects
        // the row without touching the mark.
        if (OverpassMark != null && shouldSelectMark)
        {
            OverpassMark.Select();
        }
    }

    public void Deselect()
    {
        selectedObj.SetActive(false);
    }

    public void ToggleHighlight(bool visible)
    {
        highlightObj.SetActive(visible);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // The ?. operator skips the controller when no instance exists, but the local highlight
        // still turns on.
        OverPassController.Instance?.SetHighlight(GroundStation, Satellite, AOS, LOS, true);
        ToggleHighlight(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OverPassController.Instance?.SetHighlight(GroundStation, Satellite, AOS, LOS, false);
        ToggleHighlight(false);
    }

    public bool IsEqualTo(OverpassMark overpassMark)
    {
        // All four conditions must hold. The two times go through MatchTimesWithoutMilliseconds
        // rather than a direct ==.
        return GroundStation == overpassMark.GroundStation && Satellite == overpassMark.Satellite
            && AOS.MatchTimesWithoutMilliseconds(overpassMark.AOS) && LOS.MatchTimesWithoutMilliseconds(overpassMark.LOS);
    }
}
