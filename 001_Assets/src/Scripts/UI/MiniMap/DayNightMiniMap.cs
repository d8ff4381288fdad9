using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The mini map of the current planet with its day/night shade and the orbit display settings.
/// Enlarged, a latitude/longitude range can be picked on it by dragging over the map.
/// </summary>
public class DayNightMiniMap : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [Header("Map")]
    public RawImage MapTexture;
    public RawImage DayNightImage;
    [SerializeField] private float bigScale = 2f;

    [Header("Orbit Display")]
    public UIQuantityInput OrbitCount;
    public UISlider OrbitOffsetSlider;
    public Dropdown UpdateOrbitDropDown;

    /// <summary>
    /// Latitude start, latitude end, longitude start, longitude end of a range picked on the map, in degrees
    /// </summary>
    public event Action<float, float, float, float> OnRangeSelected;

    public Planet CurrentPlanet { get; set; }
    public bool IsBig { get; private set; }

    /// <summary>
    /// Whether a picked range spans all latitudes (or all longitudes)
    /// </summary>
    public bool IsLatitudeAll { get; set; } = true;
    public bool IsLongitudeAll { get; set; } = true;

    private Vector2 rangeStart;

    public void SetVisible(bool isVisible)
    {
        gameObject.SetActive(isVisible);
    }

    public void ToggleSize()
    {
        IsBig = !IsBig;
        var rectTransform = GetComponent<RectTransform>();
        rectTransform.sizeDelta = IsBig ? rectTransform.sizeDelta * bigScale : rectTransform.sizeDelta / bigScale;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        rangeStart = ToLongitudeLatitude(eventData.position);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!IsBig)
        {
            return;
        }
        Vector2 rangeEnd = ToLongitudeLatitude(eventData.position);
        float latStart = IsLatitudeAll ? -90 : Mathf.Min(rangeStart.y, rangeEnd.y);
        float latEnd = IsLatitudeAll ? 90 : Mathf.Max(rangeStart.y, rangeEnd.y);
        float longStart = IsLongitudeAll ? -180 : Mathf.Min(rangeStart.x, rangeEnd.x);
        float longEnd = IsLongitudeAll ? 180 : Mathf.Max(rangeStart.x, rangeEnd.x);
        OnRangeSelected?.Invoke(latStart, latEnd, longStart, longEnd);
    }

    private Vector2 ToLongitudeLatitude(Vector2 screenPosition)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(MapTexture.rectTransform, screenPosition, null, out Vector2 local);
        Rect rect = MapTexture.rectTransform.rect;
        float longitude = Mathf.Clamp((local.x - rect.x) / rect.width * 360 - 180, -180, 180);
        float latitude = Mathf.Clamp((local.y - rect.y) / rect.height * 180 - 90, -90, 90);
        return new Vector2(Mathf.Round(longitude), Mathf.Round(latitude));
    }
}
