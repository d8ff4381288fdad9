/*
 * Public UI references for one file row: its icon, its name, ID and type labels, and its preview
 * and download buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EVRAFEN.Downlinking
{
    public class FilesListItem : MonoBehaviour
    {
        [Header("Interface")]
        public Image      FileIcon;
        public TextMeshProUGUI   FileName;
        public TextMeshProUGUI   FileID;
        public TextMeshProUGUI   FileType;
        public Button     PreviewFile;
        public Button     DownloadFile;
    }
}
