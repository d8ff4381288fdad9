/*
 * Holds the Inspector-assigned references for the downlinks tab: its header, the DownlinkList, a
 * search bar with a search-by dropdown, a status-filter dropdown, and loading, error and "no
 * downlinks" indicators, each with its message text where it has one. The class declares no
 * behaviour.
 */
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

namespace EVRAFEN.Downlinking
{
    public class DownlinkingTab : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI tabHeader;

        [SerializeField]
        private DownlinkList downlinkList;

        [Header("Search Downlinks")]
        [SerializeField]
        private UISearchbar downlinksSearch;

        [Header("Search By")]
        [SerializeField]
        private TMP_Dropdown searchDownlinksBy;

        [Header("Filter By")]
        [SerializeField]
        private TMP_Dropdown filterDownlinksByStatus;

        [Header("Loading")]
        [SerializeField]
        private GameObject loadingIndicator;

        [SerializeField]
        private TextMeshProUGUI loadingMessage;

        /// <summary>
        /// The error indicator has both a message label and a Tooltip reference.
        /// </summary>
        [Header("Error")]
        [SerializeField]
        private GameObject errorIndicator;

        [SerializeField]
        private TextMeshProUGUI errorMessage;

        [SerializeField]
        private Tooltip errorMessageTooltip;

        [Header("\"No Downlinks\" Placeholder")]
        [SerializeField]
        private GameObject noDownlinks;
    }
}
