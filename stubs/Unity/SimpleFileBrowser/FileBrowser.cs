// Stand-in for the project's copy of SimpleFileBrowser: a shown dialog stays open until the player answers it with a path or cancels it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public delegate void OnSuccess(string[] paths);

        public delegate void OnCancel();

        public enum PickMode
        {
            Files,
            Folders,
            FilesAndFolders
        }

        /// <summary>A named set of file extensions (".csv").</summary>
        public class Filter
        {
            public readonly string name;
            public readonly string[] extensions;

            public Filter(string name, string extension) : this(name, new[] { extension })
            {
            }

            public Filter(string name, params string[] extensions)
            {
                this.name = name;
                this.extensions = extensions.Select(e => e.ToLowerInvariant()).ToArray();
            }
        }

        static OnSuccess onSuccess;
        static OnCancel onCancel;
        static readonly List<Filter> filters = new List<Filter>();
        static readonly Dictionary<string, string> quickLinks = new Dictionary<string, string>();

        /// <summary>Raised with the path of each file deleted from within the browser.</summary>
        public static readonly UnityEvent<string> FilesDeleted = new UnityEvent<string>();

        /// <summary>Whether a dialog waits for an answer.</summary>
        public static bool IsOpen { get; private set; }

        /// <summary>The open dialog: save or load, title, button text, warning message (null without one), start folder and file name.</summary>
        public static bool IsSaveDialog { get; private set; }

        public static string Title { get; private set; }

        public static string ButtonText { get; private set; }

        public static string WarningMessage { get; private set; }

        public static string InitialPath { get; private set; }

        public static string InitialFilename { get; private set; }

        public static PickMode Mode { get; private set; }

        public static IReadOnlyList<Filter> Filters => filters;

        public static IReadOnlyDictionary<string, string> QuickLinks => quickLinks;

        public static void SetFilters(bool showAllFilesFilter, params Filter[] newFilters)
        {
            filters.Clear();
            filters.AddRange(newFilters);
        }

        public static bool AddQuickLink(string name, string path)
        {
            if (quickLinks.ContainsKey(name))
            {
                return false;
            }
            quickLinks[name] = path;
            return true;
        }

        public static bool ShowSaveDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false,
            string initialPath = null, string initialFilename = null, string title = "Save", string saveButtonText = "Save")
        {
            return Show(true, onSuccess, onCancel, pickMode, null, initialPath, initialFilename, title, saveButtonText);
        }

        /// <summary>Shows a load dialog; with <paramref name="showWarning"/> the dialog shows <paramref name="warningMessage"/>.</summary>
        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false,
            bool showWarning = false, string initialPath = null, string initialFilename = null, string title = "Load",
            string loadButtonText = "Select", string warningMessage = null)
        {
            return Show(false, onSuccess, onCancel, pickMode, showWarning ? warningMessage : null, initialPath, initialFilename, title,
                loadButtonText);
        }

        /// <summary>Closes the dialog, calling its cancel callback when asked.</summary>
        public static void HideDialog(bool invokeCancelCallback = false)
        {
            if (!IsOpen)
            {
                return;
            }
            OnCancel cancel = onCancel;
            Close();
            if (invokeCancelCallback)
            {
                cancel?.Invoke();
            }
        }

        /// <summary>
        /// Answers the open dialog with <paramref name="path"/> (relative to its start folder), as the user picking it: a load dialog takes
        /// an existing file (or folder, by its pick mode); a save dialog takes a path in an existing folder, a folder getting the initial
        /// file name and a file name without an extension the first filter's. Calls the success callback and returns null, or returns
        /// why the answer was refused.
        /// </summary>
        public static string Answer(string path)
        {
            if (!IsOpen)
            {
                return "No file dialog is open.";
            }
            if (string.IsNullOrWhiteSpace(path))
            {
                return "No path given.";
            }
            string start = Directory.Exists(InitialPath ?? "") ? InitialPath : Directory.GetCurrentDirectory();
            string full = Path.GetFullPath(Path.Combine(start, path));
            bool isFolder = Directory.Exists(full);
            if (IsSaveDialog)
            {
                if (isFolder && Mode == PickMode.Files && !string.IsNullOrEmpty(InitialFilename))
                {
                    full = Path.Combine(full, InitialFilename);
                }
                if (Mode == PickMode.Files && Path.GetExtension(full) == "" && filters.Count > 0 && filters[0].extensions.Length > 0)
                {
                    full += filters[0].extensions[0];
                }
                if (!Directory.Exists(Path.GetDirectoryName(full)))
                {
                    return $"Folder not found: {Path.GetDirectoryName(full)}";
                }
            }
            else if (!(File.Exists(full) && Mode != PickMode.Folders || isFolder && Mode != PickMode.Files))
            {
                return $"{(Mode == PickMode.Folders ? "Folder" : "File")} not found: {full}";
            }
            OnSuccess success = onSuccess;
            Close();
            success?.Invoke(new[] { full });
            return null;
        }

        /// <summary>Cancels the open dialog, as its Cancel button.</summary>
        public static void Cancel()
        {
            HideDialog(true);
        }

        static bool Show(bool save, OnSuccess success, OnCancel cancel, PickMode pickMode, string warning, string initialPath,
            string initialFilename, string title, string buttonText)
        {
            if (IsOpen)
            {
                return false;
            }
            IsOpen = true;
            onSuccess = success;
            onCancel = cancel;
            IsSaveDialog = save;
            Mode = pickMode;
            WarningMessage = warning;
            // The scripts write Windows separators; elsewhere they are read as the system's.
            InitialPath = Path.DirectorySeparatorChar == '/' ? initialPath?.Replace('\\', '/') : initialPath;
            InitialFilename = initialFilename;
            Title = title;
            ButtonText = buttonText;
            return true;
        }

        static void Close()
        {
            IsOpen = false;
            onSuccess = null;
            onCancel = null;
        }
    }
}
