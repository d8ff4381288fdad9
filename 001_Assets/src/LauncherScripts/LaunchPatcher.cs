/*
 * Pressing R starts Patcher.exe from a Patcher folder beside the app's data folder and then kills
 * this process. If the executable is missing, it only logs.
 */
using System.Diagnostics;
using System.IO;
using UnityEngine;

public class LaunchPatcher : MonoBehaviour
{
    private string mainAppSubdirectory;

    void Start()
    {
        // The parent folder of dataPath, which holds the app's data folder.
        mainAppSubdirectory = Path.GetDirectoryName(UnityEngine.Application.dataPath);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            FileInfo updateExeInfo = new FileInfo(Path.Combine(mainAppSubdirectory, $"Patcher/Patcher.exe"));
            if (!updateExeInfo.Exists)
            {
                UnityEngine.Debug.Log("No patcher to start: " + updateExeInfo.FullName + " does not exist.");
                return;
            }

            // The working directory is the patcher's own folder, so its relative paths resolve
            // there.
            ProcessStartInfo startInfo = new ProcessStartInfo(updateExeInfo.FullName)
            {
                WorkingDirectory = updateExeInfo.DirectoryName
            };

            Process.Start(startInfo);
            Process.GetCurrentProcess().Kill();
        }
    }
}
