/*
 * Keeps a capped, saved list of recently opened scene paths and shows it as buttons. Initialize
 * must run first: it resolves the save path, loads or creates the JSON record, and stores the
 * callback every button gets. Paths are kept oldest first at index 0 and newest last.
 * CreateRecentScene, RefreshRecentSceneList and RemoveRecentScene edit that list and write it back
 * to disk. The last two also rebuild the buttons, with the newest path at the top.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SceneManagement
{
    internal class RecentSceneList : MonoBehaviour
    {
        [SerializeField] SceneFileButton fileButtonPrefab;
        [SerializeField] RectTransform sceneListContent;

        string recentSceneFilePath;
        RecentScenes recentScenes;
        /// <summary>
        /// Handed unchanged to each button built in PopulateRecentSceneList.
        /// </summary>
        UnityAction<SceneFileButton> buttonCallback;

        internal void Initialize(UnityAction<SceneFileButton> buttonCallback)
        {
            // The stored path uses '/' separators; swapping in the platform separator gives a path
            // the File calls accept on the current platform.
            recentSceneFilePath = SaveDataPaths.RecentScenes.Replace('/', Path.DirectorySeparatorChar);
            this.buttonCallback = buttonCallback;

            if(File.Exists(recentSceneFilePath)) {
                recentScenes = SaveDataHandler.LoadDataFromJson<RecentScenes>(recentSceneFilePath);
                PopulateRecentSceneList();
            } else {
                recentScenes = new RecentScenes();
                SaveDataHandler.SaveDataToJson(recentSceneFilePath, recentScenes);
            }
        }

        void PopulateRecentSceneList()
        {
            ClearRecentScenes();
            // Walks from the end so the newest path becomes the first child of the content; null
            // or empty entries get no button.
            for(int i = recentScenes.scenes.Count - 1; i >= 0; i--) {
                string scenePath = recentScenes.scenes[i];
                if(!string.IsNullOrEmpty(scenePath)) {
                    SceneFileButton recentButton = Instantiate(fileButtonPrefab, sceneListContent);
                    recentButton.Initialize(scenePath, buttonCallback);
                }
            }
        }

        internal void CreateRecentScene(string path)
        {
            if(recentScenes.scenes.Contains(path)) {
                // Move the scene to the top of the list
                recentScenes.scenes.Remove(path);
                recentScenes.scenes.Add(path);
            } else {
                // Caps the list at 10 by dropping the oldest entry at index 0 before appending.
                // For example, ten stored paths plus a new one leave the nine newest old paths
                // followed by the new one.
                if(recentScenes.scenes.Count == 10) {
                    recentScenes.scenes.RemoveAt(0);
                    recentScenes.scenes.Add(path);
                } else {
                    recentScenes.scenes.Add(path);
                }
            }

            // Only saves; the visible buttons change the next time the list is populated.
            SaveDataHandler.SaveDataToJson(recentSceneFilePath, recentScenes);
        }

        internal void RefreshRecentSceneList()
        {
            // Searching backwards so removals don't shift unchecked entries
            for(int i = recentScenes.scenes.Count - 1; i >= 0; i--) {
                if(!File.Exists(recentScenes.scenes[i])) {
                    recentScenes.scenes.RemoveAt(i);
                }
            }
            SaveDataHandler.SaveDataToJson(recentSceneFilePath, recentScenes);
            PopulateRecentSceneList();
        }

        internal void RemoveRecentScene(string path)
        {
            recentScenes.scenes.Remove(path);
            SaveDataHandler.SaveDataToJson(recentSceneFilePath, recentScenes);
            PopulateRecentSceneList();
        }

        void ClearRecentScenes()
        {
            for(int i = 0; i < sceneListContent.childCount; i++) {
                Destroy(sceneListContent.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Reads the last entry, which is the newest; with an empty list the index is -1 and the
        /// List indexer throws.
        /// </summary>
        public string GetMostRecentScenePath()
        {
            return recentScenes.scenes[recentScenes.scenes.Count - 1];
        }
    }
}
