/*
 * Reads and writes the program's save files as JSON text, plain lines, raw bytes or
 * binary-formatted objects. The loaders check for the directory and file first, and log and return
 * null or the type's default when either is missing. A failed JSON parse or a binary
 * SerializationException also ends in a default result. Writers that go through SaveData create a
 * missing directory before overwriting the file. Binary profiles are written with a shared
 * formatter but read with a fresh one whose binder maps stored type names onto the running
 * assembly.
 */
using System;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;

public static class SaveDataHandler
{
    /// <summary>
    /// Used only for writing; LoadBinaryData creates its own formatter so it can attach the binder.
    /// </summary>
    private static readonly BinaryFormatter binary = new BinaryFormatter();

    private static string DirectoryOf(string PathToFile)
    {
        return Path.GetDirectoryName(PathToFile);
    }

    private static string FileNameOf(string PathToFile)
    {
        return Path.GetFileName(PathToFile);
    }

    /// <summary>
    /// Returns the whole file as text, or null after a log line when the directory or file is
    /// missing; callers treat null and empty text alike.
    /// </summary>
    private static string LoadData(string PathToFile)
    {
        if (!Directory.Exists(DirectoryOf(PathToFile)))
        {
            Debug.Log($"Could not load data from {FileNameOf(PathToFile)}, directory does not exist.");
            return null;
        }
        if (!File.Exists(PathToFile))
        {
            Debug.Log($"Could not load data from {FileNameOf(PathToFile)}, file does not exist.");
            return null;
        }
        PathToFile = Path.DirectorySeparatorChar == '\\' ? @"\\?\" + PathToFile : PathToFile; // this is to move over the 256 character limit for filenames
        return File.ReadAllText(PathToFile);
    }

    public static T LoadDataFromJson<T>(string PathToFile, Action<T> onSuccess = null, Action<Exception> onError = null)
    {
        string data = LoadData(PathToFile);
        // Missing and empty files return default without calling either callback.
        if (string.IsNullOrEmpty(data))
        {
            return default;
        }

        T result;
        // onSuccess runs inside the try, so an exception it throws goes to onError and the result
        // falls back to default even though parsing succeeded.
        try
        {
            result = JsonConvert.DeserializeObject<T>(data);
            onSuccess?.Invoke(result);
        }
        catch (Exception ex)
        {
            onError?.Invoke(ex);
            result = default;
        }

        return result;
    }

    /// <summary>
    /// With no callbacks passed, a missing file and malformed JSON both show up only as a null
    /// result.
    /// </summary>
    public static SceneV1 LoadOldSceneData(string pathToFile) => LoadDataFromJson<SceneV1>(pathToFile);

    public static SavedScene LoadSavedSceneData(string PathToFile) => LoadDataFromJson<SavedScene>(PathToFile);

    // Strictly used for loading old users' profiles
    public static T LoadBinaryData<T>(string PathToFile)
    {
        if (!Directory.Exists(DirectoryOf(PathToFile)))
        {
            Debug.Log($"Could not load binary data from {FileNameOf(PathToFile)}, directory does not exist.");
            return default;
        }
        if (!File.Exists(PathToFile))
        {
            Debug.Log($"Could not load binary data from {FileNameOf(PathToFile)}, file does not exist.");
            return default;
        }
        FileStream fs = new FileStream(PathToFile, FileMode.Open);
        T data = default;
        try
        {
            // A type the binder rejects raises SerializationException, which is caught below, so
            // the method returns default.
            data = (T)new BinaryFormatter { Binder = new VersionUpdateDeserializationBinder() }.Deserialize(fs);
        }
        catch (SerializationException e)
        {
            Console.WriteLine("Failed to deserialize. Reason: " + e.Message);
        }
        fs.Close();
        return data;
    }

    /// <summary>
    /// Overwrites any existing file; the directory is created first so a first save into a new
    /// folder succeeds.
    /// </summary>
    private static void SaveData (string PathToFile, string Data) {
        if (!Directory.Exists(DirectoryOf(PathToFile))) {
            Directory.CreateDirectory(DirectoryOf(PathToFile));
            Debug.Log($"Directory {PathToFile} did not exist, created directory.");
        }
        File.WriteAllText(PathToFile, Data);
    }
    
