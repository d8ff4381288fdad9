/*
 * Sets up a list button for one ground station. It shows the station name, a planet icon only when
 * the station is not on the same planet, a fixed row height and a click handler.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;



[RequireComponent(typeof(Button))]
public class OverpassStationButton : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI StationName;
    [SerializeField] private Image PlanetIcon;
    [SerializeField] private Sprite[] PlanetSprites;

    private GroundStation GroundStation;

    public void Create(GroundStation groundStation, float height, UnityEngine.Events.UnityAction onClick)
    {
        GroundStation = groundStation;

        StationName.text = groundStation.Name;

        //Set Planet
        PlanetIcon.gameObject.SetActive(groundStation.IsNotOnSamePlanet);
        // PlanetNumber counts from 1, so planet 1 uses PlanetSprites[0], and the array needs an
        // entry for every planet number.
        PlanetIcon.sprite = PlanetSprites[groundStation.Planet.PlanetNumber - 1];

        SetHeight(height);

        // AddListener appends, so calling Create twice on one button leaves both handlers
        // attached.
        GetComponent<Button>().onClick.AddListener(onClick);
    }

    public void TogglePlanetIcon()
    {
        // This re-reads IsNotOnSamePlanet, so call it after the comparison planet changes; Create
        // must have run first.
        PlanetIcon.gameObject.SetActive(GroundStation.IsNotOnSamePlanet);
    }

    private void SetHeight(float height)
    {
        var rectTransform = GetComponent<RectTransform>();
        var size = rectTransform.sizeDelta; 
        size.y = height; 
        rectTransform.sizeDelta = size;
    }
}
