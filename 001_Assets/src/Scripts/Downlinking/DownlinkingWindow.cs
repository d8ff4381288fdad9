/*
 * References the downlinking window's root, its close button, two pill-tab toggles and the two tab
 * panels they correspond to.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EVRAFEN.Downlinking
{
    public class DownlinkingWindow : MonoBehaviour
    {
        [Header("Main Window")]
        [SerializeField]
        private GameObject mainWindow;

        [SerializeField]
        private Button closeWindow;

        [Header("Pill Tabs")]
        [SerializeField]
        private Toggle downlinks;

        [SerializeField]
        private Toggle files;

        [Header("Tab Windows")]
        [SerializeField]
        private DownlinkingTab downlinkingTab;

        [SerializeField]
        private FilesTab filesTab;

        /// <summary>
        /// activeSelf reads only mainWindow's own flag, so it stays true even if a parent object is
        /// inactive.
        /// </summary>
        public bool IsCurrentlyVisible => mainWindow.activeSelf;
    }
}
