/*
 * Shows one telemetry channel as a row with its name, its latest value and units, a status colour,
 * and how long ago it last updated. The value is formatted to the window's notation and decimal
 * settings. Initialize must run first: it binds the metadata and the owning panel, and wires up
 * the remove button and a delayed hover popup for the name. The panel sends samples through
 * SetValue and the current time through SetBaseTime or SetOutOfRangeStatus. The item keeps the
 * last valid sample so the formatting update methods can redraw it, and Remove hands the row back
 * to the panel before destroying it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using EVRAFEN.Telemetry;
using TMPro;
using System;

public class TelemetryDetailsItem : MonoBehaviour
{
    #region Serialized Fields
    [SerializeField] private TextMeshProUGUI labelText;
    [SerializeField] private TextMeshProUGUI valueText;
    [SerializeField] private TextMeshProUGUI deltaTimeText;
    [SerializeField] private Button itemBtn;
    [SerializeField] private Button removeBtn;
    [SerializeField] private LayoutElement valueHolder;

    [SerializeField] private GameObject outOfRangeIndicator;
    [SerializeField] private GameObject missingDataImage;
    /// <summary>
    /// False after an invalid sample arrives and true after a valid one. SetOutOfRangeStatus skips
    /// its check while this is false, even though the older cached sample is still kept.
    /// </summary>
    private bool doesCurrentDataExist;

    [Header("Label Popup")]
    [SerializeField] private EventTrigger labelTrigger;
    [SerializeField] private GameObject labelPopup;
    [SerializeField] private TextMeshProUGUI labelPopupText;
    /// <summary>
    /// Seconds the pointer must stay over the label before the popup appears.
    /// </summary>
    const float delayBeforePopup = .75f;
    #endregion

    #region Class Variables
    private TelemetryDetailsPanel detailsPanel;
    private TelemetryMetadata metadata;
    /// <summary>
    /// Holds only the last valid sample, because invalid samples never overwrite it. Timestamps and
    /// reformatting keep using the previous good value.
    /// </summary>
    private TelemetryData.TelemetrySample currentSample;

    /// <summary>
    /// Digits kept after the decimal point when the window limits decimal display.
    /// </summary>
    const int maxDecimalPlacesCount = 3;
    #endregion

    public TelemetryMetadata Metadata => metadata;
    public TelemetryData.NominalStatus Status { get; private set; }
    public bool IsOutOfExpectedRange { get; private set; }
    private DateTime CurrentDataTime => currentSample.Timestamp;
    private string CurrentValue => currentSample.Value;

    /// <summary>
    /// Returns false and leaves the item unbound if either argument is null.
    /// </summary>
    public bool Initialize(TelemetryMetadata metadata, TelemetryDetailsPanel panel)
    {
        if (metadata == null)
        {
            Debug.Log("Input Telemetry Metadata is null, can not setup Telemetry Details Item");
            return false;
        }

        if (panel == null)
        {
            Debug.Log("Input Telemetry Details Panel is null, can not setup Telemetry Details Item");
            return false;
        }

        this.detailsPanel = panel;
        this.metadata = metadata;

        labelText.text = metadata.Name;
        labelPopupText.text = metadata.Name;
        
        //Hide the range outdated indicator
        outOfRangeIndicator.SetActive(false);

        {
            // Connect Remove Button
            removeBtn.onClick.AddListener(Remove);
        }

        // Connect Events to Show Label Popup
        EventTrigger.Entry entryPointerEnter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        // Stopping coroutines first restarts the delay on each entry, so the popup appears only
        // after an unbroken hover of delayBeforePopup seconds.
        entryPointerEnter.callback.AddListener((BaseEventData eventData) => 
        { 
            StopAllCoroutines();
            StartCoroutine(DelayedToggleLabelPopup()); 
        });
        EventTrigger.Entry entryPointerExit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
        entryPointerExit.callback.AddListener((BaseEventData eventData) =>
        {
            // This also cancels a pending delayed show, so a short hover never shows the popup.
            StopAllCoroutines();
            ToggleLabelPopup(false);
        });

        labelTrigger.triggers.Add(entryPointerEnter);
        labelTrigger.triggers.Add(entryPointerExit);

        // Set popup to false on initialize
        ToggleLabelPopup(false);

        return true;
    }

    private IEnumerator DelayedToggleLabelPopup()
    {
        yield return new WaitForSeconds(delayBeforePopup);
        ToggleLabelPopup(true);
    }

    private void ToggleLabelPopup(bool isVisible) => labelPopup.SetActive(isVisible);

    /// <summary>
    /// The panel is told first so it can update its list, height and summary status while this item
    /// and its Status can still be read. Unity carries out Destroy at the end of the frame.
    /// </summary>
    private void Remove()
    {
        detailsPanel.RemoveItem(this);
        Destroy(gameObject);
    }


    #region Get / Set Functions

    public TelemetryMetadata GetMetadata() => metadata;

    /// <summary>
    /// An invalid sample shows "-" with units and the missing-data image, then returns early,
    /// leaving Status, colour and the cached sample as they were. A valid sample is cached and, if
    /// its value parses as a double, it is formatted and coloured by status; otherwise the raw
    /// string is shown.
    /// </summary>
    public void SetValue(TelemetryData.TelemetrySample telemetrySample)
    {
        if (!telemetrySample.HasValidData)
        {
            valueText.text = "-";

            if (metadata != null && metadata.Units != TelemetryMetadata.UnknownUnits)
                valueText.text += " " + metadata.Units;

            // Mark that there's no current value to deal with and cache existing one.
            doesCurrentDataExist = false;
            missingDataImage.SetActive(true);

            return;
        }

        // Update the current data.
        doesCurrentDataExist = true;
        missingDataImage.SetActive(false);
        currentSample = telemetrySample;

        //Convert it to double and change the appearance of the value based on the player's preference of scientific notation or decimal length display.
        if (double.TryParse(CurrentValue, out double convertedCurrentValue))
        {
            bool isUsingScientificNotation = TelemetryDetailsWindow.Instance.IsUsingScientificNotation();
            bool isDisplayModified = TelemetryDetailsWindow.Instance.IsLimitingDecimalPlaceDisplay();
            // An empty format string gives the default double formatting, while "0.000e0" shows
            // 1500 as 1.500e3.
            string scientificNotationFormat = isUsingScientificNotation ? "0.000e0" : "";


            //Applying the desired level of decimality to the value
            if (isDisplayModified)
            {
                // Rounds to three decimals by scaling: 1.23456 becomes 1234.56, rounds to 1235,
                // then scales back to 1.235.
                convertedCurrentValue *= Math.Pow(10, maxDecimalPlacesCount);
                convertedCurrentValue = Math.Round(convertedCurrentValue);
                convertedCurrentValue /= Math.Pow(10, maxDecimalPlacesCount);
            }

            //Setting the text to the modified value
            valueText.text = convertedCurrentValue.ToString(scientificNotationFormat);

            //Setting the appropriate color for the value
            Color itemColor = telemetrySample.Status switch
            {
                TelemetryData.NominalStatus.Nominal => TelemetryDetailsWindow.DataNormalColor,
                TelemetryData.NominalStatus.Warning => TelemetryDetailsWindow.DataWarningColor,
                TelemetryData.NominalStatus.Alert => TelemetryDetailsWindow.DataAlertColor,
                _ => TelemetryDetailsWindow.DataNormalColor
            };

            SetItemButtonNormalColor(itemColor);

            Status = telemetrySample.Status;
        }
        else
        {
            // A non-numeric value is shown as it is, and Status and the button colour keep their
            // previous values.
            valueText.text = CurrentValue;
        }

        if (metadata != null && metadata.Units != TelemetryMetadata.UnknownUnits)
            valueText.text += " " + metadata.Units;

        // Sizes the value column to the formatted text so the layout fits it.
        valueHolder.preferredWidth = valueText.GetPreferredValues().x;
    }

    public string GetDisplayedName() => labelText.text;
    public string GetDisplayedUnit() => metadata.Units;
    public string GetDisplayedValue() => valueText.text;
    public string GetDisplayedTimeOffset() => deltaTimeText.text;
    public DateTime GetUpdatedTime() => CurrentDataTime;

    /// <summary>
    /// Writes "Updated &lt;difference&gt; ago" measured from time, then refreshes the out-of-range
    /// flag against the window's expected update interval. A default timestamp means no valid
    /// sample has arrived yet and shows "-".
    /// </summary>
    public void SetBaseTime(DateTime time)
    {

        // Check to see if there's actually been a value received before monitoring it.
        if (CurrentDataTime == default)
        {
            deltaTimeText.text = "-";
            return;
        }

        deltaTimeText.text = "Updated ";
        deltaTimeText.text += time.GetCondensedTimeDifferenceString(CurrentDataTime);
        deltaTimeText.text += " ago";

        SetOutOfRangeStatus(time, TelemetryDetailsWindow.Instance.GetExpectedUpdateRange());
    }

    /// <summary>
    /// Returns and stores whether the cached sample is stale. With no current data it returns false
    /// but leaves IsOutOfExpectedRange and the indicator as they were.
    /// </summary>
    public bool SetOutOfRangeStatus(DateTime time, TimeSpan span)
    {
        // Mark it as valid and return false (for out of range) when there's no current data to worry about.
        if (!doesCurrentDataExist)
            return false;

        // The sample is out of range when it is at least span old. With a 10 s span, a sample 12 s
        // before time gives true and one 9 s before gives false.
        IsOutOfExpectedRange = (time - CurrentDataTime).TotalSeconds >= span.TotalSeconds;
        outOfRangeIndicator.SetActive(IsOutOfExpectedRange);
        return IsOutOfExpectedRange;
    }

    /// <summary>
    /// Both methods reformat by replaying the cached sample through SetValue, which reads the
    /// window's current settings again.
    /// </summary>
    public void UpdateScientificNotation() => SetValue(currentSample);
    public void UpdateDecimalPlaceDisplay() => SetValue(currentSample);

    private void SetItemButtonNormalColor(Color color)
    {
        // ColorBlock is a struct, so it is copied, changed and assigned back; changing the copy
        // alone would not reach the button.
        ColorBlock cb = itemBtn.colors;
        cb.normalColor = color;
        itemBtn.colors = cb;
    }

    #endregion
}
