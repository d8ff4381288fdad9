/*
 * Shows a preview window for one satellite file as an image or as text, with loading, error/retry
 * and download controls. Each instance registers its RectTransform in a static list during Awake,
 * cascading down and right from the most recently opened dialog, and removes itself when its close
 * button destroys it. Callers finish loading by calling a Setup method or the public
 * OnPreviewError. Each Setup method clears the other preview kind and rewires the download button,
 * while retry re-runs the operation passed with the last error.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using UnityWebRequest =  UnityEngine.Networking.UnityWebRequest;
using UnityWebRequestTexture =  UnityEngine.Networking.UnityWebRequestTexture;
using UnityWebRequestResult =  UnityEngine.Networking.UnityWebRequest.Result;

namespace EVRAFEN.Downlinking
{
    public class FilePreviewDialog : MonoBehaviour
    {
        #region Cascading Windows

        /// <summary>
        /// Shared by all dialogs in the order they were opened; the last entry is the anchor for
        /// the next dialog.
        /// </summary>
        private static readonly List<RectTransform> activeDialogs = new List<RectTransform>();

        // The aspect ratio of a preview pane.
        private const float RatioWidth = 380f;
        /// <summary>
        /// Together these give a 2:1 pane, and they are also the literal pixel size limits used for
        /// sizeDelta below.
        /// </summary>
        private const float RatioHeight = 190f;

        // The pixel offset of cascading preview windows. This applies to both
        // the x and y axes, so the actual offset is ( CascadeOffset, -CascadeOffset ).
        private const int CascadeOffset = 25;

        #endregion

        #region File Previews

        [Header("Image File Preview")]
        [SerializeField]
        private GameObject imageFilePreviewContainer;

        [SerializeField]
        private RawImage imagePreview;

        [Header("Text File Preview")]
        [SerializeField]
        private GameObject textFilePreviewContainer;

        [SerializeField]
        private TextMeshProUGUI textPreview;

        #endregion

        #region Error/Retry

        [Header("Loading Pane")]
        [SerializeField]
        private GameObject loadingPane;

        [Header("Error Pane")]
        [SerializeField]
        private GameObject errorPane;

        [SerializeField]
        private TextMeshProUGUI errorMessage;

        [SerializeField]
        private Button retry;

        private UnityEngine.Events.UnityAction restartOperation;

        #endregion

        #region Persistent Window Items

        [Header("Persistent Window Items")]
        [SerializeField]
        private TextMeshProUGUI fileName;

        [SerializeField]
        private Button closeDialog;

        [SerializeField]
        private Button downloadFile;

        #endregion

        private void Awake()
        {
            // The first dialog keeps its own placed position; later ones are offset from the
            // newest open dialog.
            if (activeDialogs.Count > 0)
            {
                PositionDialog();
            }

            // The dialog is added after positioning so that PositionDialog reads the previous
            // dialog and not this one.
            activeDialogs.Add(transform as RectTransform);

            closeDialog.onClick.AddListener(() => 
            {
                activeDialogs.Remove(transform as RectTransform);
                Destroy(gameObject);
            });
        }

        private void PositionDialog()
        {
            // The two-argument Vector3 sets z to 0. With an offset of 25, a previous dialog at
            // (100, 300) puts this one at (125, 275).
            RectTransform previous = activeDialogs[activeDialogs.Count - 1];
            (transform as RectTransform).position = new Vector3(
                previous.position.x + CascadeOffset, 
                previous.position.y - CascadeOffset);
        }

        public void SetupImagePreview(SatFileMetadata fileMetadata, Texture2D image, string imageExtension, 
            UnityEngine.Events.UnityAction downloadFunction)
        {
            // This clears the text pane and the download listeners before either early return.
            ResetTextPreview();

            if (image == null)
            {
                // The private overload leaves retry disabled, so a missing texture cannot be
                // retried from here.
                OnPreviewError("No image preview available.");
                return;
            }

            // GetFileName keeps the extension, unlike FileInfo.Name.
            fileName.text = Path.GetFileName(fileMetadata.name);

            // The dimensions of the texture. We'll use this to calculate the aspect ratio of the image so we can 
            // calculate the proper size to display within the preview panel without exceeding it's dimensions
            // and also without warping/stretching the original image.
            float ratio = (float)image.height / image.width;

            // ratio is height/width. For a 1000x250 image, ratio 0.25 gives 190/0.25 = 760 > 380,
            // so the size is (380, 95). For a 200x400 image, ratio 2 gives 95 ≤ 380, so the size
            // is (95, 190).
            if (RatioHeight / ratio > RatioWidth)
            {
                // The image IS WIDER - which means it won't fit into the pane the way it 
                // is scaled in (width, height).
                imagePreview.rectTransform.sizeDelta = new Vector2(RatioWidth, RatioWidth * ratio);
            }
            else
            {
                // The image IS TALLER than the pane or has the same aspect ratio.
                imagePreview.rectTransform.sizeDelta = new Vector2(RatioHeight / ratio, RatioHeight);
            }

            // The texture and the download button are set before the extension check, so an
            // unsupported type still shows the error pane with download enabled.
            imagePreview.texture = image;
            downloadFile.interactable = true;
            downloadFile.onClick.AddListener(downloadFunction);

            // The comparison is case-sensitive, so ".JPG" or ".jpeg" takes the error branch.
            if (imageExtension == ".jpg" || imageExtension == ".png") 
            { 
                // A white tint shows the texture's own colours unchanged.
                imagePreview.color = Color.white;
            }
            else 
            {
                OnPreviewError("Previewing image type " + imageExtension + " is not supported.");
                return;
            }

            // The preview container is shown only on this success path.
            loadingPane.SetActive(false);
            imageFilePreviewContainer.SetActive(true);
        }

        public void SetupTextPreview(SatFileMetadata fileMetadata, string fileContents, 
            UnityEngine.Events.UnityAction downloadFunction)
        {
            // This clears the image pane and the earlier download listeners, so repeated setups do
            // not stack download actions.
            ResetImagePreview();

            fileName.text = Path.GetFileName(fileMetadata.name);
            textPreview.text = fileContents;

            downloadFile.interactable = true;
            downloadFile.onClick.AddListener(downloadFunction);

            loadingPane.SetActive(false);
            textFilePreviewContainer.SetActive(true);
        }
        
        /// <summary>
        /// Used for local failures. Retry is disabled and the download button is left as it was.
        /// </summary>
        private void OnPreviewError(string errorMsg) 
        {
            loadingPane.SetActive(false);
            retry.interactable = false;
            errorMessage.text = errorMsg;
            errorPane.SetActive(true);
        }

        public void OnPreviewError(string fileName, string errorMsg, UnityEngine.Events.UnityAction operation)
        {
            // The parameter shadows the field, hence the explicit this.
            this.fileName.text = fileName;
            loadingPane.SetActive(false);

            // Dropping earlier listeners ensures one click runs a single retry, even after several
            // errors.
            retry.onClick.RemoveAllListeners();

            errorMessage.text = errorMsg;
            downloadFile.interactable = false;

            // The lambda reads this field when clicked, so the most recently passed operation is
            // the one run.
            restartOperation = operation;
            retry.interactable = true;
            retry.onClick.AddListener(() => 
            {
                // This swaps to the loading pane before re-running; the panes change again only
                // when a Setup method or OnPreviewError is next called.
                errorPane.SetActive(false);
                loadingPane.SetActive(true);
                restartOperation();
            });

            errorPane.SetActive(true);
        }

        private void ResetImagePreview() 
        {
            imagePreview.texture = null;
            imageFilePreviewContainer.SetActive(false);
            // Both reset methods also clear the download listeners, because each Setup adds a
            // fresh one.
            downloadFile.onClick.RemoveAllListeners();
        }

        private void ResetTextPreview() 
        {
            textPreview.text = string.Empty;
            textFilePreviewContainer.SetActive(false);
            downloadFile.onClick.RemoveAllListeners();
        }
    }
}
