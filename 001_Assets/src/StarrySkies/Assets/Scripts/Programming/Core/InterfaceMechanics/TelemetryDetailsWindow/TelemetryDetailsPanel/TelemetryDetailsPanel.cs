/*
 * Groups telemetry rows inside a layout widget, with one row per metadata ID; a row is created on
 * the first sample for its ID and rows are kept sorted by ID. Besides passing samples and clock
 * updates to its rows, the panel keeps two summaries, each shown by its own indicator. Status is
 * the worst row status, and IsOutOfExpectedRange is set when any row is stale. Initialize must run
 * before rows are added because sizing uses the Widget it fetches. Rows call RemoveItem when
 * closed, and the panel then resizes, recomputes its summaries, closes itself when empty and
 * reports the removal to TelemetryDetailsWindow.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using EVRAFEN.Telemetry;

[RequireComponent(typeof(Widget))]
public class TelemetryDetailsPanel : MonoBehaviour
{
    [SerializeField] private GameObject telemetryDetailsItemPrefab;
    [SerializeField] private TextMeshProUGUI label;
    [SerializeField] private Transform detailItemHolder;
    [SerializeField] private VerticalLayoutGroup detailItemHolderVerticalLayout;
    [SerializeField] private Button closePanelBtn;
    [SerializeField] private Image offNominalPanel;
    [SerializeField] private GameObject outOfRangeIndicator;

    public int Index { get; set; }
    public event UnityAction<TelemetryDetailsPanel> OnDragEnter;
    public event UnityAction<int> OnDragStart;
    public event UnityAction<int> OnDragEnd;

    private readonly List<TelemetryDetailsItem> telemetryDetailItems = new List<TelemetryDetailsItem>();

    private Widget widget;
    /// <summary>
    /// Preferred height of one row, read from the most recently created row. It is zero until the
    /// first row exists, so the first sizing covers padding only.
    /// </summary>
    private float itemHeight = 0.0f;
    private const float extraVerticalPadding = 50;

    public string Name;

    private MouseRaycastInteraction customMouseInteraction;
    public bool gettingDragged = false;


    /// <summary>
    /// Worst status among the rows. SetNominalStatus raises it and CheckNominalStatus recomputes it
    /// in full.
    /// </summary>
    public TelemetryData.NominalStatus Status;
    public bool IsOutOfExpectedRange;

    /// <summary>
    /// Unity sends OnMouseEnter when the pointer enters this object's collider, and the panel
    /// passes itself to OnDragEnter subscribers.
    /// </summary>
    private void OnMouseEnter() => OnDragEnter.Invoke(this);


    #region Helper Functions

    /// <summary>
    /// Fetches the Widget and MouseRaycastInteraction components, hides both indicators, sizes the
    /// empty panel and wires the close button.
    /// </summary>
    public void Initialize(string name, int index, Color color = default)
    {
        widget = GetComponent<Widget>();
        customMouseInteraction = GetComponent<MouseRaycastInteraction>();

        //Make sure the Nominal Status panel is hidden from the beginning
        offNominalPanel.gameObject.SetActive(false);

        //Hide the range outdated indicator
        outOfRangeIndicator.SetActive(false);

        SetHeight();

        //Connect Close Panel Button
        closePanelBtn.onClick.AddListener(() => { RemovePanel();});

        Name = name;
        label.text = name;
        Index = index;
    }

    public string GetDisplayedName() => label.text;
    #endregion

    /// <summary> Sets the item and creates it in the panel if it doesn't already exist; if the itemToSet already exists, then set its value.</summary>
    public void SetItemValue(TelemetryMetadata itemToSet, TelemetryData.TelemetrySample latestSample)
    {
        // Rows are matched by metadata ID, so a second metadata object with the same ID updates
        // the existing row.
        TelemetryDetailsItem telemetryDetailItem = telemetryDetailItems.Find(foundItem => foundItem.Metadata.ID == itemToSet.ID);

        if (telemetryDetailItem == null)
        {
            telemetryDetailItem = Instantiate(telemetryDetailsItemPrefab, detailItemHolder).GetComponent<TelemetryDetailsItem>();

            // Row height comes from the new row's LayoutElement and must be known before SetHeight
            // below.
            itemHeight = telemetryDetailItem.GetComponent<LayoutElement>().preferredHeight;

            if (telemetryDetailItem.Initialize(itemToSet, this))
            {
                telemetryDetailItems.Add(telemetryDetailItem);

                SortItems();
                SetHeight();
            }
        }

        if (latestSample.HasValidData)
        {
            telemetryDetailItem.SetValue(latestSample);
        }
        else
        {
            telemetryDetailItem.SetValue(latestSample);
        }

        // The summaries are updated after the value so they see the row's new Status and its
        // current range flag.
        SetNominalStatus(telemetryDetailItem);
        SetOutOfExpectedRangeStatus(telemetryDetailItem);
    }

    /// <summary>
    /// Raises the panel status cheaply when the row is worse: Nominal becomes Warning, and anything
    /// below Alert becomes Alert. Any other mismatch, such as a Warning panel whose row has gone
    /// back to Nominal, needs a full rescan because another row may still hold the worse status. A
    /// matching status leaves everything as it is.
    /// </summary>
    private void SetNominalStatus(TelemetryDetailsItem detailItem)
    {
        if (Status == TelemetryData.NominalStatus.Nominal && detailItem.Status == TelemetryData.NominalStatus.Warning)
        {
            Status = TelemetryData.NominalStatus.Warning;
            offNominalPanel.color = TelemetryDetailsWindow.DataWarningColor;
            offNominalPanel.gameObject.SetActive(true);
        }
        else if (Status != TelemetryData.NominalStatus.Alert && detailItem.Status == TelemetryData.NominalStatus.Alert)
        {
            Status = TelemetryData.NominalStatus.Alert;
            offNominalPanel.color = TelemetryDetailsWindow.DataAlertColor;
            offNominalPanel.gameObject.SetActive(true);
        }
        else if (detailItem.Status != Status)
        {
            CheckNominalStatus();
        }
    }
    /// <summary>
    /// Only raises the flag. Clearing waits for CheckOutOfRangeStatus, which runs from SetBaseTime,
    /// SetChildrenOutOfRangeStatus and the removal of a stale row.
    /// </summary>
    private void SetOutOfExpectedRangeStatus(TelemetryDetailsItem detailItem)
    {
        if (!IsOutOfExpectedRange && detailItem.IsOutOfExpectedRange)
        {
            IsOutOfExpectedRange = true;
            outOfRangeIndicator.SetActive(true);
        }
    }

    private void CheckNominalStatus()
    {
        Status = TelemetryData.NominalStatus.Nominal;

        // A Warning does not stop the loop because a later row may be Alert, and Alert is the
        // highest level so the scan stops there. With no rows the result is Nominal and the
        // indicator is hidden.
        for (int i = 0; i < telemetryDetailItems.Count; i++)
        {
            if (telemetryDetailItems[i].Status == TelemetryData.NominalStatus.Warning)
            {
                Status = TelemetryData.NominalStatus.Warning;
            }
            if (telemetryDetailItems[i].Status == TelemetryData.NominalStatus.Alert)
            {
                Status = TelemetryData.NominalStatus.Alert;
                break;
            }
        }

        if (Status == TelemetryData.NominalStatus.Alert)
        {
            offNominalPanel.color = TelemetryDetailsWindow.DataAlertColor;
            offNominalPanel.gameObject.SetActive(true);

            return;
        }
        if (Status == TelemetryData.NominalStatus.Warning)
        {
            offNominalPanel.color = TelemetryDetailsWindow.DataWarningColor;
            offNominalPanel.gameObject.SetActive(true);

            return;
        }

        offNominalPanel.gameObject.SetActive(false);
    }

    private void CheckOutOfRangeStatus()
    {
        // Recomputed from scratch so the flag clears once no row is stale.
        IsOutOfExpectedRange = false;

        for (int i = 0; i < telemetryDetailItems.Count; i++)
        {
            if (telemetryDetailItems[i].IsOutOfExpectedRange)
            {
                IsOutOfExpectedRange = true;
                break;
            }
        }

        outOfRangeIndicator.SetActive(IsOutOfExpectedRange);
    }

    /// <summary>
    /// Closes through the WidgetLayout singleton with this panel's Widget, which Initialize must
    /// have set.
    /// </summary>
    private void RemovePanel()
    {
        //Close window
        WidgetLayout.Instance.RemoveWidget(widget, true);
    }

    /// <summary>
    /// Called by a row before it destroys itself. The summaries are rescanned only if the removed
    /// row added to them, and since the row is already out of the list, the rescan ignores it.
    /// </summary>
    public void RemoveItem(TelemetryDetailsItem detailItem)
    {
        telemetryDetailItems.Remove(detailItem);

        SetHeight();

        // Close if there are no items
        if (telemetryDetailItems.Count == 0)
        {
            // An empty panel closes itself, yet the steps below still run and end by notifying the
            // window.
            RemovePanel();
        }

        if (detailItem.Status != TelemetryData.NominalStatus.Nominal)
        {
            // Check severity of the panel
            CheckNominalStatus();
        }

        if (detailItem.IsOutOfExpectedRange)
        {
            //Check Range status of the panel
            CheckOutOfRangeStatus();
        }

        TelemetryDetailsWindow.Instance.TelemetryItemHasBeenRemoved(detailItem);
    }

    private void SortItems()
    {
        // Ordering before Index checks

        telemetryDetailItems.Sort((TelemetryDetailsItem detailItem1, TelemetryDetailsItem detailItem2) =>
        {
            // Sorts rows in ascending ID order as defined by the ID type's CompareTo.
            return detailItem1.Metadata.ID.CompareTo(detailItem2.Metadata.ID);
        });

        for (int i = 0; i < telemetryDetailItems.Count; i++)
        {
            // Sibling indices follow the sorted list so the vertical layout shows rows in the same
            // order.
            telemetryDetailItems[i].transform.SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// Latest timestamp among the rows. It is the default DateTime when there are no rows or none
    /// has a sample yet.
    /// </summary>
    public DateTime GetMostCurrentUpdateTime()
    {
        DateTime mostCurrentTime = default(DateTime);

        foreach (TelemetryDetailsItem telemetryDetailsItem in telemetryDetailItems)
        {
            DateTime currentDataTime = telemetryDetailsItem.GetUpdatedTime();
            if (currentDataTime > mostCurrentTime)
                mostCurrentTime = currentDataTime;
        }

        return mostCurrentTime;
    }

    /// <summary>
    /// Each row redraws its elapsed-time text and stale flag against time before the panel flag is
    /// recomputed from them.
    /// </summary>
    public void SetBaseTime(DateTime time)
    {
        foreach (TelemetryDetailsItem detailItem in telemetryDetailItems)
        {
            detailItem.SetBaseTime(time);
        }

        CheckOutOfRangeStatus();
    }

    /// <summary>
    /// Works like SetBaseTime for staleness only, but uses a span from the caller and leaves the
    /// elapsed-time text alone.
    /// </summary>
    public void SetChildrenOutOfRangeStatus(DateTime time, TimeSpan span)
    {
        foreach (TelemetryDetailsItem detailItem in telemetryDetailItems)
        {
            detailItem.SetOutOfRangeStatus(time, span);
        }

        CheckOutOfRangeStatus();
    }

    /// <summary>
    /// Updates all the telemetry details items present in the panel to use scientific notation or not depending on the player's setting.
    /// </summary>
    public void UpdateScientificNotation()
    {
        foreach (TelemetryDetailsItem detailItem in telemetryDetailItems)
        {
            detailItem.UpdateScientificNotation();
        }
    }

    /// <summary>
    /// Set max decimal count to three for display purposes on all the telemetry items in the panel depending on the player's settings.
    /// </summary>
    public void UpdateDecimalPlaceDisplay()
    {
        foreach (TelemetryDetailsItem detailItem in telemetryDetailItems)
        {
            detailItem.UpdateDecimalPlaceDisplay();
        }
    }

    /// <summary>
    /// Height is the row count times the row height, plus the layout's vertical padding, plus 50.
    /// Three 30-unit rows with 20 padding give 90 + 20 + 50 = 160.
    /// </summary>
    private void SetHeight() => widget.SetHeight((telemetryDetailItems.Count * itemHeight) + detailItemHolderVerticalLayout.padding.vertical + extraVerticalPadding);

    /// <summary>
    /// Returns the panel's own list, so any change by the caller alters what the panel tracks.
    /// </summary>
    public List<TelemetryDetailsItem> GetTelemetryDetailsItems() => telemetryDetailItems;
}
