using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Persistent Log Handler.
/// Logic to handle logs to a file on disk for persistent logging.
/// </summary>
public class PersistentLogHandler : MonoBehaviour
{
    public const string DateFormatFileName = "yyyy-MMM-dd_HH-mm-ss";
    public const string DateFormatLogEntry = "yyyy-MMM-dd HH:mm:ss UTC";

    private string filepath;

    /// <summary>
    /// Awake event.
    /// </summary>
    void Awake()
    {
        // Prepare filepath where logs are stored
        string val = DateTime.UtcNow.ToString(DateFormatFileName, System.Globalization.CultureInfo.InvariantCulture);
        string filename = "evrafen_log-" + val + ".log";

        filepath = Path.Combine(SaveDataPaths.Logs, filename);
    }

    /// <summary>
    /// Writes to log file.
    /// </summary>
    /// <param name="logString">Log text.</param>
    /// <param name="stackTrace">Trace of where the message came from.</param>
    /// <param name="type">Type of exception.</param>
    private void WriteToLogFile(string logString, string stackTrace, LogType type)
    {
        // Send log data to file system
        SaveDataHandler.AppendLinesToFile(filepath, new[] {
            $"[{DateTime.UtcNow.ToString(DateFormatLogEntry)}] [{type}] {logString}",
            stackTrace
        });
    }

    void OnDestroy()
    {
    }
}
