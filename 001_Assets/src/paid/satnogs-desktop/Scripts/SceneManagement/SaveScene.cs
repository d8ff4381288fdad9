/*
 * Saves, loads and clears a scene of satellites and ground stations as JSON files, driven by the
 * save, load and clear buttons, the recent-scene list and the file browser. Initialize wires the
 * buttons and then loads the default autosave a frame later. Each action that needs the user's
 * consent stores its work in dialogueConfirm, and dialogueCancel where it has one, then either
 * hands them to the confirmation dialogue or runs the confirm step at once. sceneFile holds the
 * last loaded or saved scene, is shared by saving, loading and IsSatelliteInCurrentScene, and is
 * fed into the managers one object per frame by LoadObjects.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SimpleFileBrowser;

namespace SceneManagement
{
    [RequireComponent(typeof(SceneManager))]
    class SaveScene : MonoBehaviour
    {
        /// <summary>
        /// Each raised message is added to loadErrors followed by a newline, so the errors pile up
        /// in one string.
        /// </summary>
        event Action<string> OnLoadError;

        [Header("Recent Scene List")]
        [SerializeField] RecentSceneList recentSceneList;

        [Header("UI Elements - Save Scene")]
        [SerializeField] Button saveTo;
        [SerializeField] Button loadFrom;
        [SerializeField] Button clear;

        [Header("Confirmation Dialogue")]
        [SerializeField] SceneManagerConfirmation confirmationDialogue;
        /// <summary>
        /// The dialogue callbacks are shared, and each prompt overwrites whatever the previous one
        /// stored.
        /// </summary>
        SceneManagerConfirmation.OnConfirm dialogueConfirm;
        SceneManagerConfirmation.OnCancel dialogueCancel;

        /// <summary>
        /// Set only when a recent-scene button starts a load, so the load's confirm and cancel
        /// steps can deselect it.
        /// </summary>
        SceneFileButton selectedFile;

        SavedScene sceneFile;
        string savedScenes;

        const string LastSaveDirectory = "LastSaveDirectory";
        const string LastLoadDirectory = "LastLoadDirectory";

        FileBrowser.OnSuccess onSave;
        FileBrowser.OnCancel onCanceled;
        FileBrowser.OnSuccess onLoad;

        SceneManager sceneManager;

        string loadErrors = string.Empty;

        internal void Initialize()
        {
            sceneManager = GetComponent<SceneManager>();

            // Backslash form of the saved-scene directory, used as the quick link and as the
            // default browser folder.
            savedScenes = SaveDataPaths.SavedSceneDirectory.Replace('/', '\\');

            //Initialize Recent Scenes
            recentSceneList.Initialize(SelectFile);

            saveTo.onClick.AddListener(SaveSceneTo);
            loadFrom.onClick.AddListener(OpenSceneFile);
            // The confirmation prompt appears only when the scene has satellites, ground stations
            // or whitelisted asteroids, otherwise clearing happens at once.
            clear.onClick.AddListener(() => ClearScene(AreObjectsInScene()));
            InitializeFileBrowser();
            FileBrowser.FilesDeleted.AddListener
                (
                    (string path) =>
                    {
                        recentSceneList.RefreshRecentSceneList();
                    }
                );

            OnLoadError += (string error) =>
            {
                loadErrors += error + "\n";
            };

            // Runs last, after the buttons, browser links and error handler are set up.
            StartCoroutine(LoadDefaultScene(SaveDataPaths.SavedSceneDefault));
        }

        void InitializeFileBrowser()
        {
            FileBrowser.AddQuickLink("Saved Scenes", savedScenes);
            FileBrowser.AddQuickLink("Documents", SaveDataPaths.Documents);
            FileBrowser.AddQuickLink("Downloads", SaveDataPaths.Downloads);
        }

        internal void PopulateRecentScenes()
        {
            recentSceneList.RefreshRecentSceneList();
        }

        bool AreObjectsInScene()
        {
            return SatelliteManager.Instance.Satellites.Count > 0 || GroundStationManager.Instance.GroundStations.Count > 0 || AsteroidManager.Instance.Whitelist.Count > 0;
        }

        void SelectFile(SceneFileButton fileButton)
        {
            string filePath = fileButton.FilePath;
            // A listed file that is gone from disk is not loaded. The user is asked whether to
            // drop it from the list, and cancelling only removes the button's selected look.
            if (!File.Exists(filePath))
            {
                dialogueConfirm = () =>
                {
                    recentSceneList.RemoveRecentScene(filePath);
                };
                dialogueCancel = () =>
                {
                    fileButton.Deselect();
                };
                string title = "Missing File";
                string message = $"The file \"{Path.GetFileNameWithoutExtension(filePath)}\" does not exist.\nDo you want to remove it from the list?";
                confirmationDialogue.PromptConfirmation(title, message, dialogueConfirm, dialogueCancel, "Remove");
            }
            else
            {
                selectedFile = fileButton;
                LoadSceneFrom(filePath, AreObjectsInScene());
            }
        }

        public bool IsSatelliteInCurrentScene(int noradID = -1, string privedexID = null)
        {
            if (sceneFile != null)
            {
                foreach (SatData satellite in sceneFile.satellites)
                {
                    // Because && binds tighter than ||, a match on either the NORAD ID or the
                    // privedex ID counts. The int is compared as text, so 123 matches a stored
                    // "123".
                    if (noradID != -1 && satellite.noradID == noradID.ToString() || privedexID != null && satellite.privedexID == privedexID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Used for quicksaving
        /// </summary>
        public void SaveMostRecentScene()
        {
            // Writes straight to the newest recent path without opening the file browser.
            SaveSceneTo(recentSceneList.GetMostRecentScenePath());
        }

        void SaveSceneTo()
        {
            FileBrowser.SetFilters(false, new FileBrowser.Filter("JSON File", ".json"));

            onSave = (string[] paths) =>
            {
                // Interaction with the confirmation dialogue is turned off while the browser is
                // open and turned back on by both the success and the cancel callback.
                confirmationDialogue.AllowInteraction(true);
                string path = paths[0];

                SaveSceneTo(path);
            };
            onCanceled = () =>
            {
                confirmationDialogue.AllowInteraction(true);
            };
            confirmationDialogue.AllowInteraction(false);
            FileBrowser.ShowSaveDialog(onSave, onCanceled, FileBrowser.PickMode.Files, false, PlayerPrefs.GetString(LastSaveDirectory, savedScenes), "Scene.json", "Save Scene As", "Save Scene");
        }

        void SaveSceneTo(string filePath)
        {
            // An existing sceneFile keeps its other fields, and only its satellite and ground
            // station lists are refreshed from the managers.
            if (sceneFile == null)
            {
                sceneFile = new SavedScene(Application.version, SatelliteManager.Instance.GetSerializedSatellitesData(), GroundStationManager.Instance.Save());
            }
            else
            {
                sceneFile.satellites = SatelliteManager.Instance.GetSerializedSatellitesData();
                sceneFile.groundStations = GroundStationManager.Instance.Save();
            }

            SaveDataHandler.SaveDataToJson(filePath, sceneFile, Formatting.Indented, NullValueHandling.Include);
            recentSceneList.CreateRecentScene(filePath);
            // The saved file becomes the newest recent scene and the starting point for the next
            // save dialog.
            PlayerPrefs.SetString(LastSaveDirectory, filePath);
            Close();
        }

        void OpenSceneFile()
        {
            FileBrowser.SetFilters(false, new FileBrowser.Filter("JSON File", ".json"));
            onLoad = (string[] paths) =>
            {
                confirmationDialogue.AllowInteraction(true);

                string path = paths[0];
                // No second prompt is shown here, since the browser was already given the
                // overwrite message and AreObjectsInScene().
                LoadSceneFrom(path);
            };
            onCanceled = () =>
            {
                confirmationDialogue.AllowInteraction(true);
            };
            confirmationDialogue.AllowInteraction(false);
            string message = $"Loading a scene will overwrite what is in the current scene.";
            FileBrowser.ShowLoadDialog(onLoad, onCanceled, FileBrowser.PickMode.Files, false, AreObjectsInScene(), PlayerPrefs.GetString(LastLoadDirectory, savedScenes), null, "Load Scene", "Load Scene", message);
        }

        void VerifyFile(string filePath)
        {
            // A scene with no satellites and no ground stations is read again in the older scene
            // format, and its lists replace the empty ones.
            if (sceneFile.satellites.Count == 0 && sceneFile.groundStations.Count == 0)
            {
                SceneV1 scene = SaveDataHandler.LoadOldSceneData(filePath);
                sceneFile.satellites = scene.Satellite;
                sceneFile.groundStations = scene.Groundstation;
            }
        }

        /// <summary>
        /// Load Scene After Confirmation
        /// </summary>
        /// <param name="filePath"></param>
        void LoadSceneFrom(string filePath, bool showConfirmation=false)
        {
            // sceneFile is assigned before any prompt, so it holds the chosen file's data even if
            // the load is then cancelled.
            sceneFile = SaveDataHandler.LoadSavedSceneData(filePath);

            if (sceneFile == null)
            {
                Debug.Log("Attempted to load a scene file that doesn't exist!");
                return;
            }

            dialogueConfirm = () =>
            {
                if (selectedFile != null)
                {
                    selectedFile.Deselect();
                    selectedFile = null;
                }

                VerifyFile(filePath);
                recentSceneList.CreateRecentScene(filePath);
                PlayerPrefs.SetString(LastLoadDirectory, filePath);
                // The scene is cleared without its own prompt because this step is already the
                // confirmed action, and the clear must finish before LoadObjects adds the file's
                // objects.
                ClearScene(false);
                Close();
                StartCoroutine(LoadObjects());
            };
            dialogueCancel = () =>
            {
                selectedFile.Deselect();
                selectedFile = null;
            };

            if (showConfirmation)
            {
                string title = "Confirm Load Scene";
                string message = $"Loading a scene will overwrite what is in the current scene.";
                confirmationDialogue.PromptConfirmation(title, message, dialogueConfirm, dialogueCancel, "Load");
            }
            else
            {
                dialogueConfirm.Invoke();
            }
        }

        IEnumerator LoadObjects()
        {
            // Waits one frame before the first object is created.
            yield return null;

            int satelliteCount = sceneFile.satellites.Count;
            int groundStationCount = sceneFile.groundStations.Count;
            for (int i = 0; i < satelliteCount; ++i)
            {
                // The second argument is true for every satellite only when the file has no ground
                // stations.
                SatelliteManager.Instance.Load(sceneFile.satellites[i], groundStationCount == 0, false);
                // i % 1 is zero for every integer, so the loop yields after every satellite.
                if (i % 1 == 0 || i == satelliteCount - 1)
                {
                    yield return null;
                }
            }

            for (int i = 0; i < groundStationCount; ++i)
            {
                // Only the last ground station gets true. With 3 satellites and 2 stations, the
                // satellites get false, false, false and the stations get false, true.
                GroundStationManager.Instance.Load(sceneFile.groundStations[i], i == (groundStationCount - 1), false);
                if (i % 1 == 0 || i == groundStationCount - 1) 
                {
                    yield return null;
                }
            }

            // Overpass processing runs only after every object has been loaded.
            OverPassController.Instance.ProcessPostQueueOverpasses();
        }

        public void SaveBeforeQuitting()
        {
            if (sceneFile == null)
            {
                sceneFile = new SavedScene(Application.version, SatelliteManager.Instance.GetSerializedSatellitesData(), GroundStationManager.Instance.Save());
            }
            sceneFile.satellites = SatelliteManager.Instance.GetSerializedSatellitesData();
            sceneFile.groundStations = GroundStationManager.Instance.Save();
            // Writes to the default path that LoadDefaultScene reads at startup.
            SaveDataHandler.SaveDataToJson(SaveDataPaths.SavedSceneDefault, sceneFile);
        }

        void ClearScene(bool showConfirmation = false)
        {
            dialogueConfirm = () =>
            {
                SatelliteManager.Instance.DeleteAllSatellites();
                GroundStationManager.Instance.DeleteAllGroundStations();
                // The clear also deletes asteroids and measurement lines, which are not written by
                // any save here.
                AsteroidManager.Instance.DeleteAllAsteroids();
                MeasureModeManager.Instance.DeleteAllLines();
                Close();
            };

            if (showConfirmation)
            {
                string title = "Confirm Clear Scene";
                string message = $"Clearing will delete everything in your scene.\nThis action can't be undone.";
                // There is no cancel action, so dismissing the prompt leaves the scene untouched.
                confirmationDialogue.PromptConfirmation(title, message, dialogueConfirm, null, "Clear");
            }
            else
            {
                dialogueConfirm.Invoke();
            }
        }

        void Close()
        {
            sceneManager.Close();
        }

        IEnumerator LoadDefaultScene(string defaultPath)
        {
            yield return null;

            // Loads the autosave without clearing the scene or asking the user, and does nothing
            // when no file is returned.
            sceneFile = SaveDataHandler.LoadSavedSceneData(defaultPath);
            if (sceneFile != null)
            {
                VerifyFile(defaultPath);
                recentSceneList.CreateRecentScene(defaultPath);
                PlayerPrefs.SetString(LastLoadDirectory, defaultPath);
                StartCoroutine(LoadObjects());
            }
        }
    }
}
