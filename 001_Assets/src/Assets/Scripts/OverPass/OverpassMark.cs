/*
 * Wraps a single PassData, giving read-only shortcuts to its fields, and passes highlight,
 * selection and interactability calls on to an OverpassMarkInteraction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OverpassMark : MonoBehaviour
{
	public OverPassController.PassData PassData;

	public float RealWidth;
	public OverPassController.OverpassCalculationType CalculationType;
	public OverpassListEntry OverpassListItem;

	[SerializeField] private OverpassMarkInteraction MarkInteraction;

	public Satellite Satellite => PassData.Satellite;
	public GroundStation GroundStation => PassData.GroundStation;
	public DateTime AOS => PassData.AOS;
	public DateTime LOS => PassData.LOS;
	public List<OverPassController.PassData.OrbitInfo> OrbitPositions => PassData.OrbitData;
	public bool GroundStationVisible => PassData.GroundStationVisible;
	public double MaxElevation => PassData.MaxElevation;
	public string IdAPI => PassData.IdAPI;

	public void SetHighlight(bool shouldBeHighlighted)
    {
        MarkInteraction.SetHighlight(shouldBeHighlighted);
    }

    public void Select()
    {
        MarkInteraction.Select();
    }

    public void Deselect()
    {
        MarkInteraction.Deselect();
    }

    public void ToggleInteractable(bool isInteractable)
    {
        MarkInteraction.ToggleInteractable(isInteractable);
    }

	public void ShowInfo()
    {
		print($"Overpass Mark Name: {this.name}, Satellite: {PassData.Satellite.Name}, Groundstation: {PassData.GroundStation.Name}, GS Visible: {GroundStationVisible}, AOS: {PassData.AOS}, LOS: {PassData.LOS}");
    }

	/// <summary>
	/// Compares the satellite by reference and AOS and LOS by exact value, and the ground station
	/// is not compared.
	/// </summary>
	public bool IsEqualTo(Satellite satellite, DateTime checkAOS, DateTime checkLOS)
	{
		return PassData.Satellite == satellite && PassData.AOS == checkAOS && PassData.LOS == checkLOS;
	}

	public void ResetSelectionState()
    {
		ToggleInteractable(true);
		Deselect();
    }

    /// <summary>
    /// Unity also calls a MonoBehaviour's Reset in the editor when the component is reset. Here it
    /// leaves the mark interactable and deselected.
    /// </summary>
    public void Reset()
    {
		ResetSelectionState();
    }
}
