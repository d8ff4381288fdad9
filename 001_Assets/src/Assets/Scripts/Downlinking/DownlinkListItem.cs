/*
 * Holds the Inspector-assigned UI references for one row of the downlink list: ID, status,
 * progress, reveal-contents, file ID, timestamp and cancel controls, plus the sprites a status can
 * show. The class declares no behaviour. Every field is private and serialized, so it can only be
 * filled through the Unity Inspector and no other class can read it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace EVRAFEN.Downlinking
{
    public class DownlinkListItem : MonoBehaviour
    {
        /// <summary>
        /// loadingIcon is a whole GameObject so it can be shown or hidden as a unit, while
        /// statusIcon is an Image whose sprite can be set to one of the status sprites below.
        /// </summary>
        [Header("UI Elements")]
        [Tooltip("Animated loading icon")]
        [SerializeField]
        private GameObject loadingIcon;

        [Tooltip("Static status icon")]
        [SerializeField]
        private Image statusIcon;

        [SerializeField]
        private TextMeshProUGUI downlinkID;

        [SerializeField]
        private TextMeshProUGUI statusReadout;

        [SerializeField]
        private Image progressBar;

        [SerializeField]
        private TextMeshProUGUI progressReadout;

        [Space, Tooltip("Lets the user reveal the contents of this downlink.")]
        [SerializeField]
        private Button revealContents;

        /// <summary>
        /// The reveal Popup is paired with the revealContents button and the fileName label that
        /// follows it.
        /// </summary>
        [SerializeField]
        private Popup revealPopup;

        [Tooltip("Text object showing the name of the file containing the contents of this downlink.")]
        [SerializeField]
        private TextMeshProUGUI fileName;

        [Space, Tooltip("Text object telling the user the \"file_id\" of the downlink.")]
        [SerializeField]
        private TextMeshProUGUI downlinkFileID;

        [Space, Tooltip("Text object giving the relative time difference between now and when this downlink was " +
            "initiated or has concluded.")]
        [SerializeField]
        private TextMeshProUGUI downlinkTimestamp;

        /// <summary>
        /// The timestamp Popup sits beside downlinkTimestamp, which holds a relative time rather
        /// than an absolute one.
        /// </summary>
        [Tooltip("The info bubble tooltip component.")]
        [SerializeField]
        private Popup timestampPopup;

        [Space, Tooltip("Lets the user cancel this downlink.")]
        [SerializeField]
        private Button cancelDownlink;

        /// <summary>
        /// The four sprites cover an unknown, expired, success and error status; none of them is
        /// assigned to statusIcon within this class.
        /// </summary>
        [Header("Status Sprites")]
        [SerializeField]
        private Sprite unknownStatusIcon;

        [SerializeField]
        private Sprite expiredIcon;

        [SerializeField]
        private Sprite successIcon;

        [SerializeField]
        private Sprite errorIcon;
    }
}
