// The Unity player's part (a stand-in): scene 2's downlinking window, which the HUD's button opens and closes, and the internet check (F8).
using EVRAFEN.Downlinking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>The downlinking window: its own object is its main window (the HUD shows and hides it), the close button, the pill tabs
        /// and the two tabs, the files tab with its preview dialog prefab, each tab's list with its row prefab. The tabs hold only fields: nothing fills their lists.</summary>
        static void Downlinking()
        {
            var window = Window<DownlinkingWindow>("DownlinkingWindow");
            SceneBuilder.Set(window, "mainWindow", window.gameObject);
            SceneBuilder.Button(window.gameObject, "closeWindow", "Close").onClick.AddPersistentListener(() => HudManager.Instance.ShowDownlinkingWindow(false));
            Toggle(window.gameObject, "downlinks", "Downlinks").isOn = true;
            Toggle(window.gameObject, "files", "Files");

            var downlinks = SceneBuilder.Child<DownlinkingTab>(window.gameObject, "downlinkingTab");
            SceneBuilder.Child<TextMeshProUGUI>(downlinks.gameObject, "tabHeader").text = "Downlinks";
            SceneBuilder.Child<TextMeshProUGUI>(SceneBuilder.Child(downlinks.gameObject, "noDownlinks"), "Text").text = "No downlinks";
            SceneBuilder.Child(downlinks.gameObject, "loadingIndicator").SetActive(false);
            SceneBuilder.Child(downlinks.gameObject, "errorIndicator").SetActive(false);
            GameObject downlinkList = SearchList<DownlinkList>(downlinks.gameObject, "downlinkList", "DownlinkListItem");
            downlinkList.GetComponent<DownlinkList>().prefabSource.prefabName.AddComponent<DownlinkListItem>();

            var files = SceneBuilder.Child<FilesTab>(window.gameObject, "filesTab");
            SceneBuilder.Child<TextMeshProUGUI>(files.gameObject, "tabHeader").text = "Files";
            SceneBuilder.Child<TextMeshProUGUI>(SceneBuilder.Child(files.gameObject, "noFiles"), "Text").text = "No files";
            foreach (string indicator in new[] { "loadingIndicator", "successIndicator", "errorIndicator" })
            {
                SceneBuilder.Child(files.gameObject, indicator).SetActive(false);
            }
            SceneBuilder.Set(files, "filePreviewDialog", FilePreviewPrefab());
            GameObject filesList = SearchList<FilesList>(files.gameObject, "filesList", "FilesListItem");
            filesList.GetComponent<FilesList>().prefabSource.prefabName.AddComponent<FilesListItem>();
            files.gameObject.SetActive(false);

            // The HUD's button shows from the start; a new selection hides it (HudManager.NewSelection) and nothing shows it again
            canvas.transform.Find("Hud/TopNav/openDownlinking").gameObject.SetActive(true);
        }

        /// <summary>The file preview dialog: the file's name, close and download buttons, the loading pane shown, the image, text and error panes hidden.</summary>
        static FilePreviewDialog FilePreviewPrefab()
        {
            GameObject dialog = SceneBuilder.Prefab("FilePreviewDialog", typeof(RectTransform), typeof(Image), typeof(FilePreviewDialog));
            SceneBuilder.Child<TextMeshProUGUI>(dialog, "fileName");
            SceneBuilder.Button(dialog, "closeDialog", "Close");
            SceneBuilder.Button(dialog, "downloadFile", "Download").interactable = false;
            SceneBuilder.Label(SceneBuilder.Child(dialog, "loadingPane"), "Text", "Loading...");
            SceneBuilder.Child<RawImage>(SceneBuilder.Child(dialog, "imageFilePreviewContainer"), "imagePreview").transform.parent.gameObject.SetActive(false);
            SceneBuilder.Child<TextMeshProUGUI>(SceneBuilder.Child(dialog, "textFilePreviewContainer"), "textPreview").transform.parent.gameObject.SetActive(false);
            GameObject error = SceneBuilder.Child(dialog, "errorPane");
            SceneBuilder.Child<TextMeshProUGUI>(error, "errorMessage");
            SceneBuilder.Button(error, "retry", "Retry");
            error.SetActive(false);
            return dialog.GetComponent<FilePreviewDialog>();
        }

        /// <summary>InternetDetector among the managers: F8 prints whether the program reaches the internet.</summary>
        static void InternetCheck()
        {
            SceneBuilder.Child<InternetDetector>(managers, "InternetDetector");
        }
    }
}
