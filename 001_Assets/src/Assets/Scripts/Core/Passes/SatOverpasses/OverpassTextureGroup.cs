/*
 * Lays satellite pass bars onto a strip of seven day-long marker groups that scrolls with the
 * simulation clock. The first Update builds the seven OverpassMarkers children and fixes a center
 * time. Passes that arrive before that wait in a queue and are drawn from the next frame on. Each
 * pass is turned into an absolute window ID plus x offsets and stored in Passes. It is drawn only
 * if its window is one of the seven in view. When the clock moves a whole day, Update rotates the
 * children, refills the ones that wrap to the far end from Passes, and culls far-off entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OverpassTextureGroup : MonoBehaviour {
  public OverPassController SatOverPassController;
  public TimeLine OverPassTimeline;
  public GameObject OverPassMark;
  /// <summary>
  /// Slot order matters: after setup, slot k shows window ID window + k - 3, so slot 3 holds the
  /// current day and slot 0 the oldest one in view.
  /// </summary>
  public OverpassMarkers[] Markers = new OverpassMarkers[0];

  [HideInInspector]
  public Dictionary<int, List<Marker>> Passes = new Dictionary<int, List<Marker>>();

  /// <summary>
  /// Holds passes added before Setup has run, because their offsets need centerTextureTime; Update
  /// drains it each frame.
  /// </summary>
  private Queue<OverPassController.PassData> queuedPasses =
      new Queue<OverPassController.PassData>();

  private DateTime LastChecked = DateTime.MinValue;
  private Vector3 ZoomScale;
  private Vector3 ZoomCenter;
  private float Height;
  private float WidthPerTexture;
  private double MinutesPerTexture;
  /// <summary>
  /// Count of whole-day shifts since Setup; adding it to a center-relative day index gives the
  /// absolute window ID.
  /// </summary>
  private int window;
  /// <summary>
  /// Middle of window ID window; that window spans 12 hours on either side of it.
  /// </summary>
  private DateTime centerTextureTime;
  public DateTime EarliestTextureTime;
  public DateTime LatestTextureTime;

  private const int NumTextures = 7;
  private const int OffsetTextures = -3;
  private const int CullWidth = 100;
  private const float TotalUiWidth = 800;
  private const float RowsPerUI = 6;
  private bool setup;

  public GroundStation Groundstation;

  /// <summary>
  /// One bar segment inside a single window; start and end are x offsets in UI units from 0 to
  /// WidthPerTexture (800).
  /// </summary>
  public class Marker : IEquatable<Marker> {
    public OverPassController.PassData PassData;
    public float MarkerIndexStart;
    public float MarkerIndexEnd;

    public Color MarkerColor;


    public Marker(
        float markerIndexStart,
        float markerIndexEnd,
        Color color,
        OverPassController.PassData newPassData) {
      MarkerColor = color;
      // Each field is copied into a fresh PassData, but the OrbitData list itself is shared with
      // the caller, not duplicated.
      PassData = new OverPassController.PassData();
      PassData.GroundStation = newPassData.GroundStation;
      PassData.GroundStationVisible = newPassData.GroundStationVisible;
      PassData.Satellite = newPassData.Satellite;
      PassData.AOS = newPassData.AOS;
      PassData.LOS = newPassData.LOS;
      PassData.MaxElevation = newPassData.MaxElevation;
      PassData.OrbitData = newPassData.OrbitData;
      PassData.IdAPI = newPassData.IdAPI;
      MarkerIndexStart = markerIndexStart;
      MarkerIndexEnd = markerIndexEnd;
    }

    public Satellite Satellite => PassData.Satellite;
    public GroundStation Groundstation => PassData.GroundStation;
    public bool GroundStationVisible => PassData.GroundStationVisible;

    public DateTime AOS => PassData.AOS;
    public DateTime LOS => PassData.LOS;
    public double MaxElevation => PassData.MaxElevation;
    public List<OverPassController.PassData.OrbitInfo> OrbitPositions => PassData.OrbitData;
    public string IdAPI => PassData.IdAPI;

    public bool Equals(Marker other) {
      if (other == null) {
        return false;
      }

      // Only the two offsets are compared, so the Contains check in RegisterMarker treats bars
      // with equal start and end as one entry, whatever their pass data.
      return MarkerIndexStart == other.MarkerIndexStart && MarkerIndexEnd == other.MarkerIndexEnd;
    }
  }

  private void Setup() {
    Markers = new OverpassMarkers[NumTextures];
    Height = 1f / 6f;
    WidthPerTexture = TotalUiWidth;
    // Both widths are 800, so each texture covers 1440 minutes, which is one day.
    MinutesPerTexture = (WidthPerTexture / TotalUiWidth) * 1440;
    for (var i = 0; i < NumTextures; ++i) {
      var markersGO = new GameObject("Markers-" + (i + 1));
      markersGO.transform.SetParent(transform);
      var heightPct = markersGO.transform.localScale;
      heightPct.y = Height;
      markersGO.transform.localScale = Vector3.one;
      var localPosition = markersGO.transform.localPosition;
      // Children sit half a unit down inside this object; their x is set every frame by
      // OffsetMarkers.
      localPosition.y = -0.5f;
      localPosition.z = 0;
      markersGO.transform.localPosition = localPosition;
      var markers = markersGO.AddComponent<OverpassMarkers>();
      markers.OverPassMark = OverPassMark;
      Markers[i] = markers;
    }

    centerTextureTime = JulianDate.Instance.TimeNow();
    // Half of seven days each way: 1440 * 7 / 2 = 5040 minutes, so the strip spans the center time
    // plus or minus 3.5 days.
    EarliestTextureTime = centerTextureTime.AddMinutes(-MinutesPerTexture * NumTextures / 2);
    LatestTextureTime = centerTextureTime.AddMinutes(MinutesPerTexture * NumTextures / 2);
    ZoomCenter = SatOverPassController.OverpassRenderTextureCamera.transform.position;
  }

  /// <summary>
  /// Keeps results in 0..mod-1 because C# % takes the sign of the dividend: wrapMod(-1, 7) gives
  /// (-1 + 7) % 7 = 6.
  /// </summary>
  private int wrapMod(int num, int mod) {
    if (num < 0) {
      return ((num % mod) + mod) % mod;
    }

    return num % mod;
  }

  /// <summary>
  /// Calculates offset for a date, based on the current center time,
  /// x offset etc.
  /// </summary>
  private int CalculateOffsets(DateTime time, out float markerOffset) {
    // Adding 0.5 places window boundaries 12 hours on either side of the center. Example: 13 hours
    // before the center gives -780/1440 + 0.5 = -0.042, floor -1, so the index is window - 1 and
    // the offset is 0.958 * 800 = 766.7.
    var minutesOffset = (time - centerTextureTime).TotalMinutes;
    var minuteOffsetPct = (minutesOffset / MinutesPerTexture) + 0.5;
    var minuteOffsetIndex = (int)Math.Floor(minuteOffsetPct);
    var index = minuteOffsetIndex + window;

    markerOffset = (float)((minuteOffsetPct - minuteOffsetIndex) * WidthPerTexture);

    return index;
  }

  /// <summary>
  /// Used to register marker in dictionary, so context can be maintained even after shifting.
  /// </summary>
  private void RegisterMarker(int windowID, Marker marker) {
    List<Marker> markersPerWindow = null;
    if (Passes.ContainsKey(windowID)) {
      markersPerWindow = Passes[windowID];
    } else {
      markersPerWindow = new List<Marker>();
      Passes[windowID] = markersPerWindow;
    }

    // Duplicates are decided by Marker.Equals; the visual mark below is created whether or not the
    // marker was newly stored.
    if (!markersPerWindow.Contains(marker)) {
      markersPerWindow.Add(marker);
    }

    var selectedMarkers = GetMarkersFromWindowID(windowID);
    if (selectedMarkers != null) {
      CreateMarkers(marker, selectedMarkers);
    }
  }

  private void CreateMarkers(Marker marker, OverpassMarkers selectedMarkers) {
    // The satellite's current visibility and highlight are applied when the mark is created; the
    // controller singleton then recomputes all marker widths after each mark.
    var isSatVisible = SatOverPassController.GetSatOverpassVisibility(marker.Satellite);
    var highlighted = SatOverPassController.GetSatOverpassHighlighted(marker.Satellite);
    if (marker != null) {
      selectedMarkers.CreateMark(
          marker,
          isSatVisible,
          highlighted);
    }
    OverPassController.Instance.SetOverpassMarkersWidth();
  }

  private OverpassMarkers GetMarkersFromWindowID(int windowID) {
    // Inverse of the ID formula in HandleShuffle: IDs window-3 through window+3 map to slots 0 to
    // 6. Any other ID is off-screen and gets null, so the pass stays only in Passes.
    var windowIndex = windowID - window - OffsetTextures;
    if (windowIndex < 0 || windowIndex >= NumTextures) {
      return null;
    }

    return Markers[windowIndex];
  }

  private void CreateMarkers(OverPassController.PassData data) {
    float aosBarOffset;
    float losBarOffset;
    var aosIndex = CalculateOffsets(data.AOS, out aosBarOffset);
    var losIndex = CalculateOffsets(data.LOS, out losBarOffset);
    var marksColor = data.Satellite.ColLegend;

    // A pass that crosses a window boundary is split. The AOS part runs to the texture's right
    // edge (WidthPerTexture) and the LOS part starts at 0. Only the AOS and LOS windows get a
    // segment.
    if (aosIndex == losIndex) {
      var marker = new Marker(
          aosBarOffset,
          losBarOffset,
          marksColor,
          data);

      RegisterMarker(aosIndex, marker);
    } else {
      var marker = new Marker(
          aosBarOffset,
          WidthPerTexture,
          marksColor,
          data);

      var marker2 = new Marker(
          0,
          losBarOffset,
          marksColor,
          data);

      RegisterMarker(aosIndex, marker);
      RegisterMarker(losIndex, marker2);
    }
  }

  public void SetMarkerColors() {
    foreach (var marker in Markers) {
      marker.RefreshAllMarkColors();
    }
  }

  public void RemoveAllMarkers(Satellite satellite = null) {
    // Removes entries from the stored data and from any visible slot. Iterating each list
    // backwards keeps RemoveAt from skipping the next entry. Lists are emptied, but their keys
    // stay in Passes.
    foreach (var markerKeyValuePair in Passes) {
      var windowID = markerKeyValuePair.Key;
      var markersInWindow = GetMarkersFromWindowID(windowID);
      for (var i = markerKeyValuePair.Value.Count - 1; i >= 0; --i) {
        var markerData = markerKeyValuePair.Value[i];
        if (satellite == null || markerData.Satellite == satellite) {
          markerKeyValuePair.Value.RemoveAt(i);

          if (markersInWindow != null) {
            markersInWindow.RemoveMarkers(markerData.Satellite);
          }
        }
      }
    }
  }

  /// <summary>
  /// Works only on the visible children and leaves Passes unchanged, so HandleShuffle can later
  /// redraw these passes. Default DateTime arguments equal DateTime.MinValue.
  /// </summary>
  public void RemoveMarkers(
      Satellite satellite = null,
      DateTime removeStartTime = new DateTime(),
      DateTime removeEndTime = new DateTime(),
      bool filterContainedMacros = false) {
    if (Markers == null) {
      return;
    }

    foreach (var markers in Markers) {
      markers.RemoveMarkers(satellite, removeStartTime, removeEndTime, filterContainedMacros);
    }
  }

  public void ToggleOverpassMarks(
      bool shouldEnable,
      Satellite satellite = null,
      DateTime minEnabledAOS = new DateTime(),
      bool shouldDisableMarksWithMacros = false) {
    if (Markers == null) {
      return;
    }

    foreach (var markers in Markers) {
      markers.ToggleMarksInteractable(shouldEnable, satellite, minEnabledAOS,
          shouldDisableMarksWithMacros);
    }
  }

  /// <summary>
  /// Before Setup the pass is queued, because its offsets depend on centerTextureTime, which Setup
  /// sets.
  /// </summary>
  public void AddPass(OverPassController.PassData pass, bool checkForId = false) {
    if (!setup) {
      queuedPasses.Enqueue(pass);
    } else {
      CreateMarkers(pass);
    }

    return;
  }

  private void HandleShuffle(int textureIndex, OverpassMarkers theseMarkers) {

      // Clears the slot first, then redraws every stored marker for the window ID the slot now
      // represents.
      theseMarkers.RemoveMarkers();

      var windowID = window + textureIndex + OffsetTextures;
      List<Marker> markersPerWindow = null;
      if (Passes.ContainsKey(windowID)) {
        markersPerWindow = Passes[windowID];
        for (var i = 0; i < markersPerWindow.Count; ++i) {
          CreateMarkers(markersPerWindow[i], theseMarkers);
        }
      }
  }

  // Used to clean up dictionary by culling old passes outside of a range (100 window indices).
  private void CullMarkers() {
    // Keys more than 100 windows away from the current one are dropped. ToArray snapshots the
    // matches so Passes is not modified while it is being enumerated.
    var removedPasses = Passes.Where(entry => entry.Key > window + CullWidth
                                              || entry.Key < window - CullWidth).ToArray();
    for (var i = 0; i < removedPasses.Length; ++i) {
      Passes.Remove(removedPasses[i].Key);
    }
  }

  public void RemoveAllPasses() {
    Passes.Clear();
  }

  void Update() {
    // The setup frame returns early, so queued passes are drawn from the second frame on.
    if (!setup) {
      Setup();
      setup = true;
      return;
    }

    while (queuedPasses.Count > 0) {
      AddPass(queuedPasses.Dequeue());
    }

    if ((DateTime.Now - LastChecked).TotalSeconds > 0.1) {
      LastChecked = DateTime.Now;
    }

    var minutesOffset = (JulianDate.Instance.TimeNow() - centerTextureTime).TotalMinutes;
    // The cast truncates toward zero, so the strip shifts only once the clock is a full 1440
    // minutes away from centerTextureTime, in either direction.
    var fullShiftAmount = (int)(minutesOffset / MinutesPerTexture);
    if (fullShiftAmount != 0) {
      centerTextureTime = centerTextureTime.AddMinutes(fullShiftAmount * MinutesPerTexture);
      EarliestTextureTime = centerTextureTime.AddMinutes(-MinutesPerTexture * NumTextures / 2);
      LatestTextureTime = centerTextureTime.AddMinutes(MinutesPerTexture * NumTextures / 2);
      window += fullShiftAmount;
      minutesOffset -= fullShiftAmount * MinutesPerTexture;
      var diffX = (minutesOffset / 1440) * TotalUiWidth;

      var position = 0;
      var newMarkers = new OverpassMarkers[NumTextures];
      for (var i = 0; i < Markers.Length; ++i) {
        // Example with a shift of 1: child 0 moves to slot wrapMod(-1, 7) = 6. Since endCap -1 is
        // out of range, it is refilled for window ID window + 3. Children 1 to 6 move down one
        // slot and keep their marks.
        var endCap = i - fullShiftAmount;
        position = wrapMod(i - fullShiftAmount, NumTextures);
        var theseMarkers = Markers[i];
        newMarkers[position] = theseMarkers;
        if (endCap < 0 || endCap >= Markers.Length) {
          HandleShuffle(position, theseMarkers);
        }

        OffsetMarkers(position, theseMarkers, diffX);
      }

      Markers = newMarkers;

      CullMarkers();
    } else {
      // Multiplying by ZoomLevel cancels the division in OffsetMarkers, so the strip slides left
      // by the elapsed fraction of a day times 800.
      var diffX = ((minutesOffset / 1440) * TotalUiWidth) * OverPassTimeline.ZoomLevel;

      for (var i = 0; i < Markers.Length; ++i) {
        var theseMarkers = Markers[i];
        OffsetMarkers(i, theseMarkers, diffX);
      }
    }
  }

  private void OffsetMarkers(int index, OverpassMarkers theseMarkers, double diffX) {
    var localPosition = theseMarkers.transform.localPosition;
    // Slot k is placed at 800 * (k - 3). Slot 3 sits at the pivot, and slots 0 and 6 sit at -2400
    // and 2400, each minus the current drift.
    localPosition.x = (float)(-diffX) /
                      OverPassTimeline.ZoomLevel +
                      WidthPerTexture * (index + OffsetTextures);
    theseMarkers.transform.localPosition = localPosition;
    // Also reapplies the timeline zoom to the shared pivot's x scale on every call, which means
    // once per slot each frame.
    ZoomScale = SatOverPassController.OverPassZoomPivot.localScale;
    ZoomScale.x = OverPassTimeline.ZoomLevel;
    SatOverPassController.OverPassZoomPivot.localScale = ZoomScale;
  }

  // Called by OverPassMark.
  public void Select(Satellite satellite, DateTime AOS, DateTime LOS) {
    foreach (OverpassMarkers thisTextureGroup in Markers) {
      thisTextureGroup.SelectMark(satellite, AOS, LOS);
    }
  }

  public void Deselect() {
    foreach (OverpassMarkers thisTextureGroup in Markers) {
      thisTextureGroup.Deselect();
    }
  }

  public void SetHighlight(
      Satellite satellite,
      bool shouldBeHighlighted,
      DateTime AOS = new DateTime(),
      DateTime LOS = new DateTime()) {
    foreach (OverpassMarkers thisTextureGroup in Markers) {
      thisTextureGroup.SetHighlight(satellite, shouldBeHighlighted, AOS, LOS);
    }
  }

  public void SetMarkerMinWidth(float zoomLevel) {
    if (Markers == null) {
      return;
    }

    foreach (var markers in Markers) {
      markers.SetMinWidth(zoomLevel);
    }
  }

  public void SetMarkerRealWidth() {
    foreach (var markers in Markers) {
      markers.SetRealWidth();
    }
  }

  public OverpassMark FindOverpassMarkByMacro(SatMacro macro) {
    return null;
  }

  // Finds and returns the next OverpassMark from dictionary by satellite.
  public OverpassMark GetNextOverpassMarksByTime(DateTime searchTime, Satellite satellite) {
    var markersList = new List<OverpassMark>();
    foreach (var markers in Markers) {
      markersList.AddRange(markers.GetOverpassMarksByTime());
    }

    OverpassMark nextMarkMatchingTimeAndSatellite = null;
    // Returns the first match in slot order, then in the order each child lists its marks. Returns
    // null when no mark for that satellite has an AOS at or after searchTime.
    foreach (OverpassMark mark in markersList) {
      bool foundMatchingMark = mark.AOS >= searchTime && mark.Satellite == satellite;

      if (foundMatchingMark) {
        nextMarkMatchingTimeAndSatellite = mark;
        break;
      }
    }

    return nextMarkMatchingTimeAndSatellite;
  }
}
