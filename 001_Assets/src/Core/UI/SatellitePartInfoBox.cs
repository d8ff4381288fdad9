/*
 * Shows a dialog for one satellite part that lists its telemetry items with current values and
 * alert icons, and draws a line to the part. ListTelemetryItems rebuilds the list from sorted
 * metadata and remembers that metadata. UpdateLiveTelemetry later refreshes rows by index against
 * the stored metadata, so rows and metadata must stay in the same order. The close button raises
 * OnCloseButtonClick and then hides the dialog.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EVRAFEN.Telemetry
{
    public class SatellitePartInfoBox : MonoBehaviour
    {
        [Tooltip("Scroll item to be cloned into the telemetry list.")]
        [SerializeField] private InfoBoxTelemetryItem telemetryItemPrefab;
        [Tooltip("Dialog header showing the part name.")]
        [SerializeField] private TextMeshProUGUI dialogTitle;
        [Tooltip("A vector line pointing to the chosen part.")]
        [SerializeField] private PartLine partLine;
        [Tooltip("The telemetry list transform.")]
        [SerializeField] private RectTransform telemetryList;
        [Tooltip("Message to show when no telemetry is available.")]
        [SerializeField] private GameObject noTelemetryMessage;
        [Tooltip("Info Box X button.")]
        [SerializeField] private Button closeInfoBox;

        private List<TelemetryMetadata> selectedPartMetadata;

        private void Awake()
        {
            closeInfoBox.onClick.AddListener(() => {OnCloseButtonClick?.Invoke(); Close();});
        }

        internal event UnityAction OnCloseButtonClick;

        internal void ListTelemetryItems(Satellite sat, Transform part, Dictionary<string, TelemetryData> partData, List<TelemetryMetadata> partMetadata)
        {
            dialogTitle.text = part.name;

            ClearScrollList();

            gameObject.SetActive(true);

            // Show the message only when the part has no telemetry
            noTelemetryMessage.SetActive(partMetadata == null || partMetadata.Count == 0);

            // Populate the scroll list
            if (partMetadata?.Count > 0)
            {
                // Sorts the caller's list in place by Name, and the rows are created in that
                // order, which is what lets UpdateLiveTelemetry pair row i with metadata i.
                partMetadata.Sort(delegate (TelemetryMetadata item1, TelemetryMetadata item2) { return item1.Name.CompareTo(item2.Name); });
                foreach (TelemetryMetadata item in partMetadata)
                {
                    Instantiate(telemetryItemPrefab, telemetryList).SetItem(item.Name, GetCurrentValue(item.ID, partData), item.Units, HasAlert(partData,item));
                }
                selectedPartMetadata = partMetadata;
            }

            partLine.ConstantDrawing(part.transform);
        }

        /// <summary>
        /// Returns at once when no metadata has been stored; otherwise each row gets its value and
        /// alert recomputed from newData.
        /// </summary>
        internal void UpdateLiveTelemetry(Dictionary<string, TelemetryData> newData)
        {
            if (selectedPartMetadata == null || selectedPartMetadata.Count == 0)
            {
                return;
            }
            for (int i = 0; i < telemetryList.childCount; i++)
            {
                TelemetryMetadata metadata = selectedPartMetadata[i];
                telemetryList.GetChild(i).GetComponent<InfoBoxTelemetryItem>().UpdateItem(GetCurrentValue(metadata.ID, newData), HasAlert(newData, metadata));
            }
        }

        /// <summary>
        /// An item with no entry in the data shows no alert; one with data alerts whenever its
        /// health is anything but Nominal.
        /// </summary>
        private bool HasAlert(Dictionary<string, TelemetryData> telemData, TelemetryMetadata metadata)
        {
            return telemData.ContainsKey(metadata.ID) 
                && TelemetryDataManager.DetermineTelemetryItemHealth(telemData[metadata.ID],metadata) != TelemetryData.NominalStatus.Nominal;
        }

        /// <summary>
        /// Returns a dash as the displayed value when the dictionary has no entry for the ID.
        /// </summary>
        private string GetCurrentValue(string telemIDToGet, Dictionary<string, TelemetryData> partData)
        {
            if (partData.ContainsKey(telemIDToGet))
            {
                return TelemetryDataManager.GetCurrentTelemetryValue(partData[telemIDToGet]);
            }
            return "-";
        }
        internal void Close()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Destroys every row under the list transform; Unity carries out Destroy at the end of the
        /// frame.
        /// </summary>
        private void ClearScrollList()
        {
            for (int i = 0; i < telemetryList.childCount; i++)
            {
                Destroy(telemetryList.GetChild(i).gameObject);
            }
        }
    }

}
