using DateTimeSelection;
using System;
using UnityEngine;

public class OverPassDurationSet : MonoBehaviour
{
    [SerializeField] private OverPassInfo PassInfo;
    [SerializeField] private GameObject SetTimeWindow;

    [SerializeField] private DateTimeSelector FromTimeSelector;
    [SerializeField] private DateTimeSelector ToTimeSelector;
    [SerializeField] private Popup invalidInputWarning;
    [SerializeField] private GameObject invalidInputIcon;
    [SerializeField] private UnityEngine.UI.Button Confirm;

    // Cannot calculate over periods smaller than this. This is to prevent the calculations from taking too long.
    private const int minimumCalculationIntervalMinutes = 5;

    private void Awake()
    {
        Confirm.onClick.AddListener(ConfirmInputs);
        FromTimeSelector.SetCallback((inputStartTime) =>
        {
            ValidateInputs(out DateTime fromTime, out DateTime toTime, startTimeIn: inputStartTime);

            FromTimeSelector.SetFieldValues(fromTime, false);
            ToTimeSelector.SetFieldValues(toTime, false);
        });

        ToTimeSelector.SetCallback((inputEndTime) =>
        {
            ValidateInputs(out DateTime fromTime, out DateTime toTime, endTimeIn: inputEndTime);

            FromTimeSelector.SetFieldValues(fromTime, false);
            ToTimeSelector.SetFieldValues(toTime, false);
        });
    }

    public void SetDefaultTimes()
    {
        FromTimeSelector.SetFieldValues(PassInfo.GetFromDate(), false);
        ToTimeSelector.SetFieldValues(PassInfo.GetToDate(), false);
    }

    /// <summary>
    /// Takes the current input field values and validates them. A parameter may alternatively be provided for times that are not represented in a field currently.
    /// If either input time is not specified, the values from text fields will be used.
    /// If any of the input values are not valid, the following will occur:
    /// 1. The invalid input warning popup will be set and appropriate message with a specific message set.
    /// 2. The invalid inout icon will become visible.
    /// 3. The confirm button will become locked (clicking it will do nothing).
    /// </summary>
    /// <param name="startTimeIn">(Optional) Time value to be used instead of the one from its associated text input.</param>
    /// <param name="endTimeIn">(Optional) Time value to be used instead of the one from its associated text input.</param>
    private void ValidateInputs(out DateTime fromTime, out DateTime toTime, DateTime? startTimeIn = null, DateTime? endTimeIn = null)
    {
        DateTime startTime = startTimeIn ?? FromTimeSelector.GetTime();
        DateTime endTime = endTimeIn ?? ToTimeSelector.GetTime();
        bool inputInvalid = false;
        string invalidMessage = "";

        // End time must be higher than start time.
        if (startTime >= endTime)
        {
            inputInvalid = true;
            invalidMessage = "Start date must be prior to end date.";
        }

        // Enforce limit on lower end of calculation intervals.
        else if ((endTime - startTime).TotalMinutes < minimumCalculationIntervalMinutes)
        {
            inputInvalid = true;
            invalidMessage = $"The minimum calculation interval is {minimumCalculationIntervalMinutes} minutes.";
        }

        ToggleInvalidInputState(inputInvalid, invalidMessage);

        fromTime = startTime;
        toTime = endTime;
    }

    /// <summary>
    /// Set the state of the elements used to indicate that the current input is valid/invalid.
    /// If the invalid parameter is set to false, any messages passed as a parameter are ignored and will be hidden.
    /// </summary>
    /// <param name="isInvalid"></param>
    /// <param name="invalidInputMessage"></param>
    private void ToggleInvalidInputState(bool isInvalid, string invalidInputMessage = "")
    {
        invalidInputIcon.SetActive(isInvalid);

        invalidInputWarning.enabled = isInvalid;
        invalidInputWarning.Configure(invalidInputMessage, direction: Vector2.up, offset: Vector2.up * 15, colour: Popup.StatusColour.Error, maxWidth: 250);

        Confirm.interactable = !isInvalid;
    }

    /// <summary>
    /// Changes the values of the DateTime to what is entered in the input fields then closes window.
    /// </summary>
    private void ConfirmInputs()
    {
        ValidateInputs(out DateTime fromTime, out DateTime toTime);
        PassInfo.SetFromDate(fromTime);
        PassInfo.SetToDate(toTime);
        SetTimeWindow.SetActive(false);
    }
}
