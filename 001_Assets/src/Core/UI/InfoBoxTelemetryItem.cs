/*
 * Fills one telemetry row in an info box with name, value, units and an alert icon, and can later
 * refresh just the value and alert.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EVRAFEN.Telemetry
{
    [RequireComponent(typeof(Button), typeof(Tooltip))]
    public class InfoBoxTelemetryItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI metric;
        [SerializeField] private TextMeshProUGUI currentValue;
        [SerializeField] private TextMeshProUGUI unit;
        [SerializeField] private GameObject alertIcon;
        const int maxNameLength = 24;
        const int maxValueLength = 8;


        /// <summary>
        /// The name also becomes the tooltip text. The click action is added to the button's
        /// listeners rather than replacing them, so calling this again with an action leaves the
        /// earlier one attached.
        /// </summary>
        internal void SetItem(string name, string value, string units, bool hasAlert, UnityAction buttonFunction = null)
        {
            
            metric.text = name;
            currentValue.text = value;
            unit.text = units;
            alertIcon.SetActive(hasAlert);
            GetComponent<Tooltip>().toolTipText = name;
            if (buttonFunction != null)
                GetComponent<Button>().onClick.AddListener(buttonFunction);
        }

        internal void UpdateItem(string value, bool hasAlert)
        {
            currentValue.text = value;
            alertIcon.SetActive(hasAlert);
        }
    }
}
