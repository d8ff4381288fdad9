// Stand-in for Unity's Application: data paths the player may set, OpenURL logged, Quit flagged for the frame runner.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string dataPath_;
        static string persistentDataPath_;

        /// <summary>The folder that holds Resources/ (001_Assets); set by the player, else UNITY_DATA_PATH, else found above the working folder.</summary>
        public static string dataPath
        {
            get { return dataPath_ ??= Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? FindAssetsFolder(); }
            set { dataPath_ = value; }
        }

        /// <summary>Where settings and saves go; set by the player, else UNITY_PERSISTENT_DATA_PATH, else a folder in the user's application data.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (persistentDataPath_ == null)
                {
                    persistentDataPath_ = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
                        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "unity3d", "EVRAFEN");
                    Directory.CreateDirectory(persistentDataPath_);
                }
                return persistentDataPath_;
            }
            set
            {
                persistentDataPath_ = value;
                Directory.CreateDirectory(value);
            }
        }

        public static string version { get; set; } = "1.0.0";

        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);

        public static void Quit() => FrameRunner.QuitRequested = true;

        static string FindAssetsFolder()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "001_Assets");
                    if (Directory.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
            return Directory.GetCurrentDirectory();
        }
    }
}
