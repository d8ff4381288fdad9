using UnityEngine;
using TMPro;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine.UI;

namespace EVRAFEN.Downlinking
{
    public class FilesTab : MonoBehaviour
    {
        /// <summary>
        /// Tab header displaying satellite and files data
        /// </summary>
        [Header("Tab Header")]
        [SerializeField]
        private TextMeshProUGUI tabHeader;

        /// <summary>
        /// File preview window, can pop-up when clicking on a document.
        /// </summary>
        [Header("File Preview")]
        [Tooltip("Canvas object to hold preview dialogs.")]
        [SerializeField]
        private GameObject filePreviewCanvasPrefab = null;
        [SerializeField]
        private FilePreviewDialog filePreviewDialog = null;
        
        /// <summary>
        /// Generates the list of files
        /// </summary>
        [Header("Files List")]
        [SerializeField]
        private FilesList filesList = null;

        /// <summary>
        /// Allows for searching files by chosen property
        /// </summary>
        [Header("Search Files By")]
        [SerializeField]
        private TMP_Dropdown searchFilesBy = null;
        /// <summary>
        /// Search bar for files
        /// </summary>
        [Header("Search Files")]
        [SerializeField]
        private UISearchbar filesSearch = null;

        /// <summary>
        /// By name sorting icons
        /// </summary>
        [Header("Sort List")]
        [SerializeField]
        private Button sortByName = null;
        [SerializeField]
        private Image sortNameAsc = null;
        [SerializeField]
        private Image sortNameDsc = null;

        /// <summary>
        /// By ID sorting icons
        /// </summary>
        [Space]
        [SerializeField]
        private Button sortByID = null;
        [SerializeField]
        private Image sortIDAsc = null;
        [SerializeField]
        private Image sortIDDsc = null;
        /// <summary>
        /// By Type sorting icons
        /// </summary>
        [Space]
        [SerializeField]
        private Button sortByType = null;
        [SerializeField]
        private Image sortTypeAsc = null;
        [SerializeField]
        private Image sortTypeDsc = null;

        /// <summary>
        /// Allows for file type filtering
        /// </summary>
        [Header("Filter by Type")]
        [SerializeField]
        private TMP_Dropdown filterFileTypes = null;

        /// <summary>
        /// Loading indicator
        /// </summary>
        [Header("Loading")]
        [SerializeField]
        private GameObject loadingIndicator = null;
        [SerializeField]
        private TextMeshProUGUI loadingMessage = null;

        /// <summary>
        /// Loading success indicator
        /// </summary>
        [Header("Success")]
        [SerializeField]
        private GameObject successIndicator = null;
        [SerializeField]
        private TextMeshProUGUI successMessage = null;
        [Tooltip("Radial timer for success message auto-hide.")]
        [SerializeField]
        private Image successMessageRadial = null;
        [Tooltip("Tween engine for auto-hiding the success message.")]
        [SerializeField]
        private SimpleTween autoHideSuccessMessage = null;

        /// <summary>
        /// Loading error indicator
        /// </summary>
        [Header("Error")]
        [SerializeField]
        private GameObject errorIndicator = null;
        [SerializeField]
        private TextMeshProUGUI errorMessage = null;
        [SerializeField]
        private Tooltip errorMessageTooltip = null;
        [Tooltip("Radial timer for error message auto-hide.")]
        [SerializeField]
        private Image errorMessageRadial = null;
        [Tooltip("Tween engine for auto-hiding the error message.")]
        [SerializeField]
        private SimpleTween autoHideErrorMessage = null;

        /// <summary>
        /// No Files text placeholder
        /// </summary>
        [Header("\"No Files\" Placeholder")]
        [SerializeField]
        private GameObject noFiles = null;
    }
}
