/*
 * Specialises the searchable list box for FileInfo entries. It exposes preview and download events
 * that carry a file and its FileType, plus icon sprites for text, image and other files.
 */
using System;
using EVRAFEN.UIComponents;
using UnityEngine;

namespace EVRAFEN.Downlinking
{
    public class FilesList : UISearchableListBox<FileInfo>
    {
        #region Events

        public event Action<FileInfo, FileType> OnPreviewFile;
        public event Action<FileInfo, FileType> OnDownloadFile;

        #endregion

        #region File Type Icons

        [Header("File Icon Sprites")]
        [SerializeField]
        private Sprite textFile;

        [SerializeField]
        private Sprite imageFile;

        [SerializeField]
        private Sprite otherFile;

        #endregion
    }
}
