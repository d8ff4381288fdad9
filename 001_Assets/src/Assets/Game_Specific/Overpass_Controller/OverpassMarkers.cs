/*
 * Creates, places and recycles overpass mark objects, which are laid out along a strip by marker
 * index, and lets callers filter, select, highlight and resize them. CreateMark takes a pooled
 * mark from unusedMarks when one exists and otherwise instantiates the prefab, while RemoveMarkers
 * deactivates, resets and returns marks to that pool. The two lists are shared state: a mark
 * should sit in overpassMarks while shown and in unusedMarks while idle. Width methods depend on
 * RealWidth, which CreateMark records from the marker's index span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Factory that creates and destroys Overpass Markers
/// </summary>
public class OverpassMarkers : MonoBehaviour
{

    /// <summary>
    /// Marks currently in use; every bulk operation below iterates this list.
    /// </summary>
    private List<OverpassMark> overpassMarks = new List<OverpassMark>();

    /// <summary>
    /// Pool of deactivated, reset marks; CreateMark takes from its end.
    /// </summary>
    private List<OverpassMark> unusedMarks = new List<OverpassMark>();

    public GameObject OverPassMark;
    /// <summary>
    /// Minimum on-screen width before zoom; SetMinWidth divides it by the zoom level.
    /// </summary>
    private const float MinWidth = 2;
    private OverpassMark NewMark;

    public List<OverpassMark> GetAllMarks()
    {
        // Returns the internal list itself, so changes made by callers alter the factory's state.
        return overpassMarks;
    }

    public List<OverpassMark> GetOverpassMarksByTime()
    {
        // Builds a new list sorted by acquisition time; the internal order is unchanged.
        return overpassMarks.OrderBy(item => item.AOS).ToList();
    }

    public void CreateMark(OverpassTextureGroup.Marker marker, bool shouldBeVisible, bool shouldBeHighlighted)
    {

        OverPassController.OverpassCalculationType newMarkCalculationType = OverPassController.OverpassCalculationType.EVRAFEN;

        // Marks are only created while the controller uses the EVRAFEN calculation type; otherwise
        // the call does nothing.
        if(newMarkCalculationType != OverPassController.Instance.CalculationType)
        {
            return;
        }

        // A reversed index range would give a negative width, so such markers are dropped.
        if (marker.MarkerIndexEnd < marker.MarkerIndexStart)
        {
            return;
        }

        // Prevents overlapping passes for the same satellite and ground station from producing
        // stacked marks.
        if (MatchesExistingMarker(marker.Groundstation, marker.Satellite, marker.AOS, marker.LOS))
        {
            return;
        }

        if (unusedMarks.Count > 0)
        {
            // Taking the last element lets RemoveAt avoid shifting the rest of the pool.
            NewMark = unusedMarks[unusedMarks.Count - 1];
            unusedMarks.RemoveAt(unusedMarks.Count - 1);

            //New marks have index -1 because they havent been added to the mark list
            //Weird events can make it so that the mark gets rendered twice, however that
            //should be avoided if possible
            if (overpassMarks.IndexOf(NewMark) == -1)
            {
                overpassMarks.Add(NewMark);
            }
        }
        else
        {
            // The prefab is parented under this object so its localPosition is measured along the
            // strip.
            NewMark = Instantiate(OverPassMark, transform).GetComponent<OverpassMark>();
            NewMark.name = "Mark " + overpassMarks.Count;
            overpassMarks.Add(NewMark);
        }
        

        //Position of the marks are saved to the local transform
        NewMark.transform.localPosition = new Vector3(marker.MarkerIndexStart, 0, 0);
        Vector3 localScale = NewMark.transform.localScale;
        // Width equals the index span; for example, start 40 and end 55 give a width of 15.
        localScale.x = marker.MarkerIndexEnd - marker.MarkerIndexStart;
        NewMark.transform.localScale = localScale;

        GameObject markRenderer = NewMark.transform.GetChild(0).gameObject;
        OverpassMark satOverpassMark = NewMark.GetComponent<OverpassMark>();
        satOverpassMark.PassData = marker.PassData;
        // Recorded so SetRealWidth and SetMinWidth can restore or clamp the width after zooming.
        satOverpassMark.RealWidth = localScale.x;
        RefreshMarkColor(satOverpassMark);

        satOverpassMark.CalculationType = newMarkCalculationType;


        // The mark stays in overpassMarks even when created hidden.
        NewMark.gameObject.SetActive(shouldBeVisible);
    }

    private bool MatchesExistingMarker(GroundStation groundstation, Satellite satellite, DateTime aos, DateTime los)
    {
        foreach(OverpassMark mark in overpassMarks)
        {
            if(mark.Satellite == satellite && mark.GroundStation == groundstation)
            {
                // Endpoints are inclusive, so an existing pass from 10:00 to 10:10 blocks a new
                // pass from 10:10 to 10:20.
                if(aos >= mark.AOS && aos <= mark.LOS || //new aos in old range
                   los >= mark.AOS && los <= mark.LOS || //new los in old range
                   mark.AOS >= aos && mark.AOS <= los || //old aos in new range
                   mark.LOS >= aos && mark.LOS <= los)   //old los in new range
                {
                    return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Refreshes the color of every overpass mark
    /// </summary>
    public void RefreshAllMarkColors()
    {
        foreach(OverpassMark mark in overpassMarks)
        {
            RefreshMarkColor(mark);
        }
    }

    /// <summary>
    /// Refreshes the color of a single mark
    /// </summary>
    private void RefreshMarkColor(OverpassMark mark, bool shouldBeHighlighted = false)
    {
        // Base color comes from the satellite's legend color; highlight is reset to false unless
        // the caller passes true.
        Color markColor = mark.Satellite.ColLegend;
        OverpassMarkInteraction markInteraction = mark.transform.GetChild(0).GetComponent<OverpassMarkInteraction>();
        markInteraction.SetNormalColor(markColor);
        markInteraction.SetHighlight(shouldBeHighlighted);
    }

    /// <summary>
    /// Change the width of the overpassMarks by a zoom factor
    /// </summary>
    /// <param name="zoomLevel"></param>
    public void SetMinWidth(float zoomLevel)
    {
        GameObject markGO;
        foreach(OverpassMark mark in overpassMarks)
        {
            markGO = mark.gameObject;
            Vector3 scale = markGO.transform.localScale;
            // For example, zoom 4 gives a minimum of 0.5, so a mark with real width 0.2 is drawn
            // 0.5 wide while a mark of 3 keeps 3.
            scale.x = Mathf.Max(MinWidth / zoomLevel, mark.RealWidth);
            markGO.transform.localScale = scale;
        }
    }

    /// <summary>
    /// Set The mark's width to it's real width/length
    /// </summary>
    public void SetRealWidth()
    {
        foreach (OverpassMark mark in overpassMarks)
        {
            GameObject markGO = mark.gameObject;
            Vector3 scale = markGO.transform.localScale;
            scale.x = mark.RealWidth;
            markGO.transform.localScale = scale;
        }
    }

    /// <summary>
    /// Remove all overpass markers for the given satellite.
    /// Position of the marker and data is saved in memory to be reused by CreateMark
    /// </summary>
    /// <param name="satellite"></param>
    public void RemoveMarkers(Satellite satellite = null, DateTime removeStartTime = default, DateTime removeEndTime = default, bool filterContainedMacros = false)
    {
        // Walks backwards so RemoveAt does not shift marks that have not been visited yet.
        for (int i = overpassMarks.Count - 1; i >= 0; i--)
        {
            OverpassMark mark = overpassMarks[i];

            if (satellite == null || mark.Satellite == satellite)
            {
                bool markRemoved = false;

                // A default DateTime means no bound, so DateTime.MinValue cannot be used as an
                // actual limit.
                bool hasStartTime = removeStartTime != default;
                bool hasEndTime = removeEndTime != default;

                //Option 1) Remove all marks greater than start time
                if (hasStartTime && !hasEndTime && mark.AOS > removeStartTime)
                {
                    overpassMarks.RemoveAt(i);
                    markRemoved = true;

                    //Option 2) Remove all marks less than end time
                }
                else if (!hasStartTime && hasEndTime && mark.AOS < removeEndTime)
                {
                    overpassMarks.RemoveAt(i);
                    markRemoved = true;

                    //Option 3) Remove all marks greater than start time and less than end time
                }
                else if (hasStartTime && hasEndTime && mark.AOS > removeStartTime && mark.AOS < removeEndTime)
                {
                    overpassMarks.RemoveAt(i);
                    markRemoved = true;

                    //Option 4) Remove all marks
                }
                // With no time bounds, every matching mark is removed unless filterContainedMacros
                // is set, in which case none are.
                if (!markRemoved && !hasStartTime && !hasEndTime && !filterContainedMacros)
                {
                    overpassMarks.RemoveAt(i);
                    markRemoved = true;
                }

                if (mark.gameObject != null && markRemoved)
                {
                    mark.gameObject.SetActive(false);
                    // Pool membership is checked first so a mark is never reset or pooled twice.
                    if (unusedMarks.IndexOf(mark) == -1)
                    {
                        mark.Reset();
                        unusedMarks.Add(mark);
                    }
                }
            } 
        }
    }

    public void ToggleMarksInteractable(bool shouldEnable, Satellite satellite = null, DateTime minEnabledAOS = default, bool shouldDisableMarksWithMacros = false)
    {
        // A default DateTime means no AOS cutoff.
        bool hasMinEnabledAOS = minEnabledAOS != default;

        foreach (OverpassMark mark in overpassMarks)
        {
            if (mark.gameObject != null)
            {
                if (satellite == null || mark.Satellite == satellite)
                {
                    // Enabling applies to every matching mark; disabling is limited by the cutoff
                    // and the macro flag.
                    if (shouldEnable)
                    {
                        mark.ToggleInteractable(true);
                    }
                    else if (hasMinEnabledAOS && mark.AOS < minEnabledAOS)
                    {
                        // With a cutoff, only marks that start before it are disabled, and later
                        // marks keep their current state.
                        mark.ToggleInteractable(false);
                    }
                    else if (!hasMinEnabledAOS && !shouldDisableMarksWithMacros)
                    {
                        mark.ToggleInteractable(false);
                    }
                }
            }
        }
    }

    private bool CheckIfMarkerShouldBeInteractable(OverpassMark overpassMark)
    {

        bool isSelectingOEMacroOverpass = MacroWindow.Instance.IsUserSelectingOverpass;

        bool isSelectingLiveMacroOverpass = isSelectingOEMacroOverpass && (overpassMark.AOS < JulianDate.Instance.UTCtimeLive());

        // Evaluates to false only while the user is selecting a macro overpass and the mark's AOS
        // is before the live UTC time.
        return !isSelectingOEMacroOverpass || !isSelectingLiveMacroOverpass;
    }

    public void SelectMark(Satellite satellite, DateTime AOS, DateTime LOS)
    {
        foreach (OverpassMark mark in overpassMarks)
        {
            //Select VS Deselect mark
            if(mark.IsEqualTo(satellite, AOS, LOS))
            {
                mark.Select();
            }
            else
            {
                mark.Deselect();
            }
        }
    }

    public void Deselect()
    {
        foreach(OverpassMark mark in overpassMarks)
        {
            mark.Deselect();
        }
    }

    public void SetHighlight(Satellite satellite, bool shouldBeHighlighted, DateTime AOS = default, DateTime LOS = default)
    {
        foreach(OverpassMark mark in overpassMarks)
        {
            if(mark.Satellite == satellite)
            {
                // Leaving both times at default highlights every mark of the satellite; if only
                // one is given, the other must still match default exactly.
                if(AOS == default && LOS == default)
                {
                    mark.SetHighlight(shouldBeHighlighted);
                }
                else if(mark.AOS == AOS && mark.LOS == LOS)
                {
                    mark.SetHighlight(shouldBeHighlighted);
                }
            }
        }
    }

    
}
