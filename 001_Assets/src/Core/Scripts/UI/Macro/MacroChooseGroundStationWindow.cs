/*
 * Holds the content parent, row template and toggle of a ground station chooser, plus an event
 * passing a station and a flag.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MacroChooseGroundStationWindow : MonoBehaviour
{
    [SerializeField] private Transform Content;
    [SerializeField] private GameObject GroundStationItem;
    [SerializeField] private Toggle SelectedGroundStationsToggle;

    public event UnityAction<GroundStation, bool> OnGroundStationToggle;
}
