/*
 * Holds the inspector references and stored values of a window for setting when a macro command
 * runs. It has three sections: a specific date and time, a delay, and a periodic interval. Each
 * section pairs a display object with an input object and edit, cancel and accept buttons, and
 * keeps its last set value in a private field. A dropdown picks the time type.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Text = UnityEngine.UI.Text;
using Toggle = UnityEngine.UI.Toggle;

public class MacroExecutionTimeWindow : MonoBehaviour
{
    [Header("Specific Future Time")]
    [SerializeField] private GameObject TimeDisplayObj;
    [SerializeField] private Text TimeDisplay;
    [SerializeField] private GameObject TimeInputObj;
    [SerializeField] private DateTimeSelection.DateTimeSelector TimeInput;
    [SerializeField] private Button EditTimeBtn;
    [SerializeField] private Button CancelTimeBtn;
    [SerializeField] private Button AcceptTimeBtn;    
    /// <summary>
    /// Last accepted specific time; it holds DateTime.MinValue until something sets it.
    /// </summary>
    private DateTime CurrentlySetTime; 

    [Header("Delayed Time")]
    [SerializeField] private GameObject DelayedTimeDisplayObj;
    [SerializeField] private Text DelayedTimeDisplay;
    [SerializeField] private GameObject DelayedTimeInputObj;
    [SerializeField] private InputField DelayedTimeInput;
    [SerializeField] private Text ConvertedDisplayDelayedTimeText;
    [SerializeField] private Button DelayedEditTimeBtn;
    [SerializeField] private Button DelayedCancelTimeBtn;
    [SerializeField] private Button DelayedAcceptTimeBtn;
    private double CurrentlySetDelayedTime;

    [Header("Periodic Time")]
    [SerializeField] private GameObject PeriodicTimeDisplayObj;
    [SerializeField] private Text PeriodicTimeDisplay;
    [SerializeField] private GameObject PeriodicTimeInputObj;
    [SerializeField] private InputField PeriodicTimeInput;
    [SerializeField] private Text ConvertedDisplayPeriodicTimeText;
    [SerializeField] private Button PeriodicEditTimeBtn;
    [SerializeField] private Button PeriodicCancelTimeBtn;
    [SerializeField] private Button PeriodicAcceptTimeBtn;
    private double CurrentlySetPeriodicTime;

    [Header("Window")]
    public Button CancelButton;
    public Button SaveButton;
    [SerializeField] private Text CommandName;
    [SerializeField] private Dropdown TimeTypeDropdown;
    [SerializeField] private GameObject SpecificTimeObj;
    [SerializeField] private GameObject DelayedTimeObj;
    /// <summary>
    /// Two-digit day, abbreviated month name and four-digit year, then a 24-hour time, with the
    /// parts split by spaced slashes and colons.
    /// </summary>
    private string DateFormat = "dd / MMM / yyyy   HH : mm : ss";
}
