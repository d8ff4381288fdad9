/*
 * Converts a time between ISO 8601, Unix and Julian forms as the user types. Both dropdowns
 * receive the same three options, and every change to either dropdown or either text field reruns
 * ConvertTime, which validates the source text for its format and writes the converted value into
 * the target field. Changing the source format also switches the input field to text, integer or
 * decimal entry.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using EVRAFEN.Utilities;

public class TimeConverterWindow : MonoBehaviour
{
    /// <summary>
    /// Values follow the order of options added in Start, since dropdown indices are cast straight
    /// to this enum.
    /// </summary>
    enum TimeFormat { Iso8601, Unix, Julian }

    [SerializeField] TMP_Dropdown fromFormatDropdown, toFormatDropdown;
    [SerializeField] TMP_InputField fromTime, toTime;
    [SerializeField] GameObject invalidTimeInput;
    [SerializeField] Button closeBtn;

    void Start()
    {
        List<TMP_Dropdown.OptionData> timeFormats = new List<TMP_Dropdown.OptionData>();
        timeFormats.Add(new TMP_Dropdown.OptionData("ISO 8601"));
        timeFormats.Add(new TMP_Dropdown.OptionData("Unix"));
        timeFormats.Add(new TMP_Dropdown.OptionData("Julian"));

        fromFormatDropdown.ClearOptions();
        toFormatDropdown.ClearOptions();
        fromFormatDropdown.AddOptions(timeFormats);
        toFormatDropdown.AddOptions(timeFormats);

        //Set initial dropdown options
        fromFormatDropdown.value = 0;
        // Starts as ISO 8601 to Unix.
        toFormatDropdown.value = 1;

        //Change input field type to match current time format
        fromFormatDropdown.onValueChanged.AddListener((option) =>
        {
            switch ((TimeFormat)option)
            {
                case TimeFormat.Iso8601:
                    fromTime.contentType = TMP_InputField.ContentType.Standard;
                    break;
                case TimeFormat.Unix:
                    fromTime.contentType = TMP_InputField.ContentType.IntegerNumber;
                    break;
                case TimeFormat.Julian:
                    fromTime.contentType = TMP_InputField.ContentType.DecimalNumber;
                    break;
            }

            ConvertTime();
        });

        toFormatDropdown.onValueChanged.AddListener((option) =>
        {
            ConvertTime();
        });

        fromTime.onValueChanged.AddListener((text) => {
            ConvertTime();
        });

        // Edits in the target field also rerun the conversion, which recomputes the target from
        // the source field.
        toTime.onValueChanged.AddListener((text) => {
            ConvertTime();
        });

        invalidTimeInput.SetActive(false);

        // Closing only deactivates the window; listeners and field contents remain.
        closeBtn.onClick.AddListener(() => gameObject.SetActive(false));
    }

    void ConvertTime()
    {
        TimeFormat fromFormat = (TimeFormat)fromFormatDropdown.value;
        TimeFormat toFormat = (TimeFormat)toFormatDropdown.value;

        // dValue is parsed only for Unix and Julian input; ISO text goes to the converters as a
        // string.
        double dValue = 0;
        bool inputValidated = false;
        if (fromFormat == TimeFormat.Unix || fromFormat == TimeFormat.Julian)
        {
            inputValidated = double.TryParse(fromTime.text, out dValue);
            if (fromFormat == TimeFormat.Unix)
            {
                inputValidated = inputValidated && DateTimeExtensions.IsValidUnixTime(dValue);
            }
            if (fromFormat == TimeFormat.Julian)
            {
                inputValidated = inputValidated && DateTimeExtensions.IsValidJulianDay(dValue);
            }
        }
        else
        {
            inputValidated = DateTimeExtensions.IsValidIso8601(fromTime.text);
        }

        // The input text is the fallback result, so choosing the same format on both sides copies
        // the input unchanged.
        var result = fromTime.text;
        if (inputValidated)
        {

            if (fromFormat == TimeFormat.Iso8601)
            {
                if (toFormat == TimeFormat.Unix)
                {
                    result = DateTimeExtensions.FromIso8601ToUnix(fromTime.text).ToString();
                }
                else if (toFormat == TimeFormat.Julian)
                {
                    result = DateTimeExtensions.FromIso8601ToJulian(fromTime.text).ToString();
                }
            }
            else if (fromFormat == TimeFormat.Unix)
            {
                if (toFormat == TimeFormat.Iso8601)
                {
                    result = DateTimeExtensions.FromUnixToIso8601(dValue).ToString();
                }
                else if (toFormat == TimeFormat.Julian)
                {
                    result = DateTimeExtensions.FromUnixToJulian(dValue).ToString();
                }
            }
            else if (fromFormat == TimeFormat.Julian)
            {
                if (toFormat == TimeFormat.Iso8601)
                {
                    result = DateTimeExtensions.FromJulianToIso8601(dValue).ToString();
                }
                else if (toFormat == TimeFormat.Unix)
                {
                    result = DateTimeExtensions.FromJulianToUnix(dValue).ToString();
                }
            }
            // Only valid input updates the target; otherwise it keeps its previous text.
            toTime.text = result;
        }
        // The warning appears only for non-empty invalid input, so clearing the field hides it.
        invalidTimeInput.SetActive((fromTime.text != "") && !inputValidated);
    }
}