    public static void SaveDataToJson (string PathToFile, object DataToJson) => 
        SaveData(PathToFile, JsonConvert.SerializeObject(DataToJson));

    /// <summary>
    /// Example: Formatting.Indented with NullValueHandling.Ignore writes multi-line JSON without
    /// null members, while the two-argument overload writes compact JSON with nulls included.
    /// </summary>
    public static void SaveDataToJson(string PathToFile, object DataToJson, Formatting JsonFormat, NullValueHandling nullValueHandling = NullValueHandling.Include ) => 
        SaveData(PathToFile, JsonConvert.SerializeObject(DataToJson, JsonFormat, new JsonSerializerSettings{
            NullValueHandling = nullValueHandling }));

    /// <summary>
    /// Replaces the file with the header followed by one line per entry; unlike SaveData it does
    /// not create a missing directory.
    /// </summary>
    public static void SaveOverpassData(string path, string header, string[] data)
    {
        StreamWriter writer = File.CreateText(path);
        writer.WriteLine(header);
        for (int i = 0; i < data.Length; i++)
        {
            writer.WriteLine(data[i]);
        }
        writer.Close();
    }

    public static void SaveTextData(string path, string text) => 
        SaveData(path, text);

    /// <summary>
    /// Also overwrites the file without creating a missing directory.
    /// </summary>
    public static void SaveByteData(string path, byte[] bytes)
    {
        File.WriteAllBytes(path, bytes);
    }

    // Strictly used for saving user's profiles
    public static void SaveBinaryData (string PathToFile, object Data) {
        if (!Directory.Exists(DirectoryOf(PathToFile))) {
            Directory.CreateDirectory(DirectoryOf(PathToFile));
            Debug.Log($"Directory {PathToFile} did not exist, created directory.");
        }
        FileStream fs = File.Create(PathToFile);
        binary.Serialize(fs, Data);
        fs.Close();
    }

    public static void AppendLinesToFile(string path, params string[] lines)
    {
        // CreateDirectory does nothing when the folder already exists, so it can run on every
        // call.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Existing content is kept and the new lines go after it: appending "a" and "b" to a file
        // holding "x" leaves the three lines x, a, b.
        using (StreamWriter sw = File.Exists(path) ? File.AppendText(path) : File.CreateText(path))
        {
            foreach (var line in lines)
            {
                sw.WriteLine(line);
            }
        }
    }

    public static void UnpackPrefetchedSatelliteCatalogue()
    {
        // An existing catalogue always wins, so the bundled copy never overwrites a catalogue
        // already on disk.
        if (File.Exists(SaveDataPaths.SatelliteCatalogue))
        {
            Debug.Log($"Existing Satellite Catalogue found, prefetched catalogue will not be used");
            return;
        }

        var prefetchedCatalogue = Resources.Load<TextAsset>(SaveDataPaths.SatelliteCataloguePrefetched);
        string data = prefetchedCatalogue.text;
        // SaveData creates the destination folder when it is missing.
        SaveData(SaveDataPaths.SatelliteCatalogue, data);

        Debug.Log($"Prefetched Satellite Catalogue unpacked to \"{Path.GetFullPath(SaveDataPaths.SatelliteCatalogue)}\"");
    }
}

internal sealed class VersionUpdateDeserializationBinder : SerializationBinder
{
    // Saved profiles hold only this program's own types: each binds to the running version, and any other type is refused
    public override Type BindToType(string assemblyName, string typeName)
    {
        // assemblyName is ignored, so a type stored under an older assembly version resolves by
        // its full name in the current one; a failed lookup returns null, which becomes the
        // exception.
        return typeof(VersionUpdateDeserializationBinder).Assembly.GetType(typeName)
            ?? throw new SerializationException($"Type {typeName} is not one of this program's saved types.");
    }
}
